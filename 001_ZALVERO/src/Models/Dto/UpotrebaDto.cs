using Xamarin.Forms.Internals;

namespace ZALVERO.Models.Dto
{
    [Preserve(AllMembers = true)]
    public class UpotrebaDto
    {
        /// <summary>
        /// Šifra partnera
        /// </summary>
        public string PartnerID { get; set; }
        /// <summary>
        /// Naziv artnera
        /// </summary>
        public string PartnerNaziv { get; set; }
        /// <summary>
        /// Korisnik aplikacije
        /// </summary>
        public int UserID { get; set; }
        /// <summary>
        /// Id upotrebe
        /// </summary>
        public int UpotrebaID { get; set; }
        /// <summary>
        /// Opis upotrebe
        /// </summary>
        public string Opis { get; set; }

        /// <summary>
        /// userID defaults to 1 and opis to an empty string when omitted.
        /// </summary>
        public UpotrebaDto(UpotrebaType upotreba, string partnerID, string partnerNaziv, int userID = 1, string opis = "")
        {
            // UpotrebaID mora odgovarati ID-u upotrebe na serveru (Env,g2ebUsers)
            UpotrebaID = (int)upotreba;
            PartnerID = partnerID;
            PartnerNaziv = partnerNaziv;
            UserID = userID;
            Opis = opis;
        }
    }
}
