/*
 * End-to-end xUnit tests of profiles and the settings page's tools. Each test starts a fresh app,
 * usually adds profiles and opens ProfilPage through the "Postavke" toolbar item. It then drives
 * pickers, list context actions, entries, scanner views and dialogs the way a user would.
 * Assertions check both what the UI shows and what ends up in stored key values, profile records,
 * files and the outbox.
 */
using System;
using System.IO;
using System.Linq;
using AndroidStandIn;
using Xamarin.Forms;
using Xunit;
using ZALVERO.Helpers;
using ZALVERO.Models.Db;
using ZALVERO.Shared.Constants;
using ZALVERO.Views.Scanner;
using ZXing.Net.Mobile.Forms;

namespace ZALVERO.Tests
{
    /// <summary>Profiles and the settings page's tools.</summary>
    public class ProfiliTests
    {
        /// <summary>
        /// Triggers the "Postavke" toolbar item and waits until ProfilPage is shown. The page is
        /// returned so callers can read its ProfilPopis.
        /// </summary>
        private static ProfilPage Postavke(Aplikacija app)
        {
            app.Alat("Postavke");
            return app.CekajStranicu<ProfilPage>();
        }

        /// <summary>
        /// Returns the ListView under app.Vrh. Its TemplatedItems expose each row's context
        /// actions, and tests tap rows of it.
        /// </summary>
        private static ListView Popis(Aplikacija app) => Aplikacija.Na(() => Aplikacija.Nadji<ListView>(app.Vrh));

        /// <summary>
        /// Copies the names into an array so assertions compare them in list order, e.g. {
        /// "Glavni", "Glavni.1" } after a copy.
        /// </summary>
        private static string[] Nazivi(ProfilPage p) => Aplikacija.Na(() => p.ProfilPopis.Select(x => x.Naziv).ToArray());

        [Fact]
        public void ChoosingAnotherProfileMakesItActiveAndTheSwitchStoresBiometrics()
        {
            // The using disposes the app at the end of each test, so every test starts from its
            // own fresh state.
            using var app = Aplikacija.Pokreni();
            app.DodajProfil(Aplikacija.Ana, "Ana");
            app.DodajProfil(Aplikacija.Ivo, "Ivo");
            // The header shows the active profile's name with the first and last name in
            // parentheses; Ivo, added last, is active.
            Assert.Equal("Ivo (Ivo Babic)", Aplikacija.Na(() => IzbornikPage.NaslovSlimLabel.Text));

            Postavke(app);
            var picker = Aplikacija.Na(() => Aplikacija.Nadji<Picker>(app.Vrh, p => p.Title == "Izbor profila"));
            // Index 1 is the second profile added, Ivo, matching the header above.
            Assert.Equal(1, Aplikacija.Na(() => picker.SelectedIndex));
            // SifraPOS is set before switching so the later assertion can show that changing the
            // profile empties it.
            Aplikacija.Na(() => KeyValueHelper.InsertOrUpdate(TypeOfKey.SifraPOS, "POS1"));
            Aplikacija.Na(() => picker.SelectedIndex = 0);
            // Turning the switch on is what makes BiometricAuthentication read "1" below.
            Aplikacija.Na(() => Aplikacija.Nadji<Switch>(app.Vrh).IsToggled = true);
            app.Natrag();
            app.CekajStranicu("Izbornik");

            Assert.Equal("Ana (Ana Horvat)", Aplikacija.Na(() => IzbornikPage.NaslovSlimLabel.Text));
            // Expected after choosing index 0: Ana's login, AktivniProfil "0", SifraPOS cleared to
            // "" and biometrics "1".
            Assert.Equal(("ana", "0", "", "1"), Aplikacija.Na(() => (App.CurrentProfil.Login, KeyValueHelper.GetValueByKey(TypeOfKey.AktivniProfil),
                KeyValueHelper.GetValueByKey(TypeOfKey.SifraPOS), KeyValueHelper.GetValueByKey(TypeOfKey.BiometricAuthentication))));

            // With a copy of Ana below, Ivo chosen and Ana deleted above him, Ivo stays the active profile.
            Postavke(app);
            picker = Aplikacija.Na(() => Aplikacija.Nadji<Picker>(app.Vrh, p => p.Title == "Izbor profila"));
            // The actions are those of row 0, which holds Ana before the copy; both KOPIRAJ and
            // OBRIŠI below are taken from this same list.
            var akcije = Aplikacija.Na(() => ((ViewCell)Popis(app).TemplatedItems[0]).ContextActions.ToList());
            Aplikacija.Na(() => ((IMenuItemController)akcije.Single(a => a.Text == "KOPIRAJ")).Activate());
            Aplikacija.Na(() => picker.SelectedIndex = 1);
            Aplikacija.Na(() => ((IMenuItemController)akcije.Single(a => a.Text == "OBRIŠI")).Activate());
            // Before the delete the list is Ana, Ivo, Ana's copy with Ivo at index 1. Removing Ana
            // shifts Ivo to index 0, so AktivniProfil must be "0".
            Assert.Equal(("Ivo", "0"), Aplikacija.Na(() => ((string)picker.SelectedItem, KeyValueHelper.GetValueByKey(TypeOfKey.AktivniProfil))));
        }

