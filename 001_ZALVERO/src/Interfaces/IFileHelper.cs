/*
 * Declares the local storage operations the shared code calls: creating the database, and reading
 * or changing statuses, inventory statuses, profiles, documents and their items. Queries return
 * lists; the write operations return a string.
 */
using System.Collections.Generic;
using Xamarin.Forms.Internals;
using ZALVERO.Models.Db;

namespace ZALVERO.Interfaces
{
    /// <summary>
    /// Preserve with AllMembers asks the Xamarin linker to keep every member, even one no code
    /// references directly.
    /// </summary>
    [Preserve(AllMembers = true)]
    public interface IFileHelper
    {
        string CreateDatabase();
        List<Models.ActiveData> SelectActiveData();
        List<Status> SelectAllStatus();
        List<Status> SelectStatus(int OsobaID, int PartnerID);
        string InsertStatus(Status data);
        string UpdateStatus(Status status);
        List<StatusInventura> SelectAllStatusInv();
        List<StatusInventura> SelectStatusInv(int OsobaID, string skladiste);
        string UpdateStatusInv(StatusInventura status);
        List<Profil> SelectAllProfil();
        string InsertProfil(Profil data);
        string UpdateProfil(Profil data);
        string DeleteProfil(Profil data);
        string InsertOrUpdateDokument(Dokument data);
        string DeleteDokument(Dokument data);
        List<Dokument> GetAllDokumentiByStatusAndProfilId(string tip, byte status, int profilid);
        string InsertOrUpdateStavke(Stavke data);
        string DeleteStavke(Stavke data);
        /// <summary>
        /// Items are looked up by the id of the document they belong to.
        /// </summary>
        List<Stavke> GetStavkeByDocID(int docId);
    }
}
