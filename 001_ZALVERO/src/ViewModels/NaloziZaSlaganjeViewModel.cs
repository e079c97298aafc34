/*
 * Manages the list of orders shown on a page. It keeps two collections: the full `source` list and
 * the `Nalozi` collection that is bound for display. `FilterItems` adds and removes entries in
 * `Nalozi` by partner name. Sorting uses one of six fixed keys, and the chosen key is saved
 * through `KeyValueHelper`. Tapping, info and release run only when `CurrentPage` is a
 * `MojiNaloziView`. They check or change orders through `SolnevanHelper`, remove orders the server
 * no longer lists from both collections, and clear the view's `IsBusy` flag when done.
 */
using ZALVERO.Helpers;
using ZALVERO.Models;
using ZALVERO.Models.NaloziZaSlaganje;
using ZALVERO.Shared;
using ZALVERO.Views.NaloziZaSlaganje;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Constants = ZALVERO.Shared.Constants;

namespace ZALVERO.ViewModels
{
    [Preserve(AllMembers = true)]
    public class NaloziZaSlaganjeViewModel : BaseViewModel
    {
        INavigation Navigation;
        Page CurrentPage;
        /// <summary>
        /// Full list of this user's orders, which filtering never changes. Because it holds the
        /// caller's `List` reference, removals and additions here also change that list.
        /// </summary>
        private readonly IList<NalogZaSlaganje> source;
        private ObservableCollection<NalogZaSlaganje> _nalozi;
        public ObservableCollection<NalogZaSlaganje> Nalozi
        {
            get
            {
                return _nalozi;
            }
            set
            {
                _nalozi = value;
                // Raising the change notification lets bindings pick up a whole new collection,
                // which `SortCollection` relies on when it replaces the instance.
                OnPropertyChanged("Nalozi");
            }
        }

        private NalogZaSlaganje selectedNalog;
        public NalogZaSlaganje SelectedNalog
        {
            get
            {
                return selectedNalog;
            }
            // Raises no change notification, so the view is not told when this value is set from
            // code.
            set
            {
                selectedNalog = value;
            }
        }

        private ObservableCollection<object> selectedNalozi;
        public ObservableCollection<object> SelectedNalozi
        {
            get { return selectedNalozi; }
            set
            {
                if (selectedNalozi != value)
                {
                    selectedNalozi = value;
                }
            }
        }
        public string SortNaloga { get; set; }
        public string SelectedNalogMessage { get; private set; }

        /// <summary>
        /// With this constructor, navigation and page stay null, so every handler that checks
        /// `CurrentPage` does nothing. No sort is applied, and a null list is not replaced by an
        /// empty one.
        /// </summary>
        public NaloziZaSlaganjeViewModel(List<NalogZaSlaganje> nalozi)
        {
            source = nalozi;
            Nalozi = new ObservableCollection<NalogZaSlaganje>(source);
        }
        public NaloziZaSlaganjeViewModel(INavigation nav, Page page, List<NalogZaSlaganje> nalozi)
        {
            Navigation = nav;
            CurrentPage = page;
            source = nalozi ?? new List<NalogZaSlaganje>();
            // A blank saved key falls back to ascending by number. An unrecognised saved key
            // matches no case in `SortirajNaloge`, so the list keeps its source order.
            string sort = KeyValueHelper.GetValueByKey(Constants.TypeOfKey.SortNaloga);
            SortNaloga = string.IsNullOrWhiteSpace(sort) ? "Broj (uzlazno)" : sort;
            Nalozi = new ObservableCollection<NalogZaSlaganje>(SortirajNaloge(source));
        }

