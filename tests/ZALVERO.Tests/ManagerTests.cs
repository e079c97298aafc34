/*
 * Tests the manager reports against the back-end's data: account balances, daily till turnover,
 * the IOS receivables report and due-date ageing, and the choices the app keeps between opens.
 * Manager starts the app and lets a test change the back-end state under its lock before any
 * profile exists. It then adds Ivo's profile and Ana's, which DodajProfil leaves active, and opens
 * the Manager page. Knjizi and Racun add ledger lines and till sales while the app runs, so they
 * show only after a reload. Redovi and IzaberiKonto read and drive the report and account pages.
 */
using System;
using System.Linq;
using AndroidStandIn;
using Solnevan;
using Xamarin.Forms;
using Xunit;
using ZALVERO.Models.Manager;
using ZALVERO.Pages;
using ZALVERO.Views.General;
using ZALVERO.Views.Manager;

namespace ZALVERO.Tests
{
    /// <summary>The manager reports (account balances, daily POS turnover, IOS and ageing).</summary>
    public class ManagerTests
    {
        /// <summary>Profiles "Ivo" and "Test" (Ana, active), then Izbornik "Manager".</summary>
        static Aplikacija Manager(Action<State> pripremi = null)
        {
            var app = Aplikacija.Pokreni();
            if (pripremi != null)
                lock (app.Stanje.Lock)
                    pripremi(app.Stanje);
            app.DodajProfil(Aplikacija.Ivo, "Ivo");
            // Ana's profile is added last, so "Test" is active when Manager opens.
            app.DodajProfil(Aplikacija.Ana);
            app.Klik("Manager");
            app.CekajStranicu("Manager");
            return app;
        }

        static void Knjizi(Aplikacija app, string konto, int partner, string dospijece, decimal dug)
        {
            // Adds one debit line for the account and partner with the given due date; reports see
            // it only when they load again.
            lock (app.Stanje.Lock)
                app.Stanje.Data.Knjizenja.Add(new Knjizenje { Konto = konto, PartnerID = partner, Datum = "2025-07-01", Dospijece = dospijece, Dug = dug });
        }

        /// <summary>The user picks the account in SelectKontaView and taps "Izbor".</summary>
        static void IzaberiKonto(Aplikacija app, string konto)
        {
            var izbor = app.CekajStranicu<SelectKontaView>();
            Aplikacija.Na(() =>
            {
                var lista = Aplikacija.Nadji<CollectionView>(izbor);
                // Single throws when the account is missing from the list or listed twice, so a
                // wrong code fails at once.
                lista.SelectedItem = lista.ItemsSource.Cast<KontoJson>().Single(k => k.Konto == konto);
            });
            app.Klik("Izbor");
        }

        /// <summary>
        /// Tests read a report only after the top page's IsBusy has gone false.
        /// </summary>
        static void CekajSlobodno(Aplikacija app) => app.Cekaj(() => !app.Vrh.IsBusy, "kraj obrade");

        /// <summary>
        /// Each row becomes "name=amount" with up to two decimals, for example "Trgovina Mala
        /// j.d.o.o.=300".
        /// </summary>
        static string[] Redovi(Page page) => Aplikacija.Na(() =>
            Aplikacija.Nadji<ListView>(page).ItemsSource.Cast<IOSVisual>().Select(r => $"{r.Naziv}={r.Iznos12:0.##}").ToArray());

