/*
 * Shows or hides the filter panel and restyles its button, applies a chosen sort to the view
 * model, and releases the scanner when the page leaves view. Opening the filter first closes the
 * scanner, note and search panels.
 */
using System.Linq;
using ZXing.Net.Mobile.Forms;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ZALVERO.ViewModels;
using ZALVERO.Models;
using Newtonsoft.Json;
using ZALVERO.Shared.Constants;
using ZXing;
using ZXing.Common;
using Xamarin.Essentials;

namespace ZALVERO.Views.PripremePrimki {
	public partial class StavkePRPView : ContentPage {

		#region Actions

		private void ToggleFilter(bool show) {
			// Acts only on an actual change, so repeated calls with the same value leave the
			// button alone.
			if (_filterLayout.IsVisible != show) {
				_filterLayout.IsVisible = show;
				if (show) {
					ToggleScanner(false);
					ToggleNapomena(false);
					TogglePretraga(false);

					filterButton.BackgroundColor = ColorZALVERO.Alert;
					filterButton.ImageSource = "close_white";
				}
				else {
					filterButton.BackgroundColor = ColorZALVERO.Primary;
					filterButton.ImageSource = "filter_white";
				}
			}
		}
		private void SortPicker_SelectedIndexChanged(object sender, EventArgs e) {
			if (sender is Picker picker) {
				var selectedIndex = picker.SelectedIndex;
				// -1 means nothing is selected, so no sort is applied.
				if (selectedIndex == -1) return;

				if (!App.IsiOS) ReleaseScanner();

				// The picker's items are expected to be strings.
				var selectedSort = (string)picker.ItemsSource[selectedIndex];
				if (!string.IsNullOrWhiteSpace(selectedSort)) {
					viewModel.SortCollection(selectedSort);
				}
			}
		}
		protected override void OnDisappearing() {
			ReleaseScanner();
			base.OnDisappearing();
		}

		private bool IsNavigationOK() {
			var lastNavigation = Navigation.NavigationStack.LastOrDefault();
			var lastView = lastNavigation as StavkePRPView;
			// Returns false on an empty stack or when another page is on top.
			return lastView != null && lastView == this;
		}

		#endregion

	}

}
