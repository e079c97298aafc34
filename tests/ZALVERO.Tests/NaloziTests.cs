using System.Linq;
using AndroidStandIn;
using Xamarin.Forms;
using Xunit;
using ZALVERO.Models.NaloziZaSlaganje;
using ZALVERO.ViewModels;
using ZALVERO.Views.NaloziZaSlaganje;

namespace ZALVERO.Tests
{
    /// <summary>My picking orders and picking one.</summary>
    public class NaloziTests
    {
        static NaloziZaSlaganjeViewModel Vm(Page p) => Aplikacija.Na(() => (NaloziZaSlaganjeViewModel)p.BindingContext);

        [Fact]
        public void MyOrdersAreTakenShownReleasedAndRefreshed()
        {
            using var app = Aplikacija.Pokreni();
            app.DodajProfil(Aplikacija.Ana);
            var moji = app.OtvoriNaloge();
            Assert.Equal("0000101", Aplikacija.Na(() => moji.FindByName<Label>("AktivnoSkladisteSifraLabel").Text));

            app.PreuzmiNaloge(1, 2);
            var vm = Vm(moji);
            Assert.Equal(new[] { 1, 2 }, Aplikacija.Na(() => vm.Nalozi.Select(n => n.Broj).ToArray()));
            Assert.Equal(3, vm.Nalozi[0].Stavke.Count);
            Assert.All(new[] { 101, 102 }, id => Assert.Equal(("Preuzet", "ana"), (app.Stanje.Data.Dokumenti.Single(d => d.Id == id).Status, app.Stanje.Data.Dokumenti.Single(d => d.Id == id).Korisnik)));

            // Info (swipe left) shows the order's header.
            Aplikacija.Na(() => vm.InfoCommand.Execute(vm.Nalozi[0]));
            var info = app.CekajStranicu<NalogInfoView>();
            Assert.NotNull(Aplikacija.Na(() => Aplikacija.Nadji<Label>(info, l => l.Text == "NAR-77")));
            app.Natrag();
            app.CekajStranicu<MojiNaloziView>();

            // Release (swipe right), confirmed: the back-end frees order 2 and the list drops it.
            app.Odgovori(d => d.Title == "Oslobađanje naloga" ? "DA" : null);
            Aplikacija.Na(() => vm.ReleaseCommand.Execute(vm.Nalozi[1]));
            app.Cekaj(() => Aplikacija.Na(() => vm.Nalozi.Count) == 1, "oslobađanje");
            Assert.Equal("Slobodan", app.Stanje.Data.Dokumenti.Single(d => d.Id == 102).Status);

            // Refresh loads the user's orders from the back-end: order 2, given to Ana there, comes back with its lines.
            lock (app.Stanje.Lock) { var n = app.Stanje.Data.Dokumenti.Single(d => d.Id == 102); n.Status = "Preuzet"; n.Korisnik = "ana"; }
            app.Odgovori(d => d.Cancel == "NE" ? "DA" : null);
            Aplikacija.Na(() => ((IMenuItemController)moji.ToolbarItems[0]).Activate());
            app.Cekaj(() => Aplikacija.Na(() => moji.BindingContext != vm && !moji.IsBusy), "osvježavanje");
            Assert.Equal(new[] { 1, 2 }, Aplikacija.Na(() => Vm(moji).Nalozi.Select(n => n.Broj).ToArray()));
            Assert.Single(Vm(moji).Nalozi[1].Stavke);

            // The back office frees order 1: tapping it tells the user and drops the local copy.
            lock (app.Stanje.Lock) app.Stanje.Data.Dokumenti.Single(d => d.Id == 101).Status = "Slobodan";
            Aplikacija.Na(() => Vm(moji).TapCommand.Execute(Vm(moji).Nalozi[0]));
            app.CekajDijalog("Nalog kojeg želite slagati je oslobođen u 4D Wandu");
            app.Cekaj(() => Vm(moji).Nalozi.Count == 1 && !moji.IsBusy, "brisanje oslobođenog naloga");
            Assert.Equal(2, NalogZaSlaganje.GetNalogZaSlaganjeListByProfilIDAndSkladiste("0000101").Single().Broj);
        }

