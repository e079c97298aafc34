/*
 * Shows the items of one receipt preparation document (`PripremaPrimke`), lets the user find items
 * by typed search or camera barcode scan, edit the document note and send the document. Typed and
 * scanned identifiers both go through `LocirajStavku`, which asks the view model for a match and,
 * in add-quantity mode, adds the returned quantity; an unknown identifier can be fetched and added
 * as a new item or written into the note. The search, scanner and note panels close each other
 * when one opens. `SetAIText` shows a busy overlay and sets `IsBusy`, which handlers check to
 * ignore taps and clear when they finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZALVERO.Helpers;
using ZALVERO.Models;
using ZALVERO.Models.PripremePrimki;
using ZALVERO.Models.Shared;
using ZALVERO.Shared.Constants;
using ZALVERO.Shared.Utils;
using ZALVERO.ViewModels;
using ZALVERO.Views.Shared.SerijskiLot;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;
using Result = ZXing.Result;

namespace ZALVERO.Views.PripremePrimki
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StavkePRPView
    {
        #region Poseban thread za skeniranje barkodova
        /// <summary>
        /// Gates scan results: `ToggleScanner` sets it with the scanner panel's visibility, the
        /// scan handler clears it while one result is processed, and sets it again after the pause.
        /// </summary>
        private bool _isScanning;
        #endregion

        #region Margine
        /// <summary>
        /// Bottom padding is a third of the device height in pixels; it is applied while the search
        /// or note field has focus and replaced by `Regular` on unfocus.
        /// </summary>
        private Thickness Expanded => new Thickness(10, 15, 10, ViewHelper.DeviceHeightPx / 3);
        private Thickness Regular => new Thickness(10, 15);
        /// <summary>
        /// `&amp;&amp;` binds tighter than `||`: true when the search panel is visible with its
        /// switch on, or when the scanner panel is visible with the scan switch on. Only then does
        /// a found item get the located quantity added.
        /// </summary>
        private bool AddKolicina => PretragaSwitch.IsToggled && PretragaLayout.IsVisible || ScanSwitch.IsToggled && _scannerLayout.IsVisible;
        #endregion

        #region ZXing
        /// <summary>
        /// Created lazily by `CreateScannerOnMainThread` and set back to null by `ReleaseScanner`,
        /// so it is null until the scanner is first opened.
        /// </summary>
        private ZXingScannerView _scannerView { get; set; }
        #endregion

        #region Ostalo
        private readonly StavkePripremePrimkiViewModel viewModel;
        #endregion

        #region Konstruktor
        public StavkePRPView(PripremaPrimke prp)
        {
            InitializeComponent();
            BuildListSelector();

            // The view model receives this page's `Navigation` and the document;
            // `viewModel.CurrentPRP` is read from here on for the warehouse, partner, note and
            // sending.
            viewModel = new StavkePripremePrimkiViewModel(Navigation, prp);
            BindingContext = viewModel;

            btnPosalji.Clicked += BtnPosalji_Clicked;
            sortPicker.SelectedIndexChanged += SortPicker_SelectedIndexChanged;

            // Restores the two mode switches from stored key values, defaulting to off; the
            // `Toggled` handlers write any later change back under the same keys.
            PretragaSwitch.IsToggled = KeyValueHelper.GetBoolByKey(TypeOfKey.PRP_PretragaOrUnos, false);
            ScanSwitch.IsToggled = KeyValueHelper.GetBoolByKey(TypeOfKey.PRP_PretragaOrUnosScan, false);
        }
        #endregion

        #region AI
        /// <summary>
        /// Shows the busy overlay with the given text. Child index 1 of `MainLayout` is treated as
        /// the previous overlay and replaced, so at most one overlay is added. `IsBusy` is set even
        /// for blank text, so every caller must set it back to false.
        /// </summary>
        public void SetAIText(string text)
        {
            if (!string.IsNullOrWhiteSpace(text))
            {
                if (MainLayout.Children.Count > 1)
                {
                    MainLayout.Children.RemoveAt(1);
                    MainLayout.Children.Add(ViewHelper.ObradaAI(text, this, "446e9b", "fff"), new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
                }
                else
                {
                    MainLayout.Children.Add(ViewHelper.ObradaAI(text, this, "446e9b", "fff"), new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
                }
            }

            IsBusy = true;
        }
        #endregion

        #region Menu / ToolbarItems
        private async Task<StavkaPripremePrimke> LocirajStavku(string ident)
        {
            //Odmičem za prikaz AI indikatora
            SetAIText("Lociram stavku...");
            // The short delay lets the overlay render before the lookup runs on the UI thread.
            await Task.Delay(50);

            StavkaPripremePrimke stavka = viewModel.FindStavkaByIdent(ident, out decimal kolicina);

            if (stavka != null)
            {
                // In add-quantity mode the located quantity is added and the item is saved and
                // redrawn; e.g. an item at 3 with a located quantity of 2 becomes 5. Outside this
                // mode the item is only returned so the caller can show it.
                if (AddKolicina)
                {
                    stavka.Kolicina += kolicina;

                    //Update stavke
                    stavka.InsertOrUpdate();
                    stavka.UpdateView();
                }
            }
            else
            {
                //Stavka nije pronađena u dokumentu, pitaj želi li se ručno dodati
                if (await DisplayAlert("Napomena", $"Stavka '{ident}' nije pronađena u ovom dokumentu.\n\nŽelite li dodati stavku?", "DA", "NE") && IsNavigationOK())
                {
                    // Looks the goods up for the document's warehouse and partner; a null result
                    // means nothing was found.
                    Roba robaIdent = await SolnevanHelper.DohvatInfoRobe(
                        this,
                        ident,
                        viewModel.CurrentPRP.SkladisteSifra,
                        viewModel.CurrentPRP.PartnerSifra,
                        1,
                        false
                    );

                    // Unknown goods are not added as items; the user may instead append the
                    // identifier to the document note.
                    if (robaIdent == null && IsNavigationOK())
                    {
                        if (await DisplayAlert("Napomena", $"Tražena roba nije pronađena u 4D Wandu.\n\nIdentifikator: {ident}\n\nŽelite li dodati identifikator u napomenu dokumenta?", "DA", "NE") && IsNavigationOK())
                        {
                            // The field is bound to the document's note; it is saved here, since
                            // the note field may never gain or lose focus.
                            NapomenaInput.Text += $"Nepoznata roba: {ident}\n";
                            viewModel.CurrentPRP.InsertOrUpdate();
                        }
                    }
                    else if (robaIdent != null)
                    {
                        //Dohvaćena je roba iz baze, dodaj stavku u koleciju
                        var stavkaId = viewModel.CurrentPRP.PrpId;
                        // The new item's running number follows the current count and its third
                        // argument is that number negated, e.g. with 4 items these are 5 and -5.
                        // The send check below treats items with a negative `StavkaId` as created
                        // by hand.
                        var redniBroj = viewModel.Stavke.Count + 1;
                        var rtype = redniBroj * -1;
                        stavka = new StavkaPripremePrimke(robaIdent, stavkaId, rtype, redniBroj, ident);

                        await viewModel.AddItem(stavka);
                    }
                }
            }
            //Ugašen indikator
            IsBusy = false;

            // Null when the item was neither found nor added, including when only the note was
            // changed; callers scroll and highlight only for a non-null result.
            return stavka;
        }

        /// <summary>
        /// Asks for confirmation, runs three blocking checks in order, then sends. The first
        /// failing check shows a warning, scrolls to and highlights the first offending item, and
        /// returns without sending.
        /// </summary>
        private async void BtnPosalji_Clicked(object sender, EventArgs e)
        {
            //Potvrda slanja primke
            if (await DisplayAlert("Slanje pripreme primke", "Jeste li sigurni da želite poslati pripremu primke?", "DA", "NE"))
            {
                //Validacija prije slanaj PRP-a
                IEnumerable<StavkaPripremePrimke> stavke = viewModel.Stavke.ToList();

                //Stavka je ručno kreirana i količina je jednaka nuli (0)
                if (stavke.Any(s => s.StavkaId < 0 && s.Kolicina <= 0))
                {
                    StavkaPripremePrimke stavka = stavke.FirstOrDefault(s => s.StavkaId < 0 && s.Kolicina <= 0);

                    await DisplayAlert(
                        "Upozorenje",
                        $"Stavka je ručno kreirana i sadrži količinu nula (0).\n\nNaziv: {stavka.Naziv}\nKoličina: {stavka.Kolicina}\n\nIzbrišite stavku ili unesite količinu za nastavak.",
                        "OK"
                    );

                    stavkeCollectionView.ScrollTo(stavka, null, ScrollToPosition.MakeVisible, true);
                    viewModel.HighlightStavka(stavka);
                    return;
                }

                //Na stavci nije upisana količina lotova
                if (stavke.Any(s => s.SerijskiLotColor == ColorZALVERO.Alert && s.SerijskiLot == VodenjeRobe.Lot))
                {
                    StavkaPripremePrimke stavka = stavke.FirstOrDefault(s => s.SerijskiLotColor == ColorZALVERO.Alert && s.SerijskiLot == VodenjeRobe.Lot);

                    await DisplayAlert(
                        "Upozorenje",
                        $"Na stavci nije upisana ispravna količina lotova.\n\nNaziv: {stavka.Naziv}\nKoličina: {stavka.Kolicina}\nKoličina lotova: {stavka.SerijskiLotKolicine}\n\nUskladite količine za nastavak.",
                        "OK"
                    );

                    stavkeCollectionView.ScrollTo(stavka, null, ScrollToPosition.MakeVisible, true);
                    viewModel.HighlightStavka(stavka);
                    return;
                }

                //Ukoliko je parametarski dat unos serijskih onda moram provjeriti je li ispravni unos serijskih
                if (viewModel.CurrentPRP.ObavezanUnosSerijskih)
                {
                    //Na stavci nije upisana količina serijskih
                    if (stavke.Any(s => s.SerijskiLotColor == ColorZALVERO.Alert && s.SerijskiLot == VodenjeRobe.Serijski))
                    {
                        StavkaPripremePrimke stavka = stavke.FirstOrDefault(s => s.SerijskiLotColor == ColorZALVERO.Alert && s.SerijskiLot == VodenjeRobe.Serijski);

                        await DisplayAlert(
                            "Upozorenje",
                            $"Na stavci nije upisana ispravna količina serijskih.\n\nNaziv: {stavka.Naziv}\nKoličina: {stavka.Kolicina}\nKoličina serijskih: {stavka.SerijskiLotKolicine}\n\nUskladite količine za nastavak.",
                            "OK"
                        );

                        stavkeCollectionView.ScrollTo(stavka, null, ScrollToPosition.MakeVisible, true);
                        viewModel.HighlightStavka(stavka);
                        return;
                    }
                }

                //Prikaži AI indikator
                SetAIText("Šaljem pripremu primke...");

                //Slanje PRP-a
                if (await SolnevanHelper.PosaljiPRP(this, viewModel.CurrentPRP))
                {
                    //Uspješno slanje, brisanje PRP-a
                    BrisanjePRPStavki(viewModel.CurrentPRP);

                    //Pošalji dokument na email
                    await EmailHelper.SendDokument(viewModel.CurrentPRP);

                    //Ideš u MojePripremePrimkeView
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Task.Delay(250);

                        await Navigation.PopAsync();
                    });
                }
                else
                {
                    //Provjeri jesu li na stavkama koje sadrže lot broj ispravno unesene količine
                    if (stavke.Any(s => s.SerijskiLotColor == ColorZALVERO.Alert))
                    {
                        StavkaPripremePrimke stavka = stavke.FirstOrDefault(s => s.SerijskiLotColor == ColorZALVERO.Alert);

                        stavkeCollectionView.ScrollTo(stavka, null, ScrollToPosition.MakeVisible, true);
                        viewModel.HighlightStavka(stavka);
                    }
                }

                //Ugašen indikator
                IsBusy = false;
            }
        }

        /// <summary>
        /// Finds the list page by its type name in the navigation stack and asks it to delete the
        /// sent document; nothing happens if that page is not in the stack.
        /// </summary>
        private void BrisanjePRPStavki(PripremaPrimke prp)
        {
            //Brisanje poslanog PRP-a iz popisa mojih PRP-ova
            if (Navigation.NavigationStack
                .FirstOrDefault(p => p.GetType().Name == nameof(MojePripremePrimkiView)) is MojePripremePrimkiView mojePRPView)
            {
                //Taj PRP je poslan te se može obrisati
                mojePRPView.IzbrisiMojPRP(prp);
            }
        }

        private async void serijskiLotButton_Clicked(object sender, EventArgs e)
        {
            // Ignored while busy so a second tap cannot push the page twice.
            if (!IsBusy)
            {
                var button = (Button)sender;
                await PushSerijskiLotPage(button);
            }
        }

        private async Task PushSerijskiLotPage(Button button)
        {
            // The tapped button's `CommandParameter` must be the item; any other value does
            // nothing.
            var param = button.CommandParameter;
            if (param is StavkaPripremePrimke stavka)
            {
                if (!IsBusy)
                {
                    //Prikaži AI indikator
                    SetAIText($"Unos {(stavka.SerijskiLot == VodenjeRobe.Lot ? "lot" : "serijskog")} broja...");

                    // The scanner panel is closed before leaving so scan results cannot arrive
                    // while the lot/serial page is on top.
                    ToggleScanner(false);

                    //Odmičem za prikaz AI indikatora
                    await Task.Delay(50);

                    //Idi u prikaz svih lot/serijskih brojeva
                    await Navigation.PushAsync(new SerijskiLotListView(stavka));

                    //Odmičem za prikaz SerijskiLot stranice
                    await Task.Delay(256);

                    //Ugašen indikator
                    IsBusy = false;
                }
            }
        }

        private async void DodatneSifre_Clicked(object sender, EventArgs e)
        {
            if (IsBusy)
            {
                return;
            }

            //Prikaži AI indikator
            SetAIText("Molimo pričekajte...");

            // The item comes from the `CommandParameter` of the tapped label's first gesture
            // recognizer; without one, or with a different parameter, no alert is shown but the
            // busy flag is still cleared.
            var tap = (TapGestureRecognizer)((Label)sender).GestureRecognizers.FirstOrDefault();
            if (tap?.CommandParameter is StavkaPripremePrimke stavka)
            {
                // Shows each additional code on its own line.
                await DisplayAlert("Dodatne šifre", string.Join("\n", stavka.DodatneSifre), "OK");
            }

            //Ugašen indikator
            IsBusy = false;
        }

        private async void NarucenaKolicina_Tapped(object sender, EventArgs e)
        {
            if (IsBusy)
            {
                return;
            }

            // Unlike the other tap handlers, `SetAIText` is only called once an item is found, so
            // the busy flag is only set and cleared inside this branch.
            var tap = (TapGestureRecognizer)((Label)sender).GestureRecognizers.FirstOrDefault();
            if (tap?.CommandParameter is StavkaPripremePrimke stavka)
            {
                //Prikaži AI indikator
                SetAIText("Ažuriram količinu...");

                //Odmičem za prikaz AI indikatora
                await Task.Delay(50);

                //Poziv LevelCommand-a
                viewModel.LevelCommand.Execute(stavka);

                // After the command runs, if the quantity still differs from the lot/serial
                // quantity total, the lot/serial page opens for lot items, or for serial items
                // when serial entry is required.
                if (stavka.Kolicina != stavka.SerijskiLotKolicine)
                {
                    //Voden po šarži ili je voden po serijskom broju i obavezno upisivanje serijskih brojeva
                    if (stavka.SerijskiLot == VodenjeRobe.Lot || (viewModel.CurrentPRP.ObavezanUnosSerijskih && stavka.SerijskiLot == VodenjeRobe.Serijski))
                    {
                        await Navigation.PushAsync(new SerijskiLotListView(stavka));
                    }
                }

                //Odmičem za prikaz AI indikatora
                await Task.Delay(50);

                //Ugašen indikator
                IsBusy = false;
            }
        }
        #endregion

        #region ZXingScannerView
        /// <summary>
        /// ZXing raises this outside the UI thread, so all work is queued onto the main thread.
        /// </summary>
        private void ScanView_OnScanResult(Result result)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Handles a result only while navigation allows it, scanning is enabled, the view
                // is analyzing and its panel is visible; results arriving after the panel closes
                // are dropped.
                if (IsNavigationOK() && _isScanning && _scannerView.IsAnalyzing && _scannerLayout.IsVisible)
                {
                    //Zaustav AI za skeniranjem
                    _isScanning = _scannerView.IsAnalyzing = false;

                    //Zvučni signal
                    await App.Sound.Beep();

                    StavkaPripremePrimke stavka = await LocirajStavku(result.Text);

                    if (IsNavigationOK())
                    {
                        if (stavka != null)
                        {
                            // With the continuous scan switch off, the scanner panel closes after
                            // a successful find; with it on, the scanner stays open for the next
                            // code.
                            if (!ScanSwitch.IsToggled)
                            {
                                //Zatvori ScannerLayout
                                ToggleScanner(false);
                            }

                            //Prikaži pronađenu stavku
                            stavkeCollectionView.ScrollTo(stavka, null, ScrollToPosition.MakeVisible, true);
                            viewModel.HighlightStavka(stavka);
                        }

                        //Mala stanka između skeniranja uskaldu sa pronalaskom
                        await Task.Delay(750);

                        _isScanning = _scannerView.IsAnalyzing = true;
                    }
                }
            });
        }

        private async void ScanButton_Clicked(object sender, EventArgs e)
        {
            await OpenScanner();
        }

        /// <summary>
        /// Toggles the scanner panel with an overlay message matching the direction, then clears
        /// the busy flag after giving the camera view time to appear or close.
        /// </summary>
        private async Task OpenScanner()
        {
            //Zaustavi AI za skeniranjem
            if (_scannerLayout.IsVisible)
            {
                SetAIText("Zatvaram kameru...");
            }
            else
            {
                SetAIText("Inicijalizacija kamere...");
            }

            await Task.Delay(10);

            ToggleScanner(!_scannerLayout.IsVisible);

            await Task.Delay(256);

            IsBusy = false;
        }

        /// <summary>
        /// Builds the scanner view only when none exists, so reopening the panel reuses it.
        /// `LowerChild` puts it at the back of the panel so the panel's other children draw on top.
        /// </summary>
        private void CreateScannerOnMainThread()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (_scannerView == null)
                {
                    // Partial scan options come from `ScanUtil`; scanning and analyzing start as
                    // soon as the view is added.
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
                    _scannerLayout.LowerChild(_scannerView);

                    await Task.Delay(10);
                }
            });
        }

        /// <summary>
        /// Turns off torch, analysis and camera, unhooks the result handler before removing the
        /// view, and nulls the field so the next open builds a new one.
        /// </summary>
        private void ReleaseScanner()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (_scannerView != null)
                {
                    _scannerView.IsTorchOn = false;
                    _scannerView.IsAnalyzing = false;
                    _scannerView.IsScanning = false;
                    _scannerView.IsVisible = false;
                    _scannerView.OnScanResult -= ScanView_OnScanResult;

                    _scannerLayout.Children.Remove(_scannerView);
                    _scannerView = null;

                    await Task.Delay(10);
                }
            });
        }

        private void FlashButton_Clicked(object sender, EventArgs e)
        {
            // Works on the current scanner view, which exists only after the scanner has been
            // opened.
            _scannerView.ToggleTorch();
        }

        private void ScanSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            //Pamćenje korisnikovog izbora
            KeyValueHelper.InsertOrUpdate(TypeOfKey.PRP_PretragaOrUnosScan, $"{ScanSwitch.IsToggled}");
        }

        /// <summary>
        /// Opening builds the scanner view if needed and closes the filter, note and search panels.
        /// Closing only hides the panel and clears `_isScanning`; the scanner view itself is kept.
        /// </summary>
        private void ToggleScanner(bool show)
        {
            if (show)
            {
                CreateScannerOnMainThread();

                ToggleFilter(false);
                ToggleNapomena(false);
                TogglePretraga(false);

                ScanButton.BackgroundColor = ColorZALVERO.Alert;
                ScanButton.ImageSource = "close_white";
                _scannerLayout.IsVisible = _isScanning = show;
            }
            else
            {
                ScanButton.BackgroundColor = ColorZALVERO.Primary;
                ScanButton.ImageSource = "barcode_scan_24";
                _scannerLayout.IsVisible = _isScanning = show;
            }
        }
        #endregion

        #region Pretraga
        private void PretragaButton_Clicked(object sender, EventArgs e)
        {
            TogglePretraga(!PretragaLayout.IsVisible);
        }

        /// <summary>
        /// Clears the input after each search; with the search switch on, focus is kept so the next
        /// identifier can be typed or entered by a keyboard-style reader at once.
        /// </summary>
        private async void PretragaInput_SearchButtonPressed(object sender, EventArgs e)
        {
            StavkaPripremePrimke stavka = await LocirajStavku(PretragaInput.Text);

            //Reset unosa
            PretragaInput.Text = string.Empty;
            if (PretragaSwitch.IsToggled && !PretragaInput.IsFocused)
            {
                PretragaInput.Focus();
            }

            if (stavka != null)
            {
                //Prikaži pronađenu stavku
                stavkeCollectionView.ScrollTo(stavka, null, ScrollToPosition.MakeVisible, true);
                viewModel.HighlightStavka(stavka);
            }
        }

        private void PretragaInput_Focused(object sender, FocusEventArgs e)
        {
            //Layout expansion na Focused fokusa
            PretragaLayout.Padding = Expanded;
        }

        private void PretragaInput_Unfocused(object sender, FocusEventArgs e)
        {
            //Vraćanje Layout expansion na Unfocused fokusa
            PretragaLayout.Padding = Regular;
        }

        private void PretragaSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            //Pamćenje korisnikovog izbora
            KeyValueHelper.InsertOrUpdate(TypeOfKey.PRP_PretragaOrUnos, $"{PretragaSwitch.IsToggled}");
        }

        /// <summary>
        /// Acts only when visibility really changes. The Toggle methods call each other with false,
        /// and this check stops those calls from doing anything for panels already hidden.
        /// </summary>
        private void TogglePretraga(bool show)
        {
            //Ako se mijenja vidljivost layouta
            //Ovu provjeru radim kako se ne bi odmah prilikom prvog prikaza contenta sakrili/prikazali ostali layouti
            if (PretragaLayout.IsVisible != show)
            {
                PretragaLayout.IsVisible = show;
                if (show)
                {
                    ToggleFilter(false);
                    ToggleScanner(false);
                    ToggleNapomena(false);

                    // Focusing the field triggers `PretragaInput_Focused`, which applies the
                    // expanded padding.
                    if (!PretragaInput.IsFocused)
                    {
                        PretragaInput.Focus();
                    }

                    PretragaButton.BackgroundColor = ColorZALVERO.Alert;
                    PretragaButton.ImageSource = "close_white";
                }
                else
                {
                    if (PretragaInput.IsFocused)
                    {
                        PretragaInput.Unfocus();
                    }

                    PretragaButton.BackgroundColor = ColorZALVERO.Primary;
                    PretragaButton.ImageSource = "search";
                }
            }
        }
        #endregion

        #region Napomena
        private void NapomenaButton_Clicked(object sender, EventArgs e)
        {
            ToggleNapomena(!NapomenaLayout.IsVisible);
        }

        /// <summary>
        /// Restores padding and saves the trimmed note only when it differs from the stored one, so
        /// leaving the field unchanged writes nothing.
        /// </summary>
        private void NapomenaInput_Unfocused(object sender, FocusEventArgs e)
        {
            //Vraćanje Layout expansion na Unfocused fokusa
            NapomenaLayout.Padding = Regular;

            if (!string.Equals(viewModel.CurrentPRP.Napomena, NapomenaInput.Text?.Trim()))
            {
                viewModel.CurrentPRP.Napomena = NapomenaInput.Text?.Trim();
                viewModel.CurrentPRP.InsertOrUpdate();
            }
        }

        private void NapomenaInput_Focused(object sender, FocusEventArgs e)
        {
            //Layout expansion na Focused fokusa
            NapomenaLayout.Padding = Expanded;
        }

        /// <summary>
        /// Same pattern as `TogglePretraga`: it acts only on a real change, closes the other panels
        /// when opening, and moves focus so the padding handlers run.
        /// </summary>
        private void ToggleNapomena(bool show)
        {
            //Ako se mijenja vidljivost layouta
            //Ovu provjeru radim kako se ne bi odmah prilikom prvog prikaza contenta sakrili/prikazali ostali layouti
            if (NapomenaLayout.IsVisible != show)
            {
                NapomenaLayout.IsVisible = show;
                if (show)
                {
                    TogglePretraga(false);
                    ToggleScanner(false);
                    ToggleFilter(false);

                    if (!NapomenaInput.IsFocused)
                    {
                        NapomenaInput.Focus();
                    }

                    NapomenaButton.BackgroundColor = ColorZALVERO.Alert;
                    NapomenaButton.ImageSource = "close_white";
                }
                else
                {
                    if (NapomenaInput.IsFocused)
                    {
                        NapomenaInput.Unfocus();
                    }

                    NapomenaButton.BackgroundColor = ColorZALVERO.Primary;
                    NapomenaButton.ImageSource = "napomena";
                }
            }
        }
        #endregion

        #region Filter
        /// <summary>
        /// Flips the filter panel; opening the search, note or scanner panel closes it again
        /// through `ToggleFilter(false)`.
        /// </summary>
        private void filterButton_Clicked(object sender, EventArgs e)
        {
            ToggleFilter(!_filterLayout.IsVisible);
        }
        #endregion
    }
}
