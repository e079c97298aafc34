/*
 * Checks and requests the storage and camera runtime permissions through the activity held in
 * MainActivity.Context, and is exposed to shared code via the dependency service. CheckAll asks
 * for storage first and for the camera only after storage reads as granted. GrantAll asks for all
 * three together. If both storage permissions then read as granted, it creates the local database
 * through FileHelper.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZALVERO.Interfaces;
using Android;
using AndroidX.Core.App;
using Android.Content.PM;
using AndroidX.Core.Content;

[assembly: Dependency(typeof(ZALVERO.Droid.Permissions))]
namespace ZALVERO.Droid
{
    [Preserve(AllMembers = true)]
    public class Permissions : IPermissions
    {
        public bool CheckAll()
        {
            bool check = true;
            // RequestPermissions only starts the system prompt and returns. Each Check right after
            // a Grant therefore sees the state before the user answers, so false can mean the
            // prompt is still open.
            if (!Check(Manifest.Permission.ReadExternalStorage) || !Check(Manifest.Permission.WriteExternalStorage))
            {
                Grant(new string[] { Manifest.Permission.ReadExternalStorage, Manifest.Permission.WriteExternalStorage });
                check = Check(Manifest.Permission.ReadExternalStorage) && Check(Manifest.Permission.WriteExternalStorage);
            }
            if (!Check(Manifest.Permission.Camera) && check == true)
            {
                Grant(Manifest.Permission.Camera);
                check = Check(Manifest.Permission.Camera);
            }
            return check;
        }

        public bool GrantAll()
        {
            string[] permissions = { Manifest.Permission.Camera, Manifest.Permission.ReadExternalStorage, Manifest.Permission.WriteExternalStorage };
            // Every request uses code 1. The database is created only when both storage
            // permissions already read as granted. The method returns true only if CreateDatabase
            // reports "1", and the camera result is not checked.
            ActivityCompat.RequestPermissions(MainActivity.Context as Android.App.Activity, permissions, 1);
            Permission readPermisionResult = ContextCompat.CheckSelfPermission(MainActivity.Context.ApplicationContext, Manifest.Permission.ReadExternalStorage);
            Permission writePermisionResult = ContextCompat.CheckSelfPermission(MainActivity.Context.ApplicationContext, Manifest.Permission.WriteExternalStorage);
            if (readPermisionResult == Permission.Granted && writePermisionResult == Permission.Granted)
            {
                var fileHelper = new FileHelper();
                return fileHelper.CreateDatabase() == "1";
            }
            return false;
        }

        private void Grant(string permision)
        {
            ActivityCompat.RequestPermissions(MainActivity.Context as Android.App.Activity, new string[] { permision }, 1);
        }

        private void Grant(string[] permissions)
        {
            ActivityCompat.RequestPermissions(MainActivity.Context as Android.App.Activity, permissions, 1);
        }

        private bool Check(string permission)
        {
            return ContextCompat.CheckSelfPermission(MainActivity.Context.ApplicationContext, permission) == Permission.Granted;
        }
    }
}
