using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AndroidStandIn;
using Microsoft.AspNetCore.Builder;
using Solnevan;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZALVERO.Tests
{
    /// <summary>
    /// Starts the back-end replacement on a free loopback port and the app through MainActivity,
    /// with HOME at a temp folder emptied for each test, and acts on the pages as a user does.
    /// </summary>
    public sealed partial class Aplikacija : IDisposable
    {
        public static readonly string Home = Path.Combine(Path.GetTempPath(), "zalvero-tests-" + Environment.ProcessId);
        public const string Pin = "1234";

        /// <summary>Seed users of stubs/Solnevan/data.json.</summary>
        public static readonly Korisnik Ana = new Korisnik("Ana", "Horvat", "web1", "ana", "wand1");
        public static readonly Korisnik Ivo = new Korisnik("Ivo", "Babic", "web2", "ivo", "wand2");

        static Aplikacija()
        {
            Directory.CreateDirectory(Home);
            Environment.SetEnvironmentVariable("HOME", Home);
            MainThread.Timeout = TimeSpan.FromSeconds(30);
        }

        public WebApplication Server { get; }
        public string Url { get; }
        public State Stanje => Server.GetState();

        private Aplikacija()
        {
            MainThread.Restart();
            SQLite.SQLiteAsyncConnection.ResetPool();
            foreach (var dir in Directory.GetDirectories(Home))
                Directory.Delete(dir, true);
            Dialogs.Responder = null;
            Dialogs.Clear();
            Screen.Clear();
            Plugin.Fingerprint.CrossFingerprint.SetSensor(null);
            Android.Net.ConnectivityManager.Connected = true;
            _greske = MainThread.Errors.Count;
            Server = Solnevan.Server.StartAsync().GetAwaiter().GetResult();
            Url = Server.Address();
        }

        /// <summary>
        /// The app from its start: the permissions page, "Nastavak", the first-run page; with a PIN
        /// it is set and the main menu shown.
        /// </summary>
        public static Aplikacija Pokreni(bool saPinom = true)
        {
            var app = new Aplikacija();
            Launcher.Start(typeof(ZALVERO.Droid.MainActivity).Assembly);
            app.CekajStranicu("Prava pristupa");
            app.Klik("Nastavak");
            app.CekajStranicu("Setup");
            if (saPinom)
            {
                app.Upisi(app.Unosi()[0], Pin);
                app.Upisi(app.Unosi()[1], Pin);
                app.Klik("Potvrdi");
                app.CekajStranicu("Izbornik");
            }
            return app;
        }

        /// <summary>From the main menu: "Postavke", "Dodaj" a profile for the user, "Spremi", make it active, back.</summary>
        public void DodajProfil(Korisnik k, string naziv = "Test")
        {
            Alat("Postavke");
            CekajStranicu("Postavke");
            Odgovori(d => d.Kind == DialogKind.Prompt ? naziv : null);
            Alat("Dodaj");
            CekajStranicu<SettingsPage>();
            var unosi = Unosi();
            // Naziv, URL Adresa, Ime, Prezime, Web šifra, Korisnik, Wand šifra
            Upisi(unosi[1], Url);
            Upisi(unosi[2], k.Ime);
            Upisi(unosi[3], k.Prezime);
            Upisi(unosi[4], k.WebSifra);
            Upisi(unosi[5], k.Login);
            Upisi(unosi[6], k.WandSifra);
            Alat("Spremi");
            CekajStranicu("Postavke");
            var picker = Na(() => Nadji<Picker>(Vrh, p => p.Title == "Izbor profila"));
            Na(() => picker.SelectedIndex = picker.Items.IndexOf(naziv));
            Natrag();
            CekajStranicu("Izbornik");
        }

        public Page Vrh => Screen.Top;

        public static T Na<T>(Func<T> f) => MainThread.Run(f);

        public static void Na(Action a) => MainThread.Run(a);

        public void Cekaj(Func<bool> uvjet, string sto, int sekundi = 20)
        {
            if (!MainThread.WaitUntil(uvjet, TimeSpan.FromSeconds(sekundi)))
                Assert.Fail($"Čekao sam {sto}; na vrhu je \"{Vrh?.Title}\" ({Vrh?.GetType().Name}). Dijalozi: {string.Join(" | ", Dialogs.All)}. Greške: {string.Join(" | ", MainThread.Errors)}");
        }

        public void CekajStranicu(string naslov) => Cekaj(() => Vrh?.Title == naslov, "stranicu " + naslov);

        public T CekajStranicu<T>() where T : Page
        {
            Cekaj(() => Vrh is T, "stranicu " + typeof(T).Name);
            return (T)Vrh;
        }

        /// <summary>Waits for an alert, action sheet or prompt whose title or message contains the text.</summary>
        public Dialog CekajDijalog(string tekst)
        {
            Dialog nadjen = null;
            Cekaj(() => (nadjen = Dialogs.All.LastOrDefault(d => (d.Title ?? "").Contains(tekst) || (d.Message ?? "").Contains(tekst))) != null, "dijalog " + tekst);
            return nadjen;
        }

        public void CekajToast(string tekst) => Cekaj(() => Screen.Toasts.Any(t => t.Contains(tekst)), "toast " + tekst);

        /// <summary>How the user answers what the app asks: a bool or a button's text, a prompt's text, null to cancel.</summary>
        public void Odgovori(Func<Dialog, object> odgovor) => Dialogs.Responder = odgovor;

        public static IEnumerable<Element> Svi(Element root)
        {
            if (root == null)
                yield break;
            yield return root;
            foreach (var child in ((IElementController)root).LogicalChildren)
                foreach (var e in Svi(child))
                    yield return e;
        }

        public static T Nadji<T>(Element root, Func<T, bool> uvjet = null) where T : Element =>
            Svi(root).OfType<T>().FirstOrDefault(e => uvjet == null || uvjet(e));

        public List<Entry> Unosi() => Na(() => Svi(Vrh).OfType<Entry>().ToList());

        public void Upisi(Entry unos, string tekst) => Na(() => unos.Text = tekst);

        public void Klik(string tekst)
        {
            Cekaj(() => Nadji<Button>(Vrh, b => b.Text?.Trim() == tekst) != null, "gumb " + tekst);
            Na(() => ((IButtonController)Nadji<Button>(Vrh, b => b.Text?.Trim() == tekst)).SendClicked());
        }

        public void Alat(string tekst)
        {
            Cekaj(() => Vrh?.ToolbarItems.Any(t => t.Text == tekst) == true, "alat " + tekst);
            Na(() => ((IMenuItemController)Vrh.ToolbarItems.First(t => t.Text == tekst)).Activate());
        }

        /// <summary>The phone's back button: the top modal page or the main page gets it first, as on Android.</summary>
        public void Natrag() => MainThread.Post(() =>
        {
            var modal = Application.Current.MainPage.Navigation.ModalStack.LastOrDefault();
            if (modal == null)
                Application.Current.MainPage.SendBackButtonPressed();
            else if (!modal.SendBackButtonPressed())
                modal.Navigation.PopModalAsync();
        });

        /// <summary>A row of a ListView is tapped.</summary>
        public void Dodirni(ListView lista, object stavka) => Na(() =>
        {
            var redak = lista.ItemsSource.Cast<object>().ToList().IndexOf(stavka);
            lista.NotifyRowTapped(redak, null);
        });

        private readonly int _greske;

        /// <summary>What escaped on the main thread would have crashed the app on a phone.</summary>
        public void Dispose()
        {
            Dialogs.Responder = null;
            Server.StopAsync().GetAwaiter().GetResult();
            Assert.Empty(MainThread.Errors.Skip(_greske));
        }
    }

    public sealed record Korisnik(string Ime, string Prezime, string WebSifra, string Login, string WandSifra);
}
