/*
 * Builds an inventory-count screen entirely in code for one warehouse file: saved lines are parsed
 * into an observable list, new lines come from a barcode scanner session or a separate input view,
 * and the whole list can be sent to a server. The constructor wires every view and handler. Each
 * Scan click rebuilds the scanner page and its entry form into fields that the OK, Cancel,
 * plus/minus and settings handlers later read. KosaraObservable mirrors the text file: it is
 * appended on OK and rewritten by position on delete. IsBusy gates re-entry across handlers.
 * Leaving the page writes a status record through UpdateStatusInventura, and sending does the same
 * through UcitajKosaru.
 */
using ZALVERO.Extensions;
using ZALVERO.Helpers;
using ZALVERO.Interfaces;
using ZALVERO.Models;
using ZALVERO.Models.Db;
using ZALVERO.Models.Dto;
using ZALVERO.Models.SolnevanJson;
using ZALVERO.Pages.History;
using ZALVERO.Shared.Constants;
using ZALVERO.Shared.Utils;
using ZALVERO.ViewModels.Inventura;
using ZALVERO.Views.General;
using ZALVERO.Views.Inventura;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;

namespace ZALVERO
{
    /// <summary>
    /// The static Current property points at the most recently constructed instance, so the list's
    /// context menu reaches a page without holding a reference to it.
    /// </summary>
    public class InventuraPage : ContentPage
    {
        /// <summary>
        /// These settings-panel views are created once here and reused by every scanner session,
        /// where each Scan click adds them to a newly built artiklLayout.
        /// </summary>
        private readonly Grid kolicinaLayout, targetLayout, autoProvjeraGrid;
        private readonly Button targetScanBtn, napomenaTopButton, multiScanBtn;
        private readonly Editor napomenaEditor;
        private readonly Entry defKolicina;
        private readonly StackLayout aiLayout;
        private readonly Switch targetBtnSwitch, autoProvjeraSwitch;
        private readonly AbsoluteLayout overlayLayoutProvjera;
        /// <summary>
        /// HasUnevenRows lets rows chosen by the template selector differ in height instead of
        /// sharing one fixed row height.
        /// </summary>
        private readonly ListView artikliListView = new ListView
        {
            SeparatorColor = ColorZALVERO.Primary,
            BackgroundColor = Color.FromHex("fff"),
            HasUnevenRows = true
        };

