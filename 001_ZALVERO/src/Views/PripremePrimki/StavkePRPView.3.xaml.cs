using Xamarin.Forms;

namespace ZALVERO.Views.PripremePrimki
{
    public partial class StavkePRPView : ContentPage
    {
    }
}
