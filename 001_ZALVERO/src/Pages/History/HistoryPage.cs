/*
 * Shows a tappable list of saved history items, loaded through ISaveAndLoad either by partner name
 * or by Skladiste code, and opens HistoryDetailPage for a tapped item. The constructor fixes the
 * history type, which later picks the page title and is passed to the detail page. A static
 * Current reference lets DeleteItemFromList remove a file and its row from outside the page.
 */
using Xamarin.Forms;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ZALVERO.Models.ListViewItem;
using ZALVERO.Interfaces;
using ZALVERO.Shared.Constants;

namespace ZALVERO.Pages.History
{
    public class HistoryPage : ContentPage
    {
        private readonly ListView historyDirectoriesListView;
        private readonly string TypeOfHistory;
        private readonly List<HistoryItem> historyDirectories;
        /// <summary>
        /// Copy of historyDirectories bound to the list view; removals here update the screen,
        /// while historyDirectories itself stays unchanged.
        /// </summary>
        private readonly ObservableCollection<HistoryItem> historyDirectoriesObservable;
        /// <summary>
        /// Set by every constructor call, so it points at the most recently created page.
        /// </summary>
        public static HistoryPage Current { get; private set; }
        public HistoryPage(string partnerName, string sifraSkladista)
        {
            historyDirectoriesListView = new ListView() { SeparatorColor = ColorZALVERO.Primary, BackgroundColor = Color.FromHex("fff"), Margin = new Thickness(0, 5), HasUnevenRows = true };
            // A non-null partnerName selects the NARUDZBA history and ignores sifraSkladista; null
            // selects INVENTURA for sifraSkladista.
            if (partnerName != null)
            {
                historyDirectories = DependencyService.Get<ISaveAndLoad>().GetNarudzbaHistoryItems(partnerName);
                TypeOfHistory = TypeOfDoc.NARUDZBA;
            }
            else
            {
                historyDirectories = DependencyService.Get<ISaveAndLoad>().GetInventuraHistoryItems(sifraSkladista);
                TypeOfHistory = TypeOfDoc.INVENTURA;
            }
            Current = this;
            historyDirectoriesObservable = new ObservableCollection<HistoryItem>(historyDirectories);
            InitializePage();
        }
        private void InitializePage()
        {
            if (TypeOfHistory == TypeOfDoc.NARUDZBA)
            {
                Title = "Povijest narudžbi";
            }
            else
            {
                Title = "Povijest inventura";
            }

            BackgroundColor = Color.FromHex("fff");

            historyDirectoriesListView.ItemsSource = historyDirectoriesObservable;
            historyDirectoriesListView.ItemTemplate = new DataTemplate(typeof(HistoryCell));

            historyDirectoriesListView.ItemTapped += HistoryDirectoriesListView_ItemTappedAsync;
            // Clearing the selection right away leaves no row highlighted; taps are handled by
            // ItemTapped.
            historyDirectoriesListView.ItemSelected += (sender, e) =>
            {
                ((ListView)sender).SelectedItem = null;
            };

            StackLayout stackLayout = new StackLayout()
            {
                Children =
                {
                    historyDirectoriesListView
                }
            };
            Content = stackLayout;
        }
        private void HistoryDirectoriesListView_ItemTappedAsync(object sender, ItemTappedEventArgs e)
        {
            try
            {
                HistoryItem historyItem = (HistoryItem)e.Item;
                // Pushes without animation and passes TypeOfHistory along with the item.
                Navigation.PushAsync(new HistoryDetailPage(historyItem, TypeOfHistory), false);
            }
            catch (System.Exception ex)
            {
                DisplayAlert("Greška History Tap", ex.Message + "\n" + ex.ToString(), "OK");
            }
        }
        /// <summary>
        /// Acts on Current, the last constructed page. The file is deleted first, and the row is
        /// removed and a short alert shown only when DeleteFile reports true.
        /// </summary>
        public static void DeleteItemFromList(HistoryItem item)
        {
            try
            {
                int index = Current.historyDirectoriesObservable.IndexOf(item);
                bool result = DependencyService.Get<ISaveAndLoad>().DeleteFile(item.FilePath);
                if (result)
                {
                    Current.historyDirectoriesObservable.RemoveAt(index);
                    DependencyService.Get<IMessage>().ShortAlert(Current.TypeOfHistory + " " + item.FileName + " izbrisana");
                }
            }
            catch (System.Exception ex)
            {
                // Any exception, including one from ISaveAndLoad, is shown as an alert on Current.
                Current.DisplayAlert("Neočekivana Greška", ex.Message + "\n" + ex.ToString(), "OK");
            }
        }
    }
}
