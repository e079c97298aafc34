/*
 * Holds a sortable list of PrometPOS lines with their summed Iznos and a caption saying when the
 * data was generated. The unsorted input is kept in _source, so each later SortCollection call
 * re-sorts the same data. Each sort builds a new ObservableCollection and raises changes for the
 * list, Total and TotalText together. The first order comes from the stored DnevniPrometi_Sort
 * value.
 */
using ZALVERO.Extensions;
using ZALVERO.Helpers;
using ZALVERO.Models.Dto;
using ZALVERO.Models.Manager;
using ZALVERO.Shared.Constants;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace ZALVERO.ViewModels.Manager
{
    public class DnevniPrometiPOSViewModel : BaseViewModel
    {
        private IEnumerable<PrometPOS> _source;

        private ObservableCollection<PrometPOS> _dnevniPrometPOS;

        private string _infoText;

        /// <summary>
        /// Recomputed from the current collection on every read, so re-sorting leaves it unchanged;
        /// TotalText shows it with two decimals and group separators, followed by App.Novac.
        /// </summary>
        public decimal Total => _dnevniPrometPOS.Sum(x => x.Iznos);
        public string TotalText => $"{Total:N2} {App.Novac}";

        public ObservableCollection<PrometPOS> DnevniPrometCollection
        {
            get
            {
                return _dnevniPrometPOS;
            }
            // Only replacing the whole collection refreshes Total and TotalText; adding or
            // removing items inside it raises no change for them.
            set
            {
                _dnevniPrometPOS = value;
                OnPropertyChanged(nameof(DnevniPrometCollection));
                OnPropertyChanged(nameof(Total));
                OnPropertyChanged(nameof(TotalText));
            }
        }

        public string Date { get; private set; }

        public string InfoText
        {
            get
            {
                return _infoText;
            }
            set
            {
                _infoText = value;
                OnPropertyChanged(nameof(InfoText));
                // Date has no notifying setter, so its change is announced here; SetInfo assigns
                // Date before InfoText so the new value is ready when this fires.
                OnPropertyChanged(nameof(Date));
            }
        }

        public DnevniPrometiPOSViewModel(DnevniPrometiPOSDto input)
        {
            // The collection is set before the info, and input must not be null, though its
            // DnevniPrometi may be.
            SetCollection(input.DnevniPrometi);
            SetInfo(input.Info);
        }

        public void SetCollection(IEnumerable<PrometPOS> input)
        {
            // A null input becomes an empty sequence, giving an empty list and a Total of 0.
            if (input == null)
                input = Enumerable.Empty<PrometPOS>();

            // The sequence itself is kept, not a copy; a lazy query would be enumerated again on
            // each sort.
            _source = input;

            string sortValue = KeyValueHelper.GetValueByKey(TypeOfKey.DnevniPrometi_Sort);

            DnevniPrometCollection = new ObservableCollection<PrometPOS>(GetSortedCollection(input, sortValue));
        }

        public void SortCollection(string sortValue)
        {
            DnevniPrometCollection = new ObservableCollection<PrometPOS>(GetSortedCollection(_source, sortValue));
        }

        public void SetInfo(InfoDto info)
        {
            // A null info leaves Date and InfoText as they were.
            if (info != null)
            {
                // UpdateToDateTimeNow runs before DateCached and DateTimeCached are read, so the
                // caption reflects its result.
                info.UpdateToDateTimeNow();
                Date = info.DateCached ?? "";
                InfoText = $"Generirano: {info.DateTimeCached} u {info.ActiveYear}";
            }
        }

        private IEnumerable<PrometPOS> GetSortedCollection(IEnumerable<PrometPOS> input, string sort)
        {
            // The value must match one of these labels exactly; null, empty or any other text
            // falls back to ascending Sifra, and the ordered query runs when the
            // ObservableCollection constructor enumerates it.
            switch (sort)
            {
                case "Šifra uzlazno":
                    return input.OrderBy(x => x.Sifra);
                case "Šifra silazno":
                    return input.OrderByDescending(x => x.Sifra);
                case "Naziv uzlazno":
                    return input.OrderBy(x => x.Naziv);
                case "Naziv silazno":
                    return input.OrderByDescending(x => x.Naziv);
                case "Iznos uzlazno":
                    return input.OrderBy(x => x.Iznos);
                case "Iznos silazno":
                    return input.OrderByDescending(x => x.Iznos);
                default:
                    return input.OrderBy(x => x.Sifra);
            }
        }
    }
}