        [Fact]
        public void AccountBalancesShowTheLedgerSaldoRefreshAndFollowTheChosenProfile()
        {
            using var app = Manager();

            app.Tapni("Stanje Računa");
            var konta = app.CekajStranicu<KontaPage>();
            app.Cekaj(() => app.Tekstovi().Contains("Konto: 1000"), "konta");
            var t = app.Tekstovi();
            // Each account's balance is the text that comes just after its "Konto:" label.
            Assert.Equal("10.800,00 EUR", t[Array.IndexOf(t, "Konto: 1000") + 1]);
            Assert.Equal("2.500,00 EUR", t[Array.IndexOf(t, "Konto: 1001") + 1]);

            Knjizi(app, "1001", 0, "2025-07-01", 200);
            app.Alat("Refresh");
            // The new 200 debit raises account 1001 from 2.500,00 to 2.700,00 once Refresh reloads
            // it.
            app.Cekaj(() => app.Tekstovi().Contains("2.700,00 EUR"), "novi saldo");

            // Ivo's profile, whose user has no right to request 8
            lock (app.Stanje.Lock)
                app.Stanje.Data.Korisnici.Single(k => k.Login == "ivo").Prava.Remove(8);
            // Picking Ivo in the page's picker switches the app's current profile and asks the
            // back-end again under his login.
            app.Odaberi(Aplikacija.Na(() => Aplikacija.Nadji<Picker>(konta)), "Ivo");
            app.CekajDijalog("nedostaje pravo broj 8");
            // Without the right, the page falls back to its empty placeholder with no accounts.
            app.Cekaj(() => app.Tekstovi().Contains("Generirano: -.-.-  -:-:- u -"), "prazna konta");
            Assert.Contains("Ivo", app.Tekstovi());
            Assert.DoesNotContain("Konto: 1000", app.Tekstovi());
            Assert.Equal("ivo", Aplikacija.Na(() => App.CurrentProfil.Login));
        }

        [Fact]
        public void NoBankAccountsSaysTheBalancesAreNotSet()
        {
            using var app = Manager();
            lock (app.Stanje.Lock)
                app.Stanje.Data.Konta.RemoveAll(k => k.Tip == "banka");

            app.Tapni("Stanje Računa");

            app.CekajDijalog("Stanja žiro računa nisu postavljena");
            CekajSlobodno(app);
            // After the warning the Manager page stays on top and idle.
            Assert.Equal("Manager", app.Vrh.Title);
        }

        [Fact]
        public void DailyPosTurnoverShowsTodaysTakingsPerTillSortedAndRefreshed()
        {
            using var app = Manager();
            lock (app.Stanje.Lock)
            {
                // A second till in the other warehouse. Each Racun books one sale for today.
                app.Stanje.Data.Blagajne.Add(new Blagajna { Sifra = "POS2", Naziv = "Blagajna 2 Zagreb", Skladiste = "0000101" });
                Racun(app, "POS1", 3, 1.19m);   // 3.57
                Racun(app, "POS2", 2, 119m);    // 238.00
            }

            app.Tapni("Stanje POS Blagajni");
            var view = app.CekajStranicu<DnevniPrometiPOSView>();
            var lista = Aplikacija.Na(() => Aplikacija.Nadji<CollectionView>(view));
            string Prikaz() => Aplikacija.Na(() => string.Join(" | ", lista.ItemsSource.Cast<PrometPOS>().Select(p => $"{p.Sifra} {p.Naziv} {p.Iznos:0.00}")));
            Assert.Equal("POS1 Blagajna 1 Split 3.57 | POS2 Blagajna 2 Zagreb 238.00", Prikaz());
            // The header total is the sum over the tills, 3.57 + 238.00 = 241.57, formatted on the
            // main thread.
            Assert.Contains(Aplikacija.Na(() => $"{241.57m:N2} EUR"), app.Tekstovi());

            Aplikacija.Na(() => Aplikacija.Nadji<Picker>(view).SelectedItem = "Iznos silazno");
            Assert.Equal("POS2 Blagajna 2 Zagreb 238.00 | POS1 Blagajna 1 Split 3.57", Prikaz());
            // The chosen order is saved under the DnevniPrometi_Sort key.
            Assert.Equal("Iznos silazno", Aplikacija.Na(() => Helpers.KeyValueHelper.GetValueByKey(Shared.Constants.TypeOfKey.DnevniPrometi_Sort)));

            lock (app.Stanje.Lock)
                Racun(app, "POS1", 100, 1.50m);
            app.Alat("Refresh");
            // 100 at 1.50 adds 150.00 to POS1, making 3.57 + 150.00 = 153.57; sorting by amount
            // still puts POS2 first.
            app.Cekaj(() => Prikaz() == "POS2 Blagajna 2 Zagreb 238.00 | POS1 Blagajna 1 Split 153.57", "osvježen promet");
            // The total becomes 241.57 + 150.00 = 391.57.
            Assert.Contains(Aplikacija.Na(() => $"{391.57m:N2} EUR"), app.Tekstovi());
        }

