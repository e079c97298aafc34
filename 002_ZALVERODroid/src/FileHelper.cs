/*
 * Gives shared Xamarin.Forms code synchronous access, through the dependency service, to one
 * SQLite file in a Databases folder under the app's documents directory. CreateDatabase makes that
 * folder and the tables listed in CreateTables, so it has to run before the other methods; until
 * then their reads fail and come back as null. Each method opens its own SQLiteAsyncConnection on
 * the same path and blocks until its task ends. Reads turn any failure into null. Most writes
 * return either the affected-row count as text or the SQLiteException message, so callers must
 * tell these apart by content.
 */
using ZALVERO.Interfaces;
using ZALVERO.Models;
using ZALVERO.Models.Db;
using ZALVERO.Models.NaloziZaSlaganje;
using ZALVERO.Models.PripremePrimki;
using ZALVERO.Models.Shared;
using ZALVERO.Shared;
using Constants = ZALVERO.Shared.Constants;
using System;
using System.Collections.Generic;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using System.Linq;
using ZALVERO.Models.Povrati;

[assembly: Dependency(typeof(ZALVERO.Droid.FileHelper))]
namespace ZALVERO.Droid
{
    [Preserve(AllMembers = true)]
    public class FileHelper : IFileHelper
    {
        /// <summary>
        /// Both paths are fixed once per process, and every connection below opens the file at
        /// specialDbPath. SQLite creates that file on first open, provided the folder already
        /// exists.
        /// </summary>
        private static readonly string specialDir = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/Databases";
        private static readonly string specialDbPath = specialDir + "/DatabaseZALVERO.db3";

        /// <summary>
        /// Returns "1" on success and the SQLite message when a table can't be made. Only
        /// SQLiteException is caught, so an I/O error from creating the folder reaches the caller.
        /// Permissions.GrantAll treats anything other than "1" as failure.
        /// </summary>
        public string CreateDatabase()
        {
            try
            {
                // The folder must exist first, because opening the database file does not create
                // missing parent directories.
                if (!Directory.Exists(specialDir))
                {
                    Directory.CreateDirectory(specialDir);
                }
                CreateTables();
                return "1";
            }
            catch (SQLite.SQLiteException sqlEx)
            {
                return sqlEx.Message;
            }
        }

        /// <summary>
        /// Tables are created one after another, each blocking before the next starts. An exception
        /// stops the sequence and leaves later tables missing until the next call. CreateTableAsync
        /// leaves an existing table in place, so running this again on a later start does not drop
        /// data.
        /// </summary>
        private void CreateTables()
        {
            var dbConnection = new SQLite.SQLiteAsyncConnection(specialDbPath);
            dbConnection.CreateTableAsync<Profil>().GetAwaiter().GetResult();
            dbConnection.CreateTableAsync<Status>().GetAwaiter().GetResult();
            dbConnection.CreateTableAsync<StatusInventura>().GetAwaiter().GetResult();
            dbConnection.CreateTableAsync<KeyValue>().GetAwaiter().GetResult();
            dbConnection.CreateTableAsync<Dokument>().GetAwaiter().GetResult();
            dbConnection.CreateTableAsync<Stavke>().GetAwaiter().GetResult();
            dbConnection.CreateTableAsync<NalogZaSlaganje>().GetAwaiter().GetResult();
            dbConnection.CreateTableAsync<StavkaNalogaZaSlaganje>().GetAwaiter().GetResult();
            dbConnection.CreateTableAsync<SerijskiLotStavke>().GetAwaiter().GetResult();
            dbConnection.CreateTableAsync<PripremaPrimke>().GetAwaiter().GetResult();
            dbConnection.CreateTableAsync<StavkaPripremePrimke>().GetAwaiter().GetResult();
            dbConnection.CreateTableAsync<DodatnaSifra>().GetAwaiter().GetResult();
            dbConnection.CreateTableAsync<Povrat>().GetAwaiter().GetResult();
            dbConnection.CreateTableAsync<StavkaPovrata>().GetAwaiter().GetResult();
        }

