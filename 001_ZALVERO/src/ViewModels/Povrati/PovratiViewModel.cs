using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows.Input;
using System.Threading.Tasks;

using Xamarin.Forms;

using ZALVERO.Models.Povrati;
using ZALVERO.Views.Povrati;
using ZALVERO.Views;

namespace ZALVERO.ViewModels.Povrati
{
    /// <summary>
    /// List of return documents. Pravo_STO and Pravo_KOU are fixed at construction and exposed for
    /// binding.
    /// </summary>
    public class PovratiViewModel : BaseViewModel
    {
        private Page CurrentPage;
        private INavigation Navigation;

        #region Properties

        public bool Pravo_STO { get; private set; }
        public bool Pravo_KOU { get; private set; }

        ObservableCollection<Povrat> _povrati;
        public ObservableCollection<Povrat> PovratCollection
        {
            get { return _povrati; }
            set { _povrati = value; OnPropertyChanged("PovratCollection"); }
        }

        public PovratiViewModel(INavigation nav, Page page, List<Povrat> povrati, bool pSTO, bool pKOU)
        {
            Navigation = nav;
            CurrentPage = page;
            PovratCollection = new ObservableCollection<Povrat>(povrati);
            Pravo_STO = pSTO;
            Pravo_KOU = pKOU;
        }
        #endregion

        #region Commands
        /// <summary>
        /// Tap Command 
        /// </summary>
        /// <value>The tap command.</value>
        public ICommand TapCommand
        {
            // A new Command instance is returned on every read.
            get { return new Command<Povrat>(OnTapped); }
        }

        /// <summary>
        /// Metoda koja se poziva tapanjem na ćeliju u tablici.
        /// Uzima podatke iz te ćelije i navigira na sljedeći view s tim podacima
        /// </summary>
        /// <param name="povrat">Povrat.</param>
        private async void OnTapped(Povrat povrat)
        {
            // Only acts when the page is a MojiPovratiView. Its IsBusy flag blocks a second tap
            // while navigation is in progress. The short delay yields once after IsBusy is set,
            // before the push starts.
            var currentPage = CurrentPage as MojiPovratiView;
            if (currentPage != null)
                if (currentPage.IsBusy == false && povrat != null)
                {
                    currentPage.IsBusy = true;
                    await Task.Delay(10);
                    await Navigation.PushAsync(new StavkePovrataView(povrat), true);
                    currentPage.IsBusy = false;
                }
        }

        /// <summary>
        /// Add Command 
        /// </summary>
        /// <value>The add command.</value>
        public ICommand AddCommand
        {
            get { return new Command<Povrat>(AddItem); }
        }

        /// <summary>
        /// Invoked when an add item is activated.
        /// </summary>
        /// <param name="obj">The data object that was invoked.</param>
        void AddItem(Povrat obj)
        {
            // Only adds to the displayed list; nothing is saved here.
            PovratCollection.Add(obj);
        }

        /// <summary>
        /// Delete Command 
        /// </summary>
        /// <value>The delete command.</value>
        public ICommand DeleteCommand
        {
            get { return new Command<Povrat>(DeleteItem); }
        }

        /// <summary>
        /// Invoked when a delete item is activated.
        /// </summary>
        /// <param name="povrat">The data object that was invoked.</param>
        private async void DeleteItem(Povrat povrat)
        {
            var currentPage = CurrentPage as MojiPovratiView;
            if (currentPage != null)
                if (currentPage.IsBusy == false)
                {
                    // Deletes only after the user confirms. The document is removed from the list
                    // first, then from storage.
                    bool odgovor = await currentPage.DisplayAlert("Brisanje dokumenta", String.Format("Jeste li sigurni da želite obrisati {0}?" +
                                                                                        "\n\nPartner: {1}\nSkladište: {2}\nDatum: {3}\n", povrat.GetTypeName(), povrat.PartnerNaziv, povrat.Skladiste, povrat.Datum), "DA", "NE");
                    if (odgovor)
                    {
                        PovratCollection.Remove(povrat);
                        povrat.Delete();
                    }
                }
        }
        #endregion
    }
}
