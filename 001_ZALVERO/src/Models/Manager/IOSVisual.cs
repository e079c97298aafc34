/*
 * Display model for one statistics row. It pairs each of the row's amounts with the column title
 * from NasloviKolona so a view can bind value and label together. Rows start hidden.
 */
using Xamarin.Forms.Internals;

namespace ZALVERO.Models.Manager
{
    [Preserve(AllMembers = true)]
    public class IOSVisual
    {
        public string Sifra { get; set; }
        public string Naziv { get; set; }
        public decimal Iznos01 { get; set; }
        public string Iznos01Title { get; set; }
        public decimal Iznos02 { get; set; }
        public string Iznos02Title { get; set; }
        public decimal Iznos03 { get; set; }
        public string Iznos03Title { get; set; }
        public decimal Iznos04 { get; set; }
        public string Iznos04Title { get; set; }
        public decimal Iznos05 { get; set; }
        public string Iznos05Title { get; set; }
        public decimal Iznos06 { get; set; }
        public string Iznos06Title { get; set; }
        public decimal Iznos07 { get; set; }
        public string Iznos07Title { get; set; }
        public decimal Iznos08 { get; set; }
        public string Iznos08Title { get; set; }
        public decimal Iznos09 { get; set; }
        public string Iznos09Title { get; set; }
        public decimal Iznos10 { get; set; }
        public string Iznos10Title { get; set; }
        public decimal Iznos11 { get; set; }
        public string Iznos11Title { get; set; }
        /// <summary>
        /// Iznos12 has no matching title property, so it is the only amount without a label.
        /// </summary>
        public decimal Iznos12 { get; set; }
        public bool IsVisible { get; set; }

        public IOSVisual() { }
        /// <summary>
        /// Copies twelve amounts from the statistics row but only eleven titles, Iznos01 through
        /// Iznos11; NasloviKolona.Iznos12 is not used. A null argument throws.
        /// </summary>
        public IOSVisual(NasloviKolona naslovi, StatistikaIOS ios)
        {
            Sifra = ios.Sifra;
            Naziv = ios.Naziv;
            Iznos01 = ios.Iznos01;
            Iznos02 = ios.Iznos02;
            Iznos03 = ios.Iznos03;
            Iznos04 = ios.Iznos04;
            Iznos05 = ios.Iznos05;
            Iznos06 = ios.Iznos06;
            Iznos07 = ios.Iznos07;
            Iznos08 = ios.Iznos08;
            Iznos09 = ios.Iznos09;
            Iznos10 = ios.Iznos10;
            Iznos11 = ios.Iznos11;
            Iznos12 = ios.Iznos12;
            Iznos01Title = naslovi.Iznos01;
            Iznos02Title = naslovi.Iznos02;
            Iznos03Title = naslovi.Iznos03;
            Iznos04Title = naslovi.Iznos04;
            Iznos05Title = naslovi.Iznos05;
            Iznos06Title = naslovi.Iznos06;
            Iznos07Title = naslovi.Iznos07;
            Iznos08Title = naslovi.Iznos08;
            Iznos09Title = naslovi.Iznos09;
            Iznos10Title = naslovi.Iznos10;
            Iznos11Title = naslovi.Iznos11;
            // Rows built from statistics start with IsVisible false, the same as the parameterless
            // constructor's default.
            IsVisible = false;
        }

        /// <summary>
        /// Text conversion of a row yields only its Naziv.
        /// </summary>
        public override string ToString() =>
            Naziv;
    }
}