        [Fact]
        public void DodajAsksForANameAndOpensItsSettingsCancelAddsNothing()
        {
            using var app = Aplikacija.Pokreni();
            var stranica = Postavke(app);
            app.Alat("Dodaj");
            // While the name prompt is open, no profile has been added to the list.
            app.CekajDijalog("Unesite naziv novog profila:");
            Assert.Empty(Nazivi(stranica));

            // Going back dismisses the prompt and returns to the menu, and no profile has been
            // created.
            app.Natrag();
            app.CekajStranicu("Izbornik");
            app.DodajProfil(Aplikacija.Ana, "Skladište");
            app.CekajToast("Postavke spremljene.");
            // Single also asserts that exactly one profile record was stored.
            var profil = Aplikacija.Na(() => DependencyService.Get<Interfaces.IFileHelper>().SelectAllProfil().Single());
            Assert.Equal(("Skladište", app.Url, "Ana", "Horvat", "web1", "ana", "wand1"),
                (profil.Naziv, profil.UrlAdresa, profil.Ime, profil.Prezime, profil.WebSifra, profil.Login, profil.WandSifra));
        }

        [Fact]
        public void ProfileQrFillsANewProfileAndAWrongQrIsRefused()
        {
            using var app = Aplikacija.Pokreni();
            var stranica = Postavke(app);
            app.Alat("Napuni postavke profila");
            var skener = app.CekajStranicu<MainScanner>();
            var kamera = Aplikacija.Na(() => Aplikacija.Nadji<ZXingScannerView>(skener));

            // Text that is not a profile QR is refused, and the camera resumes analysing.
            Aplikacija.Na(() => kamera.Scan("nešto drugo"));
            app.CekajDijalog("Skenirali ste pogrešan QR kod.");
            app.Cekaj(() => kamera.IsAnalyzing, "ponovno skeniranje");

            // Lines after the header: name, URL, first name, last name, web password and login.
            // There is no wand password line, so the last entry stays "".
            Aplikacija.Na(() => kamera.Scan($"#4DIMCPostavke\nSkladiste\n{app.Url}\nAna\nHorvat\nweb1\nana"));
            app.CekajStranicu<SettingsPage>();
            // The name entry holds "127", not the QR's "Skladiste". The profile already appears in
            // the list under that name before any save.
            Assert.Equal(new[] { "127", app.Url, "Ana", "Horvat", "web1", "ana", "" }, app.Unosi().Select(u => u.Text ?? "").ToArray());
            Assert.Equal(new[] { "127" }, Nazivi(stranica));
        }

