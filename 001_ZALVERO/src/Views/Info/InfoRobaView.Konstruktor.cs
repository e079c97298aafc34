/*
 * Constructs the page, whose only step is building the controls declared in its XAML markup.
 */
using ZALVERO.Models;
using ZALVERO.ViewModels;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace ZALVERO.Views.Info
{
    public partial class InfoRobaView : ContentPage
    {
        public InfoRobaView()
        {
            // Named XAML elements stay null until this generated call assigns them.
            InitializeComponent();
        }
    }
}