        /// <summary>
        /// ActiveData is not among the tables CreateTables makes, so sqlite_master is queried first
        /// to see whether it exists. A missing table and any error both give null, while an
        /// existing empty table gives an empty list. The rows from the first query are only
        /// counted, never read as ActiveData values.
        /// </summary>
        public List<Models.ActiveData> SelectActiveData()
        {
            try
            {
                var dbConnection = new SQLite.SQLiteAsyncConnection(specialDbPath);
                var datas = dbConnection.QueryAsync<ActiveData>("SELECT * FROM sqlite_master WHERE type = 'table' AND tbl_name = 'ActiveData'");
                if (!datas.Result.Any())
                    return null;
                return dbConnection.QueryAsync<ActiveData>("SELECT * FROM ActiveData").Result;
            }
            catch
            {
                return null;
            }
        }

        public List<Status> SelectAllStatus()
        {
            try
            {
                var dbConnection = new SQLite.SQLiteAsyncConnection(specialDbPath);
                // .Result wraps a failure in AggregateException. The bare catch returns null for
                // that, and a missing table ends the same way.
                return dbConnection.QueryAsync<Status>("SELECT * FROM Status").Result;
            }
            catch
            {
                return null;
            }
        }

        public List<Status> SelectStatus(int OsobaID, int PartnerID)
        {
            try
            {
                var dbConnection = new SQLite.SQLiteAsyncConnection(specialDbPath);
                // Both keys must match, so an empty list means no row exists for this person and
                // partner pair.
                return dbConnection.QueryAsync<Status>("SELECT * FROM Status WHERE OsobaID = ? AND PartnerID = ?", OsobaID, PartnerID).Result;
            }
            catch
            {
                return null;
            }
        }

        public string InsertStatus(Status data)
        {
            try
            {
                var dbConnection = new SQLite.SQLiteAsyncConnection(specialDbPath);
                // Returns the inserted-row count as text, normally "1".
                return dbConnection.InsertAsync(data).GetAwaiter().GetResult().ToString();
            }
            catch (SQLite.SQLiteException sqlEx)
            {
                return sqlEx.Message;
            }
        }

        public string UpdateStatus(Status status)
        {
            try
            {
                // A fresh object is filled instead of saving status directly. The caller's Id is
                // therefore ignored, and only the looked-up Id and the five copied properties are
                // written; any other property keeps its default.
                Status source = new Status();
                var dbConnection = new SQLite.SQLiteAsyncConnection(specialDbPath);
                // The existing row is found by the same OsobaID and PartnerID pair, and its Id is
                // copied so the update targets that row. If no row matches, the row is inserted.
                var s = dbConnection.QueryAsync<Status>("SELECT * FROM Status WHERE OsobaID = ? AND PartnerID = ?", status.OsobaID, status.PartnerID);
                source.Id = s.GetAwaiter().GetResult().FirstOrDefault()?.Id ?? 0;
                source.OsobaID = status.OsobaID;
                source.PartnerID = status.PartnerID;
                source.BrojNarudzbe = status.BrojNarudzbe;
                source.StatusValue = status.StatusValue;
                source.Napomena = status.Napomena;
                // Returns the affected-row count from whichever call ran, as text; for example "1"
                // after inserting a new pair.
                return (source.Id == 0 ? dbConnection.InsertAsync(source) : dbConnection.UpdateAsync(source)).GetAwaiter().GetResult().ToString();
            }
            catch (SQLite.SQLiteException sqlEx)
            {
                return sqlEx.Message;
            }
        }

        public List<StatusInventura> SelectAllStatusInv()
        {
            try
            {
                var dbConnection = new SQLite.SQLiteAsyncConnection(specialDbPath);
                return dbConnection.QueryAsync<StatusInventura>("SELECT * FROM StatusInventura").Result;
            }
            catch
            {
                return null;
            }
        }

        public List<StatusInventura> SelectStatusInv(int OsobaID, string skladiste)
        {
            try
            {
                var dbConnection = new SQLite.SQLiteAsyncConnection(specialDbPath);
                return dbConnection.QueryAsync<StatusInventura>("SELECT * FROM StatusInventura WHERE OsobaID = ? AND Skladiste = ?", OsobaID, skladiste).Result;
            }
            catch
            {
                return null;
            }
        }

        public string InsertStatusInv(StatusInventura data)
        {
            try
            {
                var dbConnection = new SQLite.SQLiteAsyncConnection(specialDbPath);
                var s = dbConnection.InsertAsync(data).GetAwaiter().GetResult();
                return s.ToString();
            }
            catch (SQLite.SQLiteException sqlEx)
            {
                return sqlEx.Message;
            }
        }

