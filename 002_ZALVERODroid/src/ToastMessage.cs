/*
 * Implements the app's Android platform services: toasts, a connectivity check, device and version
 * details, screen size in density-independent pixels, lowercase SHA-256 hex digests, closing the
 * main activity, reading a text file and listing files from two folder trees. No state is kept
 * between calls. Most methods reach the platform through the application context, while CloseApp
 * goes through MainActivity.Context.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using Android.App;
using Android.Widget;
using Xamarin.Forms;
using Android.Content;
using Android.Net;
using Android.Content.PM;
using Android.Util;
using Android.Content.Res;
using ZALVERO.Droid;
using Android.OS;
using Xamarin.Forms.Internals;

[assembly: Dependency(typeof(ToastMessage))]
namespace ZALVERO.Droid
{
    [Preserve(AllMembers = true)]
    public class ToastMessage : Interfaces.IMessage
    {
        public void LongAlert(string message)
        {
            // Uses the application context, so no activity is needed; like any toast, it has to be
            // created on a thread that has a Looper.
            Toast.MakeText(Android.App.Application.Context, message, ToastLength.Long).Show();
        }

        public void ShortAlert(string message)
        {
            Toast.MakeText(Android.App.Application.Context, message, ToastLength.Short).Show();
        }

        public bool IsOnline()
        {
            ConnectivityManager connectivityManager = (ConnectivityManager)Android.App.Application.Context.GetSystemService(Context.ConnectivityService);
            if (connectivityManager != null)
            {
                NetworkInfo activeNetworkInfo = connectivityManager.ActiveNetworkInfo;
                // Also returns true while a connection is still being set up; a missing service or
                // no active network gives false.
                return activeNetworkInfo != null && activeNetworkInfo.IsConnectedOrConnecting;
            }
            return false;
        }

        public List<string> DeviceInfo()
        {
            var context = Android.App.Application.Context;
            // Dots are stripped from the version name, so 1.2.3 becomes 123. The list order is
            // manufacturer, model, Android release, then this value.
            var version = context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName.Replace(".", "");

            List<string> list = new List<string>();
            list.Add(Build.Manufacturer);
            list.Add(Build.Model);
            list.Add(Build.VERSION.Release);
            list.Add(version);

            return list;
        }

        public int DeviceHeight()
        {
            DisplayMetrics metrics = Resources.System.DisplayMetrics;
            int height = ConvertPixelsToDp(metrics.HeightPixels);
            return height;
        }

        public int DeviceWidth()
        {
            DisplayMetrics metrics = Resources.System.DisplayMetrics;
            int width = ConvertPixelsToDp(metrics.WidthPixels);

            return width;
        }

        int ConvertPixelsToDp(float pixelValue)
        {
            // Divides pixels by density and truncates, so 1080 px at density 2.625 gives 411.4,
            // which is returned as 411.
            return (int)(pixelValue / Resources.System.DisplayMetrics.Density);
        }

        public string VersionName()
        {
            var context = Android.App.Application.Context;
            return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
        }

        public string GetSHA256String(string input)
        {
            // GenerateSHA256String emits uppercase hex with two characters per byte, so the result
            // is 64 lowercase characters.
            return GenerateSHA256String(input).ToLower();
        }

        public void CloseApp()
        {
            var activity = MainActivity.Context as Activity;
            activity.Finish();
        }

        static string GetStringFromHash(byte[] hash)
        {
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
                result.Append(hash[i].ToString("X2"));

            return result.ToString();
        }

        public static string GenerateSHA256String(string inputString)
        {
            SHA256 sha256 = SHA256.Create();
            byte[] bytes = Encoding.UTF8.GetBytes(inputString);
            return GetStringFromHash(sha256.ComputeHash(bytes));
        }

        public double Screen()
        {
            DisplayMetrics metrics = Resources.System.DisplayMetrics;
            // Returns the same value as DeviceHeight, widened to double.
            var height = ConvertPixelsToDp(metrics.HeightPixels);

            return height;
        }

        public string ReadFile(string filePath)
        {
            // Exceptions from a missing or unreadable file are passed to the caller.
            return File.ReadAllText(filePath);
        }

        public List<string> GetSentFiles(string ime, string prezime, string url)
        {
            var folderPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "4DW", "NAR",
                url.Replace("https://", "").Replace("http://", ""), ime + "_" + prezime);
            var folderPathOnline = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "4DW", "INV",
                url.Replace("https://", "").Replace("http://", ""), ime + "_" + prezime);
            var listaFajlova = new List<string>();
            try
            {
                // Collects only the files exactly two folder levels below each root; files at the
                // root, one level down or nested deeper are skipped. Files from NAR come before
                // files from INV.
                if (Directory.Exists(folderPath)) {
                    var direktorijumi = Directory.GetDirectories(folderPath);
                    foreach (var direktorijum in direktorijumi)
                    {
                        var direktorijumi2 = Directory.GetDirectories(direktorijum);
                        foreach (var dir in direktorijumi2)
                        {
                            var fajlovi = Directory.GetFiles(dir);
                            foreach (var fajl in fajlovi)
                            {
                                listaFajlova.Add(fajl);
                            }
                        }
                    }
                }
                if (Directory.Exists(folderPathOnline))
                {
                    var direktorijumi = Directory.GetDirectories(folderPathOnline);
                    foreach (var direktorijum in direktorijumi)
                    {
                        var direktorijumi2 = Directory.GetDirectories(direktorijum);
                        foreach (var dir in direktorijumi2)
                        {
                            var fajlovi = Directory.GetFiles(dir);
                            foreach (var fajl in fajlovi)
                            {
                                listaFajlova.Add(fajl);
                            }
                        }
                    }
                }
            }
            catch {
                // Any IO failure throws away the partial list and returns null. A missing root
                // just adds nothing, so when neither folder exists the result is an empty list.
                return null;
            }

            return listaFajlova;
        }

        public string RegionCode()
        {
            // Always returns null on this platform.
            return null;
        }
    }
}
