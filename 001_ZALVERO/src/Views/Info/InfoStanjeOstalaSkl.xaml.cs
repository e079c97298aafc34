/*
 * A page whose XAML binds to an InfoViewModel built from the given Roba, with a fixed title.
 */
using ZALVERO.Models;
using ZALVERO.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALVERO.Views.Info
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoStanjeOstalaSkl : ContentPage
    {
        private InfoViewModel viewModel;

        public InfoStanjeOstalaSkl(Roba roba)
        {
            Title = "Stanje ostalih skladišta";
            viewModel = new InfoViewModel(roba);
            // Set before InitializeComponent, so the XAML elements inherit this view model as they
            // are created.
            BindingContext = viewModel;
            InitializeComponent();
        }
    }
}
