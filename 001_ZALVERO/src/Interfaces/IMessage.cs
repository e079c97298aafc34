/*
 * Declares the device services the shared code asks the platform for: toasts, connectivity, device
 * and version info, SHA-256 hashing, closing the app, screen size, file reading, sent files and
 * region code.
 */
using System.Collections.Generic;
using Xamarin.Forms.Internals;

namespace ZALVERO.Interfaces
{
    [Preserve(AllMembers = true)]
    public interface IMessage
    {
        void LongAlert(string message);
        void ShortAlert(string message);
        bool IsOnline();
        List<string> DeviceInfo();
        string VersionName();
        string GetSHA256String(string input);
        void CloseApp();
        double Screen();
        string ReadFile(string filePath);
        List<string> GetSentFiles(string ime, string prezime, string url);
        string RegionCode();
    }
}