        /// <summary>
        /// Works like UpdateStatus but is keyed by OsobaID and Skladiste. When several rows match,
        /// only the first is updated. The fixed reply text says neither which branch ran nor how
        /// many rows changed; only an SQLiteException replaces it.
        /// </summary>
        public string UpdateStatusInv(StatusInventura status)
        {
            try
            {
                StatusInventura source = new StatusInventura
                {
                    OsobaID = status.OsobaID,
                    Skladiste = status.Skladiste,
                    BrojNarudzbe = status.BrojNarudzbe,
                    StatusValue = status.StatusValue,
                    Napomena = status.Napomena
                };
                var dbConnection = new SQLite.SQLiteAsyncConnection(specialDbPath);
                var s = dbConnection.QueryAsync<StatusInventura>("SELECT * FROM StatusInventura WHERE OsobaID = ? AND Skladiste = ?", status.OsobaID, status.Skladiste);
                if (s.GetAwaiter().GetResult().Any())
                {
                    // s has already finished on the line above, so Result returns at once.
                    source.Id = s.Result[0].Id;
                    dbConnection.UpdateAsync(source).GetAwaiter().GetResult();
                }
                else
                    dbConnection.InsertAsync(source).GetAwaiter().GetResult();
                return "Updated || Inserted";
            }
            catch (SQLite.SQLiteException sqlEx)
            {
                return sqlEx.Message;
            }
        }

        public List<Profil> SelectProfil(int id)
        {
            try
            {
                var dbConnection = new SQLite.SQLiteAsyncConnection(specialDbPath);
                // Gives an empty list when no row has this Id and null on any error.
                return dbConnection.QueryAsync<Profil>("SELECT * FROM Profil WHERE Id = ?", id).Result;
            }
            catch
            {
                return null;
            }
        }

        public List<Profil> SelectAllProfil()
        {
            try
            {
                var dbConnection = new SQLite.SQLiteAsyncConnection(specialDbPath);
                return dbConnection.QueryAsync<Profil>("SELECT * FROM Profil").Result;
            }
            catch
            {
                return null;
            }
        }

        public string InsertProfil(Profil data)
        {
            try
            {
                var dbConnection = new SQLite.SQLiteAsyncConnection(specialDbPath);
                return dbConnection.InsertAsync(data).GetAwaiter().GetResult().ToString();
            }
            catch (SQLite.SQLiteException sqlEx)
            {
                return sqlEx.Message;
            }
        }

        public string UpdateProfil(Profil data)
        {
            try
            {
                var dbConnection = new SQLite.SQLiteAsyncConnection(specialDbPath);
                // UpdateAsync matches on the primary key. A result of "0" means no row had that
                // key and nothing was written.
                return dbConnection.UpdateAsync(data).GetAwaiter().GetResult().ToString();
            }
            catch (SQLite.SQLiteException sqlEx)
            {
                return sqlEx.Message;
            }
        }

        public string DeleteProfil(Profil data)
        {
            try
            {
                var dbConnection = new SQLite.SQLiteAsyncConnection(specialDbPath);
                // Deletion is also matched on the primary key, so "0" means no row was removed.
                var s = dbConnection.DeleteAsync(data).GetAwaiter().GetResult();
                return s.ToString();
            }
            catch (SQLite.SQLiteException sqlEx)
            {
                return sqlEx.Message;
            }
        }

        /// <summary>
        /// Works in the Personal folder, not in the Databases subfolder used for the database. A
        /// missing file is first created holding "Exists " followed by the folder path, so the
        /// returned path points to an existing file; an existing file is left unchanged.
        /// </summary>
        public string GetLocalFilePath(string filename)
        {
            string docs = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            string path = Path.Combine(docs, filename);
            if (!File.Exists(path))
            {
                File.WriteAllText(path, "Exists " + docs);
            }
            return path;
        }

        public string InsertOrUpdateDokument(Dokument data)
        {
            try
            {
                var dbConnection = new SQLite.SQLiteAsyncConnection(specialDbPath);
                // InsertOrReplaceAsync replaces any row with the same primary key, so saving an
                // edited Dokument keeps one row. The count is returned as text.
                var s = dbConnection.InsertOrReplaceAsync(data).GetAwaiter().GetResult();
                return s.ToString();
            }
            catch (SQLite.SQLiteException sqlEx)
            {
                return sqlEx.Message;
            }
        }

