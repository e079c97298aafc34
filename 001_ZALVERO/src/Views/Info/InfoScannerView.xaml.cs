/*
 * A barcode scanning page, opened from an InfoRobaView, that looks up the scanned item and hands
 * it back to that page. A non-empty scan beeps and calls SolnevanHelper.DohvatInfoRobe with the
 * stored working warehouse code. On success it writes the item and a new InfoViewModel onto the
 * previous page and pops back; otherwise analysis resumes. The camera runs while the page is
 * visible, but results are only analysed when scan-on-demand is off or targetScanBtn was pressed.
 * That setting is persisted through KeyValueHelper.
 */
using ZALVERO.Helpers;
using ZALVERO.Models;
using ZALVERO.Shared;
using ZALVERO.Shared.Constants;
using System;
using System.Threading.Tasks;
using ZALVERO.Shared.Utils;
using ZALVERO.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;

namespace ZALVERO.Views.Info
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoScannerView : ContentPage
    {
        /// <summary>
        /// Page that receives the result; its Roba, viewModel and BindingContext are overwritten on
        /// a successful lookup.
        /// </summary>
        private readonly InfoRobaView PreviousPage;

        public InfoScannerView(InfoRobaView page)
        {
            Title = "Skeniranje";

            PreviousPage = page;

            InitializeComponent();

            SetAIText("Molimo pričekajte...");

            // postavke: uključivanje skeniranja na zahtjev
            ScanOnDemandSwitch.IsToggled = KeyValueHelper.GetBoolByKey(TypeOfKey.ScanOnDemand);

            // postavke skeniranja
            scannerView.Options = ScanUtil.GetScanOptions(ScanType.Full);

            // StartScanning reads the switch, so it must run after the switch is restored from
            // settings.
            StartScanning();

            targetScanBtn.IsVisible = ScanOnDemandSwitch.IsToggled;
        }

        private void SetAIText(string text)
        {
            // The rectangle (0, 0, 1, 1) with all proportional flags stretches the overlay over
            // the whole layout.
            MainLayout.Children.Add(ViewHelper.ObradaAI(text, this), new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
        }

        private void FlashButton_Clicked(object sender, EventArgs e)
        {
            scannerView.ToggleTorch();
        }

        private void ScannerView_OnScanResult(ZXing.Result input)
        {
            // Results can keep arriving before the dispatched work runs; clearing IsAnalyzing and
            // setting IsBusy here lets only the first one through.
            if (scannerView.IsAnalyzing && !IsBusy)
            {
                scannerView.IsAnalyzing = false;

                IsBusy = true;

                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (!String.IsNullOrWhiteSpace(input.Text))
                    {
                        try
                        {
                            await App.Sound.Beep();

                            await Task.Delay(10);

                            // The warehouse code is passed only when the stored value parses,
                            // otherwise null.
                            Roba roba = await SolnevanHelper.DohvatInfoRobe(this, input.Text, DataHelper.TryParseStringToSkladiste(KeyValueHelper.GetValueByKey(TypeOfKey.RadnoSkladisteInfo), out Skladiste skladiste) ? skladiste?.Sifra : null);

                            if (roba != null)
                            {
                                PreviousPage.Roba = roba;

                                InfoViewModel viewModel = new InfoViewModel(roba);
                                // The binding context and the page's viewModel field point to the
                                // same instance.
                                PreviousPage.BindingContext = PreviousPage.viewModel = viewModel;

                                await Navigation.PopAsync();
                            }
                            else
                            {
                                StartScanning();
                            }

                            // IsBusy stays true for 256 ms more, so results arriving right after
                            // analysis resumes are dropped.
                            await Task.Delay(256);

                            IsBusy = false;
                        }
                        catch
                        {
                            await DisplayAlert("Greška", "Dogodila se greška prilikom skeniranja artikla.\n\nPokušajte ponovno.", "OK");

                            StartScanning();

                            IsBusy = false;
                        }
                    }
                });
            }
        }

        private void postavkeBtn_Clicked(object sender, EventArgs e)
        {
            postavkeLayout.IsVisible = !postavkeLayout.IsVisible;

            // Opening settings always stops analysis; closing restarts it only when scan-on-demand
            // is off.
            scannerView.IsAnalyzing = aiLayout.IsVisible = !postavkeLayout.IsVisible && !ScanOnDemandSwitch.IsToggled;
        }

        private void targetScanBtn_Clicked(object sender, EventArgs e)
        {
            // Turns analysis on until the next accepted result switches it off again.
            scannerView.IsAnalyzing = aiLayout.IsVisible = true;
        }

        private void ScanOnDemandSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            // Stored as the bool's text, "True" or "False".
            KeyValueHelper.InsertOrUpdate(TypeOfKey.ScanOnDemand, String.Format("{0}", ScanOnDemandSwitch.IsToggled));

            targetScanBtn.IsVisible = ScanOnDemandSwitch.IsToggled;
        }

        private void SavePostavkeBtn_Clicked(object sender, EventArgs e)
        {
            postavkeLayout.IsVisible = false;

            StartScanning();
        }

        private void StartScanning()
        {
            // With the switch on, analysis and the overlay stay off until targetScanBtn is
            // pressed.
            scannerView.IsAnalyzing = aiLayout.IsVisible = !ScanOnDemandSwitch.IsToggled;
        }

        protected override void OnAppearing()
        {
            // The camera runs only while this page is showing.
            scannerView.IsScanning = true;

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            scannerView.IsScanning = false;

            base.OnDisappearing();
        }
    }
}
