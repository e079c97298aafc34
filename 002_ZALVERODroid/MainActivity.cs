/*
 * Launcher activity that initializes Forms and loads the shared App, keeping itself in a static
 * Context for platform code.
 */
using Android.App;
using Android.OS;
using Xamarin.Forms.Platform.Android;

namespace ZALVERO.Droid
{
    [Activity(Label = "ZALVERO", MainLauncher = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        public static Android.Content.Context Context { get; private set; }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Set before Forms.Init and LoadApplication, so code they run can already reach
            // Context.
            Context = this;
            Xamarin.Forms.Forms.Init(this, bundle);
            LoadApplication(new App());
        }
    }
}