        /// <summary>A till's sale of today as the back-end books it.</summary>
        static void Racun(Aplikacija app, string blagajna, decimal kolicina, decimal cijena)
        {
            // Callers hold State.Lock around Racun, since NoviDokument works on the shared
            // back-end state.
            var d = app.Stanje.NoviDokument("POS", 0, "", "", "Proknjizen");
            d.Blagajna = blagajna;
            d.Stavke.Add(new Stavka { StavkaId = 1, RobaID = 1, Kolicina = kolicina, Cijena = cijena });
        }

        [Fact]
        public void IosReportForTheChosenAccountSearchesFiltersSortsExpandsAndRefreshes()
        {
            using var app = Manager();

            app.Tapni("Potraživanja");
            IzaberiKonto(app, "1200");
            var ios = app.CekajStranicu<IOSPage>();
            CekajSlobodno(app);
            Assert.Equal("IOS", ios.Title);
            Assert.Equal(new[] { "Kupac Centrala d.o.o.=1550", "Kupac Centrala - Poslovnica Split=400", "Trgovina Mala j.d.o.o.=300" }, Redovi(ios));
            var t = app.Tekstovi();
            Assert.Contains("1200", t);
            // The debt total is the sum of the rows, 1550 + 400 + 300 = 2250.
            Assert.Equal(new[] { "Ukupno duguje:", "2.750,00 EUR", "Ukupno dospjelo:", "1.050,00 EUR", "Ukupno dugovanje: ", "2.250,00 EUR" },
                t.SkipWhile(x => x != "Ukupno duguje:").Take(6));
            // The chosen account is saved under IOS_KontoPotrazivanja, which lets a later open
            // skip the picker.
            Assert.Equal("1200", Aplikacija.Na(() => Helpers.KeyValueHelper.GetValueByKey(Shared.Constants.TypeOfKey.IOS_KontoPotrazivanja)));

            // search
            app.Alat("Pretraga");
            Aplikacija.Na(() => Aplikacija.Nadji<SearchBar>(ios).Text = "mala");
            // The lower-case "mala" finds "Trgovina Mala", so the search ignores case.
            Assert.Equal(new[] { "Trgovina Mala j.d.o.o.=300" }, Redovi(ios));
            Aplikacija.Na(() => Aplikacija.Nadji<SearchBar>(ios).Text = "");

            // only overdue: the branch with nothing due drops out, totals follow
            Aplikacija.Na(() => Aplikacija.Nadji<Switch>(ios).IsToggled = true);
            CekajSlobodno(app);
            Assert.Equal(new[] { "Kupac Centrala d.o.o.=1550", "Trgovina Mala j.d.o.o.=300" }, Redovi(ios));
            // With only overdue rows, the total is 1550 + 300 = 1850.
            Assert.Contains("1.850,00 EUR", app.Tekstovi());
            Aplikacija.Na(() => Aplikacija.Nadji<Switch>(ios).IsToggled = false);
            CekajSlobodno(app);

            // sort by total: first tap descending, second ascending
            app.Tapni("Ukupan dug ●");
            app.Tapni("Ukupan dug ▼");
            // After the two taps the rows run from the smallest total to the largest.
            Assert.Equal(new[] { "Trgovina Mala j.d.o.o.=300", "Kupac Centrala - Poslovnica Split=400", "Kupac Centrala d.o.o.=1550" }, Redovi(ios));

            // expand a row
            var lista = Aplikacija.Na(() => Aplikacija.Nadji<ListView>(ios));
            var red = Aplikacija.Na(() => lista.ItemsSource.Cast<IOSVisual>().First());
            app.Dodirni(lista, red);
            // Tapping a row sets the row model's IsVisible flag.
            Assert.True(red.IsVisible);
            // A cell is built from the ListView's ItemTemplate and bound to that row, so the test
            // can read what the expanded row shows.
            var redak = Aplikacija.Na(() => { var c = (ViewCell)lista.ItemTemplate.CreateContent(); c.BindingContext = red; return c.View; });
            var tekst = Aplikacija.Na(() => Aplikacija.Svi(redak).OfType<Label>().Select(l => l.Text).ToList());
            Assert.True(Aplikacija.Na(() => Aplikacija.Svi(redak).OfType<Grid>().All(g => g.IsVisible)));
            Assert.Equal(new[] { "Trgovina Mala j.d.o.o.", "300,00 EUR", "Dospjelo" }, tekst.Take(3));
            Assert.Contains("Duguje", tekst);

            // a new invoice in the ledger shows after Refresh (the report is generated again)
            Knjizi(app, "1200", 12, "2025-08-01", 100);
            app.Alat("Refresh");
            // The 100 posted for partner 12 on 1200 raises Trgovina Mala from 300 to 400 after
            // Refresh generates the report again.
            app.Cekaj(() => Redovi(ios).Contains("Trgovina Mala j.d.o.o.=400"), "osvježen IOS");
            CekajSlobodno(app);
        }

