/*
 * Shows a Xamarin.Forms page for entering or editing one basket line (item code, quantity and
 * note), with an optional live stock lookup. The constructor fills the inputs from an existing
 * Kosara, hides deletion for new lines or lines whose Izvor is "1", and queues a delayed focus on
 * the first empty input. Leaving the code field, or toggling the auto-check switch, runs
 * ProvjeriArtikl. While the device is online, it shows the item name, the available quantity and
 * per-warehouse rows for the warehouses stored under SkladistaZaliheNAR. Validate builds the
 * resulting Kosara, and it refuses to do so while IsBusy is set by a running lookup.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using ZALVERO.Helpers;
using ZALVERO.Models;
using ZALVERO.Shared.Constants;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALVERO.Views.General
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InputBoxView : ContentPage
    {
        public Button ConfirmButton { get; private set; }
        public ToolbarItem DeleteButton { get; private set; }
        /// <summary>
        /// Parsed once in the constructor and used as the join filter for the per-warehouse rows;
        /// null or empty means no rows are shown.
        /// </summary>
        private IEnumerable<Skladiste> SelectedSkladista { get; set; }

        public InputBoxView(string _title = "InputBoxView", Kosara stavkaKosare = null)
        {
            InitializeComponent();

            #region Set Session

            Title = _title;
            ConfirmButton = BtnOK;
            DeleteButton = BtnDelete;
            SelectedSkladista = DataHelper.GetSkladistaFromString(KeyValueHelper.GetValueByKey(TypeOfKey.SkladistaZaliheNAR));

            // True only when stavkaKosare is non-null and IsNullOrEmpty returns false; a null item
            // makes the expression null, which `?? false` sends to the else branch.
            if (!stavkaKosare?.IsNullOrEmpty() ?? false)
            {
                IdInput.Text = stavkaKosare.SifraKosare;
                napomenaInput.Text = stavkaKosare.Napomena;
                nazivLabel.Text = stavkaKosare.Naziv;
                zalihaLabel.Text = stavkaKosare.Zaliha;
                // Re-formats the stored quantity in the current culture; text that does not parse
                // is shown as it was stored.
                NumInput.Text = decimal.TryParse(stavkaKosare.Kolicina, NumberStyles.Number, App.CurrentCulture.NumberFormat, out decimal result) ? result.ToString(App.CurrentCulture.NumberFormat) : stavkaKosare.Kolicina;
                // Lines with Izvor "1" still load their values but cannot be deleted; clearing the
                // icon hides the toolbar item as well as disabling it.
                if(stavkaKosare.Izvor == "1")
                {
                    DeleteButton.IsEnabled = false;
                    DeleteButton.IconImageSource = null;
                }
            }
            else
            {
                DeleteButton.IsEnabled = false;
                DeleteButton.IconImageSource = null;
            }
            autoProvjeraSwitch.IsToggled = KeyValueHelper.GetBoolByKey(TypeOfKey.AutoProvjeraArtikla, true);
            // Defers the focus until after construction; InputFocusCheck waits another 128 ms
            // before focusing.
            Device.BeginInvokeOnMainThread(
                async () =>
                {
                    await InputFocusCheck();
                }
            );

            #endregion Set Session
        }

        #region Public Method

        public bool Validate(out Kosara kosara)
        {
            kosara = null;
            // While a lookup is running, the method returns false with kosara null, so a confirm
            // during the lookup is refused.
            if (IsBusy) return false;

            // Validate Input
            if (string.IsNullOrWhiteSpace(IdInput.Text) || IdInput.Text.Contains(";"))
            {
                IdInput.Focus();
                return false;
            }

            // Validate Number
            if (string.IsNullOrWhiteSpace(DataHelper.ParseNumber(NumInput.Text, "0.00#")))
            {
                NumInput.Focus();
                return false;
            }

            kosara = GetKosaraResult();

            return true;
        }

        #endregion Public Method

        #region Private Method

        /// <summary>
        /// Builds the result from the current control values. Semicolons are stripped from the note
        /// and name, newlines in the note become spaces, and Zaliha is the label text as shown,
        /// which may be "-" or "N/A". Izvor is always "2".
        /// </summary>
        private Kosara GetKosaraResult()
        => new Kosara()
        {
            SifraKosare = IdInput.Text.Trim(),
            Kolicina = DataHelper.ParseNumber(NumInput.Text, "0.00#"),
            Napomena = string.IsNullOrEmpty(napomenaInput.Text) ? string.Empty : napomenaInput.Text.Replace(";", string.Empty).Replace("\n", " "),
            Naziv = string.IsNullOrWhiteSpace(nazivLabel.Text) ? string.Empty : nazivLabel.Text.Replace(";", string.Empty),
            Zaliha = zalihaLabel.Text,
            Izvor = "2",
        };

        /// <summary>
        /// Focuses the code field first, then the quantity; if both are filled, nothing is focused.
        /// </summary>
        private async Task InputFocusCheck()
        {
            await Task.Delay(128);
            //foki na polje za unos artikla ako je prazno
            if (string.IsNullOrWhiteSpace(IdInput.Text))
            {
                IdInput.Focus();
            }
            else if (string.IsNullOrWhiteSpace(NumInput.Text))
            {
                NumInput.Focus();
            }

        }

        /// <summary>
        /// Runs only when there is a code, no lookup is in progress, and auto-check is on. The
        /// labels are reset and the old rows cleared before the query, so a stale result never
        /// stays visible; offline, they remain "-".
        /// </summary>
        private async Task ProvjeriArtikl()
        {
            if (!string.IsNullOrWhiteSpace(IdInput.Text) && !IsBusy && autoProvjeraSwitch.IsToggled)
            {
                zalihaLabel.TextColor = nazivLabel.TextColor = Color.FromHex("666666");
                zalihaLabel.Text = nazivLabel.Text = "-";
                if (stanjeLayout.Children.Any())
                    stanjeLayout.Children.Clear();

                if (DependencyService.Get<Interfaces.IMessage>().IsOnline())
                {
                    IsBusy = true;
                    var roba = await SolnevanHelper.ProvjeraZaliheArtikla(this, new Models.SolnevanJson.PorukaGetRobaId(IdInput.Text, 0), "");

                    if (roba != null)
                    {
                        nazivLabel.Text = roba.Naziv;
                        // This name string marks an unknown item: the label is shown in the alert
                        // colour with "N/A" as stock.
                        if (roba.Naziv == "Nepoznati artikl")
                        {
                            zalihaLabel.TextColor = nazivLabel.TextColor = ColorZALVERO.Alert;
                            zalihaLabel.Text = "N/A";
                        }
                        else
                        {
                            zalihaLabel.TextColor = nazivLabel.TextColor = Color.FromHex("666666");
                            zalihaLabel.Text = roba.Raspolozivo.ToString("0.00#", App.CurrentCulture.NumberFormat);
                            if (SelectedSkladista != null && SelectedSkladista.Any() && roba.Stanja != null && roba.Stanja.Any())
                                foreach (var stanje in roba.Stanja.Join(SelectedSkladista, (st) => st.Skladiste, (skl) => skl.Sifra, (st, skl) => new Stanje { Skladiste = st.Skladiste, Naziv = skl.Naziv, Raspolozivo = st.Raspolozivo }))
                                {
                                    stanjeLayout.Children.Add(CreateStanjeGrid(stanje));
                                }
                        }
                    }
                    IsBusy = false;
                }
                else
                {
                    App.Solnevan.CloseSocket();
                }
            }
        }

        /// <summary>
        /// Builds one row with three columns: code (auto width), name (fills the rest,
        /// tail-truncated) and quantity (auto width).
        /// </summary>
        private Grid CreateStanjeGrid(Models.Stanje stanje)
        {
            Grid gridStanje = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = GridLength.Auto},
                    new ColumnDefinition{ Width = GridLength.Star},
                    new ColumnDefinition{ Width = GridLength.Auto},
                },
                RowDefinitions =
                {
                    new RowDefinition{ Height = GridLength.Auto }
                }
            };
            // With no position given, the label goes to column 0, row 0.
            gridStanje.Children.Add(new Label()
            {
                FontSize = 14,
                Text = stanje.Skladiste,
                TextColor = Color.FromHex("666666"),
                FontAttributes = FontAttributes.Bold,
            });
            gridStanje.Children.Add(new Label()
            {
                FontSize = 14,
                Text = stanje.Naziv,
                TextColor = Color.FromHex("666666"),
                LineBreakMode = LineBreakMode.TailTruncation,
            }, 1, 0);
            gridStanje.Children.Add(new Label()
            {
                FontSize = 14,
                Text = stanje.Raspolozivo.ToString("0.00#", App.CurrentCulture.NumberFormat),
                TextColor = Color.FromHex("666666")
            }, 2, 0);
            return gridStanje;
        }

        #endregion Private Method

        #region Events

        private void AutoProvjeraSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            // Stores "True" or "False", which the constructor reads back through GetBoolByKey with
            // a default of true.
            KeyValueHelper.InsertOrUpdate(TypeOfKey.AutoProvjeraArtikla, $"{autoProvjeraSwitch.IsToggled}");
            // Not awaited. Switching on starts a lookup; switching off does nothing, because
            // ProvjeriArtikl checks the switch.
            ProvjeriArtikl();
        }

        private void IdInput_Unfocused(object sender, FocusEventArgs e)
        {
            var task = ProvjeriArtikl();
        }

        private void BtnPlus_Clicked(object sender, EventArgs e)
        {
            // AllowDecimalPoint rejects signs and group separators. For example, "2,5" under a
            // comma-decimal culture becomes "3,5". Non-empty text that does not parse is left
            // unchanged.
            if (decimal.TryParse(NumInput.Text, NumberStyles.AllowDecimalPoint, App.CurrentCulture.NumberFormat, out decimal result))
            {
                NumInput.Text = (result + Decimal.One).ToString(App.CurrentCulture.NumberFormat);
            }
            else
            {
                if(string.IsNullOrWhiteSpace(NumInput.Text))
                {
                    NumInput.Text = "1";
                }
            }
        }

        private void BtnMinus_Clicked(object sender, EventArgs e)
        {
            if (decimal.TryParse(NumInput.Text, NumberStyles.AllowDecimalPoint, App.CurrentCulture.NumberFormat, out decimal result))
            {
                // Clamps at zero: 0.5 becomes "0" and 3 becomes "2". Empty input becomes "1", as
                // with the plus button.
                NumInput.Text = result < Decimal.One ? "0" : (result - Decimal.One).ToString(App.CurrentCulture.NumberFormat);
            }
            else
            {
                if (string.IsNullOrWhiteSpace(NumInput.Text))
                {
                    NumInput.Text = "1";
                }
            }
        }

        private void BtnCancel_Clicked(object sender, EventArgs e)
        {
            // Disabling first stops a second tap from issuing another pop before navigation
            // completes.
            BtnCancel.IsEnabled = false;
            Navigation.PopAsync();
        }
        #endregion events
    }
}
