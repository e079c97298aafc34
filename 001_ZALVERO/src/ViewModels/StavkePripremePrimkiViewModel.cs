/*
 * Backs a page that lists the items of one receipt preparation. Items are sorted by a persisted
 * sort key and shaded in alternating rows. The page can add, delete, update or level quantities,
 * and each change keeps three things in step: this view-model's Stavke, the preparation's own
 * Stavke list and its BrojStavki count. AddItem, DeleteItem and UpdateStavka first look up the top
 * page on the navigation stack and act only when it is a StavkePRPView; they show a status text
 * and clear the page's IsBusy when done. FindStavkaByIdent maps a scanned code to an item, and
 * HighlightStavka marks the selected row while remembering the colour to restore later.
 */
using ZALVERO.Helpers;
using ZALVERO.Models.PripremePrimki;
using ZALVERO.Models.Shared;
using ZALVERO.Shared.Constants;
using ZALVERO.Views.Shared.SerijskiLot;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZALVERO.ViewModels
{
    [Preserve(AllMembers = true)]
    public class StavkePripremePrimkiViewModel : BaseViewModel
    {
        /// <summary>
        /// Remembers the item last highlighted by HighlightStavka and the colour it had before, so
        /// that colour can be put back when a different item is selected.
        /// </summary>
        private StavkaPripremePrimke _oldStavka;
        private Color _oldColor;

        private ObservableCollection<StavkaPripremePrimke> _stavke;
        private PripremaPrimke _currentPRP;

        private INavigation Navigation { get; set; }
        public string SortStavki { get; set; }

        public StavkePripremePrimkiViewModel(INavigation navigation, PripremaPrimke prp)
        {
            Navigation = navigation;
            CurrentPRP = prp;
            // The sort label is read from key-value storage; a blank or missing value falls back
            // to "Broj stavke", which is also the first picker entry.
            var kvp = KeyValueHelper.GetValueByKey(TypeOfKey.PRP_SortStavki);
            SortStavki = string.IsNullOrWhiteSpace(kvp) ? "Broj stavke" : kvp;
            // Sorting also writes a row colour onto each item of CurrentPRP.Stavke. The result is
            // then copied into a separate collection, which is why later add and delete steps must
            // update both lists.
            Stavke = new ObservableCollection<StavkaPripremePrimke>(FilterAndSortStavke(CurrentPRP.Stavke));
        }

        public ObservableCollection<StavkaPripremePrimke> Stavke
        {
            get { return _stavke; }
            set
            {
                if (_stavke != value)
                {
                    _stavke = value;
                    OnPropertyChanged(nameof(Stavke));
                }
            }
        }

        public PripremaPrimke CurrentPRP
        {
            get { return _currentPRP; }
            set
            {
                if (_currentPRP != value)
                {
                    _currentPRP = value;
                    OnPropertyChanged(nameof(CurrentPRP));
                }
            }
        }

        /// <summary>
        /// A new list is built on every read, and each entry matches a case label in
        /// FilterAndSortStavke.
        /// </summary>
        public List<string> ItemsPicker { get { return new List<string> { "Broj stavke", "Naziv", "Barkod", "Kataloški broj", "Šifra" }; } }

        /// <summary>
        /// The chosen label is saved first, so the next view-model created reads it as its
        /// SortStavki. The SortStavki property itself is not changed here.
        /// </summary>
        public void SortCollection(string sort)
        {
            KeyValueHelper.InsertOrUpdate(TypeOfKey.PRP_SortStavki, sort);
            var list = FilterAndSortStavke(Stavke, sort);
            // Replacing the whole collection gives bindings a single Stavke change instead of
            // per-item moves.
            Stavke = new ObservableCollection<StavkaPripremePrimke>(list);
        }

        /// <summary>
        /// An empty sort uses SortStavki, and an unrecognised label keeps the input order. OrderBy
        /// is stable, so items with equal keys keep their relative order. The returned sequence is
        /// still the deferred query.
        /// </summary>
        private IEnumerable<StavkaPripremePrimke> FilterAndSortStavke(IEnumerable<StavkaPripremePrimke> stavke, string sort = "")
        {
            if (string.IsNullOrWhiteSpace(sort))
                sort = SortStavki;

            switch (sort)
            {
                case "Broj stavke": stavke = stavke.OrderBy(s => s.RedniBroj); break;
                case "Broj naloga": stavke = stavke.OrderBy(s => s.PrpId); break;
                case "Naziv": stavke = stavke.OrderBy(s => s.Naziv); break;
                case "Barkod": stavke = stavke.OrderBy(s => s.Barkod); break;
                case "Kataloški broj": stavke = stavke.OrderBy(s => s.KatBroj); break;
                case "Šifra": stavke = stavke.OrderBy(s => s.Sifra); break;
            }

            // Each item's position is found by searching the ordered sequence; for example, the
            // third item gets index 2 and is shaded grey.
            stavke.ForEach(stavka => AdjustHighlightStavki(stavka, stavke.IndexOf(stavka)));
            return stavke;
        }

        /// <summary>
        /// Even positions get light grey and odd ones white, so indexes 0, 1, 2 give grey, white,
        /// grey. Objects that are not StavkaPripremePrimke are ignored.
        /// </summary>
        private void AdjustHighlightStavki(object stavkaObject, int index)
        {
            if (stavkaObject is StavkaPripremePrimke stavka)
            {
                if (index % 2 == 0)
                    stavka.HighlightColor = Color.FromHex("#eaeaea");
                else
                    stavka.HighlightColor = Color.White;
            }
        }

        /// <summary>
        /// The item is saved, then appended to both lists without re-sorting, so it appears at the
        /// end with whatever HighlightColor it already has. BrojStavki is taken from Stavke.Count.
        /// </summary>
        public async Task AddItem(StavkaPripremePrimke stavka)
        {
            var page = Navigation.NavigationStack.LastOrDefault();
            if (page is Views.PripremePrimki.StavkePRPView prpView)
            {
                prpView.SetAIText("Dodajem stavku...");
                await Task.Delay(50); /* Need to add delay, or UI elements are not updated, but I do not know why... */
                stavka.InsertOrUpdate();
                stavka.UpdateView();
                Stavke.Add(stavka);
                CurrentPRP.Stavke.Add(stavka);
                CurrentPRP.BrojStavki = Stavke.Count;
                await Task.Delay(50); /* Need to add delay, or UI elements are not updated, but I do not know why... */
                page.IsBusy = false;
            }
        }

        public ICommand DeleteCommand => new Command<StavkaPripremePrimke>(DeleteItem);
        private async void DeleteItem(StavkaPripremePrimke stavka)
        {
            var page = Navigation.NavigationStack.LastOrDefault();
            if (page is Views.PripremePrimki.StavkePRPView prpView)
            {
                // Items with a positive StavkaId are refused with a warning; only items with id 0
                // or below reach the confirmation.
                if (stavka.StavkaId > 0)
                {
                    await page.DisplayAlert("Upozorenje", "Nije moguće brisati stavke koje su kreirane u 4D Wandu.", "OK");
                    return;
                }

                // Answering "NE" leaves both lists and IsBusy untouched. After a removal, the
                // remaining rows keep their old shading because it is not recalculated.
                if (await page.DisplayAlert("Brisanje stavke", $"Odabrali ste brisanje stavke:\n\n{stavka.RedniBroj}. {stavka.Naziv}\n\nJeste li sigurni da želite nastaviti?", "DA", "NE"))
                {
                    prpView.SetAIText("Brišem stavku...");
                    await Task.Delay(50); /* Need to add delay, or UI elements are not updated, but I do not know why... */
                    stavka.Delete();
                    Stavke.Remove(stavka);
                    CurrentPRP.Stavke.Remove(stavka);
                    CurrentPRP.BrojStavki = Stavke.Count;
                    page.IsBusy = false;
                }
            }
        }

        public ICommand UpdateCommand => new Command<StavkaPripremePrimke>(UpdateStavka);
        /// <summary>
        /// The parameter is typed object, so anything other than an item is ignored. The update is
        /// also skipped while the page is busy.
        /// </summary>
        private async void UpdateStavka(object s)
        {
            var page = Navigation.NavigationStack.LastOrDefault();
            if (s is StavkaPripremePrimke stavka)
            {
                if (page is Views.PripremePrimki.StavkePRPView prpView && !prpView.IsBusy)
                {
                    prpView.SetAIText("Ažuriram količinu...");
                    await Task.Delay(10); /* Need to add delay, or UI elements are not updated, but I do not know why... */
                    stavka.InsertOrUpdate();
                    stavka.UpdateView();
                    // A serial-tracked item needs serial entry only when the preparation requires
                    // it; a lot-tracked item needs it regardless. For example, Kolicina 5 with
                    // SerijskiLotKolicine 3 opens SerijskiLotListView for that item.
                    var unsetSL = CurrentPRP.ObavezanUnosSerijskih &&
                        stavka.SerijskiLot == VodenjeRobe.Serijski &&
                        stavka.Kolicina != stavka.SerijskiLotKolicine;
                    var unsetLOT = stavka.SerijskiLot == VodenjeRobe.Lot &&
                        stavka.Kolicina != stavka.SerijskiLotKolicine;

                    if (unsetSL || unsetLOT)
                        await Navigation.PushAsync(new SerijskiLotListView(stavka));

                    await Task.Delay(50); /* Need to add delay, or UI elements are not updated, but I do not know why... */
                    // IsBusy is cleared once the push has completed.
                    page.IsBusy = false;
                }
            }
        }

        public ICommand LevelCommand => new Command<StavkaPripremePrimke>(LevelKolicina);
        private void LevelKolicina(StavkaPripremePrimke stavka)
        {
            // Sets the quantity to the linked document's quantity. A KolicinaVezDok of 0 leaves
            // the item unchanged and unsaved.
            if (stavka.KolicinaVezDok != 0)
            {
                stavka.Kolicina = stavka.KolicinaVezDok;
                stavka.UpdateView();
                stavka.InsertOrUpdate();
            }
        }

        public void HighlightStavka(StavkaPripremePrimke stavka)
        {
            // The previous item gets its saved colour back only when a different item is selected.
            if (_oldStavka != null && _oldStavka != stavka)
                _oldStavka.HighlightColor = _oldColor;

            if (stavka != null)
            {
                // LightBlue is never stored as the old colour, so selecting the same item twice
                // keeps its real row colour for later restoring. A null argument restores the
                // previous item but keeps it as _oldStavka.
                if (stavka.HighlightColor != Color.LightBlue)
                    _oldColor = stavka.HighlightColor;

                _oldStavka = stavka;
                stavka.HighlightColor = Color.LightBlue;
            }
        }

        /// <summary>
        /// Matching is exact but ignores case, and kolicina stays 1 unless an extra-code match
        /// supplies its own quantity. Returns null when the list is null or empty or nothing
        /// matches. Among several matches, the first item whose Kolicina differs from
        /// KolicinaVezDok wins, so an over-received 3/2 also counts as open.
        /// </summary>
        public StavkaPripremePrimke FindStavkaByIdent(string ident, out decimal kolicina)
        {
            kolicina = 1;
            #region ? Positioning a stavka in stavke by code ...
            /* Smart stavka selection will work like following:
                *  1) Filter stavke list if there are items that contains exact match for Barcode, DodatnaSifra, KatBroj and Sifra (in that order);
                *  2) If there is stavka match, select first one that has OpenedQty available (Example: 2/2, 2/1... chooses 2/1);
                *  3) If there is stavka match, but no OpenedQty available (Example: 2/2, 2/2... chooses first one 2/2).
                */
            if (Stavke != null && Stavke.Any())
            {
                /* 1.1) Filtered array where barcode contains exact match */
                var selected = Stavke.Where(x => string.Equals(x.Barkod, ident, StringComparison.OrdinalIgnoreCase));
                if (selected.Any())
                    return SelectStavkaFromList(selected);

                /* 1.2) Filtered array where any item in DodatneSifre contains exact match */
                selected = Stavke.Where(x => x.DodatneSifre != null && x.DodatneSifre.Any(y => string.Equals(y.Sifra, ident, StringComparison.OrdinalIgnoreCase)));
                if (selected.Any())
                {
                    var chosenStavka = SelectStavkaFromList(selected);
                    // If the matched extra code carries Kolicina 6, the caller receives 6; when
                    // the lookup yields nothing, it falls back to 1.
                    kolicina = chosenStavka?.DodatneSifre?.FirstOrDefault(y => string.Equals(y.Sifra, ident, StringComparison.OrdinalIgnoreCase))?.Kolicina ?? 1;
                    return chosenStavka;
                }

                /* 1.3) Filtered array where katalogni broj contains exact match */
                selected = Stavke.Where(x => string.Equals(x.KatBroj, ident, StringComparison.OrdinalIgnoreCase));
                if (selected.Any())
                    return SelectStavkaFromList(selected);

                /* 1.4) Filtered array where sifra contains exact match */
                selected = Stavke.Where(x => string.Equals(x.Sifra, ident, StringComparison.OrdinalIgnoreCase));
                if (selected.Any())
                    return SelectStavkaFromList(selected);

                #endregion
            }
            return null;
        }

        /*
        Returns first stavka that has OpenedQty available (Example: 2/2, 2/1... chooses 2/1).
        If there is stavka match, but no OpenedQty available (Example: 2/2, 2/2... chooses first one 2/2)
        */
        private StavkaPripremePrimke SelectStavkaFromList(IEnumerable<StavkaPripremePrimke> stavke) =>
            stavke.FirstOrDefault(x => x.Kolicina != x.KolicinaVezDok) ?? stavke.FirstOrDefault();
    }
}
