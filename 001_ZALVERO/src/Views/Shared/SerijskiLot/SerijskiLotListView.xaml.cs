/*
 * A Xamarin.Forms page showing the serial or lot numbers of one document item. Each constructor
 * builds a SerijskiLotViewModel from its item, makes it the binding context, titles the page from
 * IsLot, then calls SetAIText to lay a ViewHelper.ObradaAI view over MainLayout.
 */
using ZALVERO.Helpers;
using ZALVERO.Models.NaloziZaSlaganje;
using ZALVERO.Models.PripremePrimki;
using ZALVERO.Models.Shared;
using ZALVERO.ViewModels;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALVERO.Views.Shared.SerijskiLot
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SerijskiLotListView : ContentPage
    {
        private readonly SerijskiLotViewModel viewModel;

        public SerijskiLotListView(StavkaNalogaZaSlaganje stavka)
        {
            // Must run first: it creates MainLayout, which SetAIText uses.
            InitializeComponent();

            viewModel = new SerijskiLotViewModel(Navigation, stavka);

            BindingContext = viewModel;

            // With IsLot true the title is "Lot brojevi stavke"; otherwise "Serijski brojevi
            // stavke".
            Title = (viewModel.IsLot ? "Lot" : "Serijski") + " brojevi stavke";

            SetAIText("Molimo pričekajte...");
        }

        public SerijskiLotListView(StavkaPripremePrimke stavka)
        {
            InitializeComponent();

            viewModel = new SerijskiLotViewModel(Navigation, stavka);

            BindingContext = viewModel;

            Title = (viewModel.IsLot ? "Lot" : "Serijski") + " brojevi stavke";

            SetAIText("Molimo pričekajte...");
        }

        public SerijskiLotListView(StavkaBase stavka, TipDokumenta tipDok)
        {
            InitializeComponent();

            viewModel = new SerijskiLotViewModel(Navigation, stavka, tipDok);

            BindingContext = viewModel;

            Title = (viewModel.IsLot ? "Lot" : "Serijski") + " brojevi stavke";

            SetAIText("Molimo pričekajte...");
        }

        private void SetAIText(string text)
        {
            // With more than one child, the view at index 1 is replaced, so repeated calls keep
            // one overlay instead of stacking them.
            if (MainLayout.Children.Count > 1)
            {
                MainLayout.Children.RemoveAt(1);
                // Proportional bounds (0, 0, 1, 1) with AbsoluteLayoutFlags.All stretch the view
                // over the whole layout.
                MainLayout.Children.Add(ViewHelper.ObradaAI(text, this, "446e9b", "fff"), new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            }
            else
            {
                // DODAVANJE KADA SE OTVORI PRVI SCREEN
                MainLayout.Children.Add(ViewHelper.ObradaAI(text, this, "446e9b", "fff"), new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            }
        }
    }
}
