/*
 * Lists the warehouses returned for the active profile's person, marks each with a local state,
 * and opens InventuraPage for a tapped one. The constructor builds the list and posts the first
 * load. DohvatiSkladista fetches the warehouses from the profile's server, or offline reads local
 * folders, and first promotes stored "NoLoad" rows to "Ready" when a load request succeeds;
 * IspuniPopis then fills the bound collection. Provjera4DWand posts a stored order number and
 * rewrites the stored status from the "0" or "1" reply. IsBusy is shared by the loader, the
 * toolbar, the back button and the tap handler, and the application properties "skladiste" and
 * "fileName" carry the chosen warehouse and file between the tap handler and OnAppearing.
 */
using ZALVERO.Helpers;
using ZALVERO.Interfaces;
using ZALVERO.Models;
using ZALVERO.Models.Db;
using ZALVERO.Models.ListViewItem;
using ZALVERO.Shared.Constants;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALVERO.Pages
{
    public class IzborSkladistaPage : ContentPage
    {
        /// <summary>
        /// Rows use IzborSkladistaCell; OnAppearing may swap ItemsSource for a projection of popis,
        /// and DohvatiSkladista sets it back to popis.
        /// </summary>
        ListView skladista;
        /// <summary>
        /// Bound row collection; every load path clears it before refilling, so reloads do not
        /// duplicate rows.
        /// </summary>
        ObservableCollection<SkladisteItem> popis;
        /// <summary>
        /// Server-side person id set only by a successful online load (0 until then); together with
        /// the warehouse code it selects the stored status rows.
        /// </summary>
        int osobaID;

        public IzborSkladistaPage()
        {
            skladista = new ListView { SeparatorColor = ColorZALVERO.Primary, BackgroundColor = Color.FromHex("fff") }; skladista.Margin = new Thickness(0, 5);
            skladista.RowHeight = 50;
            popis = new ObservableCollection<SkladisteItem>();

            Title = "Izbor Skladišta";
            BackgroundColor = Color.FromHex("fff");

            // Binding the ObservableCollection lets rows appear as the loaders add items, without
            // reassigning the source.
            skladista.ItemsSource = popis;
            skladista.ItemTemplate = new DataTemplate(typeof(IzborSkladistaCell));
            skladista.ItemTapped += Skladista_ItemTapped;

            var loadind = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Color = ColorZALVERO.Primary,
                IsRunning = true
            };

            var izrada = new Label
            {
                Text = "Učitavanje u tijeku...",
                TextColor = ColorZALVERO.Primary,
                VerticalTextAlignment = TextAlignment.Center
            };

            var layoutCurrent = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.StartAndExpand, //pozicija stack-a u odnosu na roditelja, x os
                Padding = new Thickness(15, 15, 0, 0),
                Children = { loadind, izrada } // lista prikazanih comanda
            };
            // The loading row binds its visibility to this page's IsBusy, so it is shown exactly
            // while a load has the flag set.
            layoutCurrent.BindingContext = this;
            layoutCurrent.SetBinding(IsVisibleProperty, "IsBusy", BindingMode.Default);

            // A manual refresh is ignored while a load is running; the returned list is discarded
            // because the loader fills popis itself.
            this.ToolbarItems.Add(new ToolbarItem("Refresh", "refresh", async () => {
                if (!IsBusy)
                {
                    IsBusy = true;
                    var json = await DohvatiSkladista();
                    IsBusy = false;
                }
            }, ToolbarItemOrder.Primary, 1));

            var sastavniceLayout = new StackLayout
            {
                Children = { layoutCurrent, skladista }
            };

            Content = sastavniceLayout;

            // The first load is posted to the main thread rather than run inline, so it starts
            // after the constructor returns and its UI changes run on that thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                IsBusy = true;
                var json = await DohvatiSkladista();
                IsBusy = false;
            });
        }

        /// <summary>
        /// Returning true marks the back press as handled, so leaving the page is blocked while a
        /// load has IsBusy set.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return IsBusy;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // The tap handler stores the chosen warehouse code here, so on return from
                // InventuraPage only that row is refreshed.
                var skladise = Application.Current.Properties["skladiste"].ToString();
                // Nothing happens when no code is pending (cleared by a previous pass) or before
                // the first load has filled popis.
                if (!string.IsNullOrWhiteSpace(skladise) && popis.Any())
                {
                    bool skladistePraznoInvDir = DependencyService.Get<ISaveAndLoad>().SkladisteEmpty(skladise);
                    var thisItem = popis.FirstOrDefault(s => s.Skladiste == skladise);
                    var list = DependencyService.Get<IFileHelper>().SelectStatusInv(osobaID, skladise);
                    if (thisItem != null)
                    {
                        // When SkladisteEmpty is false the row is shown as pending whatever the
                        // stored status, and an existing status row is forced to "Active".
                        if (!skladistePraznoInvDir)
                        {
                            if (list != null && list.Any())
                            {
                                list[0].StatusValue = "Active";
                                DependencyService.Get<IFileHelper>().UpdateStatusInv(list[0]);
                            }
                            thisItem.Warning = "?";
                            thisItem.Image = "dodaj";
                            // Assigning a new enumerable as ItemsSource makes the ListView rebuild
                            // its rows, so the changed Warning and Image are drawn.
                            skladista.ItemsSource = popis.Select(i => i);
                        }
                        else if (list != null && list.Any())
                        {
                            if (list[0].StatusValue == "NoLoad") // AK JE DB STATUS "NoLoad"
                            {
                                thisItem.Warning = "!";
                                thisItem.Image = "attention_24";
                                skladista.ItemsSource = popis.Select(i => i);
                            }
                            else if (list[0].StatusValue == "Active") // AK JE DB STATUS "Active"
                            {
                                thisItem.Warning = "?";
                                thisItem.Image = "dodaj";
                                skladista.ItemsSource = popis.Select(i => i);
                            }
                            else // AK JE DB STATUS "Ready"
                            {
                                thisItem.Warning = "";
                                thisItem.Image = "";
                                skladista.ItemsSource = popis.Select(i => i);
                            }
                        }
                        // Clearing the pending code means a later appearance without a new tap
                        // leaves the rows alone.
                        Application.Current.Properties["skladiste"] = "";
                    }
                }

            }
            catch (Exception ex)
            {
                // OnAppearing is synchronous, so the alert is shown without awaiting it.
                DisplayAlert("Greška: OnAppearing", ex.Message, "OK");
            }
        }

        private void Skladista_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Taps are ignored while a load runs, since osobaID and the rows may still change.
            if (!IsBusy)
            {
                try
                {
                    var skl = (SkladisteItem)e.Item;
                    // Stored so OnAppearing can refresh this row when the user comes back.
                    Application.Current.Properties["skladiste"] = skl.Skladiste;

                    string fileName = "";

                    // When DirEmptyInv is true a new empty file is created; otherwise the first
                    // name from DirListInv is reused.
                    bool skladistePraznoInvDir = DependencyService.Get<ISaveAndLoad>().DirEmptyInv(skl.Skladiste);
                    var selectStatus = DependencyService.Get<IFileHelper>().SelectStatusInv(osobaID, skl.Skladiste);
                    // No stored status for this person and warehouse: a "Ready" row is written
                    // first, then the file is chosen.
                    if (selectStatus.Count == 0)
                    {
                        StatusInventura statusInv = new StatusInventura
                        {
                            OsobaID = osobaID,
                            Skladiste = skl.Skladiste,
                            BrojNarudzbe = "",
                            StatusValue = "Ready",
                            Napomena = ""
                        };
                        DependencyService.Get<IFileHelper>().UpdateStatusInv(statusInv);

                        if (skladistePraznoInvDir)
                        {
                            // yyMMdd-HHmmss gives two-digit year, month and day, a dash, then
                            // 24-hour hour, minute and second: 13 characters.
                            fileName = DateTime.Now.ToString("yyMMdd-HHmmss");
                            DependencyService.Get<ISaveAndLoad>().SaveTextInv(skl.Skladiste, fileName, "");
                        }
                        else
                        {
                            fileName = DependencyService.Get<ISaveAndLoad>().DirListInv(skl.Skladiste)[0];
                        }
                        Application.Current.Properties["fileName"] = fileName;

                        // A push happens only while fewer than three pages are stacked; with a
                        // root page and this page (count 2) one push is made, and a second tap
                        // while the count is 3 opens nothing more.
                        if (Navigation.NavigationStack.Count < 3)
                        {
                            Navigation.PushAsync(new InventuraPage(osobaID, fileName, skl.Skladiste));
                        }
                    }
                    else
                    {
                        // A pending "NoLoad" order is rechecked with the server first; the check
                        // may rewrite the row to "Ready" or keep "NoLoad", and the page opens
                        // either way, even after a null result.
                        if (selectStatus[0].StatusValue == "NoLoad")
                        {
                            // Posted to the main thread so the check and navigation can be
                            // awaited; the handler itself returns before this runs.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await Provjera4DWand(osobaID, skl.Skladiste, selectStatus[0].BrojNarudzbe, selectStatus[0].Napomena);

                                if (skladistePraznoInvDir)
                                {
                                    fileName = DateTime.Now.ToString("yyMMdd-HHmmss");
                                    DependencyService.Get<ISaveAndLoad>().SaveTextInv(skl.Skladiste, fileName, "");
                                }
                                else
                                {
                                    fileName = DependencyService.Get<ISaveAndLoad>().DirListInv(skl.Skladiste)[0];
                                }
                                Application.Current.Properties["fileName"] = fileName;

                                if (Navigation.NavigationStack.Count < 3)
                                {
                                    await Navigation.PushAsync(new InventuraPage(osobaID, fileName, skl.Skladiste));
                                }
                            });
                        }
                        else
                        {
                            // Any other stored status opens the page without a server check.
                            if (skladistePraznoInvDir)
                            {
                                fileName = DateTime.Now.ToString("yyMMdd-HHmmss");
                                DependencyService.Get<ISaveAndLoad>().SaveTextInv(skl.Skladiste, fileName, "");
                            }
                            else
                            {
                                fileName = DependencyService.Get<ISaveAndLoad>().DirListInv(skl.Skladiste)[0];
                            }
                            Application.Current.Properties["fileName"] = fileName;

                            if (Navigation.NavigationStack.Count < 3)
                            {
                                Navigation.PushAsync(new InventuraPage(osobaID, fileName, skl.Skladiste));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    DisplayAlert("Exc", ex.ToString() + "\n\n", "OK");
                }
            }
        }

        async Task<List<SkladistaInventura>> DohvatiSkladista()
        {
            // Online, the list comes from the server; offline, rows are rebuilt from local folders
            // only.
            if (DependencyService.Get<IMessage>().IsOnline() == true)
            {
                // -1 means no active profile; an empty list is returned and the current rows stay.
                if (KeyValueHelper.GetIntByKey(TypeOfKey.AktivniProfil) == -1)
                {
                    return new List<SkladistaInventura>();
                }
                // The stored key is used as an index into SelectAllProfil, so it must lie within
                // that list.
                Profil profil = DependencyService.Get<IFileHelper>().SelectAllProfil()[KeyValueHelper.GetIntByKey(TypeOfKey.AktivniProfil)];
                string skladistaURL = profil.UrlAdresa + "/Osoba/SkladistaInventure";
                string ucitajParametreURL = profil.UrlAdresa + "/Osoba/SviParametriV1";
                OsobaV1 osoba = new OsobaV1
                {
                    Ime = profil.Ime,
                    Prezime = profil.Prezime,
                    Lozinka = profil.WebSifra
                };

                // The credentials are serialised by App.Solnevan.SerializeAndBase64Object into the
                // HashMessage; the same message is reused for PrijavaStat.
                HashMessage message = new HashMessage(App.Solnevan.SerializeAndBase64Object(osoba));
                // Created up front so the JsonSerializationException branch can read the body of a
                // reply that has already arrived.
                HttpResponseMessage res = new HttpResponseMessage();

                try
                {
                    // A missing first name or surname stops before any request, with an empty
                    // list.
                    if (osoba.Ime == "" || osoba.Prezime == "")
                    {
                        return new List<SkladistaInventura>();
                    }

                    using (HttpClient httpClient = new HttpClient())
                    {
                        await App.Solnevan.EchoSolnevan();
                        res = await httpClient.PostAsJsonAsync(skladistaURL, message);

                        // A non-success reply shows its status number, name and body, pops this
                        // page and returns null.
                        if (!res.IsSuccessStatusCode)
                        {
                            string temp = await res.Content.ReadAsStringAsync();
                            await DisplayAlert("Greška: " + ((int)res.StatusCode).ToString() + " " + res.StatusCode.ToString(),
                                "Web server je vratio grešku. Provjerite značenje greške i pokušajte ponovno." + "\nOpis: " + temp, "OK");
                            await Navigation.PopAsync();
                            return null;
                        }

                        // If the body does not match SkladistaInventuraMobile, a
                        // JsonSerializationException goes to the catch, which reads the raw body
                        // to choose a message.
                        var jsonr = await res.Content.ReadAsAsync<SkladistaInventuraMobile>();
                        // Set before the status pass and IspuniPopis, which both filter stored
                        // rows by this id.
                        osobaID = jsonr.OsobaID;

                        await App.Taskmania.PrijavaStat(ucitajParametreURL, message, osobaID, 21);

                        // prvo Update NoLoad statusa na Ready
                        var noLoadStatus = DependencyService.Get<IFileHelper>().SelectAllStatusInv().Where(s => s.StatusValue == "NoLoad" && s.OsobaID == osobaID);
                        if (noLoadStatus.Any())
                        {
                            // "NoLoad" rows are promoted only when the load request returns
                            // something other than "Error", "Log", "Relay", "Open" or an empty string.
                            // Promoted rows keep their Napomena and clear BrojNarudzbe.
                            var wsResult = await App.Solnevan.PosaljiZahtjev(TypeOfZahtjev.UcitajDokument, "Ucitaj", 50, 0, null, String.Empty, String.Empty);
                            await Task.Delay(100);
                            if (!String.IsNullOrEmpty(wsResult) && wsResult != "Error" && wsResult != "Log" && wsResult != "Relay" && wsResult != "Open")
                            {
                                // Runs only when the load request returned usable text, so a
                                // failed request leaves every "NoLoad" row for a later load.
                                foreach (var item in noLoadStatus)
                                {
                                    StatusInventura statusInv = new StatusInventura
                                    {
                                        OsobaID = osobaID,
                                        Skladiste = item.Skladiste,
                                        BrojNarudzbe = "",
                                        StatusValue = "Ready",
                                        Napomena = item.Napomena
                                    };
                                    DependencyService.Get<IFileHelper>().UpdateStatusInv(statusInv);
                                }
                            }
                        }


                        // ItemsSource is set back to popis because OnAppearing may have replaced
                        // it with a projection; otherwise new rows would not show.
                        popis.Clear();
                        skladista.ItemsSource = popis;
                        // IspuniPopis clears popis again and adds rows in warehouse-code order.
                        await IspuniPopis(jsonr.Skladista);

                        return jsonr.Skladista;
                    }
                }
                #region catch
                catch (Exception ex)
                {
                    // IsBusy is cleared before the alerts so the back button works while they
                    // show; the caller clears it again after return.
                    IsBusy = false;

                    if (ex is UnsupportedMediaTypeException)
                    {
                        await DisplayAlert("Greška", "Problem detekcije protokola." + "\n\nUpišite protokol u URL adresu kako se ova greška ne bi ponavljala.", "OK");
                    }
                    else if (ex is HttpRequestException || ex.ToString().Contains("Java.Net.UnknownHostException"))
                    {
                        await DisplayAlert("Greška", "Pogrešna URL adresa." + "\n\nMolimo provjerite postavke i prepravite URL adresu.", "OK");
                    }
                    else if (ex is TaskCanceledException || ex is OperationCanceledException)
                    {
                        // HttpClient timeouts surface as TaskCanceledException, which derives from
                        // OperationCanceledException.
                        await DisplayAlert("Greška", "Isteklo je vrijeme za dohvat skladišta." + "\n\nMolimo provjerite internet vezu.", "OK");
                    }
                    else if (ex is DecoderFallbackException)
                    {
                        await DisplayAlert("Greška", "Nije moguće dekodirati odgovor. Molimo provjeriti postavke globalizacije u web.config", "OK");
                    }
                    else if (ex is JsonSerializationException)
                    {
                        // The raw body picks the message: texts containing "NoPermission" or
                        // "UnknownPerson" get specific hints, anything else is shown in full.
                        string err = await res?.Content?.ReadAsStringAsync();
                        if (err == null)
                        {
                            await DisplayAlert("Obavijest", "Došlo je do greške prilikom odgovora sa servera." + "\nOpis: " + "Response is null or empty" + "\n\nMolimo pokušajte ponovno.", "OK");
                        }
                        else if (err.Contains("NoPermission"))
                        {
                            await DisplayAlert("Greška: " + "NoPermission", "Osoba '" + profil.Ime + " " + profil.Prezime + "' nije u mogućnosti koristiti modul Inventura." + "\n\nU 4D Wandu provjerite postavke na osobi. Osoba treba biti u organizacijskoj jedinici (OJPartner) i treba sadržavati korisnika iz prava pristupa (WandUser).", "OK");
                        }
                        else if (err.Contains("UnknownPerson"))
                        {
                            await DisplayAlert("Greška: " + "UnknownPerson", "Molimo provjerite ispravnost podataka WEB korisnika." + "\n(Ime, Prezime, Šifra)", "OK");
                        }
                        else
                        {
                            await DisplayAlert("Greška: JsonSerialization", "Molimo provjerite upisanu URL adresu." + "\n\nOpis:\n" + err, "OK");
                        }
                    }
                    else if (ex.ToString().Contains("Java.Net.SocketException"))
                    {
                        await DisplayAlert("Greška", "Port na kojem se pokušava uspostaviti komunikacija nije dostupan." + "\n\nURL: " + profil.UrlAdresa, "OK");
                    }
                    else
                    {
                        await DisplayAlert("Obavijest", "Došlo je do nepoznate greške.\n\nOpis:\n" + ex.ToString(), "OK");
                    }

                    // Every caught error closes the page after its alert, and the method then
                    // returns an empty list.
                    await Navigation.PopAsync();
                }
                #endregion
            }
            else
            {
                try
                {
                    // Offline rows carry only the folder name as the warehouse code; a non-empty
                    // warehouse shows "?" with the "dodaj" image.
                    if (popis.Any())
                    {
                        popis.Clear();
                    }
                    foreach (var item in DependencyService.Get<ISaveAndLoad>().List4DirInv())
                    {
                        if (DependencyService.Get<ISaveAndLoad>().SkladisteEmpty(item))
                        {
                            popis.Add(new SkladisteItem { Skladiste = item, Naziv = "", Adresa = "", Warning = "", Image = "" });
                        }
                        else
                        {
                            popis.Add(new SkladisteItem { Skladiste = item, Naziv = "", Adresa = "", Warning = "?", Image = "dodaj" });
                        }
                    }
                }
                catch
                {
                    // Any failure reading local folders is reported as data not loaded yet, and
                    // the page is closed.
                    await DisplayAlert("Upozorenje", "Podaci nisu inicijalno učitani.\nPrvo učitajte podatke s internet vezom pa možete nastaviti dalje.\n", "OK");
                    await Navigation.PopAsync();
                }
            }
            return new List<SkladistaInventura>();
        }

        async Task IspuniPopis(List<SkladistaInventura> listaSkladista)
        {
            popis.Clear();
            // All stored rows are read once and filtered per warehouse below.
            var selectAllStatus = DependencyService.Get<IFileHelper>().SelectAllStatusInv();
            foreach (var item in listaSkladista.OrderBy(o => o.Skladiste))
            {
                // A local folder is created for every returned warehouse before its row is added.
                DependencyService.Get<ISaveAndLoad>().CreateDirInv(item.Skladiste);
                // The 1 ms delay yields between warehouses.
                await Task.Delay(1);
                // SingleOrDefault throws InvalidOperationException when more than one row matches,
                // so at most one row per person and warehouse is expected.
                var tempStatus = selectAllStatus.Where(s => s.OsobaID == osobaID && s.Skladiste == item.Skladiste).SingleOrDefault();
                if (tempStatus != null) // Ako ima statusa za skladište
                {
                    // "Ready" gives a clean row and "Active" gives "?" with "dodaj".
                    if (tempStatus.StatusValue == "Ready")
                    {
                        popis.Add(new SkladisteItem { Skladiste = item.Skladiste, Naziv = item.Naziv, Adresa = item.Adresa, Warning = "", Image = "" });
                    }
                    else if (tempStatus.StatusValue == "Active")
                    {
                        popis.Add(new SkladisteItem { Skladiste = item.Skladiste, Naziv = item.Naziv, Adresa = item.Adresa, Warning = "?", Image = "dodaj" });
                    }
                    else
                    {
                        // Any other status gets a server check per warehouse: reply "0" shows "!"
                        // with "attention_24", while "1", any other text or null after an error
                        // gives a clean row.
                        if (await Provjera4DWand(osobaID, item.Skladiste, tempStatus.BrojNarudzbe, tempStatus.Napomena) == "0")
                        {
                            popis.Add(new SkladisteItem { Skladiste = item.Skladiste, Naziv = item.Naziv, Adresa = item.Adresa, Warning = "!", Image = "attention_24" });
                        }
                        else
                        {
                            popis.Add(new SkladisteItem { Skladiste = item.Skladiste, Naziv = item.Naziv, Adresa = item.Adresa, Warning = "", Image = "" });
                        }
                    }
                }
                else
                {
                    // With no stored status, local data alone decides: an empty warehouse has no
                    // marker, otherwise "?" with "dodaj".
                    if (DependencyService.Get<ISaveAndLoad>().SkladisteEmpty(item.Skladiste))
                    {
                        popis.Add(new SkladisteItem { Skladiste = item.Skladiste, Naziv = item.Naziv, Adresa = item.Adresa, Warning = "", Image = "" });
                    }
                    else
                    {
                        popis.Add(new SkladisteItem { Skladiste = item.Skladiste, Naziv = item.Naziv, Adresa = item.Adresa, Warning = "?", Image = "dodaj" });
                    }
                }
            }
        }

        /// <summary>
        /// Posts the order number to the current profile's server and maps the reply onto the
        /// stored status row for this person and warehouse.
        /// </summary>
        public async Task<string> Provjera4DWand(int osobaID, string skladiste, string brojNarudzbe, string napomena)
        {
            try
            {
                using (HttpClient httpClient = new HttpClient())
                {
                    // The order number is appended after "id=" and the body is an empty string
                    // sent as JSON.
                    var url = App.CurrentProfil.UrlAdresa + "/Narudzba/UcitanaNarudzba?id=";
                    // The request and the read of the reply are both awaited until the server answers.
                    var resultJson = await httpClient.PostAsJsonAsync(url + brojNarudzbe, "");

                    var result = await resultJson.Content.ReadAsStringAsync();
                    // Reply "0" stores "NoLoad" and keeps the order number; "1" stores "Ready" and
                    // clears it; any other reply leaves the stored row as it was and is returned
                    // unchanged.
                    if (result == "0")
                    {
                        StatusInventura statusInv = new StatusInventura
                        {
                            OsobaID = Convert.ToInt32(osobaID),
                            Skladiste = skladiste,
                            BrojNarudzbe = brojNarudzbe,
                            StatusValue = "NoLoad",
                            Napomena = napomena
                        };
                        DependencyService.Get<IFileHelper>().UpdateStatusInv(statusInv);
                    }
                    else if (result == "1")
                    {
                        StatusInventura statusInv = new StatusInventura
                        {
                            OsobaID = Convert.ToInt32(osobaID),
                            Skladiste = skladiste,
                            BrojNarudzbe = "",
                            StatusValue = "Ready",
                            Napomena = napomena
                        };
                        DependencyService.Get<IFileHelper>().UpdateStatusInv(statusInv);
                    }
                    return result;
                }
            }
            catch (Exception ex)
            {
                // Errors return null, which callers treat the same as any reply other than "0".
                await DisplayAlert("Error: Provjera učitane inventure u 4D Wand", ex.Message, "OK");
                return null;
            }
        }

        /// <summary>
        /// Guarded reload like the Refresh toolbar item: it does nothing while IsBusy is set.
        /// </summary>
        async void cxc()
        {
            if (!IsBusy)
            {
                IsBusy = true;
                var json = await DohvatiSkladista();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Reloads without checking IsBusy first, like the constructor's first load.
        /// </summary>
        async void cxd()
        {
            IsBusy = true;
            var json = await DohvatiSkladista();
            IsBusy = false;
        }
    }
}
