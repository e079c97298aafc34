/*
 * Backs the item list of one return document. Stavke is an observable copy of the document's
 * items. Adding or deleting an item changes storage, that copy and the document's own list, then
 * calls UpdateView on the document. Tapping an item pushes InputStavkeView, which receives this
 * view model. The top page's IsBusy flag blocks repeated taps and deletes while one is running.
 * AddUnknownItem keeps codes that match no known article as lines in the document's note.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows.Input;

using Xamarin.Forms;

using ZALVERO.Models;
using ZALVERO.Models.Povrati;
using ZALVERO.Views.Povrati;

using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace ZALVERO.ViewModels.Povrati
{
    /// <summary>
    /// Preserve(AllMembers = true) keeps the Xamarin linker from stripping members that are reached
    /// only through data binding.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class StavkePovrataViewModel : BaseViewModel
    {
        private INavigation Navigation { get; set; }
		public Povrat CurrentPovrat { get; private set; }
        public string Naslov { get { return CurrentPovrat.GetTypeName() + " od " + CurrentPovrat.Datum; } }
        ObservableCollection<StavkaPovrata> _stavke;
        public ObservableCollection<StavkaPovrata> Stavke { get { return _stavke; }
            set { if(_stavke != value) { _stavke = value; OnPropertyChanged("Stavke"); } } }

        public StavkePovrataViewModel(INavigation navigation, Povrat povrat)
        {
            Navigation = navigation;
            CurrentPovrat = povrat;
            // The ObservableCollection constructor copies the items, so Stavke and
            // CurrentPovrat.Stavke are separate lists that AddItem and DeleteItem must keep in
            // step.
            Stavke = new ObservableCollection<StavkaPovrata>(CurrentPovrat.Stavke);
        }

        public void AddItem(StavkaPovrata stavka)
        {
            // Ties the item to this document's id and type before an id is assigned and the row is
            // saved.
            stavka.UskladiSvojstvaSDokumentom(CurrentPovrat.DokumentId, CurrentPovrat.Tip);
            stavka.SetStavkaID();
            stavka.InsertOrUpdate();
            Stavke.Add(stavka);
            CurrentPovrat.Stavke.Add(stavka);
            CurrentPovrat.UpdateView();
        }

        #region Commands
        /// <summary>
        /// Tap Command 
        /// </summary>
        /// <value>The tap command.</value>
        public ICommand TapCommand
        {
            get { return new Command<StavkaPovrata>(OnTapped); }
        }

        /// <summary>
        /// Metoda koja se poziva tapanjem na ćeliju u tablici.
        /// Uzima podatke iz te ćelije i navigira na sljedeći view s tim podacima
        /// </summary>
        /// <param name="stavka">Stavka.</param>
        private async void OnTapped(StavkaPovrata stavka)
        {
            // The top page's IsBusy flag is the guard, so a tap that arrives while a push is
            // running is ignored.
            var currentPage = Navigation.NavigationStack.LastOrDefault();
            if (currentPage.IsBusy == false)
            {
                currentPage.IsBusy = true;
                await Task.Delay(10);
                await Navigation.PushAsync(new InputStavkeView(this, stavka),true);
                currentPage.IsBusy = false;
            }
        }

        /// <summary>
        /// Delete Command 
        /// </summary>
        /// <value>The delete command.</value>
        public ICommand DeleteCommand
        {
            get { return new Command<StavkaPovrata>(DeleteItem); }
        }

        /// <summary>
        /// Briše stavku iz povrata i renumerira preostale stavke.
        /// </summary>
        /// <param name="stavka">Stavka.</param>
        private async void DeleteItem(StavkaPovrata stavka)
        {
            var currentPage = Navigation.NavigationStack.LastOrDefault();
            if (currentPage.IsBusy == false && stavka != null)
            {
                currentPage.IsBusy = true;
                await Task.Delay(10);
                // Read before removal so renumbering starts at the freed slot. Deleting the 2nd of
                // 4 items gives index 1, and the two items after it become numbers 2 and 3.
                int index = Stavke.IndexOf(stavka);
                stavka.Delete();
                Stavke.Remove(stavka);
                CurrentPovrat.Stavke.Remove(stavka);
                RenumerateStavkeFromIndex(index);
                CurrentPovrat.UpdateView();
                currentPage.IsBusy = false;
            }
        }

        #endregion

        #region Helper Functions

        /// <summary>
        /// Renumerira i sprema stavke od zadanog indeksa nadalje.
        /// </summary>
        private void RenumerateStavkeFromIndex(int index)
        {
            if (Stavke.Any())
                for (int i = index; i < Stavke.Count; i++)
                {
                    // Numbers are 1-based positions in Stavke, and each renumbered item is saved
                    // again.
                    var redniBr = i + 1;
                    Stavke[i].RenumeracijaStavke(redniBr);
                    Stavke[i].InsertOrUpdate();
                }
        }
        #endregion

        /// <summary>
        /// Adds the unknown item.
        /// </summary>
        /// <param name="ident">Ident.</param>
        /// <param name="kolicina">Kolicina.</param>
        public void AddUnknownItem(string ident, decimal kolicina, string stNapomena)
        {
            // Unknown codes are kept under this header in the note as ident;quantity;remark
            // entries.
            var nepoznatSlovo = "Nepoznati artikli:\n";
            if (string.IsNullOrWhiteSpace(CurrentPovrat.Napomena)){
                // When the note is empty or blank, the header and first entry are appended with no
                // trailing newline, e.g. Nepoznati artikli:\nA1;2;x.
                CurrentPovrat.Napomena += String.Format("{0}{1};{2};{3}", nepoznatSlovo, ident, kolicina, stNapomena);
            }
            else{
                // Looks for the header; if it is absent, a new header block is appended on its own
                // line after the existing text.
                var index = CurrentPovrat.Napomena.IndexOf(nepoznatSlovo);
                if(index >= 0){
                    // The entry is inserted right after the header with its own newline, so the
                    // newest entry comes first. Adding B;3;y gives Nepoznati
                    // artikli:\nB;3;y\nA1;2;x.
                    CurrentPovrat.Napomena = CurrentPovrat.Napomena.Insert(index + nepoznatSlovo.Length, String.Format("{0};{1};{2}\n", ident, kolicina, stNapomena));
                }
                else
                    CurrentPovrat.Napomena += String.Format("\n{0}{1};{2};{3}", nepoznatSlovo, ident, kolicina, stNapomena);
            }
            CurrentPovrat.InsertOrUpdate();
        }
    }
}
