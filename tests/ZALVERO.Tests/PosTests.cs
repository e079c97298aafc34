/*
 * Drives the POS part of the app end to end. It links the device to a till by scanning a QR code,
 * then creates, renames and deletes POS documents. It also fills documents by hand entry and by
 * scan, and sends them to the till. Each test starts a fresh app. The helpers at the end drive
 * pages through Aplikacija and read the shown labels and lists. They also read back both the app's
 * own stored documents and the back-end state in app.Stanje, which is read under its Lock.
 */
using System.Linq;
using AndroidStandIn;
using Xamarin.Forms;
using Xunit;
using ZALVERO.Helpers;
using ZALVERO.Models.Db;
using ZALVERO.Pages;
using ZALVERO.Pages.POS;
using ZALVERO.Shared.Constants;
using ZALVERO.Views.POS;
using ZXing.Net.Mobile.Forms;

namespace ZALVERO.Tests
{
    /// <summary>Link the device to a till, POS documents, fill and send one.</summary>
    public class PosTests
    {
        /// <summary>
        /// A marker line followed by three values; the assertions below show that the second line
        /// is stored as SkladistePOS, the third as SifraPOS and the fourth as PosIni.
        /// </summary>
        private const string PosQr = "#4DPOSPostavke\n0000102\nPOS1\nPOS1.ini";

        [Fact]
        public void TillQrFromTheTutorialStoresTheTillAndAWrongQrIsRefused()
        {
            using var app = Aplikacija.Pokreni();
            app.DodajProfil(Aplikacija.Ana);
            app.Klik("POS");
            app.CekajStranicu("Nova ZALVERO POS");
            app.Klik("Skeniraj QR kod");
            app.CekajStranicu("Scan QR (POS)");

            // A QR with a different marker on its first line is refused, and no till code is
            // stored.
            Skeniraj(app, "#4DIMCPostavke\nTest\nhttp://x\nAna");
            app.CekajDijalog("Skenirali ste pogrešan QR kod.");
            Assert.True(string.IsNullOrEmpty(Aplikacija.Na(() => KeyValueHelper.GetValueByKey(TypeOfKey.SifraPOS))));

            Skeniraj(app, PosQr);
            var pos = app.CekajStranicu<PosPage>();
            app.CekajToast("Parametri POS blagajne uspješno spremljeni.");
            Assert.Equal(("POS1", "0000102"), Aplikacija.Na(() => (pos.posHeaderValue.Text, pos.skladisteHeaderValue.Text)));
            Assert.Equal(new[] { "POS1", "0000102", "POS1.ini" }, Aplikacija.Na(() => new[] { TypeOfKey.SifraPOS, TypeOfKey.SkladistePOS, TypeOfKey.PosIni }.Select(KeyValueHelper.GetValueByKey).ToArray()));
        }

        [Fact]
        public void PosDocumentsAreCreatedRenamedAndDeleted()
        {
            using var app = Aplikacija.Pokreni();
            var pos = OtvoriBlagajnu(app);

            // A null answer to the name prompt creates no document.
            app.Odgovori(d => null);
            app.Klik("Novi POS dokument");
            app.CekajDijalog("Unesite naziv novog dokumenta:");
            Assert.Empty(Dokumenti(app));

            app.Odgovori(d => "Prodaja 1");
            app.Klik("Novi POS dokument");
            app.CekajStranicu("Prodaja 1");
            app.Natrag();
            app.CekajStranicu("POS");
            Assert.Equal(new[] { "Prodaja 1" }, Dokumenti(app));

            app.Odgovori(d => "Prodaja A");
            // Row 0 is the only document, so the rename targets it.
            Izbornik(pos, 0, "Preimenuj");
            app.Cekaj(() => Dokumenti(app).SequenceEqual(new[] { "Prodaja A" }), "preimenovan dokument");
            // The rename reaches the stored copy as well, not just the list.
            Assert.Equal("Prodaja A", Aplikacija.Na(() => Spremljeni().Single().Opis));

            // Deleting removes the document both from the list and from storage.
            Izbornik(pos, 0, "Obriši");
            Assert.Empty(Dokumenti(app));
            Assert.Empty(Aplikacija.Na(Spremljeni));
        }