        [Fact]
        public void EditCopyAndDeleteAProfileEmptyUrlIsRefused()
        {
            using var app = Aplikacija.Pokreni();
            app.DodajProfil(Aplikacija.Ana);
            var stranica = Postavke(app);
            var popis = Popis(app);

            // Tapping the row opens SettingsPage; entry 0 is the name and entry 1 the URL.
            app.Dodirni(popis, Aplikacija.Na(() => stranica.ProfilPopis[0]));
            app.CekajStranicu<SettingsPage>();
            var unosi = app.Unosi();
            app.Upisi(unosi[1], "");
            app.Alat("Spremi");
            app.CekajToast("URL Adresa je prazna!");
            // A URL without a scheme passes the emptiness check but is refused with a dialog.
            app.Upisi(unosi[1], "127.0.0.1");
            app.Alat("Spremi");
            app.CekajDijalog("nije naveden protokol");
            app.Upisi(unosi[0], "Glavni");
            app.Upisi(unosi[1], app.Url);
            app.Alat("Spremi");
            app.CekajStranicu("Postavke");
            Assert.Equal(new[] { "Glavni" }, Nazivi(stranica));

            var akcije = Aplikacija.Na(() => ((ViewCell)popis.TemplatedItems[0]).ContextActions.ToList());
            // The copy is appended as the second row, so index 1 is the new profile.
            var kopija = Aplikacija.Na(() =>
            {
                ((IMenuItemController)akcije.Single(a => a.Text == "KOPIRAJ")).Activate();
                return stranica.ProfilPopis[1];
            });
            Assert.Equal(new[] { "Glavni", "Glavni.1" }, Nazivi(stranica));
            // A non-zero Id shows that the copy was stored, not only listed.
            Assert.NotEqual(0, kopija.Id);

            app.Dodirni(popis, Aplikacija.Na(() => stranica.ProfilPopis[1]));
            app.CekajStranicu<SettingsPage>();
            // The answer is registered before the delete, so the confirmation dialog it raises is
            // answered "DA".
            app.Odgovori(d => "DA");
            app.Alat("Delete");
            app.CekajToast("Profil \"Glavni.1\" izbrisan.");
            app.CekajStranicu("Postavke");
            // The remaining profile is deleted through the first row's actions captured earlier.
            Aplikacija.Na(() => ((IMenuItemController)akcije.Single(a => a.Text == "OBRIŠI")).Activate());
            Assert.Empty(Nazivi(stranica));
            Assert.Empty(Aplikacija.Na(() => DependencyService.Get<Interfaces.IFileHelper>().SelectAllProfil()));
            // With no profile left, AktivniProfil is stored as "-1".
            Assert.Equal("-1", Aplikacija.Na(() => KeyValueHelper.GetValueByKey(TypeOfKey.AktivniProfil)));
        }

        [Fact]
        public void ChangePinNeedsTheCurrentPinAndTwoEqualNewOnes()
        {
            using var app = Aplikacija.Pokreni();
            Postavke(app);
            app.Alat("Promjena PIN-a");
            app.CekajStranicu("Promjena PIN-a");
            var unosi = app.Unosi();

            // A wrong current PIN is refused even when both new PINs match.
            app.Upisi(unosi[0], "0000");
            app.Upisi(unosi[1], "5678");
            app.Upisi(unosi[2], "5678");
            app.Alat("Potvrdi");
            app.CekajDijalog("Neispravni podaci.");

            // The current PIN is now correct, but the two new entries (5678, 5679) differ.
            app.Upisi(unosi[0], Aplikacija.Pin);
            app.Upisi(unosi[2], "5679");
            app.Alat("Potvrdi");
            app.CekajDijalog("Nove PIN zaporke nisu usklađene.");

            app.Upisi(unosi[1], "5678");
            app.Upisi(unosi[2], "5678");
            app.Alat("Potvrdi");
            app.CekajToast("Uspješna promjena PIN-a.");
            app.CekajStranicu("Postavke");

            // After a restart the PIN screen comes first, so the menu opens only if 5678 was
            // stored as the new PIN.
            app.PonovoPokreni();
            app.Upisi(app.Unosi()[0], "5678");
            app.CekajStranicu("Izbornik");
        }

        [Fact]
        public void TestScannerShowsTextOffersAProfileAndOpensLinks()
        {
            using var app = Aplikacija.Pokreni();
            Postavke(app);
            app.Klik("Test skener");
            var skener = app.CekajStranicu<MainScanner>();
            var kamera = Aplikacija.Na(() => Aplikacija.Nadji<ZXingScannerView>(skener));
            // Clears the record of opened links so only links opened by this test are counted.
            Xamarin.Essentials.Launcher.Opened.Clear();

            // A plain code is shown as the message of the "Rezultat" dialog.
            Aplikacija.Na(() => kamera.Scan("3850001000015"));
            Assert.Equal("3850001000015", app.CekajDijalog("Rezultat").Message);
            app.Cekaj(() => kamera.IsAnalyzing, "ponovno skeniranje");

            // A URL is handed to the launcher instead of being shown.
            Aplikacija.Na(() => kamera.Scan("https://example.org/a"));
            app.Cekaj(() => Xamarin.Essentials.Launcher.Opened.Contains("https://example.org/a"), "otvaranje poveznice");
            app.Cekaj(() => kamera.IsAnalyzing, "ponovno skeniranje");

            // Accepting the prompt for the business card makes the app open the card's URL.
            app.Odgovori(d => d.Accept);
            Aplikacija.Na(() => kamera.Scan("BEGIN:VCARD\nFN:Ana\nURL:https://example.org/v\nEND:VCARD"));
            app.Cekaj(() => Xamarin.Essentials.Launcher.Opened.Contains("https://example.org/v"), "poveznicu iz vizitke");
            app.Cekaj(() => kamera.IsAnalyzing, "ponovno skeniranje");

            // In the test scanner a profile QR is announced first and then opens SettingsPage
            // filled from it. Entry 2 holds the first name.
            Aplikacija.Na(() => kamera.Scan($"#4DIMCPostavke\nSkladiste\n{app.Url}\nAna\nHorvat\nweb1\nana"));
            app.CekajDijalog("Detektiran je 4D Wand ZALVERO Profil.");
            app.CekajStranicu<SettingsPage>();
            Assert.Equal("Ana", app.Unosi()[2].Text);
        }

