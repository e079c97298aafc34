/*
 * Reads and switches the active profile. Its index into the list from IFileHelper.SelectAllProfil
 * is stored under the AktivniProfil key. Switching stores the new index and clears the saved
 * point-of-sale, warehouse and account keys when the profile changes. It then closes
 * App.Solnevan's socket, refreshes App.CurrentProfil and blanks the partner and skladiste
 * application properties.
 */
using ZALVERO.Interfaces;
using ZALVERO.Models;
using ZALVERO.Models.Db;
using ZALVERO.Shared;
using System.Collections.Generic;
using System.Linq;
using Constants = ZALVERO.Shared.Constants;

namespace ZALVERO.Helpers
{
    public static class ProfilHelper
    {
        /// <summary>
        /// Returns null when there are no profiles, or when the stored index is missing
        /// (GetIntByKey gives -1) or out of range, for example index 3 with three profiles.
        /// </summary>
        public static Profil GetCurrentProfil()
        {
            int idActiveProfil = KeyValueHelper.GetIntByKey(Constants.TypeOfKey.AktivniProfil);

            List<Profil> profili = Xamarin.Forms.DependencyService
                .Get<IFileHelper>()
                .SelectAllProfil();

            if (profili != null && profili.Any() && idActiveProfil >= 0 && idActiveProfil < profili.Count)
            {
                return profili[idActiveProfil];
            }

            return null;
        }

        /// <summary>
        /// The index is stored first, and -1 means no profile, which only refreshes the menu label
        /// through IzbornikPage. For any other index, profil must be supplied. The saved keys are
        /// cleared only when profil's Id differs from App.CurrentProfil's Id. App.CurrentProfil
        /// still holds the old profile at that point, because UpdateToCurrentProfil runs
        /// afterwards.
        /// </summary>
        public static void UpdateActiveProfilByIndex(int index, Profil profil = null)
        {
            KeyValueHelper.InsertOrUpdate(Constants.TypeOfKey.AktivniProfil, index.ToString());

            if (index != -1)
            {
                //ako je korisnik promjenio profil resetirati trenutno aktivne POSove
                if (App.CurrentProfil.Id != profil.Id)
                {
                    KeyValueHelper.InsertOrUpdate(Constants.TypeOfKey.SifraPOS, "");
                    KeyValueHelper.InsertOrUpdate(Constants.TypeOfKey.SkladistePOS, "");
                    KeyValueHelper.InsertOrUpdate(Constants.TypeOfKey.PosIni, "");
                    KeyValueHelper.InsertOrUpdate(Constants.TypeOfKey.AktivnoSkladisteSifra, "");
                    KeyValueHelper.InsertOrUpdate(Constants.TypeOfKey.RadnoSkladisteInfo, "");
                    KeyValueHelper.InsertOrUpdate(Constants.TypeOfKey.SkladistaZaliheInfo, null);
                    KeyValueHelper.InsertOrUpdate(Constants.TypeOfKey.IOS_KontoDugovanja, "");
                    KeyValueHelper.InsertOrUpdate(Constants.TypeOfKey.IOS_KontoPotrazivanja, "");
                    KeyValueHelper.InsertOrUpdate(Constants.TypeOfKey.Dospijeca_KontoDugovanja, "");
                    KeyValueHelper.InsertOrUpdate(Constants.TypeOfKey.Dospijeca_KontoPotrazivanja, "");
                    KeyValueHelper.InsertOrUpdate(Constants.TypeOfKey.PRP_AktivnoSkladisteSifra, "");
                }
            }
            else
            {
                IzbornikPage.UpdateProfilLabel();
            }

            App.Solnevan.CloseSocket();

            App.CurrentProfil.UpdateToCurrentProfil();

            Xamarin.Forms.Application.Current.Properties["partner"] = "";
            Xamarin.Forms.Application.Current.Properties["skladiste"] = "";
        }
    }
}