        [Fact]
        public void LinesAddedByHandAndByScanAreEditedAndSentToTheTill()
        {
            using var app = Aplikacija.Pokreni();
            OtvoriBlagajnu(app);
            var detalj = NoviDokument(app, "Prodaja 2");

            // Sending an empty document is refused before any confirmation.
            app.Alat("Pošalji");
            app.CekajDijalog("Lista stavki je prazna.");

            app.Klik("Dodaj");
            Unesi(app, "Unos novog artikla", "1001", "3");
            app.CekajStranicu("Prodaja 2");

            app.Klik("Scan");
            app.CekajStranicu<ScanPage>();
            Skeniraj(app, "3850001000035");
            app.Klik("OK");
            app.Cekaj(() => Aplikacija.Na(() => detalj.StavkeLista.Count) == 2, "druga stavka");
            app.Natrag();
            app.CekajStranicu("Prodaja 2");
            // Item 1001 at 1.19 times 3 gives 3.57, and the scanned line adds 1.50, so the total
            // is 5.07, formatted by Iznos.
            Assert.Equal(Iznos(3 * 1.19m + 1.50m), Ukupno(app));

            // Opened and confirmed unchanged, the first line keeps its quantity.
            Dodirni(app, detalj, 0);
            app.CekajStranicu("Izmjena artikla");
            var izmjena = app.Vrh;
            // OK is pressed only after the page has finished checking the item, so the press acts
            // on a settled page.
            app.Cekaj(() => Aplikacija.Na(() => !izmjena.IsBusy), "provjeru artikla");
            app.Klik("OK");
            app.CekajStranicu("Prodaja 2");
            Assert.Equal(Iznos(3 * 1.19m + 1.50m), Ukupno(app));

            // The first line to 2, the second deleted.
            Dodirni(app, detalj, 0);
            // A null ident skips the code entry, so only the quantity changes, to 2; the total
            // becomes 2 × 1.19 = 2.38.
            Unesi(app, "Izmjena artikla", null, "2");
            app.CekajStranicu("Prodaja 2");
            Dodirni(app, detalj, 1);
            app.CekajStranicu("Izmjena artikla");
            var brisanje = app.Vrh;
            app.Cekaj(() => Aplikacija.Na(() => !brisanje.IsBusy), "provjeru artikla");
            // The edit page has one toolbar item, and activating it deletes the line.
            Aplikacija.Na(() => ((IMenuItemController)app.Vrh.ToolbarItems.Single()).Activate());
            app.CekajStranicu("Prodaja 2");
            // The quantity is compared in the "0.00#" form under App.CurrentCulture, so the
            // decimal separator follows the app's culture.
            Assert.Equal(new[] { ("Mlijeko 1L", 2m.ToString("0.00#", App.CurrentCulture)) }, Aplikacija.Na(() => detalj.StavkeLista.Select(s => (s.Naziv, s.Kolicina)).ToArray()));
            Assert.Equal(Iznos(2 * 1.19m), Ukupno(app));

            // Only the "Slanje na POS" confirmation is answered, with "Da"; other dialogs get
            // null.
            app.Odgovori(d => d.Title == "Slanje na POS" ? "Da" : null);
            app.Alat("Pošalji");
            app.CekajStranicu("POS");
            app.CekajToast("uspješno poslane");
            // The sent document leaves the list, but it stays in storage with status Sent.
            Assert.Empty(Dokumenti(app));
            lock (app.Stanje.Lock)
            {
                var poslan = app.Stanje.Data.Dokumenti.Single(d => d.Vrsta == "POS");
                Assert.Equal(("POS1", "Prodaja 2"), (poslan.Blagajna, poslan.Napomena));
                // Only item 1 with quantity 2 reaches the till, so the deleted line and the old
                // quantity of 3 are gone.
                Assert.Equal(new[] { (1, 2m) }, poslan.Stavke.Select(s => (s.RobaID, s.Kolicina)));
                Assert.Equal(38, app.Stanje.NaStanju(1, "0000102"));
            }
            Assert.Equal(TypeOfDocStatus.Sent, Aplikacija.Na(() => Spremljeni().Single().Status));
        }

