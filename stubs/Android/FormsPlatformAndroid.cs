// Stands in for Xamarin.Forms.Platform.Android: Forms.Init (the platform services Forms needs and
// the DependencyService registrations) and FormsAppCompatActivity (LoadApplication). Pages, alerts
// and toasts are "rendered" by AndroidStandIn.Screen and AndroidStandIn.Dialogs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>As on Android: installs Device.PlatformServices and the system resources, and lets
        /// DependencyService find the [assembly: Dependency] services of the loaded assemblies, among
        /// them the activity's own (the Droid head).</summary>
        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            Device.PlatformServices = new Platform.Android.AndroidPlatformServices();
            Registrar.ExtraAssemblies = new[] { activity.GetType().Assembly };
            DependencyService.Register<ISystemResourcesProvider, Platform.Android.ResourcesProvider>();
            global::AndroidStandIn.Dialogs.Listen();
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        private Application _application;

        protected override void OnCreate(global::Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        /// <summary>Shows the application's pages. Start is sent once OnCreate has returned, as
        /// Android's OnStart does, and the first page appears after it.</summary>
        protected void LoadApplication(Application application)
        {
            _application = application ?? throw new ArgumentNullException(nameof(application));
            Application.SetCurrentApplication(application);
            global::AndroidStandIn.MainThread.Post(application.SendStart);
            global::AndroidStandIn.Screen.Show(application);
        }

        internal override void PerformStop()
        {
            _application?.SendSleep();
        }
    }

    /// <summary>Device.PlatformServices as Forms' Android platform provides them.</summary>
    internal sealed class AndroidPlatformServices : IPlatformServices
    {
        private static readonly HashSet<Timer> s_timers = new HashSet<Timer>();

        public bool IsInvokeRequired => !global::AndroidStandIn.MainThread.IsMainThread;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => global::AndroidStandIn.MainThread.Post(action);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        /// <summary>Forms' Android sizes (sp) for the named font sizes.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Default:
                    if (typeof(Entry).IsAssignableFrom(targetElementType) || typeof(Editor).IsAssignableFrom(targetElementType)
                        || typeof(SearchBar).IsAssignableFrom(targetElementType))
                        return 18;
                    return 14;
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default: throw new ArgumentOutOfRangeException(nameof(size));
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>Like Android's Handler.PostDelayed: the callback runs on the main thread after the
        /// interval, and again after each interval while it returns true.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            var post = global::AndroidStandIn.MainThread.CurrentPoster;
            timer = new Timer(_ => post(() =>
            {
                bool again = false;
                try
                {
                    again = callback();
                }
                finally
                {
                    if (again)
                        timer.Change(interval, System.Threading.Timeout.InfiniteTimeSpan);
                    else
                        lock (s_timers) { s_timers.Remove(timer); timer.Dispose(); }
                }
            }));
            lock (s_timers)
                s_timers.Add(timer);
            timer.Change(interval, System.Threading.Timeout.InfiniteTimeSpan);
        }

        // Not called by ZALVERO (no animations, remote images, Device.OpenUri, Quit or native
        // measuring of views): they say so if that changes.
        public Ticker CreateTicker() => throw NotUsed();
        public string GetHash(string input) => throw NotUsed();
        public string GetMD5Hash(string input) => throw NotUsed();
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw NotUsed();
        public IIsolatedStorageFile GetUserStoreForApplication() => throw NotUsed();
        public void OpenUriAction(Uri uri) => throw NotUsed();
        public void QuitApplication() => throw NotUsed();
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => throw NotUsed();

        private static NotSupportedException NotUsed([System.Runtime.CompilerServices.CallerMemberName] string member = null) =>
            new NotSupportedException($"stubs/Android: IPlatformServices.{member} is not used by ZALVERO and not stood in for.");
    }

    /// <summary>The system resources Forms' Application asks for.</summary>
    internal sealed class ResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
