/*
 * Camera page that adds scanned items to a return held in a shared StavkePovrataViewModel. A scan
 * result stops analysis and looks up the article by the scanned code, using the current return's
 * warehouse and partner. It then shows the article name and a suggested quantity in an input box.
 * OK adds the entry as a known or unknown item, and then EnableScanning hides the input box and
 * resumes scanning. The scan-on-demand mode and the default quantity are read from and saved to
 * KeyValueHelper settings. The _isScanning flag and IsBusy together keep repeated scanner
 * callbacks from handling one barcode twice.
 */
using ZALVERO.Helpers;
using ZALVERO.Models;
using ZALVERO.Shared.Constants;
using ZALVERO.Shared.Utils;
using ZALVERO.ViewModels.Povrati;

using System;
using System.Globalization;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ZXing;

namespace ZALVERO.Views.Povrati
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanStavkePovrataView : ContentPage
    {
        /// <summary>
        /// Set when analysis is switched on and cleared by the first accepted result, so callbacks
        /// that arrive before the main-thread work runs are dropped.
        /// </summary>
        private bool _isScanning { get; set; }
        private StavkePovrataViewModel StavkeViewModel { get; set; }
        /// <summary>
        /// Article found by the last lookup; null means unknown, which sends BtnOK_Clicked down the
        /// unknown-item path.
        /// </summary>
        private Roba Roba { get; set; }

        public ScanStavkePovrataView(StavkePovrataViewModel stavkePovrata)
        {
            InitializeComponent();

            StavkeViewModel = stavkePovrata;

            ScanOnDemandSwitch.IsToggled = KeyValueHelper.GetBoolByKey(TypeOfKey.ScanOnDemand, false);
            // Both the quantity field and the settings entry start from the stored default, or "1"
            // when nothing is stored.
            NumInput.Text = DefaultKolicinaEntry.Text = KeyValueHelper.GetValueByKey(TypeOfKey.DefaultKolicina) ?? "1";

            ScannerView.Options = ScanUtil.GetScanOptions(ScanType.Full);

            ScanButton.IsVisible = ScanOnDemandSwitch.IsToggled;
            // Scanning is switched on 512 ms after construction, on the main thread, instead of
            // directly in the constructor.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Task.Delay(512);
                EnableScanning();
            });
        }

        private void PostavkeButton_Clicked(object sender, EventArgs e)
        {
            PostavkeLayout.IsVisible = !PostavkeLayout.IsVisible;
            // Analysis and the activity indicator run only when settings are hidden and
            // scan-on-demand is off; in on-demand mode ScanButton starts them.
            ScannerView.IsAnalyzing = aiLayout.IsVisible = (!PostavkeLayout.IsVisible && !ScanOnDemandSwitch.IsToggled);
            _isScanning = aiLayout.IsVisible;
        }
        private void FlashButton_Clicked(object sender, EventArgs e)
        {
            ScannerView.ToggleTorch();
        }
        private void ScannerView_OnScanResult(Result result)
        {
            if (_isScanning && !IsBusy)
            {
                _isScanning = false;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // The flags are checked again on the main thread because the scanner callback
                    // can fire again before this block runs.
                    if (ScannerView.IsAnalyzing && !IsBusy)
                    {
                        IsBusy = true;
                        // Analysis stays off while the user edits the item; EnableScanning or
                        // ScanButton turns it back on.
                        ScannerView.IsAnalyzing = aiLayout.IsVisible = false;

                        await App.Sound.Beep();
                        await Task.Delay(10);
                        ResetInput(result?.Text?.Trim());
                        InputBoxLayout.IsVisible = true;

                        var roba = await SolnevanHelper.DohvatInfoRobe(this, IdInput.Text, StavkeViewModel.CurrentPovrat.Skladiste, StavkeViewModel.CurrentPovrat.PartnerID, 1, false);
                        SetRoba(roba);

                        await Task.Delay(10);

                        IsBusy = false;
                    }
                });
            }
        }

        private void ResetInput(string input)
        {
            IdInput.Text = input;
            nazivLabel.Text = "-";
        }
        private void SetRoba(Roba roba)
        {
            Roba = roba;

            if (roba == null)
            {
                nazivLabel.Text = "Nepoznati artikl";
                nazivLabel.TextColor = ColorZALVERO.Alert;

                // An unknown article gets the saved default quantity instead of a value from the
                // lookup.
                NumInput.Text = DefaultKolicinaEntry.Text;
            }
            else
            {
                nazivLabel.Text = roba.Naziv;
                nazivLabel.TextColor = ColorZALVERO.Info;

                // A non-positive stock quantity falls back to "1", e.g. Kolicina 0 gives "1" and
                // Kolicina 5 gives "5".
                NumInput.Text = roba.Kolicina > 0 ? $"{roba.Kolicina}" : "1";
            }
        }

        private void ScanButton_Clicked(object sender, EventArgs e)
        {
            ScannerView.IsAnalyzing = aiLayout.IsVisible = true;
            _isScanning = true;
        }
        private void EnableScanning()
        {
            InputBoxLayout.IsVisible = false;
            PostavkeLayout.IsVisible = false;
            // In on-demand mode analysis stays off after reset until ScanButton is pressed.
            ScannerView.IsAnalyzing = aiLayout.IsVisible = !ScanOnDemandSwitch.IsToggled;
            _isScanning = aiLayout.IsVisible;
        }
        private async void BtnOK_Clicked(object sender, EventArgs e)
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            // Only a decimal point is allowed, so a sign or thousands separators fail to parse;
            // zero and negatives are also rejected, and focus goes back to the quantity field.
            if (!decimal.TryParse(NumInput.Text, NumberStyles.AllowDecimalPoint, App.CurrentCulture.NumberFormat, out var num) || (num <= 0))
            {
                NumInput.Focus();
                IsBusy = false;
                return;
            }
            if (Roba == null)
            {
                // A "NE" answer leaves the input box open so the code or quantity can be changed.
                if (!await DisplayAlert("Nepoznati artikl", $"Artikl '{IdInput.Text}' nije pronađen u 4D Wandu.\n\nŽelite ga dodati u napomenu dokumenta?", "DA", "NE"))
                {
                    IsBusy = false;
                    return;
                }

                StavkeViewModel.AddUnknownItem(IdInput.Text, num, NapomenaInput?.Text?.Trim());
            }
            else
            {
                // The line number follows the current count, e.g. three existing lines give 4.
                var rBroj = StavkeViewModel.Stavke.Count + 1;
                var stavka = new Models.Povrati.StavkaPovrata(IdInput.Text, num, rBroj, NapomenaInput?.Text?.Trim(), Roba);

                StavkeViewModel.AddItem(stavka);
            }

            EnableScanning();

            IsBusy = false;
        }
        private void BtnCancel_Clicked(object sender, EventArgs e)
        {
            if (IsBusy)
            {
                return;
            }

            EnableScanning();
        }
        private void BtnPlus_Clicked(object sender, EventArgs e)
        {
            if (decimal.TryParse(NumInput.Text, NumberStyles.AllowDecimalPoint, App.CurrentCulture.NumberFormat, out var d))
            {
                // Text that is not blank but does not parse is left unchanged; blank text becomes
                // "1".
                NumInput.Text = (d + 1M).ToString(App.CurrentCulture.NumberFormat);
            }
            else
            {
                if (string.IsNullOrWhiteSpace(NumInput.Text))
                {
                    NumInput.Text = "1";
                }
            }
        }
        private void BtnMinus_Clicked(object sender, EventArgs e)
        {
            if (decimal.TryParse(NumInput.Text, NumberStyles.AllowDecimalPoint, App.CurrentCulture.NumberFormat, out var d))
            {
                // The value never goes below zero: 1 becomes 0, while 0.5 stays as it is.
                NumInput.Text = (d - 1M) < 0M ? d.ToString() : (d - 1M).ToString(App.CurrentCulture.NumberFormat);
            }
            else
            {
                if (string.IsNullOrWhiteSpace(NumInput.Text))
                {
                    NumInput.Text = "1";
                }
            }
        }

        private void ScanOnDemandSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            // While busy or while the input box is shown, the new switch state is neither saved
            // nor applied to ScanButton.
            if (IsBusy || InputBoxLayout.IsVisible) return;

            KeyValueHelper.InsertOrUpdate(TypeOfKey.ScanOnDemand, $"{ScanOnDemandSwitch.IsToggled}");
            ScanButton.IsVisible = ScanOnDemandSwitch.IsToggled;
        }

        private void SavePostavkeBtn_Clicked(object sender, EventArgs e)
        {
            // The entered text is stored as is as the new default quantity, then the page returns
            // to scanning.
            KeyValueHelper.InsertOrUpdate(TypeOfKey.DefaultKolicina, DefaultKolicinaEntry.Text);
            EnableScanning();
        }

        protected override void OnAppearing()
        {
            // The camera runs only while the page is visible.
            ScannerView.IsAnalyzing = ScannerView.IsScanning = true;
            base.OnAppearing();
        }
        protected override void OnDisappearing()
        {
            ScannerView.IsAnalyzing = ScannerView.IsScanning = false;
            base.OnDisappearing();
        }
    }
}
