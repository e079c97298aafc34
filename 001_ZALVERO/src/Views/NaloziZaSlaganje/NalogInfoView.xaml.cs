/*
 * Displays one NalogZaSlaganje on a compiled XAML page by making the passed object the page's
 * binding source.
 */
using ZALVERO.Models.NaloziZaSlaganje;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALVERO.Views.NaloziZaSlaganje
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NalogInfoView : ContentPage
    {
        public NalogInfoView(NalogZaSlaganje nalog)
        {
            InitializeComponent();
            // Child elements inherit this context, so XAML bindings resolve against the passed
            // object's properties.
            BindingContext = nalog;

        }
    }
}
