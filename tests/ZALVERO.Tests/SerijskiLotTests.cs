using System.Linq;
using AndroidStandIn;
using Xamarin.Forms;
using Xunit;
using ZALVERO.Models.NaloziZaSlaganje;
using ZALVERO.ViewModels;
using ZALVERO.Views.NaloziZaSlaganje;
using ZALVERO.Views.Shared.SerijskiLot;

namespace ZALVERO.Tests
{
    /// <summary>Serial / lot numbers of a picking line.</summary>
    public class SerijskiLotTests
    {
        /// <summary>Order 1 taken and open; returns its page and the line of the given item.</summary>
        static (StavkeNalogaView, StavkaNalogaZaSlaganje) Stavka(Aplikacija app, int robaId)
        {
            app.DodajProfil(Aplikacija.Ana);
            var moji = app.OtvoriNaloge();
            app.PreuzmiNaloge(1);
            var stranica = app.OtvoriNalog(moji, 1);
            return (stranica, Aplikacija.Na(() => ((StavkeNalogaZaSlaganjeViewModel)stranica.BindingContext).CurrentNalog.Stavke.Single(s => s.RobaId == robaId)));
        }

        static SerijskiLotViewModel Vm(Page p) => Aplikacija.Na(() => (SerijskiLotViewModel)p.BindingContext);

        [Fact]
        public void LotsAreCheckedForExpiryKeptWithinThePickedQuantityAndSent()
        {
            using var app = Aplikacija.Pokreni();
            var (stranica, jogurt) = Stavka(app, 3);

            // Tapping the requested quantity picks 5 and opens the line's lots; "Unos" a lot.
            Aplikacija.TapniOznaku(Aplikacija.Redak(stranica, jogurt), "Traženo");
            var lista = app.CekajStranicu<SerijskiLotListView>();
            Assert.Equal("Lot brojevi stavke", lista.Title);
            app.Klik("Unos");
            var unos = app.CekajStranicu<SerijskiLotInputView>();
            var broj = Aplikacija.Na(() => unos.FindByName<Entry>("Input1"));

            // An expired lot is checked on leaving the field and warned about.
            app.Odgovori(d => d.Cancel == "NE" ? "NE" : null);
            app.Upisi(broj, "LOT-OLD");
            Aplikacija.OstaviPolje(broj);
            Assert.Contains("Rok trajanja: 31.01.2020", app.CekajDijalog("Rok trajanja je istekao.").Message);

            // A known lot shows its expiry; its quantity defaults to what is still missing (5).
            app.Upisi(broj, "LOT-A1");
            Aplikacija.OstaviPolje(broj);
            app.Cekaj(() => unos.FindByName<Label>("rokLabel").Text == "30.06.2030" && !unos.IsBusy, "rok lota");
            Assert.Equal("5", Aplikacija.Na(() => unos.FindByName<Entry>("NumInput").Text));
            app.Klik("OK");
            app.CekajStranicu<SerijskiLotListView>();
            app.Cekaj(() => !lista.IsBusy, "popis");
            Assert.Equal(5m, Vm(lista).SumaKolicina);

            // One more would pass the picked quantity: refused.
            app.Klik("Unos");
            unos = app.CekajStranicu<SerijskiLotInputView>();
            app.Upisi(Aplikacija.Na(() => unos.FindByName<Entry>("Input1")), "LOT-A1");
            app.Klik("OK");
            app.CekajDijalog("Ukupna količina lot brojeva će premašiti složenu količinu.");
            app.Cekaj(() => !unos.IsBusy, "odbijen unos");
            app.Klik("Prekid");
            app.CekajStranicu<SerijskiLotListView>();
            app.Cekaj(() => !lista.IsBusy, "popis");
            Assert.Single(jogurt.SerijskiLotLista);

            // In quick mode a lot the back end does not know is not saved; the field is emptied.
            app.Klik("Unos");
            unos = app.CekajStranicu<SerijskiLotInputView>();
            broj = Aplikacija.Na(() => unos.FindByName<Entry>("Input1"));
            Aplikacija.Na(() => unos.FindByName<Switch>("AutoCompleteSwitch").IsToggled = true);
            app.Upisi(broj, "LOT-X");
            Aplikacija.Na(() => broj.SendCompleted());
            app.Cekaj(() => !unos.IsBusy && broj.Text == "", "odbijen lot");
            Aplikacija.Na(() => unos.FindByName<Switch>("AutoCompleteSwitch").IsToggled = false);
            app.Klik("Prekid");
            app.CekajStranicu<SerijskiLotListView>();
            app.Cekaj(() => !lista.IsBusy, "popis");
            Assert.Single(jogurt.SerijskiLotLista);

            // The order goes with the line's lot.
            app.Natrag();
            app.CekajStranicu<StavkeNalogaView>();
            app.Odgovori(d => d.Cancel == "NE" ? "DA" : null);
            app.Alat("Pošalji");
            app.CekajStranicu<MojiNaloziView>();
            var redak = app.Stanje.Data.Dokumenti.Single(d => d.Id == 101).Stavke.Single(s => s.RobaID == 3);
            Assert.Equal((5m, "LOT-A1", 5m), (redak.Obradjeno.Value, redak.Lotovi.Single().Broj, redak.Lotovi.Single().Kolicina));
        }

