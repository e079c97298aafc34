/*
 * Shows a list of KontoJson entries for the user to pick one or several, then confirm. The
 * constructor stores the mode flags, binds the list and any preselection, matched by Konto value,
 * and subscribes to selection changes. Each selection change enables or greys out the confirm
 * button and, in multi-select mode, updates its count label. Callers reach the button through
 * ConfirmButton and read the choice with GetSelectedValues.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZALVERO.Models.Manager;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ZALVERO.Views.General
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectKontaView : ContentPage
    {
        private bool IsMultiSelect { get; set; }
        private bool AllowEmptySelect { get; set; }

        public Button ConfirmButton { get; private set; }

        public SelectKontaView(IEnumerable<KontoJson> kontoList, bool multiSelect, bool allowEmpty, IEnumerable<string> selectedItems, string selectedItem)
        {
            IsMultiSelect = multiSelect;
            AllowEmptySelect = allowEmpty;

            InitializeComponent();

            // SingleOrDefault throws if several entries share the given Konto value; a null
            // selectedItems makes the "== true" test false, so the preselection is empty.
            BindingContext = new
            {
                KontoList = kontoList,
                SelectedItem = kontoList.SingleOrDefault(x => x.Konto == selectedItem),
                SelectedItems = new ObservableCollection<object>(kontoList.Where(x => selectedItems?.Contains(x.Konto) == true))
            };

            collectionView.SelectionChanged += OnCollectionViewSelectionChanged;

            if (!multiSelect)
            {
                collectionView.SelectionMode = SelectionMode.Single;
                confirmBtn.Text = "Izbor";
            }

            // Without allowEmpty the button keeps its initialized state until the first selection
            // change.
            if (allowEmpty)
            {
                confirmBtn.IsEnabled = allowEmpty;
                confirmBtn.BackgroundColor = Color.FromHex("#446e9b");
            }

            ConfirmButton = confirmBtn;
        }

        void OnCollectionViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateSelectionData(e.CurrentSelection);
        }

        void UpdateSelectionData(IEnumerable<object> currentSelectedItems)
        {
            // Example: clearing every selection with AllowEmptySelect false gives false, disabling
            // the button.
            var enableButton = currentSelectedItems.Any() || AllowEmptySelect;

            confirmBtn.IsEnabled = enableButton;

            if (enableButton)
            {
                confirmBtn.TextColor = Color.White;
                confirmBtn.BackgroundColor = Color.FromHex("#446e9b");
            }
            else
            {
                confirmBtn.BackgroundColor = Color.FromHex("#dce5ef");
            }

            if (IsMultiSelect)
            {
                // Example: three selected entries give "Izbor (3)".
                confirmBtn.Text = $"Izbor ({currentSelectedItems.Count()})";
            }
        }

        public IEnumerable<KontoJson> GetSelectedValues()
        {
            if (IsMultiSelect)
            {
                return collectionView.SelectedItems.Cast<KontoJson>();
            }

            // In single mode with nothing selected, the list holds one null element rather than
            // being empty.
            return new List<KontoJson>
            {
                (KontoJson)collectionView.SelectedItem
            };
        }
    }
}
