/*
 * Routes each decoded barcode by the TypeOfScan given to the constructor. Profile-settings QR
 * codes become a Profil added to the calling ProfilPage. POS-settings codes update the calling
 * PosPage and are stored through KeyValueHelper. Test mode shows, or offers to open, whatever was
 * read. Each handler turns analysis off and sets IsBusy before working, so repeated frames of the
 * same code are ignored until the handler leaves the page or restores both flags.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ZALVERO.Helpers;
using ZALVERO.Models;
using ZALVERO.Models.Db;
using ZALVERO.Pages;
using ZALVERO.Shared.Constants;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.Net.Mobile.Forms;
using ZALVERO.Shared.Utils;
using ZALVERO.Interfaces;

namespace ZALVERO.Views.Scanner
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MainScanner : ContentPage
	{
		/// <summary>
		/// The page that opened the scanner; a handler only acts when it is the type it expects,
		/// PosPage or ProfilPage.
		/// </summary>
		private readonly Page Page;
		private readonly TypeOfScan ScanType;

		public MainScanner(TypeOfScan scanType, Page page)
		{
			if (page is PosPage)
				Title = "Scan QR (POS)";
			else
				Title = "Scan";

			ScanType = scanType;
			Page = page;

			InitializeComponent();

			// Fully qualified because the ScanType property on this page hides the
			// ZALVERO.Shared.Utils.ScanType type.
			scannerView.Options = ScanUtil.GetScanOptions(ZALVERO.Shared.Utils.ScanType.Full);
		}

		void FlashButton_Clicked(object sender, EventArgs e)
		{
			scannerView.ToggleTorch();
		}

		void ScannerView_OnScanResult(Result input)
		{
			switch (ScanType)
			{
				case TypeOfScan.Test: 
					Test(input);
					break;
				case TypeOfScan.PostavkeProfila:
					PostavkeProfilaScan(input);
					break;
				case TypeOfScan.PostavkePOSa:
					PostavkePosaScan(input);
					break;
				default:
					// The alert is not awaited and neither flag is changed.
					_ = DisplayAlert("Neočekivana greška", "Došlo je do neočekivane vrijednosti TypeOfScan.\n\nPokušajte ponovno.", "OK");
					break;
			}
		}

		void PostavkePosaScan(Result input)
		{
			// The guard runs on the scan callback before dispatching, and both flags are set at
			// once, so further results from the same burst fail it.
			if (Page is PosPage posPage && scannerView.IsAnalyzing && !IsBusy)
			{
				scannerView.IsAnalyzing = false;
				IsBusy = true;

				Device.BeginInvokeOnMainThread(async () =>
				{
					await App.Sound.Beep();

					var result = input.Text;

					await Task.Delay(128 * 2);

					try
					{
						if (result != null)
						{
							// The text is split on '\n' for PostavkePosaScan to read; any
							// exception from parsing or saving falls to the catch and is treated
							// as a wrong code.
							var d = new PostavkePosaScan(result.Split('\n'));
							var header = d.Header;

							// Only this exact header is accepted; any other header restores both
							// flags so scanning resumes.
							if (header == "#4DPOSPostavke")
							{
								posPage.SifraPOS = d.Pos;
								posPage.SkladistePOS = d.Skladiste;

								posPage.posHeaderValue.Text = d.Pos;
								posPage.skladisteHeaderValue.Text = d.Skladiste;

								KeyValueHelper.InsertOrUpdate(TypeOfKey.SifraPOS, d.Pos);
								KeyValueHelper.InsertOrUpdate(TypeOfKey.SkladistePOS, d.Skladiste);
								KeyValueHelper.InsertOrUpdate(TypeOfKey.PosIni, d.PosIni);

								// The toast is queued separately after a short delay rather than
								// awaited, so PopAsync is not held up by it.
								Device.BeginInvokeOnMainThread(async () =>
								{
									await Task.Delay(128 * 2);
									DependencyService.Get<IMessage>().ShortAlert("Parametri POS blagajne uspješno spremljeni.");
								});

								// On success the flags are not restored, since the scanner page is
								// left.
								await Navigation.PopAsync();
							}
							else
							{
								await DisplayAlert("Greška", "Skenirali ste pogrešan QR kod.\n\nPokušajte ponovno.", "OK");
								IsBusy = false;
								scannerView.IsAnalyzing = true;
							}
						}
						else
						{
							// Null text resumes scanning without any message.
							IsBusy = false;
							scannerView.IsAnalyzing = true;
						}
					}
					catch
					{
						await DisplayAlert("Greška", "Skenirali ste pogrešan QR kod.\n\nPokušajte ponovno.", "OK");
						IsBusy = false;
						scannerView.IsAnalyzing = true;
					}
				});
			}
		}
		void PostavkeProfilaScan(Result input)
		{
			if (Page is ProfilPage profilPage && !IsBusy && scannerView.IsAnalyzing)
			{
				scannerView.IsAnalyzing = false;
				IsBusy = true;

				Device.BeginInvokeOnMainThread(async () =>
				{
					await App.Sound.Beep();

					var result = input.Text;

					await Task.Delay(10);

					try
					{
						if (result != null)
						{
							var d = new PostavkeProfilaScan(result.Split('\n'));
							var header = d.Header;

							if (header == "#4DIMCPostavke")
							{
								var p = new Profil(d);
								DependencyService.Get<IFileHelper>().InsertProfil(p);
								profilPage.ProfilPopis.Add(p);
								// ProfilPopis and ProfilPickerList are appended together, the
								// picker entry being the name truncated to 27 characters.
								profilPage.ProfilPickerList.Add(profilPage.TruncateString(p.Naziv, 27));
								// Replaces the scanner with SettingsPage for the new profile.
								await ViewHelper.PushAndPopPrevious(Navigation, new SettingsPage(p));
							}
							else
							{
								await DisplayAlert("Greška", "Skenirali ste pogrešan QR kod.\n\nPokušajte ponovno.", "OK");
								IsBusy = false;
								scannerView.IsAnalyzing = true;
							}
						}
						else
						{
							IsBusy = false;
							scannerView.IsAnalyzing = true;
						}
					}
					catch
					{
						await DisplayAlert("Greška", "Skenirali ste pogrešan QR kod.\n\nPokušajte ponovno.", "OK");
						IsBusy = false;
						scannerView.IsAnalyzing = true;
					}
				});
			}
		}

		void Test(Result input)
		{
			// Unlike the other handlers, the busy guard is checked inside the main-thread
			// dispatch.
			Device.BeginInvokeOnMainThread(async () =>
			{
				if (scannerView.IsAnalyzing && !IsBusy)
				{
					IsBusy = true;
					scannerView.IsAnalyzing = false;

					await Task.Delay(10);

					await App.Sound.Beep();

					await Task.Delay(10);

					// PDF_417 text goes through DataHelper.Utf8ToHrLetters; null text becomes
					// empty, so Split and StartsWith below do not throw.
					string result = (input.BarcodeFormat == BarcodeFormat.PDF_417 && input.Text != null) ? DataHelper.Utf8ToHrLetters(input.Text) : (input.Text ?? string.Empty);

					var postavke = new PostavkeProfilaScan(result.Split('\n'));

					// A profile code is offered for saving only when opened from ProfilPage;
					// declining falls through to the resume delay.
					if (Page is ProfilPage profilPage && postavke.Header == "#4DIMCPostavke")
					{
						if (await DisplayAlert("4DIMCPostavke", $"Detektiran je 4D Wand ZALVERO Profil.\n\n{postavke}\n\nŽelite li dodati profil?", "DA", "NE"))
						{
							var profil = new Profil(postavke);
							DependencyService.Get<IFileHelper>().InsertProfil(profil);
							profilPage.ProfilPopis.Add(profil);
							profilPage.ProfilPickerList.Add(profilPage.TruncateString(profil.Naziv, 27));
							await ViewHelper.PushAndPopPrevious(Navigation, new SettingsPage(profil));
						}
					}
					else if (result.StartsWith("BEGIN:VCARD") && result.Contains("URL:"))
					{
						var urlAdresa = string.Empty;

						await DisplayAlert("Rezultat", result, "OK");

						using (System.IO.StringReader reader = new System.IO.StringReader(result))
						{
							string line;
							while ((line = reader.ReadLine()) != null)
							{
								if (line.Contains("URL:"))
								{
									urlAdresa = line.Substring(line.IndexOf("URL:") + 4);

									break;
								}
							}
						}

						if (!string.IsNullOrEmpty(urlAdresa) && UrlHelper.TryParseUrl(urlAdresa, out var uriResult))
						{
							if (await DisplayAlert("Url adresa", "Pronađena je Url adresa:\n" + urlAdresa + "\n\nŽelite li posjetiti navedenu stranicu?", "Da", "Ne"))
							{
								await Launcher.TryOpenAsync(uriResult);
							}
						}
					}
					else if (result.StartsWith("http://") || result.StartsWith("https://"))
					{
						if (UrlHelper.TryParseUrl(result, out var uriResult))
						{
							await Launcher.TryOpenAsync(uriResult);
						}
						else
						{
							await DisplayAlert("Rezultat", result, "OK");
						}
					}
					else
					{
						await DisplayAlert("Rezultat", result, "OK");
					}

					// Every path ends here, pausing 512 ms before analysis resumes so a code still
					// in view is not read again at once.
					await Task.Delay(128 * 4);
					scannerView.IsAnalyzing = true;
					IsBusy = false;
				}
			});
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// Both flags are needed: scanning runs the camera feed, analyzing lets results reach
			// ScannerView_OnScanResult.
			scannerView.IsScanning = true;
			scannerView.IsAnalyzing = true;
		}

		protected override void OnDisappearing()
		{
			// The camera is stopped before base.OnDisappearing runs.
			scannerView.IsScanning = false;
			scannerView.IsAnalyzing = false;

			base.OnDisappearing();
		}
	}
}