        public string DeleteDokument(Dokument data)
        {
            try
            {
                var dbConnection = new SQLite.SQLiteAsyncConnection(specialDbPath);
                // The document delete is started before its Stavke rows are removed, and its count
                // is awaited only after DeleteStavkeByDocId answers. A null Id becomes 0, so the
                // item delete then targets DocId 0. If the helper returns "-1", that text is
                // returned without awaiting the document delete.
                var res = dbConnection.DeleteAsync(data);
                var isDeleted = DeleteStavkeByDocId(data.Id.GetValueOrDefault());
                if(isDeleted != "-1")
                {
                    var s = res.GetAwaiter().GetResult();
                    return s.ToString();
                }
                else
                {
                    return isDeleted;
                }             
            }
            catch (SQLite.SQLiteException sqlEx)
            {
                return sqlEx.Message;
            }
        }

        public List<Dokument> GetAllDokumentiByStatusAndProfilId(string tip, byte status, int profilid)
        {
            try
            {
                var dbConnection = new SQLite.SQLiteAsyncConnection(specialDbPath);
                // When status equals TypeOfDocStatus.All, the status filter is dropped. Otherwise
                // status is bound as its decimal text, so 3 becomes "3".
                if (status == Constants.TypeOfDocStatus.All)
                    return dbConnection.QueryAsync<Dokument>("SELECT * FROM Dokument WHERE Tip = ? AND ProfilId = ?", tip, profilid).Result;
                else
                    return dbConnection.QueryAsync<Dokument>("SELECT * FROM Dokument WHERE " +
                        "Tip = ? AND Status= ? AND ProfilId = ?", tip, status.ToString(), profilid).Result;
            }
            catch
            {
                return null;
            }
        }

        public Dokument GetDokumentById(int id)
        {
            try
            {
                var dbConnection = new SQLite.SQLiteAsyncConnection(specialDbPath);
                // GetAsync fails when no row has this key, and the catch turns that, like any
                // other error, into null.
                return dbConnection.GetAsync<Dokument>(id).Result;
            }
            catch
            {
                return null;
            }
        }

        public string InsertOrUpdateStavke(Stavke data)
        {
            try
            {
                var dbConnection = new SQLite.SQLiteAsyncConnection(specialDbPath);
                // Behaves like InsertOrUpdateDokument: any row with the same primary key is
                // replaced and the count comes back as text.
                var s = dbConnection.InsertOrReplaceAsync(data).GetAwaiter().GetResult();
                return s.ToString();
            }
            catch (SQLite.SQLiteException sqlEx)
            {
                return sqlEx.Message;
            }
        }

        public string DeleteStavke(Stavke data)
        {
            try
            {
                var dbConnection = new SQLite.SQLiteAsyncConnection(specialDbPath);
                // The row is matched by the primary key of data, and the deleted count comes back
                // as text.
                var s = dbConnection.DeleteAsync(data).GetAwaiter().GetResult();
                return s.ToString();
            }
            catch (SQLite.SQLiteException sqlEx)
            {
                return sqlEx.Message;
            }
        }

        /// <summary>
        /// A raw DELETE runs through QueryAsync because sqlite-net has no delete-by-column helper.
        /// The returned text is "True" once the delete has finished, not a row count.
        /// </summary>
        public string DeleteStavkeByDocId(int id)
        {
            try
            {
                var dbConnection = new SQLite.SQLiteAsyncConnection(specialDbPath);
                var q = dbConnection.QueryAsync<Stavke>("DELETE FROM Stavke WHERE  DocId = ?", id);
                q.GetAwaiter().GetResult();
                // A failed delete throws out of GetResult before this line, so the catch returns
                // the message instead.
                var b = q.IsCompletedSuccessfully;
                return b.ToString();
            }
            catch (SQLite.SQLiteException sqlEx)
            {
                return sqlEx.Message;
            }
        }

        public List<Stavke> GetStavkeByDocID(int docId)
        {
            try
            {
                var dbConnection = new SQLite.SQLiteAsyncConnection(specialDbPath);
                // Gives an empty list when the document has no items and null only on error.
                return dbConnection.QueryAsync<Stavke>("SELECT * FROM Stavke WHERE DocId = ?", docId).Result;
            }
            catch
            {
                return null;
            }
        }
    }
}
