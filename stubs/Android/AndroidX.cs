// Stands in for AndroidX.Core (ActivityCompat, ContextCompat) and Android's runtime permissions.
// A permission is denied until the app asks for it with RequestPermissions; the system dialog then
// "opens" and the user accepts: the grant lands on the main thread after the asking code has run,
// as on a phone. Only permissions the manifest declares (uses-permission) can be granted. Grants
// are kept per install, in $HOME/.android/runtime-permissions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Content.PM;

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        public static void RequestPermissions(global::Android.App.Activity activity, string[] permissions, int requestCode)
        {
            var asked = permissions.ToArray();
            global::AndroidStandIn.MainThread.Post(() =>
            {
                foreach (var permission in asked)
                {
                    if (global::Android.Content.PM.PackageManager.Installed.Permissions.Contains(permission))
                        RuntimePermissions.Grant(permission);
                }
            });
        }
    }

    internal static class RuntimePermissions
    {
        private static readonly object s_lock = new object();

        private static string StorePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".android", "runtime-permissions");

        internal static bool IsGranted(string permission)
        {
            lock (s_lock)
                return File.Exists(StorePath) && File.ReadAllLines(StorePath).Contains(permission);
        }

        internal static void Grant(string permission)
        {
            lock (s_lock)
            {
                if (IsGranted(permission))
                    return;
                Directory.CreateDirectory(Path.GetDirectoryName(StorePath));
                File.AppendAllLines(StorePath, new[] { permission });
            }
        }
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission)
        {
            return global::AndroidX.Core.App.RuntimePermissions.IsGranted(permission) ? Permission.Granted : Permission.Denied;
        }
    }
}