        /// <summary>
        /// Each read of these properties builds a new `Command` instance.
        /// </summary>
        public ICommand TapCommand => new Command(OnTapped);
        public ICommand AddRangeCommand => new Command<List<NalogZaSlaganje>>(AddRangeOfItems);
        public ICommand AddCommand => new Command<NalogZaSlaganje>(AddItem);
        public ICommand ReleaseCommand => new Command<NalogZaSlaganje>(ReleaseItem);
        public ICommand FilterCommand => new Command<string>(FilterItems);
        public ICommand InfoCommand => new Command<NalogZaSlaganje>(OnInfo);
        private async void OnInfo(NalogZaSlaganje nalog)
        {
            // The `IsBusy` check stops a second info page from opening while one is still in
            // progress. `IsBusy` is cleared only after the push completes.
            if (CurrentPage is MojiNaloziView naloziView && !naloziView.IsBusy)
            {
                naloziView.SetAIText("Dohvaćam informacije...");
                await Task.Delay(100);
                await Navigation.PushAsync(new NalogInfoView(nalog));
                naloziView.IsBusy = false;
            }
        }
        private void FilterItems(string filter)
        {
            // The match is a case-insensitive substring test on `PartnerNaziv`, and an empty
            // filter matches every order. Orders that come back are appended to the end of
            // `Nalozi` in source order. For example, with source A, B, C, filtering to B and then
            // clearing gives B, A, C.
            List<NalogZaSlaganje> source2 = source.Where((NalogZaSlaganje nalog) => nalog.PartnerNaziv.ToLower().Contains(filter.ToLower())).ToList();
            foreach (NalogZaSlaganje item in source)
            {
                if (!source2.Contains(item))
                {
                    Nalozi.Remove(item);
                    continue;
                }
                if (!Nalozi.Contains(item))
                {
                    Nalozi.Add(item);
                }
            }
        }
        /// <summary>
        /// The LINQ ordering is deferred until the caller materialises it. Dates must parse exactly
        /// as `dd.MM.yyyy` or sorting throws.
        /// </summary>
        private IEnumerable<NalogZaSlaganje> SortirajNaloge(IEnumerable<NalogZaSlaganje> listaNaloga)
        {
            switch (SortNaloga)
            {
                case "Broj (uzlazno)":
                    listaNaloga = listaNaloga.OrderBy((NalogZaSlaganje x) => x.Broj);
                    break;
                case "Broj (silazno)":
                    listaNaloga = listaNaloga.OrderByDescending((NalogZaSlaganje x) => x.Broj);
                    break;
                case "Kupac (uzlazno)":
                    listaNaloga = listaNaloga.OrderBy((NalogZaSlaganje x) => x.PartnerNaziv);
                    break;
                case "Kupac (silazno)":
                    listaNaloga = listaNaloga.OrderByDescending((NalogZaSlaganje x) => x.PartnerNaziv);
                    break;
                case "Datum (uzlazno)":
                    listaNaloga = listaNaloga.OrderBy((NalogZaSlaganje x) => DateTime.ParseExact(x.Datum, "dd.MM.yyyy", null));
                    break;
                case "Datum (silazno)":
                    listaNaloga = listaNaloga.OrderByDescending((NalogZaSlaganje x) => DateTime.ParseExact(x.Datum, "dd.MM.yyyy", null));
                    break;
            }
            return listaNaloga;
        }
        private async void OnTapped(object s)
        {
            bool mojNalog = false;
            // The status check runs first. Stock loading and navigation follow only if the order
            // is still assigned to this user.
            if (CurrentPage is MojiNaloziView naloziView)
            {
                naloziView.SetAIText("Provjeravam nalog...");
                await Task.Delay(100);
                if (s is NalogZaSlaganje nalog1)
                {
                    mojNalog = await ProvjeriStatusNaloga(nalog1);
                }

                naloziView.EnableButtonStavke();

                if (mojNalog)
                {
                    naloziView.SetAIText("Pripremam stavke...");
                    await Task.Delay(100);
                    // A null result means stock could not be fetched, so the items page is not
                    // opened.
                    if (s is NalogZaSlaganje nalog && await NapuniListuRobeDohvatiZalihu(nalog) != null)
                    {
                        await Navigation.PushAsync(new StavkeNalogaView(nalog));
                    }

                    OnPropertyChanged("OnTapped");
                }

                // Reached on every path through the page branch, so the busy flag is cleared even
                // when the order was removed.
                naloziView.IsBusy = false;
            }
        }
        /// <summary>
        /// Reloads the user's orders from the server and compares them by `NalogId`. A null reload
        /// returns false and leaves the order in place. A missing order is removed from both
        /// collections, deleted locally, and reported to the user.
        /// </summary>
        private async Task<bool> ProvjeriStatusNaloga(NalogZaSlaganje nalog)
        {
            List<NalogZaSlaganje> noviNalogi = await SolnevanHelper.UcitajNalogeZaSlaganjeZaKorisnika(CurrentPage);
            if (noviNalogi != null)
            {
                if (noviNalogi.Exists(x => x.NalogId == nalog.NalogId))
                {
                    return true;
                }
                else
                {
                    source.Remove(nalog);
                    Nalozi.Remove(nalog);
                    nalog.Delete();
                    await CurrentPage.DisplayAlert("Upozorenje", "Nalog kojeg želite slagati je oslobođen u 4D Wandu ili ga je preuzeo drugi korisnik.\n\n" +
                                                                        $"Broj: {nalog.Broj}\nDobavljač: {nalog.PartnerNaziv}\n\n" +
                                                                        "Navedeni nalog je obrisan iz aplikacije.\n\nPritisnite OK za nastavak.", "OK");
                }
            }

            return false;
        }
        /// <summary>
        /// Returns true if the reload is null or if every order passed in was removed. For example,
        /// if one of three orders is missing it returns false, and if all three are missing it
        /// returns true. An empty input also gives true, because 0 equals 0.
        /// </summary>
        public async Task<bool> IzbrisiOslobodjeneNalogeIProvjeriListuNaloga(IEnumerable<NalogZaSlaganje> listaNaloga)
        {
            List<NalogZaSlaganje> noviNalogi = await SolnevanHelper.UcitajNalogeZaSlaganjeZaKorisnika(CurrentPage);
            if (noviNalogi == null)
            {
                return true;
            }

            List<NalogZaSlaganje> listaIzbrisanih = new List<NalogZaSlaganje>();
            foreach (NalogZaSlaganje nalog in listaNaloga)
            {
                if (!noviNalogi.Exists(x => x.NalogId == nalog.NalogId))
                {
                    listaIzbrisanih.Add(nalog);
                    Nalozi.Remove(nalog);
                    nalog.Delete();
                }
            }
            // `source` is cleared of removed orders only after the loop, so the collection being
            // enumerated is not changed mid-loop.
            listaIzbrisanih.ForEach(n => source.Remove(n));
            if (listaIzbrisanih.Any())
            {
                string nalozi = string.Join("\n",
                                            listaIzbrisanih.Select(n => $"{n.Broj}. {n.PartnerNaziv} - {n.Datum}"));
                await CurrentPage.DisplayAlert("Upozorenje", "Navedeni nalozi su oslobođeni u 4D Wandu ili ih je već preuzeo netko drugi:\n\n" +
                                                             $"{nalozi}\n\n" +
                                                             "Navedeni nalozi su izbrisani iz mobilne aplikacije.", "OK");
            }
            // `Count()` enumerates `listaNaloga` a second time.
            return listaIzbrisanih.Count() == listaNaloga.Count();
        }

