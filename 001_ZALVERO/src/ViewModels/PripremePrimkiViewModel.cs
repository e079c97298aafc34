/*
 * Shows a list of receipt preparations, keeps it sorted by a saved choice and opens, adds or
 * releases entries from it. The second constructor reads the stored sort key and orders the list
 * through SortirajPRP. SortCollection saves a new key and rebuilds the displayed collection.
 * Tapping an entry first checks it against the user's current preparations from SolnevanHelper and
 * removes it locally if it is no longer assigned. Adds and releases keep the backing list _source
 * and the displayed collection in step.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ZALVERO.Helpers;
using ZALVERO.Models.PripremePrimki;
using ZALVERO.Shared.Constants;
using ZALVERO.Views.PripremePrimki;
using Xamarin.Forms;

namespace ZALVERO.ViewModels
{
    public class PripremePrimkiViewModel : BaseViewModel
    {
        readonly INavigation Navigation;
        readonly Page CurrentPage;
        /// <summary>
        /// Holds the caller's list itself, not a copy, so AddItem and ReleaseItem also change the
        /// list that was passed in.
        /// </summary>
        readonly IList<PripremaPrimke> _source;

        /// <summary>
        /// Keeps the given order and reads no saved sort key; Navigation and CurrentPage stay null,
        /// so OnTapped and ReleaseItem do nothing.
        /// </summary>
        public PripremePrimkiViewModel(List<PripremaPrimke> prpList)
        {
            _source = prpList;
            PripremaPrimkeCollection = new ObservableCollection<PripremaPrimke>(prpList);
        }

        public PripremePrimkiViewModel(INavigation nav, Page page, List<PripremaPrimke> prpList)
        {
            Navigation = nav;
            CurrentPage = page;
            _source = prpList;

            // A missing or blank saved key falls back to ascending by Broj.
            var sort = KeyValueHelper.GetValueByKey(TypeOfKey.PRP_Sort);
            SortPRP = string.IsNullOrWhiteSpace(sort) ? "Broj (uzlazno)" : sort;
            PripremaPrimkeCollection = new ObservableCollection<PripremaPrimke>(SortirajPRP(prpList));
        }

        ObservableCollection<PripremaPrimke> _prp;
        public ObservableCollection<PripremaPrimke> PripremaPrimkeCollection
        {
            get { return _prp; }
            set
            {
                _prp = value;
                OnPropertyChanged("PripremaPrimkeCollection");
            }
        }

        public string SortPRP { get; set; }

        /// <summary>
        /// An empty sort argument means the current SortPRP is used. Any other string that matches
        /// no case leaves the order unchanged. The Datum cases parse each date as dd.MM.yyyy; a
        /// date in another form makes ParseExact throw when the result is enumerated.
        /// </summary>
        IEnumerable<PripremaPrimke> SortirajPRP(IEnumerable<PripremaPrimke> prpList, string sort = "")
        {
            if (string.IsNullOrWhiteSpace(sort))
                sort = SortPRP;

            switch (sort)
            {
                case "Broj (uzlazno)":
                    prpList = prpList.OrderBy(x => x.Broj);
                    break;
                case "Broj (silazno)":
                    prpList = prpList.OrderByDescending(x => x.Broj);
                    break;
                case "Dobavljač (uzlazno)":
                    prpList = prpList.OrderBy(x => x.PartnerNaziv);
                    break;
                case "Dobavljač (silazno)":
                    prpList = prpList.OrderByDescending(x => x.PartnerNaziv);
                    break;
                case "Datum (uzlazno)":
                    prpList = prpList.OrderBy(x => DateTime.ParseExact(x.Datum, "dd.MM.yyyy", null));
                    break;
                case "Datum (silazno)":
                    prpList = prpList.OrderByDescending(x => DateTime.ParseExact(x.Datum, "dd.MM.yyyy", null));
                    break;
                default:
                    break;
            }

            return prpList;
        }

        /// <summary>
        /// Sorts the entries currently on screen, not _source, and replaces the collection so
        /// bindings get one change notification. The choice is stored, so the next view created
        /// with navigation opens in this order.
        /// </summary>
        public void SortCollection(string sort)
        {
            KeyValueHelper.InsertOrUpdate(TypeOfKey.PRP_Sort, sort);
            var list = SortirajPRP(PripremaPrimkeCollection, sort);
            PripremaPrimkeCollection = new ObservableCollection<PripremaPrimke>(list);
        }

        public ICommand TapCommand
        {
            get { return new Command(OnTapped); }
        }

        public ICommand AddRangeCommand
        {
            get { return new Command<List<PripremaPrimke>>(AddRangeOfItems); }
        }

        public ICommand AddCommand
        {
            get { return new Command<PripremaPrimke>(AddItem); }
        }

        public ICommand ReleaseCommand
        {
            get { return new Command<PripremaPrimke>(ReleaseItem); }
        }

        async void OnTapped(object s)
        {
            // Runs only when the current page is MojePripremePrimkiView; IsBusy is cleared at the
            // end whether or not the check passes.
            if (CurrentPage is MojePripremePrimkiView prpView)
            {
                prpView.SetAIText("Provjera dokumenta...");
                // Yields briefly after setting the status text, before the slower status check
                // begins.
                await Task.Delay(100);

                if (s is PripremaPrimke prp)
                {
                    if (await ProvjeriStatusPRP(prp))
                    {
                        prpView.SetAIText("Pripremam stavke...");
                        await Task.Delay(100);

                        await Navigation.PushAsync(new StavkePRPView(prp));
                    }

                    OnPropertyChanged(nameof(OnTapped));
                }

                prpView.IsBusy = false;
            }
        }

        /// <summary>
        /// Returns true only if the entry's PrpId is among the user's current preparations. If that
        /// list could not be loaded (null), it returns false and changes nothing. Otherwise the
        /// entry is dropped from the display, deleted locally and the user is told.
        /// </summary>
        private async Task<bool> ProvjeriStatusPRP(PripremaPrimke prp)
        {
            var mojePrp = await SolnevanHelper.UcitajMojePRP(CurrentPage);
            if (mojePrp != null)
            {
                if (mojePrp.Exists(x => x.PrpId == prp.PrpId))
                    return true;

                PripremaPrimkeCollection.Remove(prp);
                prp.Delete();

                await CurrentPage.DisplayAlert("Upozorenje",
                    $"Priprema primke koju želite obraditi je oslobođena u 4D Wandu ili ju je preuzeo drugi korisnik.\n\n" +
                    $"Broj: {prp.Broj}\nDobavljač: {prp.PartnerNaziv}\n\n" +
                    $"Navedena priprema primke je obrisana iz aplikacije.\n\nPritisnite OK za nastavak.",
                    "OK");
            }
            return false;
        }

        /// <summary>
        /// Item counts are taken from each item's Stavke list before adding; entries already shown
        /// are skipped by AddItem.
        /// </summary>
        public void AddRangeOfItems(List<PripremaPrimke> prpList)
        {
            foreach(var item in prpList)
            {
                item.BrojStavki = item.Stavke.Count;
                AddItem(item);
            }
        }

        void AddItem(PripremaPrimke prp)
        {
            // Contains uses the type's equality, so adding an entry that is already present
            // changes neither list.
            if (!PripremaPrimkeCollection.Contains(prp))
            {
                prp.BrojStavki = prp.Stavke.Count;
                _source.Add(prp);
                PripremaPrimkeCollection.Add(prp);
            }
        }

        private async void ReleaseItem(PripremaPrimke prp)
        {
            if (CurrentPage is MojePripremePrimkiView prpView)
            {
                // Ignores the request while the view reports busy, so a second release cannot
                // start during one in progress.
                if (prpView.IsBusy)
                    return;

                bool oslobodi = await prpView.DisplayAlert("Oslobađanje pripreme primke",
                    $"Jeste li sigurni da želite osloboditi pripremu primke?\n\n" +
                    $"Broj: {prp.Broj}\n" +
                    $"Partner: {prp.PartnerNaziv}\n",
                    "DA", "NE");

                if (oslobodi)
                {
                    var list = new List<PripremaPrimke>() { prp };
                    prpView.SetAIText("Oslobađam dokument...");

                    var response = await SolnevanHelper.OslobodiPRP(prpView, list);
                    // A null response leaves the entry in both lists and in storage.
                    if (response != null)
                    {
                        // PRP je uspješno oslobođen
                        _source.Remove(prp);
                        PripremaPrimkeCollection.Remove(prp);
                        prp.Delete();
                    }
                    // Busy is cleared only on the confirmed path; choosing NE returns without
                    // touching it.
                    prpView.IsBusy = false;
                }
            }
        }
    }
}
