/*
 * Builds HTML e-mail bodies for finished documents and posts e-mail payloads and notifications as
 * JSON to the server whose base address is App.CurrentProfil.UrlAdresa. SendDokument picks an
 * EmailDto constructor by the document's runtime type and hands the result to Send.
 * GetMessageBodyHTML and GetErrorSolnevan assemble whole HTML pages from the shared _meta and
 * _style head fragments, info tables, item tables and the GetPotpisHTML footer. Item rows go
 * through AddStavkaRow and AddNazivRow, which dispatch on the item type and nest a serial or lot
 * sub-table inside the name cell. Text values from documents and the profile pass through Html for
 * encoding, while numeric quantities are interpolated as they are.
 */
using ZALVERO.Models;
using ZALVERO.Models.Db;
using ZALVERO.Models.Dto;
using ZALVERO.Models.NaloziZaSlaganje;
using ZALVERO.Models.PripremePrimki;
using ZALVERO.Models.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Constants = ZALVERO.Shared.Constants;

namespace ZALVERO.Helpers
{
    /// <summary>
    /// Preserve with AllMembers tells the Xamarin linker to keep every member of this class in
    /// linked builds.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class EmailHelper
    {
        /// <summary>
        /// Shared head fragment used by both page builders: zero body margin and 12pt Calibri with
        /// a sans-serif fallback.
        /// </summary>
        private static string _style = "<style>body{margin:0cm;font-size:12.0pt;font-family:\"Calibri\",\"sans-serif\";}</style>";
        /// <summary>
        /// Declares UTF-8 so the Croatian letters in the fixed labels, such as Š and č, are read
        /// correctly by the mail client.
        /// </summary>
        private static string _meta = "<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\">";

        /// <summary>
        /// Posts data as JSON to the /Email/Send endpoint using a new HttpClient for each call.
        /// Returns true only when the status code is successful and the response body does not
        /// contain the text "Greška: 404", so a 2xx reply carrying that text still counts as a
        /// failure. Exceptions from the request are not caught here and reach the caller.
        /// </summary>
        public static async Task<bool> Send(EmailDto data)
        {
            using (var client = new HttpClient())
            {
                var response = await client.PostAsJsonAsync(App.CurrentProfil.UrlAdresa + @"/Email/Send", data);

                if (response.IsSuccessStatusCode)
                {
                    var pureContent = await response.Content.ReadAsStringAsync();
                    if (!pureContent.Contains("Greška: 404"))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Wraps message in a HashMessage and posts it to /Katalog/SendEmailNotification.
        /// Exceptions are caught, so the method returns a string in every case: the response body
        /// on success, a text starting with "StatusConde: " plus the status code on an unsuccessful
        /// reply, or "Exception: " plus the message. Callers must tell these outcomes apart by
        /// inspecting the text.
        /// </summary>
        public static async Task<string> SendNotification(string message)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    HashMessage hashMessage = new HashMessage(message);

                    var response = await httpClient.PostAsJsonAsync(App.CurrentProfil.UrlAdresa + @"/Katalog/SendEmailNotification", hashMessage);

                    if (response.IsSuccessStatusCode)
                    {
                        return await response.Content.ReadAsStringAsync();
                    }

                    return "StatusConde: " + response.StatusCode.ToString();
                }
            }
            catch (Exception ex)
            {
                return "Exception: " + ex.Message;
            }
        }

        /// <summary>
        /// The specific types are tested before DokumentBase so that their own EmailDto overloads
        /// are chosen. A Povrat, which is passed elsewhere as a DokumentBase, falls into the
        /// DokumentBase branch. Any other object produces a parameterless EmailDto that is still
        /// sent.
        /// </summary>
        public static async Task SendDokument(object dokument)
        {
            EmailDto data;

            if (dokument is NalogZaSlaganje)
                data = new EmailDto((NalogZaSlaganje)dokument);
            else if (dokument is PripremaPrimke)
                data = new EmailDto((PripremaPrimke)dokument);
            else
            {
                if (dokument is DokumentBase)
                    data = new EmailDto((DokumentBase)dokument);
                else
                    data = new EmailDto();
            }

            // The bool result of Send is discarded, and ConfigureAwait(false) lets the rest of the
            // method run off the calling context.
            await Send(data).ConfigureAwait(false);
        }

        /// <summary>
        /// Footer paragraph appended to both page builders in 8pt text with a small top margin.
        /// </summary>
        public static string GetPotpisHTML()
        {
            return "<p style=\"margin-top:4px; font-size:8.0pt;\">Ova poruka je kreirana iz mobilne aplikacije 4D Wand ZALVERO (<a href=\"https://www.vendor.example\">www.vendor.example<a>)</p>";
        }

        /// <summary>
        /// Builds a full HTML page saying that a document of type tipDok, number brojDok, was
        /// processed but not loaded. It lists the current user's name, the device details and the
        /// footer. App.CurrentProfil is read directly and must not be null here, unlike in
        /// GetMessageBodyHTML.
        /// </summary>
        public static string GetErrorSolnevan(string brojDok, string tipDok)
        {
            // The platform IMessage service must return at least four entries: indices 0 and 1
            // fill the device line, 2 follows Device.RuntimePlatform on the OS line, and 3 is the
            // version. A shorter list throws ArgumentOutOfRangeException.
            List<string> deviceInfo = DependencyService.Get<Interfaces.IMessage>().DeviceInfo();

            Profil profil = App.CurrentProfil;

            return "<html><head>" +
                     _meta +
                     _style +
                     "</head>" +
                     "<body lang=\"HR\">" +
                     Html(tipDok) +
                     " nije učitana u 4D Wand iako je uspješno obrađena. Provjerite status Orbis Komunikatora." +
                     "<br /><br />" +
                     "Broj dokumenta: " + Html(brojDok) + "<br />" +
                     "Osoba: " + Html(profil.Ime) + " " + Html(profil.Prezime) + "<br />" +
                     "Uređaj: " + Html(deviceInfo[0]) + " " + Html(deviceInfo[1]) + "<br />" +
                     "OS: " + Device.RuntimePlatform + " " + Html(deviceInfo[2]) + "<br />" +
                     "Verzija: " + Html(deviceInfo[3]) + "<br />" + 
                     "<br />" +
                     GetPotpisHTML() +
                     "</body></html>";
        }

        /// <summary>
        /// Builds the body for a completed document: a status line, an info table, a line break and
        /// an item table, chosen by runtime type. The status text is SLOŽENO for NalogZaSlaganje,
        /// OBRAĐENO for PripremaPrimke and POSLANO for Povrat. Any other type gets only the head,
        /// footer and closing tag. The profile comes from ProfilHelper.GetCurrentProfil and may be
        /// null. In that case profil?.Login is null and Html returns null, which concatenates as
        /// nothing, so the login after the label is empty.
        /// </summary>
        public static string GetMessageBodyHTML(object dokument)
        {
            Profil profil = ProfilHelper.GetCurrentProfil();

            string htmlBody = "<html><head>" +
                 _meta +
                 _style +
                 "</head>";

            if (dokument is NalogZaSlaganje)
            {
                var nalog = dokument as NalogZaSlaganje;
                htmlBody += "<p><b>Status: </b><b style=\"color:#009900\">SLOŽENO</b>" +
                  "<br/><b>Obradio: </b>" + Html(profil?.Login) + "</p>";
                htmlBody += CreateTableFromNalog(nalog);
                htmlBody += "<br>";
                htmlBody += CreateTableFromStavke(nalog.Stavke);
            }
            else if (dokument is PripremaPrimke)
            {
                var prp = dokument as PripremaPrimke;
                htmlBody += "<p><b>Status: </b><b style=\"color:#009900\">OBRAĐENO</b>" +
                  "<br/><b>Obradio: </b>" + Html(profil?.Login) + "</p>";
                htmlBody += CreateTableFromPrp(prp);
                htmlBody += "<br>";
                htmlBody += CreateTableFromStavkePrp(prp.Stavke);
            }
            else if (dokument is Models.Povrati.Povrat)
            {
                var dok = dokument as Models.Povrati.Povrat;
                htmlBody += "<p><b>Status: </b><b style=\"color:#009900\">POSLANO</b>" +
                     "<br/><b>Kreirao: </b>" + Html(profil?.Login) + "</p>";
                htmlBody += CreateTableFromDokBase(dok);
                htmlBody += "<br>";
                htmlBody += CreateTableFromStavkePovrat(dok.Stavke);
            }

            htmlBody += GetPotpisHTML();

            htmlBody += "</html>";

            return htmlBody;
        }

        /// <summary>
        /// Info table for a picking order. AddInfoTableRow drops every row whose final value is
        /// null or whitespace, so a row appears only when its value, after any
        /// StringNullOrWhiteSpaceToDash conversion, has content.
        /// </summary>
        private static string CreateTableFromNalog(NalogZaSlaganje nalog)
        {
            return "<table>" +
                 AddInfoTableRow("Broj dokumenta:", $"{nalog.Broj}") +
                 AddInfoTableRow("Broj narudžbe:", nalog.BrojNarudzbe.StringNullOrWhiteSpaceToDash()) +
                 AddInfoTableRow("Firma:", nalog.PartnerNaziv) +
                 AddInfoTableRow("Osoba:", nalog.GetOsoba ?? "") +
                 AddInfoTableRow("Adresa:", (nalog.Adresa1 + " " + nalog.Adresa2).StringNullOrWhiteSpaceToDash() ?? "") +
                 AddInfoTableRow("Grad:", nalog.Grad.StringNullOrWhiteSpaceToDash()) +
                 AddInfoTableRow("Telefon:", nalog.Telefon.StringNullOrWhiteSpaceToDash()) +
                 AddInfoTableRow("Skladište:", nalog.SkladisteSifra) +
                 AddInfoTableRow("Način otpreme:", nalog.NacinOtpreme.StringNullOrWhiteSpaceToDash()) +
                 AddInfoTableRow("Kreiran:", nalog.Datum) +
                 AddInfoTableRow("Složen:", DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss")) +
                 AddInfoTableRow("Napomena:", nalog.Napomena) +
                 "</table>";
        }

        /// <summary>
        /// Info table for a receipt preparation. Interpolation turns a null field into an empty
        /// string, so for example a null Napomena produces no row. The Obrađen row records the
        /// local time at which the body is built.
        /// </summary>
        private static string CreateTableFromPrp(PripremaPrimke prp)
        {
            return "<table>" +
                 AddInfoTableRow("Broj dokumenta:", $"{prp.Broj}") +
                 AddInfoTableRow("Firma:", prp.PartnerNaziv) +
                 AddInfoTableRow("Skladište:", $"{prp.SkladisteSifra}") +
                 AddInfoTableRow("Kreiran:", $"{prp.Datum}") +
                 AddInfoTableRow("Obrađen:", DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss")) +
                 AddInfoTableRow("Napomena:", $"{prp.Napomena}") +
                 "</table>";
        }

        /// <summary>
        /// Info table used for Povrat documents. It has no document number row. Kreirano formats
        /// DateCreated, while Poslano is the local time at which the body is built; both use
        /// dd.MM.yyyy HH:mm:ss.
        /// </summary>
        private static string CreateTableFromDokBase(DokumentBase dok)
        {
            return "<table>" +
                 AddInfoTableRow("Partner:", dok.PartnerNaziv) +
                 AddInfoTableRow("Skladište:", dok.Skladiste) +
                 AddInfoTableRow("Kreirano:", dok.DateCreated.ToString("dd.MM.yyyy HH:mm:ss")) +
                 AddInfoTableRow("Poslano:", DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss")) +
                 AddInfoTableRow("Napomena:", dok.Napomena) +
                 "</table>";
        }

        /// <summary>
        /// Returns an empty string for a null, empty or whitespace value, so optional fields vanish
        /// from the table. The title is inserted raw, while the value is HTML-encoded.
        /// </summary>
        private static string AddInfoTableRow(string title, string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return string.Empty;

            return "<tr>" +
                "<td><b>" + title + "</b></td>" +
                "<td style=\"padding-left:2px\">" + Html(value) + "</td>" +
                "</tr>";
        }

        /// <summary>
        /// Encodes the value's ToString text, for example "A&amp;B &lt;x&gt;" becomes "A&amp;amp;B
        /// &amp;lt;x&amp;gt;". A null value yields null, which concatenates as an empty string.
        /// </summary>
        private static string Html(object value)
        {
            return System.Net.WebUtility.HtmlEncode(value?.ToString());
        }

        /// <summary>
        /// Builds a bordered table with a header row and one AddStavkaRow per item, numbered from 1
        /// in list order. stavke must not be null because Any is called on it. An empty list leaves
        /// just the header.
        /// </summary>
        private static string CreateTableFromStavke(List<StavkaNalogaZaSlaganje> stavke)
        {
            string tableHTML = "<table border=\"1\">";
            tableHTML += GetStavkeTableHeaderRow();

            if (stavke.Any())
            {
                int i = 1;
                foreach (var stavka in stavke)
                {
                    tableHTML += AddStavkaRow(stavka, i);
                    ++i;
                }
            }

            tableHTML += "</table>";
            return tableHTML;
        }

        /// <summary>
        /// Same layout as CreateTableFromStavke, but the last two headers are ordered and received
        /// quantities, matching the PripremaPrimke cells in AddStavkaRow.
        /// </summary>
        private static string CreateTableFromStavkePrp(List<StavkaPripremePrimke> stavke)
        {
            string tableHTML = "<table border=\"1\">";
            tableHTML += GetStavkeTableHeaderRowPrp();

            if (stavke.Any())
            {
                int i = 1;
                foreach (var stavka in stavke)
                {
                    tableHTML += AddStavkaRow(stavka, i);
                    ++i;
                }
            }

            tableHTML += "</table>";
            return tableHTML;
        }

        /// <summary>
        /// Takes any IEnumerable, and both Any and foreach enumerate it, so a lazily built sequence
        /// is evaluated twice.
        /// </summary>
        private static string CreateTableFromStavkePovrat(IEnumerable<Models.Povrati.StavkaPovrata> stavke)
        {
            string tableHTML = "<table border=\"1\">";
            tableHTML += GetStavkeTableHeaderRowPovrat();

            if (stavke.Any())
            {
                int i = 1;
                foreach (var stavka in stavke)
                {
                    tableHTML += AddStavkaRow(stavka, i);
                    ++i;
                }
            }

            tableHTML += "</table>";
            return tableHTML;
        }

        /// <summary>
        /// The five columns line up with the five cells AddStavkaRow emits for a
        /// StavkaNalogaZaSlaganje: number, code, name with sub-table, requested and packed
        /// quantity.
        /// </summary>
        private static string GetStavkeTableHeaderRow()
        {
            return "<tr>" +
                "<th align=\"left\">Redni Broj</th>" +
                "<th align=\"left\">Šifra</th>" +
                "<th align=\"left\">Naziv</th>" +
                "<th align=\"right\">Traženo</th>" +
                "<th align=\"right\">Složeno</th>" +
                "</tr>";
        }

        private static string GetStavkeTableHeaderRowPrp()
        {
            return "<tr>" +
                "<th align=\"left\">Redni Broj</th>" +
                "<th align=\"left\">Šifra</th>" +
                "<th align=\"left\">Naziv</th>" +
                "<th align=\"right\">Naručeno</th>" +
                "<th align=\"right\">Zaprimljeno</th>" +
                "</tr>";
        }

        private static string GetStavkeTableHeaderRowPovrat()
        {
            return "<tr>" +
                "<th align=\"left\">Redni Broj</th>" +
                "<th align=\"left\">Ident</th>" +
                "<th align=\"left\">Naziv</th>" +
                "<th align=\"right\">Količina</th>" +
                "<th align=\"right\">Napomena</th>" +
                "</tr>";
        }

        /// <summary>
        /// Emits the running number cell, then four cells whose source fields depend on the item's
        /// runtime type, in the order of the matching header row. An item of any other type yields
        /// a row with only the number cell. Quantities use default ToString formatting and are not
        /// encoded.
        /// </summary>
        private static string AddStavkaRow(object stavka, int i)
        {
            string tableHTML = "<tr>";

            tableHTML += $"<td align=\"left\" valign=\"top\">{i}</td>";

            if (stavka is StavkaNalogaZaSlaganje stavkaNaloga)
            {
                tableHTML += "<td align=\"left\" valign=\"top\">" + Html(stavkaNaloga.Sifra) + "</td>";
                tableHTML += AddNazivRow(stavkaNaloga);
                tableHTML += $"<td align=\"right\" valign=\"top\">{stavkaNaloga.TrazenaKolicina}</td>";
                tableHTML += $"<td align=\"right\" valign=\"top\">{stavkaNaloga.SlozenaKolicina}</td>";
            }
            else if (stavka is StavkaPripremePrimke stavkaPrp)
            {
                tableHTML += "<td align=\"left\" valign=\"top\">" + Html(stavkaPrp.Sifra) + "</td>";
                tableHTML += AddNazivRow(stavkaPrp);
                tableHTML += $"<td align=\"right\" valign=\"top\">{stavkaPrp.KolicinaVezDok}</td>";
                tableHTML += $"<td align=\"right\" valign=\"top\">{stavkaPrp.Kolicina}</td>";
            }
            else if (stavka is Models.Povrati.StavkaPovrata stavkaPovrata)
            {
                tableHTML += "<td align=\"left\" valign=\"top\">" + Html(stavkaPovrata.Ident) + "</td>";
                tableHTML += AddNazivRow(stavkaPovrata);
                tableHTML += $"<td align=\"right\" valign=\"top\">{stavkaPovrata.Kolicina}</td>";
                tableHTML += "<td align=\"right\" valign=\"top\">" + Html(stavkaPovrata.Napomena) + "</td>";
            }

            tableHTML += "</tr>";

            return tableHTML;
        }

        /// <summary>
        /// Pulls the name, the serial/lot list and the lot flag from whichever of the three item
        /// types it receives. The flag is true when SerijskiLot equals Constants.VodenjeRobe.Lot.
        /// It then renders the name and the optional nested table in a single cell. An unrecognised
        /// type gives an empty name and an empty list, so the cell holds only an empty span.
        /// </summary>
        private static string AddNazivRow(object stavka)
        {
            List<SerijskiLotStavke> serijskiLotLista = new List<SerijskiLotStavke>();
            string naziv = string.Empty;
            bool _isLot = false;

            if (stavka is StavkaNalogaZaSlaganje)
            {
                serijskiLotLista = (stavka as StavkaNalogaZaSlaganje).SerijskiLotLista;
                naziv = (stavka as StavkaNalogaZaSlaganje).Naziv;
                _isLot = (stavka as StavkaNalogaZaSlaganje).SerijskiLot == Constants.VodenjeRobe.Lot;
            }
            else if (stavka is StavkaPripremePrimke)
            {
                serijskiLotLista = (stavka as StavkaPripremePrimke).SerijskiLotLista;
                naziv = (stavka as StavkaPripremePrimke).Naziv;
                _isLot = (stavka as StavkaPripremePrimke).SerijskiLot == Constants.VodenjeRobe.Lot;
            }
            else if (stavka is Models.Povrati.StavkaPovrata)
            {
                serijskiLotLista = (stavka as Models.Povrati.StavkaPovrata).SerijskiLotLista;
                naziv = (stavka as Models.Povrati.StavkaPovrata).Naziv;
                _isLot = (stavka as Models.Povrati.StavkaPovrata).SerijskiLot == Constants.VodenjeRobe.Lot;
            }

            return "<td align=\"left\">" +
                "<span>" + Html(naziv) + "</span>" +
                AddSerijskiLotTable(serijskiLotLista, _isLot)
                + "</td>";
        }

        /// <summary>
        /// Returns nothing for a null or empty list, so items without serials or lots show just
        /// their name. Otherwise it builds a full-width 10pt table with a header and one row per
        /// entry.
        /// </summary>
        private static string AddSerijskiLotTable(List<SerijskiLotStavke> lista, bool _isLot)
        {
            if (lista == null || !lista.Any())
                return string.Empty;

            string style = "style=\"font-size:10pt;width:100%\"";

            var serijskiLotTable = "<table " + style + ">";
            serijskiLotTable += AddSerijskiLotHeader(_isLot);
            serijskiLotTable += AddSerijskiLotRows(_isLot, lista);
            serijskiLotTable += "</table>";

            return serijskiLotTable;
        }

        /// <summary>
        /// A lot table has three columns (#, Lot, Količina), while a serial table has only # and
        /// the serial column, matching the cells AddSerijskiLotRows emits.
        /// </summary>
        private static string AddSerijskiLotHeader(bool isLot)
        {
            var serLot = isLot ? "Lot" : "Serijski";

            string htmlHeader = "<tr>";
            htmlHeader += "<th align=\"left\">#</th>";
            htmlHeader += "<th align=\"left\">" + serLot + "</th>";

            if (isLot)
                htmlHeader += "<th align=\"right\">Količina</th>";

            htmlHeader += "</tr>";

            return htmlHeader;
        }

        /// <summary>
        /// Numbers rows from 1 with a trailing dot and HTML-encodes each Broj.
        /// </summary>
        private static string AddSerijskiLotRows(bool isLot, List<SerijskiLotStavke> lista)
        {
            int i = 1;
            var htmlRows = string.Empty;
            HashSet<string> serijskiBrojevi = new HashSet<string>();

            foreach (var item in lista)
            {
                var htmlRow = "<tr>";
                htmlRow += $"<td>{i}.</td>";

                // Only serial lists are checked for repeats, using a HashSet of values already
                // seen. For example, serials A, B, A render as "1. A", "2. B" and "3. A
                // [DUPLICIRAN]". Lot numbers may repeat without a mark.
                if (!isLot && serijskiBrojevi.Contains(item.Broj))
                {
                    htmlRow += "<td>" + Html(item.Broj) + " [DUPLICIRAN]</td>";
                }
                else
                {
                    serijskiBrojevi.Add(item.Broj);
                    htmlRow += "<td>" + Html(item.Broj) + "</td>";
                }

                if (isLot)
                    htmlRow += $"<td align=\"right\">{item.Kolicina:#,##0.00#}</td>";

                htmlRow += "</tr>";

                htmlRows += htmlRow;

                ++i;
            }

            return htmlRows;
        }
    }
}
