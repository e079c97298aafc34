/*
 * Minimal account entry: code and name only.
 */
using Xamarin.Forms.Internals;

namespace ZALVERO.Models.Manager
{
    [Preserve(AllMembers = true)]
    public class KontoJson
    {
        public string Konto { get; set; }
        public string Naziv { get; set; }
    }
}
