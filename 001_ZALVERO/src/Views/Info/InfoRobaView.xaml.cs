/*
 * Shows stock information for one item in a working warehouse that is kept in the key-value store.
 * The page makes sure a working warehouse is chosen before an item is entered or scanned. It then
 * loads the item by its identifier and rebinds the page to a new InfoViewModel. Pickers let the
 * user change the working warehouse, which reloads the current item, or the list of other
 * warehouses. The page's IsBusy flag is the shared guard against overlapping actions.
 */
using ZALVERO.Interfaces;
using ZALVERO.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALVERO.Views.Info
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoRobaView : ContentPage
    {
        /// <summary>
        /// The item currently shown; null until a lookup succeeds or after an empty identifier
        /// clears the page.
        /// </summary>
        public Models.Roba Roba;
        public InfoViewModel viewModel;
        public InfoRobaView(string _title = "Informacije o artiklu")
        {
            Title = _title;
            InitializeComponent();
            // Binds an empty view model so the XAML bindings resolve before any item is loaded.
            BindingContext = new InfoViewModel(null);
            SetAIText("Molimo pričekajte...");
            SetSecondaryToolbarForiOS();
            // The returned task is not awaited, so the constructor finishes while the warehouse
            // prompt may still be open.
            RadnoSkladisteCheck();
        }

        private void SetSecondaryToolbarForiOS()
        {
            // On iOS the toolbar is replaced by one "more" item whose action sheet offers both
            // warehouse pickers.
            if (App.IsiOS)
            {
                ToolbarItems.Clear();
                ToolbarItems.Add(new ToolbarItem("Više", "more", async () =>
                {
                    var result = await DisplayActionSheet(null, "Izlaz", null, new string[] { "Radno skladište", "Ostala skladišta" });
                    if (result == "Radno skladište")
                    {
                        await OdabirRadnogSkladista();
                        // Reloads the item already loaded for the newly chosen warehouse.
                        if (Roba != null)
                        {
                            await DohvatInfoRobe(Roba.Sifra);
                        }
                    }
                    else if (result == "Ostala skladišta")
                    {
                        await OdabirOstalihSkladista();
                    }
                }, ToolbarItemOrder.Primary, 1));
            }
        }

        /// <summary>
        /// Loads the item for the stored working warehouse's code, or for no warehouse when the
        /// stored value does not parse. A null lookup result leaves the previous item and binding
        /// in place. A blank identifier clears the page instead.
        /// </summary>
        private async Task DohvatInfoRobe(string ident)
        {
            IsBusy = true;
            if (!string.IsNullOrWhiteSpace(ident))
            {
                // The stored string is parsed on each call, so a warehouse changed through the
                // picker takes effect on the next lookup.
                var _sklad = Helpers.DataHelper.TryParseStringToSkladiste(Helpers.KeyValueHelper.GetValueByKey(ZALVERO.Shared.Constants.TypeOfKey.RadnoSkladisteInfo), out Models.Skladiste sklad) ? sklad?.Sifra : null;
                var roba = await Helpers.SolnevanHelper.DohvatInfoRobe(this, ident, _sklad);
                if (roba != null)
                {
                    Roba = roba;
                    viewModel = new InfoViewModel(roba);
                    BindingContext = viewModel;
                }
            }
            else
            {
                Roba = null;
                viewModel = new InfoViewModel(null);
                BindingContext = viewModel;
            }
            IsBusy = false;
        }

        /// <summary>
        /// The IsBusy check drops taps that arrive while another action is running.
        /// </summary>
        private async void Unos_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!IsBusy)
                {
                    IsBusy = true;
                    // The short delay yields once so the busy state can take effect before the
                    // modal opens.
                    await Task.Delay(10);
                    if (await RadnoSkladisteCheck())
                    {
                        var result = await App.Taskmania.SingleInputModal(Navigation, Keyboard.Default, ZALVERO.Shared.Constants.TypeOfDoc.INFO, "Upišite identifikator artikla:");
                        // Busy is cleared here because DohvatInfoRobe sets and clears the flag
                        // itself.
                        IsBusy = false;
                        await DohvatInfoRobe(result);
                    }
                    IsBusy = false;
                }
            }
            catch
            {
                IsBusy = false;
                await DisplayAlert("Greška: Unos_Clicked", "Došlo je do greške.\n\nMolimo pokušajte ponovno.", "OK");
            }
        }

        private async void Scan_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!IsBusy)
                {
                    IsBusy = true;
                    await Task.Delay(10);
                    if (await RadnoSkladisteCheck())
                    {
                        // Passes this page to the scanner view.
                        await Navigation.PushAsync(new InfoScannerView(this), false);
                    }
                    IsBusy = false;
                }
            }
            catch
            {
                await DisplayAlert("Greška: Scan_Clicked", "Došlo je do greške.\n\nMolimo pokušajte ponovno.", "OK");
            }
        }

        private async void OstalaSkladistaBiranje_Clicked(object sender, EventArgs e)
        {
            await OdabirOstalihSkladista();
        }

        /// <summary>
        /// Reads the stored warehouse list and passes its codes as the current selection to the
        /// multi-select picker. It falls back to an empty sequence when nothing is stored or the
        /// list is null. A blank result means nothing is saved.
        /// </summary>
        private async Task OdabirOstalihSkladista()
        {
            try
            {
                if (!IsBusy)
                {
                    IsBusy = true;
                    await Task.Delay(10);
                    var skladista = Helpers.DataHelper.GetSkladistaFromString(Helpers.KeyValueHelper.GetValueByKey(ZALVERO.Shared.Constants.TypeOfKey.SkladistaZaliheInfo))?.Select(x => x.Sifra) ?? Enumerable.Empty<string>();
                    var result = await App.Taskmania.SelectMultipleSkladista(Navigation, true, 0, skladista);
                    if (!string.IsNullOrWhiteSpace(result))
                    {
                        Helpers.KeyValueHelper.InsertOrUpdate(ZALVERO.Shared.Constants.TypeOfKey.SkladistaZaliheInfo, result);
                        // The toast runs on the main thread after a 128 ms delay, so it follows
                        // the closing picker.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Task.Delay(128);
                            DependencyService.Get<IMessage>().ShortAlert("'" + "Ostala skladišta" + "'" + " su ažurirana");
                        });
                    }
                }
            }
            catch
            {
                await DisplayAlert("OstalaSkladistaBiranje_Clicked", "Došlo je do greške.\n\nMolimo pokušajte ponovno.", "OK");
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async void RadnoSkladisteBiranje_Clicked(object sender, EventArgs e)
        {
            await OdabirRadnogSkladista();
            await DohvatInfoRobe(Roba?.Sifra);
        }

        /// <summary>
        /// Returns the chosen warehouse's code, or null when the picker result does not parse, for
        /// example on cancel. Only a parsable result is stored. The stored value is the raw picker
        /// string, not just the code. Unlike the other actions, this method does not check IsBusy
        /// first.
        /// </summary>
        private async Task<string> OdabirRadnogSkladista()
        {
            try
            {
                IsBusy = true;
                await Task.Delay(10);
                var skladiste = Helpers.DataHelper.TryParseStringToSkladiste(Helpers.KeyValueHelper.GetValueByKey(ZALVERO.Shared.Constants.TypeOfKey.RadnoSkladisteInfo), out Models.Skladiste sklad) ? sklad?.Sifra : null;
                var result = await App.Taskmania.SelectSkladiste(Navigation, false, 0, skladiste);
                if (Helpers.DataHelper.TryParseStringToSkladiste(result, out Models.Skladiste skladiste1))
                {
                    Helpers.KeyValueHelper.InsertOrUpdate(ZALVERO.Shared.Constants.TypeOfKey.RadnoSkladisteInfo, result);
                    return skladiste1.Sifra;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Greška: DohvatSkladista", "Došlo je do greške. Pokušajte ponovno.\n\nOpis: " + ex.Message, "OK");
                return null;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Returns true at once if a parsable working warehouse is stored. Otherwise it opens the
        /// picker and returns false when nothing was chosen, which stops entry and scanning.
        /// </summary>
        private async Task<bool> RadnoSkladisteCheck()
        {
            if (!Helpers.DataHelper.TryParseStringToSkladiste(Helpers.KeyValueHelper.GetValueByKey(ZALVERO.Shared.Constants.TypeOfKey.RadnoSkladisteInfo), out _))
            {
                var r = await OdabirRadnogSkladista();
                if (string.IsNullOrWhiteSpace(r))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// MainLayout is treated as holding the main content at index 0 and the overlay at index 1.
        /// An existing overlay is removed before the new one is added, so at most one is present.
        /// The rectangle (0,0,1,1) with AbsoluteLayoutFlags.All makes the overlay fill the whole
        /// layout.
        /// </summary>
        private void SetAIText(string text)
        {
            if (MainLayout.Children.Count > 1)
            {
                MainLayout.Children.RemoveAt(1);
                MainLayout.Children.Add(Helpers.ViewHelper.ObradaAI(text, this, "446e9b", "fff"), new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            }
            else
            {
                MainLayout.Children.Add(Helpers.ViewHelper.ObradaAI(text, this, "446e9b", "fff"), new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            }
        }

        private async void OnTapped(object sender, EventArgs e)
        {
            // Taps do nothing until an item is loaded; afterwards they open the per-warehouse
            // stock page for it.
            if (Roba != null)
            {
                IsBusy = true;
                await Task.Delay(10);
                await Navigation.PushAsync(new InfoStanjeOstalaSkl(Roba));
                IsBusy = false;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Re-enables both input buttons each time the page appears again, for example after
            // returning from the scanner.
            Scan.IsEnabled = Unos.IsEnabled = true;
        }
    }
}
