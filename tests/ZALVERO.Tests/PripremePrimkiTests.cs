/*
 * Exercises receipt preparations (PRP) through the UI. It takes them from the back-end, keeps them
 * on the phone, refreshes and releases them, then fills one by scanning, searching and typing into
 * rows before sending. Back-end state in app.Stanje is changed and read inside lock
 * (app.Stanje.Lock) to simulate other users taking or releasing a document between steps. Helpers
 * open the list, asking for the active warehouse first, open one PRP's lines through the refresh
 * icon and TapCommand, and drive scanning, searching, quantity typing and refused sends.
 */
using System.Linq;
using AndroidStandIn;
using Xamarin.Forms;
using Xunit;
using ZALVERO.Models.PripremePrimki;
using ZALVERO.ViewModels;
using ZALVERO.Views.General;
using ZALVERO.Views.PripremePrimki;

namespace ZALVERO.Tests
{
    /// <summary>My receipt preparations and processing one.</summary>
    public class PripremePrimkiTests
    {
        [Fact]
        public void MyReceiptPreparationsAreTakenRefreshedAndReleased()
        {
            using var app = Aplikacija.Pokreni();
            app.DodajProfil(Aplikacija.Ana);
            var view = OtvoriPripreme(app, "0000101");

            app.Klik("Dodaj dokument");
            OznaciSve(app.CekajStranicu<MultiSelectPRPView>());
            // The button's count shows one free PRP selected for warehouse 0000101.
            app.Klik("Preuzmi pripreme primki (1)");
            app.CekajToast("Preuzeto priprema primki:1");
            app.CekajStranicu<MojePripremePrimkiView>();
            var vm = (PripremePrimkiViewModel)view.BindingContext;
            Assert.Equal(new[] { 201 }, vm.PripremaPrimkeCollection.Select(p => p.PrpId));
            Assert.Equal(3, vm.PripremaPrimkeCollection[0].BrojStavki);
            // Taking the PRP marks it "Preuzet" on the back-end, held by the current login.
            Assert.Equal(("Preuzet", "ana"), Dokument(app, 201));

            // The taken PRP is kept on the phone: back and in again, no warehouse asked.
            app.Natrag();
            app.CekajStranicu("Izbornik");
            app.Klik("Priprema primke");
            view = app.CekajStranicu<MojePripremePrimkiView>();
            vm = (PripremePrimkiViewModel)view.BindingContext;
            // Reopening goes straight to the list without a warehouse prompt, and the stored PRP
            // still has its 3 lines.
            Assert.Equal((201, 3), (vm.PripremaPrimkeCollection.Single().PrpId, vm.PripremaPrimkeCollection[0].Stavke.Count));

            app.Klik("Dodaj dokument");
            // The only free PRP was already taken, so there is nothing left to add.
            app.CekajDijalog("Nema dostupnih priprema primki za odabrano skladište (0000101)");

            app.Odgovori(d => true);
            Aplikacija.Na(() => vm.ReleaseCommand.Execute(vm.PripremaPrimkeCollection[0]));
            app.Cekaj(() => vm.PripremaPrimkeCollection.Count == 0, "oslobađanje");
            // Releasing sets the back-end status to "Slobodan" and clears the user.
            Assert.Equal(("Slobodan", ""), Dokument(app, 201));

            // 4D Wand hands 201 to Ana; the refresh brings it in with its lines.
            lock (app.Stanje.Lock) { var d = app.Stanje.Dokument(201); d.Status = "Preuzet"; d.Korisnik = "ana"; }
            Osvjezi(view);
            // BindingContext is reread on each poll, because the refresh can replace the view
            // model.
            app.Cekaj(() => ((PripremePrimkiViewModel)view.BindingContext).PripremaPrimkeCollection.Count == 1, "osvježavanje");
            Assert.Equal(3, ((PripremePrimkiViewModel)view.BindingContext).PripremaPrimkeCollection[0].Stavke.Count);

            // Another active warehouse shows its own preparations (none held there).
            app.Alat("Promijeni aktivno skladište");
            app.IzaberiSkladiste("0000102");
            app.Cekaj(() => view.FindByName<Label>("AktivnoSkladisteSifraLabel").Text == "0000102", "skladište 0000102");
            // The list follows the active warehouse, and nothing is held in 0000102.
            Assert.Empty(((PripremePrimkiViewModel)view.BindingContext).PripremaPrimkeCollection);
        }