        [Fact]
        public void UnknownCodesAreRefusedAndTheTillsStockRuleWarnsForbidsOrAllows()
        {
            using var app = Aplikacija.Pokreni();
            OtvoriBlagajnu(app);
            var detalj = NoviDokument(app, "Prodaja 3");
            // Both messages are matched as substrings of the dialog text.
            const string nepoznat = "Nije moguće dodati nepoznati ili neprovjereni artikl.";
            const string nedovoljno = "Nedovoljna zaliha artikla!";

            // By hand: an unknown code, then 2 of an item with 1 in stock at a till that warns.
            app.Klik("Dodaj");
            app.CekajStranicu("Unos novog artikla");
            Upisi(app, "NEMA-1", "1");
            // The lookup marks an unknown code on the page before OK is pressed.
            Assert.Contains("Nepoznati artikl", Tekstovi(app));
            app.Klik("OK");
            app.CekajDijalog(nepoznat);
            Upisi(app, "3001", "2");
            app.Klik("OK");
            // The wait is for exactly one stock warning, and the page must still be the entry
            // page, so the warning alone adds nothing.
            app.Cekaj(() => Dialogs.All.Count(d => (d.Message ?? "").Contains(nedovoljno)) == 1, "upozorenje");
            Assert.Equal("Unos novog artikla", app.Vrh.Title);
            // With every dialog answered "DA", the second OK accepts the warning and the line is
            // added.
            app.Odgovori(d => "DA");
            app.Klik("OK");
            app.CekajStranicu("Prodaja 3");
            app.Odgovori(null);
            Assert.Single(Aplikacija.Na(() => detalj.StavkeLista.ToList()));

            // By scan: an unknown code, then the same item at a till that forbids, then allows.
            app.Klik("Scan");
            app.CekajStranicu<ScanPage>();
            Skeniraj(app, "NEMA-2");
            app.Klik("OK");
            // The count is 2 because the unknown code typed by hand already raised this message
            // once.
            app.Cekaj(() => Dialogs.All.Count(d => (d.Message ?? "").Contains(nepoznat)) == 2, "nepoznati artikl");
            // Each pair sets the till's ZalihaMinus rule and the line count expected after the
            // scan. Rule 2 refuses, so the count stays 1 with one "Nije dozvoljeno dodavanje"
            // dialog. Rule 0 adds the line, making 2, and shows no further refusal, since the
            // dialog count must still be 1.
            foreach (var (pravilo, dodano) in new[] { (2, 1), (0, 2) })
            {
                lock (app.Stanje.Lock) app.Stanje.Data.Blagajne.Single().ZalihaMinus = pravilo;
                app.Klik("Prekid");
                Skeniraj(app, "3850001000059");
                app.Klik("OK");
                app.Cekaj(() => Aplikacija.Na(() => detalj.StavkeLista.Count) == dodano && Dialogs.All.Count(d => (d.Message ?? "").Contains("Nije dozvoljeno dodavanje")) == 1, "pravilo " + pravilo);
            }
            // Code 3001 typed by hand and barcode 3850001000059 both resolve to item 4, giving two
            // lines of it.
            Assert.Equal(new[] { 4, 4 }, Aplikacija.Na(() => detalj.StavkeLista.Select(s => s.RobaId).ToArray()));
        }

        // ---- helpers ----

        /// <summary>Izbornik "POS", the till's QR through the tutorial: PosPage with POS1.</summary>
        private static PosPage OtvoriBlagajnu(Aplikacija app)
        {
            // The shared setup that the first test performs step by step: Ana's profile, the POS
            // tutorial and the till QR.
            app.DodajProfil(Aplikacija.Ana);
            app.Klik("POS");
            app.CekajStranicu("Nova ZALVERO POS");
            app.Klik("Skeniraj QR kod");
            app.CekajStranicu("Scan QR (POS)");
            Skeniraj(app, PosQr);
            return app.CekajStranicu<PosPage>();
        }

        private static PosDetailPage NoviDokument(Aplikacija app, string naziv)
        {
            // The prompt answer is the document name, and it stays in force only until the detail
            // page shows; it is then set to null.
            app.Odgovori(d => naziv);
            app.Klik("Novi POS dokument");
            var detalj = app.CekajStranicu<PosDetailPage>();
            app.Odgovori(null);
            return detalj;
        }