        private async Task<NalogZaSlaganje> NapuniListuRobeDohvatiZalihu(NalogZaSlaganje nalog)
        {
            // Each `RobaId` is requested once. For example, three items with ids 7, 7 and 9
            // produce a two-entry request.
            List<Roba> robaList = new List<Roba>(); //Dohvat info o zalihi za svaku stavku
            foreach (StavkaNalogaZaSlaganje stavka in nalog.Stavke)
            {
                if (!robaList.Exists(r => r.RobaID == stavka.RobaId))
                {
                    robaList.Add(new Roba() { RobaID = stavka.RobaId });
                }
            }
            List<Roba> listaSaZalihom = await SolnevanHelper.DohvatiZalihuRobe(CurrentPage, robaList);
            if (listaSaZalihom != null)
            {
                foreach (StavkaNalogaZaSlaganje stavka in nalog.Stavke)
                {
                    // Items that share a `RobaId` all receive the same stock value.
                    Roba r = listaSaZalihom.SingleOrDefault(a => a.RobaID == stavka.RobaId);
                    stavka.Zaliha = r.Zaliha;
                }
            }
            else
            {
                return null;
            }
            return nalog;
        }
        public void AddRangeOfItems(List<NalogZaSlaganje> nalozi)
        {
            // Each `AddItem` call already refreshes the button, and it is refreshed once more
            // after the loop.
            foreach (NalogZaSlaganje nalog in nalozi)
            {
                AddItem(nalog);
            }
            if (CurrentPage is MojiNaloziView naloziView)
            {
                naloziView.EnableButtonStavke();
            }
        }
        private void AddItem(NalogZaSlaganje nalog)
        {
            // The duplicate check looks only at `Nalozi`. An order hidden by the current filter is
            // not in it, so it passes the check and is added to `source` again.
            if (!Nalozi.Contains(nalog))
            {
                source.Add(nalog);
                Nalozi.Add(nalog);
            }
            if (CurrentPage is MojiNaloziView naloziView)
            {
                naloziView.EnableButtonStavke();
            }
        }
        private async void ReleaseItem(NalogZaSlaganje nalog)
        {
            if (CurrentPage is MojiNaloziView naloziView && !naloziView.IsBusy)
            {
                // Nothing is sent to the server unless the user confirms with "DA".
                bool odgovor = await naloziView.DisplayAlert("Oslobađanje naloga", "Jeste li sigurni da želite osloboditi nalog" +
                                                             " za slaganje?" +
                                                             $"\n\nBroj: {nalog.Broj}\nPartner: {nalog.PartnerNaziv}", "DA", "NE");
                if (!odgovor)
                {
                    return;
                }

                List<NalogZaSlaganje> nalozi = new List<NalogZaSlaganje>() { nalog };
                naloziView.SetAIText("Oslobađam dokument...");
                var noviNalozi = await SolnevanHelper.OslobodiNalogeZaSlaganje(naloziView, nalozi);

                // A non-null result is taken as a successful release. On null, the order stays in
                // both lists.
                if (noviNalozi != null)
                {
                    source.Remove(nalog);
                    Nalozi.Remove(nalog);
                    nalog.Delete();
                }
                naloziView.EnableButtonStavke();
                naloziView.IsBusy = false;
            }
        }
        /// <summary>
        /// Sorts the currently visible, possibly filtered `Nalozi` rather than `source`. An unknown
        /// key returns before anything is saved. The `SortNaloga` property itself is not updated
        /// here.
        /// </summary>
        public void SortCollection(string sort)
        {
            IEnumerable<NalogZaSlaganje> list;
            switch (sort)
            {
                case "Broj (uzlazno)":
                    list = Nalozi.OrderBy((NalogZaSlaganje s) => s.Broj);
                    break;
                case "Broj (silazno)":
                    list = Nalozi.OrderByDescending((NalogZaSlaganje s) => s.Broj);
                    break;
                case "Kupac (uzlazno)":
                    list = Nalozi.OrderBy((NalogZaSlaganje s) => s.PartnerNaziv);
                    break;
                case "Kupac (silazno)":
                    list = Nalozi.OrderByDescending((NalogZaSlaganje s) => s.PartnerNaziv);
                    break;
                case "Datum (uzlazno)":
                    list = Nalozi.OrderBy((NalogZaSlaganje s) => DateTime.ParseExact(s.Datum, "dd.MM.yyyy", null));
                    break;
                case "Datum (silazno)":
                    list = Nalozi.OrderByDescending((NalogZaSlaganje s) => DateTime.ParseExact(s.Datum, "dd.MM.yyyy", null));
                    break;
                default:
                    return;
            }
            KeyValueHelper.InsertOrUpdate(Constants.TypeOfKey.SortNaloga, sort);
            // Replacing the collection goes through the `Nalozi` setter, whose notification
            // refreshes the bound list.
            Nalozi = new ObservableCollection<NalogZaSlaganje>(list);
        }
    }
}
