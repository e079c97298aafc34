/*
 * Shows the data passed in through a view model and lets the user pick a sort order that is stored
 * under a saved key and restored when the page opens. A toolbar refresh reloads the collection and
 * info from a helper call.
 */
using System;
using ZALVERO.Helpers;
using ZALVERO.Models.Dto;
using ZALVERO.Shared.Constants;
using ZALVERO.ViewModels.Manager;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALVERO.Views.Manager
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DnevniPrometiPOSView : ContentPage
    {
        DnevniPrometiPOSViewModel ViewModel { get; set; }

        public DnevniPrometiPOSView(DnevniPrometiPOSDto input)
        {
            InitializeComponent();

            ViewModel = new DnevniPrometiPOSViewModel(input);
            this.BindingContext = ViewModel;
            ViewHelper.SetAIText(this, MainLayout, "Molimo pričekajte...");

            //sort picker setup
            var i = SortPicker.Items.IndexOf(KeyValueHelper.GetValueByKey(TypeOfKey.DnevniPrometi_Sort));
            // IndexOf gives -1 when no value is stored or the stored one is not an item, so the
            // first entry is used.
            if (i < 0)
            {
                i = 0;
            }
            SortPicker.SelectedIndex = i;
            // Subscribing after setting the index keeps the restore from firing the handler, so
            // nothing is re-saved or re-sorted on open.
            SortPicker.SelectedIndexChanged += SortPicker_SelectedIndexChanged;
        }

        private void SortPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (SortPicker.SelectedIndex != -1)
            {
                var sort = SortPicker.Items[SortPicker.SelectedIndex];
                KeyValueHelper.InsertOrUpdate(TypeOfKey.DnevniPrometi_Sort, sort);
                ViewModel.SortCollection(sort);
            }
        }

        private async void ToolbarRefresh_Clicked(object sender, EventArgs e)
        {
            // IsBusy makes taps ignored while a refresh is still running.
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;
            await System.Threading.Tasks.Task.Delay(10);

            var result = await SolnevanHelper.GetPrometPOS(this);
            // A null result keeps the current data, and IsBusy is still cleared.
            if (result != null)
            {
                ViewModel.SetCollection(result.DnevniPrometi);
                ViewModel.SetInfo(result.Info);
            }
            IsBusy = false;
        }
    }
}
