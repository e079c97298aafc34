/*
 * Lets the user pick several preparation receipts from the list passed in and download their
 * details. Each selection change enables or disables the confirm button and shows the selected
 * count. Confirming works only while a MojePripremePrimkiView is on the navigation stack. It shows
 * an overlay, fetches details for the selected items through SolnevanHelper, adds them to that
 * page, and then returns to it.
 */
using ZALVERO.ViewModels;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using ZALVERO.Models.PripremePrimki;
using ZALVERO.Helpers;

namespace ZALVERO.Views.PripremePrimki
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MultiSelectPRPView : ContentPage
    {
        readonly PripremePrimkiViewModel viewModel;

        public MultiSelectPRPView(List<PripremaPrimke> prpList)
        {
            InitializeComponent();

            viewModel = new PripremePrimkiViewModel(prpList);
            BindingContext = viewModel;
        }

        /// <summary>
        /// Ako je korisnik potvrdio, dohvaća se detaljizirana lista za odabrane PRP-ove
        /// u svrhu razlikovanja njih međusobno, te unosom novih upravlja program. Detaljizirane liste 
        /// se spremaju u listu detaljiziranih primki.
        /// </summary>
        async void confirmBtn_Clicked(System.Object sender, System.EventArgs e)
        {
            // The details reach the earlier page through the static DodajMojePRP, so that page
            // must be on the stack; otherwise the user gets an error and is sent to the root page.
            if (Navigation.NavigationStack.Any(p => p is MojePripremePrimkiView))
            {
                // AI
                SetAIText("Dohvaćam stavke...");

                // SelectedItems holds plain objects; Cast throws if any of them is not a
                // PripremaPrimke.
                List<PripremaPrimke> odabraniPRPList = collectionView.SelectedItems
                                                                       .Cast<PripremaPrimke>()
                                                                       .ToList();
                // Dohvaćanje detaljnih podataka
                List<PripremaPrimke> txtDetaljiziraniPRP = await SolnevanHelper.PreuzmiPRPIDohvatiStavke(this, odabraniPRPList);
                // A null result adds nothing, but the page still pops.
                if (txtDetaljiziraniPRP != null)
                {
                    MojePripremePrimkiView.DodajMojePRP(txtDetaljiziraniPRP);
                }

                await Navigation.PopAsync();
                // Clears the busy flag that SetAIText set.
                IsBusy = false;
            }
            else
            {
                await DisplayAlert("Greška: ConfirmBtn_Clicked", "Došlo je do greške prilikom odabira priprema primki.\nMolimo pokušajte ponovno.", "OK");
                await Navigation.PopToRootAsync();
            }
        }

        void OnCollectionViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateSelectionData(e.CurrentSelection);
        }

        /// <summary>
        /// With two items selected, the button is enabled, blue, and reads "(2)"; with none, it is
        /// disabled and pale.
        /// </summary>
        void UpdateSelectionData(IEnumerable<object> currentSelectedItems)
        {
            bool somethingIsSelected = currentSelectedItems.Any();

            confirmBtn.IsEnabled = somethingIsSelected;
            if (somethingIsSelected) 
                confirmBtn.TextColor = Color.White;
            confirmBtn.BackgroundColor = somethingIsSelected
                ? Color.FromHex("#446e9b") 
                : Color.FromHex("#dce5ef");

            confirmBtn.Text = $"Preuzmi pripreme primki ({currentSelectedItems.Count()})";
        }

        /// AI
        void SetAIText(string text)
        {
            // Child 1 is treated as the overlay and replaced, so repeated calls keep a single
            // overlay; the proportional rectangle (0, 0, 1, 1) covers the whole layout.
            if (MainLayout.Children.Count > 1)
            {
                MainLayout.Children.RemoveAt(1);
                MainLayout.Children.Add(ViewHelper.ObradaAI(text, this, "446e9b", "fff"), new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            }
            else
            {
                MainLayout.Children.Add(ViewHelper.ObradaAI(text, this, "446e9b", "fff"), new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            }
            IsBusy = true;
        }
    }
}