        [Fact]
        public void AReceiptPreparationIsFilledAndSent()
        {
            using var app = Aplikacija.Pokreni();
            app.DodajProfil(Aplikacija.Ana);
            var page = OtvoriStavke(app, 201);
            var vm = (StavkePripremePrimkiViewModel)page.BindingContext;
            StavkaPripremePrimke Stavka(string sifra) => vm.Stavke.First(s => s.Sifra == sifra);
            app.Odgovori(d => true);

            // Scanning with its switch on: the extra code of milk counts 12, twice.
            app.Klik("Skeniranje");
            Aplikacija.Na(() => page.FindByName<Switch>("ScanSwitch").IsToggled = true);
            Skeniraj(app, page, "3850001000028");
            // With the switch on, one scan of this code adds 12 to milk, so two scans give 24.
            app.Cekaj(() => Stavka("1001").Kolicina == 12, "skeniranje");
            Skeniraj(app, page, "3850001000028");
            // The second wait also requires the scanner to be analyzing again, so it is ready for
            // further scans.
            app.Cekaj(() => Stavka("1001").Kolicina == 24 && Aplikacija.Nadji<ZXing.Net.Mobile.Forms.ZXingScannerView>(page).IsAnalyzing, "drugo skeniranje");

            // "Lociranje" with its switch on: bread is not in the document and is added; an unknown code goes to the note.
            app.Klik("Lociranje");
            Trazi(app, page, "3850001000035");
            app.CekajDijalog("Želite li dodati stavku?");
            app.Cekaj(() => vm.Stavke.Any(s => s.Sifra == "1002"), "nova stavka");
            Assert.Equal((4, -4, 1m), (Stavka("1002").RedniBroj, Stavka("1002").StavkaId, Stavka("1002").Kolicina));
            Trazi(app, page, "XYZ-9");
            app.CekajDijalog("Tražena roba nije pronađena u 4D Wandu");
            // The code not found on the back-end is written into the PRP's note.
            app.Cekaj(() => vm.CurrentPRP.Napomena?.Contains("Nepoznata roba: XYZ-9") == true, "napomena");

            // The rows built in code: milk's extra codes, yoghurt's lot button opens its lots.
            var mlijeko = Aplikacija.Redak(page, Stavka("1001"));
            Aplikacija.TapniOznaku(mlijeko, "Dodatne šifre");
            // The dialog lists the milk's extra codes, including the one scanned above.
            Assert.Contains("3850001000028", app.CekajDijalog("Dodatne šifre").Message);
            app.Cekaj(() => !page.IsBusy, "slobodnu stranicu");
            // The yoghurt row's button is found by StyleId "serijskiLotButton" and clicked.
            Aplikacija.Na(() => ((IButtonController)Aplikacija.Nadji<Button>(Aplikacija.Redak(page, Stavka("2001")), b => b.StyleId == "serijskiLotButton")).SendClicked());
            app.CekajStranicu("Lot brojevi stavke");
            app.Natrag();
            app.CekajStranicu<StavkePRPView>();

            // A quantity typed into a row is saved on the phone when the field is left; "Naručeno" levels it.
            UpisiKolicinu(app, page, Stavka("1001"), "30");
            app.Cekaj(() => !page.IsBusy, "spremanje");
            // Leaving the field stores 30 in the phone's table.
            Assert.Equal(30m, Spremljeno("1001"));
            Aplikacija.TapniOznaku(mlijeko, "Naručeno");
            // "Naručeno" sets the quantity to the ordered amount, which is 24 here, and stores it.
            app.Cekaj(() => !page.IsBusy && Stavka("1001").Kolicina == 24, "izjednačavanje");
            Assert.Equal(24m, Spremljeno("1001"));

            // Sort by name.
            app.Klik("Sort");
            Aplikacija.Na(() => page.FindByName<Picker>("sortPicker").SelectedItem = "Naziv");
            // The lines are ordered alphabetically by name after the picker changes.
            Assert.Equal(new[] { "Busilica X100", "Jogurt 0,5L", "Kruh bijeli", "Mlijeko 1L" }, vm.Stavke.Select(s => s.Naziv));

            app.Alat("Pošalji");
            app.CekajToast("Priprema primke je uspješno poslana.");
            app.CekajStranicu<MojePripremePrimkiView>();
            Assert.Empty(((PripremePrimkiViewModel)app.Vrh.BindingContext).PripremaPrimkeCollection);
            lock (app.Stanje.Lock)
            {
                var d = app.Stanje.Dokument(201);
                Assert.Equal("Zatvoren", d.Status);
                Assert.Contains("Nepoznata roba: XYZ-9", d.Napomena);
                // The received milk (24) and bread (1) are reflected in warehouse 0000101 stock as
                // 524 and 101.
                Assert.Equal((524m, 101m), (app.Stanje.NaStanju(1, "0000101"), app.Stanje.NaStanju(2, "0000101")));
            }
            // The e-mail is queued after sending, so it is polled for under the back-end lock.
            app.Cekaj(() => { lock (app.Stanje.Lock) return app.Stanje.Outbox.Any(o => o.Vrsta == "Email" && o.Naslov == "PripremaPrimke: 1 - Dobavljac Veliki d.d."); }, "e-mail");
        }

