/*
 * Code-behind for a Xamarin.Forms page that shows the items of a return document (Povrat). From it
 * the user can add items by hand or by scanning, edit a note, open serial/lot entry for an item,
 * delete all items and send the document. The page's IsBusy flag works as a shared guard: the
 * async handlers check and set it, so a second tap during an await is ignored. Sending runs its
 * checks in a fixed order before handing the document to DokumentDto. After a successful send, the
 * page asks MojiPovratiView on the navigation stack to remove the return, emails it and navigates
 * back.
 */
namespace ZALVERO.Views.Povrati
{
    using ZALVERO.Helpers;
    using ZALVERO.Models.Dto.Dokumenti;
    using ZALVERO.Models.Povrati;
    using ZALVERO.Shared.Constants;
    using ZALVERO.ViewModels.Povrati;
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StavkePovrataView : ContentPage
    {
        /// <summary>
        /// Padding used while the note input has focus; the bottom padding is a third of the device
        /// height, e.g. 640 on a 1920 px high screen.
        /// </summary>
        private Thickness Expanded => new Thickness(10, 15, 10, ViewHelper.DeviceHeightPx / 3);

        /// <summary>
        /// Padding of 10 left/right and 15 top/bottom, restored when the note input loses focus.
        /// </summary>
        private Thickness Regular => new Thickness(10, 15);

        private StavkePovrataViewModel ViewModel { get; set; }

        public StavkePovrataView(Povrat povrat)
        {
            InitializeComponent();
            ViewHelper.SetAIText(this, MainLayout, "Molimo pričekajte...");

            ViewModel = new StavkePovrataViewModel(Navigation, povrat);
            // BindingContext is set only after the view model exists, so the XAML bindings resolve
            // against it.
            BindingContext = ViewModel;
        }

        private async void BtnPosalji_Clicked(object sender, EventArgs e)
        {
            // Ignores the tap while another handler is still awaiting.
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            //#1 provjera da ima bar jednu stavku
            if (!ViewModel.Stavke.Any())
            {
                await DisplayAlert("Napomena", "Dokument nije moguće poslati bez stavki.\n\nHint: Dodajte stavku ili stavke kako biste mogli nastaviti dalje.", "OK");
                // Every early return must reset IsBusy, otherwise all guarded buttons stay dead.
                IsBusy = false;
                return;
            }

            //#2 confirm
            if (!await DisplayAlert("Slanje povrata", $"Jeste li sigurni da želite poslati povrat?", "DA", "NE"))
            {
                IsBusy = false;
                return;
            }

            //#3 Lot
            if (ViewModel.Stavke.Any(s => s.SerijskiLotColor == ColorZALVERO.Alert && s.SerijskiLot == VodenjeRobe.Lot))
            {
                // Uses the same predicate as the Any above, so an item is always found; only the
                // first offending item is reported and scrolled to.
                StavkaPovrata stavka = ViewModel.Stavke.FirstOrDefault(s => s.SerijskiLotColor == ColorZALVERO.Alert && s.SerijskiLot == VodenjeRobe.Lot);
                await DisplayAlert("Upozorenje", $"Na stavci nije upisana ispravna količina lotova.\n\n" +
                                                    $"Broj: {stavka.RedniBroj}\nNaziv: {stavka.Naziv}\n" +
                                                    $"Količina: {stavka.Kolicina}\n" +
                                                    $"Količina lotova: {stavka.SerijskiLotKolicine}\n\n" +
                                                    $"Uskladite količine za nastavak.", "OK");
                stavkeCollectionView.ScrollTo(stavka, position: ScrollToPosition.Start);

                IsBusy = false;
                return;
            }

            //#4 Serial
            string klasa = ViewModel.CurrentPovrat.GetKlasaNameByTipDok();
            // The lot check always runs, but the serial check runs only when the document's class
            // name is listed in App.ObavezanUnosSerijskih.
            if (App.ObavezanUnosSerijskih.Contains(klasa))
            {
                if (ViewModel.Stavke.Any(s => s.SerijskiLotColor == ColorZALVERO.Alert && s.SerijskiLot == VodenjeRobe.Serijski))
                {
                    StavkaPovrata stavka = ViewModel.Stavke.FirstOrDefault(s => s.SerijskiLotColor == ColorZALVERO.Alert && s.SerijskiLot == VodenjeRobe.Serijski);
                    await DisplayAlert("Upozorenje", $"Na stavci nije upisana ispravna količina serijskih.\n\n" +
                                                        $"Broj: {stavka.RedniBroj}\nNaziv: {stavka.Naziv}\n" +
                                                        $"Količina: {stavka.Kolicina}\n" +
                                                        $"Količina serijskih: {stavka.SerijskiLotKolicine}\n\n" +
                                                        $"Uskladite količine za nastavak.", "OK");
                    stavkeCollectionView.ScrollTo(stavka, position: ScrollToPosition.Start);

                    IsBusy = false;
                    return;
                }
            }

            //#5 Salji povrat
            DokumentDto dok = new DokumentDto(ViewModel.CurrentPovrat);

            // If sending fails, control falls through to the final IsBusy reset and the page stays
            // open.
            if (await dok.PosaljiDokument(this))
            {
                // The list page is found by type name and cast to MojiPovratiView.
                MojiPovratiView page = (MojiPovratiView)Navigation.NavigationStack.FirstOrDefault(p => p.GetType().Name == "MojiPovratiView");

                // Without that page on the stack, the document has been sent but is not removed,
                // emailed or popped.
                if (page == null)
                {
                    IsBusy = false;

                    return;
                }

                // The email and the pop happen only when DeletePovrat reports success.
                if (page.DeletePovrat(ViewModel.CurrentPovrat))
                {
                    await EmailHelper.SendDokument(ViewModel.CurrentPovrat);
                    _ = await Navigation.PopAsync();
                }
            }

            IsBusy = false;
        }

        private async void SerijskiLotButton_Clicked(object sender, EventArgs e)
        {
            if (!IsBusy)
            {
                IsBusy = true;
                // Unfocusing first raises NapomenaInput_Unfocused, which saves a changed note
                // before the next page covers this one.
                NapomenaInput.Unfocus();
                await Task.Delay(10);

                // The item comes from the CommandParameter of the first gesture recognizer on the
                // tapped StackLayout. If it is not a StavkaPovrata, nothing is pushed.
                var parameter = ((TapGestureRecognizer)((StackLayout)sender).GestureRecognizers.FirstOrDefault()).CommandParameter;
                if (parameter is StavkaPovrata item)
                {
                    // The return's Tip is passed along with the item to the serial/lot list page.
                    await Navigation.PushAsync(new Views.Shared.SerijskiLot.SerijskiLotListView(item, ViewModel.CurrentPovrat.Tip));
                }

                IsBusy = false;
            }
        }

        private async void AddButton_Clicked(object sender, EventArgs e)
        {
            if (!IsBusy)
            {
                IsBusy = true;
                await Task.Delay(10);
                await Navigation.PushAsync(new InputStavkeView(ViewModel));
                // IsBusy is cleared once the pushed page is shown, not when it is closed.
                IsBusy = false;
            }
        }

        private async void ScanButton_Clicked(object sender, EventArgs e)
        {
            if (!IsBusy)
            {
                IsBusy = true;
                await Task.Delay(10);
                await Navigation.PushAsync(new ScanStavkePovrataView(ViewModel));
                IsBusy = false;
            }
        }

        private void NapomenaButton_Clicked(object sender, EventArgs e)
        {
            ToggleNapomena(show: !NapomenaLayout.IsVisible);
        }

        private async void MoreButton_Clicked(object sender, EventArgs e)
        {
            if (!IsBusy)
            {
                IsBusy = true;

                await Task.Delay(10);

                ToggleNapomena(show: false);
                // Choosing "Prekid" or dismissing the sheet matches no case, so nothing happens.
                string answer = await DisplayActionSheet("Više...", "Prekid", null, "Pregled spojenih stavki", "Izbriši stavke");

                switch (answer)
                {
                    case "Pregled spojenih stavki":
                        await Navigation.PushAsync(new Views.General.MergeStavkeView(ViewModel.Stavke));
                        break;
                    case "Izbriši stavke":
                        if (await DisplayAlert("Brisanje SVIH stavki", "Jeste li sigurni da želite obrisati sve stavke dokumenta?", "DA", "NE"))
                        {
                            // Each item's Delete runs before the collections are cleared. Both the
                            // view model's list and the return's own Stavke are emptied, then
                            // UpdateView refreshes the return.
                            ViewModel.Stavke.ForEach(X => X.Delete());
                            ViewModel.Stavke.Clear();
                            ViewModel.CurrentPovrat.Stavke.Clear();
                            ViewModel.CurrentPovrat.UpdateView();
                        }
                        break;
                }

                IsBusy = false;
            }
        }

        private void NapomenaInput_Focused(object sender, FocusEventArgs e)
        {
            NapomenaLayout.Padding = Expanded;
        }

        private void NapomenaInput_Unfocused(object sender, FocusEventArgs e)
        {
            NapomenaLayout.Padding = Regular;

            // The trimmed input is compared with the stored note, so whitespace-only edits at the
            // ends do not trigger a save. Null text stays null.
            if (!string.Equals(ViewModel.CurrentPovrat.Napomena, NapomenaInput.Text?.Trim()))
            {
                ViewModel.CurrentPovrat.Napomena = NapomenaInput.Text?.Trim();
                // The save is started but not awaited.
                _ = ViewModel.CurrentPovrat.InsertOrUpdate();
            }
        }

        private void ToggleNapomena(bool show)
        {
            // Does nothing when the note panel is already in the requested state. While the panel
            // is open, the button shows a close icon on the Alert colour.
            if (NapomenaLayout.IsVisible != show)
            {
                NapomenaLayout.IsVisible = show;

                if (show)
                {
                    NapomenaButton.BackgroundColor = ColorZALVERO.Alert;
                    NapomenaButton.ImageSource = "close_white";
                }
                else
                {
                    NapomenaButton.BackgroundColor = ColorZALVERO.Primary;
                    NapomenaButton.ImageSource = "napomena";
                }
            }
        }
    }
}
