/*
 * Maps a split profile record onto seven string properties by position and formats three of them
 * for display.
 */
using Xamarin.Forms.Internals;

namespace ZALVERO.Models
{
    [Preserve(AllMembers = true)]
    public class PostavkeProfilaScan
    {
        //Header;NazivProfila;WebAdresa;Ime;Prezime;WebSifra;Wand-Korisnik
        public string Header { get; set; }
        public string NazivProfila { get; set; }
        public string WebAdresa { get; set; }
        public string Ime { get; set; }
        public string Prezime { get; set; }
        public string WebSifra { get; set; }
        public string WandUser { get; set; }
        public PostavkeProfilaScan(string[] stringArray)
        {
            // A null array or one with fewer than seven elements leaves every property null rather
            // than throwing; elements after index 6 are ignored.
            if (stringArray != null && stringArray.Length > 6)
            {
                Header = stringArray[0];
                NazivProfila = stringArray[1];
                WebAdresa = stringArray[2];
                Ime = stringArray[3];
                Prezime = stringArray[4];
                WebSifra = stringArray[5];
                WandUser = stringArray[6];
            }
        }

        /// <summary>
        /// Shows only Ime, Prezime and WebAdresa, one per line, with a newline after each.
        /// </summary>
        public override string ToString()
        {
            return $"Ime: {Ime}\n" +
                $"Prezime: {Prezime}\n" +
                $"URL: {WebAdresa}\n";
        }
    }
}
