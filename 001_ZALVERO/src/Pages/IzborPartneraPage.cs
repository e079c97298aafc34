/*
 * Lists the partners of the person in the current profile and marks each one with the state of its
 * local basket and order. Partners come from a web service, or from local per-partner directories
 * when offline. A locally stored Status row ("Ready", "Active" or "NoLoad") and the partner's
 * basket files decide the list marker: none, "?" with image "dodaj", or "!" with image
 * "attention_24". The search bar and the send-all action both rely on these markers. Tapping a
 * partner makes sure a Status row and a basket file exist, then opens NarudzbaPage. Sending all
 * orders posts each "?" partner's basket file to the server and records the outcome as a Ready or
 * NoLoad Status row.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Text;
using System.Threading.Tasks;
using ZALVERO.Helpers;
using ZALVERO.Interfaces;
using ZALVERO.Models;
using ZALVERO.Models.Db;
using ZALVERO.Models.Dto;
using ZALVERO.Models.ListViewItem;
using Xamarin.Essentials;
using Xamarin.Forms;
using static ZALVERO.Helpers.ViewHelper;
using ZALVERO.Shared.Constants;

namespace ZALVERO.Pages
{
    /// <summary>
    /// Holds one master collection of partners; the list view shows either that collection or a
    /// filtered projection of it, and IsBusy is the shared guard that stops toolbar actions from
    /// overlapping a running load or send.
    /// </summary>
    public class IzborPartneraPage : ContentPage
    {
        /// <summary>
        /// ItemsSource is reassigned by the filter, by OnAppearing and by the send-all reload, so
        /// the view may point at a projection rather than at popisPartnera itself.
        /// </summary>
        private readonly ListView partneriListView = new ListView { SeparatorColor = ColorZALVERO.Primary, BackgroundColor = Color.FromHex("fff"), HasUnevenRows = true };
        /// <summary>
        /// Master list that every filter and marker update reads from; an item's Warning value ("",
        /// "?" or "!") is the state that Filter_TextChanged and PosaljiSveNarudzbe select on.
        /// </summary>
        private readonly ObservableCollection<PartnerItem> popisPartnera = new ObservableCollection<PartnerItem>();
        /// <summary>
        /// Replaced with a new list on each UcitajKosaru call and filled with the parsed lines of
        /// the one basket file being sent.
        /// </summary>
        private List<Kosara> stavkeObjekt;
        /// <summary>
        /// Cleared at the start of each send-all and filled only with server persons whose
        /// PartnerNaziv is among the partners marked "?".
        /// </summary>
        private List<Osoba> osobaNarudzba = new List<Osoba>();
        /// <summary>
        /// Built once, when the page is constructed, from App.CurrentProfil; it is serialized with
        /// App.Solnevan and sent as the request body on every SveOsobeV1 call made by this page.
        /// </summary>
        private OsobaV1 putnik = new OsobaV1(App.CurrentProfil);

        private SearchBar Filter { get; set; }
        /// <summary>
        /// Mirrors the search bar's visibility; the search toolbar item flips it.
        /// </summary>
        public bool IsFilter { get; set; }

        public IzborPartneraPage()
        {
            Title = "Izbor Partnera";
            BackgroundColor = Color.FromHex("fff");
            IsFilter = false;

            partneriListView.ItemsSource = popisPartnera;
            partneriListView.ItemTemplate = new DataTemplate(typeof(IzborPartneraCell));
            partneriListView.ItemTapped += Partneri_ItemTapped;
            // Clears the selection as soon as a row is selected, so no row stays highlighted;
            // navigation is driven by ItemTapped, not by selection.
            partneriListView.ItemSelected += (sender, e) => { var list = (ListView)sender; list.SelectedItem = null; };

            Filter = new SearchBar
            {
                Placeholder = "Pretraži",
                TextColor = ColorZALVERO.Primary,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("e0e0e0"),
                CancelButtonColor = ColorZALVERO.Primary,
                PlaceholderColor = Color.FromHex("ffffff"),
                HeightRequest = 44,
                IsVisible = IsFilter
            };
            Filter.TextChanged += Filter_TextChanged;

            var stackLayout = new StackLayout
            {
                Padding = new Thickness(0, 0),
                Children = { Filter, partneriListView }
            };

            AddToolbarItems();

            var layout = new AbsoluteLayout();
            layout.Children.Add(stackLayout,
                    new Rectangle(0f, 0f, 1f, 1f),
                    AbsoluteLayoutFlags.All);

            // The ObradaAI overlay is added after the list, so it is drawn above it and covers the
            // whole page.
            layout.Children.Add(ObradaAI("Molimo pričekajte...", this, "446e9b", "fff"),
                    new Rectangle(0f, 0f, 1f, 1f),
                    AbsoluteLayoutFlags.All);

            Content = layout;

            // Loading is posted to the main thread so the constructor can return first; partners
            // are fetched before EchoSolnevan runs, and nothing after that echo touches the UI,
            // hence ConfigureAwait(false).
            Device.BeginInvokeOnMainThread(async () =>
            {
                await DohvatiPartnere();
                await App.Solnevan.EchoSolnevan().ConfigureAwait(false);
            });
        }

        private void AddToolbarItems()
        {
            ToolbarItems.Add(new ToolbarItem("Pretraga", "search", () =>
            {
                // Hiding the bar does not clear its text, so a filter already typed stays applied
                // to the list while the bar is hidden.
                IsFilter = !IsFilter;
                Filter.IsVisible = IsFilter;
                if (IsFilter)
                    Filter.Focus();
                else
                    Filter.Unfocus();
            }, ToolbarItemOrder.Primary, 0));

            ToolbarItems.Add(new ToolbarItem("Refresh", "refresh", async () =>
            {
                // Ignored while a load or send is running; Refresh, unlike the search toggle,
                // respects IsBusy.
                if (!IsBusy)
                {
                    // Emptying the text raises Filter_TextChanged, which points the list back at
                    // the full collection before it is reloaded (if the text was already empty, no
                    // event fires).
                    Filter.Text = string.Empty;
                    await DohvatiPartnere();
                    App.Solnevan.CloseSocket();
                    await App.Solnevan.EchoSolnevan().ConfigureAwait(false);
                }

            }, ToolbarItemOrder.Primary, 1));

            // On non-iOS platforms both extra actions go into the secondary menu; on iOS they sit
            // behind a single "Više" button that opens an action sheet.
            if (!App.IsiOS)
            {
                ToolbarItems.Add(new ToolbarItem("Pošalji sve narudžbe", null, async () => await PosaljiSveNarudzbe(), ToolbarItemOrder.Secondary, 0));

                ToolbarItems.Add(new ToolbarItem("Skladišta za prikaz zalihe", null, async () =>
                {
                    await SkladistaZaPrikazZalihe();
                }, ToolbarItemOrder.Secondary, 1));
            }
            else
            {
                ToolbarItems.Add(new ToolbarItem("Više", "more", async () =>
                {
                    if (!IsBusy)
                    {
                        // The sheet returns the tapped button's text, so the comparisons below
                        // must match the titles passed here exactly; "Izlaz" or dismissing the
                        // sheet matches neither and does nothing.
                        var action = await DisplayActionSheet(null, "Izlaz", null, "Pošalji sve narudžbe", "Skladišta za prikaz zalihe");
                        if (action == "Pošalji sve narudžbe")
                        {
                            await PosaljiSveNarudzbe();
                        }
                        else if (action == "Skladišta za prikaz zalihe")
                        {
                            await SkladistaZaPrikazZalihe();
                        }
                    }
                }, ToolbarItemOrder.Primary, 2));
            }
        }

        private async Task PosaljiSveNarudzbe()
        {
            if (IsBusy == false)
            {
                // Reads the full master list, not the filtered view, so every partner marked "?"
                // is sent even when the search bar hides some of them; partners are matched by
                // name further on.
                List<string> nezavrseneNarudzbe = popisPartnera.Where(p => p.Warning == "?").Select(p => p.PartnerNaziv).ToList();
                if (nezavrseneNarudzbe.Any())
                {
                    if (await DisplayAlert($"Slanje SVIH narudžbi", $"Jeste li sigurni da želite nastaviti sa slanjem SVIH narudžbi?", "DA", "NE"))
                    {
                        try
                        {
                            await SlanjeSvihNarudzbi(nezavrseneNarudzbe);
                        }
                        catch (Exception exc)
                        {
                            // SlanjeSvihNarudzbi handles its own errors, so this alert only shows
                            // exceptions thrown outside its try block.
                            await DisplayAlert("Greška slanja narudžbi", exc.ToString(), "OK");
                        }
                    }
                }
                else
                {
                    await DisplayAlert("Napomena", "Nema narudžbi za poslati", "OK");
                }
            }
        }

        private async Task SkladistaZaPrikazZalihe()
        {
            if (IsBusy == false)
            {
                IsBusy = true;
                // The short delay lets the page react to IsBusy before the storage work begins.
                await Task.Delay(10);
                // The warehouses saved under SkladistaZaliheNAR are parsed and their Sifra values
                // are passed as the preselection; if parsing yields null, the picker opens with
                // nothing preselected.
                var selected = (DataHelper.GetSkladistaFromString(KeyValueHelper.GetValueByKey(TypeOfKey.SkladistaZaliheNAR))?.Select(x => x.Sifra)) ?? Enumerable.Empty<string>();
                var result = await App.Taskmania.SelectMultipleSkladista(Navigation, true, 1, selected);
                // A blank or whitespace result keeps the stored setting unchanged; only a
                // non-blank result overwrites it.
                if (!string.IsNullOrWhiteSpace(result))
                {
                    KeyValueHelper.InsertOrUpdate(TypeOfKey.SkladistaZaliheNAR, result);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DependencyService.Get<IMessage>().ShortAlert("Skladišta za prikaz zalihe ažurirana");
                    });
                }
                IsBusy = false;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the back press. When not busy and more than 15 partners are
            // listed, for example 16, the user must confirm before the page is popped; with 15 or
            // fewer the method returns false and the default back navigation runs.
            if (IsBusy == false && popisPartnera.Count > 15)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (await DisplayAlert("Izlaz", "Želite li napustiti Narudžbe?", "DA", "NE"))
                    {
                        await Navigation.PopAsync();
                    }
                });
                return true;
            }
            else
            {
                // While busy this returns true, so back is blocked until the current load or send
                // finishes.
                return IsBusy;
            }
        }

        // Provjera statusa prilikom učitavanja stranice.
        protected override void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                // The "partner" key is written by Partneri_ItemTapped; before any tap the lookup
                // throws, the empty catch below swallows it, and the method does nothing.
                string partner = Application.Current.Properties["partner"].ToString();
                if (!string.IsNullOrWhiteSpace(partner) && popisPartnera.Any())
                {
                    //// Provjera 4DWand za Partnere u stanju NoLoad
                    IEnumerable<Status> allStatusData = DependencyService.Get<IFileHelper>().SelectAllStatus().Where(s => s.StatusValue == "NoLoad");
                    // Handles NoLoad rows for all persons, not only for the tapped partner.
                    if (allStatusData.Any())
                    {
                        // Max compares the order numbers as strings, not as numbers: between "9"
                        // and "10" it picks "9".
                        string top = allStatusData.Select(a => a.BrojNarudzbe).Max();
                        Status ntop = allStatusData.Where(a => a.BrojNarudzbe == top).FirstOrDefault();
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            // Only that one order is checked with the server, and Provjera4DWand
                            // rewrites only its Status row; a "1" then clears the marker of every
                            // partner in the list that has a NoLoad row.
                            string result = await Provjera4DWand(ntop.OsobaID.ToString(), ntop.PartnerID.ToString(), top);
                            if (result == "1")
                            {
                                foreach (Status item in allStatusData)
                                {
                                    PartnerItem neraspakirano = popisPartnera.FirstOrDefault(i => i.PartnerID == item.PartnerID.ToString());
                                    if (neraspakirano == null)
                                        continue;
                                    neraspakirano.Warning = "";
                                    neraspakirano.Image = "";
                                    // Assigning a new projection makes the list re-read the
                                    // changed items, and it also replaces any filtered view coming
                                    // from the search bar.
                                    partneriListView.ItemsSource = popisPartnera.Select(i => i);
                                }
                            }
                        });
                    }

                    // A non-empty basket means items were added during the visit to NarudzbaPage,
                    // so the partner becomes Active and gets marked "?".
                    bool isEmpty = DependencyService.Get<ISaveAndLoad>().PertnerEmpty(partner);
                    PartnerItem item = popisPartnera.FirstOrDefault(i => i.PartnerNaziv == partner);
                    // The returned rows are ordered by the storage helper; only the first row is
                    // read or updated below.
                    List<Status> status = DependencyService.Get<IFileHelper>().SelectStatus(Convert.ToInt32(item.OsobaID ?? "0"), Convert.ToInt32(item.PartnerID ?? "0"));

                    if (item != null)
                    {
                        if (isEmpty == false)
                        {
                            if (status != null && status.Any())
                            {
                                status[0].StatusValue = "Active";
                                DependencyService.Get<IFileHelper>().UpdateStatus(status[0]);
                            }
                            item.Warning = "?";
                            item.Image = "dodaj";
                            partneriListView.ItemsSource = popisPartnera.Select(i => i);
                        }
                        else
                        {
                            // With an empty basket, a NoLoad partner keeps (or gets) the "!"
                            // marker; any other status is reset to Ready and the marker is
                            // cleared. With an empty basket and no Status row, nothing changes.
                            if (status != null && status.Any())
                            {
                                if (status[0].StatusValue == "NoLoad")
                                {
                                    item.Warning = "!";
                                    item.Image = "attention_24";
                                    partneriListView.ItemsSource = popisPartnera.Select(i => i);
                                }
                                else
                                {
                                    status[0].StatusValue = "Ready";
                                    DependencyService.Get<IFileHelper>().UpdateStatus(status[0]);
                                    item.Warning = "";
                                    item.Image = "";
                                    partneriListView.ItemsSource = popisPartnera.Select(i => i);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        private void Filter_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each result is a lazy projection over popisPartnera, so later changes to the master
            // list show up in the filtered view.
            if (string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                partneriListView.ItemsSource = popisPartnera;
            }
            else if (e.NewTextValue == "?" || e.NewTextValue.ToLower() == "neposlane")
            {
                partneriListView.ItemsSource = popisPartnera.Where(i => i.Warning == "?");
            }
            else if (e.NewTextValue == "!" || e.NewTextValue.ToLower() == "neucitane")
            {
                partneriListView.ItemsSource = popisPartnera.Where(i => i.Warning == "!");
            }
            else
            {
                // Case-insensitive substring search on the partner name: "zag" matches a partner
                // named "Zagreb d.d.".
                partneriListView.ItemsSource = popisPartnera.Where(i => i.PartnerNaziv.ToLower().Contains(e.NewTextValue.ToLower()));
            }
        }

        private void Partneri_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                PartnerItem selectedPartner = (PartnerItem)e.Item;
                // These three properties record the last tapped partner; OnAppearing reads
                // "partner" back when NarudzbaPage returns.
                Application.Current.Properties["partner"] = selectedPartner.PartnerNaziv;
                Application.Current.Properties["osobaID"] = selectedPartner.OsobaID;
                Application.Current.Properties["partnerID"] = selectedPartner.PartnerID;

                // Partners listed while offline carry the ID "0", so their Status rows are stored
                // under person and partner 0.
                int osobaID = Convert.ToInt32(selectedPartner.OsobaID);
                int partnerID = Convert.ToInt32(selectedPartner.PartnerID);

                List<Status> select = DependencyService.Get<IFileHelper>().SelectStatus(osobaID, partnerID);
                string provjera = "1";

                // With no Status row yet, a Ready row with an empty order number is inserted
                // before the basket file is chosen.
                if (select.Count == 0)
                {
                    Status status = new Status
                    {
                        OsobaID = osobaID,
                        PartnerID = partnerID,
                        BrojNarudzbe = "",
                        StatusValue = "Ready",
                    };
                    DependencyService.Get<IFileHelper>().InsertStatus(status);

                    string fileName = "";
                    // Every branch picks the basket file the same way: an empty partner directory
                    // gets a new empty file named after the current time in yyMMdd-HHmmss form (a
                    // tap at 14:05:09 ends the name in 140509); otherwise the first directory
                    // entry is reused.
                    if (DependencyService.Get<ISaveAndLoad>().DirEmpty(selectedPartner.PartnerNaziv))
                    {
                        fileName = DateTime.Now.ToString("yyMMdd-HHmmss");
                        DependencyService.Get<ISaveAndLoad>().SaveText(selectedPartner.PartnerNaziv, fileName, "");
                    }
                    else
                    {
                        fileName = DependencyService.Get<ISaveAndLoad>().DirList(selectedPartner.PartnerNaziv)[0];
                    }
                    Application.Current.Properties["fileName"] = fileName;
                    // NarudzbaPage is pushed only while the navigation stack holds fewer than
                    // three pages; at three or more, the tap still writes the properties and files
                    // but does not navigate.
                    if (Navigation.NavigationStack.Count < 3)
                        Navigation.PushAsync(new NarudzbaPage(selectedPartner.OsobaID, selectedPartner.PartnerID, fileName));
                }
                else
                {
                    // For a NoLoad partner, the server check runs first; navigation follows
                    // whatever it returns, so the check only affects the stored Status row.
                    if (select[0].StatusValue == "NoLoad")
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            provjera = await Provjera4DWand(selectedPartner.OsobaID, selectedPartner.PartnerID, select[0].BrojNarudzbe);
                            string fileName = "";
                            if (DependencyService.Get<ISaveAndLoad>().DirEmpty(selectedPartner.PartnerNaziv))
                            {
                                fileName = DateTime.Now.ToString("yyMMdd-HHmmss");
                                DependencyService.Get<ISaveAndLoad>().SaveText(selectedPartner.PartnerNaziv, fileName, "");
                            }
                            else
                            {
                                fileName = DependencyService.Get<ISaveAndLoad>().DirList(selectedPartner.PartnerNaziv)[0];
                            }
                            Application.Current.Properties["fileName"] = fileName;

                            if (Navigation.NavigationStack.Count < 3)
                                await Navigation.PushAsync(new NarudzbaPage(selectedPartner.OsobaID, selectedPartner.PartnerID, fileName));
                        });
                    }
                    else
                    {
                        string fileName = "";
                        if (DependencyService.Get<ISaveAndLoad>().DirEmpty(selectedPartner.PartnerNaziv))
                        {
                            fileName = DateTime.Now.ToString("yyMMdd-HHmmss");
                            DependencyService.Get<ISaveAndLoad>().SaveText(selectedPartner.PartnerNaziv, fileName, "");
                        }
                        else
                        {
                            fileName = DependencyService.Get<ISaveAndLoad>().DirList(selectedPartner.PartnerNaziv)[0];
                        }
                        Application.Current.Properties["fileName"] = fileName;
                        if (Navigation.NavigationStack.Count < 3)
                            Navigation.PushAsync(new NarudzbaPage(selectedPartner.OsobaID, selectedPartner.PartnerID, fileName));
                    }
                }
            }
            catch (Exception ex)
            {
                // The alert is not awaited because this event handler is synchronous.
                DisplayAlert("Greška Partner Tap", $"{ex.Message}\n{ex}", "OK");
            }
        }

        private async Task SlanjeSvihNarudzbi(List<string> nezavrseneNarudzbe)
        {
            // Does nothing but show an alert when the device reports no connection.
            if (DependencyService.Get<IMessage>().IsOnline()) //PostojiInternet
            {
                try
                {
                    IsBusy = true;
                    string Url = (App.CurrentProfil.UrlAdresa.Contains("http://") || App.CurrentProfil.UrlAdresa.Contains("https://")) ? $"{App.CurrentProfil.UrlAdresa}/Osoba/SveOsobeV1" : $"http://{App.CurrentProfil.UrlAdresa}/Osoba/SveOsobeV1";
                    string messageStr = App.Solnevan.SerializeAndBase64Object(putnik);
                    HttpClient httpClient = new HttpClient();
                    HttpResponseMessage resPartner = await httpClient.PostAsJsonAsync(Url, new HashMessage(messageStr));
                    if (!resPartner.IsSuccessStatusCode)
                    {
                        string responseContent = await resPartner.Content.ReadAsStringAsync();
                        await DisplayAlert("Greška: " + ((int)resPartner.StatusCode).ToString() + " " + resPartner.StatusCode.ToString(), "Web server je vratio grešku. Provjerite značenje greške i pokušajte ponovno.\nOpis: " + responseContent, "OK");
                        // The early return still runs the finally block, so usage is reported and
                        // IsBusy is reset.
                        return;
                    }

                    List<Osoba> osoba = await resPartner.Content.ReadAsAsync<List<Osoba>>();
                    osobaNarudzba.Clear();
                    foreach (Osoba item in osoba)
                    {
                        // Partners are matched by name only: if the server returns several persons
                        // with the same PartnerNaziv, each of them is sent.
                        if (nezavrseneNarudzbe.Contains(item.PartnerNaziv))
                        {
                            osobaNarudzba.Add(new Osoba { Ime = item.Ime, Prezime = item.Prezime, PartnerNaziv = item.PartnerNaziv, Lozinka = item.Lozinka, OsobaID = item.OsobaID, PartnerID = item.PartnerID });
                        }
                    }

                    foreach (Osoba item in osobaNarudzba)
                    {
                        string fileName = DependencyService.Get<ISaveAndLoad>().GetFileName(item.PartnerNaziv);
                        // Baskets are sent one at a time; a failure or a refusal for one partner
                        // is handled inside UcitajKosaru, and the loop moves on to the next
                        // partner.
                        await UcitajKosaru(item.PartnerNaziv, fileName, item.OsobaID, item.PartnerID);
                    }

                    // The list is cleared and pointed back at the master collection, dropping any
                    // filtered view, before DohvatiPartnere rebuilds it with the new statuses.
                    popisPartnera.Clear();
                    partneriListView.ItemsSource = popisPartnera;
                    await Task.Delay(10);
                    await DohvatiPartnere();
                }
                catch (Exception exc)
                {
                    await DisplayAlert("Greška", exc.ToString(), "OK");
                }
                finally
                {
                    // Runs on success and on failure, and reports the number of partners selected,
                    // not the number actually sent. DohvatiPartnere has already set IsBusy to
                    // false in its own finally by the time this runs.
                    await App.Taskmania.PrijavaUpotrebe(UpotrebaType.Narudzba, $"ZALVERO - Slanje SVIH narudžbi ({nezavrseneNarudzbe.Count})", 1);
                    IsBusy = false;
                }
            }
            else
            {
                await DisplayAlert("Greška", "Nema Internet veze.", "OK");
            }
        }

        private async Task UcitajKosaru(string partner, string filename, string osobaID, string partnerID)
        {
            try
            {
                // statusNapomena comes from the first Status row stored for the pair and is later
                // sent as the order's note.
                HttpClient httpClient = new HttpClient();

                int osID = Convert.ToInt32(osobaID);
                int parID = Convert.ToInt32(partnerID);

                // A pair with no status row (a basket kept without its row) is sent with no note.
                string statusNapomena = DependencyService.Get<IFileHelper>().SelectStatus(osID, parID).FirstOrDefault()?.Napomena;

                string azurirajKosaruURL = "";
                string provjeriKosaruURL = "";
                string izvrsiNarudzbuURL = "";

                // The three endpoints get the same protocol rule as elsewhere on this page; the
                // query strings carry the person and partner IDs.
                if (App.CurrentProfil.UrlAdresa.Contains("http://") || App.CurrentProfil.UrlAdresa.Contains("https://"))
                {
                    azurirajKosaruURL = $"{App.CurrentProfil.UrlAdresa}/Kosara/AzurirajKosaruMobileV1?osobaid={osobaID}&partnerid={partnerID}";
                    provjeriKosaruURL = $"{App.CurrentProfil.UrlAdresa}/Kosara/KosaraProvjeraMobile";
                    izvrsiNarudzbuURL = $"{App.CurrentProfil.UrlAdresa}/Narudzba/NarudzbaMobileV1?osobaid={osobaID}&partnerid={partnerID}";
                }
                else
                {
                    azurirajKosaruURL = $"http://{App.CurrentProfil.UrlAdresa}/kosara/AzurirajKosaruMobileV1?osobaid={osobaID}&partnerid={partnerID}";
                    provjeriKosaruURL = $"http://{App.CurrentProfil.UrlAdresa}/kosara/kosaraprovjeramobile";
                    izvrsiNarudzbuURL = $"http://{App.CurrentProfil.UrlAdresa}/Narudzba/NarudzbaMobileV1?osobaid={osobaID}&partnerid={partnerID}";
                }

                stavkeObjekt = new List<Kosara>();

                // The basket file has one item per "\n"-separated line with at least five
                // ";"-separated fields: code, quantity, price, discount and VAT. A shorter
                // non-empty line throws here, the outer catch shows an alert, and this partner's
                // order is not sent.
                string[] redovi = DependencyService.Get<ISaveAndLoad>().LoadText(partner, filename).Split('\n');
                foreach (string red in redovi)
                {
                    if (red != string.Empty)
                    {
                        string[] linija = red.Split(';');
                        
                        string sifra = linija[0];
                        string kolicina = linija[1];
                        string cijena = linija[2];
                        string rabat = linija[3];
                        string pdv = linija[4];

                        // Only the quantity has "." changed to ",": a line "A1;2.5;10,00;0;25"
                        // yields quantity "2,5", and the other fields are passed exactly as
                        // stored.
                        if (kolicina.Contains("."))
                        {
                            kolicina = kolicina.Replace('.', ',');
                        }

                        stavkeObjekt.Add(new Kosara(sifra, kolicina, cijena, rabat, pdv, string.Empty, string.Empty, 0, "-"));
                    }
                }

                // The check response is read as a list of strings without testing the status code;
                // a non-empty list is shown as unknown items.
                var resKosara = await httpClient.PostAsJsonAsync(provjeriKosaruURL, stavkeObjekt);
                var result = await resKosara.Content.ReadAsAsync<List<string>>();

                if (result.Any())
                {
                    if (!await DisplayAlert($"Nepoznati artikli - Partner: {partner}", string.Join("\r\n", result.ToArray()) + "\r\nŽelite li nastaviti?", "DA", "NE"))
                    {
                        DependencyService.Get<IMessage>().ShortAlert("Narudžba prekinuta.");
                        return;
                    }
                }


                // The basket update's response is ignored; the order call that follows is the one
                // whose success is tested.
                await httpClient.PostAsJsonAsync(azurirajKosaruURL, stavkeObjekt);
                // The note may be null when the pair has no Status row or the row has no note.
                HttpResponseMessage resNarudzba = await httpClient.PostAsJsonAsync(izvrsiNarudzbuURL, new HashMessage(statusNapomena));
                if (!resNarudzba.IsSuccessStatusCode)
                {
                    string responseContent = await resNarudzba.Content.ReadAsStringAsync();
                    await DisplayAlert("Greška: " + ((int)resNarudzba.StatusCode).ToString() + " " + resNarudzba.StatusCode.ToString(), "Web server je vratio grešku. Provjerite značenje greške i pokušajte ponovno.\nOpis: " + responseContent, "OK");
                    return;
                }

                // The basket file is moved as soon as the order post succeeds, and the status row
                // is written afterwards from the order response.
                DependencyService.Get<ISaveAndLoad>().MoveFile(partner, filename);

                // The body carries the order number as a JSON string, so the quotes are stripped:
                // "\"1234\"" is stored as 1234.
                string contentNarudzba = await resNarudzba.Content.ReadAsStringAsync();

                Status noLoadNarudzba;
                // An empty echo means App.Solnevan could not be reached, so the order is recorded
                // as NoLoad with its number; Provjera4DWand and the "!" marker can then check it
                // later.
                if (string.IsNullOrEmpty(await App.Solnevan.EchoSolnevan()))
                {
                    noLoadNarudzba = new Status
                    {
                        OsobaID = Convert.ToInt32(osobaID),
                        PartnerID = Convert.ToInt32(partnerID),
                        BrojNarudzbe = contentNarudzba.Replace("\"", ""),
                        StatusValue = "NoLoad"
                    };

                    DependencyService.Get<IFileHelper>().UpdateStatus(noLoadNarudzba);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DependencyService.Get<IMessage>().LongAlert($"Narudžba za {partner}\nuspješno odrađena, ali nije učitana u 4D Wand.\n\nGreška: Komunikator");
                    });
                }
                else
                {
                    string wsResult = await App.Solnevan.PosaljiZahtjev(TypeOfZahtjev.UcitajDokument, "Ucitaj", 50, 0, null, "", "");
                    await Task.Delay(10);

                    // A reply that is empty, "Error", "Open" or "Log" counts as a failed load; any
                    // other reply, "Relay" included, counts as success here, unlike the check in
                    // DohvatiPartnere.
                    if (string.IsNullOrEmpty(wsResult) || wsResult == "Error" || wsResult == "Open" || wsResult == "Log")
                    {
                        noLoadNarudzba = new Status
                        {
                            OsobaID = Convert.ToInt32(osobaID),
                            PartnerID = Convert.ToInt32(partnerID),
                            BrojNarudzbe = contentNarudzba.Replace("\"", ""),
                            StatusValue = "NoLoad"
                        };
                        DependencyService.Get<IFileHelper>().UpdateStatus(noLoadNarudzba);
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            DependencyService.Get<IMessage>().LongAlert($"Narudžba za {partner}\nuspješno odrađena, ali nije učitana u 4D Wand.\n\nGreška: Komunikator");
                        });
                    }
                    else
                    {
                        // On success the row goes back to Ready with no order number, so the
                        // partner shows no marker after the reload.
                        Status status = new Status
                        {
                            OsobaID = Convert.ToInt32(osobaID),
                            PartnerID = Convert.ToInt32(partnerID),
                            BrojNarudzbe = "",
                            StatusValue = "Ready",
                        };
                        DependencyService.Get<IFileHelper>().UpdateStatus(status);

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            DependencyService.Get<IMessage>().ShortAlert($"Narudžba za {partner} uspješno odrađena.");
                        });
                    }
                }

            }
            catch (Exception ex)
            {
                
                // Every exception is reported as a connection problem; if it happens before the
                // order post succeeds, the basket file stays where it was.
                await DisplayAlert("Greška!", "Molimo provjeriti Internet vezu.\nOpis greške:\n" + ex.Message, "OK");
            }
        }

        //Provera 4D Wand
        public async Task<string> Provjera4DWand(string osobaID, string partnerID, string brojNarudzbe)
        {
            // Returns the server's raw answer for the order number, or null when offline, when the
            // server returns an error status, or when an exception occurs; only "0" and "1" change
            // the stored status.
            try
            {
                using (HttpClient httpClient = new HttpClient())
                {
                    string ucitanaNarudzbaURL = (App.CurrentProfil.UrlAdresa.Contains("http://") || App.CurrentProfil.UrlAdresa.Contains("https://")) ? $"{App.CurrentProfil.UrlAdresa}/Narudzba/UcitanaNarudzba?id=" : $"http://{App.CurrentProfil.UrlAdresa}/Narudzba/UcitanaNarudzba?id=";
                    if (DependencyService.Get<IMessage>().IsOnline())
                    {
                        // The order number travels in the query string, and the body is an empty
                        // JSON string.
                        HttpResponseMessage resNarudzba = await httpClient.PostAsJsonAsync(ucitanaNarudzbaURL + brojNarudzbe, "");
                        if (!resNarudzba.IsSuccessStatusCode) return null;
                        Task<string> contentNarudzba = resNarudzba.Content.ReadAsStringAsync();
                        // "0" rewrites the row as NoLoad with the same order number; "1" rewrites
                        // it as Ready with no order number. Any other value is returned unchanged
                        // and nothing is stored.
                        if (contentNarudzba.Result == "0")
                        {
                            Status noLoadNarudzba = new Status
                            {
                                OsobaID = Convert.ToInt32(osobaID),
                                PartnerID = Convert.ToInt32(partnerID),
                                BrojNarudzbe = brojNarudzbe,
                                StatusValue = "NoLoad"
                            };
                            DependencyService.Get<IFileHelper>().UpdateStatus(noLoadNarudzba);
                        }
                        else if (contentNarudzba.Result == "1")
                        {
                            Status status = new Status
                            {
                                OsobaID = Convert.ToInt32(osobaID),
                                PartnerID = Convert.ToInt32(partnerID),
                                BrojNarudzbe = "",
                                StatusValue = "Ready",
                            };
                            DependencyService.Get<IFileHelper>().UpdateStatus(status);
                        }
                        return contentNarudzba.Result;
                    }
                    return null;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Greška: Provjera 4D Wand", ex.Message, "OK");
                return null;
            }
        }

        private async Task IspuniPopis(List<Osoba> listaPartnera)
        {
            // Rebuilds the master list from the server's persons, in name order, choosing each
            // marker from the Status row first and from the basket directory only when no row
            // exists.
            popisPartnera.Clear();
            // All Status rows are read once up front; the loop matches them by person and partner
            // ID.
            List<Status> allStatusData = DependencyService.Get<IFileHelper>().SelectAllStatus();
            foreach (Osoba item in listaPartnera.OrderBy(o => o.PartnerNaziv))
            {
                // A directory is created for every partner, so the offline path can later list
                // partners through List4Dir.
                DependencyService.Get<ISaveAndLoad>().CreateDir(item.PartnerNaziv);
                await Task.Delay(1);

                int oID = Convert.ToInt32(item.OsobaID);
                int pID = Convert.ToInt32(item.PartnerID);
                // SingleOrDefault throws when two rows share the same pair; the exception reaches
                // DohvatiPartnere's catch, which shows an alert and pops the page.
                Status results = allStatusData.Where(s => s.OsobaID == oID && s.PartnerID == pID).SingleOrDefault();
                if (results != null)
                {
                    if (results.StatusValue == "Ready")
                    {
                        popisPartnera.Add(new PartnerItem(item.PartnerNaziv, item.PartnerID, "", "", item.OsobaID, item.Adresa + ",", item.Mjesto));
                    }
                    else if (results.StatusValue == "Active")
                    {
                        popisPartnera.Add(new PartnerItem(item.PartnerNaziv, item.PartnerID, "?", "dodaj", item.OsobaID, item.Adresa + ",", item.Mjesto));
                    }
                    else
                    {
                        // For NoLoad rows the server is asked once per partner; only a "0" gives
                        // "!", while "1", other answers and null (offline or error) all show the
                        // partner without a marker.
                        string provjera = await Provjera4DWand(results.OsobaID.ToString(), results.PartnerID.ToString(), results.BrojNarudzbe);
                        if (provjera == "0")
                        {
                            popisPartnera.Add(new PartnerItem(item.PartnerNaziv, item.PartnerID, "!", "attention_24", item.OsobaID, item.Adresa + ",", item.Mjesto));
                        }
                        else
                        {
                            popisPartnera.Add(new PartnerItem(item.PartnerNaziv, item.PartnerID, "", "", item.OsobaID, item.Adresa + ",", item.Mjesto));
                        }
                    }
                }
                else
                {
                    // Without a Status row, a non-empty basket alone marks the partner "?".
                    if (!(DependencyService.Get<ISaveAndLoad>().PertnerEmpty(item.PartnerNaziv)))
                    {
                        popisPartnera.Add(new PartnerItem(item.PartnerNaziv, item.PartnerID, "?", "dodaj", item.OsobaID, item.Adresa + ",", item.Mjesto));
                    }
                    else
                    {
                        popisPartnera.Add(new PartnerItem(item.PartnerNaziv, item.PartnerID, "", "", item.OsobaID, item.Adresa + ",", item.Mjesto));
                    }
                }
            }
        }

        // Dohvat partnera iz Web servisa.
        private async Task<List<Osoba>> DohvatiPartnere()
        {
            // Online, the partner list is loaded from the server and the page is popped on any
            // failure; offline, the list is rebuilt from local directories. The returned list is
            // not used by any caller on this page.
            if (DependencyService.Get<IMessage>().IsOnline())
            {
                string Url = "";
                string ucitajParametreURL = "";
                if (App.CurrentProfil.UrlAdresa.Contains("http://") || App.CurrentProfil.UrlAdresa.Contains("https://"))
                {
                    ucitajParametreURL = $"{App.CurrentProfil.UrlAdresa}/Osoba/SviParametriV1";
                    Url = $"{App.CurrentProfil.UrlAdresa}/Osoba/SveOsobeV1";
                }
                else
                {
                    ucitajParametreURL = $"http://{App.CurrentProfil.UrlAdresa}/Osoba/SviParametriV1";
                    Url = $"http://{App.CurrentProfil.UrlAdresa}/Osoba/SveOsobeV1";
                }

                try
                {
                    IsBusy = true;
                    // The short delay lets the page react to IsBusy before the request starts.
                    await Task.Delay(100);
                    HashMessage message = new HashMessage(App.Solnevan.SerializeAndBase64Object(putnik));
                    using (HttpClient httpClient = new HttpClient())
                    {
                        HttpResponseMessage res = await httpClient.PostAsJsonAsync(Url, message);
                        if (!res.IsSuccessStatusCode)
                        {
                            string responseContent = await res.Content.ReadAsStringAsync();
                            await DisplayAlert("Greška: " + ((int)res.StatusCode).ToString() + " " + res.StatusCode.ToString(), "Web server je vratio grešku. Provjerite značenje greške i pokušajte ponovno.\nOpis: " + responseContent, "OK");
                            // A server error, or an empty person list, also pops this page, so the
                            // user lands back on the previous screen.
                            await Navigation.PopAsync();
                            return null;
                        }

                        List<Osoba> content = await res.Content.ReadAsAsync<List<Osoba>>();
                        if (!content.Any())
                        {
                            await DisplayAlert("Greška", $"Osoba nije pronađena.\nMolimo provjerite korisničke postavke (Ime, Prezime i Web Šifru).", "OK");
                            await Navigation.PopAsync();
                            return null;
                        }

                        // The first returned entry provides the person ID that is used for the
                        // usage report and for picking which NoLoad rows to retry.
                        int osobaID = Convert.ToInt32(content[0].OsobaID);
                        await App.Taskmania.PrijavaStat(ucitajParametreURL, message, osobaID, 20);

                        // Provjera statusa i učitavanje u WandStatusima
                        IEnumerable<Status> noLoadStatus = DependencyService.Get<IFileHelper>().SelectAllStatus().Where(s => s.StatusValue == "NoLoad" && s.OsobaID == osobaID);
                        // Loads pending for this person are retried with a single request; on
                        // success every NoLoad row of this person is reset to Ready without asking
                        // the server, and IspuniPopis then shows those partners with no marker.
                        if (noLoadStatus.Any())
                        {
                            string wsResult = await App.Solnevan.PosaljiZahtjev(TypeOfZahtjev.UcitajDokument, "Ucitaj", 50, 0, null, "", "");
                            await Task.Delay(100);
                            if (!string.IsNullOrEmpty(wsResult) && wsResult != "Error" && wsResult != "Log" && wsResult != "Relay" && wsResult != "Open")
                            {
                                foreach (Status item in noLoadStatus)
                                {
                                    Status status = new Status
                                    {
                                        OsobaID = osobaID,
                                        PartnerID = Convert.ToInt32(item.PartnerID),
                                        BrojNarudzbe = "",
                                        StatusValue = "Ready",
                                    };
                                    DependencyService.Get<IFileHelper>().UpdateStatus(status);
                                }
                            }
                        }

                        // IspuniPopis runs only after the retry, so it sees the updated rows; any
                        // NoLoad rows still left are checked one by one with Provjera4DWand.
                        await IspuniPopis(content);
                        return content;
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are told apart by type, or by platform exception names in the
                    // text, to give a specific hint about the address, timeout, encoding or port;
                    // every case ends by popping the page.
                    if (ex is UnsupportedMediaTypeException)
                    {
                        await DisplayAlert("Greška", $"Problem detekcije protokola.\nProvjerite upisanu URL adresu i upišite protokol kako se ova greška ne bi ponavljala.\n\nOpis:\n{ex.Message}", "OK");
                    }
                    else if (ex is HttpRequestException || ex.ToString().Contains("Java.Net.UnknownHostException"))
                    {
                        await DisplayAlert("Greška", $"Pogrešna URL adresa.\n\nMolimo provjerite postavke i prepravite URL adresu.", "OK");
                    }
                    else if (ex is TaskCanceledException || ex is OperationCanceledException)
                    {
                        await DisplayAlert("Greška", "Isteklo je vrijeme za dohvat partnera.\n\nMolimo provjerite internet vezu.", "OK");
                    }
                    else if (ex is DecoderFallbackException)
                    {
                        await DisplayAlert("Greška", "Nije moguće dekodirati odgovor. Molimo provjeriti postavke globalizacije u web.config", "OK");
                    }
                    else if (ex.ToString().Contains("Java.Net.SocketException"))
                    {
                        await DisplayAlert("Greška", $"Port na kojem se pokušava uspostaviti komunikacija nije dostupan.\n\nURL: {App.CurrentProfil.UrlAdresa}", "OK");
                    }
                    else
                    {
                        await DisplayAlert($"Nepoznata greška", $"EXC: {ex.Message}\nOpis:\n{ex.InnerException}" + ex, "OK");
                    }
                    await Navigation.PopAsync();
                }
                finally
                {
                    IsBusy = false;
                }
            }
            else
            {
                try
                {
                    // Učitavanje partnera iz lokalnog direktorija.
                    if (popisPartnera.Any())
                    {
                        popisPartnera.Clear();
                    }

                    // Offline entries carry "0" for both IDs and no address, and their marker
                    // depends only on whether the basket is empty; "!" never appears offline.
                    var lista = DependencyService.Get<ISaveAndLoad>().List4Dir();
                    foreach (string item in lista)
                    {
                        if (DependencyService.Get<ISaveAndLoad>().PertnerEmpty(item))
                        {
                            popisPartnera.Add(new PartnerItem(item, "0", "", "", "0", "", ""));
                        }
                        else
                        {
                            popisPartnera.Add(new PartnerItem(item, "0", "?", "dodaj", "0", "", ""));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The alert suggests the local data may not have been loaded yet, and the page
                    // is popped.
                    await DisplayAlert("Upozorenje", "Podaci nisu inicijalno učitani.\nPrvo učitajte podatke s internet vezom pa možete nastaviti dalje.\n\nOpis:\n" + ex.Message, "OK");
                    await Navigation.PopAsync();
                }
            }
            // Offline and after a caught exception the method returns an empty list; only a
            // successful online load returns the server's list.
            return new List<Osoba>();
        }
    }
}
