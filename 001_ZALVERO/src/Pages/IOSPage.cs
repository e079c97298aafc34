/*
 * Shows a report of rows as a searchable, sortable list with footer totals, and lets the user pick
 * another konto or profile and reload the report. The constructor stores the report and the saved
 * "due items only" flag, and InitializePage builds every view once and binds the list to the view
 * model's IOSi collection. Each search, sort, switch or row tap calls ViewModel.FilterCollection
 * with the switch state, report type, sort key and search text, so those four values together
 * decide what the list shows. Reloads go through GenReport, which swaps in a new view model and
 * CurrentInfo and then has FooterRekalkulacija rebuild the totals from the filtered rows. IsBusy
 * makes PromjenaKonta and RefreshReport return early while a load is already running.
 */
using ZALVERO.Helpers;
using ZALVERO.Models.Db;
using ZALVERO.Models.Manager;
using ZALVERO.Shared.Constants;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZALVERO.Pages
{
    public class IOSPage : ContentPage
    {
        /// <summary>
        /// Cache info of the report now shown; it feeds the "Generirano" line and is passed back
        /// when a report is regenerated.
        /// </summary>
        InfoDto CurrentInfo { get; set; }
        IOSiViewModel ViewModel { get; set; }
        /// <summary>
        /// Raw report rows. The constructor turns a null list into an empty one, so the sums in
        /// InitializePage never run on null.
        /// </summary>
        IEnumerable<StatistikaIOS> CurrentIOS { get; set; }
        TypeOfReport ReportType { get; set; }
        TypeOfKonto KontoType { get; set; }
        /// <summary>
        /// Konto the report is built for. PromjenaKonta replaces it, stores it under a per-report
        /// key and shows it in _kontoValueLabel.
        /// </summary>
        string SelectedKonto { get; set; }
        Label _kontoValueLabel;
        ListView ListView { get; set; }

        Label komitent;
        Label ukupno;
        /// <summary>
        /// The three footer views are rebuilt by FooterRekalkulacija and not updated in place,
        /// which is why they are kept as fields.
        /// </summary>
        Grid total01Visual { get; set; }
        Grid total11Visual { get; set; }
        Grid total12Visual { get; set; }
        /// <summary>
        /// Root column of the page. FooterRekalkulacija removes and re-adds children at its end, so
        /// its child order matters.
        /// </summary>
        StackLayout stack { get; set; }
        SearchBar filter;
        Switch samoDospjeleStavkeSwitch;
        Label infoLabel;
        /// <summary>
        /// Whether the search bar is shown. It is kept in step with filter.IsVisible, and every
        /// reload hides the bar again.
        /// </summary>
        public bool IsFilter { get; set; }
        string color;
        /// <summary>
        /// Current sort key: null until a header is tapped, and after that one of "UkupnoAsc",
        /// "UkupnoDesc", "KomitentAsc" or "KomitentDesc".
        /// </summary>
        string sort;
        /// <summary>
        /// Starting value of the switch, read from the key-value store. The Toggled handler saves
        /// the new state to the store but leaves this field unchanged.
        /// </summary>
        bool samoDospjeleStavkeFlag;
        /// <summary>
        /// Layering root: the page stack sits at index 0, and SetAIText places a single overlay at
        /// index 1.
        /// </summary>
        public AbsoluteLayout Main { get; set; }
        string Naslov01 { get; set; }
        string Naslov11 { get; set; }
        Profil CurrentProfil { get; set; }
        List<Profil> SviProfili { get; set; }
        /// <summary>
        /// The picker stays hidden. Tapping a profile label focuses it to open the native chooser,
        /// and its Unfocused event applies the choice.
        /// </summary>
        Picker _profilPicker;
        Label _profilLabel;

        public IOSPage(ReportIOS report, TypeOfReport reportType, TypeOfKonto kontoType, string konto)
        {
            // The picker and its label are created before InitializePage runs, because that method
            // fills and wires them.
            _profilPicker = new Picker { Title = "Izbor profila", IsVisible = false };
            _profilLabel = new Label
            {
                TextColor = ColorZALVERO.Primary,
                FontSize = 16,
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = 2
            };
            Main = new AbsoluteLayout();
            color = "333";

            ReportType = reportType;
            KontoType = kontoType;
            SelectedKonto = konto;
            CurrentInfo = report.Info;
            // A missing row list becomes empty, so the Sum calls and the view model can run
            // without a null check.
            CurrentIOS = report.Statistika ?? new List<StatistikaIOS>();
            samoDospjeleStavkeFlag = KeyValueHelper.GetBoolByKey(TypeOfKey.SamoDospjeleStavke);
            ViewModel = new IOSiViewModel(report.Naslovi, CurrentIOS, samoDospjeleStavkeFlag, ReportType);
            CurrentProfil = ProfilHelper.GetCurrentProfil();
            // SviProfili must contain CurrentProfil for the picker's starting index. If it does
            // not, FindIndex returns -1 and no entry is selected.
            SviProfili = DependencyService.Get<Interfaces.IFileHelper>().SelectAllProfil();

            InitializePage(report.Naslovi);
        }

        void InitializePage(NasloviKolona naslovi)
        {
            BackgroundColor = Color.FromHex("fff");
            IsFilter = false;
            CreateToolbar();

            // Picker items follow the order of SviProfili, so the picker index can be used
            // directly as an index into SviProfili in the Unfocused handler.
            _profilPicker.ItemsSource = SviProfili.Select(x => x.Naziv).ToList();
            _profilPicker.SelectedIndex = SviProfili.FindIndex(x => x.Id == CurrentProfil.Id);
            _profilPicker.Unfocused += _profilPicker_Unfocused;
            _profilLabel.Text = CurrentProfil.Naziv;

            // Column headings are lower-cased and trimmed so they read well in the middle of
            // "Ukupno ...:" footer text.
            Naslov01 = naslovi.Iznos01.ToLower().Trim();
            Naslov11 = naslovi.Iznos11.ToLower().Trim();
            filter = new SearchBar()
            {
                Placeholder = "Pretraži",
                TextColor = ColorZALVERO.Primary,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("e0e0e0"),
                CancelButtonColor = ColorZALVERO.Primary,
                PlaceholderColor = Color.FromHex("ffffff"),
                HeightRequest = 44,
                IsVisible = IsFilter,
            };
            filter.TextChanged += Filter_TextChanged;
            filter.SearchButtonPressed += Filter_SearchButtonPressed;
            // RetainElement keeps each cell for its item, so a cell keeps its state while
            // ShowHideIOS and FilterCollection rebuild the list.
            ListView = new ListView(ListViewCachingStrategy.RetainElement) { HasUnevenRows = true };
            ListView.ItemTemplate = new DataTemplate(typeof(IOSCell));
            ListView.SeparatorColor = Color.FromHex("fff");
            ListView.BackgroundColor = Color.FromHex("fff");
            ListView.BindingContext = ViewModel;
            // ItemsSource binds to IOSi by name on the binding context. Every reload sets
            // ListView.BindingContext to the new view model again, so the binding follows it.
            ListView.SetBinding(ListView.ItemsSourceProperty, nameof(ViewModel.IOSi));
            ListView.ItemTapped += ListView_ItemTapped;
            samoDospjeleStavkeSwitch = new Switch()
            {
                IsToggled = samoDospjeleStavkeFlag,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
            };
            // Saves the new switch state, filters again with the current sort and search text, and
            // rebuilds the totals from the filtered rows.
            samoDospjeleStavkeSwitch.Toggled += async (a, b) =>
            {
                IsBusy = true;
                SetAIText("Filtriram stavke...");
                // Yields to the UI thread so the busy text can be drawn before the filtering runs
                // without yielding.
                await Task.Delay(10);
                KeyValueHelper.InsertOrUpdate(TypeOfKey.SamoDospjeleStavke, $"{samoDospjeleStavkeSwitch.IsToggled}");
                ViewModel.FilterCollection(samoDospjeleStavkeSwitch.IsToggled, ReportType, sort, filter.Text);
                FooterRekalkulacija(naslovi);
                IsBusy = false;
            };
            var samoDospjeleStavkeLabel = new Label()
            {
                Text = $"Samo dospjele stavke:",
                TextColor = Color.FromHex("333"),
                FontSize = 15,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            var tapGestureRecognizer = new TapGestureRecognizer();
            // Tapping the label flips the switch, which raises Toggled and runs the same filtering
            // as a tap on the switch itself.
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                samoDospjeleStavkeSwitch.IsToggled = !samoDospjeleStavkeSwitch.IsToggled;
            };
            samoDospjeleStavkeLabel.GestureRecognizers.Add(tapGestureRecognizer);

            #region Konto poslovne jedinice
            var kontoTitleLabel = new Label
            {
                Text = $"Konto:",
                TextColor = Color.FromHex("333"),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 16,
            };
            _kontoValueLabel = new Label
            {
                Text = $"{SelectedKonto ?? ""}",
                TextColor = ColorZALVERO.Primary,
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 16,
                Padding = new Thickness(2),
            };
            // One recognizer is shared by the title and the value label, so a tap on either opens
            // konto selection.
            var kontoGesture = new TapGestureRecognizer();
            kontoGesture.Tapped += KontoTap_Tapped;
            kontoTitleLabel.GestureRecognizers.Add(kontoGesture);
            _kontoValueLabel.GestureRecognizers.Add(kontoGesture);
            #endregion

            #region Profil
            var profilTitleLabel = new Label
            {
                Text = $"Profil:",
                TextColor = Color.FromHex("333"),
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = 16,
            };

            var profilGesture = new TapGestureRecognizer();
            profilGesture.Tapped += (s, e) =>
            {
                _profilPicker.Focus();
            };
            profilTitleLabel.GestureRecognizers.Add(profilGesture);
            _profilLabel.GestureRecognizers.Add(profilGesture);
            #endregion

            // Each thin bar shares a grid cell with a value label and has EndAndExpand, so it
            // draws as an underline under that label.
            var konto1 = new BoxView
            {
                HeightRequest = 1.5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = ColorZALVERO.Primary,
                Margin = 0
            };
            var konto2 = new BoxView
            {
                HeightRequest = 1.5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = ColorZALVERO.Primary,
                Margin = 0
            };

            var kontoInnerGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = GridLength.Auto},
                    new ColumnDefinition {Width = GridLength.Auto},
                    new ColumnDefinition {Width = GridLength.Star},
                    new ColumnDefinition {Width = GridLength.Auto},
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                },
                Padding = new Thickness(5),

            };
            kontoInnerGrid.Children.Add(kontoTitleLabel, 0, 0);
            kontoInnerGrid.Children.Add(_kontoValueLabel, 1, 0);
            kontoInnerGrid.Children.Add(konto1, 1, 0);
            kontoInnerGrid.Children.Add(profilTitleLabel, 2, 0);
            kontoInnerGrid.Children.Add(_profilLabel, 3, 0);
            kontoInnerGrid.Children.Add(konto2, 3, 0);

            var switchInnerGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = GridLength.Auto},
                    new ColumnDefinition {Width = GridLength.Star},
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                },
                Padding = new Thickness(5, 0),
            };
            switchInnerGrid.Children.Add(samoDospjeleStavkeLabel, 0, 0);
            switchInnerGrid.Children.Add(samoDospjeleStavkeSwitch, 1, 0);

            // Opening totals come from the raw rows using the same rule as the switch. Later
            // recalculations sum the view model's filtered IOSi instead.
            decimal dugopis0 = 0;
            decimal potrazpis1 = 0;
            decimal dugopis2 = 0;
            string sum0;
            string sum1;
            string sum2;
            // Switch off: every row counts. Switch on: for Dospijeca a row counts when Iznos01 >
            // 0, for other reports when Iznos11 > 0. Example with rows (100, 0, 100) and (50, 20,
            // 70), switch on and not Dospijeca: only the second row counts, so the totals are 50,
            // 20 and 70.
            if (!samoDospjeleStavkeSwitch.IsToggled)
            {
                dugopis0 = CurrentIOS.Sum(i => i.Iznos01);
                // "N2" with hr-HR uses dots for thousands and a comma for decimals, so 1234.5 is
                // shown as "1.234,50".
                sum0 = dugopis0.ToString("N2", new CultureInfo("hr-HR"));
                potrazpis1 = CurrentIOS.Sum(i => i.Iznos11);
                sum1 = potrazpis1.ToString("N2", new CultureInfo("hr-HR"));
                dugopis2 = CurrentIOS.Sum(i => i.Iznos12);
                sum2 = dugopis2.ToString("N2", new CultureInfo("hr-HR"));
            }
            else
            {
                if (ReportType != TypeOfReport.Dospijeca)
                {
                    dugopis0 = CurrentIOS.Where(i => i.Iznos11 > 0).Sum(i => i.Iznos01);
                    sum0 = dugopis0.ToString("N2", new CultureInfo("hr-HR"));
                    potrazpis1 = CurrentIOS.Where(i => i.Iznos11 > 0).Sum(i => i.Iznos11);
                    sum1 = potrazpis1.ToString("N2", new CultureInfo("hr-HR"));
                    dugopis2 = CurrentIOS.Where(i => i.Iznos11 > 0).Sum(i => i.Iznos12);
                    sum2 = dugopis2.ToString("N2", new CultureInfo("hr-HR"));
                }
                else
                {
                    dugopis0 = CurrentIOS.Where(i => i.Iznos01 > 0).Sum(i => i.Iznos01);
                    sum0 = dugopis0.ToString("N2", new CultureInfo("hr-HR"));
                    potrazpis1 = CurrentIOS.Where(i => i.Iznos01 > 0).Sum(i => i.Iznos11);
                    sum1 = potrazpis1.ToString("N2", new CultureInfo("hr-HR"));
                    dugopis2 = CurrentIOS.Where(i => i.Iznos01 > 0).Sum(i => i.Iznos12);
                    sum2 = dugopis2.ToString("N2", new CultureInfo("hr-HR"));
                }
            }

            // The dot marks an unsorted column. The sort handlers change it to ▲ or ▼ and reset
            // the other header to the dot.
            komitent = new Label
            {
                Text = $"Komitenti ●",
                FontSize = 15,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent,
                TextColor = ColorZALVERO.Primary
            };
            var komitentTapGestureRecognizer = new TapGestureRecognizer();
            komitentTapGestureRecognizer.Tapped += KomitentTap_Tapped;
            komitent.GestureRecognizers.Add(komitentTapGestureRecognizer);
            ukupno = new Label
            {
                Text = $"Ukupan dug ●",
                FontSize = 15,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = Color.Transparent,
                TextColor = ColorZALVERO.Primary,
            };
            var ukupnoTapGestureRecognizer = new TapGestureRecognizer();
            ukupnoTapGestureRecognizer.Tapped += UkupnoTap_Tapped;
            ukupno.GestureRecognizers.Add(ukupnoTapGestureRecognizer);

            var sortLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(5, 10, 5, 0),
                Children =
                {
                    komitent,
                    ukupno,
                }
            };


            infoLabel = new Label
            {
                Text = $"Generirano: {CurrentInfo.DateCached} {CurrentInfo.TimeCached} u {CurrentInfo.ActiveYear}",
                FontSize = 14,
                TextColor = Color.FromHex("666666"),
                Margin = new Thickness(10, 2)
            };

            total01Visual = ViewHelper.DosLabelos($"Ukupno {Naslov01}:", $"{sum0} {App.Novac}", "446e9b",
                color, 10, 2, 15, 15);
            total11Visual = ViewHelper.DosLabelos($"Ukupno {Naslov11}:", $"{sum1} {App.Novac}", "446e9b",
            color, 10, 2, 15, 15);
            total12Visual = ViewHelper.DosLabelos($"Ukupno dugovanje: ", $"{sum2} {App.Novac}", "446e9b",
                color, 10, 2, 15, 15);

            var uljeploce = new BoxView
            {
                HeightRequest = 2,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = ColorZALVERO.Primary,
                Opacity = 0.9,
                Margin = 0,
            };
            // Row order: search bar, hidden picker, konto and profile row, switch row, sort
            // headers, list, divider, three totals, info line. FooterRekalkulacija depends on the
            // totals and info line being last.
            stack = new StackLayout()
            {
                Padding = (App.IsiOS && App.ScreenSize > 800) ? new Thickness(5, 10, 5, 20) : new Thickness(5, 10, 5, 5),
                Spacing = 0,
                Children =
                {
                    filter,
                    _profilPicker,
                    kontoInnerGrid,
                    switchInnerGrid,
                    sortLayout,
                    ListView,
                    uljeploce,
                    total01Visual,
                    total11Visual,
                    total12Visual,
                    infoLabel,
                }
            };

            // Proportional bounds of (0, 0, 1, 1) with AbsoluteLayoutFlags.All make the stack fill
            // the whole page.
            Main.Children.Add(stack, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            Content = Main;
        }

        #region Handlers
        /// <summary>
        /// Runs when the picker closes. SelectedIndex -1 means nothing was chosen. A choice equal
        /// to the active profile's index does nothing, so reopening and closing the picker does not
        /// reload.
        /// </summary>
        async void _profilPicker_Unfocused(object sender, FocusEventArgs e)
        {
            Picker p = (Picker)sender;
            int i = p.SelectedIndex;

            if (i < 0 || i == SviProfili.FindIndex(x => x.Id == CurrentProfil.Id))
            {
                return;
            }

            Profil novi = SviProfili?[i];
            // The active profile is saved before the konto check, because PromjenaKonta loads
            // allowed kontos for the profile that is now active.
            ProfilHelper.UpdateActiveProfilByIndex(i, novi);
            CurrentProfil = novi;
            _profilLabel.Text = novi.Naziv;
            // isProfileChange lets PromjenaKonta keep the current konto if it is still allowed,
            // and forces a reload even when the konto stays the same.
            await PromjenaKonta(isProfileChange: true);
        }

        /// <summary>
        /// Cycles the sort by total: the first tap (sort null or another key) gives "UkupnoDesc",
        /// the next gives "UkupnoAsc", and then it alternates.
        /// </summary>
        void UkupnoTap_Tapped(object sender, EventArgs e)
        {
            komitent.Text = "Komitent ●";

            if (sort == "UkupnoDesc")
            {
                sort = "UkupnoAsc";
                ukupno.Text = "Ukupan dug ▲";
            }
            else
            {
                sort = "UkupnoDesc";
                ukupno.Text = "Ukupan dug ▼";
            }

            ViewModel.FilterCollection(samoDospjeleStavkeSwitch.IsToggled, ReportType, sort, filter.Text);
        }

        /// <summary>
        /// Cycles the sort by name, starting from "KomitentAsc". The arrow in the label follows the
        /// direction.
        /// </summary>
        void KomitentTap_Tapped(object sender, EventArgs e)
        {
            ukupno.Text = "Ukupan dug ●";

            if (sort == "KomitentAsc")
            {
                sort = "KomitentDesc";
                komitent.Text = "Komitent ▼";
            }
            else
            {
                sort = "KomitentAsc";
                komitent.Text = "Komitent ▲";
            }

            ViewModel.FilterCollection(samoDospjeleStavkeSwitch.IsToggled, ReportType, sort, filter.Text);
        }

        async void KontoTap_Tapped(object sender, EventArgs e)
        {
            await PromjenaKonta();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Puts a busy overlay built by ObradaAI above the page stack. An overlay already at index
        /// 1 is removed first, so repeated calls only replace its text.
        /// </summary>
        public void SetAIText(string text)
        {
            if (Main.Children.Count > 1)
            {
                Main.Children.RemoveAt(1);
                Main.Children.Add(ViewHelper.ObradaAI(text, this, "446e9b", "fff"), new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
                return;
            }
            Main.Children.Add(ViewHelper.ObradaAI(text, this, "446e9b", "fff"), new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
        }

        void Filter_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Whitespace-only input is passed as an empty string, so a blank search never filters
            // out rows.
            if (string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                ViewModel.FilterCollection(samoDospjeleStavkeSwitch.IsToggled, ReportType, sort, "");
                return;
            }
            ViewModel.FilterCollection(samoDospjeleStavkeSwitch.IsToggled, ReportType, sort, e.NewTextValue);
        }

        void Filter_SearchButtonPressed(object sender, EventArgs e)
        {
            filter.Unfocus();
        }

        /// <summary>
        /// ShowHideIOS changes the tapped item's expanded state. Filtering again rebuilds the list
        /// so the change is drawn, and the scroll then brings that item to the top.
        /// </summary>
        void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var p = e.Item as IOSVisual;
            ViewModel.ShowHideIOS(p);
            ViewModel.FilterCollection(samoDospjeleStavkeSwitch.IsToggled, ReportType, sort, filter.Text);
            ListView.ScrollTo(e.Item, ScrollToPosition.Start, animated: true);
        }

        /// <summary>
        /// With checkCacheDate, GenerateReport decides from the server's cache info whether to
        /// regenerate the report or fetch the cached one. A null info stops the reload. Without it,
        /// the report is always regenerated.
        /// </summary>
        async Task GenReport(bool checkCacheDate = false)
        {
            IsBusy = true;
            ReportIOS json;
            if (checkCacheDate)
            {
                InfoDto info = await SolnevanHelper.GetReportInfo(this, ReportType, SelectedKonto);
                if (info == null)
                {
                    IsBusy = false;
                    return;
                }

                if (GenerateReport(info))
                {
                    // CurrentInfo still holds the previous report's info here, because it is
                    // replaced only after the load returns.
                    json = await SolnevanHelper.GenerateReportIOS(this, ReportType, SelectedKonto, CurrentInfo);
                }
                else
                {
                    json = await SolnevanHelper.GetReportIOS(this, ReportType, SelectedKonto);
                }
            }
            else
            {
                json = await SolnevanHelper.GenerateReportIOS(this, ReportType, SelectedKonto, CurrentInfo);
            }

            // CurrentInfo is replaced before FooterRekalkulacija runs, so the info line shows the
            // new report's time.
            CurrentInfo = json.Info;
            CurrentIOS = json.Statistika;
            // A reload clears and hides the search, so the new list is filtered without the old
            // search text.
            filter.IsVisible = IsFilter = false;
            filter.Text = string.Empty;
            if (CurrentIOS != null && CurrentIOS.Any())
            {
                // Each reload builds a new view model, so rows expanded before the reload are no
                // longer expanded.
                ViewModel = new IOSiViewModel(json.Naslovi, CurrentIOS, samoDospjeleStavkeFlag, ReportType);
                ListView.BindingContext = ViewModel;
                ViewModel.FilterCollection(samoDospjeleStavkeSwitch.IsToggled, ReportType, sort);
                FooterRekalkulacija(json.Naslovi);
                if (ViewModel.IOSi.Any())
                {
                    // Scrolls to the first row without animation, so the new list opens at the
                    // top.
                    ListView.ScrollTo(ViewModel.IOSi.FirstOrDefault(), ScrollToPosition.Start, false);
                }
            }
            else
            {
                // An empty result still gets a fresh, empty view model so the old rows disappear.
                // The footer keeps the previous headings because no headings are passed.
                ViewModel = new IOSiViewModel(null, new List<StatistikaIOS>(), samoDospjeleStavkeFlag, ReportType);
                ListView.BindingContext = ViewModel;
                FooterRekalkulacija();
                await DisplayAlert("Napomena", "Statistika je prazna.", "OK");
            }
            IsBusy = false;
        }

        /// <summary>
        /// The footer views are removed and rebuilt with sums of the filtered IOSi, so the totals
        /// always match the rows shown. infoLabel is removed too so it is added back below the
        /// three totals. Passing null headings keeps Naslov01 and Naslov11 as they were.
        /// </summary>
        void FooterRekalkulacija(NasloviKolona naslovi = null)
        {
            stack.Children.Remove(total01Visual);
            stack.Children.Remove(total11Visual);
            stack.Children.Remove(total12Visual);
            stack.Children.Remove(infoLabel);
            if (naslovi != null)
            {
                Naslov01 = naslovi.Iznos01.ToLower().Trim();
                Naslov11 = naslovi.Iznos11.ToLower().Trim();
            }
            total01Visual = ViewHelper.DosLabelos($"Ukupno {Naslov01}:", $"{ViewModel.IOSi.Sum(s => s.Iznos01).ToString("N2", new CultureInfo("hr-HR"))} {App.Novac}", "446e9b",
                color, 10, 2, 15, 15);
            total11Visual = ViewHelper.DosLabelos($"Ukupno {Naslov11}:", $"{ViewModel.IOSi.Sum(s => s.Iznos11).ToString("N2", new CultureInfo("hr-HR"))} {App.Novac}", "446e9b",
                color, 10, 2, 15, 15);
            total12Visual = ViewHelper.DosLabelos($"Ukupno dugovanje: ", $"{ViewModel.IOSi.Sum(s => s.Iznos12).ToString("N2", new CultureInfo("hr-HR"))} {App.Novac}", "446e9b",
                color, 10, 2, 15, 15);
            stack.Children.Add(total01Visual);
            stack.Children.Add(total11Visual);
            stack.Children.Add(total12Visual);
            // Null-conditional access leaves the parts empty when CurrentInfo is null instead of
            // throwing.
            infoLabel.Text = $"Generirano: {CurrentInfo?.DateCached} {CurrentInfo?.TimeCached} u {CurrentInfo?.ActiveYear}";
            stack.Children.Add(infoLabel);
        }

        void CreateToolbar()
        {
            // Toggles the search bar. Showing it moves focus into it so the keyboard opens, and
            // hiding it drops focus. The filter text is kept either way.
            ToolbarItems.Add(new ToolbarItem("Pretraga", "search", () =>
            {
                IsFilter = !IsFilter;
                filter.IsVisible = IsFilter;
                if (IsFilter)
                {
                    filter.Focus();
                }
                else
                {
                    filter.Unfocus();
                }
            }, ToolbarItemOrder.Primary, 0));
            // Refresh always regenerates the report after a connection check. See RefreshReport.
            ToolbarItems.Add(new ToolbarItem("Refresh", "refresh", async () =>
            {
                await RefreshReport();
            }, ToolbarItemOrder.Primary, 1));

            // The konto-change command is added only when this version check passes.
            if (!WandVersion.Check(WandVersion.PrikazViseKontaManager))
            {
                return;
            }

            CreateSecondaryToolbar();
        }

        void CreateSecondaryToolbar()
        {
            if (App.IsiOS)
            {
                // On iOS the command sits behind a "more" action sheet, and taps are ignored while
                // a load is running. On other platforms it is a secondary menu item.
                ToolbarItems.Add(new ToolbarItem("Više", "more", async () =>
                {
                    if (!IsBusy)
                    {
                        string action = await DisplayActionSheet(null, "Izlaz", null,
                            "Promijeni konto");
                        switch (action)
                        {
                            case "Promijeni konto":
                                await PromjenaKonta();
                                break;
                        }
                    }
                }, ToolbarItemOrder.Primary, 3));
            }
            else
            {
                ToolbarItems.Add(new ToolbarItem("Promijeni konto", "", async () =>
                {
                    await PromjenaKonta();
                }, ToolbarItemOrder.Secondary, 0));
            }
        }

        /// <summary>
        /// Loads the kontos allowed for the active profile, picks one for the page's KontoType,
        /// saves it and reloads the report with a cache-date check. When no matching kontos are
        /// defined, it shows a notice instead. A null result from GetKontaManager ends the method
        /// without any action.
        /// </summary>
        async Task PromjenaKonta(bool isProfileChange = false)
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;
            await Task.Delay(10);
            filter.IsVisible = IsFilter = false;
            KontaManager dozvolaKont = await SolnevanHelper.GetKontaManager(this);
            // The busy flag is cleared before the konto selection screen opens, so returning early
            // below leaves the page free to use.
            IsBusy = false;

            string kontoIzbor;
            if (dozvolaKont != null)
            {
                if (KontoType == TypeOfKonto.Potrazna && dozvolaKont.Potrazna != null && dozvolaKont.Potrazna.Any())
                {
                    // Skip(1).Any() is false when the list has exactly one konto, because Any()
                    // has already confirmed it is not empty. That konto is used without asking the
                    // user.
                    if (!dozvolaKont.Potrazna.Skip(1).Any())
                    {
                        kontoIzbor = dozvolaKont.Potrazna.FirstOrDefault().Konto;
                    }
                    else if (isProfileChange && dozvolaKont.Potrazna.Any(x => x.Konto == SelectedKonto))
                    {
                        kontoIzbor = SelectedKonto;
                    }
                    else
                    {
                        kontoIzbor = await App.Taskmania.SelectKonto(Navigation, dozvolaKont.Potrazna, false, false, null, SelectedKonto);
                    }

                    // For a manual change, picking the konto already shown does nothing. A profile
                    // change always reloads, because the data behind the same konto may differ.
                    if (!isProfileChange && kontoIzbor == SelectedKonto)
                    {
                        return;
                    }

                    // A blank result leaves SelectedKonto and the stored key unchanged, and the
                    // reload below runs with the previous konto.
                    if (!string.IsNullOrWhiteSpace(kontoIzbor))
                    {
                        SelectedKonto = kontoIzbor;
                        _kontoValueLabel.Text = SelectedKonto;
                        if (ReportType == TypeOfReport.IOS)
                        {
                            // The konto is stored under a key for the report type and konto side,
                            // so each of the four combinations remembers its own choice.
                            KeyValueHelper.InsertOrUpdate(TypeOfKey.IOS_KontoPotrazivanja, SelectedKonto);
                        }
                        else if (ReportType == TypeOfReport.Dospijeca)
                        {
                            KeyValueHelper.InsertOrUpdate(TypeOfKey.Dospijeca_KontoPotrazivanja, SelectedKonto);
                        }
                    }

                    await GenReport(true);
                }
                else if (KontoType == TypeOfKonto.Dugovna && dozvolaKont.Dugovna != null && dozvolaKont.Dugovna.Any())
                {
                    // Same flow as the Potrazna branch, but with the Dugovna list and its two
                    // storage keys.
                    if (!dozvolaKont.Dugovna.Skip(1).Any())
                    {
                        kontoIzbor = dozvolaKont.Dugovna.FirstOrDefault().Konto;
                    }
                    else if (isProfileChange && dozvolaKont.Dugovna.Any(x => x.Konto == SelectedKonto))
                    {
                        kontoIzbor = SelectedKonto;
                    }
                    else
                    {
                        kontoIzbor = await App.Taskmania.SelectKonto(Navigation, dozvolaKont.Dugovna, false, false, null, SelectedKonto);
                    }

                    if (!isProfileChange && kontoIzbor == SelectedKonto)
                    {
                        return;
                    }

                    if (!string.IsNullOrWhiteSpace(kontoIzbor))
                    {
                        SelectedKonto = kontoIzbor;
                        _kontoValueLabel.Text = SelectedKonto;
                        if (ReportType == TypeOfReport.IOS)
                        {
                            KeyValueHelper.InsertOrUpdate(TypeOfKey.IOS_KontoDugovanja, SelectedKonto);
                        }
                        else if (ReportType == TypeOfReport.Dospijeca)
                        {
                            KeyValueHelper.InsertOrUpdate(TypeOfKey.Dospijeca_KontoDugovanja, SelectedKonto);
                        }
                    }

                    await GenReport(true);
                }
                else
                {
                    // Reached when the list for the page's KontoType is missing or empty. The
                    // notice names the konto side and the report whose settings define it.
                    string k = KontoType == TypeOfKonto.Dugovna ? "Dugovna" : "Potražna";
                    string s2 = ReportType == TypeOfReport.IOS ? "IOS po periodima" : "Dospijeća po periodima";
                    await DisplayAlert("Napomena", $"{k} konta nisu definirana u BRIRIVIK Wandu.\n\nŽeljena konta možete definirati u modulu Statistike -> {s2} -> Obrada -> Konta za ZALVERO", "OK");
                }
            }
        }

        /// <summary>
        /// Decides whether to regenerate. An unparsable cache timestamp always regenerates. A cache
        /// older than 24 hours regenerates, so a cache from 30 hours ago gives true and one from 5
        /// hours ago at "10:15:00" gives false and is fetched.
        /// </summary>
        bool GenerateReport(InfoDto info)
        {
            if (DateTime.TryParseExact(info.DateTimeCached, "dd.MM.yyyy HH:mm:ss", null, DateTimeStyles.AssumeLocal, out DateTime dateTimeCached))
            {
                // TimeSpan.Days is 0 for any gap under 24 hours. Within that gap a TimeCached of
                // "00:00:00" still forces regeneration, which the hour test below would not do.
                if ((DateTime.Now - dateTimeCached).Days == 0 &&
                     info.TimeCached.Trim() == "00:00:00")
                {
                    return true;
                }

                return (DateTime.Now - dateTimeCached).TotalHours > 24;
            }
            return true;
        }

        /// <summary>
        /// Checks the connection through EchoSolnevan before forcing a new report. Each failure
        /// reply clears the busy flag and shows its own notice.
        /// </summary>
        async Task RefreshReport()
        {
            if (IsBusy)
            {
                return;
            }

            filter.IsVisible = IsFilter = false;
            IsBusy = true;
            SetAIText("Provjera zahtjeva...");

            await Task.Delay(10);
            string isEchoSolnevan = await App.Solnevan.EchoSolnevan();

            // EchoSolnevan reports "Connection" or "Error" on failure, and null or empty when the
            // communicator is unreachable. Any other reply counts as success.
            if (isEchoSolnevan == "Connection")
            {
                IsBusy = false;
                await DisplayAlert("Upozorenje", $"Provjerite Internet vezu i pokušajte ponovno.", "OK");
                return;
            }

            if (isEchoSolnevan == "Error")
            {
                IsBusy = false;
                await DisplayAlert("Upozorenje", $"Došlo je do greške kod spajanja na Socket Server. Provjerite Internet vezu i pokušajte ponovno.", "OK");
                return;
            }

            if (string.IsNullOrEmpty(isEchoSolnevan))
            {
                IsBusy = false;
                await DisplayAlert("Napomena", $"BRIRIVIK Komunikator nije dostupan u ovom trenutku. Provjerite njegov status i pokušajte ponovno.", "OK");
                return;
            }

            // Passing false skips the cache-date check, so a manual refresh always regenerates the
            // report on the server.
            await GenReport(false);
        }
        #endregion
    }
}