        [Fact]
        public void AllLinesOpenAndSendAllSendsEveryOrderThenReportsNoneLeft()
        {
            using var app = Aplikacija.Pokreni();
            app.DodajProfil(Aplikacija.Ana);
            var moji = app.OtvoriNaloge();
            app.PreuzmiNaloge(1, 2);

            // "Sve stavke": the lines of every order in one list, each with its order.
            app.Klik("Sve stavke");
            var sve = app.CekajStranicu<StavkeNalogaView>();
            var vm = Aplikacija.Na(() => (StavkeNalogaZaSlaganjeViewModel)sve.BindingContext);
            Assert.Equal(4, vm.Stavke.Count);
            Assert.Equal("Nalog: 2 - Trgovina Mala j.d.o.o. - 16.01.2025", vm.Stavke.Single(s => s.RobaId == 2).NalogInfo);
            app.Natrag();
            app.CekajStranicu<MojiNaloziView>();

            // "Pošalji sve naloge": confirmed, and each unpicked order confirmed too.
            app.Odgovori(d => d.Cancel == "NE" ? "DA" : null);
            app.Alat("Pošalji sve naloge");
            app.Cekaj(() => Vm(moji).Nalozi.Count == 0 && !moji.IsBusy, "slanje svih naloga");
            Assert.Equal(2, Dialogs.All.Count(d => d.Message?.Contains("Stavke naloga nisu u potpunosti složene") == true));
            Assert.All(new[] { 101, 102 }, id => Assert.Equal("Zatvoren", app.Stanje.Data.Dokumenti.Single(d => d.Id == id).Status));
            app.Cekaj(() => app.Stanje.Outbox.Count(o => o.Vrsta == "Email") == 2, "e-mail oba naloga");

            // Nothing left to send, and no free order left in the warehouse.
            app.Alat("Pošalji sve naloge");
            app.CekajDijalog("Nemate naloga za poslati.");
            app.Klik("Dodaj dokument");
            app.CekajDijalog("Nema dostupnih naloga za slaganje za odabrano skladište (0000101)");
        }

        [Fact]
        public void LinesAreFilteredSortedLevelledByTapAndALotLineWithoutLotsStopsTheSend()
        {
            using var app = Aplikacija.Pokreni();
            app.DodajProfil(Aplikacija.Ana);
            var moji = app.OtvoriNaloge();
            app.PreuzmiNaloge(1);
            var stranica = app.OtvoriNalog(moji, 1);
            var vm = Aplikacija.Na(() => (StavkeNalogaZaSlaganjeViewModel)stranica.BindingContext);
            StavkaNalogaZaSlaganje mlijeko = vm.CurrentNalog.Stavke[0], jogurt = vm.CurrentNalog.Stavke[1];

            // Filter/Sort: unpicked lines hidden and shown again, then sorted by name.
            app.Klik("Filter/Sort");
            Aplikacija.Na(() => stranica.FindByName<CheckBox>("NeslozenoCheck").IsChecked = false);
            Assert.Empty(vm.Stavke);
            Aplikacija.Na(() => stranica.FindByName<CheckBox>("NeslozenoCheck").IsChecked = true);
            Aplikacija.Na(() => stranica.FindByName<Picker>("sortPicker").SelectedItem = "Naziv");
            Assert.Equal(new[] { "Busilica X100", "Jogurt 0,5L", "Mlijeko 1L" }, Aplikacija.Na(() => vm.Stavke.Select(s => s.Naziv).ToArray()));

            // Tapping a row's requested quantity picks all of it; a lot line then asks for its lots.
            Aplikacija.TapniOznaku(Aplikacija.Redak(stranica, mlijeko), "Traženo");
            app.Cekaj(() => mlijeko.SlozenaKolicina == 12 && !stranica.IsBusy, "izjednačenje");
            Aplikacija.TapniOznaku(Aplikacija.Redak(stranica, jogurt), "Traženo");
            app.CekajStranicu("Lot brojevi stavke");
            Assert.Equal(5, jogurt.SlozenaKolicina);
            app.Natrag();
            app.CekajStranicu<StavkeNalogaView>();
            app.Cekaj(() => !stranica.IsBusy, "povratak na stavke");

            // Typing a picked quantity above the requested one warns, and the quantity is kept.
            var busilica = vm.CurrentNalog.Stavke[2];
            var kolicina = Aplikacija.Na(() => Aplikacija.Nadji<Entry>(Aplikacija.Redak(stranica, busilica)));
            app.Upisi(kolicina, "2");
            Aplikacija.OstaviPolje(kolicina);
            app.CekajDijalog("Složena količina je veća od tražene!");
            app.Cekaj(() => !stranica.IsBusy, "spremanje količine");
            Assert.Equal(2, busilica.SlozenaKolicina);

            // Info shows the order's header.
            app.Alat("Info");
            app.CekajStranicu<NalogInfoView>();
            app.Natrag();
            app.CekajStranicu<StavkeNalogaView>();

            // "Pošalji" refuses while the lot line's lots do not add up to its picked quantity.
            app.Odgovori(d => d.Accept ?? d.Cancel);
            app.Alat("Pošalji");
            Assert.Contains("Naziv: Jogurt 0,5L", app.CekajDijalog("Na stavci nije upisana ispravna količina lotova.").Message);
            Assert.Equal("Preuzet", app.Stanje.Data.Dokumenti.Single(d => d.Id == 101).Status);
        }

