/*
 * Runs a Xamarin.Forms page that adds or edits one line item of a return, working against the list
 * held by StavkePovrataViewModel. Passing no item opens add mode: the typed ident is looked up
 * through SolnevanHelper.DohvatInfoRobe, SetRoba stores and shows the result, Add puts a new item
 * or an unknown-article note into the view model, and Reset clears the form for the next entry.
 * Passing an item opens edit mode: the ident is read-only, and confirming writes the new quantity
 * and note back to the item and leaves the page. IsBusy guards the async handlers against running
 * twice at once.
 */
using ZALVERO.Helpers;
using ZALVERO.Models;
using ZALVERO.Models.Povrati;
using ZALVERO.Shared.Constants;
using ZALVERO.ViewModels.Povrati;
using System;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALVERO.Views.Povrati
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InputStavkeView : ContentPage
    {
        /// <summary>
        /// Supplies CurrentPovrat for lookups and receives the items through DeleteCommand, AddItem
        /// and AddUnknownItem.
        /// </summary>
        private StavkePovrataViewModel StavkeViewModel { get; set; }

        /// <summary>
        /// Set only in edit mode; several handlers treat null as meaning add mode.
        /// </summary>
        private StavkaPovrata Stavka { get; set; }

        /// <summary>
        /// Holds the ident of the last lookup, so leaving the field with unchanged text does not
        /// query again; Reset clears it.
        /// </summary>
        private string Ident { get; set; }

        /// <summary>
        /// Holds the last lookup result; null means the article is unknown, so Add asks before
        /// adding it as a note.
        /// </summary>
        private Roba Roba { get; set; }

        public InputStavkeView(StavkePovrataViewModel stavkePovrata, StavkaPovrata stavka = null)
        {
            InitializeComponent();

            StavkeViewModel = stavkePovrata;
            if (stavka == null)
            {
                ConfirmButton.Text = "Dodaj stavku";
                BtnDelete.IconImageSource = null;
                BtnDelete.IsEnabled = false;

                // The handler is subscribed before the stored preference is applied, so restoring
                // a true value raises Toggled and hides the detail fields.
                AutoCompleteSwitch.Toggled += AutoCompleteSwitch_Toggled;
                AutoCompleteSwitch.IsToggled = KeyValueHelper.GetBoolByKey(TypeOfKey.AutoCompleteUnosArtikla, false);
            }
            else
            {
                Stavka = stavka;
                IdInput.Text = stavka.Ident;
                nazivLabel.Text = stavka.Naziv;
                NumInput.Text = stavka.Kolicina.ToString(App.CurrentCulture.NumberFormat) ?? "";
                // Each TextChanged handler is attached only after its field is filled, so loading
                // the existing values does not raise it.
                NumInput.TextChanged += NumInput_TextChanged;
                NapomenaInput.Text = stavka.Napomena;
                NapomenaInput.TextChanged += NapomenaInput_TextChanged;
                ConfirmButton.Text = "Ažuriraj stavku";
                IdInput.BackgroundColor = Color.FromHex("e6e6e6");
                IdInput.IsReadOnly = true;

                // Edit mode hides the auto-complete switch and the previous-entry line, because
                // both only serve rapid add mode.
                AutoCompleteGrid.IsVisible = FormerEntryGrid.IsVisible = false;
            }
        }

        private async void BtnDelete_Clicked(object sender, EventArgs e)
        {
            if (!IsBusy)
            {
                // The button stays disabled while the dialog is open and is enabled again only if
                // the user declines.
                BtnDelete.IsEnabled = false;
                if (await DisplayAlert("Brisanje stavke", "Jeste li sigurni da želite obrisati stavku?", "DA", "NE"))
                {
                    StavkeViewModel.DeleteCommand.Execute(Stavka);
                    await Navigation.PopAsync();
                }
                else BtnDelete.IsEnabled = true;
            }
        }

        private void AutoCompleteSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            KeyValueHelper.InsertOrUpdate(TypeOfKey.AutoCompleteUnosArtikla, $"{AutoCompleteSwitch.IsToggled}");
            // In auto-complete mode only the ident entry stays visible, because IdInput_Completed
            // adds the item straight away with the looked-up or default quantity.
            NumTitle.IsVisible = NumGrid.IsVisible = NapomenaTitle.IsVisible = NapomenaFrame.IsVisible =
                ConfirmButton.IsVisible = NazivGrid.IsVisible = !AutoCompleteSwitch.IsToggled;

            Device.BeginInvokeOnMainThread(async () =>
            {
                await Task.Delay(300);
                if (IdInput != null && !IdInput.IsFocused) IdInput.Focus();
            });
        }

        private async void IdInput_Unfocused(object sender, FocusEventArgs e)
        {
            // This handler covers manual mode only; auto-complete mode looks the article up in
            // IdInput_Completed instead.
            if (!AutoCompleteSwitch.IsToggled && !IsBusy && !string.IsNullOrWhiteSpace(IdInput.Text))
            {
                IsBusy = true;
                await Task.Delay(10);
                var ident = IdInput.Text.Trim();
                if (!string.Equals(Ident, ident))
                {
                    Ident = ident;
                    SetRoba(await SolnevanHelper.DohvatInfoRobe(this, ident, StavkeViewModel.CurrentPovrat.Skladiste, 
                        StavkeViewModel.CurrentPovrat.PartnerID, 1, false));
                    // Confirm is enabled even when the lookup finds nothing, so an unknown article
                    // can still reach the prompt in Add.
                    EnableConfirm();
                }
                IsBusy = false;
            }
        }

        private void BtnMinus_Clicked(object sender, EventArgs e)
        {
            // AllowDecimalPoint without a sign style rejects "-1". The value never drops below
            // zero: 3 becomes 2, but 0.5 stays 0.5 because 0.5 - 1 < 0. Empty text becomes "1",
            // and other unparseable text is left unchanged.
            if (decimal.TryParse(NumInput.Text, NumberStyles.AllowDecimalPoint, App.CurrentCulture.NumberFormat, out var kol))
                NumInput.Text = kol - 1 < 0 ? $"{kol}" : (kol - 1).ToString(App.CurrentCulture.NumberFormat);
            else if (string.IsNullOrWhiteSpace(NumInput.Text))
                NumInput.Text = "1";
        }

        private void BtnPlus_Clicked(object sender, EventArgs e)
        {
            if (decimal.TryParse(NumInput.Text, NumberStyles.AllowDecimalPoint, App.CurrentCulture.NumberFormat, out var kol))
                NumInput.Text = (kol + 1).ToString(App.CurrentCulture.NumberFormat);
            else if (string.IsNullOrWhiteSpace(NumInput.Text))
                NumInput.Text = "1";
        }

        private async void IdInput_Completed(object sender, EventArgs e)
        {
            if (AutoCompleteSwitch.IsToggled && !IsBusy && !string.IsNullOrWhiteSpace(IdInput.Text))
            {
                IsBusy = true;
                await Task.Delay(10);
                // Enter performs the lookup and the add in one step; the quantity is the article's
                // Kolicina or 1 when nothing is found.
                Ident = IdInput.Text.Trim();
                var roba = await SolnevanHelper.DohvatInfoRobe(this, Ident, StavkeViewModel.CurrentPovrat.Skladiste, 
                    StavkeViewModel.CurrentPovrat.PartnerID, 1, false);
                SetRoba(roba);
                var success = await Add(roba?.Kolicina ?? 1m);
                // The previous-entry line is written only when Add succeeds; a declined unknown
                // article still clears the form.
                Reset(success);
                IsBusy = false;
            }
        }

        private async void ConfirmButton_Clicked(object sender, EventArgs e)
        {
            if (IsBusy) return;
            IsBusy = true;
            await Task.Delay(10);

            // An empty, unparseable, zero or negative quantity keeps the page open with focus on
            // the quantity field.
            if (!decimal.TryParse(NumInput.Text, NumberStyles.AllowDecimalPoint, App.CurrentCulture.NumberFormat, out var kol) || kol <= 0)
            {
                NumInput.Focus();
                IsBusy = false;
                return;
            }

            // Add mode stays on the page for the next entry, while edit mode saves through
            // InsertOrUpdate and returns.
            if (Stavka == null)
                Reset(await Add(kol));
            else
            {
                Stavka.Kolicina = kol;
                Stavka.Napomena = NapomenaInput?.Text?.Trim();
                Stavka.InsertOrUpdate();
                await Navigation.PopAsync();
            }

            IsBusy = false;
        }

        private async Task<bool> Add(decimal kolicina = 1m)
        {
            // Zero or negative quantities become 1, which covers lookups that return Kolicina 0.
            if (kolicina <= 0)
                kolicina = 1m;
            var napomena = NapomenaInput?.Text?.Trim();
            if (Roba != null)
            {
                // The new item's number is one past the current count, so with 3 items it gets 4.
                var max = StavkeViewModel.Stavke.Count + 1;
                var item = new StavkaPovrata(Ident, kolicina, max, napomena, Roba);
                StavkeViewModel.AddItem(item);
            }
            else
            {
                // Declining returns false, and the caller then leaves the previous-entry line
                // unchanged.
                if (!await DisplayAlert("Nepoznati artikl", $"Artikl '{Ident}' nije pronađen u 4D Wandu.\n\nŽelite ga dodati u napomenu dokumenta?", "DA", "NE"))
                    return false;
                StavkeViewModel.AddUnknownItem(Ident, kolicina, napomena);
            }

            return true;
        }

        private void Reset(bool setFormerLabel = true)
        {
            if (setFormerLabel)
                FormerEntryLabel.Text = $"{IdInput.Text};{NumInput.Text};{NapomenaInput.Text}";

            IdInput.Text = Ident = string.Empty;
            nazivLabel.Text = "-";
            NumInput.Text = "1";
            NapomenaInput.Text = string.Empty;
            Roba = null;
            DisableConfirm();

            Device.BeginInvokeOnMainThread(async () =>
            {
                await Task.Delay(300);
                if (IdInput != null && string.IsNullOrWhiteSpace(IdInput.Text) && !IdInput.IsFocused) IdInput.Focus();
            });
        }

        private void NumInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The check runs only while Confirm is disabled, so the first qualifying edit enables
            // it and later edits are not checked.
            if (!ConfirmButton.IsEnabled && Stavka != null && !Equals(Stavka.Kolicina, NumInput.Text))
                EnableConfirm();
        }

        private void NapomenaInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!ConfirmButton.IsEnabled && Stavka != null && !Equals(Stavka.Napomena, NapomenaInput.Text))
                EnableConfirm();
        }

        private void EnableConfirm()
        {
            ConfirmButton.IsEnabled = true;
            ConfirmButton.BackgroundColor = ColorZALVERO.Primary;
        }

        private void DisableConfirm()
        {
            ConfirmButton.IsEnabled = false;
            ConfirmButton.BackgroundColor = ColorZALVERO.PrimaryDisabled;
        }

        /// <summary>
        /// A null result is shown as an unknown article in the alert colour. A found article shows
        /// its name, and a positive Kolicina replaces the quantity field.
        /// </summary>
        private void SetRoba(Roba roba)
        {
            Roba = roba;
            if (roba == null)
            {
                nazivLabel.Text = "Nepoznati artikl";
                nazivLabel.TextColor = ColorZALVERO.Alert;
            }
            else
            {
                nazivLabel.Text = roba.Naziv;
                nazivLabel.TextColor = ColorZALVERO.Info;
                if (roba.Kolicina > 0) NumInput.Text = $"{roba.Kolicina}";
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            Device.BeginInvokeOnMainThread(async () =>
            {
                await Task.Delay(300);
                // Focus moves only when the ident entry is empty, so edit mode, whose ident is
                // filled, keeps focus unchanged.
                if (IdInput != null && string.IsNullOrWhiteSpace(IdInput.Text) && !IdInput.IsFocused) 
                    IdInput.Focus();
            });
        }
    }
}
