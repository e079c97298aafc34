/*
 * Wraps each client statistic in a display item, keeps those items in a master list and publishes
 * a filtered, sorted copy through IOSi each time FilterCollection runs. FilterCollection reorders
 * the master list itself, so the chosen order carries into later calls, and then narrows the
 * result by a name search and an overdue-amount test. ShowHideIOS acts as an accordion on the
 * published collection, with at most one item expanded, and remembers the last tapped item in
 * _oldIOS.
 */
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ZALVERO.Models.Manager;
using ZALVERO.Shared.Constants;
using ZALVERO.ViewModels;
using Xamarin.Forms.Internals;

namespace ZALVERO
{
    /// <summary>
    /// Keeps every member from being stripped by the linker, so bindings by name still find them.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class IOSiViewModel : BaseViewModel
    {
        public ObservableCollection<IOSVisual> IOSi
        {
            get { return _collection; }
            set
            {
                _collection = value;
                // Raising the change here lets the bound list switch to the newly assigned
                // collection.
                OnPropertyChanged("IOSi");
            }
        }

        /// <summary>
        /// Holds every item built in the constructor. It is never filtered, only reordered by
        /// SortCollection.
        /// </summary>
        private List<IOSVisual> Lista { get; set; }
        /// <summary>
        /// Holds the last item passed to ShowHideIOS and is null until the first tap.
        /// </summary>
        private IOSVisual _oldIOS = null;
        private ObservableCollection<IOSVisual> _collection;
        public IOSiViewModel(NasloviKolona naslovi, IEnumerable<StatistikaIOS> iosi, bool samoDospjeleStavke, TypeOfReport report)
        {
            Lista = new List<IOSVisual>();

            foreach (var komitent in iosi)
            {
                Lista.Add(new IOSVisual(naslovi, komitent));
            }

            // The empty sort string falls to the default case, which sorts descending by Iznos12.
            FilterCollection(samoDospjeleStavke, report,"");
        }

        public void FilterCollection(bool samoDospjeleStavke, TypeOfReport report, string sort, string pretraga = "")
        {
            SortCollection(sort);
            // Without a search, lista is the master list itself, and the new ObservableCollection
            // copies its items.
            var lista = Lista;
            if (!string.IsNullOrWhiteSpace(pretraga))
            {
                // This is a case-insensitive substring match, so pretraga "ABC" matches Naziv
                // "xabcx".
                lista = Lista.Where(i => i.Naziv.ToLower().Contains(pretraga.ToLower())).ToList();
            }

            if (samoDospjeleStavke)
            {
                // For Dospijeca only items with a positive Iznos01 stay, and every other report
                // tests Iznos11 instead.
                if (report == TypeOfReport.Dospijeca)
                {
                    IOSi = new ObservableCollection<IOSVisual>(lista.Where(i => i.Iznos01 > 0));
                }
                else
                {
                    IOSi = new ObservableCollection<IOSVisual>(lista.Where(i => i.Iznos11 > 0));
                }
            }
            else
            {
                IOSi = new ObservableCollection<IOSVisual>(lista);
            }
        }

        private void SortCollection(string sort)
        {
            // Unknown values, including the empty string, sort like "UkupnoDesc". With Iznos12 of
            // 5, 1, 3, "UkupnoAsc" gives 1, 3, 5 and any other value gives 5, 3, 1.
            switch (sort)
            {
                case "KomitentAsc":
                    Lista = Lista.OrderBy(i => i.Naziv).ToList();
                    break;
                case "KomitentDesc":
                    Lista = Lista.OrderByDescending(i => i.Naziv).ToList();
                    break;
                case "UkupnoDesc":
                    Lista = Lista.OrderByDescending(i => i.Iznos12).ToList();
                    break;

                case "UkupnoAsc":
                    Lista = Lista.OrderBy(i => i.Iznos12).ToList();
                    break;

                default:
                    Lista = Lista.OrderByDescending(i => i.Iznos12).ToList();
                    break;
            }
        }

        public void ShowHideIOS(IOSVisual product)
        {
            // Tapping the same item again toggles it, while tapping a different item collapses the
            // previous one and expands the new one.
            if (_oldIOS == product)
            {
                product.IsVisible = !product.IsVisible;
                UpdateIOS(product);
            }
            else
            {
                if (_oldIOS != null)
                {
                    _oldIOS.IsVisible = false;
                    UpdateIOS(_oldIOS);
                }
                product.IsVisible = true;
                UpdateIOS(product);
            }
            _oldIOS = product;
            // Republishing the same items in a new collection raises the IOSi change, so the list
            // rebinds.
            IOSi = new ObservableCollection<IOSVisual>(_collection);            
        }

        private void UpdateIOS(IOSVisual product)
        {
            // An item outside the currently filtered collection returns -1 and is skipped.
            var selectedIndex = _collection.IndexOf(product);
            if (selectedIndex != -1)
            {
                // Assigning the item to its own slot raises a Replace notification, so the view
                // redraws that row with its new IsVisible.
                _collection[selectedIndex] = product;

            }
        }
    }
}
