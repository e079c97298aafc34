/*
 * Raw statistics row: code, name, twelve decimal amounts and a Unique string. IOSVisual copies
 * everything except Unique into its display model.
 */
using Xamarin.Forms.Internals;

namespace ZALVERO.Models.Manager
{
    [Preserve(AllMembers = true)]
    public class StatistikaIOS
    {
        public string Sifra { get; set; }
        public string Naziv { get; set; }
        public decimal Iznos01 { get; set; }
        public decimal Iznos02 { get; set; }
        public decimal Iznos03 { get; set; }
        public decimal Iznos04 { get; set; }
        public decimal Iznos05 { get; set; }
        public decimal Iznos06 { get; set; }
        public decimal Iznos07 { get; set; }
        public decimal Iznos08 { get; set; }
        public decimal Iznos09 { get; set; }
        public decimal Iznos10 { get; set; }
        public decimal Iznos11 { get; set; }
        public decimal Iznos12 { get; set; }
        public string Unique { get; set; }
    }
}
