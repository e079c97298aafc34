/*
 * Edits one order file for the current partner and sends it. The constructor reads the file
 * through ISaveAndLoad, turns its rows into Kosara items, and holds them in an observable basket
 * bound to a ListView. It also builds the toolbar, the note editor, a five-button bottom bar and a
 * full-size overlay. Item taps, the add button and the scanner push views that receive this page,
 * and the static CurrentPage lets ContextParam remove a line from both the list and the file.
 * UcitajKosaru sends the order in a fixed sequence: article check, basket update, order call, file
 * move, then a Solnevan load request, writing a Status record for each outcome. Leaving the page
 * calls UpdateStatus to store Ready, Active or NoLoad, and IsBusy is the shared guard that stops
 * handlers from overlapping.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

using ZALVERO.Extensions;
using ZALVERO.Helpers;
using ZALVERO.Interfaces;
using ZALVERO.Models;
using ZALVERO.Models.Db;
using ZALVERO.Models.Dto;
using ZALVERO.Pages.History;
using ZALVERO.Shared.Constants;
using ZALVERO.ViewModels.Narudzba;
using ZALVERO.Views.General;
using ZALVERO.Views.Narudzba;
using ZALVERO.Views.Scanner;

namespace ZALVERO
{
    public class NarudzbaPage : ContentPage
    {
        /// <summary>
        /// Assigned only at the end of the constructor, when the back-button override is on under
        /// iOS; on other platforms it stays null.
        /// </summary>
        public Action CustomBackButtonAction { get; set; }

        #region Parametri stranice

        /// <summary>
        /// Trenutna stranica
        /// </summary>
        public static NarudzbaPage CurrentPage { get; set; }

        /// <summary>
        /// Collection koji djeluje kao kosara za narudzbu
        /// </summary>
        public ObservableCollection<Kosara> KosaraObservable { get; set; }

        /// <summary>
        /// Parametar koji cuva ID odabarane osobe
        /// </summary>
        public int CurrentOsobaID { get; set; }

        /// <summary>
        /// Parametar koji cuva ID odabranog partnera
        /// </summary>
        public int CurrentPartnerID { get; set; }

        /// <summary>
        /// Parametar koji cuva ime odabrane datoteke
        /// </summary>
        public string CurrentFile { get; set; }

        /// <summary>
        /// Objekt u kojem se cuvaju podaci iz Status tablice
        /// </summary>
        private Status StatusQuery { get; set; }

        /// <summary>
        /// Parametar koji oznacava postojanje vanjske napomene u datoteci
        /// </summary>
        private bool IsNote { get; set; }

        #endregion

        /// <summary>
        /// Lista u koju se ispisuju stavke narudzbe
        /// </summary>
        private readonly ListView _artikli = new ListView
        {
            SeparatorColor = ColorZALVERO.Primary,
            BackgroundColor = Color.FromHex("fff"),
            HasUnevenRows = true
        };

        /// <summary>
        /// Polje u koje se unosi Napomena
        /// </summary>
        private Editor _napomenaEditor;

        /// <summary>
        /// Trenutni partner iz App.Current.Properties
        /// </summary>
        public readonly string partner = App.Current.Properties["partner"].ToString();

        public NarudzbaPage(string osobaID, string partnerID, string filename)
        {
            // partner is a field initializer, so it is already read from
            // App.Current.Properties["partner"] before the constructor body runs; a missing key
            // throws while the page is being built.
            Title = partner;
            BackgroundColor = Color.FromHex("fff");

            #region Parametri

            // True only on iOS; together with the check near the end of the constructor, it
            // decides whether CustomBackButtonAction is created.
            EnableBackButtonOverride = App.IsiOS;

            // The static reference points to the most recently constructed page, and ContextParam
            // works on that instance.
            CurrentPage = this;

            // Non-numeric IDs fall back to 0, e.g. "abc" gives 0; a 0 in either ID makes
            // UpdateStatus return without writing anything.
            CurrentOsobaID = int.TryParse(osobaID, out var i) ? i : 0;
            CurrentPartnerID = int.TryParse(partnerID, out var k) ? k : 0;
            CurrentFile = filename;

            // Takes the first stored status for this person and partner pair, or null when there
            // is none, so later reads use StatusQuery?.
            StatusQuery = DependencyService.Get<IFileHelper>().SelectStatus(
                CurrentOsobaID, CurrentPartnerID)
                .FirstOrDefault();

            // True only when the stored note has non-whitespace text; it sets the editor's initial
            // visibility and the toggle button's label.
            IsNote = !string.IsNullOrWhiteSpace(StatusQuery?.Napomena);

            var fileContents = DependencyService.Get<ISaveAndLoad>().LoadText(partner, filename);
            // Splitting only on '\n' leaves a trailing '\r' on each row of a file with Windows
            // line endings; NapuniStavke receives the rows as they are.
            var rows = fileContents.Split('\n');

            // The ObservableCollection lets later Add, RemoveAt and element replacement refresh
            // the ListView without resetting ItemsSource.
            KosaraObservable = new ObservableCollection<Kosara>(DataHelper.NapuniStavke(rows));
            _artikli.ItemsSource = KosaraObservable;
            _artikli.ItemTemplate = new NarudzbeTemplateSelector();

            // Selection is cleared as soon as it happens, so rows never stay highlighted; opening
            // a row is handled by ItemTapped instead.
            _artikli.ItemSelected += (sender, e) => ((ListView)sender).SelectedItem = null;

            #endregion

            #region Gumbi i ste

            // Prefilled with the stored note and shown only when a note exists; UcitajKosaru sends
            // its Text and UpdateStatus stores it.
            _napomenaEditor = new Editor
            {
                Text = StatusQuery?.Napomena,
                TextColor = ColorZALVERO.Primary,
                BackgroundColor = Color.FromHex("ddd"),
                HeightRequest = 75,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = 10,
                IsVisible = IsNote
            };

            ToolbarItems.Add(new ToolbarItem("Pošalji", "send", async () =>
            {
                // While another operation holds IsBusy, the tap is ignored.
                if (IsBusy)
                    return;

                if (!KosaraObservable.Any())
                {
                    await DisplayAlert("Upozorenje", "Narudžba nema stavki koje je moguće poslati", "OK");
                    return;
                }

                // Connectivity is checked before any request is built; offline, nothing is sent
                // and the basket is left untouched.
                if (!DependencyService.Get<IMessage>().IsOnline())
                {
                    await DisplayAlert("Upozorenje", "Nema Internet veze.", "OK");
                    return;
                }

                // This tests the raw osobaID argument rather than CurrentOsobaID, so only the
                // exact string "0" takes the error branch; a value like "abc" reaches
                // UcitajKosaru.
                if (osobaID != "0")
                {
                    await UcitajKosaru();
                }
                else
                {
                    await DisplayAlert("Greška kod slanje narudžbe",
                         "ID partnera nije učitan. Potrebno je učitati listu partnera ponovno.", "OK");
                }
            }, ToolbarItemOrder.Primary, 2));

            ToolbarItems.Add(new ToolbarItem("History", "history", async () =>
            {
                if (IsBusy)
                    return;

                // History opens for the same partner, filtered to order documents.
                await Navigation.PushAsync(new HistoryPage(partner, TypeOfDoc.NARUDZBA), false);
            }, ToolbarItemOrder.Primary, 1));

            var napomenaButton = new Button { Text = "Prikaži napomenu dokumenta", TextColor = Color.Black };

            // Label starts in the state matching IsNote, so a page opened with a stored note
            // offers to hide it.
            if (IsNote)
                napomenaButton.Text = "Sakrij napomenu dokumenta";

            // This top toggle row is visible only on iOS; on every platform the bottom Napomena
            // button flips the same IsNote state.
            var gridNapomen = new Grid
            {
                ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star } },
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto } },
                BackgroundColor = Color.FromHex("ddd"),
                VerticalOptions = LayoutOptions.Center,
                IsVisible = App.IsiOS,
                Children =
                {
                    napomenaButton
                }
            };

            // Both branches flip IsNote and then copy it into the editor's visibility. Hiding
            // unfocuses the editor first, and showing focuses it.
            napomenaButton.Clicked += (a, b) =>
            {
                if (IsNote) // skrivanje
                {
                    _napomenaEditor.Unfocus();
                    IsNote = !IsNote;
                    napomenaButton.Text = "Prikaži napomenu dokumenta";
                    _napomenaEditor.IsVisible = IsNote;
                    return;
                }

                // prikaz
                _napomenaEditor.Focus();
                IsNote = !IsNote;
                napomenaButton.Text = "Sakrij napomenu dokumenta";
                _napomenaEditor.IsVisible = IsNote;
            };

            // Five equal star columns, one per bottom button. The minimum height is 55 when
            // App.ScreenSize is below 800, otherwise 70, and large iOS screens get 20 extra bottom
            // padding.
            var gridGumbi = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                },
                BackgroundColor = ColorZALVERO.Primary,
                MinimumHeightRequest = App.ScreenSize < 800 ? 55 : 70,
                Padding = App.IsiOS && App.ScreenSize > 800
                    ? new Thickness(2, 2, 2, 20)
                    : new Thickness(2),
                ColumnSpacing = 0
            };

            var multiButton = ViewHelper.CreateBottomMenuButton("more_horizontal", "Više");
            var napomenaBtn = ViewHelper.CreateBottomMenuButton("napomena", "Napomena");
            var checkButton = ViewHelper.CreateBottomMenuButton("renew", "Provjera");
            var multiScanBtn = ViewHelper.CreateBottomMenuButton("camera", "Scan");
            var addButton = ViewHelper.CreateBottomMenuButton("add", "Dodaj");

            // The buttons fill row 0, columns 0 to 4, in the order More, Note, Check, Scan, Add.
            gridGumbi.Children.Add(multiButton, 0, 0);
            gridGumbi.Children.Add(napomenaBtn, 1, 0);
            gridGumbi.Children.Add(checkButton, 2, 0);
            gridGumbi.Children.Add(multiScanBtn, 3, 0);
            gridGumbi.Children.Add(addButton, 4, 0);

            #endregion

            #region Layout

            var stackLayout = new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 0),
                Children =
                {
                    gridNapomen,
                    _napomenaEditor,
                    ViewHelper.HeaderDokumenta(),
                    _artikli,
                    gridGumbi
                }
            };

            // Both children fill the page through the proportional rectangle (0,0,1,1) with all
            // flags; the overlay is added second, so it sits above the content.
            var absoluteLayout = new AbsoluteLayout
            {
                Children =
                {
                    {
                        stackLayout, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All
                    },
                    {
                        ViewHelper.ObradaAI("Molimo pričekajte...", this, "446e9b", "fff"),
                        new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All
                    }
                }
            };

            #endregion

            Content = absoluteLayout;

            #region Handleri

            _artikli.ItemTapped += Artikli_ItemTappedAsync;

            // The sheet returns "Prekid" or null when dismissed; neither matches a case, so
            // nothing happens.
            multiButton.Clicked += async (a, b) =>
            {
                var selection = await DisplayActionSheet("Više...", "Prekid", null,
                    "Pregled spojenih stavki", "Izbriši dokument");

                switch (selection)
                {
                    case "Pregled spojenih stavki":
                        await Navigation.PushAsync(new MergeStavkeView(KosaraObservable));
                        break;
                    case "Izbriši dokument":
                        if (!await DisplayAlert("Brisanje dokumenta",
                            "Jeste li sigurni da želite izbrisati dokument?", "DA", "NE"))
                            break;
                        // Deleting resets the pair's status to Ready with an empty number and
                        // note, removes the file, then leaves the page.
                        DependencyService.Get<IFileHelper>()
                            .UpdateStatus(new Status(CurrentPartnerID, CurrentOsobaID,
                                "Ready", "", ""));
                        DependencyService.Get<ISaveAndLoad>()
                            .DeleteFile(partner, filename);
                        await Navigation.PopAsync();
                        break;
                }
            };

            // The same toggle as the iOS row button; it also updates napomenaButton's label, so
            // both controls stay consistent.
            napomenaBtn.Clicked += (a, b) =>
            {
                IsNote = !IsNote;
                _napomenaEditor.IsVisible = IsNote;

                // button shown
                if (IsNote)
                {
                    napomenaButton.Text = "Sakrij napomenu dokumenta";
                    _napomenaEditor.Focus();
                    return;
                }

                // button hidden
                _napomenaEditor.Unfocus();
                napomenaButton.Text = "Prikaži napomenu dokumenta";
            };

            addButton.Clicked += async (a, b) =>
            {
                if (IsBusy)
                    return;

                // IsBusy is raised, and the short delay yields before the push; PushAsync
                // completes once the new view is shown, so IsBusy drops while that view is still
                // open.
                IsBusy = true;
                await Task.Delay(10);

                // A null item opens the input view for a new line, while the tap handler passes
                // the tapped Kosara for editing.
                var viewModel = new StavkeNarudzbeViewModel(Navigation, this);
                await Navigation.PushAsync(new InputStavkeNarudzbeView(viewModel, null));

                IsBusy = false;
            };

            checkButton.Clicked += async (a, b) =>
            {
                // An empty basket or an operation already in progress returns immediately.
                if (!KosaraObservable.Any() || IsBusy) // ako je za pogledati odmah vratit prazno
                    return;

                if (!DependencyService.Get<IMessage>().IsOnline())
                {
                    // When offline, the Solnevan socket is closed before the warning is shown.
                    App.Solnevan.CloseSocket(); // prisilno zatvori konekciju
                    await DisplayAlert("Upozorenje", "Nema Internet veze.", "OK");
                    return;
                }

                IsBusy = true;
                await SolnevanHelper.ProvjeraListeArtikla(this);
                IsBusy = false;
            };

            multiScanBtn.Clicked += async (a, b) =>
            {
                // Two flips around the push disable the button while the scanner opens, then
                // restore its original state.
                multiScanBtn.IsEnabled = !multiScanBtn.IsEnabled;

                IsBusy = true;
                await Task.Delay(10);

                await Navigation.PushAsync(new NarudzbaScannerView(this), false);

                IsBusy = false;
                multiScanBtn.IsEnabled = !multiScanBtn.IsEnabled;
            };

            #endregion

            if (EnableBackButtonOverride && App.IsiOS)
            {
                // Ignored while busy. Otherwise the status is stored first, then this page, and in
                // one case more, is removed from the stack.
                CustomBackButtonAction = async () =>
                {
                    if (IsBusy)
                        return;

                    UpdateStatus();

                    try
                    {
                        // Examples: with 3 pages, a plain pop. With 5, the top page is removed and
                        // the count becomes 4, so there is no pop. With 4, the top is removed, the
                        // count becomes 3, and one more page is popped.
                        if (Navigation.NavigationStack.Count < 4)
                        {
                            await Navigation.PopAsync();
                            return;
                        }

                        Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 1]);

                        if (Navigation.NavigationStack.Count < 4)
                            await Navigation.PopAsync();
                    }
                    catch (Exception exc)
                    {
                        // The alert includes the stack count at the moment of failure, next to the
                        // exception message.
                        await DisplayAlert("Greška: PopAsync",
                            Navigation.NavigationStack.Count + "\n" + exc.Message, "OK");
                    }
                };
            }
        }

        #region OnBack

        public bool EnableBackButtonOverride
        {
            get => (bool)GetValue(EnableBackButtonOverrideProperty);
            set => SetValue(EnableBackButtonOverrideProperty, value);
        }

        /// <summary>
        /// A bindable property defaulting to false; the constructor sets it from App.IsiOS.
        /// </summary>
        public static readonly BindableProperty EnableBackButtonOverrideProperty =
           BindableProperty.Create("EnableBackButtonOverride", typeof(bool), typeof(NarudzbaPage), false);

        /// <summary>
        /// Returning true cancels the back navigation, so back is blocked while busy. UpdateStatus
        /// still runs before that result is returned.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                UpdateStatus();

                return IsBusy;
            }
            catch (Exception exc)
            {
                // The alert task is discarded, so the method returns IsBusy without waiting for
                // the dialog.
                _ = DisplayAlert("Neočekivana greška: OnBackButtonPressed", "NarudzbaPage:\n" + exc, "OK");
                return IsBusy;
            }
        }

        #endregion

        #region Metode

        /// <summary>
        /// Metoda koja odrađuje prikaz pregleda stavki prilikom odabira stavke za prikaz
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Artikli_ItemTappedAsync(object sender, ItemTappedEventArgs e)
        {
            if (IsBusy)
                return;

            // Same busy guard and short yield as the add button; IsBusy clears once the input view
            // has been pushed.
            IsBusy = true;
            await Task.Delay(10);

            // The tapped row's bound object, which is passed to the input view for editing.
            var stavka = (Kosara)e.Item;
            var viewModel = new StavkeNarudzbeViewModel(Navigation, this);

            await Navigation.PushAsync(new InputStavkeNarudzbeView(viewModel, stavka));

            IsBusy = false;
        }

        /// <summary>
        /// Async metoda koja šalje narudžbu na Tasktmanagera
        /// </summary>
        private async Task UcitajKosaru()
        {
            // Placeholder responses start with empty headers and are replaced only when a POST
            // returns. The catch block uses their headers to tell whether both server calls
            // answered.
            var resNarudzba = new HttpResponseMessage();
            var resKosara = new HttpResponseMessage();

            var tempObjekt = new System.Collections.Generic.List<Kosara>();

            // The file moved after sending is named by App.Current.Properties["fileName"], not by
            // CurrentFile.
            var fileName = App.Current.Properties["fileName"].ToString();
            int aktivniProfil = KeyValueHelper.GetIntByKey(TypeOfKey.AktivniProfil);
            // The stored active-profile number indexes the profile list, and that profile's
            // UrlAdresa is the base of all three endpoints.
            var profil = DependencyService.Get<IFileHelper>().SelectAllProfil()[aktivniProfil];
            // Example: with IDs 12 and 34 the path ends in
            // /Kosara/AzurirajKosaruMobileV1?osobaid=12&partnerid=34; the order URL takes the same
            // two query values.
            string azurirajKosaruURL = profil.UrlAdresa
                + $"/Kosara/AzurirajKosaruMobileV1?osobaid={CurrentOsobaID}&partnerid={CurrentPartnerID}";
            string provjeriKosaruURL = profil.UrlAdresa + "/Kosara/KosaraProvjeraMobile";
            string izvrsiNarudzbuURL = profil.UrlAdresa
                + $"/Narudzba/NarudzbaMobileV1?osobaid={CurrentOsobaID}&partnerid={CurrentPartnerID}";

            var question = await DisplayAlert("Slanje narudžbe",
                "Jeste li sigurni da želite nastaviti sa slanjem narudžbe?", "DA", "NE");
            // Declining returns before the try block, so no request is made and no usage is
            // reported.
            if (!question)
                return;

            // The editor loses focus before sending; its Text is read later as the order note.
            if (_napomenaEditor.IsFocused)
                _napomenaEditor.Unfocus();

            try
            {
                // priprema kolicina artikala za slanje na provjeru
                foreach (var i in KosaraObservable)
                {
                    var kos = new Kosara(i);
                    // Quantities are reformatted with "0.00#" and dots become commas, e.g. a
                    // formatted "2.50" is sent as "2,50". A FormatException here lands in the
                    // first catch, which reports an invalid line.
                    var doubleStr = DataHelper.ParseNumber(kos.Kolicina, "0.00#");
                    kos.Kolicina = doubleStr.Replace('.', ',');
                    // The formatted copies go only into tempObjekt, which both POSTs send;
                    // KosaraObservable itself is not changed in this loop.
                    tempObjekt.Add(kos);
                }

                // IsBusy is raised only after confirmation and formatting, and each exit below
                // lowers it again.
                IsBusy = true; // aktivno slanje narudzbe

                using (var httpClient = new HttpClient())
                {
                    // provjera liste artikala jel postoji u bazi
                    var res = await (await httpClient
                        .PostAsJsonAsync(provjeriKosaruURL, tempObjekt))
                        .Content.ReadAsAsync<System.Collections.Generic.List<string>>();

                    // With any unknown articles, the user chooses whether to go on; refusing ends
                    // the send with a short toast.
                    if (res.Any())
                    {
                        var question1 = await DisplayAlert("Nepoznati artikli", string.Join("\r\n", res.ToArray()) + "\r\nŽelite li nastaviti?", "DA", "NE");
                        if (!question1)
                        {
                            IsBusy = false;
                            DependencyService.Get<IMessage>().ShortAlert("Narudžba prekinuta.");
                            return;
                        }
                    }

                    // šalje kosaru na azuriranje
                    resKosara = await httpClient.PostAsJsonAsync(azurirajKosaruURL, tempObjekt);
                    // A failed basket update stops before the order call, so no order number
                    // exists yet.
                    if (!resKosara.IsSuccessStatusCode)
                    {
                        await DisplayAlert("Greška: KosaraNarudzba",
                            "Nije moguće poslati narudžbu.\n\nStatus: " + resKosara.StatusCode, "OK");
                        IsBusy = false;
                        return;
                    }

                    // šalje izvršavanje narudžbe i dobivanje broja dokumenta
                    resNarudzba = await httpClient.PostAsJsonAsync(izvrsiNarudzbuURL, new HashMessage(_napomenaEditor.Text));

                    if (!resNarudzba.IsSuccessStatusCode)
                    {
                        // The error body is read, but only the status code is shown.
                        await resNarudzba.Content.ReadAsStringAsync();
                        await DisplayAlert("Greška: UcitajNarudzbu",
                            "Nije moguće poslati narudžbu.\n\nStatus: " + resNarudzba.StatusCode, "OK");
                        IsBusy = false;
                        return;
                    }

                    // The body arrives as a JSON string, so quotes are stripped before use, e.g.
                    // "\"N-1\"" becomes N-1.
                    var contentNarudzba = await resNarudzba.Content.ReadAsStringAsync();

                    //ako je prazna tj nema broja dokumenta
                    if (string.IsNullOrWhiteSpace(contentNarudzba))
                    {
                        // With no number returned, the file is moved but keeps its current name;
                        // otherwise the number becomes the new file name.
                        DependencyService.Get<ISaveAndLoad>()
                            .MoveFileGlobal(TypeOfDoc.NARUDZBA, partner, fileName, fileName);
                    }
                    else
                    {
                        DependencyService.Get<ISaveAndLoad>()
                            .MoveFileGlobal(TypeOfDoc.NARUDZBA, partner, fileName,
                            contentNarudzba.Replace("\"", ""));
                    }

                    // EchoSolnevan vraca string.empty ako se dogodila greska u komunikaciji s solnevan pa se napravi status nepotpune narudzbe
                    if (string.IsNullOrEmpty(await App.Solnevan.EchoSolnevan()))
                    {
                        // An unreachable Solnevan leaves the order sent but not loaded: a NoLoad
                        // status with the order number is stored.
                        var status = new Status(CurrentPartnerID, CurrentOsobaID,
                            "NoLoad", contentNarudzba.Replace("\"", ""), "");

                        DependencyService.Get<IFileHelper>().UpdateStatus(status);

                        // ExitOnSolnevanError is queued on the main thread and not awaited, so IsBusy
                        // is cleared and the method returns before the alert and the page pop
                        // happen.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await ExitOnSolnevanError(contentNarudzba);
                        });
                        IsBusy = false;
                        return;
                    }

                    // Asks Solnevan to load the document, with a timeout argument of 50 and no
                    // report or payload.
                    var wsResult = await App.Solnevan.PosaljiZahtjev(
                        zahtjevID: TypeOfZahtjev.UcitajDokument,
                        poruka: "Ucitaj",
                        timeout: 50,
                        report: 0,
                        objPoruka: null,
                        aktivnoSkladiste: "",
                        posIni: "");

                    await Task.Delay(10);

                    // ako ne vrati nis in empty da nije poseban slucaj
                    if (String.IsNullOrEmpty(wsResult) || wsResult == "Error" || wsResult == "Open" || wsResult == "Log")
                    {
                        // ako se dogodilo da od solnevan-a nema odgovora postavlja se status kao NoLoad
                        var status = new Status(CurrentPartnerID, CurrentOsobaID,
                            "NoLoad", contentNarudzba.Replace("\"", ""), "");

                        DependencyService.Get<IFileHelper>().UpdateStatus(status);

                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await ExitOnSolnevanError(contentNarudzba);
                        });
                        IsBusy = false;
                        return;
                    }

                    // ako je sve odradilo u redu postavi se da je narudzba ready i postavi napomenu na  ""
                    var newStatus = new Status(CurrentPartnerID, CurrentOsobaID, "Ready", "", "");
                    DependencyService.Get<IFileHelper>().UpdateStatus(newStatus);

                    // The pop and the success toast are queued on the main thread; this method
                    // continues, lowers IsBusy and finishes at once.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.PopAsync(true);
                        DependencyService.Get<IMessage>().ShortAlert(
                            $"Narudžba za {partner} uspješno odrađena.");
                    });
                }

                IsBusy = false;
            }
            catch (FormatException)
            {
                IsBusy = false;
                await DisplayAlert("Upozorenje", "Na listi se nalazi neispravna stavka ili stavke." +
                    "\n\nProvjerite listu stavki te ispravite neispravne stavke za mogući nastavak dalje.", "OK");
            }
            catch (Exception exc)
            {
                IsBusy = false;
                // Both responses carrying headers means the order call was answered. The file is
                // then moved with MoveFile and the page closed; otherwise only a connection
                // warning is shown.
                if (resKosara.Headers.Any() && resNarudzba.Headers.Any())
                {
                    // Narudžba se poslala na TWS/TM ali je pukla Internet veza; datoteka će se prebaciti u Status OTPREMLJENO
                    DependencyService.Get<ISaveAndLoad>().MoveFile(partner, fileName);
                    await DisplayAlert("Upozorenje", "Dogodio se prekid veze, ali narudžba je poslana." +
                    $"\r\nProvjerite vezu za buduće narudžbe.\n\nOpis:\n{exc.Message}", "OK");
                    await Navigation.PopAsync(true);
                }
                else
                {
                    await DisplayAlert("Upozorenje", "Dogodio se prekid veze.\nMolimo provjerite Internet vezu!" +
                    $"\nOpis:\n{exc}", "OK");
                }
            }
            finally
            {
                // Runs after every path inside the try, including early returns and caught errors,
                // and reports one order usage for this person.
                await App.Taskmania.PrijavaUpotrebe(UpotrebaType.Narudzba, "ZALVERO - Slanje narudžbe", CurrentOsobaID).ConfigureAwait(false);
            }
        }
        /// <summary>
        /// Brisanje stavke s ekrana koja je skenirana
        /// </summary>
        /// <param name="kos">Stavka za brisanje</param>
        public static void ContextParam(Kosara kos)
        {
            // Acts on whichever page was constructed last, through the static CurrentPage.
            CurrentPage.ContextDelete(kos);
        }
        /// <summary>
        /// Brisanje elementa iz List<> gdje se nalazi trenutni partner
        /// </summary>
        /// <param name="stavka">Stavka za brisanje</param>
        private void ContextDelete(Kosara stavka)
        {
            try
            {
                // The basket position is found by matching the string Index of the passed item;
                // that position also addresses the row in the file.
                var index = KosaraObservable.IndexOf(KosaraObservable.FirstOrDefault(i => i.Index == stavka.Index));
                stavka.Kolicina = "0";

                // The file row at that position is replaced with the item carrying quantity "0",
                // then the entry is removed from the basket.
                DependencyService.Get<ISaveAndLoad>().FindAndReplaceV1(partner, CurrentFile, index, stavka);
                KosaraObservable.RemoveAt(index);

                // Later items are renumbered from 1, e.g. removing position 1 of 4 gives the
                // remaining items at positions 1 and 2 the Index values "2" and "3".
                for (int i = index; i < KosaraObservable.Count; i++)
                {
                    KosaraObservable[i].Index = (i + 1).ToString();
                    // Assigning an element to itself makes the ObservableCollection raise a
                    // replace notification, so the ListView redraws the row's new Index.
                    KosaraObservable[i] = KosaraObservable[i];

                }
            }
            catch (Exception exc)
            {
                // The alert is not awaited, so the method returns while the dialog is still
                // showing.
                DisplayAlert("Exc", exc.Message + "\n" + exc, "OK");
            }
        }

        /// <summary>
        /// Metoda koja šalje obavijest o Solnevan grešci na mail i poziva popup ažurnosti odrađenog slanja
        /// </summary>
        /// <param name="brojNar">Broj narudžbe koji je kreiran</param>
        private async Task ExitOnSolnevanError(string brojNar)
        {
            try
            {
                // Callers pass the raw response body, so quotes are removed here before the number
                // is used in the email and the alert.
                brojNar = brojNar.Replace("\"", string.Empty);

                // The error email goes out first, then the user sees the order number. The finally
                // block leaves the page even if the email or the alert throws.
                await EmailHelper.SendNotification(EmailHelper.GetErrorSolnevan(brojNar, "Narudžba"));

                await DisplayAlert("Upozorenje", "Narudžba nije učitana u 4D Wand iako je uspješno obrađena." +
                    $"\n\nGreška: Komunikator nije dostupan\n\nKomitent: {partner}\nBroj narudžbe: {brojNar}", "OK");
            }
            catch (Exception exc)
            {
                await DisplayAlert("Neočekivana greška",
                    $"Došlo je do neočekivane greške.\n\nOpis:\n{exc}", "OK");
            }
            finally
            {
                await Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Metoda koja radi scroll na zadnju napunjenu stavku u narudžbi
        /// </summary>
        public void ScrollToEndOfList()
        {
            try
            {
                // An empty basket yields null, and no scroll happens.
                var lastStavka = KosaraObservable.LastOrDefault();

                if (lastStavka != null)
                    _artikli.ScrollTo(lastStavka, ScrollToPosition.End, true);
            }
            catch (Exception exc)
            {
                // Shown without awaiting, like the other synchronous handlers' alerts.
                DisplayAlert("Greška: ScrollToEndOfList", $"Došlo je do greške. Pokušajte ponovno.\n\nOpis: {exc.Message}", "OK");
            }
        }

        /// <summary>
        /// Update statusa narudžbe na temelju napomene i stanja narudžbe
        /// </summary>
        private void UpdateStatus()
        {
            // prekid kod kreiranja nove napomene
            if (CurrentOsobaID == 0 || CurrentPartnerID == 0)
                return;

            Status newStatus;
            // True when the basket has no items.
            var emptyItemsCount = !KosaraObservable.Any(); // narudžba nema stavki
            var noNote = string.IsNullOrEmpty(_napomenaEditor.Text); // no napomena u dokumentu

            // Only an empty basket with an empty note can become Ready or keep NoLoad; any items
            // or any note text store Active along with the note.
            if (noNote && emptyItemsCount)
            {
                // statusvalue Ne mozes koristiti jer hoces provijeriti i da nebi dobio null
                if (StatusQuery?.StatusValue == "NoLoad")
                {
                    newStatus = new Status(CurrentPartnerID, CurrentOsobaID,
                        StatusQuery?.StatusValue, StatusQuery?.BrojNarudzbe, _napomenaEditor.Text);
                }
                else
                {
                    newStatus = new Status(CurrentPartnerID, CurrentOsobaID, "Ready", "", "");
                }
            }
            else
            {
                newStatus = new Status(CurrentPartnerID, CurrentOsobaID, "Active", "", _napomenaEditor.Text);
            }

            DependencyService.Get<IFileHelper>().UpdateStatus(newStatus);
        }
        #endregion
    }
}
