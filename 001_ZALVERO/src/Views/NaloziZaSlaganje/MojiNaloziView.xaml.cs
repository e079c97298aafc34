/*
 * Shows the current user's picking orders for the active warehouse. They are loaded from local
 * storage and bound through a NaloziZaSlaganjeViewModel, which is rebuilt whenever the warehouse
 * or the order list is replaced. The page buttons can choose another warehouse, fetch more orders
 * to pick from, sync the user's own orders with the server, check stock before opening the item
 * view, or send every order. IsBusy works as a guard against running twice: SetAIText sets it, and
 * each flow clears it when done. A static CurrentPage reference lets the static methods that add
 * and save orders reach the most recently built page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZALVERO.Models;
using ZALVERO.Models.NaloziZaSlaganje;
using ZALVERO.ViewModels;
using ZALVERO.Helpers;
using ZALVERO.Shared.Constants;
using System.Threading.Tasks;
using ZALVERO.Interfaces;

namespace ZALVERO.Views.NaloziZaSlaganje
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MojiNaloziView : ContentPage
    {
        /// <summary>
        /// Set in the constructor to the most recently built instance, so static members always act
        /// on the newest page, not on the one that called them.
        /// </summary>
        private static MojiNaloziView CurrentPage { get; set; }

        /// <summary>
        /// Replaced rather than changed when the warehouse changes or orders are synced, and
        /// BindingContext is reassigned each time to match.
        /// </summary>
        NaloziZaSlaganjeViewModel viewModel;

        /// <summary>
        /// Active warehouse code; an empty or whitespace value makes the page ask for a warehouse.
        /// </summary>
        private string SkladisteSifra { get; set; }

        public MojiNaloziView()
        {
            // Assigned before anything else so static helpers reached during setup already see
            // this page.
            CurrentPage = this;
            InitializeComponent();
            sortNalogPicker.SelectedIndexChanged += SortNalogPicker_SelectedIndexChanged;
            // The label and the property both take the stored value, so they start out equal.
            SkladisteSifra = AktivnoSkladisteSifraLabel.Text = KeyValueHelper.GetValueByKey(TypeOfKey.AktivnoSkladisteSifra);

            var nalozi = NalogZaSlaganje.GetNalogZaSlaganjeListByProfilIDAndSkladiste(SkladisteSifra);

            viewModel = new NaloziZaSlaganjeViewModel(Navigation, this, nalozi);
            BindingContext = viewModel;
            EnableButtonStavke();
            SetSecondaryToolbarForiOS();

            // Started without awaiting, so the constructor returns while the warehouse picker is
            // still open.
            if (string.IsNullOrWhiteSpace(SkladisteSifra))
            {
                DohvatSkladista();
            }
        }

        /// <summary>
        /// On iOS the second and third toolbar items are replaced by one "more" item. Index 2 is
        /// removed before index 1, so the lower index still points at the intended item.
        /// </summary>
        private void SetSecondaryToolbarForiOS()
        {
            if (App.IsiOS)
            {
                ToolbarItems.RemoveAt(2);
                ToolbarItems.RemoveAt(1);

                ToolbarItems.Add(new ToolbarItem("Više", "more", async () =>
                {
                    var result = await DisplayActionSheet(null, "Izlaz", null,
                    "Promijeni aktivno skladište",
                    "Pošalji sve naloge"
                    );

                    // The result is matched against the button captions; cancelling returns
                    // neither caption, so nothing happens.
                    if (result == "Promijeni aktivno skladište")
                    {
                        await DohvatSkladista();
                    }
                    else if (result == "Pošalji sve naloge")
                    {
                        await Send_ALL_Items(this);
                    }
                }, priority: 1, order: ToolbarItemOrder.Primary));
            }
        }

        public void EnableButtonStavke()
        {
            // The button is enabled only when at least one order is listed, and the colour shows
            // that state.
            stavkeSvihNaloga.IsEnabled = viewModel.Nalozi.Any();
            stavkeSvihNaloga.BackgroundColor = stavkeSvihNaloga.IsEnabled ? Color.FromHex("#446e9b") : Color.FromHex("#dce5ef");
        }

        async void DodajNalogeBtn_Clicked(object sender, EventArgs e)
        {
            if (!IsBusy)
            {
                // A null result means an error or no warehouse, and its message has already been
                // shown; an empty list gets its own notice.
                var nalozi = await DohvatNalogaZaSlaganje();

                if (nalozi != null && nalozi.Any())
                {
                    await Navigation.PushAsync(new MultiSelectNaloziView(nalozi));
                }
                else if (nalozi != null)
                {
                    await DisplayAlert("Napomena", $"Nema dostupnih naloga za slaganje za odabrano skladište ({SkladisteSifra})", "OK");
                }
            }
        }

        /// <summary>
        /// Keeps only the first child of the layout and puts the new overlay above it, stretched
        /// over the whole layout. IsBusy is set even when the text is empty.
        /// </summary>
        public void SetAIText(string text)
        {
            if (!string.IsNullOrWhiteSpace(text))
            {
                if (MainLayout.Children.Count > 1)
                {
                    MainLayout.Children.RemoveAt(1);
                }

                MainLayout.Children.Add(ViewHelper.ObradaAI(text, this, "446e9b", "fff"), new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            }

            IsBusy = true;
        }

        private async Task DohvatSkladista()
        {
            try
            {
                // The finally block still runs on this early return.
                if (IsBusy) return;

                SetAIText("Dohvaćam skladišta...");
                // The short delay yields to the UI loop so the overlay is drawn before the long
                // call.
                await Task.Delay(100);

                var dataString = await App.Taskmania.SelectSkladiste(Navigation, false, 0, SkladisteSifra);

                // If the returned string does not parse into a warehouse, the current warehouse
                // and list stay as they are.
                if (DataHelper.TryParseStringToSkladiste(dataString, out Models.Skladiste skladiste))
                {
                    AktivnoSkladisteSifraLabel.Text = SkladisteSifra = skladiste.Sifra;
                    // Persisted so the next page constructor starts with this warehouse.
                    KeyValueHelper.InsertOrUpdate(TypeOfKey.AktivnoSkladisteSifra, skladiste.Sifra);

                    viewModel = new NaloziZaSlaganjeViewModel(Navigation, this, NalogZaSlaganje.GetNalogZaSlaganjeListByProfilIDAndSkladiste(skladiste.Sifra));
                    BindingContext = viewModel;
                    EnableButtonStavke();
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Greška: DohvatSkladista", $"Došlo je do greške. Pokušajte ponovno.\n\nOpis: {ex.Message}", "OK");
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task<List<NalogZaSlaganje>> DohvatNalogaZaSlaganje()
        {
            try
            {
                // If no warehouse is set, one is asked for first; if the code is still empty
                // afterwards, null is returned and nothing is fetched.
                if (string.IsNullOrWhiteSpace(SkladisteSifra))
                {
                    await DohvatSkladista();
                }

                SetAIText("Dohvaćam naloge...");
                await Task.Delay(100);

                return (!string.IsNullOrWhiteSpace(SkladisteSifra)) ? await SolnevanHelper.DohvatiNalogeZaSlaganje(this) : null;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Greška: DohvatNalogaZaSlaganje", $"Došlo je do greške. Pokušajte ponovno.\n\nOpis: {ex.Message}", "OK");
                return null;
            }
            finally
            {
                IsBusy = false;
            }
        }

        public void IzbrisiMojNalogZaSlaganje(NalogZaSlaganje nalog)
        {
            // The order is deleted from storage only when an order with the same id is in the
            // list.
            if (viewModel.Nalozi.Any(x => x.NalogId == nalog.NalogId))
            {
                viewModel.Nalozi.Remove(nalog);
                nalog.Delete();
            }
        }

        private async void GetSkladista_Clicked(object sender, EventArgs e)
        {
            await DohvatSkladista();
        }

        private async void DohvatiMojeNaloge_Clicked(object sender, EventArgs e)
        {
            if (!IsBusy)
            {
                if (await DisplayAlert("Napomena", "Ova radnja će preuzeti Vaše naloge iz 4D Wanda.\n\nVeć preuzeti nalozi neće biti zamijenjeni ako isti i dalje imaju status 'Obrada ZALVERO' u 4D Wandu.\n\nŽelite li nastaviti?", "DA", "NE"))
                {

                    SetAIText("Dohvaćam naloge...");
                    await Task.Delay(100);

                    var nalozi = await SolnevanHelper.UcitajNalogeZaSlaganjeZaKorisnika(this);
                    IsBusy = false;

                    if (nalozi != null)
                    {
                        var nalozi1 = new List<NalogZaSlaganje>();

                        // Reconciles local and server orders by id: a local order that is also on
                        // the server keeps its local copy and the server copy is dropped, while a
                        // local order missing from the server is deleted. For example, local {1,2}
                        // and server {2,3} delete 1, keep the local 2, and leave 3 as new.
                        foreach (var nalog in viewModel.Nalozi)
                        {
                            if (nalozi.Exists(x => x.NalogId == nalog.NalogId))
                            {
                                nalozi.RemoveAll(x => x.NalogId == nalog.NalogId);
                                nalozi1.Add(nalog);
                            }
                            else
                            {
                                nalog.Delete();
                            }
                        }

                        // Orders left over are new: their items and status are aligned, they are
                        // stamped with warehouse and profile, saved, and appended.
                        if (nalozi.Any())
                        {
                            nalozi.ForEach(x => x.UskladiStavkeIStatus(x));
                            nalozi.ForEach(AppendInfoAndSave);
                            nalozi1.AddRange(nalozi);
                        }

                        viewModel = new NaloziZaSlaganjeViewModel(Navigation, this, nalozi1);
                        BindingContext = viewModel;
                        ((NaloziZaSlaganjeViewModel)CurrentPage.BindingContext).AddRangeOfItems(nalozi1);

                        // The chosen sort is applied again because the rebuilt view model starts
                        // unsorted.
                        if (sortNalogPicker.SelectedIndex != -1)
                        {
                            var sort = (string)sortNalogPicker.ItemsSource[sortNalogPicker.SelectedIndex];
                            CurrentPage.viewModel.SortCollection(sort);
                        }
                    }
                }
            }
        }

        async void SveStavkeBtn_Clicked(object sender, EventArgs e)
        {
            if (!IsBusy)
            {
                SetAIText("Provjeravam naloge...");
                await Task.Delay(100);

                // True means some orders were deleted during the check; then only the button state
                // is refreshed and no items are opened.
                var isDeleted = await viewModel.IzbrisiOslobodjeneNalogeIProvjeriListuNaloga(viewModel.Nalozi.ToList());

                if (isDeleted == false)
                {
                    SetAIText("Pripremam stavke...");
                    await Task.Delay(100);

                    var listaNaloga = await NapuniListuRobeDohvatiZalihu(viewModel.Nalozi.ToList());

                    if (listaNaloga != null)
                    {
                        await Navigation.PushAsync(new StavkeNalogaView(listaNaloga), true);
                    }
                }
                else
                {
                    EnableButtonStavke();
                }

                IsBusy = false;
            }
        }

        /// <summary>
        /// Collects each distinct product id across all items, asks for stock once, and writes the
        /// stock back to every item with that id. For example, orders with products {5} and {5,7}
        /// request stock for 5 and 7 only. Returns null when the stock lookup returns null.
        /// </summary>
        private async Task<List<NalogZaSlaganje>> NapuniListuRobeDohvatiZalihu(List<NalogZaSlaganje> listaNaloga)
        {
            var robe = new List<Roba>();

            foreach (var nalog in listaNaloga)
            {
                foreach (var stavka in nalog.Stavke)
                {
                    if (!robe.Exists(r => r.RobaID == stavka.RobaId))
                    {
                        robe.Add(new Roba() { RobaID = stavka.RobaId });
                    }
                }
            }

            var rezultat = await SolnevanHelper.DohvatiZalihuRobe(CurrentPage, robe);

            if (rezultat != null)
            {
                foreach (var nalog in listaNaloga)
                {
                    foreach (var stavka in nalog.Stavke)
                    {
                        var s = rezultat.SingleOrDefault(a => a.RobaID == stavka.RobaId);
                        stavka.Zaliha = s.Zaliha;
                    }
                }
            }
            else
            {
                return null;
            }

            return listaNaloga;
        }

        private void SortNalogPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = (Picker)sender;
            int selectedIndex = picker.SelectedIndex;

            // An index of -1 means nothing is selected, so nothing is sorted.
            if (selectedIndex != -1)
            {
                string selectedItem = (string)picker.ItemsSource[selectedIndex];

                if (!string.IsNullOrWhiteSpace(selectedItem))
                {
                    viewModel.SortCollection(selectedItem);
                }
            }
        }

        /// <summary>
        /// Adds orders that were picked elsewhere. Ids already in the list are reported by number,
        /// partner and date and then filtered out. For example, current {10,11} and incoming
        /// {11,12} warn about 11 and add only 12, and the toast reports 1.
        /// </summary>
        public static async void DodajMojeNalogeZaSlaganje(List<NalogZaSlaganje> nalozi)
        {
            var presjekPreuzetihNaloga = ((NaloziZaSlaganjeViewModel)CurrentPage.BindingContext).Nalozi.Select(a => a.NalogId).Intersect(nalozi.Select(b => b.NalogId));

            if (presjekPreuzetihNaloga != null && presjekPreuzetihNaloga.Any())
            {
                await CurrentPage.DisplayAlert("Upozorenje",
                    "Navedeni nalozi su već preuzeti:" +
                    "\n\n" + string.Join("\n", nalozi.Where(n => presjekPreuzetihNaloga.Contains(n.NalogId)).Select(n => $"{n.Broj}. {n.PartnerNaziv} - {n.Datum}")), "OK");

                nalozi = nalozi.Where(n => !presjekPreuzetihNaloga.Contains(n.NalogId)).ToList();
            }

            nalozi.ForEach(AppendInfoAndSave);
            ((NaloziZaSlaganjeViewModel)CurrentPage.BindingContext).AddRangeOfItems(nalozi);
            // The toast is posted on the main thread because this method can continue on another
            // context after the awaited alert.
            Device.BeginInvokeOnMainThread(() =>
            {
                DependencyService.Get<IMessage>().ShortAlert("Preuzeto naloga: " + nalozi.Count);
            });

            if (CurrentPage.sortNalogPicker.SelectedIndex != -1)
            {
                var sort = (string)CurrentPage.sortNalogPicker.ItemsSource[CurrentPage.sortNalogPicker.SelectedIndex];
                CurrentPage.viewModel.SortCollection(sort);
            }
        }

        private static void AppendInfoAndSave (NalogZaSlaganje nalog)
        {
            // An order with no items only gets a warning that is not awaited; it is still saved.
            if (nalog.Stavke == null || !nalog.Stavke.Any())
            {
                CurrentPage.DisplayAlert("Napomena", $"Na nalogu broj {nalog.Broj} za komitent \"{nalog.PartnerNaziv}\" ukupan broj stavki je nula (0).", "OK");
            }

            // Warehouse code and profile id are stamped before saving so the order is found by the
            // warehouse and profile lookup.
            nalog.SkladisteSifra = CurrentPage.SkladisteSifra;
            nalog.ProfilId = App.CurrentProfil.Id;
            nalog.InsertOrUpdate();
        }

        private async void Send_All_Clicked(object sender, EventArgs e)
        {
            await Send_ALL_Items(this);
        }

        /// <summary>
        /// The page parameter lets another page start the send, so alerts and busy state go to that
        /// page, while the busy guard checks this page.
        /// </summary>
        private async Task Send_ALL_Items(Page page)
        {
            if (!IsBusy)
            {

                if (!viewModel.Nalozi.Any())
                {
                    await page.DisplayAlert("Slanje svih naloga", "Nemate naloga za poslati.", "OK");
                    return;
                }
                else if (!await page.DisplayAlert("Slanje svih naloga", $"Jeste li sigurni da želite poslati SVE naloge za slaganje?", "DA", "NE"))
                {
                    return;
                }

                // A copy is iterated because sent orders are removed from the bound collection
                // during the loop.
                var nalozi = viewModel.Nalozi.ToList();

                foreach (var nalog in nalozi)
                {
                    var nalogInfo = $"\n\nBroj: {nalog.Broj}\nPartner: {nalog.PartnerNaziv}\nDatum: {nalog.Datum}";
                    // Items with an alert or warning status count as not fully picked; answering
                    // "NE" skips only that order.
                    var promjene = nalog.Stavke.Any(st => st.StatusColor == ColorZALVERO.Alert || st.StatusColor == ColorZALVERO.Warning);

                    if (promjene)
                    {
                        promjene = !await page.DisplayAlert("Napomena", $"Stavke naloga nisu u potpunosti složene.{nalogInfo}\n\nŽelite li nastaviti dalje?", "DA", "NE");
                    }

                    if (!promjene)
                    {
                        if (page is StavkeNalogaView stavkeNalogaView)
                        {
                            stavkeNalogaView.SetAIText($"Slanje naloga broj {nalog.Broj}\nPartner: {nalog.PartnerNaziv}");
                        }
                        else
                        {
                            SetAIText($"Slanje naloga broj {nalog.Broj}\nPartner: {nalog.PartnerNaziv}");
                        }

                        await Task.Delay(128);

                        // Only after a successful save is the order removed locally and emailed.
                        if (await SolnevanHelper.SpremiSlozeneKolicineNalogaZaSlaganje(page, nalog, nalogInfo))
                        {
                            IzbrisiMojNalogZaSlaganje(nalog);
                            await EmailHelper.SendDokument(nalog);
                        }

                        await Task.Delay(10);
                        // Busy is cleared on the page that started the send, after each order that
                        // was sent.
                        page.IsBusy = false;
                    }
                }

                // Runs after the loop so the button matches whatever orders are left.
                EnableButtonStavke();
            }
        }
    }
}