        [Fact]
        public void PreparationsTakenOrReleasedElsewhereAreDropped()
        {
            using var app = Aplikacija.Pokreni();
            app.DodajProfil(Aplikacija.Ana);
            var view = OtvoriPripreme(app, "0000101");
            var vm = (PripremePrimkiViewModel)view.BindingContext;

            app.Klik("Dodaj dokument");
            OznaciSve(app.CekajStranicu<MultiSelectPRPView>());
            // Another user takes 201 on the back-end while the selection page is still open.
            lock (app.Stanje.Lock) { var d = app.Stanje.Dokument(201); d.Status = "Preuzet"; d.Korisnik = "ivo"; }
            app.Klik("Preuzmi pripreme primki (1)");
            // The take attempt reports which user holds the document, and the toast counts 0
            // taken.
            Assert.Contains("Dokument je preuzeo korisnik ivo", app.CekajDijalog("Sljedeće pripreme primki trenutno nije moguće preuzeti").Message);
            app.CekajToast("Preuzeto priprema primki:0");
            Assert.Empty(vm.PripremaPrimkeCollection);
            Assert.Equal(("Preuzet", "ivo"), Dokument(app, 201));

            // Held by Ana, then released in 4D Wand: opening it drops it.
            lock (app.Stanje.Lock) app.Stanje.Dokument(201).Korisnik = "ana";
            app.Odgovori(d => true);
            Osvjezi(view);
            // vm is reassigned on each poll so the steps below use the view model the refresh
            // produced.
            app.Cekaj(() => (vm = (PripremePrimkiViewModel)view.BindingContext).PripremaPrimkeCollection.Count == 1, "osvježavanje");
            lock (app.Stanje.Lock) { var d = app.Stanje.Dokument(201); d.Status = "Slobodan"; d.Korisnik = ""; }
            Aplikacija.Na(() => vm.TapCommand.Execute(vm.PripremaPrimkeCollection[0]));
            // Opening a PRP that was released elsewhere shows this dialog and removes it from the
            // phone list.
            app.CekajDijalog("Priprema primke koju želite obraditi je oslobođena u 4D Wandu");
            app.Cekaj(() => vm.PripremaPrimkeCollection.Count == 0, "brisanje");
            Assert.IsType<MojePripremePrimkiView>(app.Vrh);
        }

