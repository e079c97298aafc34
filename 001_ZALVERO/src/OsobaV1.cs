/*
 * Carries a person's name and password only; the profile constructor copies Ime and Prezime and
 * takes Lozinka from the profile's WebSifra.
 */
using Xamarin.Forms.Internals;

namespace ZALVERO
{
    [Preserve(AllMembers = true)]
    public class OsobaV1
    {
        public string Ime { get; set; }
        public string Prezime { get; set; }
        public string Lozinka { get; set; }

        public OsobaV1()
        {
        }

        public OsobaV1(Models.Db.Profil profil)
        {
            Ime = profil.Ime;
            Prezime = profil.Prezime;
            Lozinka = profil.WebSifra;
        }
    }
}
