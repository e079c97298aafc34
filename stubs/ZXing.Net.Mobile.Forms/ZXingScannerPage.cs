// Stand-in for ZXing.Net.Mobile.Forms' full-screen scanner page (no registry serves it here): a
// scan is delivered by calling Scan(...), as the camera would.
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerPage : ContentPage
    {
        public event ScanResultDelegate OnScanResult;

        public ZXingScannerPage(MobileBarcodeScanningOptions options = null, View customOverlay = null)
        {
            Options = options;
            Content = customOverlay;
        }

        public MobileBarcodeScanningOptions Options { get; }
        public bool IsScanning { get; set; }
        public bool IsAnalyzing { get; set; } = true;
        public bool IsTorchOn { get; set; }

        public void ToggleTorch() => IsTorchOn = !IsTorchOn;

        /// <summary>As the package's page: the camera starts when the page is shown and stops when it goes.</summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            IsScanning = true;
        }

        protected override void OnDisappearing()
        {
            IsScanning = false;
            base.OnDisappearing();
        }

        /// <summary>The camera reads a code: reported while the page scans and analyses.</summary>
        public bool Scan(string text, BarcodeFormat format = BarcodeFormat.QR_CODE)
        {
            if (!IsScanning || !IsAnalyzing || OnScanResult == null)
                return false;
            OnScanResult(new Result(text, null, null, format));
            return true;
        }
    }
}
