/*
 * Column header texts for the statistics report. IOSVisual copies Iznos01 through Iznos11 as
 * titles for the matching amounts.
 */
using Xamarin.Forms.Internals;

namespace ZALVERO.Models.Manager
{
    [Preserve(AllMembers = true)]
    public class NasloviKolona
    {
        public string Sifra { get; set; }
        public string Naziv { get; set; }
        public string Iznos01 { get; set; }
        public string Iznos02 { get; set; }
        public string Iznos03 { get; set; }
        public string Iznos04 { get; set; }
        public string Iznos05 { get; set; }
        public string Iznos06 { get; set; }
        public string Iznos07 { get; set; }
        public string Iznos08 { get; set; }
        public string Iznos09 { get; set; }
        public string Iznos10 { get; set; }
        public string Iznos11 { get; set; }
        public string Iznos12 { get; set; }
    }
}
