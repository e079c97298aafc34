/*
 * Builds a camera barcode page that reads a code, looks the item up when the device is online, and
 * shows its name, stock and price in an overlay before handing a quantity to the calling
 * PosDetailPage through AddStavka. All behaviour is wired inside the constructor as lambdas that
 * share the private properties: the scan handler fills RobaId, RobaZaliha, MPCijena and
 * ZalihaMinus, and the OK handler reads them, so OK depends on a finished lookup. Analysis runs
 * either continuously or one scan per button press, chosen by ScanOnDemand, which is stored
 * through KeyValueHelper together with DefaultKolicina. IsScanning and Zxing.IsAnalyzing are
 * switched off together on the first result and switched back on only by OK, cancel or applying
 * settings.
 */
using ZALVERO.Helpers;
using ZALVERO.Interfaces;
using ZALVERO.Models;
using ZALVERO.Models.Db;
using ZALVERO.Pages.POS;
using ZALVERO.Shared.Constants;
using ZALVERO.Shared.Utils;
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using ZXing;
using ZXing.Net.Mobile.Forms;

namespace ZALVERO.Pages
{
	public class ScanPage : ContentPage
	{
		private ZXingScannerView Zxing { get; set; }
		/// <summary>
		/// Checked together with Zxing.IsAnalyzing in OnScanResult; clearing both on the first hit
		/// makes later frames be ignored until the overlay is closed.
		/// </summary>
		private bool IsScanning { get; set; }
		/// <summary>
		/// Zero means no item was found; the scan handler resets it to 0 before every lookup, and
		/// OK refuses to add anything while it is still 0.
		/// </summary>
		private int RobaId { get; set; }
		/// <summary>
		/// Compared on OK against the quantity already on the POS page plus the scanned quantity;
		/// it stays 0 after an offline scan or an unknown item.
		/// </summary>
		private decimal RobaZaliha { get; set; } = 0.00m;
		private decimal MPCijena { get; set; } = 0.00m;
		/// <summary>
		/// Only MinusUpozorenje and BezMinusa change what OK does, and any other value adds without
		/// a stock check. Unlike the three fields above, it is not reset per scan, so it keeps the
		/// value from the last known item.
		/// </summary>
		private TipBlagajne ZalihaMinus { get; set; } = TipBlagajne.Minus;
		/// <summary>
		/// Passed unchanged to every SolnevanHelper lookup.
		/// </summary>
		private string PosIni { get; set; }
		private string DefaultKolicina { get; set; }
		private bool ScanOnDemand { get; set; }

		public ScanPage(Page page)
		{
			Title = "Scan";
			RobaId = 0;
			PosIni = KeyValueHelper.GetValueByKey(TypeOfKey.PosIni);
			// Falls back to "1" only when the lookup returns null.
			DefaultKolicina = KeyValueHelper.GetValueByKey(TypeOfKey.DefaultKolicina) ?? "1";
			ScanOnDemand = KeyValueHelper.GetBoolByKey(TypeOfKey.ScanOnDemand);
			// In on-demand mode analysis starts switched off and waits for targetScanBtn;
			// otherwise the camera decodes as soon as the page appears.
			IsScanning = !ScanOnDemand;

			Zxing = new ZXingScannerView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				AutomationId = "zxingScannerView",
				Options = ScanUtil.GetScanOptions(ScanType.Full),
				IsAnalyzing = IsScanning
			};

			var aiLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Padding = new Thickness(15, 15, 0, 0),
				IsVisible = !ScanOnDemand,
				Children = {
					new ActivityIndicator
					{
						HorizontalOptions = LayoutOptions.CenterAndExpand,
						Color = Color.FromHex("fff"),
						IsRunning = true
					},
					new Label
					{
						Text = "Skeniranje u tijeku...",
						TextColor = Color.FromHex("fff"),
						VerticalOptions = LayoutOptions.Center,
					}
				}
			};

			var targetScanBtn = new Button
			{
				VerticalOptions = LayoutOptions.End,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				TranslationY = App.ScreenSize * 0.6,
				ImageSource = "camera",
				Margin = new Thickness(15, 5),
				BackgroundColor = ColorZALVERO.Primary,
				IsVisible = ScanOnDemand,
			};

