/*
 * Holds Ime, Prezime and Lozinka as strings, copied from a Profil by UpdateDataFromProfil.
 */
using Xamarin.Forms.Internals;

namespace ZALVERO.Models
{
    [Preserve(AllMembers = true)]
    public class OsobaV1
    {
        public string Ime { get; set; }
        public string Prezime { get; set; }
        public string Lozinka { get; set; }

        /// <summary>
        /// Lozinka takes the profile's WebSifra; a null profil throws.
        /// </summary>
        public void UpdateDataFromProfil(Models.Db.Profil profil)
        {
            Ime = profil.Ime;
            Prezime = profil.Prezime;
            Lozinka = profil.WebSifra;
        }
    }
}
