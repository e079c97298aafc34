/*
 * Plain data item with Sifra, Naziv, Adresa and Tip strings and an integer BrojDecimala; it has no
 * behavior.
 */
using Xamarin.Forms.Internals;

namespace ZALVERO.Models
{
    [Preserve(AllMembers = true)]
    public class Skladiste
    {
        public string Sifra { get; set; }
        public string Naziv { get; set; }
        public string Adresa { get; set; }
        public int BrojDecimala { get; set; }
        public string Tip { get; set; }
    }
}
