/*
 * Builds the JSON document, a header plus its items, and sends it to the server. The request type
 * comes from the header's Tip. Up to ChunkSize items go out in one request through SolnevanHelper;
 * larger documents go as a sequence of requests. The segmented path reuses one shared ZaglavljeDto
 * for every chunk and writes the server's dokumentid back into it after each reply, so each later
 * chunk carries the id returned for the previous one. Alerts are shown on the given page.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZALVERO.Helpers;
using ZALVERO.Models.Povrati;
using ZALVERO.Models.Shared;
using Newtonsoft.Json.Linq;
using ZALVERO.Shared.Constants;
using Xamarin.Forms;

namespace ZALVERO.Models.Dto.Dokumenti
{
    public class DokumentDto
    {
        /// <summary>
        /// Veličina slanja (ChunkSize stavki)
        /// </summary>
        private const int ChunkSize = 100;

        /// <summary>
        /// Setters are private, so header and items are fixed at construction or by Mock. The
        /// header object itself is still mutated during segmented sending.
        /// </summary>
        [JsonProperty(PropertyName = "zaglavlje")]
        public ZaglavljeDto Zaglavlje { get; private set; }
        [JsonProperty(PropertyName = "stavke")]
        public List<StavkaDto> Stavke { get; private set; }

        /// <summary>
        /// Parameterless constructor, used for deserialization and by Mock's object initializer; it
        /// leaves both properties null.
        /// </summary>
        public DokumentDto() { }

        /// <summary>
        /// Konstruktor koji zapisuje zaglavlje i stavke u odgovarajuće objekte
        /// </summary>
        /// <param name="zaglavlje"></param>
        /// <param name="stavke"></param>
        public DokumentDto(ZaglavljeDto zaglavlje, List<StavkaDto> stavke)
        {
            Zaglavlje = zaglavlje;
            Stavke = stavke;
        }

        /// <summary>
        /// Dosttupni kunstruktori sa ciljanim tipovima dokumenata
        /// </summary>
        public DokumentDto(Povrat povrat)
        {
            // A null povrat leaves both Zaglavlje and Stavke null.
            if (povrat != null)
            {
                Zaglavlje = new ZaglavljeDto(povrat);
                if (povrat.Stavke != null && povrat.Stavke.Any())
                {
                    // Stavke is created only when the return has at least one item; otherwise it
                    // stays null.
                    Stavke = new List<StavkaDto>();
                    foreach (var i in povrat.Stavke)
                    {
                        Stavke.Add(new StavkaDto(i));
                    }
                }
            }
        }

        /// <summary>
        /// Metoda spoja postojeće metode vezane za samo slanje dokumenata, prilagođenih da odgovaraju svim 
        /// funkcionalnostima koje omogućava rad sa novim zaglavljima i stavkama dokumenta
        /// </summary>
        /// <param name="page">Forms Page resource</param>
        public async Task<bool> PosaljiDokument(Page page)
        {
            // The request type is fixed once from the header and reused for every chunk.
            var _typeOfZahtjev = GetTypeOfZahtjevBasedOnZaglavlje();
            // The split happens only strictly above ChunkSize: 100 items go in one request, 101
            // items go in two.
            if (Stavke.Count > ChunkSize)
            {
                return await SegmentedPosaljiDokument(page, _typeOfZahtjev);
            }
            else
            {
                return await SolnevanHelper.PosaljiDokument(page, _typeOfZahtjev, this);
            }
        }

        /// <summary>
        /// Sends the items in consecutive slices of ChunkSize, in order, awaiting each reply before
        /// sending the next. It stops at the first empty reply or server error. The final status
        /// check reads only the last chunk's reply.
        /// </summary>
        private async Task<bool> SegmentedPosaljiDokument(Page page, TypeOfZahtjev _typeOfZahtjev)
        {
            try
            {
                // If the echo check fails, this method returns false without showing an alert of
                // its own.
                if (await SolnevanHelper.EchoCheck(page))
                {
                    // varijable za slanje
                    string odg = "";
                    JObject data = null;
                    // broj ukupno stavki u dokumentu
                    var totalItems = Stavke.Count;
                    // startni indeks od kojeg se počinju brojati sljedećih 100
                    var startIndex = 0;

                    // Example with 250 items: slices are 0–99, 100–199, then 200–249. The last
                    // slice has Math.Min(100, 50) = 50 items, and startIndex then reaches 300,
                    // which ends the loop.
                    while (startIndex < totalItems)
                    {
                        // ovo će vratiti 100 sljedećih ako ukupan broj stavki - startIndex >= ChunkSize
                        // inače će vratiti one koje preostanu nakon X kvantova po 100 komada
                        int chunkeItems = Math.Min(ChunkSize, totalItems - startIndex);

                        // Each chunk gets a new list from GetRange but the same Zaglavlje
                        // instance. A DokumentId written at the end of one pass is therefore sent
                        // with the next chunk.
                        DokumentDto povrat = new DokumentDto(Zaglavlje, Stavke.GetRange(startIndex, chunkeItems));

                        // slanje trebalo bi se samo odužiti za po koju milisekundu
                        odg = await App.Solnevan.PosaljiZahtjev(_typeOfZahtjev, "", 200, 0, povrat, "", "");
                        // An empty reply is treated as the communicator being unreachable. The
                        // socket is closed and the send is abandoned.
                        if (!string.IsNullOrEmpty(odg))
                        {
                            data = App.Solnevan.ProcitajProuku(odg);
                            // When CheckError returns true, sending stops at this chunk.
                            if (SolnevanHelper.CheckError(data, out string _opis))
                            {
                                // If the first chunk fails, nothing has been stored yet. A later
                                // failure means earlier chunks were already accepted, so the
                                // message asks the user to check the partly sent return.
                                if (startIndex == 0)
                                {
                                    await page.DisplayAlert("Upozorenje", "Došlo je do greške prilikom slanja povrata.\n\nOpis: " + _opis, "OK");
                                }
                                else
                                {
                                    await page.DisplayAlert("Upozorenje", "Došlo je do greške prilikom slanja povrata.\nMolimo provjerite stanje povrata u 4D Wandu i po potrebi ga izbrišite i ponovite slanje.\n\nOpis: " + _opis, "OK");
                                }
                                return false;
                            }
                            // nakon svakog kvanta u zaglavlje se zapisuje dokumentid iz odgovora
                            var dok = (JToken)data.SelectToken("odgovor.dokumentid");
                            // DokumentId is updated only when the reply holds an integer
                            // dokumentid; otherwise the previous value is kept for the next chunk.
                            if (dok != null && dok.Type == JTokenType.Integer)
                            {
                                Zaglavlje.DokumentId = dok.Value<int>();
                            }
                        }
                        else
                        {
                            await page.DisplayAlert("Greška: solnevan", "4D Komunikator nije dostupan u ovom trenutku. Provjerite njegov status i pokušajte ponovno.", "OK");
                            App.Solnevan.CloseSocket();
                            return false;
                        }
                        // increase by 100
                        startIndex += ChunkSize;
                    }

                    // data here is the reply to the last chunk only. When it has no status, the
                    // method falls through to return false without an alert.
                    var status = (data.SelectToken("odgovor.status"));
                    if (status != null)
                    {
                        var statusString = status.ToString();
                        var statustext = data.SelectToken("odgovor.statustext")?.ToString();
                        // "OK" is matched case-insensitively. A non-empty statustext is shown as a
                        // note, and the result is still true.
                        if (string.Equals(statusString, "OK", StringComparison.OrdinalIgnoreCase))
                        {
                            if (!string.IsNullOrWhiteSpace(statustext))
                            {
                                await page.DisplayAlert("Napomena",
                                    "Dokument je uspješno poslan u 4D Wand. Molimo obratite pažnju na opis statusa.\n\nStatus:" + statusString + "\nOpis: " + statustext, "OK");
                            }
                            return true;
                        }
                        else
                        {
                            // Any other status is reported and the method returns false below.
                            await page.DisplayAlert("Upozorenje", "Došlo je do greške prilikom slanja količina.\n\nStatus:" + statusString + "\nOpis: " + statustext, "OK");
                        }
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                // Catches exceptions from any step, including the echo check, the request and JSON
                // reading, and turns them into an alert and false.
                await page.DisplayAlert("Upozorenje", "Aplikacija nije u mogućnosti poslati dokument zbog greške u komunikaciji.\n\nMolimo provjerite internet vezu, status 4D Komunikatora te pokušajte ponovno.\n\n" + ex.Message, "OK");
                return false;
            }
        }

        /// <summary>
        /// Metoda za definiranje odgovarajuće komande u zavisnosti od tipa dokumenta
        /// </summary>
        /// <returns></returns>
        private TypeOfZahtjev GetTypeOfZahtjevBasedOnZaglavlje()
        {
            // STO, KOU and any unlisted type all map to POVRAT_PosaljiISpremi.
            switch (Zaglavlje.Tip)
            {
                case TipDokumenta.STO:
                case TipDokumenta.KOU:
                    return TypeOfZahtjev.POVRAT_PosaljiISpremi;
                case TipDokumenta.PRP:
                    return TypeOfZahtjev.AzurirajPRP;
                case TipDokumenta.SLA:
                    return TypeOfZahtjev.SpremiSlozeneKolicineNalogaZaSlaganje;
                default:
                    return TypeOfZahtjev.POVRAT_PosaljiISpremi;
            }
        }

        /// <summary>
        /// Builds a test document with 1199 items, since i runs from 1 to 1199. Each item has a
        /// negative StavkaId, the same RobaId and Kolicina equal to i. This exceeds ChunkSize, so
        /// sending it takes the segmented path as 11 chunks of 100 plus one of 99.
        /// </summary>
        public static DokumentDto Mock(TipDokumenta tipDok)
        {
            DokumentDto dok = new DokumentDto()
            {
                Zaglavlje = new ZaglavljeDto()
                {
                    PartnerID = 1,
                    DokumentId = -1,
                    Tip = tipDok,
                    Skladiste = "0000101"
                },
                Stavke = new List<StavkaDto>()
            };

            for (int i = 1; i < 1200; i++)
            {
                dok.Stavke.Add(new StavkaDto()
                {
                    StavkaId = i * -1,
                    RobaId = 12,
                    Kolicina = i
                });
            }

            return dok;
        }
    }
}
