/*
 * End-to-end tests of the order side of the app: the partner list, typing and scanning order
 * lines, order history, and sending when the back-end communicator is down. Each test starts a
 * fresh app with Aplikacija.Pokreni in a using block, adds Ana's profile, and navigates by clicks,
 * toolbar items and taps. Dialogs are answered by registering an Odgovori handler before the
 * action that raises them, and asynchronous work is awaited with Cekaj conditions. Results are
 * checked against back-end state in app.Stanje, against CSV files under the partner's order
 * folder, and against status rows from IFileHelper.SelectStatus.
 */
using System.Linq;
using AndroidStandIn;
using Xamarin.Forms;
using Xunit;
using ZALVERO.Models.ListViewItem;
using ZALVERO.Views.General;
using ZALVERO.Views.Narudzba;

namespace ZALVERO.Tests
{
    /// <summary>Partners, orders, order history, notices and usage records.</summary>
    public class NarudzbeTests
    {
        /// <summary>
        /// Walks the partner list: the name filter, the "?" marker for unsent baskets, sending all
        /// baskets at once, and a profile whose web code the back-end rejects.
        /// </summary>
        [Fact]
        public void PartnerListShowsTheCustomersFiltersAndSendsAllUnsent()
        {
            using var app = Aplikacija.Pokreni();
            app.DodajProfil(Aplikacija.Ana);
            var lista = app.OtvoriPartnere();

            var partneri = Aplikacija.Redovi<PartnerItem>(lista);
            // The expected names are compared in order, so this also checks how the list is
            // sorted.
            Assert.Equal(new[] { "Kupac Centrala - Poslovnica Split", "Kupac Centrala d.o.o.", "Trgovina Mala j.d.o.o." }, partneri.Select(p => p.PartnerNaziv));
            Assert.All(partneri, p => Assert.Equal("", p.Warning));
            // Waits for a usage record whose query carries person 1 and code 20 and whose body
            // contains Ana's name.
            app.CekajUpotrebu("?osobaid=1&upotreba=20", "\"Ime\":\"Ana\"");

            app.Alat("Pošalji sve narudžbe");
            // No basket exists yet, so sending all reports that there is nothing to send.
            app.CekajDijalog("Nema narudžbi za poslati");

            app.Alat("Pretraga");
            // The search bar appears on the top page only after "Pretraga" is clicked.
            var filter = Aplikacija.Na(() => Aplikacija.Nadji<SearchBar>(app.Vrh));
            Aplikacija.Na(() => filter.Text = "mala");
            Assert.Equal(new[] { "Trgovina Mala j.d.o.o." }, Aplikacija.Redovi<PartnerItem>(lista).Select(p => p.PartnerNaziv));
            // The filter is cleared so that the row lookup below sees all three partners again.
            Aplikacija.Na(() => filter.Text = "");

            // an unsent basket gets "?", the filter "?" shows it, "Pošalji sve narudžbe" sends it
            app.Dodirni(lista, Aplikacija.Redovi<PartnerItem>(lista).Single(p => p.PartnerNaziv == "Trgovina Mala j.d.o.o."));
            // Adding code 1002 with quantity 4 creates an unsent basket for this partner. After
            // the send, that becomes item 2, quantity 4, on partner 12's document.
            app.DodajStavku(app.CekajStranicu<NarudzbaPage>(), "1002", "4");
            app.Natrag();
            app.CekajStranicu<Pages.IzborPartneraPage>();
            app.Cekaj(() => Aplikacija.Redovi<PartnerItem>(lista).Single(p => p.PartnerNaziv == "Trgovina Mala j.d.o.o.").Warning == "?", "oznaku ?");
            Aplikacija.Na(() => filter.Text = "?");
            Assert.Equal(new[] { "Trgovina Mala j.d.o.o." }, Aplikacija.Redovi<PartnerItem>(lista).Select(p => p.PartnerNaziv));

            // a basket left on the storage with no status row (a new database) is marked "?" and sent too
            System.IO.File.WriteAllText(System.IO.Path.Combine(Aplikacija.MapaNarudzbe("Kupac Centrala d.o.o."), "250101-080000.csv"), "1001;2;1;1;\n");
            Aplikacija.Na(() => filter.Text = "");
            app.Alat("Refresh");
            // Refresh must find the file-only basket, so two partners carry "?" once the page is
            // no longer busy.
            app.Cekaj(() => !app.Vrh.IsBusy && Aplikacija.Redovi<PartnerItem>(lista).Count(p => p.Warning == "?") == 2, "oznake ?");

            // This handler returns a bool rather than a button text, and it is true only for the
            // send-all confirmation.
            app.Odgovori(d => d.Title == "Slanje SVIH narudžbi");
            app.Alat("Pošalji sve narudžbe");
            app.CekajToast("Narudžba za Trgovina Mala j.d.o.o. uspješno odrađena.");
            app.CekajToast("Narudžba za Kupac Centrala d.o.o. uspješno odrađena.");
            // The list reloads after the send, and every marker must be gone.
            app.Cekaj(() => !app.Vrh.IsBusy && Aplikacija.Redovi<PartnerItem>(lista).Count == 3, "novi popis");
            Assert.All(Aplikacija.Redovi<PartnerItem>(lista), p => Assert.Equal("", p.Warning));
            var dok = app.Stanje.Data.Dokumenti.Single(d => d.Vrsta == "NAR" && d.PartnerID == 12);
            Assert.Equal(("NAR", 12, true), (dok.Vrsta, dok.PartnerID, dok.Ucitan));
            Assert.Equal((2, 4m), (dok.Stavke.Single().RobaID, dok.Stavke.Single().Kolicina));
            dok = app.Stanje.Data.Dokumenti.Single(d => d.Vrsta == "NAR" && d.PartnerID == 10);
            Assert.Equal((true, 1, 2m), (dok.Ucitan, dok.Stavke.Single().RobaID, dok.Stavke.Single().Kolicina));
            // Sending returns person 1's status row for partner 10 to "Ready".
            Assert.Equal("Ready", Aplikacija.Na(() => DependencyService.Get<Interfaces.IFileHelper>().SelectStatus(1, 10).Single().StatusValue));
            app.CekajUpotrebu("?osobaid=1&upotreba=54", "Slanje SVIH narud");

            // a web user the back-end does not know
            app.Natrag();
            app.CekajStranicu("Izbornik");
            // A copy of Ana's profile with a wrong web code, under the name "Krivo". Opening
            // orders with it fails and returns to the menu.
            app.DodajProfil(Aplikacija.Ana with { WebSifra = "krivo" }, "Krivo");
            app.Klik("Narudžba");
            app.CekajDijalog("Osoba nije pronađena.");
            app.CekajStranicu("Izbornik");
        }

