/*
 * Builds, in code, a settings screen with a biometric-login switch, a picker that chooses the
 * active profile, a list of stored profiles, toolbar actions and two test buttons. Profiles are
 * loaded once through IFileHelper into two collections that must stay index-aligned: one of Profil
 * objects for the list and one of shortened names for the picker. The stored AktivniProfil key is
 * an index into that same order, and the upload code reads it back against SelectAllProfil(). The
 * static ContextParam is an entry point that reaches the last constructed page through Current to
 * delete, copy or update a profile. IsBusy blocks repeated actions and drives the overlay drawn
 * over the page.
 */
using ZALVERO.Helpers;
using ZALVERO.Interfaces;
using ZALVERO.Models.Db;
using ZALVERO.Shared.Constants;
using ZALVERO.Views.Scanner;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZALVERO
{
    public class ProfilPage : ContentPage
    {
        /// <summary>
        /// Backs the ListView; position i here must be the same profile as position i in
        /// ProfilPickerList and in the stored AktivniProfil index.
        /// </summary>
        public ObservableCollection<Profil> ProfilPopis { get; set; }
        /// <summary>
        /// Display names for the picker, shortened by TruncateString, kept in the same order as
        /// ProfilPopis so a picker index can be used directly on ProfilPopis.
        /// </summary>
        public ObservableCollection<string> ProfilPickerList { get; set; }
        /// <summary>
        /// Kept as a field because ContextDelete and ContextUpdateProfil change its SelectedIndex
        /// after construction.
        /// </summary>
        private Picker AktivniProfilPicker { get; set; }
        /// <summary>
        /// Set in the constructor, so ContextParam always acts on the most recently constructed
        /// instance.
        /// </summary>
        public static ProfilPage Current { get; private set; }

        public ProfilPage()
        {
            Title = "Postavke";
            BackgroundColor = Color.FromHex("fff");

            Current = this;

            // Read once here; later changes go to the store and to both collections by hand.
            ProfilPopis = new ObservableCollection<Profil>(DependencyService.Get<IFileHelper>().SelectAllProfil());
            ProfilPickerList = new ObservableCollection<string>(ProfilPopis.Select(p => TruncateString(p.Naziv)));

            // A missing or non-numeric value leaves bioAuth at 0, so the switch starts off; any
            // non-zero byte such as "1" turns it on.
            byte.TryParse(KeyValueHelper.GetValueByKey(TypeOfKey.BiometricAuthentication), out byte bioAuth);

            var biometricSwitch = new Switch()
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                IsToggled = bioAuth == 0 ? false : true
            };

            var biometricLabel = new Label()
            {
                Text = "Omogući biometrijski login: ",
                TextColor = Color.FromHex("333"),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center
            };

            var biometricStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.FromHex("fff"),
                Children =
                {
                    biometricLabel,
                    biometricSwitch
                }
            };

            // Subscribed after IsToggled is set, so the initial value does not trigger a write
            // back to the store.
            biometricSwitch.Toggled += BiometricSwitch_Toggled;

            var pickerPagerLabel = new Label
            {
                Text = "Izbor profila: ",
                TextColor = Color.FromHex("333"),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center
            };

            // The initial SelectedIndex comes from the stored index; the change handler is
            // attached only afterwards, so building the page does not clear keys or reset the
            // socket.
            AktivniProfilPicker = new Picker
            {
                Title = "Izbor profila",
                TextColor = ColorZALVERO.Primary,
                BackgroundColor = Color.FromHex("f0f0f0"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ItemsSource = ProfilPickerList,
                SelectedIndex = KeyValueHelper.GetIntByKey(TypeOfKey.AktivniProfil)
            };

            AktivniProfilPicker.SelectedIndexChanged += AktivniProfil_SelectedIndexChanged;

            var potvrdiBtn = new Button
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                ImageSource = "choose",
                WidthRequest = 75,
                BackgroundColor = ColorZALVERO.Primary,
                CornerRadius = 5
            };

            ToolbarItems.Add(new ToolbarItem("Dodaj", "add", async () =>
            {
                // A blank or whitespace-only name, or a dismissed modal, creates nothing.
                string profilNaziv = await App.Taskmania.SingleInputModal(Navigation, Keyboard.Default, "Profil", "Unesite naziv novog profila:");

                if (!string.IsNullOrWhiteSpace(profilNaziv))
                {
                    //Kreiramo profil
                    var newProfil = new Profil(profilNaziv, "https://");
                    // Stored first, then appended to both collections together so their indices
                    // stay aligned, then opened in SettingsPage for editing.
                    DependencyService.Get<IFileHelper>().InsertProfil(newProfil);
                    ProfilPopis.Add(newProfil);
                    ProfilPickerList.Add(TruncateString(profilNaziv));

                    await Navigation.PushAsync(new SettingsPage(newProfil), false);
                }
            }, ToolbarItemOrder.Primary));

            ToolbarItems.Add(new ToolbarItem("Napuni postavke profila", "barcode_scan_24", async () =>
            {
                if (!IsBusy)
                {
                    IsBusy = true;
                    // The short delay yields so the overlay bound to IsBusy can appear before the
                    // scanner page is built and pushed.
                    await Task.Delay(10);
                    await Navigation.PushAsync(new MainScanner(TypeOfScan.PostavkeProfila, this), false);
                    IsBusy = false;
                }
            }, ToolbarItemOrder.Primary));

            // Off iOS each action is its own secondary toolbar item; on iOS the same actions sit
            // behind one "Više" item that opens an action sheet.
            if (!App.IsiOS)
            {
                ToolbarItems.Add(new ToolbarItem("Promjena PIN-a", null, async () =>
                {
                    var myPage = new ChangePinPage();

                    await Navigation.PushAsync(myPage);
                }, ToolbarItemOrder.Secondary));

                ToolbarItems.Add(new ToolbarItem("Reset podataka", null, async () =>
                {
                    // Two separate confirmations are required before FactoryReset runs.
                    if (await DisplayAlert("Reset podataka", "Jeste li sigurni da želite napraviti reset pozadinskih podataka?", "DA", "NE"))
                    {
                        if (await DisplayAlert("Reset podataka", "Ovom operacijom će se pobrisati SVE narudžbe i inventure. Jeste li sigurni da znate što radite?", "DA", "NE"))
                        {
                            IsBusy = true;
                            DependencyService.Get<ISaveAndLoad>().FactoryReset();
                            IsBusy = false;
                        }
                    }
                }, ToolbarItemOrder.Secondary, 1));

                ToolbarItems.Add(new ToolbarItem("Pošalji SVE završene dokumente", null, async () =>
                {
                    await PosaljiSveDokumente();
                }, ToolbarItemOrder.Secondary, 2));

                ToolbarItems.Add(new ToolbarItem("Licenca ZXing", null, () =>
                {
                    Launcher.TryOpenAsync(new Uri("https://github.com/Redth/ZXing.Net.Mobile/blob/master/LICENSE.txt"));
                }, ToolbarItemOrder.Secondary, 3));

                ToolbarItems.Add(new ToolbarItem("O programu", "version", async () =>
                {
                    await DisplayAlert("Informacije", "Trenutni korisnik: " + App.CurrentProfil.Ime + " " + App.CurrentProfil.Prezime + "\nVerzija: " + DependencyService.Get<IMessage>().VersionName() + "\nPrimjer Soft d.o.o.\nPrimjerna ulica 1, 10000 Grad", "OK");
                }, ToolbarItemOrder.Secondary, 4));
            }
            else
            {
                ToolbarItems.Add(new ToolbarItem("Više", "more", async () =>
                {
                    // The branches below compare against these exact labels, so a label changed
                    // here must be changed in its branch too; "Izlaz" or dismissing the sheet
                    // matches no branch and does nothing.
                    var action = await DisplayActionSheet(null, "Izlaz", null, "Promjena PIN-a", "Reset podataka", "Pošalji SVE završene dokumente", "Licenca ZXing", "O programu");

                    if (action == "Promjena PIN-a")
                    {
                        var myPage = new ChangePinPage();

                        await Navigation.PushAsync(myPage);
                    }
                    else if (action == "Reset podataka")
                    {
                        if (await DisplayAlert("Reset podataka", "Jeste li sigurni da želite napraviti reset pozadinskih podataka?", "DA", "NE"))
                        {
                            if (await DisplayAlert("Reset podataka", "Ovom operacijom će se pobrisati SVE narudžbe i inventure. Jeste li sigurni da znate što radite?", "DA", "NE"))
                            {
                                IsBusy = true;
                                DependencyService.Get<ISaveAndLoad>().FactoryReset();
                                IsBusy = false;
                            }
                        }
                    }
                    else if (action == "Pošalji SVE završene dokumente")
                    {
                        await PosaljiSveDokumente();
                    }
                    else if (action == "O programu")
                    {
                        await DisplayAlert("Informacije", "Trenutni korisnik: " + App.CurrentProfil.Ime + " " + App.CurrentProfil.Prezime + "\nVerzija: " + DependencyService.Get<IMessage>().VersionName() + "\nPrimjer Soft d.o.o.\nPrimjerna ulica 1, 10000 Grad", "OK");
                    }
                    else if (action == "Licenca ZXing")
                    {
                        await Launcher.TryOpenAsync(new Uri("https://github.com/Redth/ZXing.Net.Mobile/blob/master/LICENSE.txt"));
                    }
                }, ToolbarItemOrder.Primary, 1));
            }

            var activityIndicator = new ActivityIndicator()
            {
                Color = Color.FromHex("fff"),
                VerticalOptions = LayoutOptions.Center,
                IsRunning = true
            };

            var lblPleaseWait = new Label()
            {
                Text = "Molimo pričekajte...",
                TextColor = Color.FromHex("fff"),
                VerticalOptions = LayoutOptions.Center
            };

            var sl3 = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = ColorZALVERO.Primary,
                Children =
                {
                    activityIndicator,
                    lblPleaseWait
                }
            };

            var poruka = new Frame
            {
                BackgroundColor = ColorZALVERO.Primary,
                IsVisible = false,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HasShadow = true,
                Content = sl3
            };

            // With the binding below, the overlay is visible whenever IsBusy is true; as the
            // second Grid child it is drawn over sl6.
            poruka.BindingContext = this;
            poruka.SetBinding(Frame.IsVisibleProperty, "IsBusy", converter: null, stringFormat: null);

            var popisView = new ListView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("fff"),
                SeparatorColor = ColorZALVERO.Primary,
                HasUnevenRows = true,
                ItemsSource = ProfilPopis,
                ItemTemplate = new DataTemplate(typeof(ProfilCell))
            };

            var sl4 = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.FromHex("fff"),
                Children =
                {
                    AktivniProfilPicker,
                    potvrdiBtn
                }
            };

            popisView.ItemTapped += PopisView_ItemTapped;

            //Ovo će nam postaviti selektiranog u fokus
            popisView.ItemSelected += (sender, e) => { (sender as ListView).SelectedItem = null; };

            potvrdiBtn.Clicked += (sender, e) =>
            {
                // Focusing the picker brings up its choice list, so this button is a second way to
                // open the profile selection.
                if (IsBusy) { return; }
                AktivniProfilPicker.Focus();
            };

            var pageBreaker = ViewHelper.TopBreakLine("Postavke uređaja");
            var pageBreaker2 = ViewHelper.TopBreakLine("Profil");
            var pageBreaker3 = ViewHelper.TopBreakLine("Alati");
            // Moves the tools header to the end of its space, below the list, which expands.
            pageBreaker3.VerticalOptions = LayoutOptions.End;

            var testScanBtn = new Button { Text = "Test skener", ImageSource="barcode_scan_24", TextColor = Color.White, BackgroundColor = ColorZALVERO.Primary, HorizontalOptions = LayoutOptions.FillAndExpand, Padding = 10, CornerRadius = 5 };
            testScanBtn.Clicked += TestScanBtn_Clicked;
            
            var testSolnevanBtn = new Button { Text = "Test PS Solnevan", ImageSource="check_network_outline", TextColor = Color.White, BackgroundColor = ColorZALVERO.Primary, HorizontalOptions = LayoutOptions.FillAndExpand, Padding = 10, CornerRadius = 5 };
            testSolnevanBtn.Clicked += TestSolnevanBtn_Clicked;

            StackLayout testBtns = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, Children = { testSolnevanBtn, testScanBtn } };

            var sl6 = new StackLayout
            {
                Padding = new Thickness(15),

                Children =
                {
                    pageBreaker,
                    biometricStack,
                    pageBreaker2,
                    pickerPagerLabel,
                    sl4,
                    popisView,
                    pageBreaker3,
                    testBtns
                }
            };

            // Both children share the single Grid cell, which is what lets the busy frame cover
            // the form.
            var mainLayout = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    sl6,
                    poruka
                }
            };

            Content = mainLayout;
        }

        private async void TestSolnevanBtn_Clicked(object sender, EventArgs e)
        {
            // Ignored while another action has the page busy.
            if (IsBusy) { return; }

            await SolnevanHelper.TestSolnevan(this);
        }

        private async void TestScanBtn_Clicked(object sender, EventArgs e)
        {
            #region Inicijalno
            if (IsBusy) { return; }
            IsBusy = true;
            // Same pattern as the toolbar scan action: mark busy, yield so the overlay can render,
            // then push the scanner in test mode.
            await Task.Delay(10);
            #endregion

            await Navigation.PushAsync(new MainScanner(TypeOfScan.Test, this), false);

            IsBusy = false;
        }

        private void BiometricSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            // Writes "1" or "0", the values the constructor parses to restore the switch.
            if (((Switch)sender).IsToggled)
                KeyValueHelper.InsertOrUpdate(TypeOfKey.BiometricAuthentication, "1");
            else
                KeyValueHelper.InsertOrUpdate(TypeOfKey.BiometricAuthentication, "0");
        }

        //Stavio sam ovu stvar kako bih iz ćelije ponovno pokrenuo izrađenu stranicu.
        public static void ContextParam(Profil profil, string action)
        {
            // Only "delete", "copy" and "update" are handled; any other string shows a generic
            // error alert on Current.
            switch (action)
            {
                case "delete":
                    Current.ContextDelete(profil);
                    break;
                case "copy":
                    Current.ContextCopy(profil);
                    break;
                case "update":
                    Current.ContextUpdateProfil(profil);
                    break;
                default:
                    Current.DisplayAlert("Neočekivana greška: ContextParam", "Došlo je do neočekivane greške. Pokušajte ponovno.", "OK");
                    break;
            }
        }

        private void ContextDelete(Profil profil)
        {
            try
            {
                // SingleOrDefault throws if two profiles share an Id, which the catch turns into
                // an alert; if none matches, IndexOf(null) gives -1 and nothing is deleted.
                int index = ProfilPopis.IndexOf(ProfilPopis.SingleOrDefault(pp => pp.Id == profil.Id));
                if (index == -1) { return; }

                // Related documents are removed only when DeleteProfil reports "1"; the "POS"
                // documents of every status that belong to this profile are then deleted one by
                // one.
                if (DependencyService.Get<IFileHelper>().DeleteProfil(profil) == "1")
                {
                    foreach (Dokument d in DependencyService.Get<IFileHelper>().GetAllDokumentiByStatusAndProfilId("POS", TypeOfDocStatus.All, profil.Id))
                    {
                        DependencyService.Get<IFileHelper>().DeleteDokument(d);
                    }

                    // If the deleted profile is the active one, the picker is cleared first; the
                    // change handler is still attached, so it stores -1 and refreshes the current
                    // profile.
                    if (AktivniProfilPicker.SelectedIndex == index)
                    {
                        AktivniProfilPicker.SelectedIndex = -1;
                    }
                    // Read after the possible reset, so it is -1 when the active profile was the
                    // one deleted.
                    int aktivni = AktivniProfilPicker.SelectedIndex;

                    // Both collections lose the same position, which keeps them aligned.
                    ProfilPickerList.RemoveAt(index);
                    ProfilPopis.RemoveAt(index);

                    // An active profile after the removed one moves down by one position.
                    if (aktivni > index)
                    {
                        // The handler is detached so shifting the index does not run the
                        // profile-switch logic; the shifted value is stored directly instead.
                        // Example: active 3, deleted 1, so the picker and the stored key become 2.
                        AktivniProfilPicker.SelectedIndexChanged -= AktivniProfil_SelectedIndexChanged;
                        AktivniProfilPicker.SelectedIndex = aktivni - 1;
                        AktivniProfilPicker.SelectedIndexChanged += AktivniProfil_SelectedIndexChanged;
                        KeyValueHelper.InsertOrUpdate(TypeOfKey.AktivniProfil, (aktivni - 1).ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex != null)
                    DisplayAlert("Neočekivana Greška: ContextDelete", ex.Message + "\n" + ex, "OK");
            }
        }

        private void ContextCopy(Profil profil)
        {
            try
            {
                string mogucNaziv = String.Empty;
                // Tries suffixes 1 to 998 and takes the first unused name, e.g. "Shop" with
                // "Shop.1" taken becomes "Shop.2"; if every suffix is taken, mogucNaziv stays
                // empty.
                for (int i = 1; i < 999; i++)
                {
                    if (!ProfilPopis.Any(p => p.Naziv == string.Format("{0}.{1}", profil.Naziv, i)))
                    {
                        mogucNaziv = string.Format("{0}.{1}", profil.Naziv, i);
                        break;
                    }
                }

                // Every listed setting is copied from the source, but the Id is not, so the copy
                // gets its own record when it is inserted.
                var temp = new Profil()
                {
                    Naziv = mogucNaziv,
                    UrlAdresa = profil.UrlAdresa,
                    Ime = profil.Ime,
                    Prezime = profil.Prezime,
                    WebSifra = profil.WebSifra,
                    Bljeskalica = profil.Bljeskalica,
                    DefaultKolicina = profil.DefaultKolicina,
                    ScanOnDemand = profil.ScanOnDemand,
                    Login = profil.Login,
                    WandSifra = profil.WandSifra,
                    TipNazivaArtikla = profil.TipNazivaArtikla
                };

                // Inserted into the store and then appended to both collections, at the same new
                // last position.
                DependencyService.Get<IFileHelper>().InsertProfil(temp);
                ProfilPopis.Add(temp);
                ProfilPickerList.Add(TruncateString(temp.Naziv));
            }
            catch (Exception ex)
            {
                if (ex != null)
                    DisplayAlert("Neočekivana Greška", ex.Message + "\n" + ex, "OK");
            }
        }

        private void ContextUpdateProfil(Profil profil)
        {
            // Without a try, a duplicate Id makes SingleOrDefault throw to the caller; an unknown
            // Id returns without changes.
            int index = ProfilPopis.IndexOf(ProfilPopis.SingleOrDefault(pp => pp.Id == profil.Id));
            if (index == -1) { return; }

            // Replacing by index raises a Replace change, so the list and the picker show the new
            // values in place.
            ProfilPopis[index] = profil;
            ProfilPickerList[index] = TruncateString(profil.Naziv);

            // This fires SelectedIndexChanged only when the index actually changes, so the label,
            // socket and current-profile refresh are also called directly below to cover an
            // updated profile that was already active.
            AktivniProfilPicker.SelectedIndex = index;
            IzbornikPage.UpdateProfilLabel(profil);
            App.Solnevan.CloseSocket();
            App.CurrentProfil.UpdateToCurrentProfil();
        }

        private void AktivniProfil_SelectedIndexChanged(object sender, EventArgs e)
        {
            int index = ((Picker)sender).SelectedIndex;

            // The index is stored even when it is -1, so a cleared picker also clears the saved
            // choice.
            KeyValueHelper.InsertOrUpdate(TypeOfKey.AktivniProfil, index.ToString());
            if (index != -1)
            {
                var pick = ProfilPopis[index];
                // Switching to a different profile clears its per-profile keys so settings from
                // the previous profile are not reused; SkladistaZaliheInfo is set to null while
                // the others are set to an empty string.
                if (App.CurrentProfil.Id != pick.Id)
                {
                    KeyValueHelper.InsertOrUpdate(TypeOfKey.SifraPOS, "");
                    KeyValueHelper.InsertOrUpdate(TypeOfKey.SkladistePOS, "");
                    KeyValueHelper.InsertOrUpdate(TypeOfKey.PosIni, "");
                    KeyValueHelper.InsertOrUpdate(TypeOfKey.AktivnoSkladisteSifra, "");
                    KeyValueHelper.InsertOrUpdate(TypeOfKey.RadnoSkladisteInfo, "");
                    KeyValueHelper.InsertOrUpdate(TypeOfKey.SkladistaZaliheInfo, null);
                    KeyValueHelper.InsertOrUpdate(TypeOfKey.IOS_KontoDugovanja, "");
                    KeyValueHelper.InsertOrUpdate(TypeOfKey.IOS_KontoPotrazivanja, "");
                    KeyValueHelper.InsertOrUpdate(TypeOfKey.Dospijeca_KontoDugovanja, "");
                    KeyValueHelper.InsertOrUpdate(TypeOfKey.Dospijeca_KontoPotrazivanja, "");
                    KeyValueHelper.InsertOrUpdate(TypeOfKey.PRP_AktivnoSkladisteSifra, "");
                }
            }

            // Runs for every change, including -1 and reselecting the same profile, so the socket
            // is closed and App.CurrentProfil is reloaded after the new index has been stored.
            App.Solnevan.CloseSocket();
            App.CurrentProfil.UpdateToCurrentProfil();

            // The chosen partner and warehouse in app properties are cleared on any profile
            // change.
            App.Current.Properties["partner"] = "";
            App.Current.Properties["skladiste"] = "";
        }

        private void PopisView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            //Sprječava dupliciranje stranica
            if (Navigation.NavigationStack.Count == 2)
            {
                if (IsBusy) { return; }

                try
                {
                    var profil = (Profil)e.Item;
                    ProfilPopis.IndexOf(profil);
                    Navigation.PushAsync(new SettingsPage(profil));
                }
                catch (Exception ex)
                {
                    DisplayAlert("Greška: PopisView_ItemTapped", ex.Message, "OK");
                }
            }
        }

        private async Task PosaljiSveDokumente()
        {
            try
            {
                #region Inicijalno
                IsBusy = true;
                #endregion

                try
                {
                    #region Inicijalno
                    // The stored active index; -1 means no profile is chosen, and the finally
                    // block still clears IsBusy on this early return.
                    int pID = KeyValueHelper.GetIntByKey(TypeOfKey.AktivniProfil);
                    if (pID == -1) { return; }

                    // Relies on SelectAllProfil returning profiles in the same order the picker
                    // indices were built from.
                    Profil profil = DependencyService.Get<IFileHelper>().SelectAllProfil()[pID];
                    List<string> firmVersion = DependencyService.Get<IMessage>().DeviceInfo();
                    // Device info is read by position: [0] and [1] go into mob, [2] goes after the
                    // platform name in os, and [3] is ver, so the list needs at least four
                    // entries.
                    string url = profil.UrlAdresa + "/Update/PosaljiDatoteke?kor=" + profil.Ime + " " + profil.Prezime + "&mob=" + firmVersion[0] + " " + firmVersion[1] + "&os=" + Device.RuntimePlatform + " " + firmVersion[2] + "&ver=" + firmVersion[3];
                    #endregion

                    List<string> getFiles = DependencyService.Get<IMessage>().GetSentFiles(profil.Ime, profil.Prezime, profil.UrlAdresa);
                    // A null list and an empty list both show the same notice and send nothing.
                    if (getFiles == null) { await DisplayAlert("Napomena", "Na aktivnom profilu nije poslan ni jedan dokument.", "OK"); return; }
                    if (!getFiles.Any()) { await DisplayAlert("Napomena", "Na aktivnom profilu nije poslan ni jedan dokument.", "OK"); return; }

                    //Pošto web kaže da je 20 max upload limit odradit ćemo u segmentima
                    using (var client = new HttpClient())
                    {
                        const int fileStep = 20;
                        // Ceiling division: 45 files gives (45 + 19) / 20 = 3 batches of 20, 20
                        // and 5; exactly 20 gives one.
                        int fileSegments = (getFiles.Count + fileStep - 1) / fileStep;
                        string responseContent = String.Empty;
                        HttpResponseMessage response = null;
                        for (int i = 0; i < fileSegments; i++)
                        {
                            using (var formData = new MultipartFormDataContent())
                            {
                                foreach (string f in getFiles.Skip(i * fileStep).Take(fileStep))
                                {
                                    string file = DependencyService.Get<IMessage>().ReadFile(f);
                                    // "INV" anywhere in the path marks an inventory file; every
                                    // other file is sent as an order.
                                    string code = f.Contains("INV") ? "INV_" : "NAR_";
                                    // The path is cut from the profile's surname onward, so a path
                                    // without the surname makes Substring throw and the outer
                                    // catch shows the error.
                                    string filename = f.Substring(f.IndexOf(profil.Prezime)).Replace(" ", string.Empty).Replace(".csv", string.Empty).Replace(".", string.Empty).Replace("Poslano/", string.Empty);
                                    filename = DataHelper.RemoveSpecialChar(filename);
                                    // Keeps what follows the first slash and turns the remaining
                                    // slashes into underscores; a cleaned name of "Surname/NAR/A1"
                                    // gives "NAR_NAR_A1.csv" here. With no slash, IndexOf gives
                                    // -1, +1 makes it 0, and the whole name is kept.
                                    string finalFilename = code + filename.Substring(filename.IndexOf("/") + 1).Replace("/", "_") + ".csv";
                                    // The same string serves as the form field name and as the
                                    // file name of the part.
                                    formData.Add(new StringContent(file), finalFilename, finalFilename);
                                }

                                // Batches are posted one after another; the first failing batch
                                // stops the loop, so later batches are not sent.
                                response = await client.PostAsync(url, formData);
                                if (!response.IsSuccessStatusCode)
                                {
                                    await DisplayAlert("Greška: Server", "Status: " + response.StatusCode.ToString() + "\n\nOpis: " + responseContent, "OK");
                                    // Emptying responseContent makes the final "Success" check
                                    // fail, so no success message follows an HTTP error.
                                    responseContent = String.Empty;
                                    break;
                                }
                                else
                                {
                                    responseContent = await response.Content.ReadAsStringAsync();
                                    // A 2xx reply counts as success only when its body contains
                                    // "Success"; otherwise the body is shown and sending stops.
                                    if (!responseContent.Contains("Success"))
                                    {
                                        await DisplayAlert("Greška: Web", "Opis: " + responseContent, "OK");
                                        break;
                                    }
                                }
                            }
                        }

                        //Prikaži poruku o uspjehu ostalih slučajeva ima više
                        if (responseContent.Contains("Success"))
                        { await DisplayAlert("Uspjeh", "Dokumenti su poslani.\n\nStatus: " + response.StatusCode.ToString(), "OK"); }
                    }
                }
                catch (Exception ex)
                {
                    // The message and the inner exception are both shown, covering read, path and
                    // network errors from the whole upload.
                    await DisplayAlert("Greška: Slanje Email", ex.Message + "\n" + ex.InnerException, "OK");
                }
            }
            finally
            {
                #region Inicijalno
                // Runs on every exit from the method, including the early returns and the caught
                // errors, so the overlay is always hidden afterwards.
                IsBusy = false;
                #endregion
            }
        }

        public string TruncateString(string value, int maxLength = 27)
        {
            if (string.IsNullOrEmpty(value)) return value;
            // Null or empty input comes back unchanged; a 30-character name becomes its first 27
            // characters plus "...", 30 characters in all, while a 27-character name is returned
            // as is.
            return value.Length <= maxLength ? value : value.Substring(0, maxLength) + "...";
        }
    }
}
