// Stand-in for the two device APIs of Xamarin.Essentials that the app calls (the served package's
// netstandard build throws NotImplementedInReferenceAssemblyException for both): the display of a
// 1080x1920 phone, and a launcher that hands the address to the browser (recorded in Opened).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo { get; } = new DisplayInfo(1080, 1920, 2.625);
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
    }

    public static class Launcher
    {
        public static List<string> Opened { get; } = new List<string>();

        public static Task<bool> TryOpenAsync(string uri)
        {
            Opened.Add(uri);
            return Task.FromResult(true);
        }

        public static Task<bool> TryOpenAsync(Uri uri) => TryOpenAsync(uri.ToString());
    }
}
