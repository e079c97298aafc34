// Stand-in for ZXing.Net.Mobile.Forms' overlay (no registry serves it here): a plain Grid.
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingDefaultOverlay : Grid
    {
        public bool ShowFlashButton { get; set; }
    }
}
