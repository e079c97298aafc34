/*
 * Edits the serial or lot numbers attached to one document line, for a stacking-order line, a
 * receipt-preparation line or any StavkaBase line. A constructor copies the line's
 * SerijskiLotLista into an observable collection. Insert and delete then change that collection
 * and the line's list in parallel, at the same indexes. Navigation commands open input and scan
 * pages that get this view model back, and they use the top page's IsBusy to block repeated taps.
 * UpdateView runs after each change to notify the line, recompute the total quantity and renumber
 * the entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Collections.ObjectModel;
using ZALVERO.Models.Shared;
using Xamarin.Forms;
using ZALVERO.Views.Shared.SerijskiLot;
using ZALVERO.Shared.Constants;
using Xamarin.Forms.Internals;
using ZALVERO.Models.NaloziZaSlaganje;
using ZALVERO.Models.PripremePrimki;

namespace ZALVERO.ViewModels
{

    /// <summary>
    /// Preserve keeps all members when the Xamarin linker strips unused code, since they are
    /// reached only through bindings.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class SerijskiLotViewModel : BaseViewModel
    {
        INavigation Navigation { get; set; }
        public TipDokumenta TipDok { get; set; }
        /// <summary>
        /// True by default; only the receipt-preparation constructor turns it off.
        /// </summary>
        public bool Validate { get; set; } = true;

        public bool IsLot { get; set; }
        public bool IsNotLot
        {
            get { return !IsLot; }
        }

        /// <summary>
        /// The observable copy of the line's list; both must keep the same order because updates
        /// write to the same index in each.
        /// </summary>
        ObservableCollection<SerijskiLotStavke> _stavke;
        public ObservableCollection<SerijskiLotStavke> SerijskiLotCollection
        {
            get { return _stavke; }
            set
            {
                // Setting a new collection refreshes totals and numbering before the change is
                // announced.
                if (_stavke != value)
                {
                    _stavke = value;
                    UpdateView();
                    OnPropertyChanged("SerijskiLotCollection");
                }
            }
        }

        object _stavka;
        public object CurrentStavka
        {
            get { return _stavka; }
            set
            {
                if (_stavka != value)
                {
                    _stavka = value;
                    OnPropertyChanged("CurrentStavka");
                }
            }
        }

        decimal _sumaKol;
        public decimal SumaKolicina
        {
            get { return _sumaKol; }
            set
            {
                if (_sumaKol != value)
                {
                    _sumaKol = value;
                    OnPropertyChanged("SumaKolicina");
                }
            }
        }

        /// <summary>
        /// A null line leaves every field unset, including the collection, which then stays null.
        /// </summary>
        public SerijskiLotViewModel(INavigation navigation, StavkaNalogaZaSlaganje stavka)
        {
            if (stavka != null)
            {
                Navigation = navigation;
                CurrentStavka = stavka;
                IsLot = stavka.SerijskiLot == VodenjeRobe.Lot;
                TipDok = TipDokumenta.SLA;

                // An empty list is created on the line itself so later Add, Remove and Clear calls
                // have a target.
                if (stavka.SerijskiLotLista == null)
                {
                    stavka.SerijskiLotLista = new List<SerijskiLotStavke>();
                }

                SerijskiLotCollection = new ObservableCollection<SerijskiLotStavke>(stavka.SerijskiLotLista);
            }
        }

        /// <summary>
        /// Receipt preparations turn Validate off; otherwise this is the same as the stacking-order
        /// constructor with type PRP.
        /// </summary>
        public SerijskiLotViewModel(INavigation navigation, StavkaPripremePrimke stavka)
        {
            if (stavka != null)
            {
                Navigation = navigation;
                CurrentStavka = stavka;
                IsLot = stavka.SerijskiLot == VodenjeRobe.Lot;
                TipDok = TipDokumenta.PRP;
                Validate = false;

                if (stavka.SerijskiLotLista == null)
                {
                    stavka.SerijskiLotLista = new List<SerijskiLotStavke>();
                }

                SerijskiLotCollection = new ObservableCollection<SerijskiLotStavke>(stavka.SerijskiLotLista);
            }
        }

        /// <summary>
        /// The document type comes from the caller, and Validate keeps its default of true.
        /// </summary>
        public SerijskiLotViewModel(INavigation navigation, StavkaBase stavka, TipDokumenta tipDok)
        {
            if (stavka != null)
            {
                Navigation = navigation;
                CurrentStavka = stavka;
                IsLot = stavka.SerijskiLot == VodenjeRobe.Lot;
                TipDok = tipDok;

                if (stavka.SerijskiLotLista == null)
                {
                    stavka.SerijskiLotLista = new List<SerijskiLotStavke>();
                }

                SerijskiLotCollection = new ObservableCollection<SerijskiLotStavke>(stavka.SerijskiLotLista);
            }
        }

        public string SerijskiOrLotString
        {
            get
            {
                return IsLot ? @"lot" : @"serijskih";
            }
        }
        /// <summary>
        /// Recomputed on every read from the collection, not from the stored SumaKolicina.
        /// </summary>
        public decimal KolicinaSum
        {
            get { return SerijskiLotCollection.Sum(x => x.Kolicina); }
        }

        /// <summary>
        /// A stacking-order line reports its stacked quantity (SlozenaKolicina), the other line
        /// types their Kolicina. When CurrentStavka matches none of them, such as null, the result
        /// is -1.
        /// </summary>
        public decimal KolicinaStavke
        {
            get
            {
                switch (CurrentStavka)
                {
                    case StavkaNalogaZaSlaganje s: return s.SlozenaKolicina;
                    case StavkaPripremePrimke s: return s.Kolicina;
                    case StavkaBase s: return s.Kolicina;
                    default: return decimal.MinusOne;
                }
            }
        }

        /// <summary>
        /// For lots this is what remains to assign. For example, a line quantity of 10 with entries
        /// of 4 and 3 gives 10 - 7 = 3. Serial numbers always give 1, since each serial stands for
        /// one piece.
        /// </summary>
        public decimal GetRazlikuKolicina
        {
            get
            {
                if (IsLot)
                {
                    return KolicinaStavke - KolicinaSum;
                }
                else
                {
                    return decimal.One;
                }
            }
        }

        public ICommand TapCommand
        {
            get { return new Command<SerijskiLotStavke>(PushSerijskiLotView); }
        }

        /// <summary>
        /// Acts only while the list page is on top and idle. Its busy flag is held through the push
        /// and a short delay afterwards, so a double tap opens one page.
        /// </summary>
        async void PushSerijskiLotView(SerijskiLotStavke s)
        {
            var last = Navigation.NavigationStack.LastOrDefault();

            if (last is SerijskiLotListView && !last.IsBusy)
            {
                last.IsBusy = true;

                await Task.Delay(10);
                await Navigation.PushAsync(new SerijskiLotInputView(this, s));
                await Task.Delay(256);

                last.IsBusy = false;
            }
        }

        public ICommand InsertViewCommand
        {
            get { return new Command(InsertSerijskiLotView); }
        }

        /// <summary>
        /// "Insert", in any letter case, pushes an empty input page. Any other string is treated as
        /// an id and opened modally.
        /// </summary>
        async void InsertSerijskiLotView(object obj)
        {
            var last = Navigation.NavigationStack.LastOrDefault();

            if (obj is string id && !last.IsBusy)
            {
                last.IsBusy = true;
                await Task.Delay(10);

                if (string.Equals(id, "Insert", StringComparison.OrdinalIgnoreCase))
                {
                    await Navigation.PushAsync(new SerijskiLotInputView(this, string.Empty));
                }
                else
                {
                    await Navigation.PushModalAsync(new SerijskiLotInputView(this, id));
                }

                await Task.Delay(256);
                last.IsBusy = false;
            }
        }

        public ICommand ScanViewCommand
        {
            get { return new Command(ScanSerijskiLotView); }
        }

        /// <summary>
        /// Only the "Scan" argument, with the list page on top and idle, opens the scan page.
        /// </summary>
        async void ScanSerijskiLotView(object obj)
        {
            var last = Navigation.NavigationStack.LastOrDefault();

            if (obj is string id && string.Equals(id, "Scan", StringComparison.OrdinalIgnoreCase))
            {
                if (last is SerijskiLotListView view && !last.IsBusy)
                {
                    view.IsBusy = true;
                    await Task.Delay(10);

                    await Navigation.PushAsync(new SerijskiLotScanView(this));

                    await Task.Delay(256);
                    view.IsBusy = false;
                }
            }
        }

        public ICommand InsertCommand
        {
            get { return new Command<SerijskiLotStavke>(InsertSerijskiLot); }
        }

        /// <summary>
        /// A null Id marks a new entry, which is appended to both lists. An entry with an Id
        /// replaces the one with the same Id at its index in both lists. SingleOrDefault throws if
        /// two entries share that Id, and if none matches, the index is -1 and the indexer throws.
        /// </summary>
        void InsertSerijskiLot(SerijskiLotStavke sl)
        {
            sl.TipDok = TipDok;

            if (sl.Id == null)
            {
                SerijskiLotCollection.Add(sl);

                switch (CurrentStavka)
                {
                    case StavkaNalogaZaSlaganje s: s.SerijskiLotLista.Add(sl); break;
                    case StavkaPripremePrimke s: s.SerijskiLotLista.Add(sl); break;
                    case StavkaBase s: s.SerijskiLotLista.Add(sl); break;
                }
            }
            else
            {
                var postojeca = SerijskiLotCollection.SingleOrDefault(x => x.Id == sl.Id);
                var i = SerijskiLotCollection.IndexOf(postojeca);
                SerijskiLotCollection[i] = sl;

                switch (CurrentStavka)
                {
                    case StavkaNalogaZaSlaganje s: s.SerijskiLotLista[i] = sl; break;
                    case StavkaPripremePrimke s: s.SerijskiLotLista[i] = sl; break;
                    case StavkaBase s: s.SerijskiLotLista[i] = sl; break;
                }
            }

            // Saves the entry after the lists are updated, then refreshes totals and numbering.
            sl.InsertOrUpdate();
            UpdateView();
        }

        public ICommand DeleteCommand
        {
            get { return new Command(DeleteSerijskiLot); }
        }

        /// <summary>
        /// Busy is set before the argument is examined and cleared after a short delay at the end
        /// on every path, even when nothing is deleted.
        /// </summary>
        async void DeleteSerijskiLot(object obj)
        {
            var last = Navigation.NavigationStack.LastOrDefault();

            if (last.IsBusy)
                return;

            last.IsBusy = true;
            string sn = IsLot ? @"lot" : @"serijski";

            // A single entry is removed from both lists and from storage. If the request came from
            // its input page, that page is popped.
            if (obj is SerijskiLotStavke sl)
            {
                if (await last.DisplayAlert("Brisanje " + (IsLot ? "lot" : "serijskog") + " broja", $@"Jeste li sigurni da želite izbrisati {sn} broj?" +
                    $"\n\nBroj: {sl.Broj}", @"DA", @"NE"))
                {
                    SerijskiLotCollection.Remove(sl);
                    sl.Delete();

                    switch (CurrentStavka)
                    {
                        case StavkaNalogaZaSlaganje s: s.SerijskiLotLista.Remove(sl); break;
                        case StavkaPripremePrimke s: s.SerijskiLotLista.Remove(sl); break;
                        case StavkaBase s: s.SerijskiLotLista.Remove(sl); break;
                    }

                    if (last is SerijskiLotInputView)
                    {
                        await Navigation.PopAsync();
                    }
                }
            }
            else if (obj is string action && string.Equals(action, "All"))
            {
                if (last != null && SerijskiLotCollection.Any())
                {
                    if (await last.DisplayAlert("Brisanje SVIH stavki", $"Jeste li sigurni da želite izbrisati SVE stavke {SerijskiOrLotString} brojeva?", "DA", "NE"))
                    {
                        // Each entry is deleted from storage before the collection is cleared, so
                        // none is left saved.
                        SerijskiLotCollection.ForEach(x => x.Delete());
                        SerijskiLotCollection.Clear();

                        switch (CurrentStavka)
                        {
                            case StavkaNalogaZaSlaganje s: s.SerijskiLotLista.Clear(); break;
                            case StavkaPripremePrimke s: s.SerijskiLotLista.Clear(); break;
                            case StavkaBase s: s.SerijskiLotLista.Clear(); break;
                        }
                    }
                }
            }

            UpdateView();

            await Task.Delay(200);
            last.IsBusy = false;
        }

        /// <summary>
        /// The line is notified first, then SumaKolicina is summed (0 when there is no collection).
        /// RedniBroj is renumbered from 1, so after deleting the second of three entries, the rest
        /// become 1 and 2.
        /// </summary>
        void UpdateView()
        {
            switch (CurrentStavka)
            {
                case StavkaNalogaZaSlaganje s: s.UpdateView(); break;
                case StavkaPripremePrimke s: s.UpdateView(); break;
                case StavkaBase s: s.UpdateView(); break;
            }

            SumaKolicina = SerijskiLotCollection?.Sum(x => x.Kolicina) ?? decimal.Zero;

            if ((SerijskiLotCollection != null) && SerijskiLotCollection.Any())
            {
                for (int i = 0; i < SerijskiLotCollection.Count(); i++)
                {
                    SerijskiLotCollection[i].RedniBroj = i + 1;
                }
            }
        }
    }
}
