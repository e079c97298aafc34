/*
 * List row for a partner, filled through one constructor with all values as strings. It adds a
 * combined address line for display.
 */
using Xamarin.Forms.Internals;

namespace ZALVERO.Models.ListViewItem
{
    [Preserve(AllMembers = true)]
    public class PartnerItem
    {
        public PartnerItem(string partnernaziv, string partnerid, string warning, string image, string osobaid, string adresa, string mjesto)
        {
            PartnerNaziv = partnernaziv;
            PartnerID = partnerid;
            Warning = warning;
            Image = image;
            OsobaID = osobaid;
            Adresa = adresa;
            Mjesto = mjesto;
        }
        public string PartnerNaziv { get; set; }
        public string PartnerID { get; set; }
        public string Warning { get; set; }
        public string Image { get; set; }
        public string OsobaID { get; set; }
        public string Adresa { get; set; }
        public string Mjesto { get; set; }
        /// <summary>
        /// Joins with a single space whatever the values are. Adresa "A" with a null Mjesto gives
        /// "A ", and two nulls give " ".
        /// </summary>
        public string AdresaMjesto => Adresa + " " + Mjesto;
    }
}
