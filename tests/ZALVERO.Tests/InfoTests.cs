/*
 * Drives the item check page end to end. Each test starts the app with a PIN, adds Ana's profile
 * pointed at the test back-end, opens "Provjera artikla", picks a working warehouse, and loads
 * items through the "Unos" prompt or the scanner page. Checks read the page's texts through
 * Tekstovi. Broj and Cijena build the expected number and price strings in the culture the numbers
 * are shown in.
 */
using System.Collections;
using System.Linq;
using AndroidStandIn;
using Xamarin.Forms;
using Xunit;
using ZALVERO.Models;
using ZALVERO.Views.General;
using ZALVERO.Views.Info;
using ZXing.Net.Mobile.Forms;

namespace ZALVERO.Tests
{
    /// <summary>Check an item (Izbornik "Provjera artikla" → InfoRobaView).</summary>
    public class InfoTests
    {
        [Fact]
        public void ItemTypedOrScannedShowsItsStockInTheWorkingWarehouseAndTheOthers()
        {
            using var app = Aplikacija.Pokreni();
            app.DodajProfil(Aplikacija.Ana);

            app.Klik("Provjera artikla");
            // No working warehouse yet: the page asks for one at once.
            app.IzaberiSkladiste("0000101");
            app.CekajStranicu("Informacije o artiklu");

            // The responder types this code into the prompt that "Unos" opens; any other dialog
            // gets null, which cancels it.
            app.Odgovori(d => d.Kind == DialogKind.Prompt ? "ML-1L" : null);
            app.Klik("Unos");
            app.Cekaj(() => app.Tekstovi().Contains("Mlijeko 1L"), "artikl Mlijeko 1L");
            var t = app.Tekstovi();
            Assert.Contains("1001", t);
            Assert.Contains("3850001000011", t);
            Assert.Contains("0000101", t);
            Assert.Contains("A-01-01", t);
            // Broj parses the invariant "12.00" and writes it back in the current culture's
            // "#,##0.00#" form, so the check holds with either a dot or a comma as the decimal
            // mark.
            Assert.Contains(Broj("12.00"), t);
            Assert.Contains("VP cijena:", t);
            Assert.Contains(Cijena(0.80m), t);
            // Rezervirano, Raspoloživo, Ukupno; Min, Opt, Max
            Assert.Equal(new[] { "20.00", "480.00", "500.00", "50.00", "200.00", "1,000.00" }.Select(Broj), t.SkipWhile(x => x != "Ukupno").Skip(1).Where(x => x.Any(char.IsDigit)));

            app.Klik("Scan");
            var skener = app.CekajStranicu<InfoScannerView>();
            // The code is fed on the main thread to the ZXingScannerView inside the scanner page;
            // the app then goes back to the item page and shows the scanned item.
            Aplikacija.Na(() => Aplikacija.Nadji<ZXingScannerView>(skener).Scan("3850001000035"));
            app.CekajStranicu("Informacije o artiklu");
            app.Cekaj(() => app.Tekstovi().Contains("Kruh bijeli"), "artikl Kruh bijeli");

            // Another working warehouse reloads the item there: retail shows the MP price.
            app.Alat("Radno skladište");
            app.IzaberiSkladiste("0000102");
            app.Cekaj(() => app.Tekstovi().Contains("MP cijena:"), "MP cijena");
            Assert.Contains(Cijena(1.50m), app.Tekstovi());
            // In the retail warehouse the three values after "Ukupno" are 0 reserved, 15 available
            // and 15 in total.
            Assert.Equal(new[] { "0.00", "15.00", "15.00" }.Select(Broj), app.Tekstovi().SkipWhile(x => x != "Ukupno").Skip(1).Take(3));

            // Both warehouses count until "Ostala skladišta" narrows them.
            Assert.Equal(new[] { "0000101", "0000102" }, OstalaSkladista(app));
            app.Alat("Ostala skladišta");
            app.IzaberiSkladiste("0000102");
            app.CekajToast("'Ostala skladišta' su ažurirana");
            // Once only 0000102 is chosen in "Ostala skladišta", the page lists just that one
            // warehouse.
            Assert.Equal(new[] { "0000102" }, OstalaSkladista(app));
        }

        [Fact]
        public void UnknownCodeIsReportedAndTheShownItemStays()
        {
            using var app = Aplikacija.Pokreni();
            app.DodajProfil(Aplikacija.Ana);
            app.Klik("Provjera artikla");
            app.IzaberiSkladiste("0000102");
            app.CekajStranicu("Informacije o artiklu");

            // An item is loaded first, so the later failed lookup has something on screen to keep.
            app.Odgovori(d => d.Kind == DialogKind.Prompt ? "1002" : null);
            app.Klik("Unos");
            app.Cekaj(() => app.Tekstovi().Contains("Kruh bijeli"), "artikl Kruh bijeli");

            app.Odgovori(d => d.Kind == DialogKind.Prompt ? "NEMA-123" : null);
            app.Klik("Unos");
            // The unknown code must appear in some dialog's title or message, or the wait fails
            // the test.
            app.CekajDijalog("NEMA-123");
            Assert.Contains("Kruh bijeli", app.Tekstovi());
        }

        /// <summary>"Stanje ostalih skladišta" is tapped; the warehouses listed there, and back.</summary>
        private static string[] OstalaSkladista(Aplikacija app)
        {
            // The item page is kept before the tap, because the tap pushes InfoStanjeOstalaSkl and
            // Vrh then points at that page.
            var info = app.Vrh;
            Aplikacija.Na(() =>
            {
                // The first Frame that has any gesture recognizer gets the tap. Its first
                // recognizer must be a TapGestureRecognizer, or the cast throws.
                var frame = Aplikacija.Nadji<Frame>(info, f => f.GestureRecognizers.Any());
                ((TapGestureRecognizer)frame.GestureRecognizers[0]).SendTapped(frame);
            });
            var stanje = app.CekajStranicu<InfoStanjeOstalaSkl>();
            var sifre = Aplikacija.Na(() => ((IEnumerable)Aplikacija.Nadji<CollectionView>(stanje).ItemsSource).Cast<Stanje>().Select(s => s.Skladiste).ToArray());
            app.Natrag();
            app.CekajStranicu("Informacije o artiklu");
            return sifre;
        }


        /// <summary>
        /// Example: "1000.00" becomes "1,000.00" in a culture that uses a dot for decimals and
        /// "1.000,00" in one that uses a comma; a third decimal shows only when it is not zero.
        /// </summary>
        private static string Broj(string invariant) =>
            decimal.Parse(invariant, System.Globalization.CultureInfo.InvariantCulture).ToString("#,##0.00#");

        /// <summary>
        /// Prices use App.CurrentCulture, not the thread's culture: two decimals with group
        /// separators, then a space and App.Novac.
        /// </summary>
        private static string Cijena(decimal iznos) =>
            iznos.ToString("N2", App.CurrentCulture.NumberFormat) + " " + App.Novac;
    }
}
