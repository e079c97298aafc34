/*
 * Builds the application's shared static state and handles its lifecycle. The constructor
 * registers colour and style resources, creates the sound helper, calls the save/load service's
 * migration and opens the login page inside a navigation page. OnStart adds default entries for
 * missing persisted property keys. It then creates the communicator and task helpers, reads screen
 * size, profile and culture, and finally awaits opening the socket. OnSleep and OnResume find the
 * login page in the navigation stack and, on platforms other than iOS, cancel its token source or
 * refocus its authentication.
 */
using ZXing.Net.Mobile.Forms;
using System;
using Xamarin.Forms;
using System.Net.Http;
using Xamarin.Essentials;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using ZALVERO.Interfaces;
using ZALVERO.Views;
using Xamarin.Forms.Xaml;

namespace ZALVERO
{
    public class App : Application
    {
        /// <summary>
        /// Backing field for Novac; reads and writes both turn null, empty or whitespace into "kn".
        /// </summary>
        private static string _novac;

        public static bool IsiOS => (Device.RuntimePlatform == "iOS");

        public static Extensions.Komunikator Solnevan { get; set; }

        public static Extensions.Taskmania Taskmania { get; set; }

        public static double ScreenSize { get; set; }

        public static Models.Db.Profil CurrentProfil { get; set; }

        public static System.Globalization.CultureInfo CurrentCulture { get; set; }

        public static Helpers.SoundHelper Sound { get; set; }

        public static string Novac
        {
            get
            {
                // Lazy default, so the getter never returns null or whitespace even if nothing was
                // ever assigned.
                if (string.IsNullOrWhiteSpace(_novac))
                    _novac = "kn";
                return _novac;
            }
            set
            {
                // A blank value stores the default instead of itself: setting "  " and then
                // reading gives "kn".
                if (string.IsNullOrWhiteSpace(value))
                {
                    _novac = "kn";
                    return;
                }

                _novac = value;
            }
        }
        
        public static int WandVerzija { get; set; }

        public static IEnumerable<string> ObavezanUnosSerijskih { get; set; }

        public static bool InventuraPrikazZalihe { get; set; }

        public App()
        {
            Resources = new ResourceDictionary
            {
                { "Primary", Shared.Constants.ColorZALVERO.Primary },
                { "SecondaryTextColor", Shared.Constants.ColorZALVERO.InfoDark },
                { "GreyColor", Shared.Constants.ColorZALVERO.Info },
                { "ColorTextSecondary", Shared.Constants.ColorZALVERO.Info },
                { "CheckBoxSwitchVSM", new VisualStateGroupList() },
                { "LabelIdentStyle", new Style(typeof(Span)) },
                { "UndefinedEditorValueStyle", new Style(typeof(Editor)) }
            };
            Sound = new Helpers.SoundHelper();
            // The migration call runs before the login page is constructed, so that page is built
            // only after it returns.
            DependencyService.Get<ISaveAndLoad>().MigrateToPersonalSpace();

            // The root page of your application
            MainPage = new NavigationPage(new LoginPage())
            {
                BarBackgroundColor = Shared.Constants.ColorZALVERO.Primary,
                BarTextColor = Color.FromHex("fff")
            };
        }

        protected override async void OnStart()
        {
            // Keys are seeded before anything else in OnStart and existing values are left
            // untouched, so only missing keys get defaults.
            CreatePropertyKey("osobaID", typeof(int));
            CreatePropertyKey("partner", typeof(string));
            CreatePropertyKey("skladiste", typeof(string));
            CreatePropertyKey("ime", typeof(string));
            CreatePropertyKey("prezime", typeof(string));
            CreatePropertyKey("autoComplete", typeof(bool));

            // Handle when your app starts
            Solnevan = new Extensions.Komunikator();
            Taskmania = new Extensions.Taskmania();
            ScreenSize = DependencyService.Get<IMessage>().Screen();
            CurrentProfil = new Models.Db.Profil();
            CurrentProfil.UpdateToCurrentProfil();
            // iOS builds the culture from the region code reported by the IMessage service; other
            // platforms take the current culture. OnResume repeats this so a change made while the
            // app was in the background is picked up.
            CurrentCulture = IsiOS ? new System.Globalization.CultureInfo(DependencyService.Get<IMessage>().RegionCode()) : System.Globalization.CultureInfo.CurrentCulture;
            // Last step of startup, so nothing in OnStart depends on the code after the await
            // returning to the UI thread.
            await Solnevan.OpenSocketAsync().ConfigureAwait(false);
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
            var loginPage = (LoginPage)Current.MainPage.Navigation.NavigationStack.ToList().FirstOrDefault(p => p.GetType().Name == "LoginPage");
            // FirstOrDefault yields null when no LoginPage is on the stack, which the null check
            // covers; a page without a token source is also skipped.
            if (loginPage != null && !IsiOS && loginPage.tokenSource != null)
                loginPage.tokenSource.Cancel();
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
            CurrentCulture = IsiOS ? new System.Globalization.CultureInfo(DependencyService.Get<IMessage>().RegionCode()) : System.Globalization.CultureInfo.CurrentCulture;
            var loginPage = (LoginPage)Current.MainPage.Navigation.NavigationStack.ToList().FirstOrDefault(p => p.GetType().Name == "LoginPage");
            // Only non-iOS platforms refocus authentication, mirroring the non-iOS-only
            // cancellation in OnSleep.
            if (loginPage != null && !IsiOS)
                loginPage.FocusAuth();
        }

        /// <summary>
        /// Picks the default by type: int keys get the string "0" rather than a number, bool keys
        /// get false, every other type gets an empty string.
        /// </summary>
        private void CreatePropertyKey(string key, Type type)
        {
            if (type == typeof(int))
            {
                if (!Application.Current.Properties.ContainsKey(key))
                    Application.Current.Properties[key] = "0";
            }
            else if (type == typeof(bool))
            {
                if (!Application.Current.Properties.ContainsKey(key))
                    Application.Current.Properties[key] = false;
            }
            else
            {
                if (!Application.Current.Properties.ContainsKey(key))
                    Application.Current.Properties[key] = string.Empty;
            }
        }
    }
}
