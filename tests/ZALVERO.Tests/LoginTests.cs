/*
 * Covers login and the main menu: a wrong and a right PIN, fingerprint login through the test
 * sensor, the menu's checks of the active profile's credentials, and leaving the app.
 * PonovoPokreni restarts on the same data, with the PIN already set, to reach Login.
 */
using AndroidStandIn;
using Plugin.Fingerprint;
using System;
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace ZALVERO.Tests
{
    /// <summary>Log in (PIN, fingerprint) and the main menu.</summary>
    public class LoginTests
    {
        [Fact]
        public void PinOpensTheMenuAndAWrongPinIsRefused()
        {
            using var app = Aplikacija.Pokreni();
            app.PonovoPokreni();
            var pin = app.Unosi()[0];

            // No button is pressed: a wrong four-digit PIN alone brings up the dialog.
            app.Upisi(pin, "9999");
            app.CekajDijalog("Pogrešan PIN");
            // A refused PIN keeps Login on top and clears the field.
            Assert.Equal(("Login", ""), (app.Vrh.Title, Aplikacija.Na(() => pin.Text)));

            app.Upisi(pin, Aplikacija.Pin);
            app.CekajStranicu("Izbornik");
        }

        [Fact]
        public void FingerprintLogsInWhenTheSwitchIsOnAndARefusedFingerStaysOnLogin()
        {
            using var app = Aplikacija.Pokreni();
            app.Alat("Postavke");
            app.CekajStranicu("Postavke");
            // The only switch used here is the first one on the settings page; it turns on the
            // fingerprint login that the next start relies on.
            Aplikacija.Na(() => Aplikacija.Nadji<Switch>(app.Vrh).IsToggled = true);

            // The sensor is set to refuse the finger. The Aplikacija constructor sets it back to
            // null for every test.
            CrossFingerprint.SetSensor(false);
            app.PonovoPokreni();
            app.CekajToast("Neispravna autentifikacija");
            Assert.Equal("Login", app.Vrh.Title);

            CrossFingerprint.SetSensor(true);
            app.PonovoPokreni();
            app.CekajStranicu("Izbornik");
        }

        [Fact]
        public void MenuShowsTheProfileAndItsButtonsCheckProfileAndCredentials()
        {
            using var app = Aplikacija.Pokreni();
            Assert.Equal(8, Aplikacija.Na(() => Aplikacija.Svi(app.Vrh).OfType<Button>().Count()));

            app.Klik("Narudžba");
            app.CekajDijalog("Za nastavak rada potrebno je u odabrati radni profil.");

            app.DodajProfil(new Korisnik("", "", "", "", ""), "Prazan");
            // The menu title is the profile name followed by the user's first and last names in
            // brackets, both empty here.
            Assert.Equal("Prazan ()", Aplikacija.Na(() => IzbornikPage.NaslovSlimLabel.Text));
            app.Klik("Narudžba");
            app.CekajDijalog("(Ime, Prezime i Web Šifra)");
            app.Klik("POS");
            app.CekajDijalog("4D Wand Korisnik i Šifra");
            Assert.Equal("Izbornik", app.Vrh.Title);

            app.DodajProfil(Aplikacija.Ana);
            Assert.Equal("Test (Ana Horvat)", Aplikacija.Na(() => IzbornikPage.NaslovSlimLabel.Text));
            app.Klik("Narudžba");
            app.CekajStranicu<ZALVERO.Pages.IzborPartneraPage>();
        }

        [Fact]
        public void IzlazAndBackAskBeforeClosingTheApp()
        {
            using var app = Aplikacija.Pokreni();
            Android.App.Activity zatvorena = null;
            Action<Android.App.Activity> zatvori = a => zatvorena = a;
            // The handler is removed at the end because Launcher's event outlives this test.
            Launcher.Finished += zatvori;

            app.Natrag();
            app.CekajDijalog("Želite li se odjaviti iz aplikacije?");
            Assert.Null(zatvorena);

            // Every dialog is now answered "DA", so the question asked by "Izlaz" is accepted and
            // the activity finishes.
            app.Odgovori(d => "DA");
            app.Alat("Izlaz");
            app.Cekaj(() => zatvorena != null, "zatvaranje aplikacije");
            Launcher.Finished -= zatvori;
        }
    }
}
