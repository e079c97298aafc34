/*
 * Code-behind for a page of order items: it reacts to the note and search inputs, tap gestures and
 * quantity entries, and passes changes to the shared viewModel, which locates items and runs the
 * level and update commands. A search either only highlights and scrolls to the matched item or,
 * when PretragaSwitch is on, also adds the located quantity to SlozenaKolicina, asking first if
 * that would exceed TrazenaKolicina. The search and extra-codes handlers check IsBusy first and
 * clear it themselves on each exit path. The scanner view is torn down on the main thread when the
 * page disappears and, outside iOS, after each search.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using ZXing.Net.Mobile.Forms;

using ZALVERO.ViewModels;
using ZALVERO.Models.Shared;
using ZALVERO.Models.NaloziZaSlaganje;
using ZALVERO.Helpers;
using ZALVERO.Shared.Constants;

namespace ZALVERO.Views.NaloziZaSlaganje
{
    public partial class StavkeNalogaView : ContentPage
    {
        #region Skener

        /// <summary>
        /// Unsubscribing OnScanResult before removal stops further results reaching
        /// ScanView_OnScanResult, and nulling _scannerView makes later calls no-ops.
        /// </summary>
        private void ReleaseScanner()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The null check runs inside the queued action, so it sees the field at run time
                // and two queued calls tear down only once.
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

        #endregion
        #region Napomena

        /// <summary>
        /// Event: Napomena - Fokus na input
        /// </summary>
        private void NapomenaInput_Focused(object sender, FocusEventArgs e)
        {
            NapomenaLayout.Padding = Expanded;
        }

        /// <summary>
        /// Event: Napomena - Fokus maknut s inputa
        /// </summary>
        private void NapomenaInput_Unfocused(object sender, FocusEventArgs e)
        {
            NapomenaLayout.Padding = Regular;

            // Trimmed text equal to the stored note skips the save, e.g. stored "abc" and input "
            // abc " write nothing; an empty input against a null note still saves "".
            if (string.Equals(viewModel.CurrentNalog.Napomena, NapomenaInput.Text?.Trim()))
                return;

            viewModel.CurrentNalog.Napomena = NapomenaInput.Text?.Trim();
            viewModel.CurrentNalog.InsertOrUpdate();
        }

        /// <summary>
        /// Event: Napomena - Klik na gumb | Uključivanje / isključivanje
        /// </summary>
        private void NapomenaButton_Clicked(object sender, EventArgs e)
        {
            ToggleNapomena(!NapomenaLayout.IsVisible);
        }

        #endregion
        #region Pretraga

        /// <summary>
        /// Event: Pretraga - Klik na gumb | Uključivanje / isključivanje
        /// </summary>
        private void PretragaButton_Clicked(object sender, EventArgs e)
        {
            TogglePretraga(!PretragaLayout.IsVisible);
        }

        /// <summary>
        /// Event: Pretraga - Pritisnut gumb za pretragu na tipkovnici
        /// </summary>
        private async void PretragaInput_SearchButtonPressed(object sender, EventArgs e)
        {
            // Ignores the search while another operation is running.
            if (IsBusy) return;

            SetAIText("Pretraga stavke...");
            // Short yield so the busy text can show before the lookup runs.
            await Task.Delay(10);

            if (PretragaInput.IsFocused) PretragaInput.Unfocus();

            var input = PretragaInput.Text;

            if (string.IsNullOrWhiteSpace(input))
            {
                IsBusy = false;
                return;
            }

            // The box is cleared for the next scan, while input keeps the text for the messages
            // below.
            PretragaInput.Text = "";

            decimal kolicina;

            // LocirajStavku returns the matching item and, through kolicina, the quantity to add
            // for this input; null means no match.
            var item = viewModel.LocirajStavku(input, out kolicina);

            if(item == null)
            {
                IsBusy = false;

                await App.Sound.Warning();
                await DisplayAlert("Napomena", $"Stavka '{input}' nije pronađena", "OK");
                Focus_Pretraga_Input();

                return;
            }

            viewModel.HighlightStavka(item);

            // Only in entry mode is quantity added and saved; otherwise the search just highlights
            // and scrolls.
            if (PretragaSwitch.IsToggled)
            {
                // Example: SlozenaKolicina 8, kolicina 3, TrazenaKolicina 10 gives 11 > 10, so a
                // warning is shown; answering NE leaves 8, yet the item is still saved and the
                // input refocused.
                if (item.SlozenaKolicina + kolicina > item.TrazenaKolicina)
                {
                    await App.Sound.Warning();

                    if(await DisplayAlert("Upozorenje", $"Složena količina [{ item.SlozenaKolicina + kolicina }] će biti veća od tražene količine [{ item.TrazenaKolicina }]." +
                        $"\n\nArtikl: { input }" +
                        $"\nKoličina: { kolicina }" +
                        "\n\nJeste li sigurni da želite dodati skeniranu količinu?", "DA", "NE"))
                    {
                        item.SlozenaKolicina += kolicina;
                    }
                }
                else
                {
                    item.SlozenaKolicina += kolicina;
                }

                item.InsertOrUpdate();

                // The parent order's status colour is recalculated because one of its item
                // quantities may have changed.
                var nalog = viewModel.GetNalozi.FirstOrDefault(n => n.NalogId == item.NalogId);

                if (nalog != null)
                    nalog.UpdateStatusColor();

                Focus_Pretraga_Input();
            }

            item.UpdateView();

            stavkeCollectionView.ScrollTo(item, position: ScrollToPosition.Start, animate: true);

            IsBusy = false;

            if (!App.IsiOS)
                ReleaseScanner();
        }

        /// <summary>
        /// Event: Pretraga - Fokus na input
        /// </summary>
        private void PretragaInput_Focused(object sender, FocusEventArgs e)
        {
            PretragaLayout.Padding = Expanded;
        }

        /// <summary>
        /// Event: Pretraga - Fokus maknut s inputa
        /// </summary>
        private void PretragaInput_Unfocused(object sender, FocusEventArgs e)
        {
            PretragaLayout.Padding = Regular;
        }

        /// <summary>
        /// Event: Pretraga - Promjena načina (pretraga / unos)
        /// </summary>
        private void PretragaSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            // The mode is persisted as the bool's string form, "True" or "False".
            KeyValueHelper.InsertOrUpdate(TypeOfKey.SLA_PretragaOrUnos, $"{ PretragaSwitch.IsToggled }");
        }

        /// <summary>
        /// Fokus na unos u pretragi
        /// </summary>
        private void Focus_Pretraga_Input()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Delays the focus by 256 ms on the main thread, so it runs after the current
                // handler and any alert just closed.
                await Task.Delay(256);
                PretragaInput.Focus();
            });
        }

        #endregion

        /// <summary>
        /// Event: Dvostruki dodir retka - složena količina se izjednačava s traženom
        /// </summary>
        private void ItemTapped(object sender, EventArgs e)
        {
            // Ignored while busy; only rows bound to a StavkaNalogaZaSlaganje run LevelCommand,
            // which gets that item.
            if (!IsBusy && ((BindableObject)sender).BindingContext is StavkaNalogaZaSlaganje stavka)
                viewModel.LevelCommand.Execute(stavka);
        }

        /// <summary>
        /// Event: Dodatne šifre - Klik
        /// </summary>
        private async void DodatneSifre_Clicked(object sender, EventArgs e)
        {
            if (IsBusy) return;

            SetAIText("Molimo pričekajte...");
            ToggleOff();
            await Task.Delay(10);

            var label = (Label)sender;

            // The item comes from the CommandParameter of the label's first gesture recognizer.
            var tapGest = (TapGestureRecognizer)label.GestureRecognizers.FirstOrDefault();

            if (tapGest.CommandParameter is StavkaNalogaZaSlaganje stavka)
            {
                // Each extra code is shown on its own line.
                await DisplayAlert("Dodatne šifre", string.Join("\n", stavka.DodatneSifre), "OK");
            }

            IsBusy = false;
        }

        /// <summary>
        /// Event: OnDisappearing
        /// </summary>
        protected override void OnDisappearing()
        {
            // The scanner is released before the base handler runs, so the camera does not stay
            // active after leaving the page.
            ReleaseScanner();
            base.OnDisappearing();
        }

        /// <summary>
        /// Provjera da je ovaj view zadnji
        /// </summary>
        private bool IsNavigationOK()
        {
            // True only when this instance is on top of the navigation stack; an empty stack gives
            // false.
            var currentPage = Navigation.NavigationStack.LastOrDefault();

            if (currentPage != null)
                return (currentPage as StavkeNalogaView) == this;
            else
                return false;
        }

        /// <summary>
        /// Promjena količine za slaganje
        /// </summary>
        private void slozenaKolicinaEntry_Unfocused(object sender, FocusEventArgs e)
        {
            var entry = (Entry)sender;
            var stavka = (StavkaNalogaZaSlaganje)entry.BindingContext;

            // A blank entry is treated as zero before UpdateCommand processes the item.
            if (string.IsNullOrWhiteSpace(entry.Text))
                stavka.SlozenaKolicina = 0;

            viewModel.UpdateCommand.Execute(stavka);
        }

        private void slozenaKolicinaEntry_Focused(object sender, FocusEventArgs e)
        {
            ToggleOff();
        }
    }
}
