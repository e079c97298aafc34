/*
 * Shows line items from one of three item types through a shared StavkeViewModel: each constructor
 * wraps the items in that view model and binds it before building the XAML, and the exit button
 * pops the page off the navigation stack.
 */
using ZALVERO.ViewModels.Shared;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALVERO.Views.General
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MergeStavkeView : ContentPage
    {
        private StavkeViewModel ViewModel { get; set; }

        public MergeStavkeView(IEnumerable<Models.Db.Stavke> stavke)
        {
            ViewModel = new StavkeViewModel(stavke);

            // The binding context is set before InitializeComponent, so the XAML bindings find the
            // view model as soon as they are created.
            BindingContext = ViewModel;

            InitializeComponent();
        }

        public MergeStavkeView(IEnumerable<Models.Povrati.StavkaPovrata> stavke)
        {
            ViewModel = new StavkeViewModel(stavke);

            BindingContext = ViewModel;

            InitializeComponent();
        }

        public MergeStavkeView(IEnumerable<Models.Kosara> stavke)
        {
            ViewModel = new StavkeViewModel(stavke);

            BindingContext = ViewModel;

            InitializeComponent();
        }

        private void ExitButton_Clicked(object sender, EventArgs e)
        {
            // Returns to the page that pushed this one.
            Navigation.PopAsync();
        }
    }
}
