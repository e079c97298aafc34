/*
 * Carries OsobaID and PartnerID together with a list of SkladistaInventura items; it has no
 * behavior.
 */
using System.Collections.Generic;
using Xamarin.Forms.Internals;

namespace ZALVERO.Models
{
    [Preserve(AllMembers = true)]
    public class SkladistaInventuraMobile
    {
        public int OsobaID { get; set; }
        public int PartnerID { get; set; }
        public List<SkladistaInventura> Skladista { get; set; }
    }
}
