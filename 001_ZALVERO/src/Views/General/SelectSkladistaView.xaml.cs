/*
 * Shows a list of Skladiste items for picking one or several, and returns the choice to the caller
 * through a TaskCompletionSource<string> as JSON. The constructor sets the selection mode and
 * binding, selection changes enable or disable the confirm button, and confirming serializes the
 * selection and closes the page. Closing the page without confirming completes the task with null,
 * so the awaiting caller always gets a result.
 */
using ZALVERO.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALVERO.Views.General
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectSkladistaView : ContentPage
    {
        private bool IsMultiSelect { get; set; }
        private bool AllowEmptySelect { get; set; }
        private bool IsCompleted { get; set; }
        /// <summary>
        /// The caller awaits this task. The result is a JSON list in multi-select mode, a single
        /// JSON object otherwise, or null if the page closed without confirmation.
        /// </summary>
        private TaskCompletionSource<string> CompletionSource { get; set; }


        public SelectSkladistaView(TaskCompletionSource<string> tsc, List<Skladiste> _sourceList, bool multiSelect, bool allowEmpty, IEnumerable<Skladiste> _selectedItems, Skladiste _selectedItem)
        {
            IsMultiSelect = multiSelect;
            AllowEmptySelect = allowEmpty;
            CompletionSource = tsc;
            InitializeComponent();
            collectionView.SelectionChanged += OnCollectionViewSelectionChanged;
            // A null list of already selected items becomes an empty collection here.
            BindingContext = new
            {
                Skladista = _sourceList,
                SelectedSkladiste = _selectedItem,
                SelectedSkladista = new System.Collections.ObjectModel.ObservableCollection<object>(_selectedItems ?? Enumerable.Empty<object>())
            };

            if (!multiSelect)
            {
                collectionView.SelectionMode = SelectionMode.Single;
                confirmBtn.Text = "Izbor";
            }
            if (allowEmpty)
            {
                // Enables confirm before any selection change, since UpdateSelectionData only runs
                // once the selection changes.
                confirmBtn.IsEnabled = allowEmpty;
                confirmBtn.BackgroundColor = Color.FromHex("#446e9b");
            }

        }

        private void OnCollectionViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Update selection data
            UpdateSelectionData(e.CurrentSelection);
        }

        private void UpdateSelectionData(IEnumerable<object> currentSelectedItems)
        {
            // With nothing selected and empty selection not allowed, the button is disabled and
            // shown in the pale colour.
            bool enabled = currentSelectedItems.Any() || AllowEmptySelect;
            confirmBtn.IsEnabled = enabled;
            if (enabled)
            {
                confirmBtn.TextColor = Color.White;
                confirmBtn.BackgroundColor = Color.FromHex("#446e9b");
            }
            else
                confirmBtn.BackgroundColor = Color.FromHex("#dce5ef");


            // In multi-select mode the count goes into the label, e.g. three selected items show
            // "Izbor (3)".
            if(IsMultiSelect)
                confirmBtn.Text = $"Izbor ({currentSelectedItems.Count()})";

        }

        private async void confirmBtn_Clicked(object sender, EventArgs e)
        {
            
            // Setting IsCompleted before closing stops OnDisappearing from calling SetResult a
            // second time, which would throw.
            confirmBtn.IsEnabled = false;
            IsCompleted = true;
            if (IsMultiSelect)
                CompletionSource.SetResult(JsonConvert.SerializeObject(collectionView.SelectedItems.Cast<Skladiste>()));
            else 
                CompletionSource.SetResult(JsonConvert.SerializeObject((Skladiste)collectionView.SelectedItem));

            // Checks the modal stack first, so the page closes whether it was pushed modally or
            // normally.
            if (Navigation.ModalStack.Any(p => p is SelectSkladistaView))
                await Navigation.PopModalAsync(true);
            else if (Navigation.NavigationStack.Any(p => p is SelectSkladistaView))
                await Navigation.PopAsync(true);

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if(!IsCompleted && CompletionSource.Task != null && CompletionSource.Task.Status != TaskStatus.RanToCompletion)
                CompletionSource.SetResult(null);
            
        }
    }
}
