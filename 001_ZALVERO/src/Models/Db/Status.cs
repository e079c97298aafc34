/*
 * SQLite row with an auto-increment Id that records a status value, order number and note for a
 * partner and a person, linked through PartnerID and OsobaID.
 */
using SQLite;
using Xamarin.Forms.Internals;
using ZALVERO.Helpers;
using ZALVERO.Models;
using ZALVERO.Interfaces;
using Xamarin.Forms;
using ZALVERO.Shared.Constants;

namespace ZALVERO.Models.Db
{
    [Preserve(AllMembers = true)]
    public class Status
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int OsobaID { get; set; }
        public int PartnerID { get; set; }
        public string StatusValue { get; set; }
        public string BrojNarudzbe { get; set; }
        public string Napomena { get; set; }

        public Status() { }

        /// <summary>
        /// Null arguments fall back to the same defaults as omitted ones, so StatusValue,
        /// BrojNarudzbe and Napomena are never null after this constructor.
        /// </summary>
        public Status(int pid, int oid, string statusVal = "Ready", string brNar = "", string napomena = "")
        {
            this.PartnerID = pid;
            this.OsobaID = oid;
            this.StatusValue = statusVal ?? "Ready";
            this.BrojNarudzbe = brNar ?? "";
            this.Napomena = napomena ?? "";
        }
    }
}
