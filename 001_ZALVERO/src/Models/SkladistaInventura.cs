/*
 * Plain data item with an integer SkladistaInventuraID and three strings: Skladiste, Naziv and
 * Adresa.
 */
using Xamarin.Forms.Internals;

namespace ZALVERO.Models
{
    [Preserve(AllMembers = true)]
    public class SkladistaInventura
    {
        public int SkladistaInventuraID { get; set; }
        public string Skladiste { get; set; }
        public string Naziv { get; set; }
        public string Adresa { get; set; }
    }
}