        [Fact]
        public void WhatCannotBeReceivedIsNotSent()
        {
            using var app = Aplikacija.Pokreni();
            app.DodajProfil(Aplikacija.Ana);
            var page = OtvoriStavke(app, 201);
            var vm = (StavkePripremePrimkiViewModel)page.BindingContext;
            StavkaPripremePrimke Stavka(string sifra) => vm.Stavke.FirstOrDefault(s => s.Sifra == sifra);

            // Scanning with its switch off only locates the line and closes the camera.
            app.Klik("Skeniranje");
            Skeniraj(app, page, "3850001000011");
            // With the switch off, the scan only moves to the milk line: the scanner layout closes
            // and milk's quantity stays 0.
            app.Cekaj(() => !page.FindByName<Grid>("_scannerLayout").IsVisible && Aplikacija.Nadji<ZXing.Net.Mobile.Forms.ZXingScannerView>(page).IsAnalyzing, "zatvaranje kamere");
            Assert.Equal(0m, Stavka("1001").Kolicina);

            // An unknown ident answered NE adds nothing; answered DA it adds a line, typed to 0 in its row.
            app.Odgovori(d => !(d.Message ?? "").Contains("Želite li dodati stavku?"));
            app.Klik("Lociranje");
            Trazi(app, page, "3850001000035");
            app.CekajDijalog("Želite li dodati stavku?");
            app.Cekaj(() => !page.IsBusy, "lociranje");
            // Answering no to the add question leaves bread absent from the lines.
            Assert.Null(Stavka("1002"));
            app.Odgovori(d => true);
            Trazi(app, page, "3850001000035");
            app.Cekaj(() => Stavka("1002") != null, "nova stavka");
            UpisiKolicinu(app, page, Stavka("1002"), "0");
            // A hand-made line with quantity 0 blocks sending with this warning.
            Posalji(app, page, "Stavka je ručno kreirana i sadrži količinu nula (0).");

            // Deleted from its row, the hand-made line no longer holds the send up.
            Aplikacija.TapniOznaku(Aplikacija.Redak(page, Stavka("1002")), "Obriši stavku");
            app.Cekaj(() => Stavka("1002") == null, "brisanje");

            // A lot item needs its lots, and a serial one its serials (serial entry is mandatory for PRP).
            UpisiKolicinu(app, page, Stavka("2001"), "1");
            app.CekajStranicu("Lot brojevi stavke");
            app.Natrag();
            app.CekajStranicu<StavkePRPView>();
            Posalji(app, page, "Na stavci nije upisana ispravna količina lotova.");
            // Setting the lot line back to 0 removes it as the blocker, so the next refusal comes
            // from the serial line.
            UpisiKolicinu(app, page, Stavka("2001"), "0");
            app.Cekaj(() => !page.IsBusy, "spremanje");
            // "Naručeno" on the serial item opens its serial page, which is also left empty.
            Aplikacija.TapniOznaku(Aplikacija.Redak(page, Stavka("3001")), "Naručeno");
            app.CekajStranicu("Serijski brojevi stavke");
            app.Natrag();
            app.CekajStranicu<StavkePRPView>();
            Posalji(app, page, "Na stavci nije upisana ispravna količina serijskih.");

            // After the refused sends, the PRP is still held by the profile on the back-end.
            Assert.Equal(("Preuzet", "ana"), Dokument(app, 201));
        }

        /// <summary>
        /// Attempts a send that must be refused: it waits for an idle page, expects the given
        /// warning, then clears Dialogs.
        /// </summary>
        static void Posalji(Aplikacija app, StavkePRPView page, string upozorenje)
        {
            app.Cekaj(() => !page.IsBusy, "slobodnu stranicu");
            app.Alat("Pošalji");
            app.CekajDijalog(upozorenje);
            Dialogs.Clear();
        }

        /// <summary>
        /// The scanner is captured inside the wait, so once the wait ends it is non-null and
        /// analyzing; Scan's result must be true.
        /// </summary>
        static void Skeniraj(Aplikacija app, StavkePRPView page, string kod)
        {
            var skener = (ZXing.Net.Mobile.Forms.ZXingScannerView)null;
            app.Cekaj(() => (skener = Aplikacija.Nadji<ZXing.Net.Mobile.Forms.ZXingScannerView>(page)) != null && skener.IsAnalyzing, "kameru");
            Assert.True(Aplikacija.Na(() => skener.Scan(kod)));
        }

