using System.Collections.Generic;
using ZALVERO.Models;
using ZALVERO.Models.ListViewItem;
using Xamarin.Forms.Internals;

namespace ZALVERO.Interfaces
{
    /// <summary>
    /// Interface for save and load data from a json file
    /// </summary>
    [Preserve(AllMembers = true)]
    public interface ISaveAndLoad
    {
        /// <summary>
        /// Migrate old DATA to personal space (MyDocuments directory)
        /// </summary>
        void MigrateToPersonalSpace();

        /// <summary>
        /// Saves the text.
        /// </summary>
        /// <param name="dirName">Name of the direname.</param>
        /// <param name="filename">The filename.</param>
        /// <param name="text">The text.</param>
        void SaveText(string dirName,string filename, string text);
        /// <summary>
        /// Saves the text inv.
        /// </summary>
        /// <param name="dirName">Name of the direname.</param>
        /// <param name="filename">The filename.</param>
        /// <param name="text">The text.</param>
        void SaveTextInv(string dirName,string filename, string text);
        /// <summary>
        /// Loads the text.
        /// </summary>
        /// <param name="dirName">Name of the direname.</param>
        /// <param name="filename">The filename.</param>
        /// <returns></returns>
        string LoadText(string dirName,string filename);
        /// <summary>
        /// Loads the text inv.
        /// </summary>
        /// <param name="dirName">Name of the direname.</param>
        /// <param name="filename">The filename.</param>
        /// <returns></returns>
        string LoadTextInv(string dirName,string filename);
        /// <summary>
        /// Deletes the file.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        bool DeleteFile(string path);
        /// <summary>
        /// Deletes the file.
        /// </summary>
        /// <param name="dirName">Name of the direname.</param>
        /// <param name="filename">The filename.</param>
        void DeleteFile(string dirName,string filename);

        /// <summary>
        /// Deletes the file inv.
        /// </summary>
        /// <param name="dirName">Name of the direname.</param>
        /// <param name="filename">The filename.</param>
        void DeleteFileInv(string dirName, string filename);
        /// <summary>
        /// Moves the file global.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="dirName">Name of the source direname.</param>
        /// <param name="sourceFilename">The filename.</param>
        /// <param name="destinationFilename">The filename destination.</param>
        void MoveFileGlobal(string type, string dirName, string sourceFilename, string destinationFilename);
        /// <summary>
        /// Moves the file.
        /// </summary>
        /// <param name="dirName">Name of the direname.</param>
        /// <param name="filename">The filename.</param>
        void MoveFile(string dirName,string filename);
        /// <summary>
        /// Moves the file inv.
        /// </summary>
        /// <param name="dirName">Name of the direname.</param>
        /// <param name="filename">The filename.</param>
        void MoveFileInv(string dirName, string filename);
        /// <summary>
        /// Dirs the list.
        /// </summary>
        /// <param name="partner">The partner.</param>
        /// <returns></returns>
        string[] DirList(string partner);
        /// <summary>
        /// Dirs the list inv.
        /// </summary>
        /// <param name="dirName">The Skladište.</param>
        /// <returns></returns>
        string[] DirListInv(string dirName);
        /// <summary>
        /// List4s the dir.
        /// </summary>
        /// <returns></returns>
        List<string> List4Dir();
        /// <summary>
        /// List4s the dir inv.
        /// </summary>
        /// <returns></returns>
        List<string> List4DirInv();
        /// <summary>
        /// Gets the narudzba history items.
        /// </summary>
        /// <param name="partnerName">The Partner name.</param>
        /// <returns></returns>
        List<HistoryItem> GetNarudzbaHistoryItems(string partnerName);
        /// <summary>
        /// Gets the inventura history items.
        /// </summary>
        /// <param name="sifraSkladista">The Skladište name.</param>
        /// <returns></returns>
        List<HistoryItem> GetInventuraHistoryItems(string sifraSkladista);
        /// <summary>
        /// Creates the dir.
        /// </summary>
        /// <param name="dirName">Name of the dir.</param>
        void CreateDir(string dirName);
        /// <summary>
        /// Creates the dir inv.
        /// </summary>
        /// <param name="dirName">Name of the dir.</param>
        void CreateDirInv(string dirName);
        /// <summary>
        /// Dirs the empty.
        /// </summary>
        /// <param name="partner">The partner.</param>
        /// <returns></returns>
        bool DirEmpty(string partner);
        /// <summary>
        /// Dirs the empty inv.
        /// </summary>
        /// <param name="dirName">Name of the dir.</param>
        /// <returns></returns>
        bool DirEmptyInv(string dirName);
        /// <summary>
        /// Appends the text.
        /// </summary>
        /// <param name="dirName">Name of the dir.</param>
        /// <param name="filename">The filename.</param>
        /// <param name="text">The text.</param>
        void AppendText(string dirName, string filename, string text);
        /// <summary>
        /// Appends the text inv.
        /// </summary>
        /// <param name="dirName">Name of the dir.</param>
        /// <param name="filename">The filename.</param>
        /// <param name="text">The text.</param>
        void AppendTextInv(string dirName, string filename, string text);
        /// <summary>
        /// Pertners the empty.
        /// </summary>
        /// <param name="partner">The partner.</param>
        /// <returns></returns>
        bool PertnerEmpty(string partner);
        /// <summary>
        /// Skladištes the empty.
        /// </summary>
        /// <param name="skladiste">The skladiste.</param>
        /// <returns></returns>
        bool SkladisteEmpty(string skladiste);
        /// <summary>
        /// Finds the and replace v1.
        /// </summary>
        /// <param name="dirName">Name of the dir.</param>
        /// <param name="filename">The filename.</param>
        /// <param name="index">The index.</param>
        /// <param name="kosara">The kosara.</param>
        void FindAndReplaceV1(string dirName, string filename, int index, Kosara kosara);
        /// <summary>
        /// Finds the and replace inv v1.
        /// </summary>
        /// <param name="dirName">Name of the dir.</param>
        /// <param name="filename">The filename.</param>
        /// <param name="index">The index.</param>
        /// <param name="stavka">The stavka.</param>
        void FindAndReplaceInvV1(string dirName, string filename, int index, Kosara stavka);
        /// <summary>
        /// Gets the name of the file.
        /// </summary>
        /// <param name="partner">The partner.</param>
        /// <returns></returns>
        string GetFileName(string partner);

        /// <summary>
        /// Deletes all files in Documents/ZALVERO
        /// </summary>
        void FactoryReset();

        /// <summary>
        /// Gets kosara list in a csv file
        /// </summary>
        /// <param name="filePath">CSV file path</param>
        /// <returns>Returns Kosara list</returns>
        List<Kosara> GetKosarasInCsvFile(string filePath);
    }
}
