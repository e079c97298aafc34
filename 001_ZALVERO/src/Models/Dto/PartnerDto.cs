/*
 * Carrier for a partner's identity and address. Each trailing comment names the source column the
 * property mirrors. There is no logic; every value is set by whoever fills it.
 */
using Xamarin.Forms.Internals;

namespace ZALVERO.Models.Dto
{
    [Preserve(AllMembers = true)]
    public class PartnerDto
    {
        public int PartnerID { get; set; }      // PartneriID
        public string Naziv { get; set; }       // Partneri.Naziv
        public int CentralaID { get; set; }     // Parneri.CentralaID
        public string OIB { get; set; }         // Partneri.OIB
        public string Adresa1 { get; set; }     // Partneri.Adresa1
        public string Adresa2 { get; set; }     // Partneri.Adresa2
        public string Grad { get; set; }        // Partneri.Grad
        public string PostanskiBroj { get; set; } // Partneri.PostanskiBroj
    }
}