        [Fact]
        public void TestSolnevanEchoesThroughTheSocket()
        {
            using var app = Aplikacija.Pokreni();
            app.DodajProfil(Aplikacija.Ana);
            Postavke(app);

            app.Klik("Test PS Solnevan");
            // The dialog message includes the socket's echoed reply.
            Assert.Contains("[Rezultat]: Echo", app.CekajDijalog("Provjera je uspješno izvršena.").Message);
        }

        [Fact]
        public void ResetDeletesTheDataFolderOnlyAfterBothConfirmations()
        {
            using var app = Aplikacija.Pokreni();
            // A NAR subfolder is created under 4DW so the reset has a non-empty data folder to
            // remove.
            var mapa = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "4DW");
            Directory.CreateDirectory(Path.Combine(mapa, "NAR"));
            Postavke(app);

            // The handler returns true only for the "Jeste li sigurni" question. The second
            // warning is declined, so the folder must survive.
            app.Odgovori(d => d.Message.StartsWith("Jeste li sigurni"));
            app.Alat("Reset podataka");
            app.CekajDijalog("Ovom operacijom će se pobrisati SVE");
            Assert.True(Directory.Exists(mapa));

            // Answering "DA" to every dialog passes both confirmations, and the folder is deleted.
            app.Odgovori(d => "DA");
            app.Alat("Reset podataka");
            app.Cekaj(() => !Directory.Exists(mapa), "brisanje mape 4DW");
        }

        [Fact]
        public void SentDocumentsAreUploadedAndNothingSentIsSaid()
        {
            using var app = Aplikacija.Pokreni();
            app.DodajProfil(Aplikacija.Ana);
            Postavke(app);
            app.Alat("Pošalji SVE završene dokumente");
            // With no documents stored yet, the send reports that nothing was sent.
            app.CekajDijalog("Na aktivnom profilu nije poslan ni jedan dokument.");

            Aplikacija.Na(() =>
            {
                var datoteke = DependencyService.Get<Interfaces.ISaveAndLoad>();
                // Writes a document for "Kupac" and then moves it. This leaves one file for the
                // next send to upload.
                datoteke.SaveText("Kupac", "260101-120000", "A1;2,00");
                datoteke.MoveFile("Kupac", "260101-120000");
            });
            app.Alat("Pošalji SVE završene dokumente");
            app.CekajDijalog("Dokumenti su poslani.");
            // The upload appears in the outbox as a single entry of kind "Datoteka".
            var poslano = app.Stanje.Outbox.Single(o => o.Vrsta == "Datoteka");
            Assert.Equal("A1;2,00", File.ReadAllText(poslano.Datoteka));
            Assert.EndsWith("-NAR_Kupac_260101-120000.csv", poslano.Datoteka);
            // The subject carries the user's full name URL-encoded, with the space written as %20.
            Assert.Contains("kor=Ana%20Horvat", poslano.Naslov);
        }

        [Fact]
        public void AboutNamesTheUserAndTheLicenceOpensInTheBrowser()
        {
            using var app = Aplikacija.Pokreni();
            app.DodajProfil(Aplikacija.Ana);
            Postavke(app);
            // Cleared so the licence check sees only the link opened here.
            Xamarin.Essentials.Launcher.Opened.Clear();

            app.Alat("O programu");
            // The about dialog names the active profile's first and last name.
            Assert.Contains("Trenutni korisnik: Ana Horvat", app.CekajDijalog("Informacije").Message);
            app.Alat("Licenca ZXing");
            app.Cekaj(() => Xamarin.Essentials.Launcher.Opened.Contains("https://github.com/Redth/ZXing.Net.Mobile/blob/master/LICENSE.txt"), "licencu");
        }
    }
}
