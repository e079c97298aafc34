/*
 * Keeps an InventuraPage's item list and its backing file in step. Each add, update or delete
 * changes both the page's KosaraObservable and, through the ISaveAndLoad dependency service, the
 * page's CurrentFile keyed by Skladiste. Skladiste is read from the page once, when the model is
 * built. Items carry a 1-based Index string matching their list position, and file updates address
 * an item by its 0-based position, so list order and file order must stay aligned.
 */
using ZALVERO.Interfaces;
using ZALVERO.Models;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace ZALVERO.ViewModels.Inventura
{
    public class StavkeInventureViewModel : BaseViewModel
    {
        public string Skladiste { get; private set; }

        private INavigation Navigation { get; set; }

        private InventuraPage _inventuraPage { get; set; }

        public StavkeInventureViewModel(INavigation navigation, InventuraPage inventuraPage)
        {
            Navigation = navigation;
            _inventuraPage = inventuraPage;

            Skladiste = _inventuraPage.CurrentSkladiste;
        }

        public void AddItem(Kosara stavka)
        {
            // Index is one past the current count, so with 3 items the new one gets "4"; its
            // DokumentString line is appended to the file after the list add.
            int count = _inventuraPage.KosaraObservable.Count + 1;

            stavka.Index = $"{count}";

            _inventuraPage.KosaraObservable.Add(stavka);

            DependencyService.Get<ISaveAndLoad>().AppendTextInv(Skladiste, _inventuraPage.CurrentFile, stavka.DokumentString + "\r\n");

            _inventuraPage.ScrollToEndOfList();
        }

        public void UpdateItem(Kosara stavka, decimal kolicina, string napomena)
        {
            // The lambda compares with ==, which finds this exact instance for a class type; the
            // position found is what the file replacement uses.
            int stavkaIndex = _inventuraPage.KosaraObservable.IndexOf(_inventuraPage.KosaraObservable.FirstOrDefault(i => i == stavka));

            // The 0.00# format keeps two decimals plus a third only when non-zero, in the app
            // culture: 2.5 gives 2.50 and 1.125 stays 1.125.
            stavka.Kolicina = kolicina.ToString("0.00#", App.CurrentCulture.NumberFormat) ?? "";
            stavka.Napomena = napomena;

            DependencyService.Get<ISaveAndLoad>().FindAndReplaceInvV1(Skladiste, _inventuraPage.CurrentFile, stavkaIndex, stavka);

            _inventuraPage.KosaraObservable[stavkaIndex] = stavka;
        }

        public ICommand DeleteCommand => new Command<Kosara>(DeleteItem);
        private async void DeleteItem(Kosara stavka)
        {
            // The topmost page's IsBusy acts as a guard, so a second delete while one is running
            // is ignored.
            Page page = Navigation.NavigationStack.LastOrDefault();

            if (!page.IsBusy && stavka != null)
            {
                page.IsBusy = true;

                // Awaiting the short delay returns control to the UI loop, letting the busy state
                // show before the work runs.
                await Task.Delay(10);

                int stavkaIndex = _inventuraPage.KosaraObservable.IndexOf(_inventuraPage.KosaraObservable.FirstOrDefault(i => i == stavka));

                // The record at this position in the file is replaced with the item carrying
                // Kolicina "0"; the list then drops the item.
                stavka.Kolicina = "0";

                DependencyService.Get<ISaveAndLoad>().FindAndReplaceInvV1(Skladiste, _inventuraPage.CurrentFile, stavkaIndex, stavka);

                _inventuraPage.KosaraObservable.RemoveAt(stavkaIndex);

                if (_inventuraPage.KosaraObservable.Any())
                {
                    // Renumbering starts at the removed position: deleting item 2 of 4 leaves the
                    // items now at positions 1 and 2 relabelled "2" and "3".
                    for (int i = stavkaIndex; i < _inventuraPage.KosaraObservable.Count; i++)
                    {
                        _inventuraPage.KosaraObservable[i].Index = (i + 1).ToString();

                        // Assigning the item to its own slot raises a Replace change on the
                        // ObservableCollection, so the list redraws the new Index.
                        _inventuraPage.KosaraObservable[i] = _inventuraPage.KosaraObservable[i];
                    }
                }

                page.IsBusy = false;
            }
        }
    }
}
