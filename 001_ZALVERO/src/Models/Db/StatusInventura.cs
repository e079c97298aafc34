/*
 * SQLite row with an auto-increment Id that holds an inventory status for a person, with the
 * warehouse kept as plain text in Skladiste.
 */
using Newtonsoft.Json;
using SQLite;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZALVERO.Helpers;
using ZALVERO.Interfaces;
using ZALVERO.Pages;
using ZALVERO.Shared.Constants;

namespace ZALVERO.Models.Db
{
    [Preserve(AllMembers = true)]
    public class StatusInventura
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int OsobaID { get; set; }
        public string Skladiste { get; set; }
        public string StatusValue { get; set; }
        public string BrojNarudzbe { get; set; }
        public string Napomena { get; set; }

        public StatusInventura() { }
    }
}
