/*
 * A search page that lets the user look up a partner and hands the chosen one back to the caller
 * through the TaskCompletionSource given to the constructor. The search type comes from
 * KeyValueHelper and is saved back there whenever the radio choice changes, so it carries over to
 * the next opening. Each search replaces the view model and binding context with the results of
 * SolnevanHelper.PartnerQuery. Selecting a row enables the confirm button, which sets the result
 * and pops the page. If the page disappears without confirmation, OnDisappearing completes the
 * task with null so an awaiting caller still gets an answer.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ZALVERO.Converters;
using ZALVERO.Helpers;
using ZALVERO.Models.Dto;
using ZALVERO.ViewModels.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALVERO.Views.Shared
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PretragaPartneraView : ContentPage
    {
        #region Properties
        private PretragaPartneraViewModel ViewModel { get; set; }
        private PartnerQueryType TipPretrage { get; set; }
        /// <summary>
        /// Completed once, either with the selected partner on confirm or with null from
        /// OnDisappearing; a second SetResult on a TaskCompletionSource throws.
        /// </summary>
        private TaskCompletionSource<PartnerDto> CompletionSource { get; set; }
        /// <summary>
        /// Set before SetResult and Pop on confirm, so the OnDisappearing raised by the pop does
        /// not try to complete the task again.
        /// </summary>
        private bool IsCompleted { get; set; }
        #endregion Properties

        #region Constructor
        public PretragaPartneraView(TaskCompletionSource<PartnerDto> tcs)
        {
            InitializeComponent();

            CompletionSource = tcs;

            // Starts with an empty list so the bindings have a source before the first search.
            ViewModel = new PretragaPartneraViewModel(Enumerable.Empty<PartnerDto>());

            // set binding context
            BindingContext = ViewModel;

            collectionView.SelectionChanged += CollectionView_SelectionChanged;

            SetAIText("Molimo pričekajte...");

            // Runs after the AI text is placed; the radio handlers are attached only after the
            // initial IsChecked is set, so restoring the saved choice does not write it back to
            // storage.
            InitializeTipPretrage();

            FocusInput();
        }
        #endregion Constructor

        #region Events
        private void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An empty selection, for example after a new search replaces the list, disables the
            // button again.
            bool isSelected = e.CurrentSelection.Any();

            EnableConfirmButton(isSelected);
        }
        #endregion Events

        #region Methods
        private void EnableConfirmButton(bool enable)
        {
            ConfirmBtn.IsEnabled = enable;

            if (enable)
            {
                ConfirmBtn.TextColor = Color.White;

                // #446e9b
                ConfirmBtn.BackgroundColor = Color.FromHex("#446e9b");
            }
            else
            {
                // Only the background changes here; TextColor keeps whatever it was last set to.
                ConfirmBtn.BackgroundColor = Color.FromHex("#dce5ef");
            }

        }

        private void InitializeTipPretrage()
        {
            // Any stored value other than Naziv, including a missing one, ends up checking the OIB
            // button.
            TipPretrage = PartnerQueryDto.GetPartnerQueryTypeByObject(KeyValueHelper.GetValueByKey(ZALVERO.Shared.Constants.TypeOfKey.POVRAT_PartnerQueryType));

            if (TipPretrage == PartnerQueryType.Naziv)
            {
                NazivRadioButton.IsChecked = true;
            }
            else
            {
                OIBRadioButton.IsChecked = true;
            }

            OIBRadioButton.CheckedChanged += PretragaType_CheckedChanged;

            NazivRadioButton.CheckedChanged += PretragaType_CheckedChanged;
        }

        private void SetAIText(string text)
        {
            // Keeps at most one overlay at index 1 above the first child: an existing one is
            // removed before the new one is added. Proportional bounds (0, 0, 1, 1) with
            // AbsoluteLayoutFlags.All make it fill the whole layout.
            if (MainLayout.Children.Count > 1)
            {
                MainLayout.Children.RemoveAt(1);

                MainLayout.Children.Add(ViewHelper.ObradaAI(text, this, "446e9b", "fff"), new Rectangle(0, 0, 1.0, 1.0), AbsoluteLayoutFlags.All);
            }
            else
            {
                MainLayout.Children.Add(ViewHelper.ObradaAI(text, this, "446e9b", "fff"), new Rectangle(0, 0, 1.0, 1.0), AbsoluteLayoutFlags.All);
            }
        }

        private void FocusInput()
        {
            // Waits 128 ms on the main thread so the page can finish appearing before the search
            // bar takes focus.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Task.Delay(128);

                if ((PartnerSearchBar != null) && (!PartnerSearchBar.IsFocused))
                {
                    PartnerSearchBar.Focus();
                }
            });
        }

        private void SetResult()
        {
            // A selected item that is not a PartnerDto gives the same null result as no selection.
            var selectedItem = collectionView.SelectedItem as PartnerDto;

            if (selectedItem != null)
            {
                CompletionSource.SetResult(selectedItem);
            }
            else
            {
                CompletionSource.SetResult(null);
            }

        }

        private async Task Pop()
        {
            // Checks the modal stack first, so the page closes whether it was shown modally or
            // pushed; if it is on neither stack, nothing is popped.
            if (Navigation.ModalStack.Any(p => p is PretragaPartneraView))
            {
                await Navigation.PopModalAsync(true);
            }
            else if (Navigation.NavigationStack.Any(p => p is PretragaPartneraView))
            {
                await Navigation.PopAsync(true);
            }
        }
        #endregion Methods

        #region EventHandlers
        private async void BackButton_Clicked(object sender, EventArgs e)
        {
            if (!IsBusy)
            {
                IsBusy = true;

                // The IsBusy check drops repeated taps while a handler runs; the short delay
                // yields once to the UI before the work starts.
                await Task.Delay(10);

                await Pop();

                IsBusy = false;
            }
        }

        private async void SearchBar_SearchButtonPressed(object sender, EventArgs e)
        {
            if (!IsBusy)
            {
                IsBusy = true;

                await Task.Delay(10);

                EnableConfirmButton(false);

                // Blank or whitespace text skips the query and leaves the current list unchanged.
                if (!string.IsNullOrWhiteSpace(PartnerSearchBar.Text))
                {
                    var pretraga = await SolnevanHelper.PartnerQuery(this, new PartnerQueryDto(PartnerSearchBar.Text, TipPretrage));

                    if ((pretraga != null) && (pretraga.Any()))
                    {
                        // A new view model is built and bound rather than refilling the existing
                        // one.
                        ViewModel = new PretragaPartneraViewModel(pretraga);

                        BindingContext = ViewModel;
                    }
                    else
                    {
                        ViewModel = new PretragaPartneraViewModel(Enumerable.Empty<PartnerDto>());

                        BindingContext = ViewModel;

                        // With no results, the list is cleared and focus goes back to the search
                        // bar so the user can retype.
                        FocusInput();
                    }
                }

                IsBusy = false;
            }

        }

        private async void ConfirmBtn_Clicked(object sender, EventArgs e)
        {
            if (!IsBusy)
            {
                IsBusy = true;

                await Task.Delay(10);

                // Disabled at once so a second tap cannot confirm again while the page is closing.
                ConfirmBtn.IsEnabled = false;

                // completed
                IsCompleted = true;

                SetResult();

                await Pop();

                IsBusy = false;
            }
        }

        private void PretragaType_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            var radioBtn = (RadioButton)sender;

            // Switching options raises CheckedChanged on both buttons; only the newly checked one
            // saves, so the choice is stored once per switch.
            if (radioBtn.IsChecked)
            {
                var tipPretrage = PartnerQueryDto.GetPartnerQueryTypeByObject(radioBtn.Value);

                KeyValueHelper.InsertOrUpdate(ZALVERO.Shared.Constants.TypeOfKey.POVRAT_PartnerQueryType, tipPretrage.ToString());

                TipPretrage = tipPretrage;
            }

        }
        #endregion EventHandlers

        #region Overrides
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (!IsCompleted)
            {
                if (CompletionSource?.Task != null)
                {
                    // Skips completion if the task already finished, for example when the result
                    // was set elsewhere.
                    if (CompletionSource.Task.Status != TaskStatus.RanToCompletion)
                    {
                        CompletionSource.SetResult(null);
                    }
                }
            }
        }
        #endregion Overrides
    }
}
