/*
 * Lets the user enter a new order line or edit an existing one, and the mode depends on whether a
 * Kosara is passed to the constructor. In add mode the user types an item code. Leaving the field,
 * or turning the auto-check switch on, runs ProvjeriArtikl, and SetRoba then fills the labels and
 * the per-warehouse stock rows. Confirm then builds a Kosara in Add, passes it to the view model,
 * and Reset clears the form for the next entry. In edit mode the code is read-only, and confirm
 * sends the new quantity and note to UpdateItem and closes the page. IsBusy stops lookups and
 * confirms from overlapping.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using ZALVERO.Helpers;
using ZALVERO.Models;
using ZALVERO.Models.SolnevanJson;
using ZALVERO.Shared.Constants;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALVERO.Views.Narudzba
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InputStavkeNarudzbeView : ContentPage
    {
        /// <summary>
        /// Milliseconds to wait before each deferred Focus call posted to the main thread.
        /// </summary>
        const int _focusDelay = 200;
        ViewModels.Narudzba.StavkeNarudzbeViewModel StavkeViewModel { get; set; }
        /// <summary>
        /// Warehouses parsed from the stored setting; SetRoba uses them to pick and name the stock
        /// rows, and shows none when this is null or empty.
        /// </summary>
        IEnumerable<Skladiste> SelectedSkladista { get; set; }

        /// <summary>
        /// Item being edited; null means add mode, and several handlers branch on that.
        /// </summary>
        Kosara _stavka { get; set; }
        /// <summary>
        /// Last code that was looked up; ProvjeriArtikl skips the lookup when the trimmed input
        /// equals it, and Add uses it as the new line's code.
        /// </summary>
        string _ident { get; set; }

        /// <summary>
        /// Result of the last lookup, or null; Add takes the name, id and unit from it.
        /// </summary>
        Roba _roba { get; set; }

        public InputStavkeNarudzbeView(ViewModels.Narudzba.StavkeNarudzbeViewModel vm, Kosara stavka = null)
        {
            InitializeComponent();

            StavkeViewModel = vm;
            string selectedSkladistaInput = KeyValueHelper.GetValueByKey(ZALVERO.Shared.Constants.TypeOfKey.SkladistaZaliheNAR);
            SelectedSkladista = DataHelper.GetSkladistaFromString(selectedSkladistaInput);

            //mode selection
            if (stavka == null)
            {
                Title = "Unos stavke";
                ConfirmButton.Text = "Dodaj stavku";
                BtnDelete.IconImageSource = null;
                BtnDelete.IsEnabled = false;
                // The saved switch state, default false, is set before the handler is attached, so
                // restoring it does not save the setting again or start a lookup.
                AutoProvjeraSwitch.IsToggled = KeyValueHelper.GetBoolByKey(ZALVERO.Shared.Constants.TypeOfKey.AutoProvjeraArtikla, false);
                AutoProvjeraSwitch.Toggled += AutoProvjeraSwitch_Toggled;
            }
            else
            {
                Title = "Izmjena stavke";
                ConfirmButton.Text = "Ažuriraj stavku";
                _stavka = stavka;
                // The autocomplete, previous-entry and auto-check controls only serve add mode.
                AutoCompleteGrid.IsVisible = FormerEntryGrid.IsVisible = AutoProvjeraSwitch.IsVisible = false;

                //set properties
                IdInput.Text = stavka.SifraKosare;
                IdInput.BackgroundColor = Color.FromHex("e6e6e6");
                IdInput.IsReadOnly = true;
                nazivLabel.Text = stavka.Naziv;
                jmLabel.Text = stavka.JM;
                zalihaLabel.Text = stavka.Zaliha;
                NumInput.Text = stavka.Kolicina.ToString(App.CurrentCulture.NumberFormat) ?? "";
                // Handlers are attached after the initial text is set, so filling the fields does
                // not enable confirm; add mode never attaches them.
                NumInput.TextChanged += NumInput_TextChanged;
                NapomenaInput.Text = stavka.Napomena;
                NapomenaInput.TextChanged += NapomenaInput_TextChanged;
            }
        }
        private async void BtnDelete_Clicked(object sender, EventArgs e)
        {
            if (IsBusy) return;
            // The button stays disabled while the prompt is open and is re-enabled only if the
            // user answers no.
            BtnDelete.IsEnabled = false;

            if (await DisplayAlert("Brisanje stavke", "Jeste li sigurni da želite obrisati stavku?", "DA", "NE"))
            {
                StavkeViewModel.DeleteCommand.Execute(_stavka);
                await Navigation.PopAsync();
            }
            else BtnDelete.IsEnabled = true;
        }

        private async void AutoProvjeraSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            // Stores the state as the text "True" or "False".
            KeyValueHelper.InsertOrUpdate(TypeOfKey.AutoProvjeraArtikla, $"{AutoProvjeraSwitch.IsToggled}");
            if (AutoProvjeraSwitch.IsToggled)
            {
                _ident = string.Empty;  // Omogućuje ponavljanje provjere nakon uključivanja
                await ProvjeriArtikl();
            }
        }

        private async void IdInput_Unfocused(object sender, FocusEventArgs e)
        {
            await ProvjeriArtikl();
        }

        /// <summary>
        /// Enter in the code field keeps focus there when it is empty, otherwise moves to the
        /// quantity field.
        /// </summary>
        private void IdInput_Completed(object sender, EventArgs e)
        {
			if (string.IsNullOrWhiteSpace(IdInput.Text))
			{
				Device.BeginInvokeOnMainThread(async () =>
				{
					await Task.Delay(_focusDelay);
					IdInput?.Focus();
				});
			}
			else
			{
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Task.Delay(_focusDelay);
                    NumInput?.Focus();
                });
                    
			}
        }

        private void BtnMinus_Clicked(object sender, EventArgs e)
        {
            // Lowers the quantity by one but never below zero, so 3 becomes 2 and 0.5 stays 0.5.
            // Empty text becomes "1", and other text that does not parse is left unchanged.
            // AllowDecimalPoint alone makes a sign or group separator fail the parse.
            if (decimal.TryParse(NumInput.Text, NumberStyles.AllowDecimalPoint, App.CurrentCulture.NumberFormat, out decimal value))
                NumInput.Text = (value - 1) < 0 ? value.ToString() : (value - 1).ToString(App.CurrentCulture.NumberFormat);
            else if (string.IsNullOrWhiteSpace(NumInput.Text))
                NumInput.Text = "1";
        }

        private void BtnPlus_Clicked(object sender, EventArgs e)
        {
            // Empty text becomes "1", and other text that does not parse is left unchanged.
            if (decimal.TryParse(NumInput.Text, NumberStyles.AllowDecimalPoint, App.CurrentCulture.NumberFormat, out decimal value))
                NumInput.Text = (value + 1).ToString(App.CurrentCulture.NumberFormat);
            else if (string.IsNullOrWhiteSpace(NumInput.Text))
                NumInput.Text = "1";
        }

        private void NumInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Once enabled, confirm stays enabled even if the text is changed back.
            if (!ConfirmButton.IsEnabled && _stavka != null && !Equals(_stavka.Kolicina, NumInput.Text))
                EnableConfirm();
        }

        private void NumInput_Completed(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Task.Delay(_focusDelay);
                ConfirmButton?.Focus();
            });
        }

        private void NapomenaInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!ConfirmButton.IsEnabled && _stavka != null && !Equals(_stavka.Napomena, NapomenaInput.Text))
                EnableConfirm();
        }

        private async void ConfirmButton_Clicked(object sender, EventArgs e)
        {
            // The short delay after setting IsBusy gives the UI a chance to update before the work
            // starts.
            if (IsBusy) return;
            IsBusy = true;
            await Task.Delay(10);

            // A quantity that does not parse or is not positive, such as "0" or "abc", sends focus
            // back to the quantity field and cancels the confirm.
            if (!decimal.TryParse(NumInput.Text, NumberStyles.AllowDecimalPoint, App.CurrentCulture.NumberFormat, out decimal kolicina) || kolicina <= 0)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Task.Delay(_focusDelay);
                    NumInput?.Focus();
                });

                IsBusy = false;
                return;
            }

            if (_stavka == null) 
            {
                // In add mode the page stays open, and Reset clears it for the next line.
                bool success = Add(kolicina);
                Reset(success);
            }
            else
            {
                StavkeViewModel.UpdateItem(_stavka, kolicina, NapomenaInput?.Text?.Trim());
                await Navigation.PopAsync();
            }

            IsBusy = false;
        }

        /// <summary>
        /// Builds the new line with the quantity formatted as "0.00#", so 2 becomes "2.00" and 1.5
        /// becomes "1.50", with the current culture's decimal separator. When no item was found,
        /// the line gets the name "Nepoznati artikl", id 0 and unit "-". The method always returns
        /// true.
        /// </summary>
        bool Add(decimal kolicina = 1)
        {
            // Any quantity below one is replaced by 1.
            if (kolicina <= 0) kolicina = 1;
            string napomena = NapomenaInput?.Text?.Trim();
            if (_roba != null)
            {
                Kosara stavka = new(_ident, kolicina.ToString("0.00#", App.CurrentCulture.NumberFormat) ?? "", "1", "0", napomena, zalihaLabel.Text, _roba.Naziv, _roba.RobaID, _roba.JM);
                StavkeViewModel.AddItem(stavka);

            }
            else
            {
                Kosara stavka = new(_ident, kolicina.ToString("0.00#", App.CurrentCulture.NumberFormat) ?? "", "1", "0", napomena, zalihaLabel.Text, "Nepoznati artikl", 0, "-");
                StavkeViewModel.AddItem(stavka);
            }
            return true;
        }

        void Reset(bool setFormerLabel = true)
        {
            if(setFormerLabel)
                FormerEntryLabel.Text = $"{IdInput.Text};{NumInput.Text};{NapomenaInput.Text}";
            // Clearing _ident makes the next code go through a lookup again, even if it matches
            // the previous one.
            IdInput.Text = _ident = string.Empty;
            nazivLabel.Text = "-";
            jmLabel.Text = "-";
            zalihaLabel.Text = "-";
            NumInput.Text = "1";
            NapomenaInput.Text = string.Empty;
            if (stanjeLayout.Children.Any())
                stanjeLayout.Children.Clear();
            _roba = null;
            // Confirm stays disabled until a new code has been checked.
            DisableConfirm();
			Device.BeginInvokeOnMainThread(async () =>
			{				
                await Task.Delay(_focusDelay);
                IdInput?.Focus();
			});
		}

        void SetRoba(Roba roba)
        {
            _roba = roba;
            // A missing result or RobaID 0 is shown as an unknown item in the alert colour, and
            // the quantity is reset to 1.
            if (roba == null || roba.RobaID == 0)
            {
                nazivLabel.Text = "Nepoznati artikl";
                jmLabel.Text = "-";
                NumInput.Text = "1";
                zalihaLabel.Text = "-";
                jmLabel.TextColor = zalihaLabel.TextColor = nazivLabel.TextColor = ColorZALVERO.Alert;
            }
            else
            {
                nazivLabel.Text = roba.Naziv;
                jmLabel.Text = roba.JM;
                zalihaLabel.Text = $"{roba.Raspolozivo:#,##0.00#}";
                jmLabel.TextColor = zalihaLabel.TextColor = nazivLabel.TextColor = ColorZALVERO.Info;
                // The quantity is filled in from the lookup only when it is positive; otherwise
                // the current text is kept.
                if (roba.Kolicina > 0)
                    NumInput.Text = $"{roba.Kolicina}";
                if (SelectedSkladista != null && SelectedSkladista.Any() && roba.Stanja != null && roba.Stanja.Any())
                {
                    // The join keeps only stock entries whose warehouse code matches a selected
                    // warehouse, and takes the display name from that warehouse. This method does
                    // not clear old rows; ProvjeriArtikl does that first.
                    var query = roba.Stanja.Join(SelectedSkladista, st => st.Skladiste, skl => skl.Sifra, (st, skl) => new Stanje { Skladiste = st.Skladiste, Naziv = skl.Naziv, Raspolozivo = st.Raspolozivo });
                    foreach (var st in query)
                        stanjeLayout.Children.Add(CreateStanjeGrid(st));
                }
            }
        }

        async Task ProvjeriArtikl()
        {
            // Returns early when the code is empty or another operation is running.
            if (string.IsNullOrWhiteSpace(IdInput.Text) || IsBusy) return;
            IsBusy = true;
            await Task.Delay(10);

            string ident = IdInput.Text.Trim();
            // Only a code different from the last one checked triggers a refresh.
            if (!string.Equals(_ident, ident))
            {
                if (stanjeLayout.Children.Any())
                    stanjeLayout.Children.Clear();

                _ident = ident;
                Roba roba = null;
                // With the switch off, no lookup runs, so the code is shown as an unknown item but
                // confirm is still enabled and the line can be added.
                if (AutoProvjeraSwitch.IsToggled)
                    roba = await SolnevanHelper.ProvjeraZaliheArtikla(this, new PorukaGetRobaId(ident, 0), "");
                SetRoba(roba);
                EnableConfirm();
            }

            IsBusy = false;
        }

        Grid CreateStanjeGrid(Stanje stanje)
        {
            // One row with three columns: warehouse code, a name that truncates in the star
            // column, and the available quantity.
            Grid grid = new() { ColumnDefinitions = new() { new() { Width = GridLength.Auto }, new() { Width = GridLength.Star }, new() { Width = GridLength.Auto } }, RowDefinitions = new() { new() { Height = GridLength.Auto } } };
            grid.Children.Add(new Label { Text = stanje.Skladiste, FontAttributes = FontAttributes.Bold, FontSize = 14, TextColor = Color.FromHex("666666") });
            grid.Children.Add(new Label { Text = stanje.Naziv, FontSize = 14, TextColor = Color.FromHex("666666"), LineBreakMode = LineBreakMode.TailTruncation }, 1, 0);
            grid.Children.Add(new Label { Text = stanje.Raspolozivo.ToString("0.00#", App.CurrentCulture.NumberFormat), FontSize = 14, TextColor = Color.FromHex("666666") }, 2, 0);
            return grid;
        }

        void EnableConfirm()
        {
            ConfirmButton.IsEnabled = true;
            ConfirmButton.BackgroundColor = ColorZALVERO.Primary;
        }

        void DisableConfirm()
        {
            ConfirmButton.IsEnabled = false;
            ConfirmButton.BackgroundColor = ColorZALVERO.PrimaryDisabled;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Device.BeginInvokeOnMainThread(async () =>
            {
		        await Task.Delay(_focusDelay);
                // In edit mode the code field is already filled, so focus is not forced.
                if (IdInput != null && string.IsNullOrWhiteSpace(IdInput.Text) && !IdInput.IsFocused)
                    IdInput.Focus();
            });
        }
    }
}
