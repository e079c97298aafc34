/*
 * Pairs an integer ID with a decimal amount; the lowercase names become the JSON keys robaid and
 * kolicina.
 */
using Xamarin.Forms.Internals;

namespace ZALVERO.Models
{
    [Preserve(AllMembers = true)]
    public class RobaIdWithKolicina
    {
        public int robaid { get; set; }
        public decimal kolicina { get; set; }
        public RobaIdWithKolicina(int id, decimal kol)
        {
            robaid = id;
            kolicina = kol;
        }
    }
}
