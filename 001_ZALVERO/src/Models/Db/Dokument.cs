/*
 * SQLite row for a locally stored document. Id is a nullable auto-incremented primary key; the
 * other columns are plain values stored as given.
 */
using System;
using Xamarin.Forms.Internals;
using SQLite;

namespace ZALVERO.Models.Db
{
    [Preserve(AllMembers = true)]
    public class Dokument
    {
        [PrimaryKey, AutoIncrement]
        public int? Id { get; set; }
        public string Opis { get; set; }
        public string Tip { get; set; }
        public byte Status { get; set; }
        public int BrojStavki { get; set; }
        public string GUID { get; set; }
        public int ProfilId { get; set; }
        public DateTime DateCreated { get; set; }
    }
}