        [Fact]
        public void AgeingReportKeepsDueItemsByTheDueColumnAndTakesASingleAccountWithoutAsking()
        {
            using var app = Manager();

            // Index 1 picks the second "Potraživanja" button, which opens the due-date report.
            app.Tapni("Potraživanja", 1);
            IzaberiKonto(app, "1200");
            var dosp = app.CekajStranicu<IOSPage>();
            CekajSlobodno(app);
            Assert.Equal("Dospijeća", dosp.Title);
            // Due 1050 plus not yet due 1200 gives the same 2250 debt as the IOS report.
            Assert.Equal(new[] { "Ukupno dospjelo:", "1.050,00 EUR", "Ukupno nedospjelo:", "1.200,00 EUR", "Ukupno dugovanje: ", "2.250,00 EUR" },
                app.Tekstovi().SkipWhile(x => x != "Ukupno dospjelo:").Take(6));
            Assert.Equal("1200", Aplikacija.Na(() => Helpers.KeyValueHelper.GetValueByKey(Shared.Constants.TypeOfKey.Dospijeca_KontoPotrazivanja)));

            Aplikacija.Na(() => Aplikacija.Nadji<Switch>(dosp).IsToggled = true);
            CekajSlobodno(app);
            Assert.Equal(new[] { "Kupac Centrala d.o.o.=1550", "Trgovina Mala j.d.o.o.=300" }, Redovi(dosp));
            // Overdue-only drops the branch, whose 400 was all not yet due, so the not-due total
            // falls from 1200 to 800 while the due total stays 1050.
            Assert.Equal(new[] { "Ukupno dospjelo:", "1.050,00 EUR", "Ukupno nedospjelo:", "800,00 EUR" },
                app.Tekstovi().SkipWhile(x => x != "Ukupno dospjelo:").Take(4));

            app.Natrag();
            app.CekajStranicu("Manager");
            app.Tapni("Dugovanja", 1);
            // Payables use the single account 2200, so no picker appears. The wait also requires a
            // new IOSPage, not the one just closed.
            app.Cekaj(() => app.Vrh is IOSPage p && p != dosp, "Dospijeća dugovanja");
            CekajSlobodno(app);
            Assert.Contains("2200", app.Tekstovi());
            Assert.Equal(new[] { "Dobavljac Veliki d.d.=1700" }, Redovi(app.Vrh));
            // Due 1000 plus not due 700 make the supplier's 1700.
            Assert.Equal(new[] { "Ukupno dospjelo:", "1.000,00 EUR", "Ukupno nedospjelo:", "700,00 EUR" },
                app.Tekstovi().SkipWhile(x => x != "Ukupno dospjelo:").Take(4));
        }