			// One press disables the button and turns analysis on. OK, cancel or applying settings
			// enable it again, so each press allows exactly one scan.
			targetScanBtn.Clicked += (a, b) =>
			{
				targetScanBtn.IsEnabled = !targetScanBtn.IsEnabled;
				IsScanning = Zxing.IsAnalyzing = !Zxing.IsAnalyzing;
				aiLayout.IsVisible = true;
			};

			// Added to the grid only while the online lookup is running and removed right after
			// it, covering the page with a busy indicator.
			AbsoluteLayout overlayLayoutProvjera = new AbsoluteLayout { BackgroundColor = Color.FromRgba(0, 0, 0, 0.3) };
			overlayLayoutProvjera.Children.Add(ViewHelper.ObradaAI("Provjera artikla...", "446e9b", "fff"), new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

			var defKolicinaLabel = new Label
			{
				Text = "Defaultna količina:",
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				VerticalTextAlignment = TextAlignment.Center,
				TextColor = ColorZALVERO.Primary
			};

			var defKolicina = new Entry
			{
				Text = DefaultKolicina,
				HorizontalOptions = LayoutOptions.End,
				HorizontalTextAlignment = TextAlignment.Center,
				WidthRequest = 60,
				Keyboard = Keyboard.Numeric,
				TextColor = ColorZALVERO.Primary
			};

			var defKolicinaLayout = new Grid
			{
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)}
				},
				Padding = new Thickness(15, 5)
			};

			defKolicinaLayout.Children.Add(defKolicinaLabel, 0, 0);
			defKolicinaLayout.Children.Add(defKolicina, 1, 0);

			var targetBtnLabel = new Label
			{
				Text = "Ručno skeniranje:",
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				VerticalTextAlignment = TextAlignment.Center,
				TextColor = ColorZALVERO.Primary
			};

			var targetBtnSwitch = new Switch
			{
				IsToggled = ScanOnDemand,
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.End
			};

			var targetBtnLayout = new Grid
			{
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)}
				},
				Padding = new Thickness(15, 5)
			};

			targetBtnLayout.Children.Add(targetBtnLabel, 0, 0);
			targetBtnLayout.Children.Add(targetBtnSwitch, 1, 0);

			var selectScannerTitle = new Label
			{
				Text = "Postavke skeniranja:",
				TextColor = ColorZALVERO.Primary,
				FontSize = 18,
				FontAttributes = FontAttributes.Bold,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness(5)
			};

			var saveBtn = new Button
			{
				ImageSource = "check",
				BackgroundColor= ColorZALVERO.Primary,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.EndAndExpand,
				Margin = new Thickness(0, 5),
				Scale = 0.8,
				CornerRadius = 5
			};

			var settingsLayout = new StackLayout()
			{
				BackgroundColor = Color.FromHex("ffffff"),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Children = {
					selectScannerTitle,
					ViewHelper.CreateLine(2, new Thickness(10, 0)),
					targetBtnLayout,
					ViewHelper.CreateLine(1, new Thickness(15, 0)),
					defKolicinaLayout,
					saveBtn
				}
			};

			var transLayout = ViewHelper.CreateTransparentLayout();
			transLayout.Children.Add(settingsLayout);

			// Closes the settings panel by toggling its visibility and stores both settings. It
			// then stops or restarts analysis to match the chosen mode, so switching to on-demand
			// stops continuous decoding at once.
			saveBtn.Clicked += (a, b) =>
			{
				if (defKolicina.IsFocused)
				{
					defKolicina.Unfocus();
				}

				transLayout.IsVisible = !transLayout.IsVisible;

				DefaultKolicina = defKolicina.Text;
				ScanOnDemand = targetBtnSwitch.IsToggled;

				KeyValueHelper.InsertOrUpdate(TypeOfKey.ScanOnDemand, (ScanOnDemand = targetBtnSwitch.IsToggled).ToString());
				KeyValueHelper.InsertOrUpdate(TypeOfKey.DefaultKolicina, defKolicina.Text);

				targetScanBtn.IsVisible = ScanOnDemand;
				aiLayout.IsVisible = !ScanOnDemand;
				Zxing.IsAnalyzing = IsScanning = !ScanOnDemand;
				targetScanBtn.IsEnabled = true;
			};

			var artiklOverlay = new StackLayout
			{
				BackgroundColor = Color.FromHex("eee"),
				Opacity = 0.95,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
			};

			var poleArtikla = new Label { Text = "Identifikator artikla:", FontSize = 16, TextColor = ColorZALVERO.Primary, HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.Center };
			var kolicinaArtikla = new Label { Text = "Količina:", FontSize = 16, TextColor = ColorZALVERO.Primary, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center }; 
			var cancelBtn = ViewHelper.CreateChoiceButton("Prekid");
			var okBtn = ViewHelper.CreateChoiceButton("OK");

			var btns = new StackLayout
			{
				Padding = new Thickness(0, 5, 0, 0),
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Children = { cancelBtn, okBtn }
			};
			var numInput = new Entry
			{
				Text = string.Empty,
				Keyboard = Keyboard.Numeric,
				HorizontalTextAlignment = TextAlignment.Center,
				TextColor = ColorZALVERO.Primary,
				HorizontalOptions = LayoutOptions.FillAndExpand,
			};

			var plusBtn = ViewHelper.CreateKolicinaButton("+", Color.Green);

			// Blank text, "0" or a lone separator becomes 1. Otherwise the text is parsed with the
			// app culture and one is added, e.g. "2,5" under a comma-decimal culture becomes
			// "3,5". Text that does not parse is left unchanged.
			plusBtn.Clicked += (a, b) =>
			{
				var _number = numInput.Text;

				if (_number == "" || _number == "0" || _number == "." || _number == ",")
				{
					numInput.Text = "1";
				}
				else if (decimal.TryParse(_number, NumberStyles.AllowDecimalPoint, App.CurrentCulture.NumberFormat, out var val))
				{
					numInput.Text = (val + 1).ToString(App.CurrentCulture.NumberFormat);
				}
			};

			var minusBtn = ViewHelper.CreateKolicinaButton("-", ColorZALVERO.Alert);

			minusBtn.Clicked += (a, b) =>
			{
				var _number = numInput.Text;

				if (_number == "" || _number == "0" || _number == "." || _number == ",")
				{
					numInput.Text = "1";
				}
				else if (decimal.TryParse(_number, NumberStyles.AllowDecimalPoint, App.CurrentCulture.NumberFormat, out var val))
				{
					// Clamps at zero instead of going negative, e.g. "0,5" under a comma-decimal
					// culture gives "0".
					numInput.Text = (val - 1) > 0 ? (val - 1).ToString(App.CurrentCulture.NumberFormat) : "0";
				}
			};

			var numInputLayout = new StackLayout
			{
				Padding = new Thickness(0),
				Orientation = StackOrientation.Horizontal,
				Children = { minusBtn, numInput, plusBtn }
			};

			// Read-only display of the scanned code. Its trimmed text is what OK sends as the item
			// identifier.
			var txtInput = new Entry
			{
				Text = "",
				Keyboard = Keyboard.Default,
				HorizontalTextAlignment = TextAlignment.Center,
				TextColor = ColorZALVERO.Primary,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				IsEnabled = false
			};

			var artiklProvjeraStatusImage = new Image
			{
				Source = string.Empty,
				HorizontalOptions = LayoutOptions.Fill,
				WidthRequest = 25
			};

			var provjeraLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Children = { txtInput, artiklProvjeraStatusImage }
			};


			var nazivLabel = new Label { Text = "Naziv:", FontSize = 14, FontAttributes = FontAttributes.Bold, TextColor = Color.FromHex("666666") };
			var nazivValue = new Label { Text = "-", FontSize = 14, TextColor = Color.FromHex("666666") };
			var zalihaLabel = new Label { Text = "Zaliha:", FontSize = 14, FontAttributes = FontAttributes.Bold, TextColor = Color.FromHex("666666") };
			var zalihaValue = new Label { Text = "-", FontSize = 14, TextColor = Color.FromHex("666666") };
			var mpCijenaLabel = new Label { Text = "MP cijena:", FontSize = 14, FontAttributes = FontAttributes.Bold, TextColor = Color.FromHex("666666") };
			var mpCijenaValue = new Label { Text = "-", FontSize = 14, TextColor = Color.FromHex("666666") };
			// Row 0 holds the name, and row 1 holds the stock and price label pairs side by side.
			var infoLayout = new Grid
			{
				RowDefinitions =
				{
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Auto },
				},
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = GridLength.Auto },
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = GridLength.Auto },
					new ColumnDefinition { Width = GridLength.Auto },
				}
			};

			infoLayout.Children.Add(nazivLabel, 0, 0);
			// The left and right bounds are exclusive at the right, so the name spans columns 1
			// and 2 of row 0.
			infoLayout.Children.Add(nazivValue, 1, 3, 0, 1);
			infoLayout.Children.Add(zalihaLabel, 0, 1);
			infoLayout.Children.Add(zalihaValue, 1, 1);
			infoLayout.Children.Add(mpCijenaLabel, 2, 1);
			infoLayout.Children.Add(mpCijenaValue, 3, 1);

			var centerLayout = new StackLayout
			{
				Padding = new Thickness(15),
				Spacing = 10,
				Orientation = StackOrientation.Vertical,
				Children = { poleArtikla, provjeraLayout, infoLayout, kolicinaArtikla, numInputLayout, btns }
			};

			artiklOverlay.Children.Add(centerLayout);

			// Holds the busy indicator and the on-demand button on top of the camera view.
			ZXingDefaultOverlay zxingOverlay = new ZXingDefaultOverlay
			{
				ShowFlashButton = false,
				AutomationId = "zxingDefaultOverlay"
			};

			zxingOverlay.Children.Add(aiLayout);
			zxingOverlay.Children.Add(targetScanBtn);

			aiLayout.IsVisible = !ScanOnDemand;

			// Children added later are drawn above earlier ones. The settings panel starts above
			// the camera, but the item overlay added after a scan ends up above it.
			var grid = new Grid { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
			grid.Children.Add(Zxing);
			grid.Children.Add(zxingOverlay);
			grid.Children.Add(transLayout);

			Content = grid;

			Zxing.OnScanResult += (result) =>
			{
				// The scanner can report the same code on several frames. Checking and immediately
				// clearing both flags means only the first result opens the overlay.
				if (IsScanning && Zxing.IsAnalyzing)
				{
					IsScanning = Zxing.IsAnalyzing = false;

					// The scan callback is not guaranteed to run on the UI thread, so all view
					// changes and awaited calls are moved to the main thread.
					Device.BeginInvokeOnMainThread(async () =>
					{
						await App.Sound.Beep();
						await Task.Delay(128);

						// Every field from the previous item is cleared first, so a failed or
						// offline lookup cannot leave the old RobaId in place for OK.
						var scanResults = result.Text.Trim();
						Title = $"Format: {result.BarcodeFormat}";
						aiLayout.IsVisible = false;
						txtInput.Text = scanResults;
						// This is only the starting quantity; a successful lookup overwrites it
						// with roba.Kolicina.
						numInput.Text = DefaultKolicina;
						artiklProvjeraStatusImage.Source = string.Empty;
						nazivValue.Text = "-";
						RobaId = 0;
						RobaZaliha = 0.00m;
						MPCijena = 0.00m;
						IsBusy = true;

						if (DependencyService.Get<IMessage>().IsOnline())
						{
							grid.Children.Add(overlayLayoutProvjera);

							RobeWithParam robeResult;

							// The version check decides which of the two SolnevanHelper lookups is
							// used. Both return a RobeWithParam, and only its first item is shown.
							if (WandVersion.Check(WandVersion.PrikazMPCijena))
							{
								robeResult = await SolnevanHelper.ProvjeraArtiklaPos(scanResults, this, PosIni);
							}
							else
							{
								robeResult = await SolnevanHelper.ProvjeraArtiklaIZaliheNaAktivnomSkladistuIPosZalihaParam(scanResults, this, PosIni);
							}

							// A null result or an empty list leaves every field at its reset
							// value, so RobaId stays 0 and OK will refuse to add.
							if (robeResult != null && robeResult.Robe.Any())
							{
								var roba = robeResult.Robe.FirstOrDefault();
								nazivValue.Text = roba.Naziv;
								numInput.Text = $"{roba.Kolicina}";
								RobaId = roba.RobaID;


								// An item whose name equals this literal is shown as N/A in red,
								// and its stock and price stay at the reset value 0.
								if (roba.Naziv == "Nepoznati artikl")
								{
									mpCijenaValue.Text = zalihaValue.Text = "N/A";
									artiklProvjeraStatusImage.Source = "close_red";
									zalihaValue.TextColor = nazivValue.TextColor = mpCijenaValue.TextColor = ColorZALVERO.Alert;
								}
								else
								{
									ZalihaMinus = robeResult.ZalihaMinus;
									// The display mode returned by the lookup picks the value used
									// both on screen and for the stock check on OK: Raspolozivo
									// when it is Raspoloziva, otherwise Zaliha.
									RobaZaliha = robeResult.PrikazRaspoloziveZalihe == PrikazZalihePOS.Raspoloziva ? roba.Raspolozivo : roba.Zaliha;
									MPCijena = roba.MPCijena;
									// Shows two or three decimals with grouping, e.g. 1234.5
									// becomes "1,234.50" when the culture uses comma grouping and
									// a dot for decimals.
									zalihaValue.Text = RobaZaliha.ToString("#,##0.00#", App.CurrentCulture.NumberFormat);
									mpCijenaValue.Text = $"{roba.AkcijaIndikator}{MPCijena.ToString("#,##0.00#", App.CurrentCulture.NumberFormat)} {App.Novac}";
									artiklProvjeraStatusImage.Source = "check_green";
									zalihaValue.TextColor = nazivValue.TextColor = mpCijenaValue.TextColor = Color.FromHex("666666");
								}
							}

							grid.Children.Remove(overlayLayoutProvjera);
						}
						else
						{
							// Offline path: no lookup is made and RobaId stays 0, so the overlay
							// still opens but OK will not accept the item.
							await DisplayAlert("Upozorenje", "Aplikacija nije u mogućnosti izvršiti provjeru artikla. Greška: Internet veza", "OK");

							// When there is no connection, any open Solnevan socket is closed.
							if (App.Solnevan.IsOpen)
							{
								App.Solnevan.CloseSocket();
							}
						}

						// Added in both the online and offline branches, so every scan ends with
						// the item overlay shown over the camera.
						grid.Children.Add(artiklOverlay);
						IsBusy = false;
					});
				}
			};

			// Stops analysis whenever it is tapped. If the panel is open, it applies the settings
			// exactly like saveBtn; otherwise it opens the panel and disables the on-demand
			// button.
			ToolbarItems.Add(new ToolbarItem("Postavke", "postavke", () =>
			{
				Zxing.IsAnalyzing = false;

				if (transLayout.IsVisible)
				{
					if (defKolicina.IsFocused)
					{
						defKolicina.Unfocus();
					}

					transLayout.IsVisible = !transLayout.IsVisible;

					DefaultKolicina = defKolicina.Text;
					ScanOnDemand = targetBtnSwitch.IsToggled;

					KeyValueHelper.InsertOrUpdate(TypeOfKey.ScanOnDemand, ScanOnDemand.ToString());
					KeyValueHelper.InsertOrUpdate(TypeOfKey.DefaultKolicina, defKolicina.Text);

					targetScanBtn.IsVisible = ScanOnDemand;
					aiLayout.IsVisible = !ScanOnDemand;
					Zxing.IsAnalyzing = IsScanning = !ScanOnDemand;
					targetScanBtn.IsEnabled = true;
				}
				else
				{
					// An item overlay added after the settings panel would cover it, so the panel
					// is raised before it is shown.
					if (grid.Children.Contains(artiklOverlay))
					{
						grid.RaiseChild(transLayout);
					}

					aiLayout.IsVisible = false;
					transLayout.IsVisible = !transLayout.IsVisible;
					targetScanBtn.IsEnabled = false;
				}
			}));

			// Switches the device flashlight through the scanner view.
			ToolbarItems.Add(new ToolbarItem("Torch", "flash_white", () => {
				Zxing.ToggleTorch();
			}));


			// Does nothing unless the page passed to the constructor is a PosDetailPage.
			okBtn.Clicked += async (s, e) =>
			{
				var posPage = page as PosDetailPage;

				if (posPage != null)
				{
					if (RobaId == 0)
					{
						await DisplayAlert("Upozorenje", "Nije moguće dodati nepoznati ili neprovjereni artikl.\n\nUpišite ispavan identifikator ili odaberite Prekid.", "OK");
						return;
					}

					Title = "Scan";
					// A null or empty result focuses the quantity entry so the user can correct
					// it, and nothing is added.
					var parsedKolicina = DataHelper.ParseNumber(numInput.Text, "0.00#");

					if (!string.IsNullOrEmpty(parsedKolicina))
					{
						decimal.TryParse(parsedKolicina, NumberStyles.AllowDecimalPoint, App.CurrentCulture.NumberFormat, out decimal scanKolicina);
						decimal currKolicina = posPage.GetKolicinaFromStavkeByRobaId(RobaId);

						// The quantity already on the POS page is included. For example, 3 already
						// added plus 2 scanned against RobaZaliha 4 gives 5 > 4, and the stock
						// policy applies.
						if ((currKolicina + scanKolicina) > RobaZaliha)
						{
							switch (ZalihaMinus)
							{
								case TipBlagajne.MinusUpozorenje:
									{
										if (!await DisplayAlert("Upozorenje", $"Nedovoljna zaliha artikla!\n\n" +
											$"Dostupna zaliha: {RobaZaliha}\n" +
											$"Ukupna količina: {currKolicina + scanKolicina}\n\n" +
											$"Jeste li sigurni da želite dodati artikl?", "DA", "NE"))
										{
											return;
										}
									}
									break;
								case TipBlagajne.BezMinusa:
									{
										await DisplayAlert("Upozorenje", $"Nedovoljna zaliha artikla!\n\n" +
											$"Nije dozvoljeno dodavanje količine artikla preko zalihe.\n\n" +
											$"Dostupna zaliha: {RobaZaliha}\n" +
											$"Ukupna količina: {currKolicina + scanKolicina}", "OK");
										return;
									}
							}
						}

						// Semicolons are removed from the code and the name before they are passed
						// to AddStavka.
						string tempScanResult = txtInput.Text.Trim().Replace(";", string.Empty);
						string tempNaziv = string.IsNullOrWhiteSpace(nazivValue.Text) ? "-" : nazivValue.Text.Replace(";", string.Empty);
						// In continuous mode scanning resumes immediately. In on-demand mode
						// analysis stays off, and the button is enabled again after the item is
						// added.
						Zxing.IsAnalyzing = IsScanning = aiLayout.IsVisible = !ScanOnDemand;

						grid.Children.Remove(artiklOverlay);
						posPage.AddStavka(tempScanResult, parsedKolicina, tempNaziv, RobaId, new Stavke { MPCijena = MPCijena, Zaliha = RobaZaliha.ToString("#,##0.00#", App.CurrentCulture.NumberFormat) });
						targetScanBtn.IsEnabled = ScanOnDemand;
					}
					else
					{
						numInput.Focus();
					}
				}
			};

			// Discards the looked-up item without adding it and returns to the scanning state for
			// the current mode.
			cancelBtn.Clicked += (s, e) =>
			{
				Title = "Scan";
				aiLayout.IsVisible = Zxing.IsAnalyzing = IsScanning = !ScanOnDemand;
				targetScanBtn.IsEnabled = ScanOnDemand;
				grid.Children.Remove(artiklOverlay);
			};
		}

		/// <summary>
		/// IsScanning here controls the camera itself, while IsAnalyzing controls decoding, so the
		/// camera runs only while the page is on screen.
		/// </summary>
		protected override void OnAppearing()
		{
			base.OnAppearing();
			Zxing.IsScanning = true;
		}

		protected override void OnDisappearing()
		{
			Zxing.IsScanning = false;
			base.OnDisappearing();
		}

	}
}