        /// <summary>
        /// Builds one basket from a typed unknown code, a typed checked code and a scanned barcode.
        /// It then edits, checks, merges and sends that basket.
        /// </summary>
        [Fact]
        public void OrderLinesAreTypedScannedEditedCheckedMergedAndSent()
        {
            using var app = Aplikacija.Pokreni();
            app.DodajProfil(Aplikacija.Ana);
            app.OtvoriPartnere();

            // the warehouses whose stock the item lookup shows
            app.Alat("Skladišta za prikaz zalihe");
            var izbor = app.CekajStranicu<SelectSkladistaView>();
            var pregled = Aplikacija.Na(() => Aplikacija.Nadji<CollectionView>(izbor));
            // Selects every warehouse in the list. The button text "Izbor (2)" below shows that
            // there are two.
            Aplikacija.Na(() => { foreach (var s in (System.Collections.IEnumerable)pregled.ItemsSource) pregled.SelectedItems.Add(s); });
            app.Klik("Izbor (2)");
            app.CekajToast("Skladišta za prikaz zalihe ažurirana");
            var narudzba = app.OtvoriNarudzbu("Kupac Centrala d.o.o.");

            // typed, first with the item check off (unknown line), then on; quantity 0 is refused
            app.Klik("Dodaj");
            var unos = app.CekajStranicu<InputStavkeNarudzbeView>();
            app.Upisi(app.Unosi()[0], "1001");
            app.NapustiPolje(app.Unosi()[0]);
            app.Cekaj(() => !unos.IsBusy && Aplikacija.Svi(unos).OfType<Label>().Any(l => l.Text == "Nepoznati artikl"), "potvrdu");
            app.Upisi(app.Unosi()[1], "0");
            // Quantity 0 is refused, so the basket stays empty until quantity 2 is added.
            app.Klik("Dodaj stavku");
            app.Upisi(app.Unosi()[1], "2");
            app.Klik("Dodaj stavku");
            app.Cekaj(() => narudzba.KosaraObservable.Count == 1, "stavku");
            Aplikacija.Na(() => Aplikacija.Nadji<Switch>(unos).IsToggled = true);
            app.Upisi(app.Unosi()[0], "1001");
            app.NapustiPolje(app.Unosi()[0]);
            app.Cekaj(() => !unos.IsBusy && Aplikacija.Svi(unos).OfType<Label>().Any(l => l.Text == "Mlijeko 1L"), "naziv artikla");
            // With the check on, the lookup shows stock for both warehouses chosen earlier.
            Assert.Equal(new[] { "Veleprodaja Zagreb", "Maloprodaja Split" }, Aplikacija.Na(() => Aplikacija.Svi(unos).OfType<Label>().Select(l => l.Text).Where(t => t.Contains("prodaja")).ToList()));
            app.Klik("Dodaj stavku");
            app.Cekaj(() => narudzba.KosaraObservable.Count == 2, "drugu stavku");
            // The unknown line keeps RobaID 0, and the checked line resolves to RobaID 1.
            Assert.Equal(new[] { ("Nepoznati artikl", 0), ("Mlijeko 1L", 1) }, narudzba.KosaraObservable.Select(k => (k.Naziv, k.RobaID)));
            app.Natrag();
            app.CekajStranicu<NarudzbaPage>();

            // scanned
            app.Klik("Scan");
            var skener = app.CekajStranicu<Views.Scanner.NarudzbaScannerView>();
            // Scan returns true here, and the scanned barcode resolves to "Kruh bijeli".
            Assert.True(Aplikacija.Na(() => Aplikacija.Nadji<ZXing.Net.Mobile.Forms.ZXingScannerView>(skener).Scan("3850001000035")));
            app.Cekaj(() => Aplikacija.Svi(skener).OfType<Label>().Any(l => l.Text == "Kruh bijeli"), "skenirani artikl");
            app.Klik("OK");
            app.Cekaj(() => narudzba.KosaraObservable.Count == 3, "skeniranu stavku");
            app.Natrag();
            app.CekajStranicu<NarudzbaPage>();

            // edit the scanned line
            app.Dodirni(Aplikacija.Na(() => Aplikacija.Nadji<ListView>(narudzba)), narudzba.KosaraObservable[2]);
            app.CekajStranicu<InputStavkeNarudzbeView>();
            app.Upisi(app.Unosi()[1], "3");
            app.Klik("Ažuriraj stavku");
            app.CekajStranicu<NarudzbaPage>();

            app.Klik("Provjera");
            app.Cekaj(() => !narudzba.IsBusy, "provjeru");
            // After "Provjera", the first line, typed as unknown, is resolved to "Mlijeko 1L" with
            // RobaID 1. Its stock is the value 520 formatted with "#,##0.00#" in
            // App.CurrentCulture.
            Assert.Equal(("Mlijeko 1L", 1, Aplikacija.Na(() => 520m.ToString("#,##0.00#", App.CurrentCulture))), Aplikacija.Na(() => (narudzba.KosaraObservable[0].Naziv, narudzba.KosaraObservable[0].RobaID, narudzba.KosaraObservable[0].Zaliha)));

            app.Klik("Napomena");
            Aplikacija.Na(() => Aplikacija.Nadji<Editor>(narudzba).Text = "Dostava ujutro");

            app.Odgovori(d => d.Kind == DialogKind.ActionSheet ? "Pregled spojenih stavki" : null);
            app.Klik("Više");
            var spojene = app.CekajStranicu<MergeStavkeView>();
            var redovi = Aplikacija.Na(() => ((ViewModels.Shared.StavkeViewModel)spojene.BindingContext).Stavke.ToList());
            // The merge view groups lines by the code as entered. Code 1001 gives 2 + 1 = 3 from
            // two lines, and the barcode gives 3 from one edited line.
            Assert.Equal(new[] { ("1001", 3m, 2), ("3850001000035", 3m, 1) }, redovi.Select(r => (r.Ident, r.Kolicina, r.BrojStavki)));
            app.Klik("Izlaz");
            app.CekajStranicu<NarudzbaPage>();

            app.Odgovori(d => d.Title == "Slanje narudžbe");
            app.Alat("Pošalji");
            app.CekajToast("Narudžba za Kupac Centrala d.o.o. uspješno odrađena.");
            var dok = app.Stanje.Data.Dokumenti.Last();
            Assert.Equal(("NAR", 10, 1, "Dostava ujutro", true), (dok.Vrsta, dok.PartnerID, dok.OsobaID, dok.Napomena, dok.Ucitan));
            // The sent document keeps every basket line separately, not the merged totals.
            Assert.Equal(new[] { (1, 2m), (1, 1m), (2, 3m) }, dok.Stavke.Select(s => (s.RobaID, s.Kolicina)));
            // The sent basket is kept under "Poslano", named by the back-end document id.
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(Aplikacija.MapaNarudzbe("Kupac Centrala d.o.o."), "Poslano", dok.Id + ".csv")));
            Assert.Equal("Ready", Aplikacija.Na(() => DependencyService.Get<Interfaces.IFileHelper>().SelectStatus(1, 10).Single().StatusValue));
            app.CekajUpotrebu("?osobaid=1&upotreba=54", "Slanje narud");
        }

        /// <summary>
        /// Checks that an empty basket is refused, that deleting a line rewrites the CSV, and that
        /// deleting the whole document removes the file and resets the status row.
        /// </summary>
        [Fact]
        public void EmptyOrderIsRefusedDeletedLineLeavesTheFileAndDeleteDocumentResetsTheStatus()
        {
            using var app = Aplikacija.Pokreni();
            app.DodajProfil(Aplikacija.Ana);
            var narudzba = app.OtvoriNarudzbu("Kupac Centrala d.o.o.");
            var datoteka = System.IO.Path.Combine(Aplikacija.MapaNarudzbe("Kupac Centrala d.o.o."), narudzba.CurrentFile + ".csv");

            app.Alat("Pošalji");
            app.CekajDijalog("Narudžba nema stavki koje je moguće poslati");

            app.DodajStavku(narudzba, "1001", "2");
            app.DodajStavku(narudzba, "1002", "5");
            // Tapping the first line (1001) opens the edit page. Its single toolbar item deletes
            // the line once "Brisanje stavke" is confirmed.
            app.Dodirni(Aplikacija.Na(() => Aplikacija.Nadji<ListView>(narudzba)), narudzba.KosaraObservable[0]);
            var izmjena = app.CekajStranicu<InputStavkeNarudzbeView>();
            app.Odgovori(d => d.Title == "Brisanje stavke");
            Aplikacija.Na(() => ((IMenuItemController)izmjena.ToolbarItems.Single()).Activate());
            app.CekajStranicu<NarudzbaPage>();
            app.Cekaj(() => narudzba.KosaraObservable.Count == 1, "brisanje stavke");
            // Only the 1002 line remains. Its quantity is formatted with "0.00#" in the current
            // culture, and it is still marked as an unknown item with id 0.
            Assert.Equal(new[] { $"1002;{Aplikacija.Na(() => 5m.ToString("0.00#", App.CurrentCulture))};1;1;;-;Nepoznati artikl;0;-" }, System.IO.File.ReadAllLines(datoteka));

            app.Klik("Napomena");
            Aplikacija.Na(() => Aplikacija.Nadji<Editor>(narudzba).Text = "Hitno");
            app.Natrag();
            app.CekajStranicu<Pages.IzborPartneraPage>();
            // The basket is reopened before it is deleted. Deleting through the "Više" action
            // sheet also clears the "Hitno" note from the status row.
            narudzba = app.OtvoriNarudzbu("Kupac Centrala d.o.o.");
            app.Odgovori(d => d.Kind == DialogKind.ActionSheet ? "Izbriši dokument" : d.Title == "Brisanje dokumenta");
            app.Klik("Više");
            app.CekajStranicu<Pages.IzborPartneraPage>();
            Assert.False(System.IO.File.Exists(datoteka));
            var status = Aplikacija.Na(() => DependencyService.Get<Interfaces.IFileHelper>().SelectStatus(1, 10).Single());
            Assert.Equal(("Ready", ""), (status.StatusValue, status.Napomena));
        }

        /// <summary>
        /// Sends one basket, then uses the history to copy that order back into a fresh basket and
        /// to delete the history entry.
        /// </summary>
        [Fact]
        public void OrderHistoryShowsSentOrdersCopiesOneIntoTheOpenOrderAndDeletes()
        {
            using var app = Aplikacija.Pokreni();
            app.DodajProfil(Aplikacija.Ana);
            var narudzba = app.OtvoriNarudzbu("Kupac Centrala d.o.o.");
            app.DodajStavku(narudzba, "1002", "3");
            app.Odgovori(d => d.Title == "Slanje narudžbe");
            app.Alat("Pošalji");
            app.CekajToast("uspješno odrađena");
            // The history entry for this order is named by this document id.
            var broj = app.Stanje.Data.Dokumenti.Last().Id.ToString();

            narudzba = app.OtvoriNarudzbu("Kupac Centrala d.o.o.");
            // After a successful send, reopening the partner's order starts an empty basket.
            Assert.Empty(narudzba.KosaraObservable);
            app.Alat("History");
            app.CekajStranicu("Povijest narudžbi");
            var povijest = Aplikacija.Na(() => Aplikacija.Nadji<ListView>(app.Vrh));
            var stavka = Aplikacija.Redovi<HistoryItem>(povijest).Single();
            Assert.Equal((broj, 1), (stavka.FileName, stavka.Count));
            app.Dodirni(povijest, stavka);
            app.CekajStranicu("Detalji narudžbe");
            // The copy asks a dialog titled "Napomena", and this handler answers it with true.
            app.Odgovori(d => d.Title == "Napomena");
            app.Klik("Kopiraj");
            app.CekajToast("Stavke kopirane");
            app.CekajStranicu<NarudzbaPage>();
            // The copied line gets code 1002 and index "1", and it is written to the new basket
            // file with quantity 3.
            Assert.Equal(("1002", "1"), (narudzba.KosaraObservable.Single().SifraKosare, narudzba.KosaraObservable.Single().Index));
            Assert.StartsWith("1002;3", System.IO.File.ReadAllText(System.IO.Path.Combine(Aplikacija.MapaNarudzbe("Kupac Centrala d.o.o."), narudzba.CurrentFile + ".csv")));

            app.Alat("History");
            app.CekajStranicu("Povijest narudžbi");
            povijest = Aplikacija.Na(() => Aplikacija.Nadji<ListView>(app.Vrh));
            // Deleting through the static page method removes the list entry and its file.
            Aplikacija.Na(() => Pages.History.HistoryPage.DeleteItemFromList(Aplikacija.Redovi<HistoryItem>(povijest).Single()));
            Assert.Empty(Aplikacija.Redovi<HistoryItem>(povijest));
            Assert.False(System.IO.File.Exists(stavka.FilePath));
        }

        /// <summary>
        /// When the back-end cannot load a sent order, the order is flagged "NoLoad" with "!" on
        /// the partner and a notice is queued. A later refresh with the communicator running loads
        /// it and clears the flag.
        /// </summary>
        [Fact]
        public void OrderSentWhileTheCommunicatorIsDownIsMarkedNotLoadedAndTheNoticeIsSent()
        {
            using var app = Aplikacija.Pokreni();
            app.DodajProfil(Aplikacija.Ana);
            var narudzba = app.OtvoriNarudzbu("Kupac Centrala d.o.o.");
            // Index 1 of the navigation stack is the partner list beneath the open order.
            var lista = Aplikacija.Na(() => Aplikacija.Nadji<ListView>(narudzba.Navigation.NavigationStack[1]));
            app.DodajStavku(narudzba, "1001", "2");
            // the partner list's echo (sent after the list loads) has come back before the communicator goes down
            app.Cekaj(() => Aplikacija.Na(() => App.Solnevan.IsOpen), "socket");
            // This is a fixed one-second pause, not a condition, so the timing of the echo decides
            // whether it is long enough.
            System.Threading.Thread.Sleep(1000);
            // With the communicator off, the back-end stores the document with Ucitan false.
            app.Stanje.KomunikatorRadi = false;
            app.Odgovori(d => d.Title == "Slanje narudžbe");
            app.Alat("Pošalji");
            app.CekajDijalog("Narudžba nije učitana u 4D Wand");
            app.CekajStranicu<Pages.IzborPartneraPage>();

            var dok = app.Stanje.Data.Dokumenti.Last();
            Assert.Equal(("NAR", 10, false), (dok.Vrsta, dok.PartnerID, dok.Ucitan));
            var obavijest = app.Stanje.Outbox.Single(o => o.Vrsta == "Obavijest");
            Assert.Contains("Broj dokumenta: " + dok.Id, System.IO.File.ReadAllText(obavijest.Datoteka));
            var status = Aplikacija.Na(() => DependencyService.Get<Interfaces.IFileHelper>().SelectStatus(1, 10).Single());
            // The status row records "NoLoad" and the document number, and from it the partner
            // list shows "!".
            Assert.Equal(("NoLoad", dok.Id.ToString()), (status.StatusValue, status.BrojNarudzbe));
            app.Cekaj(() => Aplikacija.Redovi<PartnerItem>(lista).Single(p => p.PartnerNaziv == "Kupac Centrala d.o.o.").Warning == "!", "oznaku !");

            // the communicator is back: reloading the list loads the order and clears the marker
            app.Stanje.KomunikatorRadi = true;
            app.Alat("Refresh");
            // dok is the back-end's own document object, so its Ucitan turns true when the refresh
            // loads the order.
            app.Cekaj(() => dok.Ucitan && !app.Vrh.IsBusy && Aplikacija.Redovi<PartnerItem>(lista).Count == 3
                && Aplikacija.Redovi<PartnerItem>(lista).All(p => p.Warning == ""), "učitanu narudžbu");
        }
    }
}
