/*
 * Shows the items of one saved order or inventory record, read from its CSV file, and lets the
 * user copy them into the document that is currently open. The constructor loads the items through
 * ISaveAndLoad and builds the page. The Kopiraj button asks for confirmation and then hands off to
 * RepeatNarudzba or RepeatInventura, depending on TypeOfHistory. Each of these finds the open
 * document page and the HistoryPage on the navigation stack. It appends every item to that page's
 * collection and to its file, then removes the list page and pops this one, so the user lands back
 * on the document.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using ZALVERO.Models;
using ZALVERO.Models.ListViewItem;
using ZALVERO.Shared.Constants;
using Xamarin.Forms;
using ZALVERO.Helpers;
using ZALVERO.Interfaces;

namespace ZALVERO.Pages.History
{
    public class HistoryDetailPage : ContentPage
    {
        /// <summary>
        /// Loaded once from the history file. The copy methods change these same objects and add
        /// them to the target page's collection.
        /// </summary>
        readonly ObservableCollection<Kosara> kosaraObservable;
        public HistoryItem HistoryItem { get; set; }
        /// <summary>
        /// Only equality with TypeOfDoc.INVENTURA chooses the inventory title, and only equality
        /// with TypeOfDoc.NARUDZBA chooses the order copy path.
        /// </summary>
        readonly string TypeOfHistory;
        readonly ListView kosaraListView = new ListView
        {
            SeparatorColor = ColorZALVERO.Primary,
            BackgroundColor = Color.FromHex("fff"),
            HasUnevenRows = true,
        };

        public HistoryDetailPage(HistoryItem historyItem, string typeOfHistory)
        {
            TypeOfHistory = typeOfHistory;
            HistoryItem = historyItem;
            var kosarice = DependencyService.Get<ISaveAndLoad>().GetKosarasInCsvFile(HistoryItem.FilePath);
            kosaraObservable = new ObservableCollection<Kosara>(kosarice);
            InitializePage();
        }
        void InitializePage()
        {
            if (TypeOfHistory == TypeOfDoc.INVENTURA)
            {
                Title = "Detalji inventure";
            }
            else
            {
                Title = "Detalji narudžbe";
            }
            BackgroundColor = Color.FromHex("fff");

            kosaraListView.ItemsSource = kosaraObservable;
            kosaraListView.ItemTemplate = new DataTemplate(typeof(HistoryDetailCell));
            // Clearing the selection at once keeps rows from staying highlighted, and lets a tap
            // on the same row raise ItemSelected again.
            kosaraListView.ItemSelected += (sender, e) =>
            {
                var myItem = (ListView)sender;
                myItem.SelectedItem = null;
            };


            var repeatButton = new Button
            {
                Text = "Kopiraj",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = ColorZALVERO.Primary,
                TextColor = Color.FromHex("fff"),
                FontSize = 16,
                Margin = new Thickness(10, 5),
            };
            repeatButton.Clicked += RepeatOrderButton_ClickedAsync;


            var content = new StackLayout();
            content.Children.Add(ViewHelper.NasloviKolonaHeader(TypeOfDoc.INVENTURA));
            content.Children.Add(kosaraListView);
            content.Children.Add(repeatButton);
            Content = content;
        }

        async void RepeatOrderButton_ClickedAsync(object sender, EventArgs e)
        {
            var checkResponse = await DisplayAlert("Napomena", "Odabrali ste kopiranje stavaka u aktualni dokument.\n\nŽelite li nastaviti?", "DA", "NE");
            // Nothing is copied unless the user answers DA.
            if (!checkResponse)
            {
                return;
            }

            if (TypeOfHistory == TypeOfDoc.NARUDZBA)
            {
                RepeatNarudzba();
            }
            else
            {
                RepeatInventura();
            }
        }

        /// <summary>
        /// The pages are found by type name. If either the NarudzbaPage or the HistoryPage is not
        /// on the stack, the method returns without copying anything and without a message.
        /// </summary>
        void RepeatNarudzba()
        {
            var pages = Navigation.NavigationStack.ToList();
            var narudzbaPage = (NarudzbaPage)pages.FirstOrDefault(p => p.GetType().Name == "NarudzbaPage");
            var historyNarudzbaPage = (HistoryPage)pages.FirstOrDefault(p => p.GetType().Name == "HistoryPage");

            if (narudzbaPage != null && historyNarudzbaPage != null)
            {
                var fileName = Application.Current.Properties["partner"].ToString();
                var path = Application.Current.Properties["fileName"].ToString();
                foreach (var i in kosaraObservable)
                {
                    // Index is the target's count plus one, read before the Add, so numbering
                    // continues: with 3 lines already present, the copies get "4", "5" and so on.
                    // Zaliha is set to "!" on every copied order line.
                    i.Index = (narudzbaPage.KosaraObservable.Count + 1).ToString();
                    i.Zaliha = "!";
                    narudzbaPage.KosaraObservable.Add(i);
                    // Each line is appended as SifraKosare;Kolicina;1;Index;Napomena;Zaliha;Naziv,
                    // using the stored partner and fileName values as the first two arguments.
                    DependencyService.Get<ISaveAndLoad>().AppendText(fileName, path, i.SifraKosare + ";" + i.Kolicina + ";1;" + i.Index + ";" + i.Napomena + ";" + i.Zaliha + ";" + i.Naziv + "\n");
                }
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Removing the list page first means the PopAsync below, which pops this
                    // detail page, returns straight to the document page.
                    Navigation.RemovePage(historyNarudzbaPage);

                    await Navigation.PopAsync(animated: true);
                    DependencyService.Get<IMessage>().ShortAlert("Stavke kopirane");
                });
            }
        }

        /// <summary>
        /// Follows the same steps as RepeatNarudzba, but for InventuraPage. It uses the stored
        /// skladiste value and AppendTextInv, and keeps each item's Zaliha as it was loaded.
        /// </summary>
        void RepeatInventura()
        {
            var pages = Navigation.NavigationStack.ToList();
            var inventuraPage = (InventuraPage)pages.FirstOrDefault(p => p.GetType().Name == "InventuraPage");
            var historyInventuraPage = (HistoryPage)pages.FirstOrDefault(p => p.GetType().Name == "HistoryPage");


            if (inventuraPage != null && historyInventuraPage != null)
            {
                var fileName = Application.Current.Properties["skladiste"].ToString();
                var path = Application.Current.Properties["fileName"].ToString();
                foreach (var i in kosaraObservable)
                {
                    i.Index = (inventuraPage.KosaraObservable.Count + 1).ToString();
                    inventuraPage.KosaraObservable.Add(i);
                    DependencyService.Get<ISaveAndLoad>().AppendTextInv(fileName, path, i.SifraKosare + ";" + i.Kolicina + ";1;" + i.Index + ";" + i.Napomena + ";" + i.Zaliha + ";" + i.Naziv + "\n");
                }
                Device.BeginInvokeOnMainThread(async () =>
                {
                    Navigation.RemovePage(historyInventuraPage);

                    await Navigation.PopAsync(animated: true);

                    DependencyService.Get<IMessage>().ShortAlert("Stavke kopirane");
                });
            }
        }
    }
}
