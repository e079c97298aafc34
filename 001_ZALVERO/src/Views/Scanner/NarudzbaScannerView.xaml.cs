/*
 * Runs a barcode scanner page that turns each scan into an order line for the NarudzbaPage that
 * opened it. A scan stops analysis, loads the scanned text into the input box and, if automatic
 * checking is on and the device is online, looks up the article and its stock through
 * SolnevanHelper. OK appends a semicolon-separated record through ISaveAndLoad, adds a Kosara to
 * the host page's list and re-arms scanning. Every handler keeps _isScanning equal to
 * scannerView.IsAnalyzing, and a result is accepted only when both are true. The auto-check,
 * scan-on-demand and default-quantity settings are persisted through KeyValueHelper.
 */
using ZALVERO.Helpers;
using ZALVERO.Interfaces;
using ZALVERO.Models;
using ZALVERO.Models.SolnevanJson;
using ZALVERO.Shared.Constants;
using ZALVERO.Shared.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;

namespace ZALVERO.Views.Scanner
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NarudzbaScannerView : ContentPage
    {
        /// <summary>
        /// Host page; partner ID and the OK handler only work when it is a NarudzbaPage.
        /// </summary>
        private Page Page { get; set; }
        /// <summary>
        /// Warehouses parsed from the stored SkladistaZaliheNAR value; they filter the stock rows
        /// and supply their names.
        /// </summary>
        private IEnumerable<Skladiste> SelectedSkladista { get; set; }
        /// <summary>
        /// Second gate beside scannerView.IsAnalyzing; OnAppearing forces IsAnalyzing on, so this
        /// flag alone keeps scan-on-demand mode from accepting results.
        /// </summary>
        private bool _isScanning { get; set; }
        /// <summary>
        /// Written only by ProvjeriArtikl from the lookup result and copied into each Kosara; 0
        /// means the article was not found.
        /// </summary>
        private int RobaID { set; get; }
        /// <summary>
        /// Partner sent with every stock lookup, or 0 when the host is not a NarudzbaPage.
        /// </summary>
        private int PartnerID { set; get; }

        public NarudzbaScannerView(Page page)
        {
            Page = page;
            Title = "Skeniranje";
            SelectedSkladista = DataHelper.GetSkladistaFromString(KeyValueHelper.GetValueByKey(TypeOfKey.SkladistaZaliheNAR));
            // Pattern variable is named page2 because the constructor parameter already uses page.
            PartnerID = (Page is NarudzbaPage page2) ? page2.CurrentPartnerID : 0;
            InitializeComponent();
            // Stored defaults: auto check on, scan on demand off, default quantity "1" when
            // nothing is stored.
            autoProvjeraSwitch.IsToggled = KeyValueHelper.GetBoolByKey(TypeOfKey.AutoProvjeraArtikla, true);
            ScanOnDemandSwitch.IsToggled = KeyValueHelper.GetBoolByKey(TypeOfKey.ScanOnDemand, false);
            DefaultKolicinaEntry.Text = KeyValueHelper.GetValueByKey(TypeOfKey.DefaultKolicina) ?? "1";
            scannerView.Options = ScanUtil.GetScanOptions(ScanType.Full);
            // In scan-on-demand mode the camera shows but does not analyze until targetScanBtn is
            // tapped; aiLayout mirrors the analysis state.
            scannerView.IsAnalyzing = aiLayout.IsVisible = !ScanOnDemandSwitch.IsToggled;
            _isScanning = scannerView.IsAnalyzing;
            targetScanBtn.IsVisible = ScanOnDemandSwitch.IsToggled;
        }
        /// <summary>
        /// Results can arrive off the UI thread, so all work is marshalled to the main thread.
        /// </summary>
        private void ScannerView_OnScanResult(Result input)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Results queued before analysis stopped fail this check, so one barcode opens the
                // input box only once.
                if (_isScanning && scannerView.IsAnalyzing)
                {
                    // Both gates are cleared before the first await so later results are rejected
                    // while the beep plays.
                    aiLayout.IsVisible = scannerView.IsAnalyzing = false;
                    _isScanning = false;
                    await App.Sound.Beep();
                    await Task.Delay(10);
                    // Trailing whitespace is removed and inner newlines become spaces, e.g.
                    // "123\n456\n" becomes "123 456", keeping the code on one line of the saved
                    // record.
                    SetKosara(input.Text.TrimEnd().Replace("\n", " "));
                    InputBoxLayout.IsVisible = true;
                    await ProvjeriArtikl();
                }
            });
        }

        /// <summary>
        /// Builds the line from the current inputs; semicolons are stripped from note and name
        /// because BtnOK_Clicked writes fields separated by ";".
        /// </summary>
        private Kosara GetKosara()
        {
            return new Kosara
            {
                SifraKosare = IdInput.Text,
                Kolicina = DataHelper.ParseNumber(NumInput.Text),
                Izvor = "1",
                Napomena = string.IsNullOrEmpty(napomenaInput.Text) ? string.Empty : napomenaInput.Text.Replace(";", string.Empty).Replace("\n", " "),
                Naziv = string.IsNullOrWhiteSpace(nazivLabel.Text) ? string.Empty : nazivLabel.Text.Replace(";", string.Empty),
                Zaliha = zalihaLabel.Text,
                RobaID = RobaID
            };
        }

        /// <summary>
        /// Resets the entry for a new code: grey "-" labels, no stock rows, empty quantity and
        /// note.
        /// </summary>
        private void SetKosara(string ident)
        {
            zalihaLabel.TextColor = nazivLabel.TextColor = Color.FromHex("666666");
            zalihaLabel.Text = nazivLabel.Text = "-";
            if (stanjeLayout.Children.Any())
            {
                stanjeLayout.Children.Clear();
            }
            IdInput.Text = ident;
            NumInput.Text = string.Empty;
            napomenaInput.Text = string.Empty;
        }

        private async Task ProvjeriArtikl()
        {
            // Skipped when the code is blank, a lookup is already running, or auto check is off;
            // IsBusy also blocks OK and Cancel during the lookup.
            if (!string.IsNullOrWhiteSpace(IdInput.Text) && !IsBusy && autoProvjeraSwitch.IsToggled)
            {
                if (DependencyService.Get<IMessage>().IsOnline())
                {
                    this.IsBusy = true;
                    var obj = await SolnevanHelper.ProvjeraZaliheArtikla(this, new PorukaGetRobaId(IdInput.Text, PartnerID), "");
                    if (obj != null)
                    {
                        this.nazivLabel.Text = obj.Naziv;
                        this.RobaID = obj.RobaID;
                        // Unknown article: alert colour, "N/A" stock and the stored default
                        // quantity.
                        if (obj.RobaID == 0)
                        {
                            this.zalihaLabel.TextColor = this.nazivLabel.TextColor = ColorZALVERO.Alert;
                            this.zalihaLabel.Text = "N/A";
                            this.NumInput.Text = DefaultKolicinaEntry.Text;
                        }
                        else
                        {
                            // Quantity comes from the server; availability uses "0.00#" in the app
                            // culture, so 12.5 shows as "12.50" and 3.125 as "3.125".
                            NumInput.Text = string.Format("{0}", obj.Kolicina);
                            zalihaLabel.TextColor = this.nazivLabel.TextColor = Color.FromHex("666666");
                            this.zalihaLabel.Text = obj.Raspolozivo.ToString("0.00#", App.CurrentCulture.NumberFormat);

                            if (SelectedSkladista != null && SelectedSkladista.Any() && obj.Stanja != null && obj.Stanja.Any())
                            {
                                // Inner join, so stock rows whose warehouse code is not among the
                                // selected warehouses are dropped.
                                var stanjeGridList = obj.Stanja.Join(SelectedSkladista,                        // second data set
                                                i => i.Skladiste,                                                 // first key selector
                                                m => m.Sifra,                                                 // second key selector
                                                (i, m) => new Stanje                                            // create new output object
                                                {                                                           // assign output object properties
                                                    Skladiste = i.Skladiste,
                                                    Naziv = m.Naziv,
                                                    Raspolozivo = i.Raspolozivo
                                                });
                                foreach (var stanje in stanjeGridList)
                                    stanjeLayout.Children.Add(CreateStanjeGrid(stanje));
                            }
                        }
                    }
                    this.IsBusy = false;
                }
                else
                {
                    // When offline no lookup is made and the Solnevan socket is closed.
                    App.Solnevan.CloseSocket();
                }
            }
        }

        /// <summary>
        /// One row with three columns: bold warehouse code, name filling the remaining width and
        /// truncated at the tail, availability at the right.
        /// </summary>
        private Grid CreateStanjeGrid(Stanje stanje)
        {
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition { Width = GridLength.Auto }, new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = GridLength.Auto } },
                RowDefinitions = new RowDefinitionCollection { new RowDefinition { Height = GridLength.Auto } }
            };
            // Added without a position, so it lands in column 0, row 0.
            grid.Children.Add(new Label { FontSize = 14, Text = stanje.Skladiste, TextColor = Color.FromHex("666666"), FontAttributes = FontAttributes.Bold });
            grid.Children.Add(new Label { FontSize = 14, Text = stanje.Naziv, TextColor = Color.FromHex("666666"), LineBreakMode = LineBreakMode.TailTruncation }, 1, 0);
            grid.Children.Add(new Label { FontSize = 14, Text = stanje.Raspolozivo.ToString("0.00#", App.CurrentCulture.NumberFormat), TextColor = Color.FromHex("666666") }, 2, 0);
            return grid;
        }
        private void FlashButton_Clicked(object sender, EventArgs e)
        {
            scannerView.ToggleTorch();
        }

        private void targetScanBtn_Clicked(object sender, EventArgs e)
        {
            // Arms a single scan; the scan handler switches analysis off again after one result.
            scannerView.IsAnalyzing = aiLayout.IsVisible = true;
            _isScanning = true;
        }

        private void postavkeBtn_Clicked(object sender, EventArgs e)
        {
            // Analysis pauses while the settings panel is open and resumes on close only outside
            // scan-on-demand mode.
            postavkeLayout.IsVisible = !postavkeLayout.IsVisible;
            scannerView.IsAnalyzing = aiLayout.IsVisible = !postavkeLayout.IsVisible && !ScanOnDemandSwitch.IsToggled;
            _isScanning = scannerView.IsAnalyzing;
        }

        private void autoProvjeraSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            // Stores the bool as text through interpolation, e.g. "True".
            KeyValueHelper.InsertOrUpdate(TypeOfKey.AutoProvjeraArtikla, $"{autoProvjeraSwitch.IsToggled}");
        }

        private void ScanOnDemandSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            // Only button visibility and the stored value change here; analysis follows the new
            // mode once the settings panel is closed.
            KeyValueHelper.InsertOrUpdate(TypeOfKey.ScanOnDemand, $"{ScanOnDemandSwitch.IsToggled}");
            targetScanBtn.IsVisible = ScanOnDemandSwitch.IsToggled;
        }

        private void SavePostavkeBtn_Clicked(object sender, EventArgs e)
        {
            // The default quantity is stored exactly as typed, without validation.
            KeyValueHelper.InsertOrUpdate(TypeOfKey.DefaultKolicina, DefaultKolicinaEntry.Text);
            postavkeLayout.IsVisible = false;
            scannerView.IsAnalyzing = aiLayout.IsVisible = !ScanOnDemandSwitch.IsToggled;
            _isScanning = scannerView.IsAnalyzing;
        }

        private void BtnPlus_Clicked(object sender, EventArgs e)
        {
            // Only a decimal point is allowed, so signed or grouped text fails to parse and is
            // left unchanged, while blank text becomes "1"; "2.5" in a dot culture becomes "3.5".
            if (decimal.TryParse(NumInput.Text, System.Globalization.NumberStyles.AllowDecimalPoint, App.CurrentCulture.NumberFormat, out decimal val))
            {
                NumInput.Text = (val + 1).ToString(App.CurrentCulture.NumberFormat);
            }
            else if (string.IsNullOrWhiteSpace(NumInput.Text))
            {
                NumInput.Text = "1";
            }
        }

        private void BtnMinus_Clicked(object sender, EventArgs e)
        {
            if (decimal.TryParse(NumInput.Text, System.Globalization.NumberStyles.AllowDecimalPoint, App.CurrentCulture.NumberFormat, out decimal val))
            {
                // Floors at zero: "0.5" becomes "0", "3" becomes "2".
                NumInput.Text = val < 1 ? "0" : (val - 1).ToString(App.CurrentCulture.NumberFormat);
            }
            else if (string.IsNullOrWhiteSpace(NumInput.Text))
            {
                NumInput.Text = "1";
            }
        }

        private void BtnCancel_Clicked(object sender, EventArgs e)
        {
            // Discards the current entry without saving; ignored while a lookup runs.
            if (!IsBusy)
            {
                scannerView.IsAnalyzing = aiLayout.IsVisible = !ScanOnDemandSwitch.IsToggled;
                _isScanning = scannerView.IsAnalyzing;
                InputBoxLayout.IsVisible = false;
            }
        }

        private void BtnOK_Clicked(object sender, EventArgs e)
        {
            if (!IsBusy && Page is NarudzbaPage page)
            {
                // A quantity that does not parse keeps the box open and focuses the quantity
                // field.
                if(string.IsNullOrWhiteSpace(DataHelper.ParseNumber(NumInput.Text)))
                {
                    NumInput.Focus();
                    return;
                }
                var node = GetKosara();
                if (node != null)
                {
                    // One-based position taken before the Add, so the first line gets "1".
                    node.Index = $"{page.KosaraObservable.Count + 1}";
                    // Field order: code, quantity, source, index, note, stock, name, article ID;
                    // the record is appended to the partner's current file before the node joins
                    // the list.
                    DependencyService.Get<ISaveAndLoad>().AppendText(page.partner,
                                    page.CurrentFile,
                                    string.Format("{0};{1};{2};{3};{4};{5};{6};{7}\n", node.SifraKosare, node.Kolicina, node.Izvor, node.Index, node.Napomena, node.Zaliha, node.Naziv, node.RobaID));

                    page.KosaraObservable.Add(node);
                    page.ScrollToEndOfList();
                }
                // Scanning resumes immediately unless scan-on-demand mode is on.
                scannerView.IsAnalyzing = aiLayout.IsVisible = !ScanOnDemandSwitch.IsToggled;
                _isScanning = scannerView.IsAnalyzing;
                InputBoxLayout.IsVisible = false;
            }
            else
                DisplayAlert("Error", $"IsBusy: {IsBusy}\nPage type: {Page?.GetType()}", "OK");
        }

        protected override void OnAppearing()
        {
            // Camera and analysis start whenever the page shows; in scan-on-demand mode
            // _isScanning stays false, so results are still ignored.
            scannerView.IsAnalyzing = scannerView.IsScanning = true;
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Camera and analysis stop while the page is hidden.
            scannerView.IsAnalyzing = scannerView.IsScanning = false;
            base.OnDisappearing();
        }
    }
}
