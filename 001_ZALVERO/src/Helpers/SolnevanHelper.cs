/*
 * Wraps request and reply exchanges with a remote service reached through App.Solnevan, and
 * reports every problem to the user through DisplayAlert on the page passed in. Most public
 * methods follow the same sequence. They call EchoCheck, build a request body, send it with
 * PosaljiZahtjev, parse the reply string with ProcitajProuku, screen it with CheckError, and map a
 * token under "odgovor" to a model. Results are signalled by value rather than by exceptions: null
 * or false means failure, an empty list means a missing list token, and a wrapper around null
 * means an unknown item. Several methods chain calls: item lookups resolve ids before fetching
 * stock, report generation polls GetReportInfo before GetReportIOS, and pickup methods hand
 * rejected entries to their release counterparts.
 */
using ZALVERO.Interfaces;
using ZALVERO.Models;
using ZALVERO.Models.Dto;
using ZALVERO.Models.Manager;
using ZALVERO.Models.NaloziZaSlaganje;
using ZALVERO.Models.PripremePrimki;
using ZALVERO.Models.Shared;
using ZALVERO.Models.SolnevanJson;
using ZALVERO.Pages;
using ZALVERO.Shared.Constants;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZALVERO.Helpers
{
    /// <summary>
    /// With AllMembers set, Preserve asks the Xamarin linker to keep every member of this class, so
    /// no method is stripped from a linked build.
    /// </summary>
    [Preserve(AllMembers = true)]
    public static class SolnevanHelper
    {
        /// <summary>
        /// Resolves an input to one Roba in two round trips. A DohvatIdRobe lookup supplies the
        /// RobaID and Kolicina, then a DohvatZaliheRobe request for that id uses aktivnoSkladiste.
        /// Only the first entry of each reply is used. The result is a placeholder Roba when the
        /// lookup finds nothing, and null when the echo fails, a reply is empty, or an exception is
        /// caught.
        /// </summary>
        public static async Task<Roba> ProvjeraZaliheArtikla(Page page, PorukaGetRobaId input, string aktivnoSkladiste = "")
        {
            // The echo check sits before the try, so a failed check returns null without reaching
            // the finally that clears page.IsBusy.
            var echoOk = await EchoCheck(page);
            if (!echoOk) { return null; }

            try
            {
                var odgovor = await App.Solnevan.PosaljiZahtjev(TypeOfZahtjev.DohvatIdRobe, "", 120, 0, input);
                if (!string.IsNullOrEmpty(odgovor))
                {
                    var poruka = App.Solnevan.ProcitajProuku(odgovor);
                    // A missing "robe" token leaves robaId null and leads to the placeholder
                    // branch. A missing "odgovor" makes the indexer throw, and the catch reports
                    // that as a communication error.
                    var robaId = poruka["odgovor"]["robe"]?.Value<JArray>().ToObject<List<Roba>>().FirstOrDefault();

                    // A returned entry whose RobaID is 0 is treated the same as no match, so it
                    // also produces the placeholder.
                    if (robaId != null && robaId.RobaID != 0)
                    {
                        // The id travels as the string argument, so RobaID 1532 is sent as "1532",
                        // together with the caller's aktivnoSkladiste value.
                        var odgovor2 = await App.Solnevan.PosaljiZahtjev(TypeOfZahtjev.DohvatZaliheRobe, $"{robaId.RobaID}", 120, 0, null, aktivnoSkladiste);
                        if (!string.IsNullOrEmpty(odgovor2))
                        {
                            var poruka2 = App.Solnevan.ProcitajProuku(odgovor2);
                            var robaZaliha = poruka2["odgovor"]["robe"]?.Value<JArray>().ToObject<List<Roba>>().FirstOrDefault();
                            // If the stock reply has no entry, a fresh Roba named "Nepoznati
                            // artikl" stands in. As a result, a non-empty second reply always
                            // yields a non-null result.
                            robaZaliha = robaZaliha ?? new Roba() { Naziv = "Nepoznati artikl" };
                            // Kolicina always comes from the lookup reply, never from the stock
                            // reply. A lookup entry with Kolicina 6 and a stock entry with
                            // Kolicina 0 return the stock entry carrying 6.
                            robaZaliha.Kolicina = robaId.Kolicina;
                            return robaZaliha;
                        }
                    }
                    else
                    {
                        // Returning an object rather than null lets callers tell an unknown input
                        // (Naziv "Nepoznati artikl", Kolicina 1) apart from a failed exchange
                        // (null).
                        return new Roba()
                        {
                            Naziv = "Nepoznati artikl",
                            Kolicina = 1,
                        };
                    }
                }
                else
                {
                    // An empty lookup reply is only reported here. This path does not call
                    // CloseSocket and ends in the final return null, as does an empty stock reply,
                    // which gets no alert at all.
                    await page.DisplayAlert("Greška: solnevan", "4D Komunikator nije dostupan.", "OK");
                }
            }
            catch (Exception ex)
            {
                await page.DisplayAlert("Greška", "Aplikacija nije u mogućnosti izvršiti provjeru artikla, zbog greške u komunikaciji.\n\n" +
                          $"Molimo provjerite internet vezu, status 4D Komunikatora te pokušajte ponovno.\n\n{ex.Message}", "OK");
            }
            finally
            {
                // Runs after success, empty replies and exceptions alike. Nothing in this method
                // sets IsBusy to true, so the caller is expected to have done so.
                page.IsBusy = false;
            }
            return null;
        }

        /// <summary>
        /// Fetches one Roba in a single DohvatInfoRobe round trip, sending ident, skladiste,
        /// partnerId and basicInfo as an anonymous object. It returns the reply's "roba" token as
        /// Roba. Otherwise it returns null on a failed echo, an empty reply (no alert), a reported
        /// error, a missing token or an exception.
        /// </summary>
        public static async Task<Roba> DohvatInfoRobe(Page page, string ident, string skladiste, int partnerId = 0, int basicInfo = 0, bool showAlert = true)
        {
            var echoOk = await EchoCheck(page);
            if (!echoOk) { return null; }

            try
            {
                var porukaInfoRobe = new
                {
                    Ident = ident,
                    Skladiste = skladiste,
                    PartnerId = partnerId,
                    BasicInfo = basicInfo
                };
                var odgovor = await App.Solnevan.PosaljiZahtjev(TypeOfZahtjev.DohvatInfoRobe, null, 120, 0, porukaInfoRobe);
                if (!string.IsNullOrEmpty(odgovor))
                {
                    var poruka = App.Solnevan.ProcitajProuku(odgovor);

                    var error = CheckError(poruka, out var errorMsg);
                    if (error)
                    {
                        // With showAlert false, errors stay silent except those IsDedicatedError
                        // recognises, so rights problems still reach the user during quiet
                        // lookups.
                        if (showAlert || IsDedicatedError(poruka))
                            await page.DisplayAlert("Greška", "Opis: " + errorMsg, "OK");
                        return null;
                    }

                    // SelectToken returns null instead of throwing when "roba" is absent, so such
                    // a reply falls through to the final null without an alert.
                    if (poruka["odgovor"].SelectToken("roba") != null)
                    {
                        var roba = poruka["odgovor"]["roba"]?.ToObject<Roba>();
                        return roba;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions end here, including those raised while converting the "roba" token to
                // Roba; the result is then null.
                await page.DisplayAlert("Upozorenje", "Aplikacija nije u mogućnosti izvršiti provjeru artikla, zbog greške u komunikaciji.\n\n" +
                    $"Molimo provjerite internet vezu, status 4D Komunikatora te pokušajte ponovno.\n\n{ex.Message}", "OK");
            }
            return null;
        }

        /// <summary>
        /// Returns true when odgovor.error equals one of two rights messages, compared
        /// case-insensitively; any other text or a missing token gives false. It is called only
        /// after CheckError has already flagged an error and showAlert is false.
        /// </summary>
        private static bool IsDedicatedError(JObject poruka)
        {
            // If poruka or its "odgovor" is null, this indexer throws, and the catch in
            // DohvatInfoRobe turns that into its communication alert.
            var odg_err = poruka["odgovor"]["error"];
            if (odg_err != null)
            {
                var value = odg_err.ToString();
                if (string.Equals(value, "nedostaje pravo", StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(value, "nema prava na firmu", StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }
        
        /// <summary>
        /// Two-step lookup for the POS flow. A DohvatIdRobe lookup first supplies the id. A
        /// DohvatZaliheRobe request then uses the stored SkladistePOS value and posIniParam, and
        /// its whole "odgovor" object is deserialized into RobeWithParam. An unknown input gives
        /// RobeWithParam(null), and every failure gives null.
        /// </summary>
        public static async Task<RobeWithParam> ProvjeraArtiklaIZaliheNaAktivnomSkladistuIPosZalihaParam(string input, Page page, string posIniParam)
        {
            try
            {
                // The echo is checked inline rather than through EchoCheck. The alerts read alike,
                // but a failed echo here does not call CloseSocket, and the "error" alert leaves
                // out GetSocketInfo.
                var echo = await App.Solnevan.EchoSolnevan();
                if (string.IsNullOrEmpty(echo))
                {
                    await page.DisplayAlert("Upozorenje", "4D Komunikator nije dostupan u ovom trenutku. Provjerite njegov status i pokušajte ponovno.", "OK");
                    return null;
                }
                if (string.Equals(echo, "error", StringComparison.OrdinalIgnoreCase))
                {
                    await page.DisplayAlert("Upozorenje", "Nije moguće izvršiti provjeru u ovom trenutku.\nDogodila se greška prilikom spajanja na SocketServer.\n\nPokušajte ponovno.", "OK");
                    return null;
                }

                //#1
                var porukaGetRobaStanje = new PorukaGetRobaId(input);
                var odgovor = await App.Solnevan.PosaljiZahtjev(TypeOfZahtjev.DohvatIdRobe, "", 120, 0, porukaGetRobaStanje);

                if (!string.IsNullOrEmpty(odgovor))
                {
                    var poruka = App.Solnevan.ProcitajProuku(odgovor);
                    var listaRoba = poruka["odgovor"]["robe"]?.Value<JArray>().ToObject<List<Roba>>();
                    // The chained null checks fold a missing list, an empty list and a null first
                    // entry into 0, which the next branch treats as not found. For example,
                    // "robe": [] makes FirstOrDefault return null, which gives robaId 0.
                    var robaId = listaRoba?.FirstOrDefault()?.RobaID ?? 0;

                    if (robaId != 0)
                    {
                        // The stock request uses the value stored under TypeOfKey.SkladistePOS
                        // plus posIniParam, not a value passed in by the caller.
                        var tmpSkladisteSifrePOS = KeyValueHelper.GetValueByKey(TypeOfKey.SkladistePOS);

                        //#2
                        var odgovor2 = await App.Solnevan.PosaljiZahtjev(TypeOfZahtjev.DohvatZaliheRobe, $"{robaId}", 120, 0, null, tmpSkladisteSifrePOS, posIniParam);
                        if (!string.IsNullOrEmpty(odgovor2))
                        {
                            var poruka2 = App.Solnevan.ProcitajProuku(odgovor2);
                            // The whole "odgovor" object is deserialized, so any fields beside
                            // "robe" fill the RobeWithParam as well.
                            var robeWithParam = poruka2["odgovor"].ToObject<RobeWithParam>();
                            return robeWithParam;
                        }
                    }
                    else
                    {
                        // The non-null wrapper around null marks an unknown input, so callers can
                        // tell it apart from the null returned on failures.
                        return new RobeWithParam(null);
                    }
                }
                else
                {
                    await page.DisplayAlert("Greška: solnevan", "4D Komunikator nije dostupan.", "OK");
                    // Only an empty lookup reply closes the socket. An empty stock reply in the
                    // step above falls through to return null without an alert or a close.
                    App.Solnevan.CloseSocket();
                }
                return null;
            }
            catch (Exception ex)
            {
                await page.DisplayAlert("Upozorenje", "Aplikacija nije u mogućnosti izvršiti provjeru artikla, zbog greške u komunikaciji.\n\n" +
                    $"Molimo provjerite internet vezu, status 4D Komunikatora te pokušajte ponovno.\n\n{ex.Message}", "OK");
                return null;
            }
        }

        /// <summary>
        /// Single-request POS variant. DohvatInfoRobaPos carries the input, the SkladistePOS value
        /// and posIniParam in one PorukaProvjeraArtiklaPOS. The reply's "odgovor" becomes one
        /// RobaWithParam wrapped in RobeWithParam. A reported error alerts and gives null, and a
        /// reply without "roba" gives null silently.
        /// </summary>
        public static async Task<RobeWithParam> ProvjeraArtiklaPos(string input, Page page, string posIniParam)
        {
            try
            {
                // On a failed echo, control skips to the final null; EchoCheck has already shown
                // its alert and closed the socket.
                bool echoOk = await EchoCheck(page);
                if (echoOk)
                {
                    var tmpSkladisteSifrePOS = KeyValueHelper.GetValueByKey(TypeOfKey.SkladistePOS);
                    var porukaProvjeraArtiklaPOS = new PorukaProvjeraArtiklaPOS(input, tmpSkladisteSifrePOS, posIniParam);

                    //#1
                    var odgovor = await App.Solnevan.PosaljiZahtjev(TypeOfZahtjev.DohvatInfoRobaPos, "", 200, 0, porukaProvjeraArtiklaPOS);
                    if (!string.IsNullOrEmpty(odgovor))
                    {
                        var poruka = App.Solnevan.ProcitajProuku(odgovor);

                        var error = CheckError(poruka, out var errorMsg);
                        if (error)
                        {
                            await page.DisplayAlert("Greška", "Opis: " + errorMsg, "OK");
                            return null;
                        }

                        if (poruka["odgovor"].SelectToken("roba") != null)
                        {
                            // The whole "odgovor" object, not just its "roba" token, is
                            // deserialized, so fields next to "roba" also populate the
                            // RobaWithParam.
                            var robeWithParam = new RobeWithParam(poruka["odgovor"].ToObject<RobaWithParam>());
                            return robeWithParam;
                        }
                    }
                    else
                    {
                        // An empty reply here yields RobeWithParam(null), with no alert and no
                        // CloseSocket. That is the same value the two-step variant returns for an
                        // unknown input.
                        return new RobeWithParam(null);
                    }
                }
            }
            catch (Exception ex)
            {
                await page.DisplayAlert("Upozorenje", "Aplikacija nije u mogućnosti dohvatiti informacije o artiklu zbog greške u komunikaciji.\n\n" +
                    $"Molimo provjerite internet vezu, status 4D Komunikatora te pokušajte ponovno.\n\n{ex.Message}", "OK");
            }
            return null;
        }

        /// <summary>
        /// Refreshes every row of the page's KosaraObservable from two batched requests, then saves
        /// each row back through ISaveAndLoad. The page must be an InventuraPage or a NarudzbaPage.
        /// Inventory pages use CurrentSkladiste and show Zaliha; other pages send CurrentPartnerID
        /// and show Raspolozivo. Empty replies or a missing "robe" list end the method silently
        /// with the rows unchanged.
        /// </summary>
        public static async Task ProvjeraListeArtikla(Page page)
        {
            try
            {
                // Stays 0 for an InventuraPage, so the inventory lookup is sent without a partner
                // id.
                var partnerid = 0;
                ObservableCollection<Kosara> KosaraObservable;
                InventuraPage pageInv = null;
                if (page is InventuraPage)
                {
                    pageInv = (InventuraPage)page;
                    KosaraObservable = pageInv.KosaraObservable;
                }
                else
                {
                    // Any page that is not an InventuraPage is cast to NarudzbaPage. Another page
                    // type throws InvalidCastException, which the catch shows as a communication
                    // alert.
                    KosaraObservable = ((NarudzbaPage)page).KosaraObservable;
                    partnerid = ((NarudzbaPage)page).CurrentPartnerID;
                }

                // Inline echo check using IsNullOrWhiteSpace, so a whitespace-only echo also
                // counts as unavailable. Unlike EchoCheck, this check does not close the socket on
                // failure.
                var echo = await App.Solnevan.EchoSolnevan();
                if (string.IsNullOrWhiteSpace(echo))
                {
                    await page.DisplayAlert("Upozorenje", "4D Komunikator nije dostupan u ovom trenutku. Provjerite njegov status i pokušajte ponovno.", "OK");
                    return;
                }
                if (string.Equals(echo, "error", StringComparison.OrdinalIgnoreCase))
                {
                    await page.DisplayAlert("Upozorenje", "Nije moguće izvršiti provjeru u ovom trenutku.\nDogodila se greška prilikom spajanja na SocketServer.\n\nPokušajte ponovno.", "OK");
                    return;
                }

                #region Step 1

                // All cart codes go in one request, separated by semicolons: rows with SifraKosare
                // "A1" and "B2" give "A1;B2". An empty cart sends an empty string.
                var input = string.Join(";", KosaraObservable.Select(x => x.SifraKosare));
                var porukaGetRobaId = new PorukaGetRobaId(input, partnerid);
                var odgovor1 = await App.Solnevan.PosaljiZahtjev(TypeOfZahtjev.DohvatIdRobe, "", 120, 0, porukaGetRobaId);
                if (string.IsNullOrEmpty(odgovor1))
                {
                    return;
                }

                var poruka1 = App.Solnevan.ProcitajProuku(odgovor1);
                // Entry i of this list is later paired with cart row i, so the reply is taken to
                // list one entry per row in the same order.
                var robaList = poruka1["odgovor"]["robe"]?.Value<JArray>().ToObject<List<Roba>>();
                if (robaList == null)
                {
                    return;
                }
                #endregion
                #region Step 2

                // Ids are joined the same way, zeros for unmatched codes included: ids 5, 0 and 9
                // give "5;0;9".
                var input2 = string.Join(";", robaList.Select(x => x.RobaID));
                // Only inventory pages pass their CurrentSkladiste; order pages send an empty
                // string.
                var aktivnoSkladiste = pageInv != null ? pageInv.CurrentSkladiste : "";
                var odgovor2 = await App.Solnevan.PosaljiZahtjev(TypeOfZahtjev.DohvatZaliheRobe, input2, 120, 0, null, aktivnoSkladiste);
                if (string.IsNullOrEmpty(odgovor2))
                {
                    return;
                }

                var poruka2 = App.Solnevan.ProcitajProuku(odgovor2);
                var robaListZaliha = poruka2["odgovor"]["robe"]?.Value<JArray>().ToObject<List<Roba>>();
                #endregion

                // ri is a separate cursor into the stock list. It advances only when a row is
                // matched, so stock entries are consumed in order by the rows whose lookup id is
                // non-zero. For example, robaList ids [5, 0, 9] with stock list [S5, S9] fill row
                // 0 from S5, mark row 1 "N/A", and fill row 2 from S9.
                var ri = 0;

                // The loop bound is robaList.Count, but KosaraObservable is indexed with the same
                // i. A lookup list longer than the cart therefore throws at KosaraObservable[i],
                // after earlier rows were already updated and saved, and the catch shows its
                // alert.
                for (int i = 0; i < robaList.Count; i++)
                {
                    // A row is filled only when its lookup entry has a non-zero id and the stock
                    // list still holds a non-null entry at the cursor. Otherwise the row gets the
                    // N/A placeholders and the cursor stays where it is.
                    if (robaList[i] != null && robaList[i].RobaID != 0 && robaListZaliha != null && ri < robaListZaliha.Count && robaListZaliha[ri] != null)
                    {
                        // "#,##0.00#" gives grouping with two or three decimals in
                        // App.CurrentCulture. Under comma grouping and a point decimal, 1234.5
                        // becomes "1,234.50" and 1234.5678 becomes "1,234.568".
                        if (pageInv != null)
                            KosaraObservable[i].Zaliha = robaListZaliha[ri].Zaliha.ToString("#,##0.00#", App.CurrentCulture.NumberFormat);
                        else
                            KosaraObservable[i].Zaliha = robaListZaliha[ri].Raspolozivo.ToString("#,##0.00#", App.CurrentCulture.NumberFormat);
                        KosaraObservable[i].Naziv = robaListZaliha[ri].Naziv;
                        KosaraObservable[i].RobaID = robaListZaliha[ri].RobaID;
                        KosaraObservable[i].JM = robaListZaliha[ri].JM;
                        ri++;
                    }
                    else
                    {
                        // Unmatched rows keep their previous RobaID; only Zaliha, Naziv and JM are
                        // overwritten.
                        KosaraObservable[i].Zaliha = "N/A";
                        KosaraObservable[i].Naziv = "Nepoznati artikl";
                        KosaraObservable[i].JM = "-";
                    }
                    // Each row is saved right after it is updated. A failure midway therefore
                    // leaves earlier rows saved and later rows untouched.
                    var newKosara = KosaraObservable[i];
                    if (pageInv != null)
                    {
                        // Inventory rows are saved under the page's CurrentSkladiste and
                        // CurrentFile, with index i tying the stored entry to the row's position.
                        DependencyService.Get<ISaveAndLoad>().FindAndReplaceInvV1(pageInv.CurrentSkladiste, pageInv.CurrentFile, i, newKosara);
                    }
                    else
                    {
                        var pageN = (NarudzbaPage)page;
                        // Order rows are saved under the page's partner and CurrentFile at the
                        // same index i.
                        DependencyService.Get<ISaveAndLoad>().FindAndReplaceV1(pageN.partner, pageN.CurrentFile, i, newKosara);
                    }
                    // Assigning an element to its own index makes ObservableCollection raise a
                    // Replace change notification, so views bound to the collection redraw that
                    // row.
                    KosaraObservable[i] = KosaraObservable[i];
                }
            }
            catch (Exception ex)
            {
                await page.DisplayAlert("Upozorenje", "Aplikacija nije u mogućnosti izvršiti provjeru artika, zbog greške u komunikaciji.\n\n" +
                    $"Molimo provjerite internet vezu, status 4D Komunikatora te pokušajte ponovno.\n\n{ex.Message}", "OK");
            }
        }

        /// <summary>
        /// Fetches stock for a list of Roba in one DohvatZaliheRobe request, using the stored
        /// AktivnoSkladisteSifra value. It returns the parsed "robe" list, an empty list when the
        /// token is missing, or null on a failed echo, an empty reply or an exception.
        /// </summary>
        public static async Task<List<Roba>> DohvatiZalihuRobe(Page page, List<Roba> popisRobe)
        {
            try
            {
                var echoOk = await EchoCheck(page);
                if (!echoOk) { return null; }

                // Builds the id list with a trailing separator: ids 5 and 9 give "5;9;". An empty
                // popisRobe sends an empty string, and a null one throws inside the try and is
                // reported by the catch.
                string input = String.Empty;
                foreach (var roba in popisRobe)
                    input += (roba.RobaID).ToString() + ";";

                var skladiste = KeyValueHelper.GetValueByKey(TypeOfKey.AktivnoSkladisteSifra);
                var odgovor = await App.Solnevan.PosaljiZahtjev(TypeOfZahtjev.DohvatZaliheRobe, input, 120, 0, null, skladiste);
                if (!string.IsNullOrEmpty(odgovor))
                {
                    var poruka = App.Solnevan.ProcitajProuku(odgovor);
                    // SelectToken keeps a missing "robe" (empty list) apart from a failed exchange
                    // (null).
                    var robaListZaliha = poruka["odgovor"].SelectToken("robe");
                    if (robaListZaliha == null)
                    {
                        return new List<Roba>();
                    }
                    else
                    {
                        var robe = robaListZaliha?.Value<JArray>().ToObject<List<Roba>>();
                        return robe;
                    }
                }
                else
                {
                    // The empty-reply alert is shown before the socket is closed, and the method
                    // then falls through to return null.
                    await page.DisplayAlert("Greška: solnevan", "4D Komunikator nije dostupan u ovom trenutku. Provjerite njegov status i pokušajte ponovno.", "OK");
                    App.Solnevan.CloseSocket();
                }
            }
            catch (Exception ex)
            {
                await page.DisplayAlert("Upozorenje", "Aplikacija nije u mogućnosti dohvatiti zalihu robe zbog greške u komunikaciji.\n\n" +
                    $"Molimo provjerite internet vezu, status 4D Komunikatora te pokušajte ponovno.\n\n{ex.Message}", "OK");
            }
            return null;
        }

        /// <summary>
        /// Lists Skladiste records, passing webskladista as the WebSkladista field. It returns the
        /// "listaSkladista" array, an empty list when that token is missing, and null on a failed
        /// echo, an empty reply or an exception.
        /// </summary>
        public static async Task<List<Skladiste>> DohvatiSkladista(Page page, byte webskladista = 0)
        {
            try
            {
                bool echoOk = await EchoCheck(page);
                if (echoOk)
                {
                    var porukaDohvatZaliha = new
                    {
                        WebSkladista = webskladista
                    };
                    var odgovor = await App.Solnevan.PosaljiZahtjev(TypeOfZahtjev.DohvatiSkladista, "", 300, 0, porukaDohvatZaliha);
                    if (!string.IsNullOrEmpty(odgovor))
                    {
                        var poruka = App.Solnevan.ProcitajProuku(odgovor);
                        // No CheckError runs here, so a reply carrying an error but no list
                        // becomes an empty list rather than an alert.
                        if (poruka["odgovor"].SelectToken("listaSkladista") == null)
                        {
                            return new List<Skladiste>();
                        }
                        else
                        {
                            var skladista = poruka["odgovor"]["listaSkladista"].Value<JArray>().ToObject<List<Skladiste>>();
                            return skladista;
                        }
                    }
                    else
                    {
                        await page.DisplayAlert("Greška: solnevan", "4D Komunikator nije dostupan.", "OK");
                        App.Solnevan.CloseSocket();
                    }
                }
            }
            catch (Exception ex)
            {
                await page.DisplayAlert("Upozorenje", "Aplikacija nije u mogućnosti dohvatiti skladišta zbog greške u komunikaciji.\n\n" +
                    $"Molimo provjerite internet vezu, status 4D Komunikatora te pokušajte ponovno.\n\n{ex.Message}", "OK");
            }
            return null;
        }

        /// <summary>
        /// Sends zahtjevBroj and pravoBroj, both defaulting to enum value 0, in a
        /// PorukaProvjeriPravaPristupa. It returns true only when a non-empty reply passes
        /// CheckError, so any reply without an error token counts as granted. Every other outcome
        /// returns false.
        /// </summary>
        public static async Task<bool> ProvjeriPravaPristupa(Page page, TypeOfZahtjev zahtjevBroj = 0, TypeOfPravo pravoBroj = 0, bool showAlert = true)
        {
            try
            {
                bool echoOk = await EchoCheck(page);
                if (echoOk)
                {
                    var porukaProvjeraPrava = new PorukaProvjeriPravaPristupa(zahtjevBroj, pravoBroj);
                    var odgovor = await App.Solnevan.PosaljiZahtjev(TypeOfZahtjev.ProvjeriPravaPristupa, "", 200, 0, porukaProvjeraPrava);

                    if (!string.IsNullOrEmpty(odgovor))
                    {
                        var poruka = App.Solnevan.ProcitajProuku(odgovor);
                        var error = CheckError(poruka, out var errorMsg);
                        if (error)
                        {
                            // showAlert silences only the error reported in the reply. Echo
                            // failures, empty replies and exceptions still show their alerts.
                            if (showAlert)
                                await page.DisplayAlert("Greška", "Opis: " + errorMsg, "OK");
                            return false;
                        }

                        // Apart from CheckError, the reply body is not inspected.
                        return true;
                    }
                    else
                    {
                        await page.DisplayAlert("Greška: solnevan", "4D Komunikator nije dostupan u ovom trenutku. Provjerite njegov status i pokušajte ponovno.", "OK");
                        App.Solnevan.CloseSocket();
                    }
                }
            }
            catch (Exception ex)
            {
                await page.DisplayAlert("Upozorenje", "Aplikacija nije u mogućnosti provjeriti prava pristupa zbog greške u komunikaciji.\n\n" +
                                                        "Molimo provjerite internet vezu i status 4D Komunikatora te pokušajte ponovno.\n\n" + ex.Message, "OK");
            }
            return false;
        }

        /// <summary>
        /// Requests the settings named in listaPostavki and maps "odgovor.postavke" to Postavke. A
        /// reported error gives null after an alert. A reply without "postavke" gives a new
        /// Postavke with its default values, so callers can tell the two cases apart.
        /// </summary>
        public static async Task<Postavke> ProvjeraWandPostavki(Page page, List<String> listaPostavki)
        {
            try
            {
                bool echoOk = await EchoCheck(page);
                if (echoOk)
                {
                    var porukaProvjeraPostavki = new PorukaPostavke(listaPostavki);
                    var odgovor = await App.Solnevan.PosaljiZahtjev(TypeOfZahtjev.ProvjeraWandPostavki, "", 200, 0, porukaProvjeraPostavki);

                    if (!string.IsNullOrEmpty(odgovor))
                    {
                        var poruka = App.Solnevan.ProcitajProuku(odgovor);

                        var error = CheckError(poruka, out var errorMsg);
                        if (error)
                        {
                            await page.DisplayAlert("Greška", "Opis: " + errorMsg, "OK");
                            return null;
                        }

                        // The dotted path returns null without throwing when "postavke" is absent
                        // under "odgovor".
                        var postavkeJson = poruka.SelectToken("odgovor.postavke");
                        if (postavkeJson == null)
                        {
                            return new Postavke();
                        }
                        return postavkeJson.Value<JObject>().ToObject<Postavke>();
                    }
                    else
                    {
                        await page.DisplayAlert("Greška: solnevan", "4D Komunikator nije dostupan u ovom trenutku. Provjerite njegov status i pokušajte ponovno.", "OK");
                        App.Solnevan.CloseSocket();
                    }
                }
            }
            catch (Exception ex)
            {
                await page.DisplayAlert("Upozorenje", "Aplikacija nije u mogućnosti dohvatiti potrebne postavke zbog greške u komunikaciji.\n\n" +
                    $"Molimo provjerite internet vezu, status 4D Komunikatora te pokušajte ponovno.\n\n{ex.Message}", "OK");
            }
            return null;
        }

        /// <summary>
        /// Sends broj and stavka, unchanged, in a PorukaValidateSerijskiLot. A result comes back
        /// only when the parsed response has Status "OK", ignoring case, and it carries nothing but
        /// Rok. A different status, or no parsed response, returns null without an alert.
        /// </summary>
        public static async Task<SerijskiLotStavke> ProvjeraSerijskiLot(Page page, string broj, object stavka)
        {
            try
            {
                bool echoOk = await EchoCheck(page);
                if (echoOk)
                {
                    var porukaValidate = new PorukaValidateSerijskiLot(broj, stavka);
                    var odgovor = await App.Solnevan.PosaljiZahtjev(TypeOfZahtjev.ProvjeriSerijskeLotove, "", 200, 0, porukaValidate);

                    if (!string.IsNullOrEmpty(odgovor))
                    {
                        var poruka = App.Solnevan.ProcitajProuku(odgovor);

                        var error = CheckError(poruka, out var errorMsg);
                        if (error)
                        {
                            await page.DisplayAlert("Greška", "Opis: " + errorMsg, "OK");
                            return null;
                        }

                        // ValidateSerijskiLotResponse.GetObject reads from the whole JObject; a
                        // null result is treated like a non-OK status.
                        var odg = ValidateSerijskiLotResponse.GetObject(poruka);
                        if (odg != null && string.Equals(odg.Status, "OK", StringComparison.OrdinalIgnoreCase))
                        {
                            var stavkaSerijeLot = new SerijskiLotStavke
                            {
                                Rok = odg.Rok
                            };
                            return stavkaSerijeLot;
                        }
                    }
                    else
                    {
                        // Here the socket is closed before the alert, the reverse of most methods;
                        // both steps still run.
                        App.Solnevan.CloseSocket();
                        await page.DisplayAlert("Greška: solnevan", "4D Komunikator nije dostupan u ovom trenutku. Provjerite njegov status i pokušajte ponovno.", "OK");
                    }
                }
            }
            catch (Exception ex)
            {
                await page.DisplayAlert("Upozorenje", "Aplikacija nije u mogućnosti dohvatiti potrebne postavke zbog greške u komunikaciji.\n\n" +
                    $"Molimo provjerite internet vezu, status 4D Komunikatora te pokušajte ponovno.\n\n{ex.Message}", "OK");
            }
            return null;
        }

        #region Nalozi za slaganje (npr. Warehouse Picking)

        /// <summary>
        /// Lists NalogZaSlaganje entries for the stored AktivnoSkladisteSifra value, which is sent
        /// both as the string argument and inside PorukaDohvatiNalogeZaSlaganje. A missing
        /// "listaNaloga" gives an empty list, while a failed echo, an empty reply or an exception
        /// gives null.
        /// </summary>
        public static async Task<List<NalogZaSlaganje>> DohvatiNalogeZaSlaganje(Page page)
        {
            try
            {
                bool echoOk = await EchoCheck(page);
                if (echoOk)
                {
                    var skladiste = KeyValueHelper.GetValueByKey(TypeOfKey.AktivnoSkladisteSifra);

                    var porukaNalogZaSlaganje = new PorukaDohvatiNalogeZaSlaganje(skladiste);
                    var odgovor = await App.Solnevan.PosaljiZahtjev(TypeOfZahtjev.DohvatiNalogeZaSlaganje, skladiste, 200, 0, porukaNalogZaSlaganje);

                    if (!string.IsNullOrEmpty(odgovor))
                    {
                        var poruka = App.Solnevan.ProcitajProuku(odgovor);
                        // SelectToken lets a missing list become an empty result instead of a null
                        // dereference.
                        var nalogNaSlaganjeToken = poruka["odgovor"].SelectToken("listaNaloga");
                        if (nalogNaSlaganjeToken == null)
                        {
                            return new List<NalogZaSlaganje>();
                        }
                        else
                        {
                            var nalogNaSlaganje = nalogNaSlaganjeToken?.Value<JArray>().ToObject<List<NalogZaSlaganje>>();
                            return nalogNaSlaganje;
                        }
                    }
                    else
                    {
                        await page.DisplayAlert("Greška: solnevan", "4D Komunikator nije dostupan u ovom trenutku. Provjerite njegov status i pokušajte ponovno.", "OK");
                        App.Solnevan.CloseSocket();
                    }
                }
            }
            catch (Exception ex)
            {
                await page.DisplayAlert("Upozorenje", "Aplikacija nije u mogućnosti dohvatiti naloge za slaganje zbog greške u komunikaciji.\n\n" +
                                                        $"Molimo provjerite internet vezu, status 4D Komunikatora te pokušajte ponovno.\n\n{ex.Message}", "OK");
            }
            return null;
        }

        /// <summary>
        /// Sends the chosen entries in one request and merges each returned entry into the matching
        /// input object by NalogId through UskladiStavkeIStatus, changing the caller's objects in
        /// place. Entries whose Status is not exactly "OK" afterwards are listed in one alert,
        /// released through OslobodiNalogeZaSlaganje and dropped from the returned list. A reply
        /// without "nalozi" returns null with no alert.
        /// </summary>
        public static async Task<List<NalogZaSlaganje>> PreuzmiNalogeZaSlaganjeIDohvatiStavke(Page page, List<NalogZaSlaganje> listaNaloga)
        {
            try
            {
                bool echoOk = await EchoCheck(page);
                if (echoOk)
                {
                    var porukaNalogZaSlaganje = new PorukaPreuzmiNalogeZaSlaganjeIDohvatiStavke(listaNaloga);
                    var odgovor = await App.Solnevan.PosaljiZahtjev(TypeOfZahtjev.PreuzmiNalogeZaSlaganjeIDohvatiStavke, "", 200, 0, porukaNalogZaSlaganje);

                    if (!string.IsNullOrEmpty(odgovor))
                    {
                        var poruka = App.Solnevan.ProcitajProuku(odgovor);
                        var nalogNaSlaganjeToken = poruka["odgovor"].SelectToken("nalozi");
                        if (nalogNaSlaganjeToken != null)
                        {
                            var nalogi = nalogNaSlaganjeToken?.Value<JArray>().ToObject<List<NalogZaSlaganje>>();
                            // Returned entries with no matching NalogId in listaNaloga are
                            // skipped.
                            foreach (var nn in nalogi)
                            {
                                var ns = listaNaloga.FirstOrDefault(n => n.NalogId == nn.NalogId);
                                if (ns != null)
                                {
                                    ns.UskladiStavkeIStatus(nn);
                                }
                            }
                            // This comparison is ordinal and case-sensitive, so a Status of "ok"
                            // counts as rejected here. Entries the reply did not mention keep
                            // whatever Status they had before the call.
                            var naloziGreska = listaNaloga.FindAll(n => n.Status != "OK");

                            if (naloziGreska.Any())
                            {
                                // Each rejected entry becomes a line "Broj. PartnerNaziv - Datum"
                                // followed by an extra line break.
                                await page.DisplayAlert("Upozorenje", "Sljedeće naloge trenutno nije moguće preuzeti:\n\n" + String.Join("\n", naloziGreska.Select(n => $"{n.Broj}. {n.PartnerNaziv} - {n.Datum}\n")), "OK");
                                // The release runs its own echo check and request. Its return
                                // value is ignored, but it can show further alerts, one per entry.
                                await OslobodiNalogeZaSlaganje(page, naloziGreska);

                                // Builds a new list without the rejected entries; the list passed
                                // in keeps its length, though its objects were updated.
                                listaNaloga = listaNaloga.Where(n => !naloziGreska.Contains(n)).ToList();
                            }

                            return listaNaloga;
                        }
                    }
                    else
                    {
                        await page.DisplayAlert("Greška: solnevan", "4D Komunikator nije dostupan u ovom trenutku. Provjerite njegov status i pokušajte ponovno.", "OK");
                        App.Solnevan.CloseSocket();
                    }
                }
            }
            catch (Exception ex)
            {
                await page.DisplayAlert("Upozorenje", "Aplikacija nije u mogućnosti dohvatiti stavke naloga za slaganje zbog greške u komunikaciji.\n\n" +
                                                        $"Molimo provjerite internet vezu, status 4D Komunikatora te pokušajte ponovno.\n\n{ex}", "OK");
            }
            return null;
        }

        /// <summary>
        /// Releases the given entries in one request, copies each returned Status onto the input
        /// entry with the same NalogId, and alerts once per entry whose Status is not "OK",
        /// ignoring case. It returns the same list object it received, or null on a failed echo, an
        /// empty reply, a missing "nalozi" or an exception.
        /// </summary>
        public static async Task<List<NalogZaSlaganje>> OslobodiNalogeZaSlaganje(Page page, List<NalogZaSlaganje> listaNaloga)
        {
            try
            {
                bool echoOk = await EchoCheck(page);
                if (echoOk)
                {
                    var porukaNalogZaSlaganje = new PorukaOslobodiNalogeZaSlaganje(listaNaloga);
                    var odgovor = await App.Solnevan.PosaljiZahtjev(TypeOfZahtjev.OslobodiNalogeZaSlaganje, "", 200, 0, porukaNalogZaSlaganje);

                    if (!string.IsNullOrEmpty(odgovor))
                    {
                        var poruka = App.Solnevan.ProcitajProuku(odgovor);
                        var nalogNaSlaganjeToken = poruka["odgovor"].SelectToken("nalozi");
                        if (nalogNaSlaganjeToken != null)
                        {
                            var nalogi = nalogNaSlaganjeToken?.Value<JArray>().ToObject<List<NalogZaSlaganje>>();
                            foreach (var nn in nalogi)
                            {
                                var nalog = listaNaloga.FirstOrDefault(n => n.NalogId == nn.NalogId);
                                if (nalog != null)
                                {
                                    // Only Status is copied; the other fields of the input entries
                                    // stay as they were.
                                    nalog.Status = nn.Status;
                                }
                                if (!string.Equals(nalog.Status, "OK", StringComparison.OrdinalIgnoreCase))
                                {
                                    await page.DisplayAlert("Upozorenje", "Došlo je do greške prilikom oslobađanja naloga za slaganje.\n\n" +
                                        $"Nalog: {nalog.Broj}\nPartner: {nalog.PartnerNaziv}\nDatum: {nalog.Datum}\nSkladište: {nalog.SkladisteSifra}\n\n" +
                                        $"Opis: {nalog.Status}", "OK");
                                }
                            }

                            return listaNaloga;
                        }
                    }
                    else
                    {
                        await page.DisplayAlert("Greška: solnevan", "4D Komunikator nije dostupan u ovom trenutku. Provjerite njegov status i pokušajte ponovno.", "OK");
                        App.Solnevan.CloseSocket();
                    }
                }
            }
            catch (Exception ex)
            {
                await page.DisplayAlert("Upozorenje", "Aplikacija nije u mogućnosti osloboditi naloge za slaganje zbog greške u komunikaciji.\n\n" +
                                                        $"Molimo provjerite internet vezu, status 4D Komunikatora te pokušajte ponovno.\n\n{ex.Message}", "OK");
            }
            return null;
        }

        /// <summary>
        /// Same shape as DohvatiNalogeZaSlaganje, but with the UcitajNalogeZaSlaganjeZaKorisnika
        /// request and the "nalozi" key. A missing key gives an empty list, and failures give null.
        /// </summary>
        public static async Task<List<NalogZaSlaganje>> UcitajNalogeZaSlaganjeZaKorisnika(Page page)
        {
            try
            {
                bool echoOk = await EchoCheck(page);
                if (echoOk)
                {
                    var skladiste = KeyValueHelper.GetValueByKey(TypeOfKey.AktivnoSkladisteSifra);
                    var porukaNalogZaSlaganje = new PorukaUcitajNalogeZaSlaganjeZaKorisnika(skladiste);
                    var odgovor = await App.Solnevan.PosaljiZahtjev(TypeOfZahtjev.UcitajNalogeZaSlaganjeZaKorisnika, skladiste, 200, 0, porukaNalogZaSlaganje);

                    if (!string.IsNullOrEmpty(odgovor))
                    {
                        var poruka = App.Solnevan.ProcitajProuku(odgovor);
                        var nalogNaSlaganjeToken = poruka["odgovor"].SelectToken("nalozi");
                        if (nalogNaSlaganjeToken == null)
                        {
                            return new List<NalogZaSlaganje>();
                        }
                        else
                        {
                            var nalogNaSlaganje = nalogNaSlaganjeToken?.Value<JArray>().ToObject<List<NalogZaSlaganje>>();
                            return nalogNaSlaganje;
                        }
                    }
                    else
                    {
                        await page.DisplayAlert("Greška: solnevan", "4D Komunikator nije dostupan u ovom trenutku. Provjerite njegov status i pokušajte ponovno.", "OK");
                        App.Solnevan.CloseSocket();
                    }
                }
            }
            catch (Exception ex)
            {
                await page.DisplayAlert("Upozorenje", "Aplikacija nije u mogućnosti dohvatiti naloge za slaganje zbog greške u komunikaciji.\n\n" +
                                                        $"Molimo provjerite internet vezu, status 4D Komunikatora te pokušajte ponovno.\n\n{ex.Message}", "OK");
            }
            return null;
        }

        /// <summary>
        /// Converts nalog with NalogZaSlaganjeStavkeJson.DohvatiListu and sends the result. It
        /// returns true only when CheckError passes and "status" equals "OK", ignoring case. Any
        /// other status shows an alert with extension appended to the first sentence, and a missing
        /// status returns false silently.
        /// </summary>
        public static async Task<bool> SpremiSlozeneKolicineNalogaZaSlaganje(Page page, NalogZaSlaganje nalog, string extension = null)
        {
            try
            {
                bool echoOk = await EchoCheck(page);
                if (echoOk)
                {
                    var stavkeZaSlaganjeJson = NalogZaSlaganjeStavkeJson.DohvatiListu(nalog);
                    var porukaSpremiSlozeneKolicineNalogaZaSlaganje = new PorukaSpremiSlozeneKolicineNalogaZaSlaganje(stavkeZaSlaganjeJson);
                    var odgovor = await App.Solnevan.PosaljiZahtjev(TypeOfZahtjev.SpremiSlozeneKolicineNalogaZaSlaganje, "", 200, 0, porukaSpremiSlozeneKolicineNalogaZaSlaganje);

                    if (!string.IsNullOrEmpty(odgovor))
                    {
                        var poruka = App.Solnevan.ProcitajProuku(odgovor);

                        var error = CheckError(poruka, out var errorMsg);
                        if (error)
                        {
                            await page.DisplayAlert("Greška", "Opis: " + errorMsg, "OK");
                            return false;
                        }

                        // CheckError has already rejected a missing "odgovor", so the
                        // null-conditional only guards the status lookup itself.
                        var status = poruka["odgovor"]?.SelectToken("status");
                        if (status != null)
                        {
                            var statusValue = status.ToString();
                            if (string.Equals(statusValue, "OK", StringComparison.OrdinalIgnoreCase))
                            {
                                // The toast is queued on the main thread and not awaited, so true
                                // is returned without waiting for it to appear.
                                Device.BeginInvokeOnMainThread(() => DependencyService.Get<IMessage>().ShortAlert("Složene količine su uspješno poslane."));
                                return true;
                            }
                            else
                            {
                                // A null extension interpolates as nothing, so the text reads as
                                // it would without the parameter.
                                await page.DisplayAlert("Greška", $"Došlo je do greške prilikom slanja složenih količina.{extension}\n\nOpis: {status}", "OK");
                            }
                        }
                    }
                    else
                    {
                        await page.DisplayAlert("Greška: solnevan", "4D Komunikator nije dostupan u ovom trenutku. Provjerite njegov status i pokušajte ponovno.", "OK");
                        App.Solnevan.CloseSocket();
                    }
                }
            }
            catch (Exception ex)
            {
                await page.DisplayAlert("Upozorenje", "Aplikacija nije u mogućnosti spremiti složene količine naloga za slaganje zbog greške u komunikaciji.\n\n" +
                                                        $"Molimo provjerite internet vezu, status 4D Komunikatora te pokušajte ponovno.\n\n{ex.Message}", "OK");
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Requests DohvatStanjaKonta with the string argument "1" and no message body, and builds
        /// StanjeRacuna from the whole reply. The result is returned only when its Konta list is
        /// non-null and non-empty; an empty list shows a note and gives null. With no try/catch
        /// here, exceptions from the request or the constructor reach the caller.
        /// </summary>
        public static async Task<StanjeRacuna> DohvatStanjaRacuna(Page page)
        {
            var echoOk = await EchoCheck(page);
            if (echoOk)
            {
                var odgovor = await App.Solnevan.PosaljiZahtjev(TypeOfZahtjev.DohvatStanjaKonta, "1", 200);
                if (!string.IsNullOrEmpty(odgovor))
                {
                    var poruka = App.Solnevan.ProcitajProuku(odgovor);

                    var error = CheckError(poruka, out var errorMsg);
                    if (error)
                    {
                        await page.DisplayAlert("Greška", "Opis: " + errorMsg, "OK");
                        return null;
                    }

                    var stanje = new StanjeRacuna(poruka);
                    if (stanje.Konta != null && stanje.Konta.Any())
                    {
                        return stanje;
                    }
                    else
                    {
                        await page.DisplayAlert("Napomena", "Stanja žiro računa nisu postavljena u statistikama 4D Wanda.", "OK");
                    }
                }
                else
                {
                    // The socket is closed before the alert, and the method then returns null.
                    App.Solnevan.CloseSocket();
                    await page.DisplayAlert("Greška: solnevan", "4D Komunikator nije dostupan u ovom trenutku. Provjerite njegov status i pokušajte ponovno.", "OK");
                }
            }
            return null;
        }

        /// <summary>
        /// Sends the Info action of PorukaGetIOS for reportType and konto, and returns
        /// "odgovor.info" as InfoDto or null. There is no empty-reply check and no try/catch.
        /// Whatever PosaljiZahtjev returns goes to ProcitajProuku, and CheckError turns a null
        /// parse result into an error alert.
        /// </summary>
        public static async Task<InfoDto> GetReportInfo(Page page, TypeOfReport reportType, string konto)
        {
            // Progress text is set only on a ManagerPage or an IOSPage; other pages show none.
            if (page is ManagerPage pm)
                pm.SetAIText("Dohvaćam informacije...");
            else if (page is IOSPage pi)
                pi.SetAIText("Dohvaćam informacije...");
            // The short delay yields to the UI loop so the progress text can be drawn before the
            // exchange starts.
            await Task.Delay(10);
            var echoOk = await EchoCheck(page);
            if (echoOk)
            {
                PorukaGetIOS porukaIosInfo = new PorukaGetIOS(reportType, TypeOfAkcija.Info, konto);
                var odgovor = await App.Solnevan.PosaljiZahtjev(TypeOfZahtjev.DohvatIOS, "1", 100, 0, porukaIosInfo);

                var poruka = App.Solnevan.ProcitajProuku(odgovor);
                var error = CheckError(poruka, out var errorMsg);
                // An error alerts and then falls through to return null.
                if (error)
                {
                    await page.DisplayAlert("Greška", "Opis: " + errorMsg, "OK");
                }
                else if (poruka["odgovor"] != null && poruka["odgovor"]["info"] != null)
                    return poruka["odgovor"]["info"].ToObject<InfoDto>();
            }
            return null;
        }

        /// <summary>
        /// Starts report generation with a Generiranje request. When that reply is non-empty, the
        /// method polls GetReportInfo until the InfoDto differs from oldInfo, then parses the
        /// report from the generation reply through GetReportIOS. No echo check precedes the
        /// generation request, and oldInfo must be non-null because IsEqual is called on it.
        /// </summary>
        public static async Task<ReportIOS> GenerateReportIOS(Page page, TypeOfReport reportType, string konto, InfoDto oldInfo)
        {
            if (page is ManagerPage pm)
                pm.SetAIText("Generiram podatke...");
            else if (page is IOSPage pi)
                pi.SetAIText("Generiram podatke...");
            await Task.Delay(10);
            PorukaGetIOS porukaIosGenerate = new PorukaGetIOS(reportType, TypeOfAkcija.Generiranje, konto);
            var request = await App.Solnevan.PosaljiZahtjev(TypeOfZahtjev.DohvatIOS, "2", 100, 0, porukaIosGenerate);
            if (!string.IsNullOrEmpty(request))
            {
                // At most 30 polls spaced 512 ms apart cap the wait near 30 × 512 = 15,360 ms,
                // plus each round trip. When the cap is reached, the report is parsed anyway.
                for (var i = 0; i < 30; i++)
                {
                    // Each poll repeats the echo check and progress text of GetReportInfo and may
                    // show its alerts. A null infoDto is handed to IsEqual as it is.
                    var infoDto = await GetReportInfo(page, reportType, konto);
                    if (!oldInfo.IsEqual(infoDto))
                        break;
                    
                    await Task.Delay(512);
                }
                // The generation reply becomes the payload, so GetReportIOS skips its own Dohvat
                // request and parses that reply instead.
                return await GetReportIOS(page, reportType, konto, request);
            }
            return null;
        }

        /// <summary>
        /// Parses a ReportIOS from payload, or from a fresh Dohvat request when payload is blank
        /// and the echo check passes. "odgovor" must carry both "encryptedPayload" and "info", and
        /// the built report must have non-null Statistika and Naslovi. Each missing piece shows its
        /// own note and gives null.
        /// </summary>
        public static async Task<ReportIOS> GetReportIOS(Page page, TypeOfReport reportType, string konto, string payload = "")
        {
            if (page is ManagerPage pm)
                pm.SetAIText("Dohvaćam podatke...");
            else if (page is IOSPage pi)
                pi.SetAIText("Dohvaćam podatke...");
            await Task.Delay(10);
            // Short-circuit evaluation runs EchoCheck only when payload is blank. After a failed
            // echo, payload stays blank and is still handed to ProcitajProuku.
            if (string.IsNullOrWhiteSpace(payload) && await EchoCheck(page))
            {
                PorukaGetIOS porukaIosGet = new PorukaGetIOS(reportType, TypeOfAkcija.Dohvat, konto);
                payload = await App.Solnevan.PosaljiZahtjev(TypeOfZahtjev.DohvatIOS, "3", 200, 0, porukaIosGet);
            }

            var jObj = App.Solnevan.ProcitajProuku(payload);
            // The null-conditional keeps a null parse result from throwing; a null jObj and a
            // missing "odgovor" both lead to the connection alert.
            var odgovor = jObj?["odgovor"];

            if (jObj != null && odgovor != null)
            {
                if (odgovor["encryptedPayload"] != null && odgovor["info"] != null)
                {
                    // The report is built from the "odgovor" token and reportType, and is returned
                    // only if its Statistika and Naslovi are both non-null.
                    var report = new ReportIOS(odgovor, reportType);
                    if (report.Statistika != null && report.Naslovi != null)
                    {
                        return report;
                    }
                    else
                    {
                        await page.DisplayAlert("Napomena", "Statistika nije postavljena.", "OK");
                    }
                }
                else
                {
                    await page.DisplayAlert("Napomena", "Statistika nije generirana.", "OK");
                }
            }
            else
            {
                await page.DisplayAlert("Upozorenje", "Došlo je do greške u vezi.\n" +
                    "Molimo provjerite internet vezu i pokušajte ponovno.", "OK");
            }
            return null;
        }

        /// <summary>
        /// Sends DohvatListeKonta with the string argument "1" and a PorukaEmpty body, and maps the
        /// whole "odgovor" object to KontaManager. It returns null after an error alert, a failed
        /// echo or an empty reply. With no try/catch here, conversion exceptions reach the caller.
        /// </summary>
        public static async Task<KontaManager> GetKontaManager(Page page)
        {
            if (page is ManagerPage pm)
                pm.SetAIText("Dohvaćam konta...");
            else if (page is IOSPage pi)
                pi.SetAIText("Dohvaćam konta...");
            await Task.Delay(10);
            var echoOk = await EchoCheck(page);
            if (echoOk)
            {
                var porukaProvjeraPrava = new PorukaEmpty();
                var odgovor = await App.Solnevan.PosaljiZahtjev(TypeOfZahtjev.DohvatListeKonta, "1", 200, 0, porukaProvjeraPrava);
                if (!string.IsNullOrEmpty(odgovor))
                {
                    var poruka = App.Solnevan.ProcitajProuku(odgovor);

                    var error = CheckError(poruka, out var errorMsg);
                    if (error)
                    {
                        await page.DisplayAlert("Greška", "Opis: " + errorMsg, "OK");
                        return null;
                    }

                    var kontoToken = poruka["odgovor"];
                    // The whole "odgovor" token is converted, so KontaManager receives every field
                    // the reply carries at that level.
                    var kontaList = kontoToken?.Value<JObject>().ToObject<KontaManager>();
                    if (kontaList != null)
                    {
                        return kontaList;
                    }
                }
                else
                {
                    App.Solnevan.CloseSocket();
                    await page.DisplayAlert("Greška: solnevan", "4D Komunikator nije dostupan u ovom trenutku. Provjerite njegov status i pokušajte ponovno.", "OK");
                }
            }
            return null;
        }

        #region Pripreme primki
        /// <summary>
        /// Lists PripremaPrimke entries for the value stored under PRP_AktivnoSkladisteSifra, a key
        /// separate from the AktivnoSkladisteSifra used by the NalogZaSlaganje methods. A missing
        /// "listaprp" gives an empty list, and failures give null.
        /// </summary>
        public static async Task<List<PripremaPrimke>> DohvatiSlobodnePRP(Page page)
        {
            try
            {
                bool echoOk = await EchoCheck(page);
                if (echoOk)
                {
                    var skladiste = KeyValueHelper.GetValueByKey(TypeOfKey.PRP_AktivnoSkladisteSifra);
                    var porukaDohvatPRP = new PorukaDohvatiPRP(skladiste);
                    var odgovor = await App.Solnevan.PosaljiZahtjev(TypeOfZahtjev.DohvatPRP, skladiste, 200, 0, porukaDohvatPRP);

                    if (!string.IsNullOrEmpty(odgovor))
                    {
                        var poruka = App.Solnevan.ProcitajProuku(odgovor);
                        var pripremaPrimkeToken = poruka["odgovor"].SelectToken("listaprp");
                        if (pripremaPrimkeToken == null)
                        {
                            return new List<PripremaPrimke>();
                        }
                        else
                        {
                            var pripremaPrimke = pripremaPrimkeToken?.Value<JArray>().ToObject<List<PripremaPrimke>>();
                            return pripremaPrimke;
                        }
                    }
                    else
                    {
                        await page.DisplayAlert("Greška: solnevan", "4D Komunikator nije dostupan u ovom trenutku. Provjerite njegov status i pokušajte ponovno.", "OK");
                        App.Solnevan.CloseSocket();
                    }
                }
            }
            catch (Exception ex)
            {
                await page.DisplayAlert("Upozorenje", "Aplikacija nije u mogućnosti dohvatiti pripreme primke zbog greške u komunikaciji.\n\n" +
                                                        $"Molimo provjerite internet vezu, status 4D Komunikatora te pokušajte ponovno.\n\n{ex.Message}", "OK");
            }
            return null;
        }

        /// <summary>
        /// Same pickup pattern as PreuzmiNalogeZaSlaganjeIDohvatiStavke, applied to PripremaPrimke.
        /// Returned entries are merged by PrpId through UskladiZaglavljeIStavke. Entries whose
        /// Status is not exactly "OK" are reported, released through OslobodiPRP and dropped from
        /// the returned list. A reply without "listaprp" returns null with no alert.
        /// </summary>
        public static async Task<List<PripremaPrimke>> PreuzmiPRPIDohvatiStavke(Page page, List<PripremaPrimke> prpInputList)
        {
            try
            {
                bool echoOk = await EchoCheck(page);
                if (echoOk)
                {
                    var porukaListaPrp = new PorukaListaPrpId(prpInputList);
                    var odgovor = await App.Solnevan.PosaljiZahtjev(TypeOfZahtjev.PreuzmiPRPIDohvatiStavke, "", 200, 0, porukaListaPrp);

                    if (!string.IsNullOrEmpty(odgovor))
                    {
                        var poruka = App.Solnevan.ProcitajProuku(odgovor);
                        var prpDownloadedToken = poruka["odgovor"].SelectToken("listaprp");
                        if (prpDownloadedToken != null)
                        {
                            var listaPrpDownloaded = prpDownloadedToken?.Value<JArray>().ToObject<List<PripremaPrimke>>();
                            foreach (var prpd in listaPrpDownloaded)
                            {
                                var prp = prpInputList.FirstOrDefault(p => p.PrpId == prpd.PrpId);
                                // The null-conditional skips returned entries that match no input
                                // PrpId.
                                prp?.UskladiZaglavljeIStavke(prpd);
                            }

                            // Ordinal, case-sensitive check. Entries the reply did not mention
                            // keep their earlier Status and are judged by it.
                            var prpGreska = prpInputList.FindAll(n => n.Status != "OK");
                            if (prpGreska.Any())
                            {
                                // Unlike the NalogZaSlaganje alert, each line here also shows the
                                // entry's Status text.
                                await page.DisplayAlert("Upozorenje", "Sljedeće pripreme primki trenutno nije moguće preuzeti:\n\n" + String.Join("\n", prpGreska.Select(n => $"{n.Broj}. {n.PartnerNaziv} - {n.Datum}\n{n.Status}")), "OK");
                                // The return value of the release is ignored; it may show its own
                                // alerts, one per entry.
                                await OslobodiPRP(page, prpGreska);

                                // Creates a new list, so the list passed in keeps its length while
                                // its objects carry the merged data.
                                prpInputList = prpInputList.Where(p => !prpGreska.Contains(p)).ToList();
                            }

                            return prpInputList;
                        }
                    }
                    else
                    {
                        await page.DisplayAlert("Greška: solnevan", "4D Komunikator nije dostupan u ovom trenutku. Provjerite njegov status i pokušajte ponovno.", "OK");
                        App.Solnevan.CloseSocket();
                    }
                }
            }
            catch (Exception ex)
            {
                await page.DisplayAlert("Upozorenje", "Aplikacija nije u mogućnosti dohvatiti stavke priprema primki zbog greške u komunikaciji.\n\n" +
                                                        $"Molimo provjerite internet vezu, status 4D Komunikatora te pokušajte ponovno.\n\n{ex}", "OK");
            }
            return null;
        }

        /// <summary>
        /// Release counterpart for PripremaPrimke. One OslobodiPRP request carries the PrpId list,
        /// Status is copied back by PrpId, and each entry that is not "OK", ignoring case, gets its
        /// own alert. The method returns the same list object it received, or null on any failure
        /// or a missing "listaprp".
        /// </summary>
        public static async Task<List<PripremaPrimke>> OslobodiPRP(Page page, List<PripremaPrimke> prpInputList)
        {
            try
            {
                bool echoOk = await EchoCheck(page);
                if (echoOk)
                {
                    var porukaListaPrp = new PorukaListaPrpId(prpInputList);
                    var odgovor = await App.Solnevan.PosaljiZahtjev(TypeOfZahtjev.OslobodiPRP, "", 200, 0, porukaListaPrp);

                    if (!string.IsNullOrEmpty(odgovor))
                    {
                        var poruka = App.Solnevan.ProcitajProuku(odgovor);
                        var prpDownloadedToken = poruka["odgovor"].SelectToken("listaprp");
                        if (prpDownloadedToken != null)
                        {
                            var listaPrpDownloaded = prpDownloadedToken?.Value<JArray>().ToObject<List<PripremaPrimke>>();
                            foreach (var prpd in listaPrpDownloaded)
                            {
                                var prp = prpInputList.FirstOrDefault(p => p.PrpId == prpd.PrpId);
                                if (prp != null)
                                {
                                    // Only Status is copied back; the header and stavke of the
                                    // input entry are left as they were.
                                    prp.Status = prpd.Status;
                                }
                                if (!string.Equals(prp.Status, "OK", StringComparison.OrdinalIgnoreCase))
                                {
                                    await page.DisplayAlert("Upozorenje", "Došlo je do greške prilikom oslobađanja pripreme primke.\n\n" +
                                        $"Broj: {prp.Broj}\nPartner: {prp.PartnerNaziv}\nDatum: {prp.Datum}\nSkladište: {prp.SkladisteSifra}\n\n" +
                                        $"Opis: {prp.Status}", "OK");
                                }
                            }
                            return prpInputList;
                        }
                    }
                    else
                    {
                        await page.DisplayAlert("Greška: solnevan", "4D Komunikator nije dostupan u ovom trenutku. Provjerite njegov status i pokušajte ponovno.", "OK");
                        App.Solnevan.CloseSocket();
                    }
                }
            }
            catch (Exception ex)
            {
                await page.DisplayAlert("Upozorenje", "Aplikacija nije u mogućnosti osloboditi pripremu primke zbog greške u komunikaciji.\n\n" +
                                                        $"Molimo provjerite internet vezu, status 4D Komunikatora te pokušajte ponovno.\n\n{ex.Message}", "OK");
            }
            return null;
        }

        /// <summary>
        /// Uses the same body as DohvatiSlobodnePRP, a PorukaDohvatiPRP with the
        /// PRP_AktivnoSkladisteSifra value; only the UcitajMojePRP request type differs. A missing
        /// "listaprp" gives an empty list, and failures give null.
        /// </summary>
        public static async Task<List<PripremaPrimke>> UcitajMojePRP(Page page)
        {
            try
            {
                bool echoOk = await EchoCheck(page);
                if (echoOk)
                {
                    var skladiste = KeyValueHelper.GetValueByKey(TypeOfKey.PRP_AktivnoSkladisteSifra);
                    var porukaUcitajMojePRP = new PorukaDohvatiPRP(skladiste);
                    var odgovor = await App.Solnevan.PosaljiZahtjev(TypeOfZahtjev.UcitajMojePRP, skladiste, 200, 0, porukaUcitajMojePRP);

                    if (!string.IsNullOrEmpty(odgovor))
                    {
                        var poruka = App.Solnevan.ProcitajProuku(odgovor);
                        var pripremaPrimkeToken = poruka["odgovor"].SelectToken("listaprp");
                        if (pripremaPrimkeToken == null)
                        {
                            return new List<PripremaPrimke>();
                        }
                        else
                        {
                            var pripremaPrimke = pripremaPrimkeToken?.Value<JArray>().ToObject<List<PripremaPrimke>>();
                            return pripremaPrimke;
                        }
                    }
                    else
                    {
                        await page.DisplayAlert("Greška: solnevan", "4D Komunikator nije dostupan u ovom trenutku. Provjerite njegov status i pokušajte ponovno.", "OK");
                        App.Solnevan.CloseSocket();
                    }
                }
            }
            catch (Exception ex)
            {
                await page.DisplayAlert("Upozorenje", "Aplikacija nije u mogućnosti dohvatiti pripreme primki zbog greške u komunikaciji.\n\n" +
                                                        $"Molimo provjerite internet vezu, status 4D Komunikatora te pokušajte ponovno.\n\n{ex.Message}", "OK");
            }
            return null;
        }

        /// <summary>
        /// Sends prp in a PorukaPosaljiPRP with the AzurirajPRP request type. It returns true only
        /// when CheckError passes and "status" is "OK" ignoring case, and then queues a short toast
        /// on the main thread without awaiting it. A different status alerts and gives false, and a
        /// missing status gives false silently.
        /// </summary>
        public static async Task<bool> PosaljiPRP(Page page, PripremaPrimke prp)
        {
            try
            {
                bool echoOk = await EchoCheck(page);
                if (echoOk)
                {
                    var porukaPosaljiPRP = new PorukaPosaljiPRP(prp);
                    var odgovor = await App.Solnevan.PosaljiZahtjev(TypeOfZahtjev.AzurirajPRP, "", 200, 0, porukaPosaljiPRP);

                    if (!string.IsNullOrEmpty(odgovor))
                    {
                        var poruka = App.Solnevan.ProcitajProuku(odgovor);

                        var error = CheckError(poruka, out var errorMsg);
                        if (error)
                        {
                            await page.DisplayAlert("Greška", "Opis: " + errorMsg, "OK");
                            return false;
                        }

                        var status = poruka["odgovor"]?.SelectToken("status");
                        if (status != null)
                        {
                            var statusValue = status.ToString();
                            if (string.Equals(statusValue, "OK", StringComparison.OrdinalIgnoreCase))
                            {
                                Device.BeginInvokeOnMainThread(() => DependencyService.Get<IMessage>().ShortAlert("Priprema primke je uspješno poslana."));
                                return true;
                            }
                            else
                            {
                                // The raw status token is shown as the description.
                                await page.DisplayAlert("Greška", $"Došlo je do greške prilikom slanja količina.\n\nOpis: {status}", "OK");
                            }
                        }
                    }
                    else
                    {
                        await page.DisplayAlert("Greška: solnevan", "4D Komunikator nije dostupan u ovom trenutku. Provjerite njegov status i pokušajte ponovno.", "OK");
                        App.Solnevan.CloseSocket();
                    }
                }
            }
            catch (Exception ex)
            {
                await page.DisplayAlert("Upozorenje", "Aplikacija nije u mogućnosti poslati količine pripreme primke zbog greške u komunikaciji.\n\n" +
                                                        $"Molimo provjerite internet vezu, status 4D Komunikatora te pokušajte ponovno.\n\n{ex.Message}", "OK");
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Sends partnerQueryDto itself as the message body and returns the "listapartnera" array
        /// as PartnerDto objects. A missing list returns null with no alert, the same value
        /// returned after errors, so an empty search can only be told apart from a failure when the
        /// reply contains an empty array.
        /// </summary>
        public static async Task<List<PartnerDto>> PartnerQuery(Page page, PartnerQueryDto partnerQueryDto)
        {
            try
            {
                bool echoOk = await EchoCheck(page);
                if (echoOk)
                {
                    var odgovor = await App.Solnevan.PosaljiZahtjev(TypeOfZahtjev.PretragaPartnera, "", 200, 0, partnerQueryDto);
                    if (!string.IsNullOrEmpty(odgovor))
                    {
                        var poruka = App.Solnevan.ProcitajProuku(odgovor);

                        var error = CheckError(poruka, out var errorMsg);
                        if (error)
                        {
                            await page.DisplayAlert("Greška", "Opis: " + errorMsg, "OK");
                            return null;
                        }

                        var partnerToken = poruka["odgovor"].SelectToken("listapartnera");
                        if (partnerToken != null)
                        {
                            var partneri = partnerToken?.Value<JArray>().ToObject<List<PartnerDto>>();
                            return partneri;
                        }
                    }
                    else
                    {
                        App.Solnevan.CloseSocket();
                        await page.DisplayAlert("Greška: solnevan", "4D Komunikator nije dostupan u ovom trenutku. Provjerite njegov status i pokušajte ponovno.", "OK");
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                await page.DisplayAlert("Upozorenje", "Aplikacija nije u mogućnosti dohvatiti partnere zbog greške u komunikaciji.\n\n" +
                                                        $"Molimo provjerite internet vezu, status 4D Komunikatora te pokušajte ponovno.\n\n{ex.Message}", "OK");
                return null;
            }
        }

        /// <summary>
        /// Generic sender in which the caller chooses both the request type and the body. It
        /// returns true when CheckError passes and "odgovor.status" is "OK", ignoring case; a
        /// non-blank "odgovor.statustext" is first shown in a note. A non-OK status alerts with
        /// both values and gives false. A missing status gives false without an alert.
        /// </summary>
        public static async Task<bool> PosaljiDokument(Page page, TypeOfZahtjev zahtjev, object dokument)
        {
            try
            {
                bool echoOk = await EchoCheck(page);
                if (echoOk)
                {
                    var odgovor = await App.Solnevan.PosaljiZahtjev(zahtjev, "", 200, 0, dokument);
                    if (!string.IsNullOrEmpty(odgovor))
                    {
                        var poruka = App.Solnevan.ProcitajProuku(odgovor);
                        var error = CheckError(poruka, out var errorMsg);
                        if (error)
                        {
                            await page.DisplayAlert("Greška", "Opis: " + errorMsg, "OK");
                            return false;
                        }

                        var status = poruka.SelectToken("odgovor.status");
                        if (status != null)
                        {
                            var statusValue = status.ToString();
                            // statustext is optional. A missing token gives null, which prints as
                            // an empty description in both alerts.
                            string statusTxt = poruka.SelectToken("odgovor.statustext")?.ToString();
                            if (string.Equals(statusValue, "OK", StringComparison.OrdinalIgnoreCase))
                            {
                                // A successful send with statustext still returns true; the note
                                // is informational only.
                                if (!string.IsNullOrWhiteSpace(statusTxt))
                                    await page.DisplayAlert("Napomena", $"Dokument je uspješno poslan u 4D Wand. Molimo obratite pažnju na opis statusa." +
                                                                        $"\n\nStatus:{statusValue}\nOpis: {statusTxt}", "OK");
                                return true;
                            }
                            else
                            {
                                await page.DisplayAlert("Upozorenje", $"Došlo je do greške prilikom slanja količina." +
                                                                    $"\n\nStatus:{statusValue}\nOpis: {statusTxt}", "OK");
                            }
                        }
                    }
                    else
                    {
                        await page.DisplayAlert("Greška: solnevan", "4D Komunikator nije dostupan u ovom trenutku. Provjerite njegov status i pokušajte ponovno.", "OK");
                        App.Solnevan.CloseSocket();
                    }
                }
            }
            catch (Exception ex)
            {
                await page.DisplayAlert("Upozorenje", "Aplikacija nije u mogućnosti poslati dokument zbog greške u komunikaciji.\n\n" +
                                                        $"Molimo provjerite internet vezu, status 4D Komunikatora te pokušajte ponovno.\n\n{ex.Message}", "OK");
            }
            return false;
        }

        /// <summary>
        /// Requests POS_Promet with no body and maps the whole "odgovor" to DnevniPrometiPOSDto.
        /// Once CheckError passes, "odgovor" is present, so null comes only from a failed echo, an
        /// error, an empty reply or an exception.
        /// </summary>
        public static async Task<DnevniPrometiPOSDto> GetPrometPOS(Page page)
        {
            try
            {
                bool echoOk = await EchoCheck(page);
                if (echoOk)
                {
                    var odgovor = await App.Solnevan.PosaljiZahtjev(TypeOfZahtjev.POS_Promet, "", 200, 0, null);
                    if (!string.IsNullOrEmpty(odgovor))
                    {
                        var poruka = App.Solnevan.ProcitajProuku(odgovor);

                        var error = CheckError(poruka, out var errorMsg);
                        if (error)
                        {
                            await page.DisplayAlert("Greška", "Opis: " + errorMsg, "OK");
                            return null;
                        }

                        var promet = poruka["odgovor"];
                        if (promet != null)
                        {
                            var obj = promet.ToObject<DnevniPrometiPOSDto>();
                            return obj;
                        }
                    }
                    else
                    {
                        App.Solnevan.CloseSocket();
                        await page.DisplayAlert("Greška: solnevan", "4D Komunikator nije dostupan u ovom trenutku. Provjerite njegov status i pokušajte ponovno.", "OK");
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                await page.DisplayAlert("Upozorenje", "Aplikacija nije u mogućnosti dohvatiti dnevne promete zbog greške u komunikaciji.\n\n" +
                                                        $"Molimo provjerite internet vezu, status 4D Komunikatora te pokušajte ponovno.\n\n{ex.Message}", "OK");
                return null;
            }
        }

        /// <summary>
        /// Diagnostic that shows the raw EchoSolnevan result in an alert. Blank, "error" and
        /// "Connection", compared case-insensitively, each count as failure with its own text;
        /// anything else is reported as success. It sets IsBusy itself, clears it in the finally,
        /// and never calls CloseSocket.
        /// </summary>
        public static async Task TestSolnevan(Page page)
        {
            try
            {
                page.IsBusy = true;
                // The one-millisecond delay yields so the busy indicator can appear before the
                // echo call.
                await Task.Delay(1);

                var echo = await App.Solnevan.EchoSolnevan();
                if (string.IsNullOrEmpty(echo))
                {
                    // On this branch echo is null or empty, so the result label shows nothing
                    // after it.
                    await page.DisplayAlert("Provjera Solnevan", "Provjeru nije moguće izvršiti.\n\n[Rezultat]: " + echo + "\n[StatusTxt]: 4D Komunikator nije dostupan u ovom trenutku.", "OK");
                    return;
                }

                if (string.Equals(echo, "error", StringComparison.OrdinalIgnoreCase))
                {
                    // The "error" text adds GetSocketInfo under a Url label, showing where the
                    // connection was attempted.
                    await page.DisplayAlert("Provjera Solnevan", $"Provjeru nije moguće izvršiti.\n\n[Rezultat]: {echo}\n[StatusTxt]: Nije moguće izvršiti provjeru u ovom trenutku.\nDogodila se greška " +
                        $"prilikom spajanja na SocketServer.\nUrl: {App.Solnevan.GetSocketInfo()}", "OK");
                    return;
                }
                else if (string.Equals(echo, "Connection", StringComparison.OrdinalIgnoreCase))
                {
                    await page.DisplayAlert("Provjera Solnevan", "Provjeru nije moguće izvršiti.\n\n[Rezultat]: " + echo + "\n[StatusTxt]: Provjerite internet vezu i pokušajte ponovno.", "OK");
                    return;
                }
                await page.DisplayAlert("Provjera Solnevan", "Provjera je uspješno izvršena.\n\n[Rezultat]: " + echo + "\n[StatusTxt]: OK", "OK");
            }
            catch (Exception ex)
            {
                // The exception is shown inside the alert instead of being rethrown, and the
                // finally still clears IsBusy.
                await page.DisplayAlert("Provjera Solnevan", "Provjeru nije moguće izvršiti.\n\n[Rezultat]: " + "Exception" + "\n[StatusTxt]: " + ex.Message + "\n\nProvjerite postavke profila.", "OK");
                return;
            }
            finally
            {
                page.IsBusy = false;
            }
        }

        /// <summary>
        /// Shared reachability guard used before most requests. It returns true for any non-empty
        /// echo other than "error" (ignoring case), including the "Connection" value that
        /// TestSolnevan treats as a failure. On a blank or "error" echo it shows an alert and
        /// closes the socket before returning false.
        /// </summary>
        public static async Task<bool> EchoCheck(Page page)
        {
            var echo = await App.Solnevan.EchoSolnevan();
            if (string.IsNullOrEmpty(echo))
            {
                await page.DisplayAlert("Upozorenje", "4D Komunikator nije dostupan u ovom trenutku. Provjerite njegov status i pokušajte ponovno.", "OK");
            }
            else if (string.Equals(echo, "error", StringComparison.OrdinalIgnoreCase))
            {
                await page.DisplayAlert("Upozorenje", $"Nije moguće izvršiti provjeru u ovom trenutku.\nDogodila se greška prilikom spajanja na SocketServer.\nUrl: {App.Solnevan.GetSocketInfo()}\n\nPokušajte ponovno.", "OK");
            }
            else
            {
                return true;
            }
            // Reached only from the two failure branches, because the success branch returns
            // before it.
            App.Solnevan.CloseSocket();
            return false;
        }

        /// <summary>
        /// Decides whether a parsed reply is an error and builds the text that callers show after
        /// "Opis: ". message starts as "OK", and a false result leaves it that way. The checks run
        /// in a fixed order: null poruka, missing "odgovor", array "odgovor" (never an error), an
        /// "error" token, then an "echo" token.
        /// </summary>
        public static bool CheckError(JObject poruka, out string message)
        {
            message = "OK";

            if (poruka == null)
            {                
                message = "Poruka 4D Komunikatora je prazna.";
                return true;
            }

            if(poruka["odgovor"] == null)
            {
                message = "Poruka 4D Komunikatora ne sadrži objekt 'odgovor'";
                return true;
            }

            var odg = poruka["odgovor"];
            // An array "odgovor" is accepted at once; its elements are not scanned for error
            // tokens.
            if (odg is JArray)
            {
                return false;
            }

            if (odg["error"] != null)
            {
                var value = poruka["odgovor"]["error"].ToString();
                // This match is ordinal and case-sensitive, while IsDedicatedError ignores case.
                // "Nedostaje pravo" therefore gets the generic text here but still counts as a
                // rights error there.
                if (string.Equals(value, "nedostaje pravo"))
                {
                    // requiredRight is read from the reply and appended. The error "nedostaje
                    // pravo" with requiredRight 42 gives "nedostaje pravo broj 42" followed by the
                    // rights hint.
                    message = $"{value} broj {poruka["odgovor"]["requiredRight"]}\n\nProvjerite prava pristupa za upisanog korisnika u 4D Wandu.";
                }
                else if (value == "nema prava na firmu")
                {
                    message = $"Opis: {value}\n\nProvjerite prava pristupa na firmu u 4D Wandu.";
                }
                else
                {
                    // Any other error text is shown with a two-item checklist appended.
                    message = $"{value}\n\n1. Provjerite ispravnost podataka profila u postavkama mobilne aplikacije\n" +
                        $"2. Provjerite ažurnost verzije 4D Wanda";
                }
                return true;
            }
            else if (odg.SelectToken("echo") != null)
            {
                // An "echo" token where an answer was expected is reported as a communication
                // error, with the echoed value shown first.
                message = $"{odg.SelectToken("echo")}\n\nDošlo je do greške u komunikaciji. " +
                    $"Moguća greška: duplicirane instance 4D Komunikatora\n\nPokušajte ponovno.";
                return true;
            }
            // With neither an error nor an echo token, the reply is accepted and message stays
            // "OK".
            return false;
        }
    }
}
