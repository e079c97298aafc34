/*
 * Scans serial or lot numbers with a ZXing camera view, lets the user confirm the number and a
 * quantity in an input box, and passes the entry to the view model's insert command. Scanning is
 * controlled by three values always set together: the scanner's IsAnalyzing, aiLayout visibility
 * and _isScanning. StartScanning turns them on unless scan-on-demand is enabled, in which case the
 * target button turns them on for one scan. A scan result turns them off, fills the input box and,
 * for lots, validates the number and shows its expiry. OK and Cancel close the box and call
 * StartScanning.
 */
using ZALVERO.ViewModels;
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZALVERO.Helpers;
using ZALVERO.Models.Shared;
using ZALVERO.Shared.Utils;
using ZALVERO.Shared.Constants;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;
using ZXing;
using Frame = Xamarin.Forms.Frame;
using Application = Xamarin.Forms.Application;
using Image = Xamarin.Forms.Image;
using TextAlignment = Xamarin.Forms.TextAlignment;
using Button = Xamarin.Forms.Button;
using Switch = Xamarin.Forms.Switch;
using Label = Xamarin.Forms.Label;

namespace ZALVERO.Views.Shared.SerijskiLot
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SerijskiLotScanView : ContentPage
    {
        /// <summary>
        /// The scan handler needs both this and IsAnalyzing to be true, so results that arrive
        /// after analysis is switched off are ignored.
        /// </summary>
        private bool _isScanning { get; set; }
        private SerijskiLotViewModel ViewModel { get; set; }

        public SerijskiLotScanView(SerijskiLotViewModel _viewModel)
        {
            InitializeComponent();

            ViewModel = _viewModel;
            BindingContext = ViewModel;

            Title = $"Skeniranje {(ViewModel.IsLot ? "lot" : "serijskog")} broja";
            InputTitle1.Text = ViewModel.IsLot ? "Lot broj:" : "Serijski broj:";
            Input1.BackgroundColor = Color.FromHex("e6e6e6");
            NumInput.BackgroundColor = ViewModel.IsLot ? Color.White : Color.FromHex("e6e6e6");
            // The saved scan-on-demand setting is read before StartScanning, so the first scan
            // follows it.
            ScanOnDemandSwitch.IsToggled = KeyValueHelper.GetBoolByKey(TypeOfKey.ScanOnDemand, false);
            _scannerView.Options = ScanUtil.GetScanOptions(ScanType.Full);
            StartScanning();
            TargetScanBtn.IsVisible = ScanOnDemandSwitch.IsToggled;
        }

        private void FlashButton_Clicked(object sender, EventArgs e)
        {
            _scannerView.ToggleTorch();
        }

        void PostavkeBtn_Clicked(object sender, System.EventArgs e)
        {
            postavkeLayout.IsVisible = !postavkeLayout.IsVisible;
            // Opening settings pauses analysis. Closing them resumes it only when scan-on-demand
            // is off.
            _scannerView.IsAnalyzing = aiLayout.IsVisible = _isScanning = !postavkeLayout.IsVisible && !ScanOnDemandSwitch.IsToggled;
        }

        void TargetScanBtn_Clicked(object sender, System.EventArgs e)
        {
            // Turns analysis on for a single scan, because the result handler switches it off
            // again.
            _scannerView.IsAnalyzing = aiLayout.IsVisible = _isScanning = true;
        }

        void _scannerView_OnScanResult(ZXing.Result result)
        {
            // The UI and the scanning flags are touched on the main thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                // IsBusy drops any further results while an earlier one is still being processed.
                if (_isScanning && _scannerView.IsAnalyzing && !IsBusy)
                {
                    try
                    {
                        await App.Sound.Beep();

                        // The flags are cleared before any await, so later callbacks fail the
                        // check above.
                        _scannerView.IsAnalyzing = aiLayout.IsVisible = _isScanning = false;
                        await Task.Delay(10);

                        IsBusy = InputBoxLayout.IsVisible = true;

                        await OnBarcodeScan(result);

                        IsBusy = false;
                    }
                    catch
                    {
                        IsBusy = false;
                        await DisplayAlert("Greška", "Dogodila se greška prilikom skeniranja artikla.\n\nPokušajte ponovno.", "OK");
                    }
                }
            });
        }

        private async Task OnBarcodeScan(Result result)
        {
            Input1.Text = result.Text.Trim();

            // The quantity is pre-filled with the remaining amount. For example, 3 remaining gives
            // "3", while zero or a negative amount gives "1".
            decimal kol = ViewModel.GetRazlikuKolicina;
            NumInput.Text = $"{(kol > 0 ? kol : 1)}";

            if (ViewModel.IsLot)
            {
                // A null result marks the lot as not found. Otherwise the result carries the
                // expiry text in Rok.
                var provjera = await SolnevanHelper.ProvjeraSerijskiLot(this, Input1.Text, ViewModel.CurrentStavka);

                ValidationImage.IsVisible = true;

                if (provjera != null)
                {
                    ValidationImage.Source = "check_green";
                    rokLabel.Text = provjera.Rok;

                    // Expiry text must be day.month.year with dots. If it does not parse, the
                    // label still shows it but no expiry check runs.
                    if (DateTime.TryParseExact(provjera.Rok, "dd'.'MM'.'yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime rok))
                    {
                        // The parsed date is midnight, so a lot dated today already counts as
                        // expired.
                        if (DateTime.Compare(rok, DateTime.Now) < 0)
                        {
                            await DisplayAlert("Napomena", $"Rok trajanja je istekao.\n\nLot broj: {Input1.Text}\nRok trajanja: {provjera.Rok}", "OK");
                        }
                    }

                    return;
                }
                else
                {
                    // Serial numbers skip this validation, so the label keeps its existing text.
                    ValidationImage.Source = "close_red";
                    rokLabel.Text = "-";
                }
            }
        }

        private async void BtnOK_Clicked(object sender, EventArgs e)
        {
            if (IsBusy) return;
            IsBusy = true;

            // Here confirm means "abort". Only serial numbers are checked for duplicates, and
            // answering "NE" stops the insert.
            bool confirm = !ViewModel.IsLot && ViewModel.SerijskiLotCollection.Any(x => x.Broj == Input1.Text);
            if (confirm)
                confirm = !await DisplayAlert("Upozorenje", $"Serijski broj '{Input1.Text}' je već unesen.\n\nJeste li sigurni da želite nastaviti?", "DA", "NE");

            if (confirm)
            {
                IsBusy = false;
                return;
            }

            decimal kol;
            // A non-numeric or non-positive quantity inserts nothing and leaves the box open.
            if (decimal.TryParse(NumInput.Text, out kol) && kol > 0)
            {
                // For example, with a sum of 8, a new quantity of 3 and an item quantity of 10, 11
                // > 10 triggers the warning.
                confirm = ViewModel.KolicinaSum + kol > ViewModel.KolicinaStavke;
                if (confirm)
                    confirm = !await DisplayAlert("Upozorenje", $"Ukupna količina {ViewModel.SerijskiOrLotString} brojeva će premašiti složenu količinu." +
                    $"\n\nTrenutna količina: {ViewModel.KolicinaSum}" +
                    $"\nSložena količina: {ViewModel.KolicinaStavke}" +
                    $"\n\nJeste li sigurni da želite nastaviti?", "DA", "NE");

                if (confirm)
                {
                    IsBusy = false;
                    return;
                }

                // Rok comes from the label, so entries that were not validated carry whatever text
                // it holds, such as "-".
                var insert = new SerijskiLotStavke(ViewModel.CurrentStavka, ViewModel.TipDok)
                {
                    Broj = Input1.Text,
                    Kolicina = kol,
                    Rok = rokLabel.Text
                };

                ViewModel.InsertCommand.Execute(insert);
                StartScanning();

                InputBoxLayout.IsVisible = false;
            }

            IsBusy = false;
        }

        private void BtnCancel_Clicked(object sender, EventArgs e)
        {
            if (!IsBusy)
            {
                InputBoxLayout.IsVisible = false;
                StartScanning();
            }
        }

        private void BtnPlus_Clicked(object sender, EventArgs e)
        {
            // Parses with the app culture and allows only a decimal point. Text that cannot be
            // parsed resets to 1.
            if (decimal.TryParse(NumInput.Text, System.Globalization.NumberStyles.AllowDecimalPoint, App.CurrentCulture.NumberFormat, out decimal kolicina))
            {
                NumInput.Text = (kolicina + 1).ToString(App.CurrentCulture.NumberFormat);
            }
            else
                NumInput.Text = "1";
        }

        private void BtnMinus_Clicked(object sender, EventArgs e)
        {
            // Decrements only while the result stays positive. For example, 2 becomes 1, but 1
            // stays and the field gets focus instead.
            if (decimal.TryParse(NumInput.Text, System.Globalization.NumberStyles.AllowDecimalPoint, App.CurrentCulture.NumberFormat, out decimal kolicina) && kolicina - 1 > 0)
            {
                kolicina--;
                NumInput.Text = $"{kolicina}";
            }
            else if (!NumInput.IsFocused)
            {
                NumInput.Focus();
            }
        }

        private void SavePostavkeBtn_Clicked(object sender, EventArgs e)
        {
            postavkeLayout.IsVisible = false;
            StartScanning();
        }
        private void ScanOnDemandSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            // Stored as the bool's text, which GetBoolByKey reads back in the constructor.
            KeyValueHelper.InsertOrUpdate(TypeOfKey.ScanOnDemand, $"{ScanOnDemandSwitch.IsToggled}");
            TargetScanBtn.IsVisible = ScanOnDemandSwitch.IsToggled;
        }

        private void StartScanning()
        {
            // With scan-on-demand on, all three values stay off until the target button is
            // pressed.
            _scannerView.IsAnalyzing = aiLayout.IsVisible = _isScanning = !ScanOnDemandSwitch.IsToggled;
        }

        protected override void OnAppearing()
        {
            // The camera runs only while the page is visible. Whether it analyzes frames is
            // controlled separately through IsAnalyzing.
            _scannerView.IsScanning = true;
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            _scannerView.IsScanning = false;
            base.OnDisappearing();
        }
    }
}
