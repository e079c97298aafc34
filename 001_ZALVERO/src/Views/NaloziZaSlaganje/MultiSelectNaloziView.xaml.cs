/*
 * Lets the user pick several orders from a list, keeps the confirm button and count label in step
 * with the selection, and on confirmation hands the chosen orders to
 * SolnevanHelper.PreuzmiNalogeZaSlaganjeIDohvatiStavke before navigating back. The list passed to
 * the constructor seeds the view model, which becomes the binding context. Confirmation covers the
 * page with an overlay, passes any response to MojiNaloziView and pops the page.
 */
using ZALVERO.Helpers;
using ZALVERO.Models.NaloziZaSlaganje;
using ZALVERO.ViewModels;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALVERO.Views.NaloziZaSlaganje
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MultiSelectNaloziView : ContentPage
	{
        private readonly NaloziZaSlaganjeViewModel viewModel;

		public MultiSelectNaloziView (List<NalogZaSlaganje> nalozi)
		{
			InitializeComponent ();
            viewModel = new NaloziZaSlaganjeViewModel(nalozi);
            BindingContext = viewModel;
		}

        /// <summary>
        /// CurrentSelection holds the whole selection after the change, not just the added or
        /// removed items, so the count is always the full total.
        /// </summary>
        private void OnCollectionViewSelectionChanged(object sender, SelectionChangedEventArgs e) => UpdateSelectionData(e.CurrentSelection);

        void UpdateSelectionData(IEnumerable<object> currentSelectedItems) 
        {
            var anySelected = currentSelectedItems.Any();

            // The text colour is only ever set to white and is never reset, so it stays white
            // after deselecting everything.
            if (anySelected) {
                confirmBtn.TextColor = Color.White;
            }

            confirmBtn.IsEnabled = anySelected;

            confirmBtn.BackgroundColor = anySelected ? Color.FromHex("446e9b") : Color.FromHex("dce5ef");
            
            selectedItemsCountLabel.Text = currentSelectedItems.Count().ToString();
        }


        private void SetAIText(string text)
        {
            // The overlay is kept at child index 1, so replacing it there stops repeated calls
            // from stacking overlays.
            if (MainLayout.Children.Count > 1 )
            {
                MainLayout.Children.RemoveAt(1);
                MainLayout.Children.Add(
                    ViewHelper.ObradaAI(text, this, "446e9b", "fff"),
                    new Rectangle(0, 0, 1, 1),
                    AbsoluteLayoutFlags.All);
            }
            else 
            {
                MainLayout.Children.Add(
                    ViewHelper.ObradaAI(text, this, "446e9b", "fff"),
                    new Rectangle(0, 0, 1, 1),
                    AbsoluteLayoutFlags.All);
            }

            IsBusy = true;
        }

        private async void ConfirmBtn_Clicked(object sender, System.EventArgs e)
        {

            // Results go to MojiNaloziView through its static method, so that page must already be
            // on the stack.
            if (Navigation.NavigationStack.Any(p => p is MojiNaloziView))
            {
                SetAIText("Dohvaćam stavke...");

                // Yielding briefly lets the UI thread draw the overlay before the request starts.
                await Task.Delay(10);

                var nalozi = collectionView.SelectedItems.Cast<NalogZaSlaganje>().ToList();

                
                //  Preuzmi nalog za slaganje i vrati listu novih naloga
                var odgovor = await SolnevanHelper.PreuzmiNalogeZaSlaganjeIDohvatiStavke(this, nalozi);

                //  Ažuriraj listu Mojih naloga za slaganje
                if (odgovor != null) {
                    MojiNaloziView.DodajMojeNalogeZaSlaganje(odgovor);
                }
                
                // The page is popped even when the response is null.
                await Navigation.PopAsync();

                IsBusy = false;
            }
            else {
                await DisplayAlert("Greška: ConfirmBtn_Clicked", "Došlo je do greške prilikom odabira naloga za slaganje.\nMolimo pokušajte ponovno.", "OK");
                await Navigation.PopToRootAsync();
            }
        }




    }
}