        [Fact]
        public void SerialsComeByQuickEntryAndScanADuplicateIsRefusedAndObrisiSveEmptiesThem()
        {
            using var app = Aplikacija.Pokreni();
            var (stranica, busilica) = Stavka(app, 4);

            // The row's "Serijski" button opens the line's serial numbers.
            Aplikacija.Na(() => ((IButtonController)Aplikacija.Nadji<Button>(Aplikacija.Redak(stranica, busilica), b => b.StyleId == "serijskiLotButton")).SendClicked());
            var lista = app.CekajStranicu<SerijskiLotListView>();
            Assert.Equal("Serijski brojevi stavke", lista.Title);

            // Quick mode: a completed number is saved with quantity 1 and the field cleared.
            app.Klik("Unos");
            var unos = app.CekajStranicu<SerijskiLotInputView>();
            var broj = Aplikacija.Na(() => unos.FindByName<Entry>("Input1"));
            Aplikacija.Na(() => unos.FindByName<Switch>("AutoCompleteSwitch").IsToggled = true);
            app.Upisi(broj, "SN-0001");
            Aplikacija.Na(() => broj.SendCompleted());
            app.Cekaj(() => unos.FindByName<Label>("FormerEntryLabel").Text == "SN-0001" && broj.Text == "", "brzi unos");
            app.Natrag();
            app.CekajStranicu<SerijskiLotListView>();
            app.Cekaj(() => !lista.IsBusy, "popis");

            // The same serial typed again is refused when the user answers NE.
            app.Klik("Unos");
            unos = app.CekajStranicu<SerijskiLotInputView>();
            Aplikacija.Na(() => unos.FindByName<Switch>("AutoCompleteSwitch").IsToggled = false);
            app.Upisi(Aplikacija.Na(() => unos.FindByName<Entry>("Input1")), "SN-0001");
            app.Odgovori(d => d.Cancel == "NE" ? "NE" : null);
            app.Klik("OK");
            app.CekajDijalog("Serijski broj 'SN-0001' je već unešen.");
            app.Cekaj(() => !unos.IsBusy, "odbijen duplikat");
            app.Klik("Prekid");
            app.CekajStranicu<SerijskiLotListView>();
            app.Cekaj(() => !lista.IsBusy, "popis");

            // A scanned serial beyond the picked quantity is kept when the user confirms.
            app.Klik("Skeniraj");
            var sken = app.CekajStranicu<SerijskiLotScanView>();
            app.Odgovori(d => d.Cancel == "NE" ? "DA" : null);
            app.Cekaj(() => sken.FindByName<ZXing.Net.Mobile.Forms.ZXingScannerView>("_scannerView").Scan("SN-0003"), "skener");
            app.Cekaj(() => sken.FindByName<StackLayout>("InputBoxLayout").IsVisible && !sken.IsBusy, "unos skeniranog broja");
            app.Klik("OK");
            app.CekajDijalog("Ukupna količina serijskih brojeva će premašiti složenu količinu.");
            app.Cekaj(() => busilica.SerijskiLotLista.Count == 2, "skenirani broj");
            Assert.Equal(new[] { "SN-0001", "SN-0003" }, busilica.SerijskiLotLista.Select(s => s.Broj).ToArray());
            app.Natrag();
            app.CekajStranicu<SerijskiLotListView>();
            app.Cekaj(() => !lista.IsBusy, "popis");

            // "Obriši sve", confirmed, empties the line's serials here and in storage.
            app.Alat("Obriši sve");
            app.Cekaj(() => Vm(lista).SerijskiLotCollection.Count == 0 && !lista.IsBusy, "brisanje svih");
            Assert.Empty(busilica.SerijskiLotLista);
            Assert.Empty(NalogZaSlaganje.GetNalogZaSlaganjeListByProfilIDAndSkladiste("0000101").Single().Stavke.Single(s => s.RobaId == 4).SerijskiLotLista);
        }
    }
}
