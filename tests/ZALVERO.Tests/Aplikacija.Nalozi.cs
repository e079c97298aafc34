using System.Linq;
using System.Reflection;
using AndroidStandIn;
using Xamarin.Forms;
using ZALVERO.Models;
using ZALVERO.Models.NaloziZaSlaganje;
using ZXing.Net.Mobile.Forms;
using ZALVERO.Views.General;
using ZALVERO.Views.NaloziZaSlaganje;

namespace ZALVERO.Tests
{
    public sealed partial class Aplikacija
    {
        /// <summary>
        /// Izbornik "Nalog za slaganje": with no active warehouse the page asks for one at once
        /// (Taskmania.SelectSkladiste); the row of the given code is chosen and "Izbor" tapped.
        /// </summary>
        public MojiNaloziView OtvoriNaloge(string skladiste = "0000101")
        {
            Klik("Nalog za slaganje");
            IzaberiSkladiste(skladiste);
            var stranica = CekajStranicu<MojiNaloziView>();
            Cekaj(() => !stranica.IsBusy, "kraj dohvata skladišta");
            return stranica;
        }

        /// <summary>"Dodaj dokument": the free orders of the warehouse, those of the given numbers are ticked and taken.</summary>
        public void PreuzmiNaloge(params int[] brojevi)
        {
            Klik("Dodaj dokument");
            var izbor = CekajStranicu<MultiSelectNaloziView>();
            var lista = Na(() => Nadji<CollectionView>(izbor));
            Na(() =>
            {
                foreach (var n in lista.ItemsSource.Cast<NalogZaSlaganje>().Where(n => brojevi.Contains(n.Broj)))
                    lista.SelectedItems.Add(n);
            });
            Klik("Preuzmi naloge za slaganje");
            CekajStranicu<MojiNaloziView>();
            CekajToast("Preuzeto naloga: " + brojevi.Length);
        }

        /// <summary>A row of my orders is tapped (its TapGestureRecognizer's TapCommand): the order's lines open.</summary>
        public StavkeNalogaView OtvoriNalog(MojiNaloziView moji, int broj)
        {
            Na(() =>
            {
                var vm = (ViewModels.NaloziZaSlaganjeViewModel)moji.BindingContext;
                vm.TapCommand.Execute(vm.Nalozi.Single(n => n.Broj == broj));
            });
            var stavke = CekajStranicu<StavkeNalogaView>();
            Cekaj(() => !moji.IsBusy && stavke.FindByName<Grid>("_scannerLayout").Children.OfType<ZXingScannerView>().Any(), "stavke naloga");
            return stavke;
        }

        /// <summary>
        /// The camera reads a code once the scanner panel shows and analyses; returns when the
        /// read is handled (analysis resumes, or another page came on top).
        /// </summary>
        public void SkenirajNalog(StavkeNalogaView stranica, string kod)
        {
            ZXingScannerView skener = null;
            Cekaj(() =>
            {
                var panel = stranica.FindByName<Grid>("_scannerLayout");
                skener = panel.Children.OfType<ZXingScannerView>().SingleOrDefault();
                return panel.IsVisible && !stranica.IsBusy && skener?.Scan(kod) == true;
            }, "skeniranje " + kod);
            Cekaj(() => skener.IsAnalyzing || Vrh != stranica, "obradu koda " + kod);
        }

        /// <summary>One row of the page's line list (picking order or receipt preparation), as the CollectionView would realize it for the line.</summary>
        public static View Redak(ContentPage stranica, object stavka) => Na(() =>
        {
            var red = (View)stranica.FindByName<CollectionView>("stavkeCollectionView").ItemTemplate.CreateContent();
            red.BindingContext = stavka;
            return red;
        });

        /// <summary>The user taps a label of a row (its TapGestureRecognizer).</summary>
        public static void TapniOznaku(View red, string pocetak) => Na(() =>
        {
            var oznaka = Nadji<Label>(red, l => l.Text?.StartsWith(pocetak) == true);
            ((TapGestureRecognizer)oznaka.GestureRecognizers[0]).SendTapped(oznaka);
        });

        /// <summary>The user leaves a field (what the renderer reports as focus moves away).</summary>
        public static void OstaviPolje(VisualElement polje) => Na(() =>
        {
            var kljuc = (BindablePropertyKey)typeof(VisualElement).GetField("IsFocusedPropertyKey", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            polje.SetValue(kljuc, true);
            polje.SetValue(kljuc, false);
        });
    }
}