        /// <summary>Types the ident into "Lociranje" (switch on) and presses search.</summary>
        static void Trazi(Aplikacija app, StavkePRPView page, string ident)
        {
            app.Cekaj(() => !page.IsBusy, "slobodnu stranicu");
            Aplikacija.Na(() =>
            {
                page.FindByName<Switch>("PretragaSwitch").IsToggled = true;
                var trazi = page.FindByName<SearchBar>("PretragaInput");
                trazi.Text = ident;
                trazi.OnSearchButtonPressed();
            });
        }

        /// <summary>Types a quantity into the line's row and leaves the field.</summary>
        static void UpisiKolicinu(Aplikacija app, StavkePRPView page, StavkaPripremePrimke stavka, string kolicina)
        {
            app.Cekaj(() => !page.IsBusy, "slobodnu stranicu");
            var polje = Aplikacija.Na(() => Aplikacija.Nadji<Entry>(Aplikacija.Redak(page, stavka)));
            Aplikacija.Na(() => polje.Text = kolicina);
            Aplikacija.OstaviPolje(polje);
        }

        /// <summary>The line's quantity as stored on the phone.</summary>
        static decimal Spremljeno(string sifra) => Aplikacija.Na(() =>
            DependencyService.Get<ZALVERO.Interfaces.ISql>().GetConnection().Table<StavkaPripremePrimke>().First(s => s.Sifra == sifra).Kolicina);

        /// <summary>Takes the PRP for Ana on the back-end, refreshes "Pripreme primki" and taps its row.</summary>
        static StavkePRPView OtvoriStavke(Aplikacija app, int prpId)
        {
            // The back-end marks the PRP as taken by the profile so that the refresh brings it
            // onto the phone.
            lock (app.Stanje.Lock) { var d = app.Stanje.Dokument(prpId); d.Status = "Preuzet"; d.Korisnik = "ana"; }
            var view = OtvoriPripreme(app, "0000101");
            app.Odgovori(d => true);
            Osvjezi(view);
            var vm = (PripremePrimkiViewModel)null;
            app.Cekaj(() => (vm = (PripremePrimkiViewModel)view.BindingContext).PripremaPrimkeCollection.Count == 1, "osvježavanje");
            Aplikacija.Na(() => vm.TapCommand.Execute(vm.PripremaPrimkeCollection.First(p => p.PrpId == prpId)));
            return app.CekajStranicu<StavkePRPView>();
        }

        /// <summary>The refresh icon of "Pripreme primki".</summary>
        static void Osvjezi(MojePripremePrimkiView view) =>
            Aplikacija.Na(() => ((IMenuItemController)view.ToolbarItems.First(t => t.IconImageSource is FileImageSource f && f.File == "refresh")).Activate());

        /// <summary>Every free PRP listed is selected (CollectionView rows are not realized).</summary>
        static void OznaciSve(MultiSelectPRPView izbor) => Aplikacija.Na(() =>
            Aplikacija.Nadji<CollectionView>(izbor).SelectedItems = ((PripremePrimkiViewModel)izbor.BindingContext).PripremaPrimkeCollection.Cast<object>().ToList());

        static (string, string) Dokument(Aplikacija app, int id)
        {
            // Status and user are read together under the back-end lock.
            lock (app.Stanje.Lock) { var d = app.Stanje.Dokument(id); return (d.Status, d.Korisnik); }
        }

        /// <summary>Izbornik "Priprema primke"; the first time the active warehouse is asked for.</summary>
        static MojePripremePrimkiView OtvoriPripreme(Aplikacija app, string skladiste)
        {
            app.Klik("Priprema primke");
            app.IzaberiSkladiste(skladiste);
            return app.CekajStranicu<MojePripremePrimkiView>();
        }
    }
}
