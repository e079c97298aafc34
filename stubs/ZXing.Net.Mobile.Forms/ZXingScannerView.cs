// Stand-in for ZXing.Net.Mobile.Forms (no registry serves it here): the camera is a device, so a
// scan is delivered by calling Scan(...) (a test or the host example plays the camera).
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerView : View
    {
        public event ScanResultDelegate OnScanResult;

        public MobileBarcodeScanningOptions Options { get; set; }
        public bool IsScanning { get; set; }
        public bool IsAnalyzing { get; set; } = true;
        public bool IsTorchOn { get; set; }

        public void ToggleTorch() => IsTorchOn = !IsTorchOn;

        /// <summary>The camera reads a code: reported only while the view scans and analyses.</summary>
        public bool Scan(string text, BarcodeFormat format = BarcodeFormat.QR_CODE)
        {
            if (!IsScanning || !IsAnalyzing || OnScanResult == null)
                return false;
            OnScanResult(new Result(text, null, null, format));
            return true;
        }
    }
}
