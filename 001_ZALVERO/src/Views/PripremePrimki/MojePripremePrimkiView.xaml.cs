/*
 * Shows the receipt preparations kept in the local database for the active warehouse code, and
 * lets the user change that warehouse, download their own preparations or pick free ones to add.
 * The warehouse code is read from and written to KeyValueHelper, and the view model is rebuilt
 * whenever that code changes or a download finishes. A static CurrentPage reference lets the
 * static DodajMojePRP and AppendInfoAndSave reach the page instance. IsBusy acts as a guard:
 * SetAIText sets it to true and shows an overlay, and each flow sets it back to false when it
 * ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZALVERO.Helpers;
using ZALVERO.Interfaces;
using ZALVERO.Models;
using ZALVERO.Models.PripremePrimki;
using ZALVERO.Shared.Constants;
using ZALVERO.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALVERO.Views.PripremePrimki
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MojePripremePrimkiView : ContentPage
    {
        /// <summary>
        /// Replaced rather than updated after a warehouse change or download, and BindingContext is
        /// reassigned each time.
        /// </summary>
        PripremePrimkiViewModel viewModel { get; set; }

        /// <summary>
        /// Points to the most recently constructed instance, so static callers work on that page.
        /// </summary>
        static MojePripremePrimkiView CurrentPage { get; set; }

        string SkladisteSifra { get; set; }

        public MojePripremePrimkiView()
        {
            CurrentPage = this;

            InitializeComponent();

            sortPRPicker.SelectedIndexChanged += SortPRPicker_SelectedIndexChanged;

            // One stored value feeds both the field used for filtering and the label shown to the
            // user.
            SkladisteSifra = AktivnoSkladisteSifraLabel.Text = KeyValueHelper.GetValueByKey(TypeOfKey.PRP_AktivnoSkladisteSifra);

            // Inicijalizacija i postavljanje BindingContext novog modela
            viewModel = new PripremePrimkiViewModel(Navigation, this, PripremaPrimke.GetPRPListByProfilIDAndSkladiste(SkladisteSifra));
            BindingContext = viewModel;

            SetSecondaryToolbarForiOS();

            // With no stored warehouse, the user is prompted right away, and the discard lets the
            // constructor return without waiting.
            if (string.IsNullOrWhiteSpace(SkladisteSifra))
            {
                _ = DohvatSkladista();
            }
        }

        private void SortPRPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = (Picker)sender;

            int selectedIndex = picker.SelectedIndex;

            // SelectedIndex is -1 when nothing is selected, so sorting is skipped.
            if (selectedIndex != -1)
            {
                var selectedItem = (string)picker.ItemsSource[selectedIndex];

                if (!string.IsNullOrWhiteSpace(selectedItem))
                {
                    viewModel.SortCollection(selectedItem);
                }
            }
        }

        void SetSecondaryToolbarForiOS()
        {
            // Promjeni secondary toolbar na iOS platformi
            if (App.IsiOS)
            {
                // On iOS the second toolbar item is removed and replaced by a "Više" item that
                // opens an action sheet offering the warehouse change.
                ToolbarItems.RemoveAt(1);

                ToolbarItems.Add(new ToolbarItem("Više", "more", async () =>
                {
                    var opcija = await DisplayActionSheet(null, "Izlaz", null, new string[] {
                        "Promijeni aktivno skladište"
                    });

                    if (opcija == "Promijeni aktivno skladište")
                    {
                        await DohvatSkladista();
                    }
                }, ToolbarItemOrder.Secondary, 1));
            }
        }

        public void SetAIText(string text)
        {
            // Prikaži poruku
            if (!string.IsNullOrWhiteSpace(text))
            {
                // Index 0 is the main content, so any child at index 1 is an earlier overlay and
                // is removed before the new one is added.
                if (MainLayout.Children.Count > 1)
                {
                    MainLayout.Children.RemoveAt(1);
                }

                // The proportional rectangle (0, 0, 1, 1) with AbsoluteLayoutFlags.All stretches
                // the overlay over the whole layout.
                MainLayout.Children.Add(ViewHelper.ObradaAI(text, this, "446e9b", "fff"), new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            }

            // Set even when the text is blank, so every call marks the page busy.
            IsBusy = true;
        }

        async Task DohvatSkladista()
        {
            try
            {
                // Returning here also skips the finally block's effect, since IsBusy is already
                // true from another flow.
                if (IsBusy)
                {
                    return;
                }

                SetAIText("Dohvaćam skladišta...");

                // Yields to the UI loop before the selection call starts.
                await Task.Delay(10);

                // Only a successful parse changes the label, the field, the stored key and the
                // list; otherwise nothing changes.
                if (DataHelper.TryParseStringToSkladiste(await App.Taskmania.SelectSkladiste(Navigation, false, 0, SkladisteSifra), out Skladiste selektiraniSkladiste))
                {
                    AktivnoSkladisteSifraLabel.Text = SkladisteSifra = selektiraniSkladiste.Sifra;
                    KeyValueHelper.InsertOrUpdate(TypeOfKey.PRP_AktivnoSkladisteSifra, selektiraniSkladiste.Sifra);

                    viewModel = new PripremePrimkiViewModel(Navigation, this, PripremaPrimke.GetPRPListByProfilIDAndSkladiste(SkladisteSifra));
                    BindingContext = viewModel;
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

        async void DohvatiMojePRP_Clicked(object sender, EventArgs e)
        {
            if (!IsBusy)
            {
                if (await DisplayAlert("Napomena", "Ova radnja će preuzeti Vaše pripreme primki iz 4D Wanda." +
                    "\n\nVeć preuzete pripreme primki neće biti zamijenjene ako iste i dalje imaju status 'Obrada ZALVERO' u 4D Wandu." +
                    "\n\nŽelite li nastaviti?", "DA", "NE"))
                {
                    SetAIText("Dohvaćam dokumente...");

                    // Yields to the UI loop before the download starts.
                    await Task.Delay(100);

                    var mojePrp = await SolnevanHelper.UcitajMojePRP(this);

                    // Reset right after the download, so the reconciliation below runs while the
                    // page is not busy.
                    IsBusy = false;

                    if (mojePrp != null)
                    {
                        List<PripremaPrimke> prpListInLocalDB = new List<PripremaPrimke>();

                        // Izbrisi sve nepotrebne prp koje imamo u lokalnoj bazi inace nece bit match
                        foreach (var prp in viewModel.PripremaPrimkeCollection)
                        {
                            // Reconciles by PrpId, with local {1, 2} and downloaded {2, 3} as the
                            // example: 1 is deleted locally, 2 keeps its local copy and leaves the
                            // download list, and 3 remains as new.
                            if (mojePrp.Exists(x => x.PrpId == prp.PrpId))
                            {
                                mojePrp.RemoveAll(x => x.PrpId == prp.PrpId);
                                prpListInLocalDB.Add(prp);
                            }
                            else
                            {
                                prp.Delete();
                            }
                        }

                        if (mojePrp.Any())
                        {
                            // Only downloads with no local copy are harmonised, stamped with the
                            // warehouse and profile, and saved.
                            mojePrp.ForEach(x => x.UskladiZaglavljeIStavke(x));

                            mojePrp.ForEach(AppendInfoAndSave);

                            prpListInLocalDB.AddRange(mojePrp);
                        }

                        viewModel = new PripremePrimkiViewModel(Navigation, this, prpListInLocalDB);
                        BindingContext = viewModel;

                        ((PripremePrimkiViewModel)CurrentPage.BindingContext).AddRangeOfItems(prpListInLocalDB);

                        // Restores the user's chosen sort order on the rebuilt collection.
                        if (sortPRPicker.SelectedIndex != -1)
                        {
                            var selectedItem = (string)sortPRPicker.ItemsSource[sortPRPicker.SelectedIndex];
                            CurrentPage.viewModel.SortCollection(selectedItem);
                        }
                    }
                }
            }
        }

        async void GetSkladista_Clicked(object sender, EventArgs e)
        {
            await DohvatSkladista();
        }

        async void DodajPRP_Clicked(object sender, EventArgs e)
        {
            if (!IsBusy)
            {
                var listPrp = await DohvatSlobodnihPRP();

                // A null list means an error was already shown or no warehouse was chosen, so only
                // a non-null empty list gets the "no available" message.
                if (listPrp != null && listPrp.Any())
                {
                    await Navigation.PushAsync(new MultiSelectPRPView(listPrp));
                }
                else if (listPrp != null)
                {
                    await DisplayAlert("Napomena", $"Nema dostupnih priprema primki za odabrano skladište ({SkladisteSifra})", "OK");
                }
            }
        }

        async Task<List<PripremaPrimke>> DohvatSlobodnihPRP()
        {
            try
            {
                // Prompts for a warehouse first; if the user still leaves it blank, null is
                // returned without a server call.
                if (string.IsNullOrWhiteSpace(SkladisteSifra))
                {
                    await DohvatSkladista();
                }

                SetAIText("Dohvaćam dokumente...");

                await Task.Delay(10);

                return !string.IsNullOrWhiteSpace(SkladisteSifra) ? await SolnevanHelper.DohvatiSlobodnePRP(this) : null;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Greška: DohvatSlobodnihPRP", $"Došlo je do greške. Pokušajte ponovno.\n\nOpis: {ex.Message}", "OK");

                return null;
            }
            finally
            {
                // Clears the busy flag set by SetAIText on every exit path, including errors.
                IsBusy = false;
            }
        }

        public void IzbrisiMojPRP(PripremaPrimke prp)
        {
            // Acts only when an item with the same PrpId is shown, then removes it from the
            // collection and deletes it from local storage.
            if (viewModel.PripremaPrimkeCollection.Any(x => x.PrpId == prp.PrpId))
            {
                viewModel.PripremaPrimkeCollection.Remove(prp);
                prp.Delete();
            }
        }

        /// <summary>
        /// Works on CurrentPage, so it adds to whichever instance was constructed last.
        /// </summary>
        public static async void DodajMojePRP(List<PripremaPrimke> prpList)
        {
            // Preparations already on the page are found by PrpId, with page {5, 7} and incoming
            // {7, 9} as the example: 7 is listed in the warning as "Broj. PartnerNaziv - Datum"
            // and dropped, and only 9 is saved and added.
            var presjekPreuzetihPrp = ((PripremePrimkiViewModel)CurrentPage.BindingContext).PripremaPrimkeCollection.Select(a => a.PrpId).Intersect(prpList.Select(b => b.PrpId));

            if (presjekPreuzetihPrp != null && presjekPreuzetihPrp.Any())
            {
                await CurrentPage.DisplayAlert("Upozorenje", "Navedene pripreme primki su već preuzete:" +
                    "\n\n" + string.Join("\n", prpList.Where(p => presjekPreuzetihPrp.Contains(p.PrpId)).Select(p => $"{p.Broj}. {p.PartnerNaziv} - {p.Datum}").ToList()), "OK");

                prpList = prpList.Where(p => !presjekPreuzetihPrp.Contains(p.PrpId)).ToList();
            }

            prpList.ForEach(AppendInfoAndSave);

            ((PripremePrimkiViewModel)CurrentPage.BindingContext).AddRangeOfItems(prpList);

            // The toast reports the count after duplicates are removed.
            Device.BeginInvokeOnMainThread(() =>
            {
                DependencyService.Get<IMessage>().ShortAlert($"Preuzeto priprema primki:{prpList.Count}");
            });

            if (CurrentPage.sortPRPicker.SelectedIndex != -1)
            {
                var selectedItem = (string)CurrentPage.sortPRPicker.ItemsSource[CurrentPage.sortPRPicker.SelectedIndex];
                CurrentPage.viewModel.SortCollection(selectedItem);
            }
        }

        /// <summary>
        /// Stamps each preparation with the page's warehouse code and the current profile before it
        /// is saved, so the local query by profile and warehouse finds it later.
        /// </summary>
        static void AppendInfoAndSave(PripremaPrimke prp)
        {
            prp.SkladisteSifra = CurrentPage.SkladisteSifra;
            prp.ProfilId = App.CurrentProfil.Id;
            prp.InsertOrUpdate();
        }
    }
}
