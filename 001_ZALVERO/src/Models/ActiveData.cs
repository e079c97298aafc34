/*
 * Maps one SQLite row of active settings and reads or drops that table through services resolved
 * by DependencyService: rows come from IFileHelper, the drop goes through the ISql connection.
 */
using ZALVERO.Interfaces;
using SQLite;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZALVERO.Models
{
    [Preserve(AllMembers = true)]
    public class ActiveData
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int AktivniProfil { get; set; }
        public string PIN { get; set; }
        public string Protokol { get; set; }
        public string DefaultKolicina { get; set; }
        public bool ScanOnDemand { get; set; }
        /// <summary>
        /// Returns null when the helper yields null or an empty sequence.
        /// </summary>
        public static ActiveData GetActiveData()
        {
            var results = DependencyService.Get<IFileHelper>().SelectActiveData();
            return results?.FirstOrDefault();
        }
        /// <summary>
        /// True only for a result of 1; any other count or any exception gives false.
        /// </summary>
        public static async Task<bool> DropTabeleFromDb()
        {
            try
            {
                return (await DependencyService.Get<ISql>().GetConnectionAsync().DropTableAsync<ActiveData>()) == 1;
            }
            catch
            {
                return false;
            }
        }
    }
}
