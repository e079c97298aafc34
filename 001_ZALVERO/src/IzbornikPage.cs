/*
 * Builds the main menu page: a header showing the active profile and a 2x4 grid of module buttons,
 * with a full-size overlay stacked on top. Each button handler runs the same gate,
 * SystemAndDataCheck, which checks system permissions, that a profile is selected, that the page
 * is the only one on the navigation stack, and the profile credentials. Most handlers then check
 * an access right through SolnevanHelper and load settings with UcitajWandPostavke, which copies
 * them into static App fields, before pushing the module page. The static NaslovSlimLabel is
 * shared across instances, so whichever menu page was built last owns the label that
 * UpdateProfilLabel writes to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZALVERO.Helpers;
using ZALVERO.Interfaces;
using ZALVERO.Models;
using ZALVERO.Models.Db;
using ZALVERO.Pages;
using ZALVERO.Shared.Constants;
using ZALVERO.Views.Info;
using ZALVERO.Views.NaloziZaSlaganje;
using ZALVERO.Views.Povrati;
using ZALVERO.Views.PripremePrimki;
using Xamarin.Forms;

namespace ZALVERO
{
    public class IzbornikPage : ContentPage
    {
        /// <summary>
        /// Static, so each new IzbornikPage replaces it; it stays null until the first page is
        /// constructed.
        /// </summary>
        public static Label NaslovSlimLabel { get; set; }

        /// <summary>
        /// Lets other pages refresh the header after a profile changes. It must be called only
        /// after a page exists, because a null label throws here and again in the catch block. Both
        /// Ime and Prezime must be non-empty to show the full name; otherwise Login is used. For
        /// example, Naziv "Shop", Ime "Ana", Prezime "" gives "Shop (login)". A null argument
        /// clears the label.
        /// </summary>
        public static void UpdateProfilLabel(Profil _profil = null)
        {
            try
            {
                if (_profil != null)
                {
                    if (!string.IsNullOrEmpty(_profil.Ime) && !string.IsNullOrEmpty(_profil.Prezime))
                    {
                        NaslovSlimLabel.Text = _profil.Naziv + " (" + _profil.Ime + " " + _profil.Prezime + ")";
                    }
                    else
                    {
                        NaslovSlimLabel.Text = _profil.Naziv + " (" + _profil.Login + ")";
                    }
                }
                else
                    NaslovSlimLabel.Text = "";
            }
            catch (Exception ex)
            {
                NaslovSlimLabel.Text = "Greška: " + ex.Message;
            }
        }

        public IzbornikPage()
        {
            this.Title = "Izbornik";
            BackgroundColor = Color.FromHex("fff");

            // The label has to be created before SetProfilLabelName writes its text and before
            // InitializePage places it in the header grid.
            NaslovSlimLabel = new Label
            {
                FontSize = 16,
                TextColor = ColorZALVERO.Primary,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            // This fills the label from App.CurrentProfil, not from an argument, so the header
            // reflects the stored active profile when the page is built.
            SetProfilLabelName();

            InitializePage();
        }

        private void InitializePage()
        {
            // When this page is the only one on the stack, the settings item opens the profile
            // page. Otherwise it replaces the whole main page with a fresh menu and pops the old
            // stack to its root, so that a deeper page never opens settings on top of itself.
            ToolbarItems.Add(new ToolbarItem("Postavke", "postavke",
                async () =>
                {
                    // Ignores taps while a handler has marked the page busy, so settings cannot
                    // open over a module that is still loading.
                    if (IsBusy)
                        return;

                    if (Navigation.NavigationStack.Count == 1)
                    {
                        await Navigation.PushAsync(new ProfilPage(), true);
                    }
                    else
                    {
                        NavigationPage master = new NavigationPage(new IzbornikPage())
                        {
                            BarBackgroundColor = ColorZALVERO.Primary,
                            BarTextColor = Color.FromHex("fff")
                        };

                        Application.Current.MainPage = master;

                        await Navigation.PopToRootAsync();
                    }
                }, ToolbarItemOrder.Primary, 0));

            // The exit item is left out on iOS. On other platforms it asks for confirmation, then
            // closes the app through the IMessage service.
            if (!App.IsiOS)
            {
                ToolbarItems.Add(new ToolbarItem("Izlaz", "exit", async () =>
                    {
                        if (await DisplayAlert("Izlaz", "Želite li se odjaviti iz aplikacije?", "DA", "NE"))
                            DependencyService.Get<IMessage>().CloseApp();
                    }, ToolbarItemOrder.Primary, 1));
            }

            var lbl_info = new Label
            {
                Text = "Profil: ",
                FontSize = 16,
                TextColor = ColorZALVERO.Primary,
                FontAttributes = FontAttributes.Bold
            };

            // Auto width for the "Profil: " caption and star width for the name, so a long profile
            // name gets the remaining space and is cut at the tail.
            var grid_info = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                },
                Margin = new Thickness(10.0, 5.0, 10.0, 0.0)
            };

            grid_info.Children.Add(lbl_info);
            grid_info.Children.Add(NaslovSlimLabel, 1, 0);


            var btn_Narudzba = ViewHelper.CreateMainMenuButton("dokumenti", "Narudžba", 15);
            btn_Narudzba.Clicked += ButtonNarudzba_Clicked;

            var btn_Inventura = ViewHelper.CreateMainMenuButton("inventura", "Inventura", 15);
            btn_Inventura.Clicked += ButtonInventura_Clicked;

            var btn_Manager = ViewHelper.CreateMainMenuButton("finance", "Manager", 15);
            btn_Manager.Clicked += ButtonManager_Clicked;

            var btn_POS = ViewHelper.CreateMainMenuButton("pos", "POS", 15);
            btn_POS.Clicked += ButtonPOS_Clicked;

            var btn_Nalozi = ViewHelper.CreateMainMenuButton("naloziSlaganje", "Nalog za slaganje", 15);
            btn_Nalozi.Clicked += ButtonNalozi_Clicked;

            var btn_Info = ViewHelper.CreateMainMenuButton("info_outline", "Provjera artikla", 15);
            btn_Info.Clicked += ButtonInfo_Clicked;

            var btn_PRP = ViewHelper.CreateMainMenuButton("priprema_primke", "Priprema primke", 15);
            btn_PRP.Clicked += ButtonPRP_Clicked;

            var btn_Povrat = ViewHelper.CreateMainMenuButton("povrat", "Povrati", 15);
            btn_Povrat.Clicked += ButtonPovrat_Clicked;

            // Four star-height rows and two star-width columns share the available space equally,
            // giving each of the eight buttons one cell. Cells are added as (column, row).
            var grid_buttonsNaLeftContainer = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width =  GridLength.Star },
                    new ColumnDefinition { Width =  GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height =  GridLength.Star },
                    new RowDefinition { Height =  GridLength.Star },
                    new RowDefinition { Height =  GridLength.Star },
                    new RowDefinition { Height =  GridLength.Star }
                },
            };

            grid_buttonsNaLeftContainer.Children.Add(btn_Narudzba, 0, 0);
            grid_buttonsNaLeftContainer.Children.Add(btn_POS, 1, 0);

            grid_buttonsNaLeftContainer.Children.Add(btn_PRP, 0, 1);
            grid_buttonsNaLeftContainer.Children.Add(btn_Nalozi, 1, 1);

            grid_buttonsNaLeftContainer.Children.Add(btn_Povrat, 0, 2);
            grid_buttonsNaLeftContainer.Children.Add(btn_Inventura, 1, 2);

            grid_buttonsNaLeftContainer.Children.Add(btn_Info, 0, 3);
            grid_buttonsNaLeftContainer.Children.Add(btn_Manager, 1, 3);

            var left_container = new StackLayout
            {
                Margin = new Thickness(10.0, 0.0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { grid_buttonsNaLeftContainer },
            };

            // The scroll view keeps the buttons reachable on small screens, while the header and
            // footer stay outside it.
            var sv = new ScrollView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = left_container
            };

            var mainContainer = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Children = { grid_info, sv, ViewHelper.MainFooter() }
            };


            // The overlay receives this page and is added to the layout after the main content, so
            // it is drawn above the menu.
            var slObrada = ViewHelper.ObradaAI("Molimo pričekajte...", this);

            var mainLayout = new AbsoluteLayout();
            // The bounds (0, 0, 1, 1) with AbsoluteLayoutFlags.All are proportional, so both
            // children cover the full layout.
            mainLayout.Children.Add(mainContainer, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            mainLayout.Children.Add(slObrada, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            Content = mainLayout;
        }

        /// <summary>
        /// Uses the default "web" profile check. IsBusy is set before the check, unlike the wand
        /// modules, which set it only after their check passes.
        /// </summary>
        private async void ButtonNarudzba_Clicked(object sender, EventArgs e)
        {
            IsBusy = true;

            // The short delay yields to the UI loop so the busy state can be shown before the
            // checks start.
            await Task.Delay(10);

            if (await SystemAndDataCheck())
            {
                await Navigation.PushAsync(new IzborPartneraPage(), true);
            }

            IsBusy = false;
        }

        /// <summary>
        /// Also uses the "web" check. The warehouse selection page is pushed whether or not the
        /// settings loaded; on failure, IsBusy is only cleared early.
        /// </summary>
        private async void ButtonInventura_Clicked(object sender, EventArgs e)
        {
            IsBusy = true;

            await Task.Delay(10);

            if (await SystemAndDataCheck())
            {
                if (!await UcitajWandPostavke())
                {
                    IsBusy = false;
                    await Task.Delay(10);
                }

                await Navigation.PushAsync(new IzborSkladistaPage(), true);
            }

            IsBusy = false;
        }

        /// <summary>
        /// There is no try/catch here, so an exception from loading settings or navigating is not
        /// turned into an alert, and IsBusy would not be reset.
        /// </summary>
        private async void ButtonManager_Clicked(object sender, EventArgs e)
        {
            if (await SystemAndDataCheck("wand"))
            {
                IsBusy = true;

                await Task.Delay(10);

                if (await UcitajWandPostavke())
                {
                    await Navigation.PushAsync(new ManagerPage(), true);
                }

                IsBusy = false;
            }
        }

        /// <summary>
        /// Requires the "wand" credentials and the POS access right. The results of loading
        /// settings and of the version message are not used, so the POS page opens either way once
        /// the right is granted.
        /// </summary>
        private async void ButtonPOS_Clicked(object sender, EventArgs e)
        {
            if (await SystemAndDataCheck("wand"))
            {
                try
                {
                    IsBusy = true;

                    await Task.Delay(10);

                    // Returns false when the profile lacks the requested right; the page is then
                    // left without navigating.
                    var pravoPristupa = await SolnevanHelper.ProvjeriPravaPristupa(this, TypeOfZahtjev.PosaljiPOS, TypeOfPravo.Default);

                    if (pravoPristupa)
                    {
                        await UcitajWandPostavke();

                        await WandVersion.ShowMessageIfOldVersion(this, WandVersion.PrikazMPCijena);

                        await Navigation.PushAsync(new PosPage(), true);
                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert("POS Exception", ex.ToString(), "OK");
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Only the access right is checked here; settings are not loaded before the orders page
        /// opens.
        /// </summary>
        private async void ButtonNalozi_Clicked(object sender, EventArgs e)
        {
            if (await SystemAndDataCheck("wand"))
            {
                try
                {
                    IsBusy = true;

                    await Task.Delay(10);

                    var pravoPristupa = await SolnevanHelper.ProvjeriPravaPristupa(this, TypeOfZahtjev.DohvatiNalogeZaSlaganje, TypeOfPravo.Default);

                    if (pravoPristupa)
                    {
                        await Navigation.PushAsync(new MojiNaloziView(), true);
                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Greška: ButtonNalozi_Clicked", string.Format("Došlo je do greške. Molimo pokušajte ponovno.\n\n{0}", ex), "OK");
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Follows the same sequence as POS, but with the goods-info request type; the view is
        /// given its title text.
        /// </summary>
        private async void ButtonInfo_Clicked(object sender, EventArgs e)
        {
            if (await SystemAndDataCheck("wand"))
            {
                try
                {
                    IsBusy = true;

                    await Task.Delay(10);

                    var pravoPristupa = await SolnevanHelper.ProvjeriPravaPristupa(this, TypeOfZahtjev.DohvatInfoRobe, TypeOfPravo.Default);

                    if (pravoPristupa)
                    {
                        await UcitajWandPostavke();

                        await WandVersion.ShowMessageIfOldVersion(this, WandVersion.PrikazMPCijena);

                        await Navigation.PushAsync(new InfoRobaView("Informacije o artiklu"), true);

                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Greška: ButtonInfo_Clicked", string.Format("Došlo je do greške. Molimo pokušajte ponovno.\n\n{0}", ex), "OK");
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Unlike POS and Info, navigation depends on the version check: the page opens only if
        /// ShowMessageIfOldVersion returns true for the PripremaPrimke feature.
        /// </summary>
        private async void ButtonPRP_Clicked(object sender, EventArgs e)
        {
            if (await SystemAndDataCheck("wand"))
            {
                try
                {
                    IsBusy = true;

                    await Task.Delay(10);

                    var pravoPristupa = await SolnevanHelper.ProvjeriPravaPristupa(this, TypeOfZahtjev.DohvatPRP, TypeOfPravo.Default);

                    if (pravoPristupa)
                    {
                        await UcitajWandPostavke();

                        // SHOW WARNING WHEN VERSION IS OLD
                        if (await WandVersion.ShowMessageIfOldVersion(this, WandVersion.PripremaPrimke))
                        {
                            await Navigation.PushAsync(new MojePripremePrimkiView(), true);
                        }
                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Greška: ButtonPRP_Clicked", string.Format("Došlo je do greške. Molimo pokušajte ponovno.\n\n{0}", ex), "OK");
                }
                finally
                {
                    IsBusy = false;
                }
            }

        }

        /// <summary>
        /// Here the order differs: settings must load first, then the version check must pass, and
        /// only then are the two rights checked. The last argument, false, is passed to
        /// ProvjeriPravaPristupa for both right checks, unlike the other handlers.
        /// </summary>
        private async void ButtonPovrat_Clicked(object sender, EventArgs e)
        {
            if (await SystemAndDataCheck("wand"))
            {
                try
                {
                    IsBusy = true;

                    await Task.Delay(10);

                    var ucitano = await UcitajWandPostavke();

                    if (ucitano)
                    {
                        // SHOW WARNING WHEN VERSION IS OLD
                        if (await WandVersion.ShowMessageIfOldVersion(this, WandVersion.Povrati))
                        {
                            var Pravo_STO = await SolnevanHelper.ProvjeriPravaPristupa(this, TypeOfZahtjev.Default, TypeOfPravo.STO, false);
                            var Pravo_KOU = await SolnevanHelper.ProvjeriPravaPristupa(this, TypeOfZahtjev.Default, TypeOfPravo.KOU, false);

                            // Either right is enough to enter. Both flags are passed on so the
                            // returns view can know which kinds the user may handle.
                            if (Pravo_STO || Pravo_KOU)
                            {
                                await Navigation.PushAsync(new MojiPovratiView(Pravo_STO, Pravo_KOU), true);
                            }
                            else
                            {
                                // Lists the two rights codes the user needs and names the login
                                // that lacks them.
                                await DisplayAlert("Napomena", "4D Wand korisnik '" + App.CurrentProfil.Login + "' nema adekvatna prava pristupa za modul Povrat.\n\n"
                                                                + string.Format("[{0}] DOK: Povrat od kupca\n", 1059)
                                                                + string.Format("[{0}] DOK: Povrat izdatnice na komisiju\n\n", 1068)
                                                                + "Uključite pravo ili prava pristupa kako biste omogućili ulazak u željeni modul.", "OK");
                            }

                        }
                    }

                }
                catch (Exception ex)
                {
                    await DisplayAlert("Greška: ButtonPovrat_Clicked", string.Format("Došlo je do greške. Molimo pokušajte ponovno.\n\n{0}", ex), "OK");
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Returning true consumes the back press, so the root menu is never popped. The
        /// confirmation dialog is started on the main thread because this override is synchronous
        /// and cannot await it.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (await DisplayAlert("Izlaz", "Želite li se odjaviti iz aplikacije?", "DA", "NE"))
                    DependencyService.Get<IMessage>().CloseApp();
            });

            return true;
        }

        /// <summary>
        /// Reloads the current profile before reading it. An AktivniProfil key of -1 or lower means
        /// no profile is active, and the label is then cleared. The name check runs on Ime +
        /// Prezime joined together, so one non-blank part is enough. For example, Ime "Ana" with an
        /// empty Prezime shows "Naziv (Ana )", where UpdateProfilLabel would show the login.
        /// </summary>
        private void SetProfilLabelName()
        {
            try
            {
                App.CurrentProfil.UpdateToCurrentProfil();

                if (KeyValueHelper.GetIntByKey(TypeOfKey.AktivniProfil) > -1)
                {
                    if (!string.IsNullOrWhiteSpace(App.CurrentProfil.Ime + App.CurrentProfil.Prezime))
                    {
                        NaslovSlimLabel.Text = App.CurrentProfil.Naziv + " (" + App.CurrentProfil.Ime + " " + App.CurrentProfil.Prezime + ")";
                    }
                    else
                    {
                        NaslovSlimLabel.Text = App.CurrentProfil.Naziv + " (" + App.CurrentProfil.Login + ")";
                    }
                }
                else
                    NaslovSlimLabel.Text = "";
            }
            catch (Exception ex)
            {
                NaslovSlimLabel.Text = "Greška: " + "SetProfilLabelName" + ex.Message;
            }
        }

        /// <summary>
        /// Requests these four settings keys and copies the result into static App fields used by
        /// later pages. A null result still overwrites those fields with defaults: Novac null,
        /// WandVerzija 0, an empty serial list, and InventuraPrikazZalihe false. The method returns
        /// true only when settings were received.
        /// </summary>
        private async Task<bool> UcitajWandPostavke()
        {
            // HELPER METHOD FOR CHECKING WAND SETTINGS
            var listaPostavkiWand = new List<string>() { "novac", "verzija", "obavezanunosserijskih", "inventura_prikaz_zalihe" };

            var postavke = await SolnevanHelper.ProvjeraWandPostavki(this, listaPostavkiWand);

            App.Novac = postavke?.Novac;
            App.WandVerzija = postavke?.Verzija ?? 0;
            App.ObavezanUnosSerijskih = postavke?.ObavezanUnosSerijskih ?? Enumerable.Empty<string>();
            App.InventuraPrikazZalihe = postavke?.InventuraPrikazZalihe ?? false;

            return postavke != null;
        }

        /// <summary>
        /// The checks run in a fixed order and stop at the first failure: system permissions, then
        /// a selected profile, then the navigation stack, then the credentials for korisnikType.
        /// "web" needs Ime, Prezime and WebSifra; "wand" needs Login and WandSifra. Any other value
        /// skips the credential check and passes.
        /// </summary>
        private async Task<bool> SystemAndDataCheck(string korisnikType = "web")
        {
            //SISTEMSKA PRAVA
            if (!DependencyService.Get<IPermissions>().CheckAll()) return false;

            //PROVJERA ODABRANOG PROFILA
            if (KeyValueHelper.GetIntByKey(TypeOfKey.AktivniProfil) == -1)
            {
                // A stored AktivniProfil of -1 means no working profile has been chosen yet.
                await DisplayAlert("Upozorenje", "Za nastavak rada potrebno je u odabrati radni profil.\n\nU postavkama 4D " +
                        "Wand ZALVERO možete kreirati i odabrati radni profil.", "OK");

                return false;
            }

            //RESET NA INICIJALNU STRANICU
            if (Navigation.NavigationStack.Count != 1)
            {
                // When the menu is not alone on the stack, the app is rebuilt around a fresh menu
                // and the method returns false. The tap that triggered this reset does not open
                // its module, so the user has to tap again on the new menu.
                NavigationPage master = new NavigationPage(new IzbornikPage())
                {
                    BarBackgroundColor = ColorZALVERO.Primary,
                    BarTextColor = Color.FromHex("fff")
                };

                Application.Current.MainPage = master;

                await Navigation.PopToRootAsync();

                return false;
            }

            //PROVJERA PROFILA
            switch (korisnikType)
            {
                case "web":
                    {
                        if (string.IsNullOrEmpty(App.CurrentProfil.Ime)
                            || string.IsNullOrEmpty(App.CurrentProfil.Prezime)
                            || string.IsNullOrEmpty(App.CurrentProfil.WebSifra))
                        {
                            await DisplayAlert("Upozorenje", "Za nastavak je potrebno popuniti podatke \"Web Korisnik\" u postavkama profila." +
                                "\n(Ime, Prezime i Web Šifra)", "OK");

                            return false;
                        }

                        break;
                    }
                case "wand":
                    {
                        if (string.IsNullOrEmpty(App.CurrentProfil.Login)
                            || string.IsNullOrEmpty(App.CurrentProfil.WandSifra))
                        {
                            await DisplayAlert("Upozorenje", "Unesite potrebne podatke (4D Wand Korisnik i Šifra) u postavkama profila za nastavak.", "OK");

                            return false;
                        }

                        break;
                    }
                // Unknown profile types get no credential check and fall through to success.
                default: break;
            }

            return true;
        }
    }
}
