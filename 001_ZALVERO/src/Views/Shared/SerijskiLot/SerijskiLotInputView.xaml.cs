/*
 * Page for entering or editing one lot or serial number and its quantity for the view model's
 * current item. ViewModel.IsLot chooses between lot and serial. The string constructor opens a new
 * entry and shows the autocomplete switch. The other constructor edits an existing entry, or a
 * blank one, with the manual layout. With autocomplete on, completing Input1 validates the number
 * and saves it at once with quantity 1, then clears the field for the next scan. Otherwise BtnOK
 * checks for duplicates and the total quantity, inserts through InsertCommand and closes the page.
 * IsBusy is shared by all handlers as a re-entry guard.
 */
using ZALVERO.Models.Shared;
using ZALVERO.Shared.Constants;
using ZALVERO.ViewModels;
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZALVERO.Helpers;
using Constants = ZALVERO.Shared.Constants;

namespace ZALVERO.Views.Shared.SerijskiLot
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SerijskiLotInputView : ContentPage
    {
        /// <summary>
        /// True only through the string constructor; it gates autocomplete saving, deletion and
        /// initial focus.
        /// </summary>
        private Boolean IsNew { get; set; }

        /// <summary>
        /// In edit mode this can be the caller's instance, so BtnOK mutates it in place before
        /// inserting; autocomplete saves send copies instead.
        /// </summary>
        private SerijskiLotStavke CurrentSerijskiLot { get; set; }
        private SerijskiLotViewModel ViewModel { get; set; }

        /// <summary>
        /// Set while AutoCompleteSwitch_Toggled flips the switch back, so the Toggled event raised
        /// by that flip does not revert it again.
        /// </summary>
        private bool revertingToggle;

        /// <summary>
        /// New-entry constructor: the switch state is read from the stored setting, defaulting to
        /// off.
        /// </summary>
        public SerijskiLotInputView(SerijskiLotViewModel _vievModel, string broj)
        {
            InitializeComponent();
            ViewModel = _vievModel;
            BindingContext = ViewModel;
            this.Title = "Unos " + (ViewModel.IsLot ? "lot" : "serijskog") + " broja";

            // ElementsVisibilityToggleOnAutoComplete reads AutoCompleteGrid.IsVisible and the
            // switch, so both must be set before it runs.
            AutoCompleteGrid.IsVisible = IsNew = true;
            AutoCompleteSwitch.IsToggled = KeyValueHelper.GetBoolByKey(Constants.TypeOfKey.AutoCompleteUnosArtikla, false);
            ElementsVisibilityToggleOnAutoComplete();
            ToolbarItems.Clear();

            CurrentSerijskiLot = new SerijskiLotStavke(ViewModel.CurrentStavka, ViewModel.TipDok) { Broj = broj };

            InputTitle1.Text = ViewModel.IsLot ? "Lot broj:" : "Serijski broj:";
            Input1.Text = broj;
            NumInput.BackgroundColor = Input1.IsEnabled ? Color.White : Color.FromHex("e6e6e6");

            // Proposes the remaining difference, or 1 when nothing remains: a difference of 3
            // gives "3", while 0 or -2 gives "1".
            decimal razlika = ViewModel.GetRazlikuKolicina;
            NumInput.Text = string.Format("{0}", razlika > 0 ? razlika : 1);
            NumInput.BackgroundColor = ViewModel.IsLot ? Color.White : Color.FromHex("e6e6e6");
        }

        /// <summary>
        /// Edit constructor; with null it starts a blank entry for the current item and document
        /// type.
        /// </summary>
        public SerijskiLotInputView(SerijskiLotViewModel _vievModel, SerijskiLotStavke serijskiLot = null)
        {
            InitializeComponent();
            ViewModel = _vievModel;
            BindingContext = ViewModel;

            AutoCompleteGrid.IsVisible = IsNew = false;
            ElementsVisibilityToggleOnAutoComplete();

            CurrentSerijskiLot = (serijskiLot ?? new SerijskiLotStavke(ViewModel.CurrentStavka, ViewModel.TipDok));

            Title = "Unos " + (ViewModel.IsLot ? "lot" : "serijskog") + " broja";
            InputTitle1.Text = ViewModel.IsLot ? "Lot broj:" : "Serijski broj:";
            Input1.Text = CurrentSerijskiLot.Broj;
            NumInput.Text = string.Format("{0}", CurrentSerijskiLot.Kolicina);
            NumInput.BackgroundColor = ViewModel.IsLot ? Color.White : Color.FromHex("e6e6e6");
            rokLabel.Text = CurrentSerijskiLot.Rok;
        }

        /// <summary>
        /// Only runs without autocomplete, and the result is ignored; it only updates the status
        /// image and the Rok label as feedback.
        /// </summary>
        private async void IdInput_Unfocused(object sender, FocusEventArgs e)
        {
            if (!AutoCompleteSwitch.IsToggled)
            {
                await ValidateSerijskiLotInput(true);
            }
        }

        /// <summary>
        /// Autocomplete applies only to new entries with the switch on. An empty field just regains
        /// focus. A failed check clears the field and resets Rok to "-" so the next number can be
        /// entered.
        /// </summary>
        private async void Input1_Completed(object sender, EventArgs e)
        {
            // autocomplete
            if (IsNew && AutoCompleteSwitch.IsToggled)
            {
                if (Input1.IsFocused)
                {
                    Input1.Unfocus();
                }

                if (string.IsNullOrWhiteSpace(Input1.Text))
                {
                    if (!Input1.IsFocused)
                    {
                        Input1.Focus();
                    }
                    return;
                }

                if (await ValidateSerijskiLotInput())
                {
                    SaveAndResetInputForNextEntry();
                }
                else
                {
                    Input1.Text = string.Empty;
                    rokLabel.Text = "-";
                    if (!Input1.IsFocused)
                    {
                        Input1.Focus();
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when ViewModel.Validate is off, the field is empty or the entry is a serial
        /// number. For lots, a null lookup result sets the red image and returns false. A found lot
        /// sets the green image and copies its Rok. The image's Source is set even when withImages
        /// leaves it hidden.
        /// </summary>
        private async Task<bool> ValidateSerijskiLotInput(bool withImages = false)
        {
            if (!ViewModel.Validate)
            {
                return true;
            }

            if (!string.IsNullOrWhiteSpace(Input1.Text) && ViewModel.IsLot)
            {
                IsBusy = true;
                ValidationImage.IsVisible = withImages;

                SerijskiLotStavke sls = await SolnevanHelper.ProvjeraSerijskiLot(this, Input1.Text, ViewModel.CurrentStavka);

                if (sls != null)
                {
                    ValidationImage.Source = "check_green";
                    rokLabel.Text = sls.Rok;
                    DateTime dt;
                    // An expired date asks the user, and the answer becomes the result. A Rok that
                    // does not parse as dd.MM.yyyy passes without a warning. "01.02.2020" parses
                    // and is compared with the current date and time.
                    if (DateTime.TryParseExact(sls.Rok, "dd'.'MM'.'yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt) && DateTime.Compare(dt, DateTime.Now) < 0)
                    {
                        bool nastavi = await DisplayAlert("Upozorenje", "Rok trajanja je istekao.\n\nLot broj: " + Input1.Text + "\nRok trajanja: " + sls.Rok + "\n\nŽelite li nastaviti s unosom?", "DA", "NE");
                        IsBusy = false;
                        return nastavi;
                    }
                }
                else
                {
                    ValidationImage.Source = "close_red";
                    IsBusy = false;
                    return false;
                }

                IsBusy = false;
            }
            return true;
        }

        /// <summary>
        /// Always saves quantity 1 and inserts a copy, so CurrentSerijskiLot can be reused for the
        /// next scan. It then shows the last number and the running SumaKolicina.
        /// </summary>
        private void SaveAndResetInputForNextEntry()
        {
            // save
            CurrentSerijskiLot.Broj = Input1.Text;
            CurrentSerijskiLot.Kolicina = 1;
            CurrentSerijskiLot.Rok = rokLabel.Text;
            ViewModel.InsertCommand.Execute(new SerijskiLotStavke(CurrentSerijskiLot));

            // reset
            FormerEntryLabel.Text = CurrentSerijskiLot.Broj;
            UnesenaKolicinaLabel.Text = string.Format("{0}", ViewModel.SumaKolicina);
            Input1.Text = string.Empty;
            rokLabel.Text = "-";

            // Focus is requested on the main thread after a 128 ms delay.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (!Input1.IsFocused)
                {
                    await Task.Delay(128);
                    Input1.Focus();
                }
            });
        }

        /// <summary>
        /// Decrements only while the result stays above zero: "2" becomes "1", while "1" or
        /// unparseable text leaves the value and focuses the field.
        /// </summary>
        private void BtnMinus_Clicked(object sender, EventArgs e)
        {
            decimal temp;
            if (decimal.TryParse(NumInput.Text, System.Globalization.NumberStyles.AllowDecimalPoint, App.CurrentCulture.NumberFormat, out temp) && temp - 1 > 0)
            {
                temp--;
                NumInput.Text = string.Format("{0}", temp);
            }
            else
            {
                if (!NumInput.IsFocused)
                {
                    NumInput.Focus();
                }
            }
        }

        /// <summary>
        /// Unparseable text resets the quantity to "1".
        /// </summary>
        private void BtnPlus_Clicked(object sender, EventArgs e)
        {
            decimal temp;
            if (decimal.TryParse(NumInput.Text, System.Globalization.NumberStyles.AllowDecimalPoint, App.CurrentCulture.NumberFormat, out temp))
            {
                temp++;
                NumInput.Text = string.Format("{0}", temp);
            }
            else
            {
                NumInput.Text = "1";
            }
        }

        /// <summary>
        /// IsBusy blocks a second tap while dialogs are awaited; each early return clears it.
        /// </summary>
        private async void BtnOK_Clicked(object sender, EventArgs e)
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            if (string.IsNullOrWhiteSpace(Input1.Text))
            {
                Input1.Focus();
                IsBusy = false;
                return;
            }

            // Duplicate check for serial numbers only. It warns when the collection already holds
            // this number, unless it equals the edited entry's own number, compared ignoring case.
            // Answering "DA" continues.
            Boolean shouldAbort = !ViewModel.IsLot && (ViewModel.SerijskiLotCollection.Any(x => x.Broj == Input1.Text) && !string.Equals(CurrentSerijskiLot.Broj, Input1.Text, StringComparison.OrdinalIgnoreCase));
            if (shouldAbort)
            {
                shouldAbort = !await DisplayAlert("Upozorenje", "Serijski broj '" + Input1.Text + "' je već unešen.\n\nJeste li sigurni da želite nastaviti?", "DA", "NE");
            }

            if (shouldAbort)
            {
                IsBusy = false;
                return;
            }

            if (decimal.TryParse(NumInput.Text, out decimal kol) && kol > 0)
            {
                // The projected total replaces the entry's old quantity with the new one. For
                // example, KolicinaSum 10, old 2 and new 5 give 13, which exceeds a KolicinaStavke
                // of 12 and asks the user.
                shouldAbort = (ViewModel.KolicinaSum - CurrentSerijskiLot.Kolicina + kol) > ViewModel.KolicinaStavke;
                if (shouldAbort)
                {
                    shouldAbort = !await DisplayAlert("Upozorenje", "Ukupna količina " + ViewModel.SerijskiOrLotString + " brojeva će premašiti složenu količinu." + string.Format("\n\nTrenutna količina: {0}", ViewModel.KolicinaSum) + string.Format("\nSložena količina: {0}", ViewModel.KolicinaStavke) + "\n\nJeste li sigurni da želite nastaviti?", "DA", "NE");
                }

                if (shouldAbort)
                {
                    IsBusy = false;
                    return;
                }

                CurrentSerijskiLot.Broj = Input1.Text;
                CurrentSerijskiLot.Kolicina = kol;
                CurrentSerijskiLot.Rok = rokLabel.Text;
                // Inserts the same instance, not a copy.
                ViewModel.InsertCommand.Execute(CurrentSerijskiLot);
                await PopView();
            }
            else
            {
                // A non-positive or unparseable quantity only refocuses the field.
                NumInput.Focus();
            }
            IsBusy = false;
        }

        private async void BtnCancel_Clicked(object sender, EventArgs e)
        {
            if (!IsBusy)
            {
                await PopView();
            }
        }

        /// <summary>
        /// Deletion is only for existing entries; the button is disabled during execution to block
        /// double taps, and the page stays open.
        /// </summary>
        private void BtnDelete_Clicked(object sender, EventArgs e)
        {
            if (!IsBusy && !IsNew)
            {
                BtnDelete.IsEnabled = false;
                ViewModel.DeleteCommand.Execute(CurrentSerijskiLot);
                BtnDelete.IsEnabled = true;
            }
        }

        /// <summary>
        /// Pops normally when this page type is on top of the navigation stack, otherwise pops it
        /// as a modal page. IsBusy stays set, so other handlers ignore input while the page closes.
        /// </summary>
        private async Task PopView()
        {
            IsBusy = true;
            Page currentPage = Navigation.NavigationStack.LastOrDefault();
            if ((currentPage != null) && currentPage is SerijskiLotInputView)
            {
                await Navigation.PopAsync();
            }
            else
            {
                await Navigation.PopModalAsync();
            }
        }

        /// <summary>
        /// An empty new entry takes focus when the page is shown.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (IsNew && string.IsNullOrEmpty(Input1.Text) && !Input1.IsFocused)
            {
                Input1.Focus();
            }
        }

        /// <summary>
        /// While busy, the switch is flipped back instead of applied. Otherwise the choice is
        /// stored as the bool's string through KeyValueHelper, and the manual controls are hidden
        /// while it is on.
        /// </summary>
        private void AutoCompleteSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            if (!IsBusy)
            {
                KeyValueHelper.InsertOrUpdate(Constants.TypeOfKey.AutoCompleteUnosArtikla, string.Format("{0}", AutoCompleteSwitch.IsToggled));
                BtnCancel.IsVisible = BtnOK.IsVisible = NumInputGrid.IsVisible = !AutoCompleteSwitch.IsToggled;

                ElementsVisibilityToggleOnAutoComplete();
            }
            else if (!revertingToggle)
            {
                revertingToggle = true;
                AutoCompleteSwitch.IsToggled = !AutoCompleteSwitch.IsToggled;
                revertingToggle = false;
            }
        }

        /// <summary>
        /// With the autocomplete grid shown, the switch hides the quantity, OK and Cancel controls
        /// and shows the last-entry area; in edit mode the manual controls are always shown.
        /// </summary>
        private void ElementsVisibilityToggleOnAutoComplete()
        {
            if (AutoCompleteGrid.IsVisible)
            {
                bool visible;
                NumInputGrid.IsVisible = visible = KolicinaLabel.IsVisible = !AutoCompleteSwitch.IsToggled;
                BtnCancel.IsVisible = BtnOK.IsVisible = visible;

                FormerEntryGrid.IsVisible = AutoCompleteSwitch.IsToggled;

                if (AutoCompleteSwitch.IsToggled && !Input1.IsFocused)
                {
                    Input1.Focus();
                }
            }
            else
            {
                bool visible;
                NumInputGrid.IsVisible = visible = KolicinaLabel.IsVisible = true;
                BtnCancel.IsVisible = BtnOK.IsVisible = visible;
                FormerEntryGrid.IsVisible = false;
            }
        }
    }
}