        /// <summary>InputBoxPos: the ident typed (the entry loses focus, which looks it up), the quantity, "OK".</summary>
        private static void Unesi(Aplikacija app, string naslov, string ident, string kolicina)
        {
            app.CekajStranicu(naslov);
            Upisi(app, ident, kolicina);
            app.Klik("OK");
        }

        private static void Upisi(Aplikacija app, string ident, string kolicina)
        {
            // Index 0 is the item code entry and index 1 is the quantity entry.
            var unosi = app.Unosi();
            if (ident != null)
            {
                app.Upisi(unosi[0], ident);
                Aplikacija.Na(() =>
                {
                    ((IElementController)unosi[0]).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
                    ((IElementController)unosi[0]).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
                });
            }
            // The page is captured before waiting, so the wait follows the entry page itself.
            var vrh = app.Vrh;
            // The quantity is typed only once the page is no longer busy and the quantity entry
            // holds text. When there is no ident, this is just the wait on the already open page.
            app.Cekaj(() => Aplikacija.Na(() => !vrh.IsBusy && unosi[1].Text != null), "provjeru artikla");
            app.Upisi(unosi[1], kolicina);
        }

        private static void Skeniraj(Aplikacija app, string tekst)
        {
            var stranica = app.Vrh;
            // Scan is retried through Cekaj until the scanner view on the captured page accepts
            // the text.
            app.Cekaj(() => Aplikacija.Na(() => Aplikacija.Nadji<ZXingScannerView>(stranica).Scan(tekst)), "skener");
        }

        private static void Dodirni(Aplikacija app, PosDetailPage detalj, int redak)
        {
            var lista = Aplikacija.Na(() => Aplikacija.Nadji<ListView>(detalj));
            // The tap is given the row's bound item, taken from StavkeLista by index.
            app.Dodirni(lista, Aplikacija.Na(() => detalj.StavkeLista[redak]));
        }

        /// <summary>The row's long-press menu (DokumentCell's context action) on PosPage.</summary>
        private static void Izbornik(PosPage pos, int redak, string akcija) => Aplikacija.Na(() =>
        {
            var lista = Aplikacija.Nadji<ListView>(pos);
            // The cell is taken from the list's templated cells by row index, and the context
            // action is found by its text.
            var celija = ((ITemplatedItemsView<Cell>)lista).TemplatedItems[redak];
            ((IMenuItemController)celija.ContextActions.Single(m => m.Text == akcija)).Activate();
        });

        /// <summary>
        /// Reads the descriptions from the ItemsSource of the first ListView on the top page, so it
        /// reflects what the list shows rather than storage.
        /// </summary>
        private static string[] Dokumenti(Aplikacija app) =>
            Aplikacija.Na(() => Aplikacija.Nadji<ListView>(app.Vrh).ItemsSource.Cast<Dokument>().Select(d => d.Opis).ToArray());

        /// <summary>
        /// Reads POS documents of any status for the current profile from the file store,
        /// independent of the UI.
        /// </summary>
        private static Dokument[] Spremljeni() =>
            DependencyService.Get<Interfaces.IFileHelper>().GetAllDokumentiByStatusAndProfilId(TypeOfDoc.POS, TypeOfDocStatus.All, App.CurrentProfil.Id).ToArray();

        private static string[] Tekstovi(Aplikacija app) =>
            Aplikacija.Na(() => Aplikacija.Svi(app.Vrh).OfType<Label>().Select(l => l.Text).ToArray());

        /// <summary>
        /// Takes the label right after the "Ukupno:" caption in visual order; if no such caption
        /// exists, ElementAt throws.
        /// </summary>
        private static string Ukupno(Aplikacija app) =>
            Aplikacija.Na(() => Aplikacija.Svi(app.Vrh).OfType<Label>().SkipWhile(l => l.Text != "Ukupno:").ElementAt(1).Text);

        /// <summary>
        /// Formats with two decimals and group separators in the app's culture, then adds the
        /// currency text, to match the total label.
        /// </summary>
        private static string Iznos(decimal iznos) => iznos.ToString("N2", App.CurrentCulture.NumberFormat) + " " + App.Novac;
    }
}
