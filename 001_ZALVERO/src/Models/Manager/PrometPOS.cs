/*
 * One sales total for an article, with display helpers for formatted amount and colour.
 */
namespace ZALVERO.Models.Manager
{
    using ZALVERO.Shared.Constants;
    using Xamarin.Forms;

    public class PrometPOS
    {
        public string Sifra { get; set; }       // šifra artikla
        public string Naziv { get; set; }       // naziv naslova
        public decimal Iznos { get; set; }      // ukupni iznos prometa

        /// <summary>
        /// Formats with two decimals and group separators, then the App.Novac suffix.
        /// </summary>
        public string GetIznos =>
            $"{Iznos:N2} {App.Novac}";

        /// <summary>
        /// Only negative totals use the alert colour; zero and positive use InfoDark.
        /// </summary>
        public Color GetTextColor =>
            Iznos < 0 ? ColorZALVERO.Alert : ColorZALVERO.InfoDark;
    }
}
