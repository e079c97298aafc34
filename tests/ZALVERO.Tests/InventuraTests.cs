/*
 * Exercises the stock count: the warehouse list with its open and not-loaded marks, lines added by
 * typing, quick entry and scanning, the check, sending, copying from history, and sending while
 * the back-end's communicator is down. Each test starts the app, adds Ana's profile, and opens
 * pages through OtvoriSkladista or OtvoriInventuru. Results are read from three places: the count
 * page's KosaraObservable, the count's CSV files under MapaInventure, and the back-end state
 * behind app.Stanje. DodajStavku adds one checked line through the input page and returns to the
 * count.
 */
using System.IO;
using System.Linq;
using AndroidStandIn;
using Xamarin.Forms;
using Xunit;
using ZALVERO.Views.Inventura;
using ZXing.Net.Mobile.Forms;

namespace ZALVERO.Tests
{
    /// <summary>Stock-count warehouses, counting, its history and the not-loaded notice.</summary>
    public class InventuraTests
    {
        [Fact]
        public void WarehouseListShowsTheCountWarehousesMarksAnOpenCountAndRefusesAnUnknownPerson()
        {
            using var app = Aplikacija.Pokreni();
            app.DodajProfil(Aplikacija.Ana);
            var lista = app.OtvoriSkladista();
            // Each row's Skladiste, Naziv and Warning values are read with Aplikacija.Polje; an
            // empty Warning means the warehouse has no mark.
            Assert.Equal(new[] { ("0000101", "Veleprodaja Zagreb", ""), ("0000102", "Maloprodaja Split", "") },
                Aplikacija.Redovi<object>(lista).Select(s => (Aplikacija.Polje(s, "Skladiste"), Aplikacija.Polje(s, "Naziv"), Aplikacija.Polje(s, "Warning"))));
            // Person 1 is Ana, as the OsobaID of her sent document also shows.
            app.CekajUpotrebu("?osobaid=1&upotreba=21", "\"Ime\":\"Ana\"");

            var inventura = app.OtvoriInventuru("0000102");
            DodajStavku(app, inventura, "1001");
            app.Natrag();
            app.CekajStranicu<Pages.IzborSkladistaPage>();
            // A line that is saved but not sent leaves an open count, and the list marks that
            // warehouse with "?".
            app.Cekaj(() => Aplikacija.Polje(Aplikacija.Redovi<object>(lista).Single(s => Aplikacija.Polje(s, "Skladiste") == "0000102"), "Warning") == "?", "oznaku ?");

            app.Natrag();
            app.CekajStranicu("Izbornik");
            // The with-expression copies Ana with a wrong web password into a new profile "Krivo",
            // which DodajProfil makes active. "Inventura" then shows UnknownPerson and the menu
            // stays on top.
            app.DodajProfil(Aplikacija.Ana with { WebSifra = "krivo" }, "Krivo");
            app.Klik("Inventura");
            app.CekajDijalog("UnknownPerson");
            app.CekajStranicu("Izbornik");
        }

