/*
 * Shows the current profile's POS documents that have Ready status, lets the user create, open,
 * rename, update or delete them, and sends the user to PosTutorial whenever no POS code is stored.
 * The documents come from the IFileHelper obtained through DependencyService and are held in an
 * ObservableCollection bound to the ListView. Every change is saved through IFileHelper and then
 * made to the collection, so the list redraws without a reload. The constructor stores the
 * instance in the static CurrentPage, which the static ContextParam uses to reach the page's
 * private edit methods. SetAIText lays a status view from ViewHelper.ObradaAI over the whole page.
 */
using ZALVERO.Helpers;
using ZALVERO.Shared;
using ZALVERO.ViewCells;
using ZALVERO.Views;
using ZALVERO.Views.POS;
using Plugin.SimpleAudioPlayer;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALVERO.Pages
{
    public class PosPage : ContentPage
    {
        ListView POSListView { get; set; }
        ObservableCollection<Models.Db.Dokument> Dokumenti { get; set; }
        public string SifraPOS { get; set; }
        public string SkladistePOS { get; set; }
        /// <summary>
        /// Set by each constructor run, so it refers to the most recently built PosPage.
        /// ContextParam dereferences it, so a PosPage must be constructed before ContextParam is
        /// called.
        /// </summary>
        public static PosPage CurrentPage { get; set; }
        /// <summary>
        /// Public properties, unlike the other header labels, so their Text can be changed after
        /// the page has been built.
        /// </summary>
        public Label skladisteHeaderValue { get; set; }
        public Label posHeaderValue { get; set; }
        AbsoluteLayout MainLayout { get; set; }
        public PosPage()
        {
            CurrentPage = this;
            // An empty or whitespace code counts as "not configured". In that case taps and the
            // add button open PosTutorial instead of a document.
            SifraPOS = KeyValueHelper.GetValueByKey(ZALVERO.Shared.Constants.TypeOfKey.SifraPOS);
            SkladistePOS = Helpers.KeyValueHelper.GetValueByKey(ZALVERO.Shared.Constants.TypeOfKey.SkladistePOS);
            // Filters by POS type, Ready status and the current profile's Id, so App.CurrentProfil
            // must be set before this page is created.
            Dokumenti = new ObservableCollection<Models.Db.Dokument>(DependencyService.Get<Interfaces.IFileHelper>()
                .GetAllDokumentiByStatusAndProfilId(ZALVERO.Shared.Constants.TypeOfDoc.POS, ZALVERO.Shared.Constants.TypeOfDocStatus.Ready, App.CurrentProfil.Id));
            POSListView = new ListView()
            {
                SeparatorColor = ZALVERO.Shared.Constants.ColorZALVERO.Primary,
                BackgroundColor = Color.FromHex("fff"),
                ItemsSource = Dokumenti,
                ItemTemplate = new DataTemplate(typeof(DokumentCell)),
                HasUnevenRows = true,
            };
            Title = "POS";
            InitializePage();
            // The returned Task is not awaited, because a constructor cannot await. The check
            // therefore finishes after the constructor has returned.
            ProvjeraSifraPos();
        }
        private void InitializePage()
        {
            BackgroundColor = Color.FromHex("fff");
            SetToolbar();
            // Clearing the selection keeps the tapped row from staying highlighted. ItemTapped,
            // not ItemSelected, does the navigation.
            POSListView.ItemSelected += (sender, e) => ((ListView)sender).SelectedItem = null;
            POSListView.ItemTapped += POSListView_ItemTapped;

            var posHeaderName = new Label { Text = "Šifra: ", FontAttributes = FontAttributes.Bold, TextColor = Color.FromHex("#446e9b"), FontSize = 16, HorizontalOptions = LayoutOptions.Start };
            posHeaderValue = new Label { Text = SifraPOS, TextColor = Color.FromHex("#446e9b"), FontSize = 16, HorizontalOptions = LayoutOptions.Start };
            // An empty FillAndExpand label takes up the spare width and pushes the warehouse
            // labels to the right edge.
            var emptyspace = new Label { HorizontalOptions = LayoutOptions.FillAndExpand };
            var skladistePosHeaderName = new Label { Text = "Skladište: ", FontAttributes = FontAttributes.Bold, TextColor = Color.FromHex("#446e9b"), FontSize = 16, HorizontalOptions = LayoutOptions.End };
            skladisteHeaderValue = new Label { Text = SkladistePOS, TextColor = Color.FromHex("#446e9b"), FontSize = 16, HorizontalOptions = LayoutOptions.End };

            var headerGridPOS = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(15, 10, 15, 0) };
            headerGridPOS.Children.Add(posHeaderName);
            headerGridPOS.Children.Add(posHeaderValue);
            headerGridPOS.Children.Add(emptyspace);
            headerGridPOS.Children.Add(skladistePosHeaderName);
            headerGridPOS.Children.Add(skladisteHeaderValue);

            var addButton = new Button()
            {
                Text = "\tNovi POS dokument\t",
                ImageSource = "add",
                ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Right, 0),
                BackgroundColor = ZALVERO.Shared.Constants.ColorZALVERO.Primary,
                TextColor = Color.FromHex("fff"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 18,
                Margin = new Thickness(5),
                Padding = new Thickness(0, 0, 5, 0),
                CornerRadius = 5
            };
            addButton.Clicked += AddButton_Clicked;

            var main = new StackLayout
            {
                Margin = App.IsiOS && App.ScreenSize > 800 ? new Thickness(5, 0, 5, 20) : new Thickness(0, 5),
                Spacing = 5,
                Children =
                {
                    headerGridPOS,
                    POSListView,
                    addButton
                }
            };

            MainLayout = new AbsoluteLayout();
            // With AbsoluteLayoutFlags.All the rectangle is proportional, so (0, 0, 1, 1) fills
            // the layout. This content stays child 0, which SetAIText relies on.
            MainLayout.Children.Add(main, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            Content = MainLayout;
        }

        private void SetToolbar()
        {
            // On iOS there is one primary "Više" item that opens an action sheet. Other platforms
            // get a secondary menu item that goes straight to PosTutorial.
            if (App.IsiOS)
            {
                ToolbarItems.Add(new ToolbarItem("Više", "more", async () =>
                {
                    string action = null;
                    // The sheet returns the text of the chosen button. Cancelling yields "Izlaz",
                    // so only an exact "Promijeni POS" continues.
                    action = await DisplayActionSheet(null, "Izlaz", null, "Promijeni POS");
                    if (action == "Promijeni POS")
                    {
                        IsBusy = true;
                        SetAIText("Molimo pričekajte...");
                        // PushAsync completes once the page is shown, not when it is closed, so
                        // IsBusy is cleared right after navigation.
                        await Navigation.PushAsync(new PosTutorial(this), true);
                        IsBusy = false;
                    }

                }, ToolbarItemOrder.Primary, 1));
            }
            else
            {
                var changepos = new ToolbarItem("Promijeni POS", null, async () =>
                {
                    IsBusy = true;
                    SetAIText("Molimo pričekajte...");
                    await Navigation.PushAsync(new PosTutorial(this), true);
                    IsBusy = false;
                }, ToolbarItemOrder.Secondary);
                ToolbarItems.Add(changepos);
            }
        }
        private async void POSListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(SifraPOS))
            {
                try
                {
                    var dokument = (Models.Db.Dokument)e.Item;
                    // Guards against stacking detail pages, for example after a double tap. With
                    // the stack at [root, this page], Count is 2 and the push goes ahead. With a
                    // detail page on top, Count is 3 and further taps do nothing.
                    if (Navigation.NavigationStack.Count < 3)
                        await Navigation.PushAsync(new POS.PosDetailPage(dokument));
                }
                catch (Exception ex)
                {
                    // Any failure, from the cast or from the push, is shown to the user instead of
                    // escaping the async void handler.
                    await DisplayAlert("Tap Exception", ex.Message, "OK");
                }
            }
            else
                await Navigation.PushAsync(new PosTutorial(this), true);
        }
        private async void AddButton_Clicked(object sender, EventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(SifraPOS))
            {
                // A cancelled or blank answer leaves everything unchanged. Only a non-blank name
                // creates a document.
                var opisResult = await App.Taskmania.SingleInputModal(Navigation, Keyboard.Default, ZALVERO.Shared.Constants.TypeOfDoc.POS, "Unesite naziv novog dokumenta:");
                if (!string.IsNullOrWhiteSpace(opisResult))
                {
                    // The new document gets a fresh GUID, Ready status and the current profile Id,
                    // so it matches the filter used when the list was loaded.
                    var noviDokument = new Models.Db.Dokument
                    {
                        Opis = opisResult,
                        Tip = ZALVERO.Shared.Constants.TypeOfDoc.POS,
                        Status = ZALVERO.Shared.Constants.TypeOfDocStatus.Ready,
                        GUID = Guid.NewGuid().ToString(),
                        ProfilId = App.CurrentProfil.Id,
                        DateCreated = DateTime.Now,
                    };
                    // The document is saved before it is added to the collection. The Add appends
                    // a row at the bottom of the list.
                    DependencyService.Get<Interfaces.IFileHelper>().InsertOrUpdateDokument(noviDokument);
                    Dokumenti.Add(noviDokument);
                    if (Navigation.NavigationStack.Count < 3)
                        await Navigation.PushAsync(new POS.PosDetailPage(noviDokument), true);
                }
            }
            else
                await Navigation.PushAsync(new PosTutorial(this), true);
        }

        /// <summary>
        /// Does nothing while IsBusy is already true. The 100 ms delay yields first, so the push to
        /// the tutorial happens after the page has finished constructing.
        /// </summary>
        private async System.Threading.Tasks.Task ProvjeraSifraPos()
        {
            if (!IsBusy)
            {
                SetAIText("Provjera POS šifre...");
                IsBusy = true;
                await System.Threading.Tasks.Task.Delay(100);
                if(string.IsNullOrWhiteSpace(SifraPOS))
                    await Navigation.PushAsync(new PosTutorial(this), true);
                IsBusy = false;
            }
        }
        /// <summary>
        /// Routes an action string to the current page. Any value other than "delete", "rename" or
        /// "update" only shows an error alert.
        /// </summary>
        public static void ContextParam(Models.Db.Dokument dokument, string action)
        {
            switch (action)
            {
                case "delete":
                    CurrentPage.DeleteDokumentFromListView(dokument);
                    break;
                case "rename":
                    CurrentPage.RenameDokumentFromListView(dokument);
                    break;
                case "update":
                    CurrentPage.UpdateDokumentFromListView(dokument);
                    break;
                default:
                    // The alert's Task is not awaited, because this method is synchronous and
                    // returns void.
                    CurrentPage.DisplayAlert("Neočekivana greška: ContextParam", "Došlo je do neočekivane greške. Pokušajte ponovno.", "OK");
                    break;
            }
        }
        private void UpdateDokumentFromListView(Models.Db.Dokument docItem)
        {
            // Only a document already in the collection is saved. One that is not found is ignored
            // entirely.
            var index = Dokumenti.IndexOf(docItem);
            if (index != -1)
            {
                DependencyService.Get<Interfaces.IFileHelper>().InsertOrUpdateDokument(docItem);
                // Assigning at the same index raises a Replace notification, so the cell redraws.
                // A document whose status is no longer Ready is removed, because the list shows
                // only Ready ones.
                if (docItem.Status == ZALVERO.Shared.Constants.TypeOfDocStatus.Ready)
                    Dokumenti[index] = docItem;
                else
                    Dokumenti.RemoveAt(index);
            }
        }
        private void DeleteDokumentFromListView(Models.Db.Dokument docItem)
        {
            var index = Dokumenti.IndexOf(docItem);
            if (index != -1)
            {
                // The row is removed from the list first, then the document is deleted from
                // storage.
                Dokumenti.Remove(docItem);
                DependencyService.Get<Interfaces.IFileHelper>().DeleteDokument(docItem);
            }
        }
        private async void RenameDokumentFromListView(Models.Db.Dokument docItem)
        {
            var index = Dokumenti.IndexOf(docItem);
            if (index != -1)
            {
                var opisResult = await App.Taskmania.SingleInputModal(Navigation, Keyboard.Default, ZALVERO.Shared.Constants.TypeOfDoc.POS, $"Izmjena naziva za \"{docItem.Opis}\":");
                // Unlike creation, this uses IsNullOrEmpty, so a whitespace-only name is accepted
                // as the new name.
                if (!string.IsNullOrEmpty(opisResult))
                {
                    docItem.Opis = opisResult;
                    DependencyService.Get<Interfaces.IFileHelper>().InsertOrUpdateDokument(docItem);
                    // Reassigning the same object at its index triggers a Replace, which makes the
                    // cell pick up the new Opis.
                    Dokumenti[index] = docItem;
                }
            }
        }

        #region "AI"
        /// <summary>
        /// Keeps at most one overlay. On the first call Count is 1, so the overlay is added as
        /// child 1. On a later call Count is 2, so the old child 1 is removed and the new overlay
        /// takes its place.
        /// </summary>
        private void SetAIText(string text)
        {
            if (MainLayout.Children.Count() > 1)
            {
                MainLayout.Children.RemoveAt(1);
                MainLayout.Children.Add(ViewHelper.ObradaAI(text, this, "446e9b", "fff"), new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            }
            else
                MainLayout.Children.Add(ViewHelper.ObradaAI(text, this, "446e9b", "fff"), new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
        }
        #endregion
    }
}
