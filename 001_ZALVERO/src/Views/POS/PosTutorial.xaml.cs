/*
 * Page that, when its scan button is clicked, covers itself with a "please wait" overlay and
 * replaces itself in navigation with a scanner set up for POS settings, handing on the page it was
 * built with.
 */
using ZALVERO.Helpers;
using ZALVERO.Shared.Constants;
using ZALVERO.Views.Scanner;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALVERO.Views.POS
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PosTutorial : ContentPage
    {
        /// <summary>
        /// Not used by this page itself; only forwarded to the scanner.
        /// </summary>
        private readonly Page CurrentPage;
        public PosTutorial(Page page)
        {
            CurrentPage = page;
            InitializeComponent();
        }
        private async void SkenirajQrKod_Clicked(object sender, System.EventArgs e)
        {
            IsBusy = true;
            SetAIText("Molimo pričekajte...");
            // Yielding briefly lets the UI draw the overlay before navigation begins.
            await System.Threading.Tasks.Task.Delay(1);
            await ViewHelper.PushAndPopPrevious(Navigation, new MainScanner(TypeOfScan.PostavkePOSa, CurrentPage));
            IsBusy = false;
        }

        private void SetAIText(string text)
        {
            // A second child means an overlay already exists, so it is swapped out rather than
            // stacked; the rectangle with all-proportional flags fills the whole layout.
            if (MainLayout.Children.Count > 1)
            {
                MainLayout.Children.RemoveAt(1);
                MainLayout.Children.Add(ViewHelper.ObradaAI(text, this, "446e9b", "fff"), new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            }
            else
                MainLayout.Children.Add(ViewHelper.ObradaAI(text, this, "446e9b", "fff"), new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
        }
    }
}
