/*
 * A page that lists the items of one order, or of several orders at once, and lets the user record
 * packed quantities by scanning barcodes, tapping quantities or entering lot numbers. Each
 * constructor binds a StavkeNalogaZaSlaganjeViewModel and queues creation of an embedded ZXing
 * camera view. Scan results are located through the view model, update the item's packed quantity,
 * are saved, and may push the lot entry page. Four overlay panels (scanner, filter, note, search)
 * are shown through the Toggle methods, and opening one closes the others. IsBusy serves as a
 * shared guard: SetAIText raises it and each handler lowers it after its awaited work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ZXing.Net.Mobile.Forms;

using Newtonsoft.Json;

using ZALVERO.Shared.Constants;
using ZALVERO.Shared.Utils;

using ZALVERO.Helpers;
using ZALVERO.Models.NaloziZaSlaganje;
using ZALVERO.ViewModels;
using ZALVERO.Views.Shared.SerijskiLot;

using Xamarin.Essentials;

namespace ZALVERO.Views.NaloziZaSlaganje
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class StavkeNalogaView : ContentPage
	{
		private Thickness Expanded { get { return new Thickness((double)10, (double)15, (double)10, _entryPadding); } }
		private Thickness Regular { get { return new Thickness((double)10, (double)15); } }

		private readonly StavkeNalogaZaSlaganjeViewModel viewModel;

		private ZXingScannerView _scannerView { get; set; }
		/// <summary>
		/// Screen height in device-independent units divided by 3.33. For example, 2400 px at
		/// density 3 gives 800 / 3.33 ≈ 240.2.
		/// </summary>
		private readonly double _entryPadding = DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density / 3.33;
		/// <summary>
		/// True while the scanner panel is open and ready for the next result. It is cleared when a
		/// result starts being handled and set again once the item is processed.
		/// </summary>
		private bool _isScanning;

		/// <summary>
		/// Single-order mode, which attaches the Info and Send button handlers that the list
		/// constructor does not.
		/// </summary>
		public StavkeNalogaView(NalogZaSlaganje nalog)
		{
			InitializeComponent();
			stavkeCollectionView.ItemTemplate = new DataTemplate(LoadStavkaTemplate);

			CreateScannerOnMainThread();

			// Restores the stored search switch state, defaulting to off when no value is saved.
			PretragaSwitch.IsToggled = KeyValueHelper.GetBoolByKey(TypeOfKey.SLA_PretragaOrUnos, false);
			
			viewModel = new StavkeNalogaZaSlaganjeViewModel(Navigation, nalog);
			BindingContext = viewModel;

			BtnInfo.Clicked += BtnInfo_Clicked;
			btnPosalji.Clicked += Send_Item_Clicked;

			sortPicker.SelectedIndexChanged += SortPicker_SelectedIndexChanged;

			NeslozenoCheck.CheckedChanged += NeSl_CheckedChanged;
			SlozenoCheck.CheckedChanged += Sl_CheckedChanged;
			DjelomicnoCheck.CheckedChanged += Dj_CheckedChanged;
		}

		/// <summary>
		/// The two short delays let the busy overlay render before the scanner is hidden and the
		/// info page is pushed. IsBusy is cleared only after PushAsync returns.
		/// </summary>
		private async void BtnInfo_Clicked(object sender, EventArgs e)
		{
			SetAIText("Dohvaćam informacije...");
			await Task.Delay(10);

			ToggleScanner(false);
			ReleaseScanner();

			await Task.Delay(10);
			await Navigation.PushAsync(new NalogInfoView(viewModel.CurrentNalog));

			this.IsBusy = false;
		}

		/// <summary>
		/// Multi-order mode disables the note button, hides the header and removes all toolbar
		/// items. It wires no Info or Send handlers.
		/// </summary>
		public StavkeNalogaView(List<NalogZaSlaganje> listaNaloga)
		{
			InitializeComponent();
			stavkeCollectionView.ItemTemplate = new DataTemplate(LoadStavkaTemplate);

			CreateScannerOnMainThread();

			PretragaSwitch.IsToggled = KeyValueHelper.GetBoolByKey(TypeOfKey.SLA_PretragaOrUnos, false);

			viewModel = new StavkeNalogaZaSlaganjeViewModel(Navigation, listaNaloga);
			BindingContext = viewModel;

			NapomenaButton.IsEnabled = false;
			headerGrid.IsVisible = false;
			ToolbarItems.Clear();

			sortPicker.SelectedIndexChanged += SortPicker_SelectedIndexChanged;

			NeslozenoCheck.CheckedChanged += NeSl_CheckedChanged;
			SlozenoCheck.CheckedChanged += Sl_CheckedChanged;
			DjelomicnoCheck.CheckedChanged += Dj_CheckedChanged;
		}

		/// <summary>
		/// Child 0 of MainLayout is the page content and child 1 is the overlay slot, so an
		/// existing overlay is replaced rather than stacked. Rectangle(0,0,1,1) with
		/// AbsoluteLayoutFlags.All makes it cover the whole layout. Blank text adds no overlay but
		/// still sets IsBusy.
		/// </summary>
		public void SetAIText(string text)
		{
			if (!string.IsNullOrWhiteSpace(text))
			{
				if (MainLayout.Children.Count > 1)
				{
					MainLayout.Children.RemoveAt(1);
					MainLayout.Children.Add(ViewHelper.ObradaAI(
						text, this, "446e9b", "fff"), new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
				}
				else
				{
					MainLayout.Children.Add(ViewHelper.ObradaAI(
						text, this, "446e9b", "fff"), new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
				}
			}

			this.IsBusy = true;
		}

		private async void Send_Item_Clicked(object sender, EventArgs e)
		{
			ToggleScanner(false);
			ReleaseScanner();

			// The note input is unfocused and given 100 ms to settle before the confirmation
			// dialog opens.
			if (NapomenaInput.IsFocused) { NapomenaInput.Unfocus(); await Task.Delay(100); }

			if (!await DisplayAlert("Slanje naloga",
				"Jeste li sigurni da želite poslati nalog za slaganje?", "DA", "NE")) return;

			var stavke = (viewModel.GetAllStavkeNaloga());

			// An item tracked by lot whose lot colour is Alert blocks sending. The first such item
			// is reported with its quantities, scrolled to and highlighted, and the send is
			// aborted.
			if (stavke.Any(s => s.SerijskiLotColor == ColorZALVERO.Alert && s.SerijskiLot == VodenjeRobe.Lot))
			{
				await App.Sound.Warning();

				var item = stavke.FirstOrDefault(s => s.SerijskiLotColor == ColorZALVERO.Alert && s.SerijskiLot == VodenjeRobe.Lot);

				await DisplayAlert("Upozorenje",
					"Na stavci nije upisana ispravna količina lotova.\n\n" +
					"Naziv: " + item.Naziv + "\n" +
					"Složena količina: " + string.Format("{0}\n", item.SlozenaKolicina) +
					"Količina lotova: " + string.Format("{0}", item.SerijskiLotKolicine), "OK");

				stavkeCollectionView.ScrollTo(item, null, ScrollToPosition.Start);
				viewModel.HighlightStavka(item);

				return;
			}

			// Any item whose status colour is Alert or Warning counts as not fully packed.
			// Answering "DA" returns true, which is negated to false so sending continues, while
			// "NE" leaves it true and returns.
			bool levelovanje = stavke.Any(st => st.StatusColor == ColorZALVERO.Alert || st.StatusColor == ColorZALVERO.Warning);
			if (levelovanje) levelovanje = !await DisplayAlert("Upozorenje", "Količine svih stavki naloga nisu u potpunosti složene.\n\nŽelite li nastaviti dalje?", "DA", "NE"); 
			if (levelovanje) return; 

			SetAIText("Šaljem nalog za slaganje...");
			await Task.Delay(10);

			// On a successful save, the order is removed from the list page, the document is
			// emailed, and the page pops after 250 ms on the main thread. On failure, the first
			// item with an Alert lot colour is highlighted, whatever its tracking type.
			if (await SolnevanHelper.SpremiSlozeneKolicineNalogaZaSlaganje(this, viewModel.CurrentNalog))
			{
				BrisanjeNalogaStavki(viewModel.CurrentNalog);

				await EmailHelper.SendDokument(viewModel.CurrentNalog);

				Device.BeginInvokeOnMainThread(async () =>	
				{ 
					await Task.Delay(250);
					await Navigation.PopAsync(); 
				});
			}
			else
			{
				if (stavke.Any(s => s.SerijskiLotColor == ColorZALVERO.Alert))
				{
					var item = stavke.FirstOrDefault(s => s.SerijskiLotColor == ColorZALVERO.Alert);

					stavkeCollectionView.ScrollTo(item, null, ScrollToPosition.Start);
					viewModel.HighlightStavka(item);
				}
			}

			this.IsBusy = false;
		}

		private void BrisanjeNalogaStavki(NalogZaSlaganje nalog)
		{
			// Finds the list page in the navigation stack by type name. If it is not there,
			// nothing is removed.
			var nalozi = (MojiNaloziView)Navigation.NavigationStack.FirstOrDefault(p => p.GetType().Name == "MojiNaloziView");

			if (nalozi != null)
			{
				nalozi.IzbrisiMojNalogZaSlaganje(nalog);
				nalozi.EnableButtonStavke();
			}
		}

		private void ScanView_OnScanResult(ZXing.Result result)
		{
			// Work moves to the main thread because the handler touches views and shows dialogs.
			// The guard drops results that arrive while one is already being handled or the panel
			// is closed.
			Device.BeginInvokeOnMainThread(async () =>
			{
				if (_isScanning && _scannerView.IsAnalyzing && _scannerLayout.IsVisible && IsNavigationOK())
				{
					// Clearing both flags at once stops later frames from being processed until
					// they are set again below.
					_isScanning = _scannerView.IsAnalyzing = false;

					if (viewModel.BulkScan) ToggleScanner(false);

					decimal kolicina;

					var item = viewModel.LocirajStavku(result.Text, out kolicina);

					if (item != null && IsNavigationOK())
					{
						viewModel.HighlightStavka(item);

						if (viewModel.BulkScan)
						{
							await App.Sound.Beep();
							// Bulk mode marks the item as fully packed and ignores the scanned
							// quantity.
							item.SlozenaKolicina = item.TrazenaKolicina;
						}
						else
						{
							// For example, 8 packed + 5 scanned against 10 requested gives 13 >
							// 10, so the user is asked first. On "NE" nothing is added, but the
							// item is still saved and refreshed.
							if (item.SlozenaKolicina + kolicina > item.TrazenaKolicina)
							{
								await App.Sound.Warning();

								if (await DisplayAlert("Upozorenje",
									string.Format("Složena količina [{0}] će biti veća od tražene količine [{1}].",
									item.SlozenaKolicina + kolicina, item.TrazenaKolicina) +
									"\n\nArtikl: " + result.Text + string.Format("\nKoličina: {0}", kolicina) +
									"\n\nJeste li sigurni da želite dodati skeniranu količinu?", "DA", "NE"))
									item.SlozenaKolicina += kolicina;
							}
							else
							{
								await App.Sound.Beep();
								item.SlozenaKolicina += kolicina;
							}
						}

						item.InsertOrUpdate();
						item.UpdateView();

						stavkeCollectionView.ScrollTo(item, null, ScrollToPosition.Start);

						// A lot-tracked item that has just reached its requested quantity goes
						// straight to the lot entry page, with the scanner closed and IsBusy held
						// during the push.
						if (item.SerijskiLot == VodenjeRobe.Lot && item.SlozenaKolicina == item.TrazenaKolicina
							&& !this.IsBusy && IsNavigationOK())
						{
							ToggleScanner(false);

							this.IsBusy = true;
							await Task.Delay(256);
							await Navigation.PushAsync(new SerijskiLotListView(item));
							this.IsBusy = false;
						}
						else
						{
							if (IsNavigationOK())
							{
								// The 750 ms pause before re-arming keeps the same barcode from
								// being counted again on the next frames.
								await Task.Delay(750);
								_isScanning = _scannerView.IsAnalyzing = true;
							}
						}

						// Refreshes the status colour of the order that owns the item, found by
						// NalogId among the loaded orders.
						var nalog = viewModel.GetNalozi.FirstOrDefault(n => n.NalogId == item.NalogId);

						if (nalog != null) nalog.UpdateStatusColor();
					}
					else
					{
						await App.Sound.Warning();
						await DisplayAlert("Napomena", "Stavka '" + result.Text + "' nije pronađena.", "OK");
						// Scanning is re-armed only after the "not found" dialog is dismissed.
						if (IsNavigationOK()) _isScanning = _scannerView.IsAnalyzing = true;
					}
				}
			});
		}

		private void ScanTypeButton_Toggled(object sender, EventArgs e)
		{
			// Stores the bulk scan choice as "1" or "0".
			if (((Switch)sender).IsToggled)
			{
				KeyValueHelper.InsertOrUpdate(TypeOfKey.BulkScan, "1");
			}
			else
			{
				KeyValueHelper.InsertOrUpdate(TypeOfKey.BulkScan, "0");
			}
		}

		private async void ScanButton_Clicked(object sender, EventArgs e)
		{
			await OpenScanner();
		}

		private async Task OpenScanner()
		{
			SetAIText("Inicijalizacija kamere...");
			await Task.Delay(10);

			// Flips the scanner panel. IsBusy is lowered 256 ms later, after the camera view has
			// had time to appear.
			ToggleScanner(!_scannerLayout.IsVisible);

			await Task.Delay(256);
			this.IsBusy = false;
		}

		private void FilterButton_Clicked(object sender, EventArgs e)
		{
			Device.BeginInvokeOnMainThread(async () =>
			{
				// The scanner is hidden before the filter panel is toggled.
				ToggleScanner(false);
				await Task.Delay(10);

				ToggleFilter(!_filterLayout.IsVisible);
			});
		}

		/// <summary>
		/// Showing the scanner first makes sure the camera view exists, then closes the other
		/// panels. Hiding skips the visibility check that the other toggles use, so it always
		/// resets the button.
		/// </summary>
		private void ToggleScanner(bool show)
		{
			if (show)
			{
				CreateScannerOnMainThread();

				ToggleFilter(false);
				ToggleNapomena(false);
				TogglePretraga(false);

				scanButton.BackgroundColor = ColorZALVERO.Alert;
				scanButton.ImageSource = "close_white";

				_scannerLayout.IsVisible = _isScanning = show;
			}
			else
			{
				scanButton.BackgroundColor = ColorZALVERO.Primary;
				scanButton.ImageSource = "barcode_scan_24";

				_scannerLayout.IsVisible = _isScanning = show;
			}
		}

		private void ToggleFilter(bool show)
		{
			// Visibility is set before the other panels are closed, so nested Toggle calls already
			// see the new state. Closing calls never open anything, so the chain of calls cannot
			// loop.
			if (_filterLayout.IsVisible != show)
			{
				_filterLayout.IsVisible = show;

				if (show)
				{
					ToggleScanner(false);
					ToggleNapomena(false);
					TogglePretraga(false);

					filterButton.BackgroundColor = ColorZALVERO.Alert;
					filterButton.ImageSource = "close_white";
				}
				else
				{
					filterButton.BackgroundColor = ColorZALVERO.Primary;
					filterButton.ImageSource = "filter_white";
				}
			}
		}

		private void ToggleNapomena(bool show)
		{
			// When showing, the other panels close first, then the note panel appears and takes
			// focus. When hiding, focus is dropped before the panel is hidden.
			if (NapomenaLayout.IsVisible != show)
			{
				if (show)
				{
					TogglePretraga(false);
					ToggleScanner(false);
					ToggleFilter(false);
					
					NapomenaLayout.IsVisible = show;

					if (!NapomenaInput.IsFocused) NapomenaInput.Focus();

					NapomenaButton.BackgroundColor = ColorZALVERO.Alert;
					NapomenaButton.ImageSource = "close_white";
				}
				else
				{
					if (NapomenaInput.IsFocused) NapomenaInput.Unfocus();

					NapomenaLayout.IsVisible = show;
					
					NapomenaButton.BackgroundColor = ColorZALVERO.Primary;
					NapomenaButton.ImageSource = "napomena";
				}
			}
		}

		private void TogglePretraga(bool show)
		{
			// Mirrors ToggleFilter, and also moves focus into the search input or out of it.
			if (PretragaLayout.IsVisible != show)
			{
				PretragaLayout.IsVisible = show;

				if (show)
				{
					ToggleFilter(false);
					ToggleScanner(false);
					ToggleNapomena(false);

					if (!PretragaInput.IsFocused) PretragaInput.Focus();

					PretragaButton.BackgroundColor = ColorZALVERO.Alert;
					PretragaButton.ImageSource = "close_white";
				}
				else
				{
					if (PretragaInput.IsFocused) PretragaInput.Unfocus();
					
					PretragaButton.BackgroundColor = ColorZALVERO.Primary;
					PretragaButton.ImageSource = "search";
				}
			}
		}

		/// <summary>
		/// Closes only the first open panel, checked in the order scanner, filter, note, search.
		/// </summary>
		private void ToggleOff()
		{
			if (_scannerLayout.IsVisible)
				ToggleScanner(false);
			else if (_filterLayout.IsVisible)
				ToggleFilter(false);
			else if (NapomenaLayout.IsVisible)
				ToggleNapomena(false);
			else if (PretragaLayout.IsVisible)
				TogglePretraga(false);
		}

		private void FlashButton_Clicked(object sender, EventArgs e)
		{
			// Switches the camera torch on the existing scanner view.
			_scannerView.ToggleTorch();
		}

		private void SortPicker_SelectedIndexChanged(object sender, EventArgs e)
		{
			Picker picker = sender as Picker;
			
			if (picker != null)
			{
				int selectedIndex = picker.SelectedIndex;

				// A SelectedIndex of -1 means nothing is selected, so no sort is done. On
				// platforms other than iOS, ReleaseScanner runs before sorting.
				if (selectedIndex != -1)
				{
					if (!App.IsiOS) ReleaseScanner();
					string selected = (string)picker.ItemsSource[selectedIndex];

					if (!string.IsNullOrWhiteSpace(selected))
					{
						viewModel.SortCollection(selected);
					}
				}
			}
		}

		private void Sl_CheckedChanged(object sender, CheckedChangedEventArgs e)
		{
			// Each checkbox handler passes its own key and current state to the view model filter.
			viewModel.FilterCollection(TypeOfKey.SlozenoChecked, SlozenoCheck.IsChecked);
		}

		private void Dj_CheckedChanged(object sender, CheckedChangedEventArgs e)
		{
			viewModel.FilterCollection(TypeOfKey.DjelomicnoChecked, DjelomicnoCheck.IsChecked);
		}

		private void NeSl_CheckedChanged(object sender, CheckedChangedEventArgs e)
		{
			viewModel.FilterCollection(TypeOfKey.NeslozenoChecked, NeslozenoCheck.IsChecked);
		}

		private async void SerijskiLotButton_Clicked(object sender, EventArgs e)
		{
			if (!this.IsBusy)
			{
				var btn = (Button)sender;
				await PushSerijskiLotPage(btn);
			}
		}

		/// <summary>
		/// The button's CommandParameter must be a StavkaNalogaZaSlaganje. IsBusy is checked again
		/// here because the awaited overlay sets it. The overlay text reads "lot" or "serijskog"
		/// depending on how the item is tracked.
		/// </summary>
		private async Task PushSerijskiLotPage(Button button)
		{
			var param = button.CommandParameter;
			var stavka = param as StavkaNalogaZaSlaganje;

			if (stavka != null && !this.IsBusy)
			{
				SetAIText("Unos " + (stavka.SerijskiLot == VodenjeRobe.Lot ? "lot" : "serijskog") + " broja...");
				await Task.Delay(10);

				ToggleScanner(false);

				await Task.Delay(256);
				await Navigation.PushAsync(new SerijskiLotListView(stavka));

				await Task.Delay(256);
				this.IsBusy = false;
			}
		}

		private async void TrazenaKolicina_Tapped(object sender, EventArgs e)
		{
			// The item comes from the CommandParameter of the label's first gesture recognizer.
			var gesture = (TapGestureRecognizer)((Label)sender).GestureRecognizers.FirstOrDefault();

			if (gesture != null)
			{
				var param = gesture.CommandParameter;
				var stavka = param as StavkaNalogaZaSlaganje;

				if (stavka != null && !this.IsBusy)
				{
					SetAIText("Ažuriram količinu...");
					await Task.Delay(10);

					viewModel.LevelCommand.Execute(stavka);

					// After leveling, a lot-tracked item whose packed quantity differs from its
					// lot total opens the lot page. For example, 10 packed with lots totalling 6
					// opens it.
					if (stavka.SerijskiLot == VodenjeRobe.Lot && stavka.SlozenaKolicina != stavka.SerijskiLotKolicine)
					{
						await Task.Delay(10);
						await Navigation.PushAsync(new SerijskiLotListView(stavka));
						await Task.Delay(256);
					}

					this.IsBusy = false;
				}
			}
		}
		
		private void CreateScannerOnMainThread()
		{
			// The null check runs on the main thread, so repeated calls from the constructors and
			// ToggleScanner create only one camera view.
			Device.BeginInvokeOnMainThread(async () =>
			{
				if (_scannerView == null)
				{
					_scannerView = new ZXingScannerView
					{
						HorizontalOptions = LayoutOptions.FillAndExpand,
						VerticalOptions = LayoutOptions.FillAndExpand,
						AutomationId = "zxingScannerView",
						IsScanning = true,
						IsAnalyzing = true,
						HeightRequest = 960,
						Options = ScanUtil.GetScanOptions(ScanType.Partial)
					};

					_scannerView.OnScanResult += ScanView_OnScanResult;

					_scannerLayout.Children.Add(_scannerView);
					// Moves the camera view to the back of the scanner layout, so the layout's
					// other children stay drawn above it.
					_scannerLayout.LowerChild(_scannerView);

					await Task.Delay(10);
				}
			});
		}
	}
}
