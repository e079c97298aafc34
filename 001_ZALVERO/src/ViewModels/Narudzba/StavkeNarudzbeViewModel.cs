/*
 * Mirrors the inventory item model for an order page. Items added, updated or deleted in
 * NarudzbaPage's KosaraObservable are written to the page's CurrentFile through ISaveAndLoad,
 * keyed by Partner, using AppendText and FindAndReplaceV1. File records are addressed by 0-based
 * list position while items show a 1-based Index string, so list and file order must stay aligned.
 */
using ZALVERO.Interfaces;
using ZALVERO.Models;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace ZALVERO.ViewModels.Narudzba
{
    public class StavkeNarudzbeViewModel : BaseViewModel
    {
        public string Partner { get; set; }

        private INavigation Navigation { get; set; }

        private NarudzbaPage _narudzbaPage { get; set; }

        public StavkeNarudzbeViewModel(INavigation navigation, NarudzbaPage narudzbaPage)
        {
            Navigation = navigation;
            _narudzbaPage = narudzbaPage;

            // Partner is copied once here; a later change to the page's partner field does not
            // reach the file calls unless Partner is set again.
            Partner = _narudzbaPage.partner;
        }

        public void AddItem(Kosara stavka)
        {
            // With 5 items the new one gets Index "6"; the list add happens before the file
            // append, and the page then scrolls to the new row.
            int count = _narudzbaPage.KosaraObservable.Count + 1;

            stavka.Index = $"{count}";

            _narudzbaPage.KosaraObservable.Add(stavka);

            DependencyService.Get<ISaveAndLoad>().AppendText(Partner, _narudzbaPage.CurrentFile, stavka.DokumentString + "\r\n");

            _narudzbaPage.ScrollToEndOfList();
        }

        public void UpdateItem(Kosara stavka, decimal kolicina, string napomena)
        {
            // Finds the position of this exact instance; FindAndReplaceV1 uses that position to
            // locate the record in the file.
            int stavkaIndex = _narudzbaPage.KosaraObservable.IndexOf(_narudzbaPage.KosaraObservable.FirstOrDefault(i => i == stavka));

            // Two decimals, plus a third when non-zero, in the app culture: 3 gives 3.00.
            stavka.Kolicina = kolicina.ToString("0.00#", App.CurrentCulture.NumberFormat) ?? "";
            stavka.Napomena = napomena;

            DependencyService.Get<ISaveAndLoad>().FindAndReplaceV1(Partner, _narudzbaPage.CurrentFile, stavkaIndex, stavka);

            _narudzbaPage.KosaraObservable[stavkaIndex] = stavka;
        }

        public ICommand DeleteCommand => new Command<Kosara>(DeleteItem);
        private async void DeleteItem(Kosara stavka)
        {
            // The topmost page's IsBusy blocks a second delete from starting while one is running.
            Page page = Navigation.NavigationStack.LastOrDefault();

            if (!page.IsBusy && stavka != null)
            {
                page.IsBusy = true;

                await Task.Delay(10);

                int stavkaIndex = _narudzbaPage.KosaraObservable.IndexOf(_narudzbaPage.KosaraObservable.FirstOrDefault(i => i == stavka));

                // The zero-quantity item replaces the file record at its position before the list
                // entry is removed.
                stavka.Kolicina = "0";

                DependencyService.Get<ISaveAndLoad>().FindAndReplaceV1(Partner, _narudzbaPage.CurrentFile, stavkaIndex, stavka);

                _narudzbaPage.KosaraObservable.RemoveAt(stavkaIndex);

                if (_narudzbaPage.KosaraObservable.Any())
                {
                    // Renumbers only from the removed position onward, because the items before it
                    // keep their places.
                    for (int i = stavkaIndex; i < _narudzbaPage.KosaraObservable.Count; i++)
                    {
                        _narudzbaPage.KosaraObservable[i].Index = (i + 1).ToString();

                        // Re-assigning the slot raises a Replace change so the row shows its new
                        // Index.
                        _narudzbaPage.KosaraObservable[i] = _narudzbaPage.KosaraObservable[i];
                    }
                }

                page.IsBusy = false;
            }
        }
    }
}