        [Fact]
        public void StockCountLinesAreTypedQuicklyAddedScannedCheckedAndSent()
        {
            using var app = Aplikacija.Pokreni();
            app.DodajProfil(Aplikacija.Ana);
            var inventura = app.OtvoriInventuru("0000101");

            app.Alat("Pošalji");
            // A count with no lines is not sent; only this dialog appears.
            app.CekajDijalog("Lista inventure ne sadrži ni jednu stavku.");

            // typed with the item check (stock of the warehouse shown), then in quick mode without it
            app.Klik("Dodaj");
            var unos = app.CekajStranicu<InputStavkeInventuraView>();
            var prekidaci = Aplikacija.Na(() => Aplikacija.Svi(unos).OfType<Switch>().ToList());
            // Switch 1 turns the item check on, so leaving the ident field looks the item up and
            // shows its name and stock.
            Aplikacija.Na(() => prekidaci[1].IsToggled = true);
            app.Upisi(app.Unosi()[0], "1001");
            app.NapustiPolje(app.Unosi()[0]);
            app.Cekaj(() => !unos.IsBusy && Aplikacija.Svi(unos).OfType<Label>().Any(l => l.Text == "Mlijeko 1L"), "naziv artikla");
            // 500 is the item's total stock in 0000101, the same figure the item check page shows
            // for that warehouse.
            Assert.Contains(Aplikacija.Svi(unos).OfType<Label>(), l => l.Text == string.Format("{0:#,##0.00#}", 500m));
            app.Upisi(app.Unosi()[1], "7");
            app.Klik("Dodaj stavku");
            app.Cekaj(() => inventura.KosaraObservable.Count == 1, "stavku");
            // With the check off and switch 0 on (quick mode), the ident field's Completed event
            // alone adds the line, without a lookup or a quantity.
            Aplikacija.Na(() => { prekidaci[1].IsToggled = false; prekidaci[0].IsToggled = true; });
            app.Upisi(app.Unosi()[0], "1002");
            // SendCompleted plays the keyboard's enter key.
            Aplikacija.Na(() => ((IEntryController)app.Unosi()[0]).SendCompleted());
            app.Cekaj(() => inventura.KosaraObservable.Count == 2, "brzu stavku");
            Aplikacija.Na(() => prekidaci[0].IsToggled = false);
            app.Natrag();
            app.CekajStranicu<InventuraPage>();

            // two scans in a row
            app.Klik("Scan");
            var skener = app.CekajStranicu<ZXingScannerPage>();
            foreach (var kod in new[] { "3850001000042", "3850001000059" })
            {
                var broj = inventura.KosaraObservable.Count;
                // Scan's result is asserted, so a code the page does not take fails here and not
                // as a later timeout.
                Assert.True(Aplikacija.Na(() => skener.Scan(kod)), "skener ne skenira " + kod);
                // Each code is checked first. The green check image on an idle page means the item
                // was found, and "OK" then adds it.
                app.Cekaj(() => !inventura.IsBusy && Aplikacija.Svi(skener).OfType<Image>().Any(i => i.Source is FileImageSource f && f.File == "check_green"), "provjeru " + kod);
                app.Klik("OK");
                app.Cekaj(() => inventura.KosaraObservable.Count == broj + 1, "skeniranu stavku " + kod);
            }
            app.Natrag();
            app.CekajStranicu<InventuraPage>();
            // The quick line has RobaID 0 because it skipped the lookup.
            Assert.Equal(new[] { 1, 0, 3, 4 }, inventura.KosaraObservable.Select(k => k.RobaID));

            app.Klik("Provjera");
            app.Cekaj(() => !inventura.IsBusy, "provjeru");
            // "Provjera" looks up every line, so the quick line gets its name and RobaID 2.
            Assert.Equal(new[] { ("Mlijeko 1L", 1), ("Kruh bijeli", 2), ("Jogurt 0,5L", 3), ("Busilica X100", 4) }, inventura.KosaraObservable.Select(k => (k.Naziv, k.RobaID)));
            var datoteka = Path.Combine(Aplikacija.MapaInventure("0000101"), inventura.CurrentFile + ".csv");
            // The count is also kept as a CSV with no header. The sixth field of its second line,
            // the quick line, must be 100 written in the app's culture, for example "100.00" or
            // "100,00".
            Assert.Equal(Aplikacija.Na(() => 100m.ToString("#,##0.00#", App.CurrentCulture)), File.ReadAllLines(datoteka)[1].Split(';')[5]);

            app.Klik("Napomena");
            Aplikacija.Na(() => Aplikacija.Nadji<Editor>(inventura).Text = "Polica A");
            // Only the dialog titled "Slanje Inventure" is confirmed; any other dialog gets false.
            app.Odgovori(d => d.Title == "Slanje Inventure");
            app.Alat("Pošalji");
            app.CekajToast("Inventura za skladište 0000101 uspješno poslana.");
            var dok = app.Stanje.Data.Dokumenti.Last();
            Assert.Equal(("INV", "0000101", 1, "Polica A", true), (dok.Vrsta, dok.Skladiste, dok.OsobaID, dok.Napomena, dok.Ucitan));
            // Quantities are 7 for the typed line and 1 for the quick line and both scanned lines,
            // since none of these three had a quantity typed.
            Assert.Equal(new[] { (1, 7m), (2, 1m), (3, 1m), (4, 1m) }, dok.Stavke.Select(s => (s.RobaID, s.Kolicina)));
            // A sent count's CSV is kept under "Poslano" and named by the back-end document id.
            Assert.True(File.Exists(Path.Combine(Aplikacija.MapaInventure("0000101"), "Poslano", dok.Id + ".csv")));
            app.CekajUpotrebu("?osobaid=1&upotreba=55", "Slanje inventure");
        }

