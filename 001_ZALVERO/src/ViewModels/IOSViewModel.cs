/*
 * Fetches a statistics report for one account and shows it as a list whose rows can be expanded
 * one at a time. The constructor starts a load on the main thread, and GetIOSCommand repeats that
 * same load. GetIOSAsync sends the request through App.Solnevan and decrypts the payload with
 * DataHelper. It turns each statistics row into an IOSVisual that shares one set of column titles.
 * ShowHideIOS keeps _oldIOS as the single expanded row.
 */
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using ZALVERO.Helpers;
using ZALVERO.Models.Manager;
using ZALVERO.Models.SolnevanJson;
using ZALVERO.Shared.Constants;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Xamarin.Forms;

namespace ZALVERO.ViewModels
{
    public class IOSViewModel : BaseViewModel
    {
        public ObservableCollection<IOSVisual> IOSs { get; }

        public Command GetIOSCommand { get; }

        /// <summary>
        /// The row that was last toggled. ShowHideIOS uses it to collapse the previous row when
        /// another row is opened.
        /// </summary>
        private IOSVisual _oldIOS;

        public IOSViewModel(TypeOfReport report, string konto)
        {
            Title = "Pot";

            IOSs = new ObservableCollection<IOSVisual>();

            // The first load is queued on the UI thread because it alters IOSs and may show
            // alerts. The constructor does not wait for it.
            Device.BeginInvokeOnMainThread(async () => await GetIOSAsync(report, konto));

            GetIOSCommand = new Command(async () => await GetIOSAsync(report, konto));
        }

        /// <summary>
        /// Tapping the same row again flips its visibility. Tapping another row hides the previous
        /// one first. For example, opening B while A is open leaves only B visible.
        /// </summary>
        public void ShowHideIOS(IOSVisual product)
        {
            if (_oldIOS == product)
            {
                product.IsVisible = !product.IsVisible;
                UpdateIOS(product);
            }
            else
            {
                if (_oldIOS != null)
                {
                    _oldIOS.IsVisible = false;
                    UpdateIOS(_oldIOS);
                }

                product.IsVisible = true;
                UpdateIOS(product);
            }

            _oldIOS = product;
        }

        /// <summary>
        /// Writing the item back to its own index raises a Replace notification on the
        /// ObservableCollection, which makes the list redraw the row after IsVisible changes. Items
        /// not in the list are ignored.
        /// </summary>
        private void UpdateIOS(IOSVisual product)
        {
            var index = IOSs.IndexOf(product);

            if (index != -1)
            {
                IOSs[index] = product;
            }
        }

        private async Task GetIOSAsync(TypeOfReport report, string konto) 
        {
            // The guard stops the constructor call and command calls from running the fetch at the
            // same time. It returns before the try block, so the finally block never clears a flag
            // owned by another call.
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                // The request arguments "3", 200 and 0 are passed through unchanged.
                var odgovorRacuna = await App.Solnevan.PosaljiZahtjev(TypeOfZahtjev.DohvatIOS, "3", 200, 0, new PorukaGetIOS(report, TypeOfAkcija.Dohvat, konto));
                var opatAll = App.Solnevan.ProcitajProuku(odgovorRacuna);
                if (opatAll != null)
                {
                    var odgovor = (JObject)JsonConvert.DeserializeObject(opatAll["odgovor"].ToString());
                    if (odgovor["encryptedPayload"] != null && odgovor["info"] != null)
                    {
                        var info = odgovor["info"].ToObject<InfoDto>();
                        var telo = (JObject)JsonConvert.DeserializeObject(DataHelper.AESCleanString(odgovor["encryptedPayload"].ToString()));

                        if (telo["NasloviKolona"] != null && telo["Statistika"] != null)
                        {
                            var imenaKolona = telo["NasloviKolona"].ToObject<NasloviKolona>();
                            var statistika = telo["Statistika"].Value<JArray>().ToObject<StatistikaIOS[]>();

                            // IOSs is cleared only when new rows arrive. An empty result shows an
                            // alert and leaves the previous rows in place.
                            if (statistika.Any())
                            {
                                IOSs.Clear();

                                foreach (var item in statistika)
                                {
                                    var productViewModel = new IOSVisual(imenaKolona, item);
                                    IOSs.Add(productViewModel);
                                }
                            }
                            else await Application.Current.MainPage.DisplayAlert("Napomena", "Statistika je prazna.", "OK");
                        }
                        else await Application.Current.MainPage.DisplayAlert("Napomena", "Statistika nije postavljena.", "OK");
                    }
                    else await Application.Current.MainPage.DisplayAlert("Napomena", "Statistika nije generirana.", "OK");
                }
                else await Application.Current.MainPage.DisplayAlert("Upozorenje", "Došlo je do greške u vezi.\nMolimo provjerite internet vezu i pokušajte ponovno.", "OK");
            }
            catch (System.Exception ex)
            {
                // Any exception, including a failed cast or decryption, is shown to the user with
                // its message. The finally block then resets IsBusy so the command can run again.
                await Application.Current.MainPage.DisplayAlert("Neočekivana greška: GetIOSAsync()", $"Došlo je do greške prilikom dohvata IOS-a. Molimo pokušajte ponovno.\nOpis: {ex.Message}", "OK");
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