        // Početni konstruktor sa svim potrebnim parametrima
        public InventuraPage(int osobaID, string file, string skladiste)
        {
            // The warehouse name passed in is shown as the page title and is also stored in
            // CurrentSkladiste for file and server calls.
            Title = skladiste; // Postavljanje naslova stranice
            BackgroundColor = Color.FromHex("fff");
            // Current is static, so constructing a second InventuraPage redirects ContextParam
            // deletes to the newer page.
            Current = this; // Postavljanje vrijednosti za kontekstni izbornik

            // Postavljanje trenutnih vrijednosti
            CurrentSkladiste = skladiste;
            CurrentFile = file;
            CurrentOsobaID = osobaID;

            // On iOS devices, determine if back button should trigger CustomBackButtonAction
            // This has to be done early (read: before MyCustomAction is called by OS)
            EnableBackButtonOverride = App.IsiOS;

            // The first status record for this person and warehouse, or null when none exists;
            // every later read uses ?. so a missing record means no note and an empty editor.
            var statusTmp = DependencyService.Get<IFileHelper>().SelectStatusInv(CurrentOsobaID, CurrentSkladiste);
            StatusQuery = statusTmp?.FirstOrDefault();

            // Parsiranje stavki koje se nalaze unutar .txt datoteke
            IsNote = !string.IsNullOrWhiteSpace(StatusQuery?.Napomena);
            // ScanOnDemand defaults to false (continuous scanning), and DefaultKolicina falls back
            // to "1" when the key lookup returns null.
            ScanOnDemand = KeyValueHelper.GetBoolByKey(TypeOfKey.ScanOnDemand, false);
            DefaultKolicina = KeyValueHelper.GetValueByKey(TypeOfKey.DefaultKolicina) ?? "1";

            // okButton_Clicked appends lines ending in "\r\n", so splitting on '\n' can leave a
            // trailing '\r' on each element and an empty last element. DataHelper.NapuniStavke
            // receives them as they are.
            var fileContent = DependencyService.Get<ISaveAndLoad>().LoadTextInv(CurrentSkladiste, CurrentFile).Split('\n');
            // List positions follow file line order, which ContextDelete relies on when it passes
            // an index to FindAndReplaceInvV1.
            KosaraObservable = new ObservableCollection<Kosara>(DataHelper.NapuniStavke(fileContent));
            artikliListView.ItemsSource = KosaraObservable;
            artikliListView.ItemTemplate = new InventureTemplateSelector(); // Template bez slike
            // Clearing SelectedItem raises ItemSelected again with null, which is harmless here.
            // ItemTapped still fires on its own, so a tap opens the edit view without leaving the
            // row highlighted.
            artikliListView.ItemSelected += (sender, e) =>
            {
                //Deseketi boju odabranog prikaza (retka), tako da se opet bijeli
                ((ListView)sender).SelectedItem = null;
            };
            // Tapping a row opens the same input view as the Dodaj button, but with the tapped
            // item passed in.
            artikliListView.ItemTapped += Artikli_ItemTappedAsync;

            // Dodavanje gumba u izbornik navigacije stranice
            ToolbarItems.Add(new ToolbarItem("Pošalji", "send", async () =>
            {
                // Provjera internet veze
                if (IsBusy)
                {
                    // IsBusy is true while a scan session, send, check or input page is being
                    // opened, so a second tap on Pošalji is ignored silently.
                    return;
                }
                else if (KosaraObservable.Any())
                {
                    if (DependencyService.Get<IMessage>().IsOnline())
                    {
                        // A zero person ID is treated as "partner not loaded", and the user is
                        // sent back to reload the warehouse list instead of sending.
                        if (CurrentOsobaID != 0)
                        {
                            // UcitajKosaru asks for confirmation itself, so reaching this call
                            // does not yet mean anything is sent.
                            await UcitajKosaru();
                        }
                        else
                        {
                            await DisplayAlert("Upozorenje", "ID partnera nije učitan. Potrebno je ponovno učitati listu skladišta.", "OK");
                        }
                    }
                    else
                    {
                        await DisplayAlert("Napomena", "Nije moguće nastaviti, jer nema internet veze.", "OK");
                    }
                }
                else
                {
                    await DisplayAlert("Napomena", "Lista inventure ne sadrži ni jednu stavku.", "OK");
                }
            }, ToolbarItemOrder.Primary, 2));

            // The last ToolbarItem argument is the priority, which orders History (1) before
            // Pošalji (2).
            ToolbarItems.Add(new ToolbarItem("History", "history", async () =>
            {
                // Provjera da se ne može otvoriti više stranica
                if (!IsBusy)
                {
                    // The history page is opened with a null first argument and the warehouse
                    // name, and the push is not animated.
                    var historyPage = new HistoryPage(null, skladiste);

                    // Stranica s učitanim narudžbama
                    await Navigation.PushAsync(historyPage, false);
                }
            }, ToolbarItemOrder.Primary, 1));

            // Node za upis teksta unutar inventure
            napomenaEditor = new Editor
            {
                Text = StatusQuery?.Napomena,
                TextColor = ColorZALVERO.Primary,
                HeightRequest = 75,
                BackgroundColor = Color.FromHex("ddd"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = 10,
                IsVisible = IsNote
            };

            var defaultLabel = new Label
            {
                Text = "Defaultna količina:",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = ColorZALVERO.Primary
            };
            // Edits in this entry are not stored as the user types. DefaultKolicina and the saved
            // key change only when the settings panel is closed by its OK button or the Postavke
            // toolbar item.
            defKolicina = new Entry
            {
                Text = DefaultKolicina,
                HorizontalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.Center,
                WidthRequest = 60,
                Keyboard = Keyboard.Numeric,
                TextColor = ColorZALVERO.Primary
            };

            kolicinaLayout = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                },
                Padding = new Thickness(15, 5)
            };
            kolicinaLayout.Children.Add(defaultLabel, 0, 0);
            kolicinaLayout.Children.Add(defKolicina, 1, 0);
            // Unlike the other two scan settings, this switch defaults to on and is persisted on
            // every toggle, not when the settings panel closes.
            autoProvjeraSwitch = new Switch
            {
                IsToggled = KeyValueHelper.GetBoolByKey(TypeOfKey.AutoProvjeraArtikla, true),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.End
            };
            var autoProvjeraLabel = new Label
            {
                Text = "Automatska provjera artikla:",
                TextColor = ColorZALVERO.Primary,
                FontSize = 14,
                Margin = new Thickness(0, 5, 0, 0)
            };
            autoProvjeraGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                },
                Padding = new Thickness(15, 5)
            };
            autoProvjeraGrid.Children.Add(autoProvjeraLabel, 0, 0);
            autoProvjeraGrid.Children.Add(autoProvjeraSwitch, 1, 0);
            autoProvjeraSwitch.Toggled += (sender, e) =>
            {
                // string.Format on a bool stores "True" or "False", which GetBoolByKey reads back
                // on the next constructor call.
                KeyValueHelper.InsertOrUpdate(TypeOfKey.AutoProvjeraArtikla, string.Format("{0}", autoProvjeraSwitch.IsToggled));
            };

            // Definiranje footer gumba
            var napomenaButton = ViewHelper.CreateBottomMenuButton("napomena", "Napomena");
            // Footer buttons are built by ViewHelper with an icon name and a caption; their
            // handlers are attached further down.
            var moreButton = ViewHelper.CreateBottomMenuButton("more_horizontal", "Više");
            var orderButton = ViewHelper.CreateBottomMenuButton("renew", "Provjera");
            multiScanBtn = ViewHelper.CreateBottomMenuButton("camera", "Scan");
            var addButton = ViewHelper.CreateBottomMenuButton("add", "Dodaj");

            // App.ScreenSize below 800 gives a 55-unit footer with uniform padding. Larger screens
            // get 70 units and 20 units of extra bottom padding.
            var footerBar = new Grid
            {
                ColumnDefinitions ={
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                },
                BackgroundColor = ColorZALVERO.Primary,
                MinimumHeightRequest = App.ScreenSize < 800 ? 55 : 70,
                Padding = App.ScreenSize < 800 ?
                       new Thickness(2) :
                       new Thickness(2, 2, 2, 20),
                ColumnSpacing = 0
            };
            // Children go in left to right by column index: more, note, check, scan, add.
            footerBar.Children.Add(moreButton, 0, 0);
            footerBar.Children.Add(napomenaButton, 1, 0);
            footerBar.Children.Add(orderButton, 2, 0);
            footerBar.Children.Add(multiScanBtn, 3, 0);
            footerBar.Children.Add(addButton, 4, 0);

            // Postavljanje napomene na vrh stranice
            napomenaTopButton = new Button { Text = IsNote ? "Sakrij napomenu dokumenta" : "Prikaži Napomenu dokumenta", TextColor = Color.Black };

            // Dodavanje gumba za sakrij/prikaži Napomenu u grid
            var napomenaGrid = new Grid
            {
                ColumnDefinitions ={
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Auto }
                },
                BackgroundColor = Color.FromHex("ddd"),
                VerticalOptions = LayoutOptions.Center,
                IsVisible = App.IsiOS
            };
            // This top bar is visible only on iOS (IsVisible = App.IsiOS). On other platforms the
            // footer's Napomena button drives the same NapomenaToggle handler.
            napomenaGrid.Children.Add(napomenaTopButton);
            napomenaTopButton.Clicked += NapomenaToggle;

            // Glavni sadržaj stranice
            var mainLayout = new StackLayout
            {
                Children = {
                    napomenaGrid, napomenaEditor, ViewHelper.HeaderDokumenta(), artikliListView, footerBar
                }
            };
            // Both children are stretched to the full page with the proportional rectangle
            // (0,0,1,1) and AbsoluteLayoutFlags.All. The busy view from ObradaAI, added second, is
            // drawn over mainLayout.
            var pageLayout = new AbsoluteLayout();
            pageLayout.Children.Add(mainLayout, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            pageLayout.Children.Add(ViewHelper.ObradaAI("Molimo pričekajte...", this, "446e9b", "fff"),
                                    new Rectangle(0, 0, 1, 1),
                                    AbsoluteLayoutFlags.All);
            Content = pageLayout;

            // The 0.3-alpha black layer is added over the scanner only while an article lookup
            // runs, and is removed when the lookup finishes.
            overlayLayoutProvjera = new AbsoluteLayout
            {
                BackgroundColor = Color.FromRgba(0, 0, 0, 0.3)
            };
            overlayLayoutProvjera.Children.Add(ViewHelper.ObradaAI("Provjera artikla...", "446e9b", "fff"),
                                    new Rectangle(0, 0, 1, 1),
                                    AbsoluteLayoutFlags.All);

            // Target elements
            var targetLabel = new Label
            {
                Text = "Ručno skeniranje:",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = ColorZALVERO.Primary
            };
            // This switch starts from the stored ScanOnDemand value. Its state is read only when
            // the settings panel closes, so toggling it alone changes nothing.
            targetBtnSwitch = new Switch { IsToggled = ScanOnDemand, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.End };
            targetLayout = new Grid
            {
                ColumnDefinitions ={
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                },
                Padding = new Thickness(15, 5)
            };
            targetLayout.Children.Add(targetLabel, 0, 0);
            targetLayout.Children.Add(targetBtnSwitch, 1, 0);

            var ai = new ActivityIndicator { HorizontalOptions = LayoutOptions.CenterAndExpand, Color = Color.FromHex("fff"), IsRunning = true };
            var textAI = new Label { Text = "Skeniranje u tijeku...", TextColor = Color.FromHex("fff"), VerticalOptions = LayoutOptions.Center };
            // The "scanning in progress" indicator is shown in continuous mode and hidden in
            // manual mode, when the camera button replaces it.
            aiLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Padding = new Thickness(15, 15, 0, 0),
                Children = {
                    ai, textAI
                },
                IsVisible = !ScanOnDemand
            };

            // TranslationY pushes the manual-scan button down by 60% of App.ScreenSize so it sits
            // near the bottom of the scanner overlay.
            targetScanBtn = new Button
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TranslationY = App.ScreenSize * .6,
                ImageSource = "camera",
                Margin = new Thickness(15, 5),
                BackgroundColor = ColorZALVERO.Primary,
                IsVisible = ScanOnDemand
            };
            // Each click flips both flags. Example with ScanOnDemand on: IsScanning is false and
            // the button is enabled; a click starts scanning and disables the button. After a
            // result, OK or Cancel sets IsScanning back to !ScanOnDemand, which is false, and
            // re-enables the button, ready for the next manual scan.
            targetScanBtn.Clicked += (s, e) =>
            {
                targetScanBtn.IsEnabled = !targetScanBtn.IsEnabled;
                scanPage.IsScanning = !scanPage.IsScanning;
                aiLayout.IsVisible = true;
            };

            napomenaButton.Clicked += NapomenaToggle;

            // Provjera artikala na listi
            orderButton.Clicked += async (s, e) =>
            {
                // With an empty list nothing happens and no message is shown.
                if (KosaraObservable.Any())
                {
                    if (DependencyService.Get<IMessage>().IsOnline() && !IsBusy)
                    {
                        // IsBusy stays true for the whole list check, so Send, Add, row taps and
                        // the scan lookup skip their work until it returns.
                        IsBusy = true;
                        await SolnevanHelper.ProvjeraListeArtikla(this);
                        IsBusy = false;
                    }
                    else
                    {
                        await DisplayAlert("Upozorenje", "Nema Internet veze.", "OK");
                    }
                }
            };

            moreButton.Clicked += async (s, e) =>
            {
                // The action sheet returns the tapped button's text, so the cases compare against
                // the same literals. Prekid or dismissing the sheet matches no case and does
                // nothing.
                var odabir = await DisplayActionSheet("Više...", "Prekid", null, "Pregled spojenih stavki", "Izbriši dokument");
                switch (odabir)
                {
                    case "Pregled spojenih stavki":
                        await Navigation.PushAsync(new MergeStavkeView(KosaraObservable));
                        break;
                    case "Izbriši dokument":
                        if (await DisplayAlert("Brisanje dokumenta", "Jeste li sigurni da želite izbrisati dokument?", "DA", "NE"))
                        {
                            // The status record is reset to Ready with an empty order number and
                            // note before the file is deleted and the page is popped, so the
                            // warehouse shows as free again.
                            var statusStm = new StatusInventura
                            {
                                OsobaID = osobaID,
                                Skladiste = skladiste,
                                BrojNarudzbe = "",
                                StatusValue = "Ready",
                                Napomena = ""
                            };
                            DependencyService.Get<IFileHelper>().UpdateStatusInv(statusStm);
                            DependencyService.Get<ISaveAndLoad>().DeleteFileInv(skladiste, file);
                            await Navigation.PopAsync(true);
                        }
                        break;
                }
            };

            // Ručno dodavanje stavke
            addButton.Clicked += async (s, e) =>
            {
                // The 10 ms delay yields to the UI loop after IsBusy is set, before the input page
                // is built and pushed.
                if (!IsBusy)
                {
                    IsBusy = true;
                    await Task.Delay(10);
                    var inputStavke = new StavkeInventureViewModel(Navigation, this);
                    await Navigation.PushAsync(new InputStavkeInventuraView(inputStavke, null));
                    // IsBusy is cleared as soon as the push completes, not when the input page is
                    // closed.
                    IsBusy = false;
                }
            };

            multiScanBtn.Clicked += async (s, e) =>
            {
                // Disabling the button and setting IsBusy blocks a second scanner page while this
                // one is built. The finally block restores both once the push has returned, while
                // the scanner session itself continues.
                multiScanBtn.IsEnabled = false;
                IsBusy = true;
                await Task.Delay(10);

                try
                {
                    #region Overlay layout

                    // Postavljanje scanPage overlaya
                    artiklOverlay = new StackLayout()
                    {
                        BackgroundColor = Color.FromHex("eee"),
                        Opacity = 0.95,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand
                    };
                    // Everything from here to the scanner page is rebuilt on every Scan click, so
                    // no view in this session is shared with an earlier session except the
                    // constructor-built settings and indicator views.
                    var overlyLabel = new Label
                    {
                        Text = "Postavke skeniranja:",
                        TextColor = ColorZALVERO.Primary,
                        FontSize = 18,
                        FontAttributes = FontAttributes.Bold,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        Margin = 5
                    };
                    var okButton = new Button
                    {
                        ImageSource = "check",
                        BackgroundColor = ColorZALVERO.Primary,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.EndAndExpand,
                        Margin = new Thickness(0, 5),
                        Scale = 0.8,
                        CornerRadius = 5
                    };

                    // The settings panel stacks a title, divider lines, the manual-scan row, the
                    // default-quantity row, the auto-check row and a confirm button.
                    var artiklLayout = new StackLayout
                    {
                        BackgroundColor = Color.FromHex("ffffff"),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand
                    };
                    artiklLayout.Children.Add(overlyLabel);
                    artiklLayout.Children.Add(ViewHelper.CreateLine(2, new Thickness(10, 0)));
                    artiklLayout.Children.Add(targetLayout);
                    artiklLayout.Children.Add(ViewHelper.CreateLine(1, new Thickness(15, 0)));
                    artiklLayout.Children.Add(kolicinaLayout);
                    artiklLayout.Children.Add(ViewHelper.CreateLine(1, new Thickness(15, 0)));
                    artiklLayout.Children.Add(autoProvjeraGrid);
                    artiklLayout.Children.Add(okButton);

                    // transLayout wraps the settings panel. Its IsVisible is flipped by
                    // PostavkeOk_Clicked and by the Postavke toolbar item.
                    transLayout = ViewHelper.CreateTransparentLayout();
                    transLayout.Children.Add(artiklLayout);
                    // Confirming here runs PostavkeOk_Clicked, which saves the settings and hides
                    // the panel.
                    okButton.Clicked += PostavkeOk_Clicked;

                    // Prikaz scanPage overlaya
                    var overlay = new ZXingDefaultOverlay
                    {
                        ShowFlashButton = false
                    };
                    // The indicator and the manual-scan button live inside the ZXing overlay, so
                    // they appear over the camera view.
                    overlay.Children.Add(aiLayout);
                    overlay.Children.Add(targetScanBtn);
                    aiLayout.IsVisible = !ScanOnDemand;

                    // Stranica za skeniranje
                    rootOverlay = new Grid();
                    // One star row means the overlay, transLayout, and later the entry form and
                    // the lookup layer all share cell (0,0). Children added later draw on top, and
                    // RaiseChild is used to reorder them.
                    var topRow = new RowDefinition { Height = new GridLength(1, GridUnitType.Star) };
                    rootOverlay.RowDefinitions.Add(topRow);
                    rootOverlay.Children.Add(overlay, 0, 0);
                    rootOverlay.Children.Add(transLayout, 0, 0);

                    // Unos skeniranog artikla
                    var sifraLabel = new Label
                    {
                        Text = "Artikl ID:",
                        FontSize = 16,
                        TextColor = ColorZALVERO.Primary,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.Center
                    };
                    var kolicinaTitle = new Label
                    {
                        Text = "Količina:",
                        FontSize = 16,
                        TextColor = ColorZALVERO.Primary,
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Center
                    };
                    var napomenaTitle = new Label
                    {
                        Text = "Napomena:",
                        FontSize = 16,
                        TextColor = ColorZALVERO.Primary,
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Center
                    };
                    // The code field is disabled, so its text comes from scan results. The
                    // Completed handler below moves focus to the quantity field.
                    txtInput = new Entry
                    {
                        Text = "",
                        Keyboard = Keyboard.Default,
                        HorizontalTextAlignment = TextAlignment.Center,
                        TextColor = ColorZALVERO.Primary,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        IsEnabled = false
                    };
                    // The quantity starts empty. Only a successful or failed online lookup fills
                    // it; without a lookup it keeps the text from the previous scan in this
                    // session.
                    numInput = new Entry
                    {
                        Text = string.Empty,
                        Keyboard = Keyboard.Numeric,
                        HorizontalTextAlignment = TextAlignment.Center,
                        TextColor = ColorZALVERO.Primary,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };
                    napInput = new Editor
                    {
                        Text = "",
                        Keyboard = Keyboard.Default,
                        TextColor = ColorZALVERO.Primary,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HeightRequest = 60,
                        WidthRequest = 180
                    };

                    nazivLabel = new Label { Text = "-", FontSize = 14, TextColor = Color.FromHex("555") };
                    // robaid is reset for each scanner session and each scan, set from a found
                    // article and written with each added line.
                    robaid = 0;
                    // The JM and stock labels show "-" until a lookup returns an article.
                    jmLabel = new Label { Text = "-", FontSize = 14, TextColor = Color.FromHex("555") };
                    zalihaLabel = new Label { Text = "-", FontSize = 14, TextColor = Color.FromHex("555") };

                    // OK stores the line and Prekid discards it. The plus and minus buttons change
                    // numInput in steps of one.
                    var okChoiceBtn = ViewHelper.CreateChoiceButton("OK");
                    okChoiceBtn.Clicked += okButton_Clicked;
                    var cancelChoiceBtn = ViewHelper.CreateChoiceButton("Prekid");
                    cancelChoiceBtn.Clicked += cancelButton_Clicked;
                    var plusBtn = ViewHelper.CreateKolicinaButton("+", Color.Green);
                    plusBtn.Clicked += Plus_Clicked;
                    var minusBtn = ViewHelper.CreateKolicinaButton("-", ColorZALVERO.Alert);
                    minusBtn.Clicked += Minus_Clicked;
                    txtInput.Completed += (o, ev) => numInput.Focus();

                    var kolicinaStack = new StackLayout
                    {
                        Padding = new Thickness(0),
                        Orientation = StackOrientation.Horizontal
                    };
                    kolicinaStack.Children.Add(minusBtn);
                    kolicinaStack.Children.Add(numInput);
                    kolicinaStack.Children.Add(plusBtn);

                    var choiceStack = new StackLayout
                    {
                        Padding = new Thickness(0, 15, 0, 0),
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.CenterAndExpand
                    };
                    choiceStack.Children.Add(cancelChoiceBtn);
                    choiceStack.Children.Add(okChoiceBtn);

                    // The icon next to the code is set to check_green or close_red by the lookup,
                    // and is cleared on each new scan.
                    artiklProvjera = new Image
                    {
                        Source = string.Empty,
                        HorizontalOptions = LayoutOptions.Fill,
                        WidthRequest = 25
                    };
                    var sifraStack = new StackLayout { Orientation = StackOrientation.Horizontal };
                    sifraStack.Children.Add(txtInput);
                    sifraStack.Children.Add(artiklProvjera);

                    var nazivTitle = new Label { Text = "Naziv:", FontSize = 14, TextColor = Color.FromHex("555"), FontAttributes = FontAttributes.Bold };
                    var jmTitle = new Label { Text = "JM:", FontSize = 14, TextColor = Color.FromHex("555"), FontAttributes = FontAttributes.Bold };
                    // Column widths Auto, Star, Auto, Auto let the name stretch while the JM title
                    // and value take only their content width.
                    var nazivGrid = new Grid
                    {
                        ColumnDefinitions = {
                            new ColumnDefinition { Width = GridLength.Auto },
                            new ColumnDefinition { Width = GridLength.Star },
                            new ColumnDefinition { Width = GridLength.Auto },
                            new ColumnDefinition { Width = GridLength.Auto }
                        },
                        RowDefinitions = {
                            new RowDefinition { Height = GridLength.Auto }
                        }
                    };
                    nazivGrid.Children.Add(nazivTitle);
                    nazivGrid.Children.Add(nazivLabel, 1, 0);
                    nazivGrid.Children.Add(jmTitle, 2, 0);
                    nazivGrid.Children.Add(jmLabel, 3, 0);

                    var zalihaTitle = new Label { Text = "Zaliha:", FontSize = 14, TextColor = Color.FromHex("555"), FontAttributes = FontAttributes.Bold };
                    // The stock row is shown only when App.InventuraPrikazZalihe is set.
                    // zalihaLabel is filled and saved either way.
                    var zalihaGrid = new Grid
                    {
                        ColumnDefinitions = {
                            new ColumnDefinition { Width = GridLength.Auto },
                            new ColumnDefinition { Width = GridLength.Star }
                        },
                        RowDefinitions = {
                            new RowDefinition { Height = GridLength.Auto }
                        },
                        IsVisible = App.InventuraPrikazZalihe
                    };
                    zalihaGrid.Children.Add(zalihaTitle);
                    zalihaGrid.Children.Add(zalihaLabel, 1, 0);

                    // The entry form stacks, in order: code with check icon, name and JM, stock,
                    // quantity controls, note, and the Cancel/OK buttons.
                    var unosLayout = new StackLayout
                    {
                        Padding = new Thickness(15, 10, 15, 0),
                        Orientation = StackOrientation.Vertical
                    };
                    unosLayout.Children.Add(sifraLabel);
                    unosLayout.Children.Add(sifraStack);
                    unosLayout.Children.Add(nazivGrid);
                    unosLayout.Children.Add(zalihaGrid);
                    unosLayout.Children.Add(kolicinaTitle);
                    unosLayout.Children.Add(kolicinaStack);
                    unosLayout.Children.Add(napomenaTitle);
                    unosLayout.Children.Add(napInput);
                    unosLayout.Children.Add(choiceStack);
                    artiklOverlay.Children.Add(unosLayout);

                    #endregion

                    // Scanning runs unless manual scanning (ScanOnDemand) is on, here as after
                    // settings are saved and after a result is accepted or cancelled.
                    scanPage = new ZXingScannerPage(ScanUtil.GetScanOptions(ScanType.Full), rootOverlay)
                    {
                        Title = "Scan",
                        IsScanning = !ScanOnDemand
                    };
                    // The same toolbar item opens and closes the settings panel. Its closing
                    // branch repeats what PostavkeOk_Clicked does, so a change to either should be
                    // mirrored in the other.
                    scanPage.ToolbarItems.Add(new ToolbarItem("Postavke", "postavke", () =>
                    {
                        // In the closing branch below, this is overwritten with !ScanOnDemand. In
                        // the opening branch it stays on.
                        scanPage.IsScanning = true;

                        // A visible panel means this tap closes it and saves the settings;
                        // otherwise the code below opens it.
                        if (transLayout.IsVisible)
                        {
                            // Unfocus if focus
                            if (defKolicina.IsFocused)
                            {
                                defKolicina.Unfocus();
                            }

                            transLayout.IsVisible = !transLayout.IsVisible;
                            // DefaultKolicina takes the entry text as it is, and the same text is
                            // persisted. ScanOnDemand.ToString() stores "True" or "False".
                            DefaultKolicina = defKolicina.Text;
                            ScanOnDemand = targetBtnSwitch.IsToggled;
                            KeyValueHelper.InsertOrUpdate(TypeOfKey.ScanOnDemand, ScanOnDemand.ToString());
                            KeyValueHelper.InsertOrUpdate(TypeOfKey.DefaultKolicina, defKolicina.Text);
                            targetScanBtn.IsVisible = ScanOnDemand;
                            aiLayout.IsVisible = !ScanOnDemand;
                            scanPage.IsScanning = !ScanOnDemand;
                            targetScanBtn.IsEnabled = true;
                            return;
                        }

                        // The entry form is added over the cell after a scan result, so when one
                        // is showing, transLayout is raised above it to keep the opened settings
                        // on top.
                        if (rootOverlay.Children.Contains(artiklOverlay))
                        {
                            rootOverlay.RaiseChild(transLayout);
                        }

                        // While settings are open the indicator is hidden and the manual-scan
                        // button is disabled. Both are restored when the panel closes.
                        aiLayout.IsVisible = false;
                        transLayout.IsVisible = !transLayout.IsVisible;
                        targetScanBtn.IsEnabled = false;
                    }));
                    // After ToggleTorch, IsTorchOn is flipped as well so the property reflects the
                    // torch state the next time this item is tapped.
                    scanPage.ToolbarItems.Add(new ToolbarItem("Torch", "flash_white", () =>
                    {
                        scanPage.ToggleTorch();
                        scanPage.IsTorchOn = !scanPage.IsTorchOn;
                    }));
                    // Work is moved to the main thread through BeginInvokeOnMainThread because the
                    // handler updates labels, entries and overlay children.
                    scanPage.OnScanResult += result =>
                    {
                        Device.BeginInvokeOnMainThread(
                        async () =>
                        {
                            // Results that arrive while scanning is off are dropped. Scanning
                            // stays on below, so a further barcode read while the form is open
                            // passes this check again, overwrites txtInput and clears the other
                            // fields.
                            if (scanPage.IsScanning)
                            {
                                await App.Sound.Beep();
                                scanPage.Title = "Format: " + result.BarcodeFormat.ToString();
                                scanPage.IsScanning = true;
                                aiLayout.IsVisible = false;

                                // rez keeps any leading spaces and is sent to the lookup, while
                                // the field shows the fully trimmed text. Example: " 123\r" gives
                                // rez " 123" and txtInput "123".
                                var rez = result.Text.TrimEnd();
                                txtInput.Text = rez.Trim();
                                napInput.Text = string.Empty;
                                artiklProvjera.Source = string.Empty;

                                // Labels and robaid are reset before any lookup, so a skipped or
                                // failed lookup never leaves the previous article's data to be
                                // saved with this code.
                                nazivLabel.Text = "Nepoznati artikl";
                                jmLabel.Text = "-";
                                zalihaLabel.Text = "-";
                                robaid = 0;

                                // The lookup runs only when no other work holds IsBusy and
                                // auto-check is on. Otherwise the form opens showing "Nepoznati
                                // artikl" with robaid 0.
                                if (!IsBusy && autoProvjeraSwitch.IsToggled)
                                {
                                    if (DependencyService.Get<IMessage>().IsOnline())
                                    {
                                        // The dimming layer goes on top of the scanner cell, and
                                        // IsBusy is set, while the stock lookup for this code and
                                        // warehouse runs.
                                        rootOverlay.Children.Add(overlayLayoutProvjera, 0, 0);
                                        this.IsBusy = true;
                                        var roba = await SolnevanHelper.ProvjeraZaliheArtikla(
                                                        this, new PorukaGetRobaId(rez, default), CurrentSkladiste);

                                        // Dohvat artikla
                                        if (roba == null || roba.RobaID == 0)
                                        {
                                            // A result with RobaID 0 can still carry a Naziv,
                                            // which is shown in place of the default text. The
                                            // quantity gets the default and the labels turn red.
                                            nazivLabel.Text = roba?.Naziv ?? "Nepoznati artikl";
                                            jmLabel.Text = "-";
                                            zalihaLabel.Text = "-";
                                            numInput.Text = DefaultKolicina;
                                            artiklProvjera.Source = "close_red";

                                            //Dodavanje boje
                                            nazivLabel.TextColor =
                                            jmLabel.TextColor =
                                            zalihaLabel.TextColor = ColorZALVERO.Alert;
                                        }
                                        else
                                        {
                                            // Only this branch sets robaid, so a saved line gets a
                                            // nonzero article ID only when the lookup found one.
                                            nazivLabel.Text = roba.Naziv;
                                            robaid = roba.RobaID;
                                            jmLabel.Text = roba.JM;
                                            // The "#,##0.00#" format groups thousands and keeps
                                            // two or three decimals in the current culture.
                                            // Example: 1234.5 becomes "1,234.50" with comma
                                            // grouping, and 0.1234 becomes "0.123".
                                            zalihaLabel.Text = $"{roba.Zaliha:#,##0.00#}";
                                            numInput.Text = $"{roba.Kolicina}";
                                            artiklProvjera.Source = "check_green";

                                            //Dodavanje boje
                                            nazivLabel.TextColor =
                                            jmLabel.TextColor =
                                            zalihaLabel.TextColor = Color.FromHex("555");
                                        }
                                        // IsBusy is cleared and the dimming layer removed before
                                        // the entry form is shown.
                                        this.IsBusy = false;
                                        rootOverlay.Children.Remove(overlayLayoutProvjera);
                                    }
                                    else
                                    {
                                        // Without a connection the form still opens. An open
                                        // Solnevan socket is closed so the next use starts a new
                                        // connection.
                                        await DisplayAlert("Upozorenje", "Aplikacija nije u mogućnosti izvršiti provjeru artikla, jer nema Internet veze.", "OK");
                                        if (App.Solnevan.IsOpen)
                                            App.Solnevan.CloseSocket(); //resetiranje veze
                                    }
                                }

                                // The entry form is added last, so it sits above the scanner
                                // overlay in cell (0,0).
                                rootOverlay.Children.Add(artiklOverlay, 0, 0);
                            }
                        }
                        );
                    };

                    // The push is not animated. The finally block runs once the scanner page is
                    // shown, not when it is closed.
                    await Navigation.PushAsync(scanPage, false);
                }
                catch (Exception exc)
                {
                    // The alert shows the whole exception, including its stack trace, and then
                    // finally restores the buttons and IsBusy.
                    await DisplayAlert("Greška: Scan", $"Molimo pokušajte ponovno.\r\n\r\nOpis:\r\n{exc}", "OK");
                }
                finally
                {
                    // targetScanBtn is re-enabled here too, so manual scanning is ready when the
                    // scanner page appears.
                    IsBusy = false;
                    multiScanBtn.IsEnabled = true;
                    targetScanBtn.IsEnabled = true;
                }
            };

            // EnableBackButtonOverride was set from App.IsiOS, so the custom back action is
            // assigned only on iOS and stays null elsewhere.
            if (EnableBackButtonOverride && App.IsiOS)
            {
                CustomBackButtonAction = async () =>
                {
                    // A back tap during busy work is ignored entirely, and the status is not
                    // saved.
                    if (IsBusy)
                    {
                        return;
                    }

                    // The status is written before navigation, so it is saved even if the pop
                    // below throws.
                    UpdateStatusInventura();

                    try
                    {
                        await Task.Delay(10);

                        // Worked examples: with 3 pages on the stack the page is popped. With 4,
                        // the top page is removed (leaving 3) and the page is then popped, leaving
                        // 2. With 5, removing the top leaves 4 and no pop happens.
                        if (Navigation.NavigationStack.Count < 4)
                        {
                            await Navigation.PopAsync();
                        }
                        else
                        {
                            Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 1]);
                            if (Navigation.NavigationStack.Count < 4)
                            {
                                await Navigation.PopAsync();
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        await DisplayAlert("Greška: PopAsync", exc.Message, "OK");
                    }
                };
            }
        }

        // Modifikacije kod back buttona zbor View-a
        public static readonly BindableProperty EnableBackButtonOverrideProperty =
            BindableProperty.Create("EnableBackButtonOverride",
                                    typeof(bool),
                                    typeof(InventuraPage),
                                    false);

        /// <summary>
        /// A bindable property backed by EnableBackButtonOverrideProperty, which defaults to false;
        /// the constructor sets it to App.IsiOS.
        /// </summary>
        public bool EnableBackButtonOverride
        {
            get { return (bool)GetValue(EnableBackButtonOverrideProperty); }
            set { SetValue(EnableBackButtonOverrideProperty, value); }
        }

        /// <summary>
        /// Null unless the iOS branch in the constructor assigned it.
        /// </summary>
        public Action CustomBackButtonAction { get; set; }

        // Dinamičko stvaranje artikla u Inventuri

        private StackLayout transLayout;
        /// <summary>
        /// These fields are assigned on every Scan click and stay null until the first one. The
        /// handlers that read them are attached only to views inside the scanner page.
        /// </summary>
        private Entry txtInput, numInput;
        private Editor napInput;
        private Label nazivLabel, jmLabel, zalihaLabel;
        private Grid rootOverlay;
        private StackLayout artiklOverlay;
        /// <summary>
        /// The article ID from the last successful lookup, or 0; okButton_Clicked stores it in both
        /// the list item and the file line.
        /// </summary>
        private int robaid;
        private Image artiklProvjera;

        // Kontekstni izbornik unutar listView-a
        public static void ContextParam(Kosara kos)
        {
            // A static entry point for the row context menu, which forwards to whichever page
            // Current points at.
            Current.ContextDelete(kos);
        }

        /// <summary>
        /// The item is matched by reference, not by value equality, so two identical lines are kept
        /// apart. Its quantity is set to "0" and written to the file at the same position before it
        /// leaves the list, so the file write uses the index as it was before removal.
        /// </summary>
        private void ContextDelete(Kosara stavka)
        {
            try
            {
                var index = KosaraObservable.IndexOf(KosaraObservable.FirstOrDefault(i => ReferenceEquals(i, stavka)));
                stavka.Kolicina = "0";
                DependencyService.Get<ISaveAndLoad>().FindAndReplaceInvV1(CurrentSkladiste, CurrentFile, index, stavka);
                KosaraObservable.RemoveAt(index);

                // Ažuriranje rednih brojeva preostalih stavki
                for (int i = index; i < KosaraObservable.Count; i++)
                {
                    // Renumbering starts at the removed position. Example: with five lines,
                    // deleting the second (Index "2") relabels the former 3, 4 and 5 as "2", "3"
                    // and "4".
                    KosaraObservable[i].Index = (i + 1).ToString();
                    // Assigning an item to its own slot raises a Replace notification on the
                    // ObservableCollection, so the ListView redraws that row with its new Index.
                    KosaraObservable[i] = KosaraObservable[i];
                }
            }
            catch (Exception exc)
            {
                // The alert is not awaited, so the method returns while it is still showing.
                _ = DisplayAlert("Exc", exc.Message + "\n" + exc, "OK");
            }
        }

        public static InventuraPage Current { get; set; }
        /// <summary>
        /// Replaced on every Scan click; the settings, OK and Cancel handlers act on the current
        /// session's page.
        /// </summary>
        private ZXingScannerPage scanPage { get; set; }
        public ObservableCollection<Kosara> KosaraObservable { get; set; }
        public string CurrentSkladiste { get; set; }
        public string CurrentFile { get; set; }
        public int CurrentOsobaID { get; set; }
        private StatusInventura StatusQuery { get; set; }
        private bool IsNote { get; set; }
        private bool ScanOnDemand { get; set; }
        private string DefaultKolicina { get; set; }

        /// <summary>
        /// Returning true consumes the back press, so hardware back is blocked while IsBusy is set.
        /// The status is saved either way, even when the press is blocked.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            UpdateStatusInventura();

            return IsBusy;
        }

        // Provjera stanja forme prije zatvaranja
        private void UpdateStatusInventura()
        {
            // With person ID 0 no status is written at all.
            if (CurrentOsobaID != 0)
            {
                // An empty note with an empty list frees the warehouse: the status stays NoLoad if
                // it was NoLoad, otherwise it becomes Ready. Any note text or any line makes it
                // Active with the note. Example: note "x" and zero lines gives Active.
                if (string.IsNullOrWhiteSpace(napomenaEditor.Text) && !KosaraObservable.Any())
                {
                    // StatusQuery is read once in the constructor and not refreshed, so this
                    // compares against the status the page opened with.
                    if (StatusQuery?.StatusValue == "NoLoad")
                    {
                        var statusStm = new StatusInventura
                        {
                            OsobaID = CurrentOsobaID,
                            Skladiste = CurrentSkladiste,
                            BrojNarudzbe = "",
                            StatusValue = StatusQuery?.StatusValue,
                            Napomena = ""
                        };
                        DependencyService.Get<IFileHelper>().UpdateStatusInv(statusStm);
                    }
                    else
                    {
                        var statusStm = new StatusInventura
                        {
                            OsobaID = CurrentOsobaID,
                            Skladiste = CurrentSkladiste,
                            BrojNarudzbe = "",
                            StatusValue = "Ready",
                            Napomena = ""
                        };
                        DependencyService.Get<IFileHelper>().UpdateStatusInv(statusStm);
                    }
                }
                else
                {
                    var statusStm = new StatusInventura
                    {
                        OsobaID = CurrentOsobaID,
                        Skladiste = CurrentSkladiste,
                        BrojNarudzbe = "",
                        StatusValue = "Active",
                        Napomena = napomenaEditor.Text
                    };
                    DependencyService.Get<IFileHelper>().UpdateStatusInv(statusStm);
                }
            }
        }

        /// <summary>
        /// Shared by the iOS top button and the footer button. Focusing the shown editor raises the
        /// keyboard at once, and hiding it drops focus.
        /// </summary>
        private void NapomenaToggle(object sender, EventArgs e)
        {
            IsNote = !IsNote;
            napomenaEditor.IsVisible = IsNote;

            if (IsNote)
            {
                napomenaEditor.Focus();
                napomenaTopButton.Text = "Sakrij napomenu dokumenta";
            }
            else
            {
                napomenaEditor.Unfocus();
                napomenaTopButton.Text = "Prikaži napomenu dokumenta";
            }
        }

        // Spremanje postavki skeniranja
        private void PostavkeOk_Clicked(object s, EventArgs e)
        {
            if (defKolicina.IsFocused)
            {
                defKolicina.Unfocus();
            }

            transLayout.IsVisible = !transLayout.IsVisible;
            DefaultKolicina = defKolicina.Text;
            ScanOnDemand = targetBtnSwitch.IsToggled;
            KeyValueHelper.InsertOrUpdate(TypeOfKey.ScanOnDemand, ScanOnDemand.ToString());
            KeyValueHelper.InsertOrUpdate(TypeOfKey.DefaultKolicina, defKolicina.Text);
            targetScanBtn.IsVisible = ScanOnDemand;
            aiLayout.IsVisible = !ScanOnDemand;
            scanPage.IsScanning = !ScanOnDemand;
            targetScanBtn.IsEnabled = true;
        }

        //OK button clicked event
        private void okButton_Clicked(object s, EventArgs e)
        {
            scanPage.Title = "Scan";
            var txtNum = txtInput.Text.Replace(";", string.Empty);
            var napUnos = string.IsNullOrEmpty(napInput.Text) ?
                            string.Empty : napInput.Text.Replace(";", string.Empty).Replace("\n", " ");
            var nazivRoba = string.IsNullOrWhiteSpace(nazivLabel.Text) ?
                            string.Empty : nazivLabel.Text.Replace(";", string.Empty);
            var robaJM = jmLabel.Text;
            var zalihaRoba = zalihaLabel.Text;
            // An empty result from ParseNumber keeps the form open and moves focus to quantity.
            // Nothing is added or written in that case.
            var kol = DataHelper.ParseNumber(numInput.Text, "0.00#");
            if (!string.IsNullOrWhiteSpace(kol))
            {
                // After a valid quantity the form is removed and the indicator restored before the
                // line is stored.
                aiLayout.IsVisible = !ScanOnDemand;
                rootOverlay.Children.Remove(artiklOverlay);

                // Ažuriranje listViewa
                var newKosara = new Kosara
                {
                    SifraKosare = txtNum,
                    Kolicina = kol,
                    Izvor = "1",
                    Index = (KosaraObservable.Count + 1).ToString(),
                    Napomena = napUnos,
                    Zaliha = zalihaRoba,
                    Naziv = nazivRoba,
                    RobaID = robaid,
                    JM = robaJM
                };
                // Index is set from Count before the add, so the new item's Index equals the list
                // count after it. The same number is written as the fourth field of the file line.
                KosaraObservable.Add(newKosara);
                ScrollToEndOfList();

                // Ažuriranje textFile
                string addItem = string.Join(";", txtNum, kol, 1,
                                            KosaraObservable.Count, napUnos,
                                            zalihaRoba, nazivRoba, robaid, robaJM);

                // Fields go in the order code, quantity, source "1", index, note, stock, name,
                // article ID, JM. Each record ends with "\r\n", which the constructor's split on
                // '\n' relies on.
                DependencyService.Get<ISaveAndLoad>().AppendTextInv(CurrentSkladiste, CurrentFile, addItem + "\r\n");
                // Scanning resumes only in continuous mode; in manual mode the re-enabled camera
                // button starts the next scan.
                scanPage.IsScanning = !ScanOnDemand;
                targetScanBtn.IsEnabled = true;
            }
            else
            {
                numInput.Focus();
            }
        }

        /// <summary>
        /// Scrolls with animation to the last item so a newly added line is visible. An empty list
        /// does nothing.
        /// </summary>
        public void ScrollToEndOfList()
        {
            try
            {
                var lastItem = KosaraObservable.LastOrDefault();
                if (lastItem != null)
                {
                    artikliListView.ScrollTo(lastItem, ScrollToPosition.End, true);
                }
            }
            catch (Exception exc)
            {
                _ = DisplayAlert("Greška: ScrollToEndOfList", $"Došlo je do greške. Pokušajte ponovno.\n\nOpis: {exc.Message}", "OK");
            }
        }

        //Cancel button clicked event
        private void cancelButton_Clicked(object s, EventArgs e)
        {
            // Cancel discards the form without touching the list or the file, then resumes
            // scanning as the mode requires.
            scanPage.Title = "Scan";
            aiLayout.IsVisible = !ScanOnDemand;
            scanPage.IsScanning = !ScanOnDemand;
            targetScanBtn.IsEnabled = true;

            rootOverlay.Children.Remove(artiklOverlay);
        }

        // Button event: Promjena količine u trenutno režimu
        private void Plus_Clicked(object s, EventArgs e)
        {
            // Uzimanje trentne vrijednosti u polju količine te povećanje za +1.
            var vrKol = numInput.Text;
            // Empty, "0", or a lone separator resets the field to "1" rather than adding one.
            if (vrKol == "" || vrKol == "0" || vrKol == "." || vrKol == ",")
            {
                numInput.Text = "1";
            }
            else if (decimal.TryParse(vrKol, NumberStyles.AllowDecimalPoint, App.CurrentCulture.NumberFormat, out decimal result))
            {
                // NumberStyles.AllowDecimalPoint accepts no sign, spaces or thousands separators,
                // so "-2" or "1,000" (in a culture using ',' as the group separator) fail to parse
                // and the field is left unchanged. Example: "2.5" in a '.' culture becomes "3.5".
                numInput.Text = (result + 1).ToString(App.CurrentCulture.NumberFormat);
            }
        }
        private void Minus_Clicked(object s, EventArgs e)
        {
            // Uzimanje trentne vrijednosti u polju količine te smanjivanje za 1.
            var vrKol = numInput.Text;
            // The same reset as Plus_Clicked applies, so minus on an empty field or "0" also gives
            // "1".
            if (vrKol == "" || vrKol == "0" || vrKol == "." || vrKol == ",")
            {
                numInput.Text = "1";
            }
            else if (decimal.TryParse(vrKol, NumberStyles.AllowDecimalPoint, App.CurrentCulture.NumberFormat, out decimal result))
            {
                // The result is floored at zero. Example: "3" becomes "2", while "0.5" would be
                // -0.5 and becomes "0".
                numInput.Text = ((result - 1) > 0 ? (result - 1) : 0).ToString(App.CurrentCulture.NumberFormat);
            }
        }

        /// <summary>
        /// async void is used because this is an event handler. IsBusy blocks double taps until the
        /// push of the edit view completes.
        /// </summary>
        private async void Artikli_ItemTappedAsync(object sender, ItemTappedEventArgs e)
        {
            // Provjera da se ne može otvoriti više stranica
            if (!IsBusy)
            {
                IsBusy = true;
                await Task.Delay(10);
                var kosara = (Kosara)e.Item;
                var inputStavke = new StavkeInventureViewModel(Navigation, this);
                await Navigation.PushAsync(new InputStavkeInventuraView(inputStavke, kosara));
                IsBusy = false;
            }
        }

        /// <summary>
        /// Confirms, then posts the normalised lines and the base64 order message in that order,
        /// stopping on the first failed status code. It moves the file under the returned document
        /// number, asks the Solnevan service to load it, and records NoLoad or Ready with that
        /// number.
        /// </summary>
        private async Task UcitajKosaru()
        {
            // Tipovi klasa koje se koriste
            var httpClient = new HttpClient();
            // Both responses start as empty messages, so the catch block can read
            // resKosara.Headers even when the first POST never returned. An empty header set leads
            // to the "connection lost" branch.
            var resUcitaj = new HttpResponseMessage();
            var resKosara = new HttpResponseMessage();
            var tempObjekt = new List<Kosara>();
            var profil = App.CurrentProfil;
            // The list endpoint takes the person ID as a query value; both addresses hang off the
            // current profile's base address.
            var azurirajKosaruURL = profil.UrlAdresa + "/kosara/KosaraInventura?osobaid=" + CurrentOsobaID;
            var izvrsiNarudzbuURL = profil.UrlAdresa + "/Narudzba/Inventura";

            // Hash objekt koji se šalje serveru za .NET Web-Servis
            var hashObjekt = new HashMessage();

            if (await DisplayAlert("Slanje Inventure", "Jeste li sigurni da želite nastaviti sa slanjem inventure?", "DA", "NE"))
            {
                if (napomenaEditor.IsFocused)
                {
                    napomenaEditor.Unfocus();
                }

                try
                {
                    // Copies are sent so the visible items stay untouched. Each quantity is
                    // normalised with "0.00#" and then given a decimal comma; for example, a
                    // parsed "2.5" is sent as "2,5".
                    foreach (var stavka in KosaraObservable)
                    {
                        var tempStavka = new Kosara(stavka);
                        var toCorrect = DataHelper.ParseNumber(tempStavka.Kolicina, "0.00#");
                        tempStavka.Kolicina = toCorrect.Replace('.', ',');
                        tempObjekt.Add(tempStavka);
                    }

                    // IsBusy is set only after the copy loop, so a parse failure there reaches the
                    // catch before any request is sent.
                    IsBusy = true;

                    var narudzba = new Narudzba
                    {
                        OsobaID = CurrentOsobaID,
                        Napomena = (napomenaEditor.Text ?? string.Empty).Replace("\n", " "),
                        Skladiste = CurrentSkladiste
                    };

                    // The order header goes through App.Solnevan serialisation into
                    // HashMessage.Poruka, which is posted to the second endpoint.
                    hashObjekt.Poruka = App.Solnevan.SerializeAndBase64Object(narudzba);

                    // Slanje Inventure
                    resKosara = await httpClient.PostAsJsonAsync(azurirajKosaruURL, tempObjekt);

                    // A failed list post stops here, before the order post, so no order exists for
                    // a list that was not stored.
                    if (!resKosara.IsSuccessStatusCode)
                    {
                        await DisplayAlert("Greška: KosaraInventura", "Nije moguće poslati inventuru.\n\nStatus: " + resKosara.StatusCode.ToString(), "OK");
                        IsBusy = false;
                        return;
                    }

                    // The response body of this post becomes the document number once its
                    // quotation marks are removed.
                    resUcitaj = await httpClient.PostAsJsonAsync(izvrsiNarudzbuURL, hashObjekt);

                    if (!resUcitaj.IsSuccessStatusCode)
                    {
                        await DisplayAlert("Greška: NarudzbaInventura", "Nije moguće poslati inventuru.\n\nStatus: " + resUcitaj.StatusCode.ToString(), "OK");
                        IsBusy = false;
                        return;
                    }

                    // Provjera narudzbe uspješnosti slanja
                    var contentNarudzba = await resUcitaj.Content.ReadAsStringAsync();

                    // Spremanje inventure u folder na čekanje uploada u Wand
                    DependencyService.Get<ISaveAndLoad>().MoveFileGlobal(TypeOfDoc.INVENTURA, CurrentSkladiste, CurrentFile, contentNarudzba.Replace("\"", ""));

                    // Provjeriti internet vezu prije slanja
                    if (string.IsNullOrEmpty(await App.Solnevan.EchoSolnevan()))
                    {
                        // An empty echo means the Solnevan service did not answer. The send is
                        // recorded as NoLoad with the document number, and the user is told and
                        // returned.
                        var status = new StatusInventura
                        {
                            OsobaID = CurrentOsobaID,
                            Skladiste = CurrentSkladiste,
                            BrojNarudzbe = contentNarudzba.Replace("\"", ""),
                            StatusValue = "NoLoad",
                            Napomena = ""
                        };
                        DependencyService.Get<IFileHelper>().UpdateStatusInv(status);
                        Device.BeginInvokeOnMainThread(async () => await ExitOnSolnevanError(contentNarudzba));
                    }
                    else
                    {
                        // Asks the Solnevan service to load the document; the string result
                        // decides the status below.
                        var wsResult = await App.Solnevan.PosaljiZahtjev(TypeOfZahtjev.UcitajDokument, "Ucitaj", 50);

                        // Slanje Inventure provjeriti rezultat
                        await Task.Delay(10);

                        // Empty, "Error", "Open" and "Log" count as failure and any other text as
                        // success, so a new failure word would be read as success unless added
                        // here.
                        if (string.IsNullOrEmpty(wsResult) || wsResult == "Error" || wsResult == "Open" || wsResult == "Log")
                        {
                            var status = new StatusInventura
                            {
                                OsobaID = CurrentOsobaID,
                                Skladiste = CurrentSkladiste,
                                BrojNarudzbe = contentNarudzba.Replace("\"", ""),
                                StatusValue = "NoLoad",
                                Napomena = ""
                            };
                            DependencyService.Get<IFileHelper>().UpdateStatusInv(status);
                            Device.BeginInvokeOnMainThread(async () => await ExitOnSolnevanError(contentNarudzba));
                        }
                        else
                        {
                            var status = new StatusInventura
                            {
                                OsobaID = CurrentOsobaID,
                                Skladiste = CurrentSkladiste,
                                BrojNarudzbe = contentNarudzba.Replace("\"", ""),
                                StatusValue = "Ready",
                                Napomena = ""
                            };
                            DependencyService.Get<IFileHelper>().UpdateStatusInv(status);

                            // np. OK MG 61466 (wsResult)
                            Device.BeginInvokeOnMainThread(
                                async () =>
                                {
                                    // The page is popped before the toast, so the confirmation
                                    // shows over the previous page.
                                    await Navigation.PopAsync(true);
                                    DependencyService.Get<IMessage>().ShortAlert($"Inventura za skladište {CurrentSkladiste} uspješno poslana.");
                                });
                        }
                    }
                    // Reached on the success and NoLoad paths; the early returns above clear
                    // IsBusy themselves.
                    IsBusy = false;
                }
                catch (Exception exc)
                {
                    // IsBusy is cleared first, so every branch below leaves the page usable.
                    IsBusy = false;

                    // Na listi se nalazi stavka koju khttpclient ne može convertati u decimal.
                    if (exc is FormatException)
                    {
                        // A FormatException means a line's quantity could not be turned into a
                        // number, and the user must correct it before sending again.
                        await DisplayAlert("Upozorenje", $"Na listi se nalazi neispravna stavka ili stavke.\n\nProvjerite listu stavki te ispravite neispravne stavke za mogući nastavak dalje.", "OK");
                    }
                    else if (resKosara.Headers.Any())
                    {
                        // Warning npr. [{Key: "Allow", Value: ["GET,PUT,POST,HEAD,DELETE,PATCH,OPTIONS"]}]
                        // Stavke šalju, no dogodila se greška na serveru ili na mreži.
                        await DisplayAlert("Upozorenje", $"Došlo je do prekida internet veze, ali inventura je uspješno poslana.\nProvjerite vezu za buduće narudžbe.\nOpis:\n{exc}", "OK");
                        // Headers on the first response mean the list post returned before the
                        // failure, so the send is treated as done: the file is moved and the page
                        // closed.
                        DependencyService.Get<ISaveAndLoad>().MoveFileInv(CurrentSkladiste, CurrentFile);
                        await Navigation.PopAsync(true);
                    }
                    else
                    {
                        // posalji se nije dogodilo, internet/firewall/server problemi.
                        // Warning: [{Key: "Proxy-Support", Value: ["Session-based-authentication"]}]
                        await DisplayAlert("Upozorenje", $"Došlo je do prekida veze.\nMolimo provjerite Vašu internet vezu i pokušajte ponovno.\n\nOpis:\n{exc}", "OK");
                    }
                }
                finally
                {
                    // Runs for every confirmed attempt, including the early returns and failures,
                    // so usage is reported whether or not the send worked. ConfigureAwait(false)
                    // means the rest may continue off the UI thread.
                    await App.Taskmania.PrijavaUpotrebe(UpotrebaType.Inventura, "ZALVERO - Slanje inventure", CurrentOsobaID)
                               .ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Strips quotes from the raw response text, sends an error notification e-mail, and shows
        /// the document number. The finally block pops the page even if the e-mail or alert throws.
        /// </summary>
        private async Task ExitOnSolnevanError(string brojInv)
        {
            try
            {
                brojInv = brojInv.Replace("\"", string.Empty);
                await EmailHelper.SendNotification(
                    EmailHelper.GetErrorSolnevan(brojInv, "Inventura"));
                await DisplayAlert("Upozorenje", $"Inventura nije učitana u 4D Wand iako je uspješno obrađena.\n\nGreška: Komunikator nije dostupan\n\nSkladište: {CurrentSkladiste}\nBroj dokumenta: {brojInv}", "OK");
            }
            catch (Exception exc)
            {
                await DisplayAlert("Neočekivana greška", $"Došlo je do neočekivane greške.\n\nOpis:\n{exc}", "OK");
            }
            finally
            {
                await Navigation.PopAsync(true);
            }
        }
    }
}