        [Fact]
        public void StockCountHistoryShowsSentCountsAndCopiesOneIntoTheOpenCount()
        {
            using var app = Aplikacija.Pokreni();
            app.DodajProfil(Aplikacija.Ana);
            var inventura = app.OtvoriInventuru("0000102");
            DodajStavku(app, inventura, "1002", "12");
            app.Odgovori(d => d.Title == "Slanje Inventure");
            app.Alat("Pošalji");
            app.CekajToast("uspješno poslana");
            // The history lists the sent count under this document id.
            var broj = app.Stanje.Data.Dokumenti.Last().Id.ToString();

            inventura = app.OtvoriInventuru("0000102");
            // Sending empties the open count.
            Assert.Empty(inventura.KosaraObservable);
            app.Alat("History");
            app.CekajStranicu("Povijest inventura");
            var povijest = Aplikacija.Na(() => Aplikacija.Nadji<ListView>(app.Vrh));
            var stavka = Aplikacija.Redovi<Models.ListViewItem.HistoryItem>(povijest).Single();
            Assert.Equal((broj, 1), (stavka.FileName, stavka.Count));
            app.Dodirni(povijest, stavka);
            app.CekajStranicu("Detalji inventure");
            // Copying asks one question titled "Napomena"; it is answered yes.
            app.Odgovori(d => d.Title == "Napomena");
            app.Klik("Kopiraj");
            app.CekajToast("Stavke kopirane");
            app.CekajStranicu<InventuraPage>();
            // The copied line keeps ident 1002 and quantity 12, shown as "12.00" or "12,00"
            // depending on the app's culture. The same line starts the open count's CSV.
            Assert.Equal(("1002", Aplikacija.Na(() => 12m.ToString("0.00#", App.CurrentCulture))), (inventura.KosaraObservable.Single().SifraKosare, inventura.KosaraObservable.Single().Kolicina));
            Assert.StartsWith("1002;12", File.ReadAllText(Path.Combine(Aplikacija.MapaInventure("0000102"), inventura.CurrentFile + ".csv")));
        }
    
        [Fact]
        public void CountSentWhileTheCommunicatorIsDownIsMarkedNotLoadedUntilTheListReloads()
        {
            using var app = Aplikacija.Pokreni();
            app.DodajProfil(Aplikacija.Ana);
            var lista = app.OtvoriSkladista();
            var inventura = app.OtvoriInventuru("0000101");
            DodajStavku(app, inventura, "1001");

            // The back-end is told its communicator is down, so the document is stored but not
            // loaded.
            app.Stanje.KomunikatorRadi = false;
            app.Odgovori(d => d.Title == "Slanje Inventure");
            app.Alat("Pošalji");
            app.CekajDijalog("Inventura nije učitana u 4D Wand");
            app.CekajStranicu<Pages.IzborSkladistaPage>();
            var dok = app.Stanje.Data.Dokumenti.Last();
            Assert.Equal(("INV", false), (dok.Vrsta, dok.Ucitan));
            // A notice goes into the back-end outbox, and its file names the document number.
            Assert.Contains("Broj dokumenta: " + dok.Id, File.ReadAllText(app.Stanje.Outbox.Single(o => o.Vrsta == "Obavijest").Datoteka));
            app.Cekaj(() => Aplikacija.Polje(Aplikacija.Redovi<object>(lista).Single(s => Aplikacija.Polje(s, "Skladiste") == "0000101"), "Warning") == "!", "oznaku !");

            app.Stanje.KomunikatorRadi = true;
            app.Alat("Refresh");
            // dok is the back-end's own document object, so its Ucitan flag is polled directly.
            // The list must come back with both warehouses and no marks.
            app.Cekaj(() => dok.Ucitan && !app.Vrh.IsBusy && Aplikacija.Redovi<object>(lista).Count == 2
                && Aplikacija.Redovi<object>(lista).All(s => Aplikacija.Polje(s, "Warning") == ""), "učitanu inventuru");
        }

        /// <summary>"Dodaj": the ident typed and checked, the quantity if given, "Dodaj stavku", back on the count.</summary>
        static void DodajStavku(Aplikacija app, InventuraPage inventura, string ident, string kolicina = null)
        {
            // The line count is read before adding, so the final wait can expect exactly one more.
            var n = Aplikacija.Na(() => inventura.KosaraObservable.Count);
            app.Klik("Dodaj");
            app.CekajStranicu<InputStavkeInventuraView>();
            app.Upisi(app.Unosi()[0], ident);
            app.NapustiPolje(app.Unosi()[0]);
            // Leaving the ident field starts the check, and "Dodaj stavku" is enabled once the
            // item is found.
            app.Cekaj(() => !app.Vrh.IsBusy && Aplikacija.Nadji<Button>(app.Vrh, b => b.Text == "Dodaj stavku").IsEnabled, "potvrdu");
            if (kolicina != null)
                app.Upisi(app.Unosi()[1], kolicina);
            app.Klik("Dodaj stavku");
            app.Cekaj(() => inventura.KosaraObservable.Count == n + 1, "stavku");
            app.Natrag();
            app.CekajStranicu<InventuraPage>();
        }
    }
}
