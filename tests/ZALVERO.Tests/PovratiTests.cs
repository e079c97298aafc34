/*
 * Drives the returns module end to end through the UI. Each test starts the app, adds a profile
 * and walks the returns list, the header page with its type, warehouse and partner pickers, and
 * the line pages. It then checks both the view models and the back-end data the app posts to.
 * Private helpers wrap the repeated gestures: NoviPovrat builds a return up to its lines page,
 * DodajBrzo adds one line in quick mode, IzaberiPartnera and Trazi drive the partner search, and
 * Polje, Upisi and Napusti find named controls and fire focus changes. Waits go through app.Cekaj
 * with a label naming the awaited state.
 */
using System.Linq;
using System.Reflection;
using AndroidStandIn;
using Xamarin.Forms;
using Xunit;
using ZALVERO.Models;
using ZALVERO.Models.Dto;
using ZALVERO.Models.Povrati;
using ZALVERO.Models.Shared;
using ZALVERO.Views.General;
using ZALVERO.Views.Povrati;
using ZALVERO.Views.Shared;

namespace ZALVERO.Tests
{
    /// <summary>Returns (Povrati) and the pickers Taskmania opens.</summary>
    public class PovratiTests
    {
        [Fact]
        public void NewReturnAsksForWarehouseAndPartnerThenIsListedDeletedBySwipe()
        {
            using var app = Aplikacija.Pokreni();
            app.DodajProfil(Aplikacija.Ana);
            var lista = OtvoriPovrate(app);

            app.Klik("Dodaj dokument");
            var zaglavlje = app.CekajStranicu<CreatePovratView>();
            var tip = Aplikacija.Na(() => Aplikacija.Nadji<Picker>(zaglavlje));
            // Both types are offered, in this order, so index 1 picks the commission return (KOU).
            Assert.Equal(new[] { "Povrat robe od kupca (STO)", "Povrat robe izdane na komisiju (KOU)" }, Aplikacija.Na(() => tip.Items.ToArray()));
            Aplikacija.Na(() => tip.SelectedIndex = 1);

            // No warehouse yet: "Kreiraj dokument" opens the warehouse picker.
            app.Klik("Kreiraj dokument");
            // The warehouse picker opened by the first "Kreiraj dokument" is answered here, and
            // control comes back to the header page.
            app.IzaberiSkladiste("0000102");
            app.CekajStranicu<CreatePovratView>();

            // No partner yet: it opens the partner search.
            app.Klik("Kreiraj dokument");
            IzaberiPartnera(app, "Naziv", "trgovina", 12);
            app.CekajStranicu<CreatePovratView>();

            // With type, warehouse and partner all set, the third press creates the return and
            // opens its lines page.
            app.Klik("Kreiraj dokument");
            app.CekajStranicu<StavkePovrataView>();
            app.Natrag();
            app.CekajStranicu("Povrati");

            // The next new return starts from the last type and warehouse.
            app.Klik("Dodaj dokument");
            zaglavlje = app.CekajStranicu<CreatePovratView>();
            // The expected tuple shows what a fresh header remembers: the KOU index and the
            // warehouse label carry over, while the partner label is null because the partner is
            // not remembered.
            Assert.Equal((1, "0000102 Maloprodaja Split", null), Aplikacija.Na(() => (Aplikacija.Nadji<Picker>(zaglavlje).SelectedIndex, Polje<Label>(zaglavlje, "skladisteLabel").Text, Polje<Label>(zaglavlje, "partnerLabel").Text)));
            app.Natrag();
            app.CekajStranicu("Povrati");

            var povrat = Aplikacija.Na(() => Povrati(lista).Single());
            // The saved return keeps the chosen type, the warehouse code and the partner's id and
            // name from the search result.
            Assert.Equal((TipDokumenta.KOU, "0000102", 12, "Trgovina Mala j.d.o.o."), (povrat.Tip, povrat.Skladiste, povrat.PartnerID, povrat.PartnerNaziv));
            // Exactly one return is stored on the phone for this profile and warehouse.
            Assert.Single(Aplikacija.Na(() => Povrat.GetPovratListByProfilIDAndSkladiste()));

            // The swipe's item runs the list's DeleteCommand with the row's return.
            app.Odgovori(d => d.Title == "Brisanje dokumenta" ? "DA" : null);
            // The command is executed directly with the return object, and the "Brisanje
            // dokumenta" dialog is answered DA by the handler set just before.
            Aplikacija.Na(() => ((ViewModels.Povrati.PovratiViewModel)lista.BindingContext).DeleteCommand.Execute(povrat));
            app.Cekaj(() => !Povrati(lista).Any(), "brisanje povrata");
            // Deleting removes the return from local storage as well as from the list.
            Assert.Empty(Aplikacija.Na(() => Povrat.GetPovratListByProfilIDAndSkladiste()));
        }

