// Stands in for Mono.Android (the Android.* and Java.IO bindings) on a machine without Android.
// Only the members that 002_ZALVERODroid calls are here. The "device" lives under the user's
// home folder ($HOME), so a run with HOME at a fresh folder is a freshly installed app.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Android
{
    /// <summary>Android.Manifest: the permission names the app asks for.</summary>
    public static class Manifest
    {
        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}

namespace Android.Runtime
{
    /// <summary>On Android this re-maps library resource ids at start; here there is nothing to map.</summary>
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.Content
{
    /// <summary>Android's Context: the app's package, its system services and its application context.</summary>
    public abstract class Context
    {
        public const string ConnectivityService = "connectivity";

        public virtual Context ApplicationContext => global::Android.App.Application.Context;

        public virtual string PackageName => PM.PackageManager.Installed.Package;

        public virtual PM.PackageManager PackageManager => PM.PackageManager.Installed;

        public virtual object GetSystemService(string name)
        {
            return name == ConnectivityService ? new global::Android.Net.ConnectivityManager() : null;
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    [Flags]
    public enum PackageInfoFlags
    {
        None = 0
    }

    public class PackageInfo
    {
        public string PackageName { get; internal set; }
        public string VersionName { get; internal set; }
    }

    /// <summary>
    /// The installed package is the one AndroidManifest.xml (copied beside the program by
    /// 002_ZALVERODroid) describes: its package name, versionName and uses-permission lines.
    /// </summary>
    public class PackageManager
    {
        private const string AndroidNs = "http://schemas.android.com/apk/res/android";
        private static PackageManager s_installed;

        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }

        internal static PackageManager Installed => s_installed ??= new PackageManager();

        internal string Package { get; }
        internal string VersionName { get; }
        internal IReadOnlyCollection<string> Permissions { get; }

        private PackageManager()
        {
            var path = Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml");
            if (!File.Exists(path))
                throw new FileNotFoundException("No AndroidManifest.xml beside the program: no package is installed.", path);
            XElement manifest = XDocument.Load(path).Root;
            Package = (string)manifest.Attribute("package");
            VersionName = (string)manifest.Attribute(XName.Get("versionName", AndroidNs));
            Permissions = manifest.Elements("uses-permission")
                .Select(e => (string)e.Attribute(XName.Get("name", AndroidNs)))
                .ToList();
        }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != Package)
                throw new NameNotFoundException(packageName);
            return new PackageInfo { PackageName = Package, VersionName = VersionName };
        }
    }
}

namespace Android.Content.Res
{
    /// <summary>Resources.System.DisplayMetrics: the screen, the same phone display as the
    /// Xamarin.Essentials stand-in's (1080 x 1920 px, density 2.625); set the fields to play another.</summary>
    public class Resources
    {
        public static Resources System { get; } = new Resources();

        public global::Android.Util.DisplayMetrics DisplayMetrics { get; } = new global::Android.Util.DisplayMetrics
        {
            WidthPixels = 1080,
            HeightPixels = 1920,
            Density = 2.625f
        };
    }
}

namespace Android.Util
{
    public class DisplayMetrics
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }
    }
}

namespace Android.Net
{
    /// <summary>The network state: connected unless a test plays airplane mode with
    /// <see cref="Connected"/> = false.</summary>
    public class ConnectivityManager
    {
        public static bool Connected { get; set; } = true;

        public NetworkInfo ActiveNetworkInfo => Connected ? new NetworkInfo() : null;
    }

    public class NetworkInfo
    {
        public bool IsConnectedOrConnecting => true;
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }

    /// <summary>Build: the device. This host has no maker (Android's Build.UNKNOWN); the model is the
    /// machine's name and the release the host OS version.</summary>
    public static class Build
    {
        public static string Manufacturer => "unknown";

        public static string Model => global::System.Environment.MachineName;

        public static class VERSION
        {
            public static string Release => global::System.Environment.OSVersion.Version.ToString();
        }
    }

    /// <summary>Android.OS.Environment: the shared ("external") storage is $HOME/sdcard.</summary>
    public static class Environment
    {
        public static global::Java.IO.File ExternalStorageDirectory =>
            new global::Java.IO.File(Path.Combine(
                global::System.Environment.GetFolderPath(global::System.Environment.SpecialFolder.UserProfile), "sdcard"));
    }
}

namespace Java.IO
{
    public class File
    {
        public static string Separator => Path.DirectorySeparatorChar.ToString();

        private readonly string _path;

        public File(string path)
        {
            _path = path;
        }

        public string AbsolutePath => Path.GetFullPath(_path);

        public override string ToString() => _path;
    }
}

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    /// <summary>A toast is printed on the console and recorded in AndroidStandIn.Screen.Toasts.</summary>
    public class Toast
    {
        private readonly string _text;

        private Toast(string text)
        {
            _text = text;
        }

        public static Toast MakeText(global::Android.Content.Context context, string text, ToastLength duration)
        {
            return new Toast(text);
        }

        public void Show()
        {
            global::AndroidStandIn.Screen.ShowToast(_text);
        }
    }
}

namespace Android.App
{
    /// <summary>[Activity]: the activity the launcher starts is the one with MainLauncher = true.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    /// <summary>Android.App.Application: the process's application context.</summary>
    public class Application : global::Android.Content.Context
    {
        private static global::Android.Content.Context s_context;

        public static global::Android.Content.Context Context => s_context ??= new Application();
    }

    /// <summary>An activity: created and started by AndroidStandIn.Launcher on the main thread.
    /// Finish stops it as Android does (the Forms activity then sends Sleep) and tells the launcher.</summary>
    public class Activity : global::Android.Content.Context
    {
        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(global::Android.OS.Bundle savedInstanceState)
        {
        }

        public virtual void Finish()
        {
            if (IsFinishing)
                return;
            IsFinishing = true;
            global::AndroidStandIn.MainThread.Post(() =>
            {
                PerformStop();
                global::AndroidStandIn.Launcher.OnFinished(this);
            });
        }

        internal void PerformCreate(global::Android.OS.Bundle savedInstanceState) => OnCreate(savedInstanceState);

        internal virtual void PerformStop()
        {
        }
    }
}