        [Fact]
        public void AnOrderIsPickedByScanAndLocateAndSentWithItsNote()
        {
            using var app = Aplikacija.Pokreni();
            app.DodajProfil(Aplikacija.Ana);
            var moji = app.OtvoriNaloge();
            app.PreuzmiNaloge(1);
            var stranica = app.OtvoriNalog(moji, 1);
            var nalog = Aplikacija.Na(() => ((StavkeNalogaZaSlaganjeViewModel)stranica.BindingContext).CurrentNalog);
            StavkaNalogaZaSlaganje mlijeko = nalog.Stavke[0], busilica = nalog.Stavke[2];
            Assert.Equal(500m, mlijeko.Zaliha);

            // Scanning: the extra code brings its quantity (12 of 12); one more by barcode would
            // over-pick, and the user declines.
            app.Klik("Skeniranje");
            app.SkenirajNalog(stranica, "3850001000028");
            app.Cekaj(() => mlijeko.SlozenaKolicina == 12, "količina dodatne šifre");
            app.Odgovori(d => d.Title == "Upozorenje" ? "NE" : null);
            app.SkenirajNalog(stranica, "3850001000011");
            Assert.Contains("Složena količina [13] će biti veća od tražene količine [12]", app.CekajDijalog("veća od tražene").Message);
            Assert.Equal(12, mlijeko.SlozenaKolicina);

            // Lociranje: a missing code is reported; with the entry switch on, a catalogue number adds one.
            app.Klik("Lociranje");
            var pretraga = Aplikacija.Na(() => stranica.FindByName<SearchBar>("PretragaInput"));
            Aplikacija.Na(() => { pretraga.Text = "NEMA-1"; ((ISearchBarController)pretraga).OnSearchButtonPressed(); });
            app.CekajDijalog("Stavka 'NEMA-1' nije pronađena");
            Aplikacija.Na(() => { stranica.FindByName<Switch>("PretragaSwitch").IsToggled = true; pretraga.Text = "BX-100"; ((ISearchBarController)pretraga).OnSearchButtonPressed(); });
            app.Cekaj(() => busilica.SlozenaKolicina == 1, "unos šifre");

            // Note, then "Pošalji": partly picked lines ask first; the back-end books and closes it.
            app.Klik("Napomena");
            Aplikacija.Na(() => stranica.FindByName<Editor>("NapomenaInput").Text = "Paleta 2");
            app.Odgovori(d => d.Cancel == "NE" ? "DA" : null);
            app.Alat("Pošalji");
            app.CekajDijalog("nisu u potpunosti složene");
            app.CekajStranicu<MojiNaloziView>();
            var dok = app.Stanje.Data.Dokumenti.Single(d => d.Id == 101);
            Assert.Equal(("Zatvoren", "Paleta 2"), (dok.Status, dok.Napomena));
            Assert.Equal(new decimal?[] { 12, 0, 1 }, dok.Stavke.Select(x => x.Obradjeno).ToArray());
            Assert.Equal(488m, app.Stanje.NaStanju(1, "0000101"));
            Assert.Contains(app.Stanje.Outbox, o => o.Vrsta == "Email" && o.Naslov == "NalogZaSlaganje: 1 - Kupac Centrala d.o.o.");
            Assert.Empty(Vm(moji).Nalozi);
            Assert.Empty(NalogZaSlaganje.GetNalogZaSlaganjeListByProfilIDAndSkladiste("0000101"));
        }
    }
}