        [Fact]
        public void ReturnIsFilledByTypingAndScanningThenSentWithItsLotAndNote()
        {
            using var app = Aplikacija.Pokreni();
            app.DodajProfil(Aplikacija.Ana);
            var lista = OtvoriPovrate(app);
            // Type index 0 is STO, and the partner is found by OIB with id 10.
            var stavke = NoviPovrat(app, 0, "0000101", "OIB", "12345678903", 10);
            // The view model is read once here and reused until the lines page is reopened later.
            var vm = (ViewModels.Povrati.StavkePovrataViewModel)Aplikacija.Na(() => stavke.BindingContext);

            // Typed: a known code, then an unknown one the user puts into the note.
            app.Klik("Dodaj");
            var unos = app.CekajStranicu<InputStavkeView>();
            // Leaving the code field is what triggers the article lookup, so Upisi both types and
            // unfocuses.
            Upisi(app, unos, "1001");
            app.Cekaj(() => Polje<Label>(unos, "nazivLabel").Text == "Mlijeko 1L", "naziv artikla");
            app.Upisi(Polje<Entry>(unos, "NumInput"), "3");
            app.Klik("Dodaj stavku");
            // The list count is polled, because adding a line completes asynchronously.
            app.Cekaj(() => vm.Stavke.Count == 1, "prvu stavku");
            Upisi(app, unos, "NEMA-1");
            app.Cekaj(() => Polje<Label>(unos, "nazivLabel").Text == "Nepoznati artikl", "nepoznati artikl");
            app.Odgovori(d => d.Title == "Nepoznati artikl" ? "DA" : null);
            // Answering DA to "Nepoznati artikl" sends the unknown code into the return's note
            // instead of adding a line; the expected note is the code followed by quantity 1.
            app.Klik("Dodaj stavku");
            app.Cekaj(() => vm.CurrentPovrat.Napomena == "Nepoznati artikli:\nNEMA-1;1;", "napomenu");
            Upisi(app, unos, "3001");
            app.Cekaj(() => Polje<Label>(unos, "nazivLabel").Text == "Busilica X100", "treći artikl");
            app.Klik("Dodaj stavku");
            // Only two lines exist at this point, milk and the drill, because the unknown code did
            // not become a line.
            app.Cekaj(() => vm.Stavke.Count == 2, "treću stavku");
            app.Natrag();
            app.CekajStranicu<StavkePovrataView>();

            // Scanned: a lot-tracked yoghurt.
            app.Klik("Skeniraj");
            var sken = app.CekajStranicu<ScanStavkePovrataView>();
            app.Cekaj(() => Polje<StackLayout>(sken, "aiLayout").IsVisible, "skener");
            Aplikacija.Na(() => Polje<ZXing.Net.Mobile.Forms.ZXingScannerView>(sken, "ScannerView").Scan("3850001000042"));
            // The wait also requires the page not to be busy, so the quantity is typed only after
            // the lookup has finished.
            app.Cekaj(() => Polje<Label>(sken, "nazivLabel").Text == "Jogurt 0,5L" && !sken.IsBusy, "skenirani artikl");
            app.Upisi(Polje<Entry>(sken, "NumInput"), "2");
            app.Klik("OK");
            // The scanned yoghurt becomes the third line.
            app.Cekaj(() => vm.Stavke.Count == 3, "skeniranu stavku");
            app.Natrag();
            app.CekajStranicu<StavkePovrataView>();

            // Edit the first line, delete the drill (line 2): the yoghurt becomes line 2.
            Aplikacija.Na(() => vm.TapCommand.Execute(vm.Stavke[0]));
            var izmjena = app.CekajStranicu<InputStavkeView>();
            app.Upisi(Polje<Entry>(izmjena, "NumInput"), "5");
            // Pressing "Ažuriraj stavku" changes the milk line's quantity to 5.
            app.Klik("Ažuriraj stavku");
            app.CekajStranicu<StavkePovrataView>();
            Aplikacija.Na(() => vm.TapCommand.Execute(vm.Stavke[1]));
            izmjena = app.CekajStranicu<InputStavkeView>();
            app.Odgovori(d => d.Title == "Brisanje stavke" ? "DA" : null);
            // The edit page has a single toolbar item, the delete, and it asks "Brisanje stavke"
            // before removing the line.
            Aplikacija.Na(() => ((IMenuItemController)izmjena.ToolbarItems.Single()).Activate());
            app.CekajStranicu<StavkePovrataView>();
            app.Cekaj(() => vm.Stavke.Count == 2 && !stavke.IsBusy, "brisanje stavke");
            // After the drill is deleted, the lines are renumbered, so the yoghurt's RedniBroj
            // drops from 3 to 2.
            Assert.Equal(new[] { (1, "1001", 5m), (2, "3850001000042", 2m) }, Aplikacija.Na(() => vm.Stavke.Select(x => (x.RedniBroj, x.Ident, x.Kolicina)).ToArray()));

            // The yoghurt's lot, through the line's "Lot (0/0)" label.
            var jogurt = Aplikacija.Na(() => vm.Stavke[1]);
            Aplikacija.Na(() =>
            {
                var redak = new StackLayout();
                redak.GestureRecognizers.Add(new TapGestureRecognizer { CommandParameter = jogurt });
                // The click handler is private, so it is invoked by reflection. The sender it
                // receives carries the yoghurt line as its TapGestureRecognizer's
                // CommandParameter.
                typeof(StavkePovrataView).GetMethod("SerijskiLotButton_Clicked", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(stavke, new object[] { redak, System.EventArgs.Empty });
            });
            app.CekajStranicu("Lot brojevi stavke");
            app.Klik("Unos");
            var lot = app.CekajStranicu<Views.Shared.SerijskiLot.SerijskiLotInputView>();
            // Only the lot number is typed; the sent document later shows this lot with quantity
            // 2, the line's quantity.
            app.Upisi(Polje<Entry>(lot, "Input1"), "LOT-A1");
            app.Klik("OK");
            app.CekajStranicu("Lot brojevi stavke");
            app.Natrag();
            app.CekajStranicu<StavkePovrataView>();
            // After one lot is entered on a line of quantity 2, the label reads "Lot (1/2)"
            // instead of "Lot (0/0)".
            Assert.Equal("Lot (1/2)", Aplikacija.Na(() => jogurt.SerijskiLotButtonText));

            // The return and its lines stay on the phone between visits.
            app.Natrag();
            app.CekajStranicu("Povrati");
            app.Natrag();
            app.CekajStranicu("Izbornik");
            // The list is reopened from the menu, so everything below is read back from what the
            // phone stored.
            lista = OtvoriPovrate(app);
            var spremljen = Aplikacija.Na(() => Povrati(lista).Single());
            // The saved return still has two lines, and the yoghurt's lot label survives the
            // reload.
            Assert.Equal((2, "Lot (1/2)"), Aplikacija.Na(() => (spremljen.BrojStavki, spremljen.Stavke[1].SerijskiLotButtonText)));
            Aplikacija.Na(() => ((ViewModels.Povrati.PovratiViewModel)lista.BindingContext).TapCommand.Execute(spremljen));
            stavke = app.CekajStranicu<StavkePovrataView>();
            // Reopening creates a new lines page, so the view model must be read again from it.
            vm = (ViewModels.Povrati.StavkePovrataViewModel)Aplikacija.Na(() => stavke.BindingContext);

            // Merged view and the note.
            app.Odgovori(d => d.Kind == DialogKind.ActionSheet ? "Pregled spojenih stavki" : null);
            app.Klik("Više");
            app.CekajStranicu("Pregled spojenih stavki");
            app.Natrag();
            app.CekajStranicu<StavkePovrataView>();
            app.Klik("Napomena");
            var napomena = Aplikacija.Na(() => Aplikacija.Nadji<Editor>(stavke));
            // Text is put in front of the existing note, which already holds the unknown-code
            // entry.
            Aplikacija.Na(() => napomena.Text = "Oštećena ambalaža\n" + napomena.Text);
            // Leaving the editor is what stores the edited note.
            Napusti(napomena);

            app.Odgovori(d => d.Title == "Slanje povrata" ? "DA" : null);
            app.Alat("Pošalji");
            app.CekajStranicu("Povrati");
            // A sent return leaves both the list and local storage.
            Assert.Empty(Aplikacija.Na(() => Povrati(lista)));
            Assert.Empty(Aplikacija.Na(() => Povrat.GetPovratListByProfilIDAndSkladiste()));

            var dok = app.Stanje.Data.Dokumenti.Single(d => d.Vrsta == "STO");
            // The back-end document carries the partner, warehouse and user login, and its note
            // keeps the typed prefix ahead of the unknown-code entry.
            Assert.Equal((10, "0000101", "ana", "Oštećena ambalaža\nNepoznati artikli:\nNEMA-1;1;"), (dok.PartnerID, dok.Skladiste, dok.Korisnik, dok.Napomena));
            // Only milk (quantity 5 after the edit) and the yoghurt (2) are sent; the deleted
            // drill and the unknown code are absent.
            Assert.Equal(new[] { (1, 5m), (3, 2m) }, dok.Stavke.Select(x => (x.RobaID, x.Kolicina)).ToArray());
            Assert.Equal(("LOT-A1", 2m), (dok.Stavke[1].Lotovi.Single().Broj, dok.Stavke[1].Lotovi.Single().Kolicina));
            // The returned milk is added to the stock of warehouse 0000101, which is expected to
            // reach 505.
            Assert.Equal(505m, app.Stanje.Data.Zalihe.Single(z => z.RobaID == 1 && z.Skladiste == "0000101").NaStanju);
            // The e-mail is polled for because it is queued after sending; its subject starts with
            // the type text and the partner's name.
            app.Cekaj(() => app.Stanje.Outbox.Any(o => o.Vrsta == "Email" && o.Naslov.StartsWith("Povrat robe od kupca (STO): Kupac Centrala d.o.o.")), "e-mail povrata");
        }

        [Fact]
        public void PickersGiveNothingWhenTheUserBacksOut()
        {
            using var app = Aplikacija.Pokreni();
            app.DodajProfil(Aplikacija.Ana);
            OtvoriPovrate(app);
            app.Klik("Dodaj dokument");
            var zaglavlje = app.CekajStranicu<CreatePovratView>();

            // Warehouse picker: back leaves the field empty, so the next "Kreiraj dokument" asks again.
            app.Klik("Kreiraj dokument");
            app.CekajStranicu<SelectSkladistaView>();
            app.Natrag();
            app.CekajStranicu<CreatePovratView>();
            // Backing out of the warehouse picker leaves the label null or empty, which is why the
            // next press asks again.
            Assert.True(string.IsNullOrEmpty(Polje<Label>(zaglavlje, "skladisteLabel").Text));
            app.Klik("Kreiraj dokument");
            app.IzaberiSkladiste("0000101");
            app.CekajStranicu<CreatePovratView>();
            Assert.Equal("0000101 Veleprodaja Zagreb", Polje<Label>(zaglavlje, "skladisteLabel").Text);

            // Partner search: an OIB shared by a head office and its branch gives both; a name
            // nobody has gives none and "Izbor" stays off; the arrow back gives no partner.
            app.Klik("Kreiraj dokument");
            var pretraga = app.CekajStranicu<PretragaPartneraView>();
            Trazi(pretraga, "OIB", "12345678903");
            // Two results are expected for the single OIB.
            app.Cekaj(() => Partneri(pretraga).Count == 2, "dva partnera s istim OIB-om");
            Trazi(pretraga, "Naziv", "nepostojeci");
            // The wait also requires the page not to be busy, so the empty result is final and not
            // a search still under way.
            app.Cekaj(() => Partneri(pretraga).Count == 0 && !pretraga.IsBusy, "praznu pretragu");
            Assert.False(Polje<Button>(pretraga, "ConfirmBtn").IsEnabled);
            // The page's own back arrow is clicked through IButtonController, not the navigation
            // back.
            Aplikacija.Na(() => ((IButtonController)Polje<ImageButton>(pretraga, "BackButton")).SendClicked());
            app.CekajStranicu<CreatePovratView>();
            Assert.True(string.IsNullOrEmpty(Polje<Label>(zaglavlje, "partnerLabel").Text));
            // No STO or KOU document reaches the back-end, because the return was never created.
            Assert.Empty(app.Stanje.Data.Dokumenti.Where(d => d.Vrsta is "STO" or "KOU"));
        }

        [Fact]
        public void ReturnRightsDecideEntryAndTheTypesOffered()
        {
            using var app = Aplikacija.Pokreni();
            app.DodajProfil(Aplikacija.Ivo);
            app.Klik("Povrati");
            // A profile without either return right is refused at the menu with this dialog and
            // stays on "Izbornik".
            app.CekajDijalog("'ivo' nema adekvatna prava pristupa za modul Povrat.");
            Assert.Equal("Izbornik", app.Vrh.Title);

            // Either right is enough; only its type is offered.
            lock (app.Stanje.Lock)
                app.Stanje.Data.Korisnici.Single(k => k.Login == "ivo").Prava.Add(1068);
            var lista = OtvoriPovrate(app);
            app.Klik("Dodaj dokument");
            var zaglavlje = app.CekajStranicu<CreatePovratView>();
            var tip = Aplikacija.Na(() => Aplikacija.Nadji<Picker>(zaglavlje));
            Assert.Equal(new[] { "Povrat robe izdane na komisiju (KOU)" }, Aplikacija.Na(() => tip.Items.ToArray()));
            // With only KOU offered, it sits at index 0 and is preselected.
            Assert.Equal(0, Aplikacija.Na(() => tip.SelectedIndex));
            app.Natrag();
            app.CekajStranicu("Povrati");
            // Index 0 now means KOU, since it is the only type in the picker.
            var stavke = NoviPovrat(app, 0, "0000101", "Naziv", "mala", 12);
            DodajBrzo(app, stavke, "1001");
            app.Natrag();
            app.CekajStranicu<StavkePovrataView>();
            app.Odgovori(d => d.Title == "Slanje povrata" ? "DA" : null);
            app.Alat("Pošalji");
            app.CekajStranicu("Povrati");
            // The back-end gets exactly one return, a KOU sent under the limited profile's login.
            Assert.Equal(("KOU", "ivo"), app.Stanje.Data.Dokumenti.Where(d => d.Vrsta is "STO" or "KOU").Select(d => (d.Vrsta, d.Korisnik)).Single());
        }

        [Fact]
        public void SendingNeedsLinesAndMatchingLotsButSerialsOnlyWhereRequired()
        {
            using var app = Aplikacija.Pokreni();
            app.DodajProfil(Aplikacija.Ana);
            var lista = OtvoriPovrate(app);

            // A return whose lines were all deleted ("Više", "Izbriši stavke") cannot be sent.
            var prazan = NoviPovrat(app, 0, "0000101", "Naziv", "mala", 12);
            DodajBrzo(app, prazan, "1001");
            app.Natrag();
            app.CekajStranicu<StavkePovrataView>();
            // One handler answers both prompts: the action sheet picks "Izbriši stavke" and the
            // confirmation gets DA.
            app.Odgovori(d => d.Kind == DialogKind.ActionSheet ? "Izbriši stavke" : d.Title == "Brisanje SVIH stavki" ? "DA" : null);
            app.Klik("Više");
            app.CekajDijalog("Brisanje SVIH stavki");
            // The wait needs both the page to be idle and the line list to be empty, because the
            // deletion is asynchronous.
            app.Cekaj(() => !prazan.IsBusy && !((ViewModels.Povrati.StavkePovrataViewModel)prazan.BindingContext).Stavke.Any(), "brisanje svih stavki");
            app.Alat("Pošalji");
            // No "Slanje povrata" answer is set, and the warning about missing lines comes instead
            // of the send confirmation.
            app.CekajDijalog("Dokument nije moguće poslati bez stavki.");
            app.Natrag();
            app.CekajStranicu("Povrati");

            // STO with a lot line whose lot is missing: refused.
            var stavke = NoviPovrat(app, 0, "0000101", "Naziv", "mala", 12);
            // Item 2001 is lot-tracked, and the quick add leaves it without lots.
            DodajBrzo(app, stavke, "2001");
            app.Natrag();
            app.CekajStranicu<StavkePovrataView>();
            app.Odgovori(d => d.Title == "Slanje povrata" ? "DA" : null);
            app.Alat("Pošalji");
            app.CekajDijalog("Na stavci nije upisana ispravna količina lotova.");
            app.Natrag();
            app.CekajStranicu("Povrati");

            // KOU with a serial line and no serials: serials are not required for KOU.
            stavke = NoviPovrat(app, 1, "0000101", "Naziv", "mala", 12);
            DodajBrzo(app, stavke, "3001");
            app.Natrag();
            app.CekajStranicu<StavkePovrataView>();
            // This return is left unsent so that "Pošalji sve dokumente" handles it together with
            // the two STO returns.
            app.Natrag();
            app.CekajStranicu("Povrati");

            app.Odgovori(d => d.Title == "Slanje svih dokumenta" ? "DA" : null);
            app.Alat("Pošalji sve dokumente");
            // The lot-mismatched STO produces this dialog during the send-all, while the other
            // documents go on.
            app.CekajDijalog("Dokument nema usklađene količine s lot brojevima.");
            app.Cekaj(() => Povrati(lista).Count == 2 && !lista.IsBusy, "slanje svih");
            // Both STO returns stay: the one emptied of lines (0) and the one with the lot line
            // (1). Only the KOU is sent.
            Assert.Equal(new[] { (TipDokumenta.STO, 0), (TipDokumenta.STO, 1) }, Aplikacija.Na(() => Povrati(lista).Select(p => (p.Tip, p.BrojStavki)).ToArray()));
            var dok = app.Stanje.Data.Dokumenti.Single(d => d.Vrsta is "STO" or "KOU");
            // The only back-end return is the KOU, whose single line is the drill, RobaID 4.
            Assert.Equal(("KOU", 4), (dok.Vrsta, dok.Stavke.Single().RobaID));
        }

        [Fact]
        public void ALongReturnGoesInPartsOfHundredLinesToOneDocument()
        {
            using var app = Aplikacija.Pokreni();
            app.DodajProfil(Aplikacija.Ana);
            OtvoriPovrate(app);
            // Type index 1 (KOU) to warehouse 0000102 for partner 11.
            var stavke = NoviPovrat(app, 1, "0000102", "Naziv", "split", 11);
            var vm = (ViewModels.Povrati.StavkePovrataViewModel)Aplikacija.Na(() => stavke.BindingContext);
            // The quick add gives this first line quantity 1, as the assertion on quantities
            // expects.
            DodajBrzo(app, stavke, "1001");
            // 100 more lines as InputStavkeView adds them (typing each costs two round trips).
            var mlijeko = Aplikacija.Na(() => vm.Stavke[0]);
            // A Roba is rebuilt from the milk line's fields so that every added line points to the
            // same article.
            var roba = new Roba { RobaID = mlijeko.RobaId, Naziv = mlijeko.Naziv, Sifra = mlijeko.Sifra, Barkod = mlijeko.Barkod, KatBroj = mlijeko.KatBroj };
            Aplikacija.Na(() =>
            {
                for (int i = 2; i <= 101; i++)
                    vm.AddItem(new StavkaPovrata(mlijeko.Ident, i, i, null, roba));
            });
            app.Natrag();
            app.CekajStranicu<StavkePovrataView>();

            app.Odgovori(d => d.Title == "Slanje povrata" ? "DA" : null);
            app.Alat("Pošalji");
            app.CekajStranicu("Povrati");
            var dok = app.Stanje.Data.Dokumenti.Single(d => d.Vrsta is "STO" or "KOU");
            // All 101 lines arrive in one back-end document, in order, with quantities 1 to 101.
            Assert.Equal(Enumerable.Range(1, 101).Select(i => (decimal)i), dok.Stavke.Select(x => x.Kolicina));
            // Stock rises by the sum 1+…+101 = 101*102/2 = 5151 (integer arithmetic, exact), so
            // the expected value is 40 + 5151 = 5191.
            Assert.Equal(40m + 101 * 102 / 2, app.Stanje.Data.Zalihe.Single(z => z.RobaID == 1 && z.Skladiste == "0000102").NaStanju);
        }

        /// <summary>
        /// Opens "Povrati" from the menu and waits for the returns list page.
        /// </summary>
        private static MojiPovratiView OtvoriPovrate(Aplikacija app)
        {
            app.Klik("Povrati");
            return app.CekajStranicu<MojiPovratiView>();
        }

        /// <summary>From the returns list: "Dodaj dokument", type, warehouse and partner, "Kreiraj dokument".</summary>
        private static StavkePovrataView NoviPovrat(Aplikacija app, int tip, string skladiste, string vrstaPretrage, string trazi, int partnerId)
        {
            app.Klik("Dodaj dokument");
            var zaglavlje = app.CekajStranicu<CreatePovratView>();
            Aplikacija.Na(() => Aplikacija.Nadji<Picker>(zaglavlje).SelectedIndex = tip);
            var skl = Polje<Label>(zaglavlje, "skladisteLabel");
            // The label may be null, hence the "" fallback; StartsWith is used because the label
            // shows the code followed by the warehouse name.
            if (!(Aplikacija.Na(() => skl.Text) ?? "").StartsWith(skladiste))
            {
                // The warehouse row is tapped (the last one chosen is offered first).
                Aplikacija.Na(() => ((TapGestureRecognizer)((View)skl.Parent.Parent).GestureRecognizers.Single()).SendTapped((View)skl.Parent.Parent));
                app.IzaberiSkladiste(skladiste);
                app.CekajStranicu<CreatePovratView>();
            }
            // This press finds no partner yet and opens the partner search, after which a second
            // press creates the return.
            app.Klik("Kreiraj dokument");
            IzaberiPartnera(app, vrstaPretrage, trazi, partnerId);
            app.CekajStranicu<CreatePovratView>();
            app.Klik("Kreiraj dokument");
            return app.CekajStranicu<StavkePovrataView>();
        }

        /// <summary>"Dodaj" in quick mode: the code is typed and confirmed, the line added at once.</summary>
        private static void DodajBrzo(Aplikacija app, StavkePovrataView stavke, string ident)
        {
            var vm = (ViewModels.Povrati.StavkePovrataViewModel)Aplikacija.Na(() => stavke.BindingContext);
            if (!(app.Vrh is InputStavkeView))
            {
                app.Klik("Dodaj");
                var nova = app.CekajStranicu<InputStavkeView>();
                Aplikacija.Na(() => Polje<Switch>(nova, "AutoCompleteSwitch").IsToggled = true);
            }
            var unos = (InputStavkeView)app.Vrh;
            // The line count is taken before typing, so the wait below ends on exactly one more
            // line.
            var broj = vm.Stavke.Count;
            // Typing is held back until the page is no longer busy with the previous line.
            app.Cekaj(() => !unos.IsBusy, "slobodan unos");
            app.Upisi(Polje<Entry>(unos, "IdInput"), ident);
            // SendCompleted fires the Entry's Completed event, as pressing the keyboard's done key
            // would.
            Aplikacija.Na(() => ((IEntryController)Polje<Entry>(unos, "IdInput")).SendCompleted());
            app.Cekaj(() => vm.Stavke.Count == broj + 1, "stavku " + ident);
        }

        /// <summary>
        /// Picks the RadioButton whose Value equals the search kind ("OIB" or "Naziv"), sets the
        /// text and raises the search.
        /// </summary>
        private static void Trazi(PretragaPartneraView pretraga, string tip, string tekst) => Aplikacija.Na(() =>
        {
            Aplikacija.Nadji<RadioButton>(pretraga, r => (string)r.Value == tip).IsChecked = true;
            var sb = Aplikacija.Nadji<SearchBar>(pretraga);
            sb.Text = tekst;
            ((ISearchBarController)sb).OnSearchButtonPressed();
        });

        /// <summary>
        /// Returns a snapshot list of the results, so callers count or search it without touching
        /// ItemsSource again.
        /// </summary>
        private static System.Collections.Generic.List<PartnerDto> Partneri(PretragaPartneraView pretraga) =>
            Aplikacija.Na(() => Aplikacija.Nadji<CollectionView>(pretraga).ItemsSource.Cast<PartnerDto>().ToList());

        /// <summary>
        /// Looks up a control by its x:Name on the page; FindByName gives null when no element has
        /// that name.
        /// </summary>
        private static T Polje<T>(Page stranica, string ime) where T : Element => Aplikacija.Na(() => stranica.FindByName<T>(ime));

        /// <summary>The user types into the field and leaves it.</summary>
        private static void Upisi(Aplikacija app, Page stranica, string tekst)
        {
            var unos = Polje<Entry>(stranica, "IdInput");
            app.Upisi(unos, tekst);
            Napusti(unos);
        }

        /// <summary>
        /// Setting IsFocused to true and then to false raises Focused and then Unfocused, which is
        /// what the pages react to when a field is left.
        /// </summary>
        private static void Napusti(VisualElement e) => Aplikacija.Na(() =>
        {
            ((IElementController)e).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            ((IElementController)e).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
        });

        /// <summary>
        /// Copies the list's PovratCollection and is not wrapped itself, so callers run it inside
        /// Aplikacija.Na or a wait.
        /// </summary>
        private static System.Collections.Generic.List<Povrat> Povrati(MojiPovratiView lista) =>
            ((ViewModels.Povrati.PovratiViewModel)lista.BindingContext).PovratCollection.ToList();


        /// <summary>
        /// Waits until the wanted partner id appears in the results, selects that row in the
        /// CollectionView, and confirms with "Izbor".
        /// </summary>
        private static void IzaberiPartnera(Aplikacija app, string tip, string tekst, int partnerId)
        {
            var pretraga = app.CekajStranicu<PretragaPartneraView>();
            Trazi(pretraga, tip, tekst);
            app.Cekaj(() => Partneri(pretraga).Any(p => p.PartnerID == partnerId), "rezultate pretrage");
            Aplikacija.Na(() => Aplikacija.Nadji<CollectionView>(pretraga).SelectedItem = Partneri(pretraga).Single(p => p.PartnerID == partnerId));
            app.Klik("Izbor");
        }
    }
}
