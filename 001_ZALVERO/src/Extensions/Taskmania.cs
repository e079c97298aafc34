/*
 * Each picker shows a page (modal, or pushed for the POS item) and awaits a TaskCompletionSource.
 * The page completes it, or button handlers attached here do. In the account and POS pickers the
 * first TrySetResult wins: confirm or delete set the value before closing the page, so the later
 * Disappearing null is ignored, while leaving the page any other way yields null. Pages that ask
 * for something are found with TrenutnaStranica.
 */
using ZALVERO.Helpers;
using ZALVERO.Models;
using ZALVERO.Models.Db;
using ZALVERO.Models.Dto;
using ZALVERO.Models.Manager;
using ZALVERO.Pages.POS;
using ZALVERO.Views.General;
using ZALVERO.Views.POS;
using ZALVERO.Views.Shared;

using Newtonsoft.Json;

using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZALVERO.Extensions
{
    /// <summary>
    /// Otvara modalne izbornike (skladišta, konta, partneri, unos POS stavke, unos teksta) i vraća
    /// ono što je korisnik odabrao; null kad korisnik odustane. Prijavljuje statistiku upotrebe.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class Taskmania
    {
        public async Task<string> SingleInputModal(INavigation navigation, Keyboard keyboard, string naslov, string poruka)
        {
            // The prompt is shown on the topmost page and yields the entered text, or null when
            // Prekid is tapped.
            return await TrenutnaStranica(navigation).DisplayPromptAsync(naslov, poruka, "OK", "Prekid", keyboard: keyboard);
        }

        /// <summary>
        /// Vraća odabrano skladište kao JSON (DataHelper.TryParseStringToSkladiste). Bez predskl
        /// popis dolazi od 4D Wanda (DohvatiSkladista, webSkladista 1 = web skladišta).
        /// </summary>
        public async Task<string> SelectSkladiste(INavigation navigation, bool allowEmpty, int webSkladista = 0, string selected = null, List<Skladiste> predskl = null)
        {
            // A caller-supplied list skips the fetch; a null from the fetch ends the method with
            // null before any page opens.
            var skladista = predskl ?? await SolnevanHelper.DohvatiSkladista(TrenutnaStranica(navigation), (byte)webSkladista);
            if (skladista == null)
                return null;

            var tcs = new TaskCompletionSource<string>();
            // The preselected warehouse is the first whose Sifra equals selected; with no match
            // none is preselected. This method returns whatever tcs is completed with.
            await navigation.PushModalAsync(new SelectSkladistaView(tcs, skladista, false, allowEmpty, null, skladista.FirstOrDefault(s => s.Sifra == selected)));
            return await tcs.Task;
        }

        /// <summary>
        /// Vraća JSON popis odabranih skladišta.
        /// </summary>
        public async Task<string> SelectMultipleSkladista(INavigation navigation, bool allowEmpty, int webSkladista, IEnumerable<string> selected)
        {
            var skladista = await SolnevanHelper.DohvatiSkladista(TrenutnaStranica(navigation), (byte)webSkladista);
            if (skladista == null)
                return null;

            var tcs = new TaskCompletionSource<string>();
            // selected must not be null, since Contains is called on it for each warehouse; codes
            // without a matching warehouse are ignored.
            await navigation.PushModalAsync(new SelectSkladistaView(tcs, skladista, true, allowEmpty, skladista.Where(s => selected.Contains(s.Sifra)), null));
            return await tcs.Task;
        }

        public async Task<PartnerDto> SelectPartner(INavigation navigation)
        {
            var tcs = new TaskCompletionSource<PartnerDto>();
            await navigation.PushModalAsync(new PretragaPartneraView(tcs));
            return await tcs.Task;
        }

        /// <summary>
        /// Vraća šifre odabranih konta odvojene zarezom.
        /// </summary>
        public async Task<string> SelectKonto(INavigation navigation, IEnumerable<KontoJson> konta, bool multiSelect = false, bool allowEmpty = false, IEnumerable<string> selectedItems = null, string selectedItem = null)
        {
            var tcs = new TaskCompletionSource<string>();
            var view = new SelectKontaView(konta, multiSelect, allowEmpty, selectedItems, selectedItem);
            view.ConfirmButton.Clicked += async (s, e) =>
            {
                // Disabled first, so a second tap cannot pop the modal stack a second time.
                view.ConfirmButton.IsEnabled = false;
                // Null entries are dropped before joining: accounts 1200 and 2200 give
                // "1200,2200", and an empty selection gives an empty string.
                tcs.TrySetResult(string.Join(",", view.GetSelectedValues().Where(k => k != null).Select(k => k.Konto)));
                await navigation.PopModalAsync(true);
            };
            // This also fires after the confirm handler's pop, but TrySetResult then returns false
            // and the joined codes stay.
            view.Disappearing += (s, e) => tcs.TrySetResult(null);
            await navigation.PushModalAsync(view);
            return await tcs.Task;
        }

        /// <summary>
        /// Vraća unesenu stavku kad je prošla provjeru, stavku s količinom "0" za brisanje i null za
        /// prekid.
        /// </summary>
        public async Task<Stavke> InputBoxPOS(INavigation navigation, string naslov, Stavke stavka, PosDetailPage page)
        {
            var tcs = new TaskCompletionSource<Stavke>();
            var view = new InputBoxPos(naslov, stavka);
            view.ConfirmButton.Clicked += async (s, e) =>
            {
                // The && short-circuits: when Validate fails, no result is set and the page stays
                // open. A repeat tap after success finds the result already set and does not pop
                // again.
                if (await view.Validate(page) && tcs.TrySetResult(view.GetStavkaResult()))
                    await navigation.PopAsync();
            };
            view.DeleteButton.Clicked += async (s, e) =>
            {
                // Only Kolicina is set on this item; every other field keeps its default.
                if (tcs.TrySetResult(new Stavke { Kolicina = "0" }))
                    await navigation.PopAsync();
            };
            // Leaving the page any other way completes with null; after confirm or delete this
            // TrySetResult does nothing.
            view.Disappearing += (s, e) => tcs.TrySetResult(null);
            await navigation.PushAsync(view);
            return await tcs.Task;
        }

        /// <summary>
        /// Prijava korištenja (20 narudžbe, 21 inventura) uz parametre osobe; greške se ne
        /// prijavljuju korisniku. Šalje se u pozadini i vraća odmah, pa pozivatelji (koji čekaju s
        /// ConfigureAwait(false)) nastavljaju na svojoj (glavnoj) niti.
        /// </summary>
        public Task PrijavaStat(string url, HashMessage message, int osobaId, int upotreba)
        {
            // A new HttpClient is used per call and disposed when the post finishes. The query
            // carries osobaId and upotreba, and the body carries the message as JSON.
            Task.Run(async () =>
            {
                try
                {
                    using (var httpClient = new HttpClient())
                        await httpClient.PostAsJsonAsync($"{url}?osobaid={osobaId}&upotreba={upotreba}", message);
                }
                catch
                {
                }
            });
            return Task.CompletedTask;
        }

        public Task PrijavaUpotrebe(UpotrebaType upotreba, string opis, int userId)
        {
            var partner = Application.Current.Properties.TryGetValue("partner", out var naziv) ? naziv?.ToString() : string.Empty;
            var dto = new UpotrebaDto(upotreba, string.Empty, partner, userId, opis);
            // Example: userId 7 and an UpotrebaType worth 5 post to "<profile
            // URL>/Osoba/SviParametriV1?osobaid=7&upotreba=5", with the dto passed through
            // App.Solnevan.SerializeAndBase64Object into a HashMessage.
            return PrijavaStat($"{App.CurrentProfil.UrlAdresa}/Osoba/SviParametriV1", new HashMessage(App.Solnevan.SerializeAndBase64Object(dto)), userId, (int)upotreba);
        }

        private static Page TrenutnaStranica(INavigation navigation)
        {
            // Tries the topmost modal page first, then the top of the navigation stack, then
            // MainPage, so prompts appear over whatever is showing.
            return navigation.ModalStack.LastOrDefault() ?? navigation.NavigationStack.LastOrDefault() ?? Application.Current.MainPage;
        }
    }
}
