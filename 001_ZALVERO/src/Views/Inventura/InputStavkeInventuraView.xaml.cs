/*
 * Provides a page for entering a new inventory line or editing an existing one, working through a
 * StavkeInventureViewModel. The constructor picks the mode: without a Kosara it is new-entry mode
 * with two persisted switches, and with one it is edit mode with the identifier locked. In
 * new-entry mode the typed code can be checked through SolnevanHelper.ProvjeraZaliheArtikla, after
 * which SetRoba fills the labels and quantity, Add hands a Kosara to the view model, and Reset
 * clears the form for the next entry. With auto-complete on, completing the identifier adds the
 * line at once. Edit mode calls UpdateItem and closes the page, and IsBusy keeps the async
 * handlers from overlapping.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZALVERO.Helpers;
using ZALVERO.Interfaces;
using ZALVERO.Models;
using ZALVERO.Models.SolnevanJson;
using ZALVERO.ViewModels.Inventura;
using ZALVERO.Shared.Constants;
using System.Globalization;

namespace ZALVERO.Views.Inventura
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InputStavkeInventuraView : ContentPage
    {
        /// <summary>
        /// Every focus change is queued on the main thread and held back by this delay before Focus
        /// is called.
        /// </summary>
        const int _focusDelay = 200; // ms

        public InputStavkeInventuraView(StavkeInventureViewModel stavkeVM, Kosara stavka = null)
        {
            InitializeComponent();
            zalihaGrid.IsVisible = App.InventuraPrikazZalihe;

            StavkeViewModel = stavkeVM;
            if (stavka == null)
            {
                Title = "Unos stavke";
                ConfirmButton.Text = "Dodaj stavku";
                BtnDelete.IconImageSource = null;
                BtnDelete.IsEnabled = false;
                // The handler is attached before IsToggled is assigned, so restoring a stored true
                // fires it and applies the reduced layout; the provjera switch is assigned first
                // and then subscribed, so its restore does not write the value back.
                AutoCompleteSwitch.Toggled += AutoCompleteSwitch_Toggled;
                AutoCompleteSwitch.IsToggled = KeyValueHelper.GetBoolByKey(TypeOfKey.AutoCompleteUnosArtikla, false);
                AutoProvjeraSwitch.IsToggled = KeyValueHelper.GetBoolByKey(TypeOfKey.AutoProvjeraArtikla, false);
                AutoProvjeraSwitch.Toggled += AutoProvjeraSwitch_Toggled;
            }
            else
            {
                Title = "Izmjena stavke";
                ConfirmButton.Text = "Ažuriraj stavku";
                Stavka = stavka;
                // Edit mode hides the auto-complete, previous-entry and check controls because the
                // identifier cannot change here.
                AutoCompleteGrid.IsVisible = FormerEntryGrid.IsVisible = AutoProvjeraSwitch.IsVisible = false;
                IdInput.Text = stavka.SifraKosare;
                IdInput.BackgroundColor = Color.FromHex("e6e6e6");
                IdInput.IsReadOnly = true;
                nazivLabel.Text = stavka.Naziv;
                jmLabel.Text = stavka.JM;
                zalihaLabel.Text = stavka.Zaliha;

                // The TextChanged handlers are attached only after the fields are filled, so
                // loading the existing values does not enable the confirm button.
                NumInput.Text = stavka.Kolicina.ToString(App.CurrentCulture.NumberFormat) ?? "";
                NumInput.TextChanged += NumInput_TextChanged;

                NapomenaInput.Text = stavka.Napomena;
                NapomenaInput.TextChanged += NapomenaInput_TextChanged;
            }
        }

        #region Properties
        StavkeInventureViewModel StavkeViewModel { get; set; }

        Kosara Stavka { get; set; }
        string Ident { get; set; }
        Roba Roba { get; set; }
        #endregion

        #region Handlers
        private async void BtnDelete_Clicked(object sender, EventArgs e)
        {
            if (!IsBusy)
            {
                // The button stays disabled while the dialog is open and is re-enabled only when
                // the user declines.
                BtnDelete.IsEnabled = false;
                if (await DisplayAlert("Brisanje stavke", "Jeste li sigurni da želite obrisati stavku?", "DA", "NE"))
                {
                    StavkeViewModel.DeleteCommand.Execute(Stavka);
                    await Navigation.PopAsync();
                }
                else
                    BtnDelete.IsEnabled = true;
            }
        }

        private void AutoCompleteSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            KeyValueHelper.InsertOrUpdate(TypeOfKey.AutoCompleteUnosArtikla, $"{AutoCompleteSwitch.IsToggled}");
            // Auto-complete mode shows only the identifier, because completing it adds the line
            // with no further input; the stock grid also depends on the app-wide setting.
            NumTitle.IsVisible = NumGrid.IsVisible = NapomenaTitle.IsVisible = NapomenaFrame.IsVisible = ConfirmButton.IsVisible = NazivGrid.IsVisible = !AutoCompleteSwitch.IsToggled;
            zalihaGrid.IsVisible = App.InventuraPrikazZalihe && !AutoCompleteSwitch.IsToggled;
            Device.BeginInvokeOnMainThread(async () => { await Task.Delay(_focusDelay); IdInput?.Focus(); });
        }

        private void AutoProvjeraSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            KeyValueHelper.InsertOrUpdate(TypeOfKey.AutoProvjeraArtikla, $"{AutoProvjeraSwitch.IsToggled}");
        }

        private async void IdInput_Unfocused(object sender, FocusEventArgs e)
        {
            // Manual mode only: in auto-complete mode IdInput_Completed does the work instead.
            if (AutoCompleteSwitch.IsToggled || IsBusy || string.IsNullOrWhiteSpace(IdInput.Text)) return;
            IsBusy = true;
            await Task.Delay(10);
            string sifra = IdInput.Text.Trim();
            // Comparing with Ident skips the lookup when focus leaves an unchanged code, so the
            // same article is not checked twice.
            if (!string.Equals(Ident, sifra))
            {
                Ident = sifra;
                Roba roba = null;
                // With checking off, roba stays null and SetRoba marks the article as unknown.
                if (AutoProvjeraSwitch.IsToggled)
                {
                    roba = await SolnevanHelper.ProvjeraZaliheArtikla(this, new PorukaGetRobaId(sifra, 0), StavkeViewModel.Skladiste);
                }
                SetRoba(roba);
                EnableConfirm();
            }
            IsBusy = false;
        }

        private void BtnMinus_Clicked(object sender, EventArgs e)
        {
            // Only a decimal point is allowed, so text with a sign or group separators does not
            // parse and is left unchanged.
            if(decimal.TryParse(NumInput.Text, NumberStyles.AllowDecimalPoint, App.CurrentCulture.NumberFormat, out decimal kol))
            {
                // The value never goes below zero: "2" becomes "1", but "0.5" stays as it is and
                // is rewritten with the thread's culture rather than App.CurrentCulture.
                NumInput.Text = kol - 1 < 0 ? kol.ToString() : (kol - 1).ToString(App.CurrentCulture.NumberFormat);
            }
            else if (string.IsNullOrWhiteSpace(NumInput.Text))
            {
                NumInput.Text = "1";
            }
        }

        private void BtnPlus_Clicked(object sender, EventArgs e)
        {
            if (decimal.TryParse(NumInput.Text, NumberStyles.AllowDecimalPoint, App.CurrentCulture.NumberFormat, out decimal kol))
            {
                NumInput.Text = (kol + 1).ToString(App.CurrentCulture.NumberFormat);
            }
            else if (string.IsNullOrWhiteSpace(NumInput.Text))
            {
                NumInput.Text = "1";
            }
        }

        private async void IdInput_Completed(object sender, EventArgs e)
        {
            // Outside auto-complete mode, Completed only moves focus on to the quantity field.
            if (!AutoCompleteSwitch.IsToggled || IsBusy || string.IsNullOrWhiteSpace(IdInput.Text))
            {
                Device.BeginInvokeOnMainThread(async () => { await Task.Delay(_focusDelay); NumInput?.Focus(); });
                return;
            }
            IsBusy = true;
            await Task.Delay(10);

            Ident = IdInput.Text.Trim(); 
            Roba roba = null;
            if (AutoProvjeraSwitch.IsToggled)
            {
                roba = await SolnevanHelper.ProvjeraZaliheArtikla(this, new PorukaGetRobaId(Ident, 0), StavkeViewModel.Skladiste);
            }
            SetRoba(roba);
            // The quantity read by the lookup is used when present, otherwise 1; Add also turns
            // zero or negative values into 1.
            bool setFormerLabel = Add(roba?.Kolicina ?? 1M);
            Reset(setFormerLabel);
            IsBusy = false;
        }

        private async void ConfirmButton_Clicked(object sender, EventArgs e)
        {
            if (IsBusy) return;
            IsBusy = true;
            await Task.Delay(10);
            // Zero, negative or unparsable quantities are refused: focus returns to the quantity
            // field and IsBusy is cleared before leaving.
            if (!decimal.TryParse(NumInput.Text, NumberStyles.AllowDecimalPoint, App.CurrentCulture.NumberFormat, out decimal kol) || kol <= 0)
            {
                Device.BeginInvokeOnMainThread(async () => { await Task.Delay(_focusDelay); NumInput?.Focus(); });
                IsBusy = false;
                return;
            }

            // Stavka is null in new-entry mode, so the line is added and the form stays open;
            // otherwise the edited line is updated and the page closes.
            if (Stavka == null)
            {
                bool setFormerLabel = Add(kol);
                Reset(setFormerLabel);
            }
            else
            {
                StavkeViewModel.UpdateItem(Stavka, kol, NapomenaInput?.Text?.Trim());
                await Navigation.PopAsync();
            }
            IsBusy = false;
        }

        /// <summary>
        /// Edit mode only, and it acts only while the button is disabled, so the first change in
        /// quantity or note enables it and it stays enabled.
        /// </summary>
        private void NumInput_TextChanged(object sender, TextChangedEventArgs e)  { if (!ConfirmButton.IsEnabled && Stavka != null && !object.Equals(Stavka.Kolicina, NumInput.Text)) EnableConfirm(); }
        private void NapomenaInput_TextChanged(object sender, TextChangedEventArgs e)  { if (!ConfirmButton.IsEnabled && Stavka != null && !object.Equals(Stavka.Napomena, NapomenaInput.Text)) EnableConfirm(); }
        #endregion

        #region Helper methods
        /// <summary>
        /// Add always returns true. The line is filled from Roba when a lookup set it, otherwise as
        /// "Nepoznati artikl" with id 0 and unit "-".
        /// </summary>
        private bool Add(decimal kolicina = 1M)
        {
            if (kolicina <= 0) kolicina = 1M;
            string napomena = NapomenaInput?.Text?.Trim();
            if (Roba != null)
            {
                // provjereno
                Kosara kosara = new Kosara(Ident, kolicina.ToString("0.00#", App.CurrentCulture.NumberFormat) ?? "", "1", "0", napomena, zalihaLabel.Text, Roba.Naziv, Roba.RobaID, Roba.JM);
                StavkeViewModel.AddItem(kosara);
                return true;
            }
            else
            {
                // neprovjereno
                Kosara kosara = new Kosara(Ident, kolicina.ToString("0.00#", App.CurrentCulture.NumberFormat) ?? "", "1", "0", napomena, zalihaLabel.Text, "Nepoznati artikl", 0, "-");
                StavkeViewModel.AddItem(kosara);
                return true;
            }
        }

        private void Reset(bool setFormerLabel = true)
        {
            // The previous-entry text is built before the fields are cleared, for example "ABC;2;"
            // for code ABC, quantity 2 and no note.
            if (setFormerLabel)
                FormerEntryLabel.Text = IdInput.Text + ";" + NumInput.Text + ";" + NapomenaInput.Text;
            // Clearing Ident makes the next identifier count as new, even if it repeats the last
            // one.
            IdInput.Text = Ident = string.Empty;
            nazivLabel.Text = "-";
            jmLabel.Text = "-";
            zalihaLabel.Text = "-";
            NumInput.Text = "1";
            NapomenaInput.Text = string.Empty;
            Roba = null;
            DisableConfirm();
            // Focus goes back to the identifier, ready for the next entry.
            Device.BeginInvokeOnMainThread(async () => { await Task.Delay(_focusDelay); IdInput?.Focus(); });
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

        private void SetRoba(Roba roba)
        {
            Roba = roba;
            // A null result or a RobaID of 0 counts as not found: the labels turn alert-coloured
            // and the quantity resets to 1.
            if (roba == null || roba.RobaID == 0) // provjera registrirana, nije dovukao PoruciRobaId
            {
                nazivLabel.Text = "Nepoznati artikl";
                jmLabel.Text = "-";
                NumInput.Text = "1";
                zalihaLabel.Text = "-";
                nazivLabel.TextColor = jmLabel.TextColor = zalihaLabel.TextColor = ColorZALVERO.Alert;
            }
            else // provjera registrirala i našla si artikl
            {
                nazivLabel.Text = roba.Naziv;
                jmLabel.Text = roba.JM;
                // The stock is formatted with the current culture, so 1234.5 shows as 1,234.50
                // where the group separator is a comma.
                zalihaLabel.Text = string.Format("{0:#,##0.00#}", roba.Zaliha);
                nazivLabel.TextColor = jmLabel.TextColor = zalihaLabel.TextColor = ColorZALVERO.Info;
                if (roba.Kolicina > 0)
                {
                    // A positive quantity from the lookup replaces the typed one; it is
                    // interpolated with the thread's culture rather than App.CurrentCulture.
                    NumInput.Text = $"{roba.Kolicina}"; // u ovom slučaju za inventuru se očitava ŠKOD.KOL za određeni POSLOVNI_DOGADJAJ_ID... Ako ne dovuče opet ostaje količina = 1M
                }
            }
        }
        #endregion

        #region Overrides
        protected override void OnAppearing()
        {
            base.OnAppearing();
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Task.Delay(_focusDelay);
                // The identifier is focused only when it is empty and not already focused, so an
                // edit page, whose identifier is filled, does not focus it.
                if (IdInput != null && string.IsNullOrWhiteSpace(IdInput.Text) && !IdInput.IsFocused) IdInput.Focus();
            });
        }

        private void NumInput_Completed(object sender, EventArgs e)
        {
            // Completing the quantity moves focus to the confirm button rather than confirming
            // directly.
            Device.BeginInvokeOnMainThread(async () => { await Task.Delay(_focusDelay); ConfirmButton?.Focus(); });
        }
        #endregion
    }
}
