/*
 * Wraps one ID string; the lowercase property name becomes the JSON key robaid.
 */
using Xamarin.Forms.Internals;

namespace ZALVERO.Models
{
    [Preserve(AllMembers = true)]
    public class RobaId
    {
        public string robaid { get; set; }
        public RobaId(string id)
        {
            robaid = id;
        }
    }
}
