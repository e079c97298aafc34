/*
 * Shows account balances for the active profile as a scrollable list of framed cards, with a
 * header for switching profile and a footer stating when the data was generated. The constructor
 * creates the controls and loads the current profile and the full profile list, then
 * InitalizeContent builds the layout and renders the balance snapshot passed in. A profile change
 * in the picker and the toolbar Refresh button both go through ReloadKontaAsync, which fetches a
 * new snapshot and rebuilds the cards with NapuniKonta. CurrentProfil and SviProfili are shared by
 * setup and the picker handler, which treats a picker index as a position in SviProfili.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using ZALVERO.Helpers;
using ZALVERO.Interfaces;
using ZALVERO.Models.Db;
using ZALVERO.Models.Manager;
using ZALVERO.Shared.Constants;
using Xamarin.Forms;

namespace ZALVERO.Pages
{
    public class KontaPage : ContentPage
    {
        Picker _profilPicker;
        Label _profilLabel;

        Label infoLabel;

        StackLayout stackKonta;

        private Profil CurrentProfil { get; set; }

        private List<Profil> SviProfili { get; set; }

        public KontaPage(StanjeRacuna stanje)
        {
            // The picker stays invisible and is opened by calling Focus when the header caption or
            // profile name is tapped, so the visible label acts as its trigger.
            _profilPicker = new Picker
            {
                Title = "Izbor profila",
                IsVisible = false
            };

            // Footer text is set by NapuniKonta: the cache date, time and active year, or
            // placeholder dashes when there is no data.
            infoLabel = new Label
            {
                FontSize = 14,
                TextColor = Color.FromHex("666666"),
                Margin = new Thickness(10, -2, 10, 2),
                VerticalOptions = LayoutOptions.End
            };

            _profilLabel = new Label
            {
                TextColor = ColorZALVERO.Primary,
                FontSize = 16,
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                Padding = 2
            };

            stackKonta = new StackLayout();

            // Both must be loaded before InitalizeContent, which reads CurrentProfil.Id and Naziv
            // and indexes SviProfili.
            CurrentProfil = ProfilHelper.GetCurrentProfil();
            SviProfili = DependencyService.Get<IFileHelper>().SelectAllProfil();

            InitalizeContent(stanje);
        }

        private void InitalizeContent(StanjeRacuna _stanje)
        {
            Title = "Stanje Računa";
            BackgroundColor = Color.FromHex("ffffff");

            // Picker items are the profile names in SviProfili order, so a selected index maps
            // straight to a Profil in that list; FindIndex gives -1 if the current profile's Id is
            // not in the list, leaving nothing selected.
            _profilPicker.ItemsSource = SviProfili.Select(x => x.Naziv).ToList();
            _profilPicker.SelectedIndex = SviProfili.FindIndex(x => x.Id == CurrentProfil.Id);
            _profilPicker.Unfocused += _profilPicker_Unfocused;

            _profilLabel.Text = CurrentProfil.Naziv;

            NapuniKonta(_stanje);

            var scroll = new ScrollView { VerticalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(0, 0), Content = stackKonta };

            var spajalica = new Label
            {
                Text = "Profil:",
                TextColor = Color.FromHex("333"),
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            // One recognizer is shared by the "Profil:" caption and the profile name label, so
            // tapping either opens the picker.
            var spajalicaTapped = new TapGestureRecognizer();
            spajalicaTapped.Tapped += (s, e) =>
            {
                _profilPicker.Focus();
            };
            spajalica.GestureRecognizers.Add(spajalicaTapped);
            _profilLabel.GestureRecognizers.Add(spajalicaTapped);

            var linija = new BoxView { BackgroundColor = ColorZALVERO.Primary, HeightRequest = 1.5, Margin = 0, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.EndAndExpand };

            var grid = new Grid
            {
                Padding = new Thickness(10, 8, 10, 5),
                ColumnDefinitions = {
                    new ColumnDefinition{ Width = GridLength.Star },
                    new ColumnDefinition{ Width = GridLength.Auto }
                },
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto } }
            };

            grid.Children.Add(spajalica, 0, 0);
            grid.Children.Add(_profilLabel, 1, 0);
            // The line shares the profile name's cell and is aligned to the bottom, so it draws as
            // an underline beneath the name.
            grid.Children.Add(linija, 1, 0);

            // The extra 20 units of bottom padding apply only on iOS when App.ScreenSize is above
            // 800.
            var content = new StackLayout { Padding = App.IsiOS && App.ScreenSize > 800 ? new Thickness(0, 0, 0, 20) : new Thickness(0, 0), Orientation = StackOrientation.Vertical, Children = { _profilPicker, grid, scroll, infoLabel } };

            var layout = new AbsoluteLayout();
            layout.Children.Add(content, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            // The ViewHelper.ObradaAI view is added after the content and sized to the whole page,
            // so it sits on top of it.
            layout.Children.Add(ViewHelper.ObradaAI("Dohvaćam podatke...", this, "446e9b", "fff"), new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            Content = layout;

            ToolbarItems.Add(new ToolbarItem("Refresh", "refresh", async () => await ReloadKontaAsync(), ToolbarItemOrder.Primary, 1));
        }

        /// <summary>
        /// Runs when the picker closes rather than on every selection change, so one reload follows
        /// the user's final choice.
        /// </summary>
        async void _profilPicker_Unfocused(object sender, FocusEventArgs e)
        {
            var selectedIndex = ((Picker)sender).SelectedIndex;

            // Returns when nothing is selected (-1) or the chosen index is the profile already
            // active, so opening and closing the picker without a change does not reload.
            if (selectedIndex < 0 || selectedIndex == SviProfili.FindIndex(x => x.Id == CurrentProfil.Id))
                return;

            var noviProfil = SviProfili?[selectedIndex];
            // The active profile and header label are updated before the reload starts.
            ProfilHelper.UpdateActiveProfilByIndex(selectedIndex, noviProfil);
            CurrentProfil = noviProfil;
            _profilLabel.Text = noviProfil.Naziv;

            await ReloadKontaAsync();
        }

        private async Task ReloadKontaAsync()
        {
            // A second Refresh tap or profile change while a fetch is running is ignored, not
            // queued.
            if (IsBusy) return;
            IsBusy = true;

            await Task.Delay(10);

            var stanje = await SolnevanHelper.DohvatStanjaRacuna(this);

            // A null snapshot is still passed on, so the old cards are cleared and the footer
            // shows placeholders.
            NapuniKonta(stanje);

            IsBusy = false;
        }

        private void NapuniKonta(StanjeRacuna stanje)
        {
            // Clearing first lets this method run on every reload without stacking duplicate
            // cards.
            if (stackKonta.Children.Any())
                stackKonta.Children.Clear();

            if (stanje == null)
            {
                infoLabel.Text = "Generirano: -.-.-  -:-:- u -";
                return;
            }

            infoLabel.Text = $"Generirano: {stanje.Info.DateCached} {stanje.Info.TimeCached} u {stanje.Info.ActiveYear}";

            foreach (var item in stanje.Konta)
            {
                // Vrsta 2 counts credit minus debit, others debit minus credit: Dug 1500 and Pot
                // 400 give 1100 for Vrsta 1 and -1100 for Vrsta 2, shown in hr-HR N2 as "1.100,00"
                // or "-1.100,00" plus App.Novac; only a positive saldo gets the Success colour,
                // zero and negative get Alert.
                var saldo = item.Vrsta == 2 ? item.Pot - item.Dug : item.Dug - item.Pot;
                item.Saldo = $"{saldo.ToString("N2", new CultureInfo("hr-HR"))} {App.Novac}";
                var frame = new Frame
                {
                    Margin = new Thickness(10, 5, 10, 0),
                    BackgroundColor = ColorZALVERO.Primary,
                    BorderColor = ColorZALVERO.Primary,
                    Padding = new Thickness(1),
                    Content = new StackLayout
                    {
                        Orientation = StackOrientation.Vertical,
                        BackgroundColor = Color.FromHex("fff"),
                        Padding = new Thickness(5),
                        Margin = new Thickness(5, 2, 2, 2),
                        Spacing = 0,
                        Children = {
                            new Label
                            {
                                Text = item.Naziv,
                                HorizontalOptions = LayoutOptions.StartAndExpand,
                                TextColor = ColorZALVERO.Primary,
                                FontSize = 20
                            },
                            new Label
                            {
                                Text = $"Konto: {item.Konto}",
                                HorizontalOptions = LayoutOptions.StartAndExpand,
                                TextColor = Color.FromHex("666666"),
                                FontSize = 16
                            },
                            new Label
                            {
                                Text = item.Saldo,
                                HorizontalOptions = LayoutOptions.EndAndExpand,
                                TextColor = saldo > 0 ? ColorZALVERO.Success : ColorZALVERO.Alert,
                                FontSize = 22
                            }
                        }
                    }
                };
                frame.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(arg =>
                    {
                    })
                });

                stackKonta.Children.Add(frame);
            }
        }
    }
}
