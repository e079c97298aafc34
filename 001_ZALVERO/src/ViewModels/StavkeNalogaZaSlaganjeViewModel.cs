/*
 * Builds and keeps the visible list of StavkaNalogaZaSlaganje for one NalogZaSlaganje, or for
 * several merged into one list, and handles quantity edits and scanned-code lookups on it. Both
 * constructors restore saved choices through KeyValueHelper: the sort key, the three status
 * checkboxes and BulkScan. They keep the unfiltered items in _stavkeSource and fill Stavke through
 * FilterAndSortStavke, which filters by StatusColor, sorts, stripes rows and sets NalogInfo. The
 * commands save an item with InsertOrUpdate, drop it from Stavke once its new status is filtered
 * out, and refresh the owning order's status color. FilterCollection and SortCollection rebuild
 * Stavke and save the new choice.
 */
using ZALVERO.Helpers;
using ZALVERO.Models;
using ZALVERO.Models.NaloziZaSlaganje;
using ZALVERO.Models.Shared;
using ZALVERO.Shared.Constants;
using ZALVERO.Views.NaloziZaSlaganje;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using static ZALVERO.Shared.Constants.VodenjeRobe;

namespace ZALVERO.ViewModels
{
    /// <summary>
    /// Preserve keeps every member through the Xamarin linker, so properties and commands reached
    /// only through bindings are not stripped.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class StavkeNalogaZaSlaganjeViewModel : BaseViewModel
    {
        /// <summary>
        /// The row currently painted LightBlue by HighlightStavka and the stripe color it had
        /// before, so the stripe can be put back when another row is selected.
        /// </summary>
        private StavkaNalogaZaSlaganje _oldStavka;
        private Color _oldColor;

        /// <summary>
        /// The full, unfiltered item set; every refilter starts from it, so rows hidden from Stavke
        /// can come back when a checkbox is turned on again.
        /// </summary>
        private readonly IList<StavkaNalogaZaSlaganje> _stavkeSource;
        private ObservableCollection<StavkaNalogaZaSlaganje> _stavke;
        public INavigation Navigation { get; set; }
        public ObservableCollection<StavkaNalogaZaSlaganje> Stavke { get { return _stavke; } set { if (_stavke != value) { _stavke = value; OnPropertyChanged(nameof(Stavke)); } } }

        private NalogZaSlaganje _currentNalog;
        private readonly List<NalogZaSlaganje> _listaNaloga;
        /// <summary>
        /// These three flags choose which StatusColor values stay visible: Success, Alert and
        /// Warning respectively. They raise no change notification.
        /// </summary>
        public bool IsSlozenoChecked { get; set; }
        public bool IsNeslozenoChecked { get; set; }
        public bool IsDjelomicnoChecked { get; set; }
        public string SortStavki { get; set; }
        /// <summary>
        /// True only in the multi-order constructor; it adds the "Broj naloga" sort option, picks
        /// the SortSveStavke key and makes the commands look up CurrentNalog per item.
        /// </summary>
        public bool SamoStavke { get; set; }
        public bool BulkScan { get; set; }
        private List<string> _itemsPicker;
        public NalogZaSlaganje CurrentNalog { get { return _currentNalog; } set { if (_currentNalog != value) { _currentNalog = value; OnPropertyChanged(nameof(CurrentNalog)); } } }
        public List<NalogZaSlaganje> GetNalozi { get { return _listaNaloga; } }

        public StavkeNalogaZaSlaganjeViewModel(INavigation navigation, NalogZaSlaganje nalog)
        {
            Navigation = navigation;
            SamoStavke = false;
            NapuniItemsPicker(SamoStavke);
            SetCheckboxValues();
            string sort = KeyValueHelper.GetValueByKey(TypeOfKey.SortStavkiNaloga);
            SortStavki = string.IsNullOrWhiteSpace(sort) ? "Broj stavke" : sort;
            // A missing value becomes "0" and an unparsable one leaves bulkScan at 0, so BulkScan
            // is true only when the stored text is exactly a byte equal to 1.
            byte.TryParse(KeyValueHelper.GetValueByKey(TypeOfKey.BulkScan) ?? "0", out byte bulkScan);
            BulkScan = bulkScan == 1;

            // CurrentNalog is set before _stavkeSource is read from it, and _listaNaloga must hold
            // the order so SrediNalogInfo can resolve NalogInfo.
            CurrentNalog = nalog;
            _listaNaloga = new List<NalogZaSlaganje>() { nalog };
            _stavkeSource = CurrentNalog.Stavke;
            Stavke = new ObservableCollection<StavkaNalogaZaSlaganje>(FilterAndSortStavke(_stavkeSource));
        }

        /// <summary>
        /// In multi-order mode CurrentNalog stays unset until a command assigns it from the edited
        /// item's NalogId.
        /// </summary>
        public StavkeNalogaZaSlaganjeViewModel(INavigation navigation, List<NalogZaSlaganje> listaNaloga)
        {
            Navigation = navigation;
            SamoStavke = true;
            NapuniItemsPicker(SamoStavke);
            SetCheckboxValues();
            string sort = KeyValueHelper.GetValueByKey(TypeOfKey.SortSveStavke);
            SortStavki = string.IsNullOrWhiteSpace(sort) ? "Broj stavke" : sort;
            byte.TryParse(KeyValueHelper.GetValueByKey(TypeOfKey.BulkScan) ?? "0", out byte bulkScan);
            BulkScan = bulkScan == 1;

            _listaNaloga = listaNaloga;
            _stavkeSource = DohvatiSveStavkeNaloga(_listaNaloga);
            Stavke = new ObservableCollection<StavkaNalogaZaSlaganje>(FilterAndSortStavke(_stavkeSource));
        }

        private void SetCheckboxValues()
        {
            // A checkbox defaults to checked when its stored value is missing or unparsable. For
            // example, null gives IsSlozenoChecked true, while "False" gives false. Because
            // bool.TryParse ignores case, the "True"/"False" text written by FilterCollection
            // reads back correctly.
            bool slozenoParsed = bool.TryParse(KeyValueHelper.GetValueByKey(TypeOfKey.SlozenoChecked), out bool slozenoCheckedKV);
            IsSlozenoChecked = slozenoCheckedKV || !slozenoParsed;
            bool neslozenoParsed = bool.TryParse(KeyValueHelper.GetValueByKey(TypeOfKey.NeslozenoChecked), out bool neslozenoCheckedKV);
            IsNeslozenoChecked = neslozenoCheckedKV || !neslozenoParsed;
            bool djelomicnoParsed = bool.TryParse(KeyValueHelper.GetValueByKey(TypeOfKey.DjelomicnoChecked), out bool djelomicnoCheckedKV);
            IsDjelomicnoChecked = djelomicnoCheckedKV || !djelomicnoParsed;
        }

        public void NapuniItemsPicker(bool samoStavke)
        {
            // These strings must match the case labels in FilterAndSortStavke, SortCollection and
            // SortirajStavkeNaListi, because the picker text is used directly as the sort key.
            _itemsPicker = new List<string> { "Broj stavke", "Naziv", "Barkod", "Kataloški broj", "Šifra", "Skladišno mjesto" };
            if(samoStavke)
            {
                _itemsPicker.Add("Broj naloga");
            }
        }
        public List<string> ItemsPicker
        {
            get { return _itemsPicker; }
            private set { _itemsPicker = value; OnPropertyChanged(nameof(ItemsPicker)); }
        }

        /// <summary>
        /// Union removes items that compare equal under the element type's default equality, so an
        /// item shared by two orders appears once. The lazy chain is materialized by ToList, and an
        /// empty list of orders gives an empty list.
        /// </summary>
        public List<StavkaNalogaZaSlaganje> DohvatiSveStavkeNaloga(List<NalogZaSlaganje> listaNaloga)
        {
            IEnumerable<StavkaNalogaZaSlaganje> result = new List<StavkaNalogaZaSlaganje>();
            foreach (NalogZaSlaganje nalog in listaNaloga)
            {
                result = result.Union(nalog.Stavke);
            }
            return result.ToList();
        }

        public IEnumerable<StavkaNalogaZaSlaganje> GetAllStavkeNaloga()
        {
            return _stavkeSource;
        }

        /// <summary>
        /// The filter and OrderBy stay lazy. ForEach and IndexOf come from Xamarin.Forms.Internals,
        /// and each IndexOf call enumerates the query again, so striping costs a filter and sort
        /// pass per item. If no checkbox is on, the status list is empty and the result is empty.
        /// </summary>
        private IEnumerable<StavkaNalogaZaSlaganje> FilterAndSortStavke(IEnumerable<StavkaNalogaZaSlaganje> stavkaNalogaZaSlaganje)
        {
            List<Color> status = new();
            if (IsSlozenoChecked)
            {
                status.Add(ColorZALVERO.Success);
            }
            if (IsNeslozenoChecked)
            {
                status.Add(ColorZALVERO.Alert);
            }
            if (IsDjelomicnoChecked)
            {
                status.Add(ColorZALVERO.Warning);
            }
            //filter
            var filteredLista = stavkaNalogaZaSlaganje.Where(st => status.Contains(st.StatusColor));

            //sort
            switch (SortStavki)
            {
                case "Broj stavke":
                    filteredLista = filteredLista.OrderBy(s => s.StavkaId);
                    break;
                case "Broj naloga":
                    filteredLista = filteredLista.OrderBy(s => s.NalogId);
                    break;
                case "Naziv":
                    filteredLista = filteredLista.OrderBy(s => s.Naziv);
                    break;
                case "Skladišno mjesto":
                    filteredLista = filteredLista.OrderBy(s => s.SkladisnoMjesto);
                    break;
                case "Barkod":
                    filteredLista = filteredLista.OrderBy(s => s.Barkod);
                    break;
                case "Kataloški broj":
                    filteredLista = filteredLista.OrderBy(s => s.KatBroj);
                    break;
                case "Šifra":
                    filteredLista = filteredLista.OrderBy(s => s.Sifra);
                    break;
            }

            //highlight
            filteredLista.ForEach(stavka => AdjustHighlightStavki(stavka, filteredLista.IndexOf(stavka)));

            //sredi nalog info
            filteredLista.ForEach(stavka => SrediNalogInfo(stavka, filteredLista.IndexOf(stavka)));

            return filteredLista;
        }

        private void AdjustHighlightStavki(object stavkaObject, int index)
        {
            if (stavkaObject is StavkaNalogaZaSlaganje stavka)
            {
                if (index % 2 == 0)
                {
                    stavka.HighlightColor = Color.FromHex("#eaeaea");
                }
                else
                {
                    stavka.HighlightColor = Color.White;
                }
            }
        }
        private void SrediNalogInfo(object stavkaObject, int index)
        {
            if (stavkaObject is StavkaNalogaZaSlaganje stavka)
            {
                // Each item's NalogId is expected to match an order in _listaNaloga, since the
                // result is dereferenced without a null check.
                NalogZaSlaganje nalog = _listaNaloga.FirstOrDefault(n => n.NalogId == stavka.NalogId);
                stavka.NalogInfo = $"Nalog: {nalog.Broj} - {nalog.PartnerNaziv} - {nalog.Datum}";
            }
        }
        public ICommand UpdateCommand
        {
            get
            {
                // A new Command is created on every read of the property. The object parameter of
                // UpdateStavka binds to Action<StavkaNalogaZaSlaganje> through delegate
                // contravariance.
                return new Command<StavkaNalogaZaSlaganje>(UpdateStavka);
            }
        }
        private async void UpdateStavka(object s)
        {
            // The top of the navigation stack must be a StavkeNalogaView that is not busy;
            // otherwise the tap is ignored and nothing is saved.
            Page pg = Navigation.NavigationStack.LastOrDefault();
            if (s is StavkaNalogaZaSlaganje stavka)
            {
                if (pg is StavkeNalogaView page)
                {
                    if (!page.IsBusy)
                    {
                        page.SetAIText("Ažuriram količinu...");
                        // Over-filling only warns with a sound and alert; the quantity is still
                        // saved below.
                        if (stavka.SlozenaKolicina > stavka.TrazenaKolicina)
                        {
                            await App.Sound.Warning();
                            await page.DisplayAlert("Upozorenje", $"Složena količina je veća od tražene!\n\nSložena:\t\t{stavka.SlozenaKolicina}\nTražena:\t{stavka.TrazenaKolicina}", "OK");
                        }
                        stavka.InsertOrUpdate();
                        stavka.UpdateView();
                        // The item's new StatusColor is checked against the three flags, and the
                        // row is removed from Stavke only when its color is no longer shown. It
                        // stays in _stavkeSource.
                        if (stavka.StatusColor == ColorZALVERO.Success && !IsSlozenoChecked)
                        {
                            Stavke.Remove(stavka);
                        }
                        if (stavka.StatusColor == ColorZALVERO.Warning && !IsDjelomicnoChecked)
                        {
                            Stavke.Remove(stavka);
                        }
                        if (stavka.StatusColor == ColorZALVERO.Alert && !IsNeslozenoChecked)
                        {
                            Stavke.Remove(stavka);
                        }

                        // In multi-order mode, the order whose status is recomputed is the one the
                        // edited item belongs to.
                        if (SamoStavke)
                        {
                            CurrentNalog = _listaNaloga.FirstOrDefault(n => n.NalogId == stavka.NalogId);
                        }
                        CurrentNalog.UpdateStatusColor();
                        // For Lot-tracked items whose saved quantity differs from
                        // SerijskiLotKolicine, the lot list page is pushed without waiting for it.
                        if (stavka.SerijskiLot == Lot && stavka.SlozenaKolicina != stavka.SerijskiLotKolicine)
                        {
                            _ = Navigation.PushAsync(new Views.Shared.SerijskiLot.SerijskiLotListView(stavka));
                        }
                        // IsBusy is cleared 256 ms after the work, which delays the next accepted
                        // tap.
                        await Task.Delay(256);
                        page.IsBusy = false;
                    }
                }
            }
        }
        public ICommand LevelCommand
        {
            get
            {
                return new Command<StavkaNalogaZaSlaganje>(LevelKolicina);
            }
        }
        private void LevelKolicina(object s)
        {
            if (s is StavkaNalogaZaSlaganje stavka && stavka is not null)
            {
                // Sets the stacked quantity equal to the requested one. Unlike UpdateStavka, it
                // removes the row whenever IsSlozenoChecked is off, without reading the new
                // StatusColor.
                stavka.SlozenaKolicina = stavka.TrazenaKolicina;
                stavka.InsertOrUpdate();
                stavka.UpdateView();
                if (!IsSlozenoChecked)
                {
                    Stavke.Remove(stavka);
                }
                if (SamoStavke)
                {
                    CurrentNalog = _listaNaloga.FirstOrDefault(n => n.NalogId == stavka.NalogId);
                }
                CurrentNalog.UpdateStatusColor();
            }
        }
        public ICommand FilterCommand
        {
            get
            {
                return new Command<string>(FilterItems);
            }
        }
        /// <summary>
        /// The command argument is ignored. Only Alert items from _stavkeSource stay visible, and
        /// missing ones are appended at the end without re-sorting or restriping. Contains on the
        /// lazy query re-runs the Where for each item.
        /// </summary>
        private void FilterItems(object s)
        {
            IEnumerable<StavkaNalogaZaSlaganje> filteredLista = _stavkeSource.Where(st => st.StatusColor == ColorZALVERO.Alert);
            foreach (StavkaNalogaZaSlaganje stavka in _stavkeSource)
            {
                if (!filteredLista.Contains(stavka))
                {
                    Stavke.Remove(stavka);
                }
                else
                {
                    if (!Stavke.Contains(stavka))
                    {
                        Stavke.Add(stavka);
                    }
                }
            }
        }
        /// <summary>
        /// Sorts only the rows already in Stavke, so the current filter is kept. An unknown key
        /// returns before anything is changed or saved. The save key depends on SamoStavke, so the
        /// single-order and multi-order views keep separate sort choices.
        /// </summary>
        public void SortCollection(string sort)
        {
            IEnumerable<StavkaNalogaZaSlaganje> retVal;
            switch (sort)
            {
                case "Broj stavke":
                    retVal = Stavke.OrderBy(s => s.StavkaId);
                    break;
                case "Broj naloga":
                    retVal = Stavke.OrderBy(s => s.NalogId);
                    break;
                case "Naziv":
                    retVal = Stavke.OrderBy(s => s.Naziv);
                    break;
                case "Skladišno mjesto":
                    retVal = Stavke.OrderBy(s => s.SkladisnoMjesto);
                    break;
                case "Barkod":
                    retVal = Stavke.OrderBy(s => s.Barkod);
                    break;
                case "Kataloški broj":
                    retVal = Stavke.OrderBy(s => s.KatBroj);
                    break;
                case "Šifra":
                    retVal = Stavke.OrderBy(s => s.Sifra);
                    break;
                default: return; 
            }
            //highlight
            retVal.ForEach(stavka => AdjustHighlightStavki(stavka, retVal.IndexOf(stavka)));
            // A new collection is assigned rather than reordered in place, so the setter raises
            // PropertyChanged and the bound list reloads.
            Stavke = new ObservableCollection<StavkaNalogaZaSlaganje>(retVal);
            if (SamoStavke)
            {
                KeyValueHelper.InsertOrUpdate(TypeOfKey.SortSveStavke, sort);
            }
            else
            {
                KeyValueHelper.InsertOrUpdate(TypeOfKey.SortStavkiNaloga, sort);
            }
        }
        /// <summary>
        /// The flag named by filter is set and saved, then the status list is built from it plus
        /// the other two flags. For example, turning Slozeno off with Djelomicno on and Neslozeno
        /// off shows only Warning items. An unrecognized filter leaves the list empty, so Stavke
        /// becomes empty. Filtering starts from _stavkeSource, so hidden rows can return.
        /// </summary>
        public void FilterCollection(string filter, bool value)
        {
            List<Color> status = new();
            if (filter == TypeOfKey.SlozenoChecked)
            {
                IsSlozenoChecked = value;
                KeyValueHelper.InsertOrUpdate(TypeOfKey.SlozenoChecked, value.ToString());
                if (value)
                {
                    status.Add(ColorZALVERO.Success);
                }
                if (IsDjelomicnoChecked)
                {
                    status.Add(ColorZALVERO.Warning);
                }
                if (IsNeslozenoChecked)
                {
                    status.Add(ColorZALVERO.Alert);
                }
            }
            if (filter == TypeOfKey.DjelomicnoChecked)
            {
                IsDjelomicnoChecked = value;
                KeyValueHelper.InsertOrUpdate(TypeOfKey.DjelomicnoChecked, value.ToString());
                if (value)
                {
                    status.Add(ColorZALVERO.Warning);
                }
                if (IsSlozenoChecked)
                {
                    status.Add(ColorZALVERO.Success);
                }
                if (IsNeslozenoChecked)
                {
                    status.Add(ColorZALVERO.Alert);
                }
            }
            if (filter == TypeOfKey.NeslozenoChecked)
            {
                IsNeslozenoChecked = value;
                KeyValueHelper.InsertOrUpdate(TypeOfKey.NeslozenoChecked, value.ToString());
                if (value)
                {
                    status.Add(ColorZALVERO.Alert);
                }
                if (IsSlozenoChecked)
                {
                    status.Add(ColorZALVERO.Success);
                }
                if (IsDjelomicnoChecked)
                {
                    status.Add(ColorZALVERO.Warning);
                }
            }

            var filteredLista = _stavkeSource.Where(st => status.Contains(st.StatusColor));
            SortirajStavkeNaListi(filteredLista);
        }
        /// <summary>
        /// Uses the same sort keys as FilterAndSortStavke and restripes the rows, but does not
        /// recompute NalogInfo.
        /// </summary>
        private void SortirajStavkeNaListi(IEnumerable<StavkaNalogaZaSlaganje> stavke)
        {
            switch (SortStavki)
            {
                case "Broj stavke":
                    stavke = stavke.OrderBy(s => s.StavkaId);
                    break;
                case "Broj naloga":
                    stavke = stavke.OrderBy(s => s.NalogId);
                    break;
                case "Naziv":
                    stavke = stavke.OrderBy(s => s.Naziv);
                    break;
                case "Skladišno mjesto":
                    stavke = stavke.OrderBy(s => s.SkladisnoMjesto);
                    break;
                case "Barkod":
                    stavke = stavke.OrderBy(s => s.Barkod);
                    break;
                case "Kataloški broj":
                    stavke = stavke.OrderBy(s => s.KatBroj);
                    break;
                case "Šifra":
                    stavke = stavke.OrderBy(s => s.Sifra);
                    break;
            }

            //highlight
            stavke.ForEach(stavka => AdjustHighlightStavki(stavka, stavke.IndexOf(stavka)));
            Stavke = new ObservableCollection<StavkaNalogaZaSlaganje>(stavke);
        }

        public void HighlightStavka(StavkaNalogaZaSlaganje stavka)
        {
            // The previous selection gets its saved stripe back only when a different item is
            // selected, so selecting the same row twice keeps it blue.
            if (_oldStavka != null && _oldStavka != stavka)
            {
                _oldStavka.HighlightColor = _oldColor;
            }
            if (stavka != null)
            {
                //ako je bio highlightan ne zapisuj staru boju
                if (stavka.HighlightColor != Color.LightBlue)
                {
                    _oldColor = stavka.HighlightColor;
                }
                _oldStavka = stavka;
                stavka.HighlightColor = Color.LightBlue;
            }
        }
        /// <summary>
        /// Searches only the visible Stavke, so filtered-out items are never found. Fields are
        /// tried in a fixed order: Barkod, DodatneSifre, KatBroj, Sifra, Naziv, Naziv1, Naziv2. The
        /// first field with any match wins, and every comparison ignores case. kolicina is 1 unless
        /// a DodatneSifre entry supplies another value.
        /// </summary>
        public StavkaNalogaZaSlaganje LocirajStavku(string ident, out decimal kolicina)
        {
            kolicina = 1;
            if (Stavke is null || !Stavke.Any())
            {
                return null;
            }

            var stavke = Stavke.Where(x => string.Equals(x.Barkod, ident, StringComparison.OrdinalIgnoreCase));
            if (stavke.Any()) { return SelectStavkaFromList(stavke); }

            stavke = Stavke.Where(x => x.DodatneSifre?.Any(y => string.Equals(y.Sifra, ident, StringComparison.OrdinalIgnoreCase)) == true);
            if (stavke.Any())
            {
                //metoda koja od svih stavki vraca onu koja treba u listu i iz nje izvlaci kolicinu
                StavkaNalogaZaSlaganje stavkaNalogaZaSlaganje = SelectStavkaFromList(stavke);
                // The quantity comes from the matched extra code's entry. For example, a code
                // whose Kolicina is 6 gives 6; if no such entry is found, it falls back to 1.
                kolicina = stavkaNalogaZaSlaganje?.DodatneSifre?.FirstOrDefault(y => string.Equals(y.Sifra, ident, StringComparison.OrdinalIgnoreCase))?.Kolicina ?? 1;
                return stavkaNalogaZaSlaganje;
            }

            stavke = Stavke.Where(x => string.Equals(x.KatBroj, ident, StringComparison.OrdinalIgnoreCase));
            if (stavke.Any()) { return SelectStavkaFromList(stavke); }

            stavke = Stavke.Where(x => string.Equals(x.Sifra, ident, StringComparison.OrdinalIgnoreCase));
            if (stavke.Any()) { return SelectStavkaFromList(stavke); }

            stavke = Stavke.Where(x => string.Equals(x.Naziv, ident, StringComparison.OrdinalIgnoreCase));
            if (stavke.Any()) { return SelectStavkaFromList(stavke); }

            stavke = Stavke.Where(x => string.Equals(x.Naziv1, ident, StringComparison.OrdinalIgnoreCase));
            if (stavke.Any()) { return SelectStavkaFromList(stavke); }

            stavke = Stavke.Where(x => string.Equals(x.Naziv2, ident, StringComparison.OrdinalIgnoreCase));
            if (stavke.Any()) { return SelectStavkaFromList(stavke); }

            return null;
        }
        /// <summary>
        /// Prefers the first match whose stacked quantity differs from the requested one, which
        /// includes over-filled rows. For example, with matches [5/5, 2/5] it picks the second;
        /// when every match is complete it returns the first.
        /// </summary>
        private StavkaNalogaZaSlaganje SelectStavkaFromList(IEnumerable<StavkaNalogaZaSlaganje> stavke)
        {
            if (!stavke.Any(s => s.SlozenaKolicina != s.TrazenaKolicina)) { return stavke.FirstOrDefault(); }
            else { return stavke.FirstOrDefault(s => s.SlozenaKolicina != s.TrazenaKolicina); }
        }
    }
}