        [Fact]
        public void SavedAccountAndStoredReportAreReusedAndAccountAndProfileCanBeChanged()
        {
            using var app = Manager();

            // backing out of the account picker leaves the menu free
            app.Tapni("Potraživanja");
            app.CekajStranicu<SelectKontaView>();
            app.Natrag();
            app.CekajStranicu("Manager");
            // Backing out of the account picker must leave the Manager page idle.
            CekajSlobodno(app);

            app.Tapni("Potraživanja");
            IzaberiKonto(app, "1201");
            var ios = app.CekajStranicu<IOSPage>();
            CekajSlobodno(app);
            Assert.Equal(new[] { "Kupac Centrala - Poslovnica Split=640" }, Redovi(ios));
            // The generated-at line identifies this copy of the report.
            var generirano = app.Tekstovi().Single(x => x.StartsWith("Generirano:"));
            app.Natrag();
            app.CekajStranicu("Manager");

            // the next open asks for no account and shows the report stored under a day ago
            Knjizi(app, "1201", 11, "2025-08-01", 60);
            app.Tapni("Potraživanja");
            ios = app.CekajStranicu<IOSPage>();
            CekajSlobodno(app);
            // The 60 posted to 1201 does not show, because the report stored at the first open is
            // reused with its Generirano line unchanged.
            Assert.Equal(new[] { "Kupac Centrala - Poslovnica Split=640" }, Redovi(ios));
            Assert.Contains(generirano, app.Tekstovi());

            app.Alat("Promijeni konto");
            IzaberiKonto(app, "1200");
            // Changing the account reloads the report for 1200, with its three rows, and saves the
            // new choice.
            app.Cekaj(() => Redovi(ios).Length == 3, "IOS konta 1200");
            CekajSlobodno(app);
            Assert.Contains("1200", app.Tekstovi());
            Assert.Equal("1200", Aplikacija.Na(() => Helpers.KeyValueHelper.GetValueByKey(Shared.Constants.TypeOfKey.IOS_KontoPotrazivanja)));

            // Ivo's profile: the report is asked for again under his login, which lacks right 9
            lock (app.Stanje.Lock)
                app.Stanje.Data.Korisnici.Single(k => k.Login == "ivo").Prava.Remove(9);
            app.Odaberi(Aplikacija.Na(() => Aplikacija.Nadji<Picker>(ios)), "Ivo");
            app.CekajDijalog("nedostaje pravo broj 9");
            CekajSlobodno(app);
            Assert.Contains("Ivo", app.Tekstovi());
        }

        [Fact]
        public void AnOlderWandOffersOnlyTheDefaultReceivableReport()
        {
            // The back-end reports an older version before any profile is added.
            using var app = Manager(s => s.Data.Postavke.Verzija = 2206020);

            app.Tapni("Stanje POS Blagajni");
            app.CekajDijalog("staroj verziji v.2206020");
            app.Tapni("Dugovanja");
            // The till report and the payables report only warn about the old version, so two such
            // messages must appear.
            app.Cekaj(() => Dialogs.All.Count(d => (d.Message ?? "").Contains("staroj verziji")) == 2, "drugo upozorenje");
            CekajSlobodno(app);
            Assert.Equal("Manager", app.Vrh.Title);

            // no account picker: the back-end's default receivable account, no "Promijeni konto"
            app.Tapni("Potraživanja");
            var ios = app.CekajStranicu<IOSPage>();
            CekajSlobodno(app);
            Assert.Equal(3, Redovi(ios).Length);
            // The default receivable account gives three rows and a 2.250,00 EUR total, the same
            // as account 1200.
            Assert.Contains("2.250,00 EUR", app.Tekstovi());
            Assert.DoesNotContain(ios.ToolbarItems, t => t.Text == "Promijeni konto");
        }
    }
}
