/*
 * Hands out SQLite connections to one database file under the app's documents folder. It can also
 * copy that file into the Download folder on external storage. The copy records a success or
 * failure message that GetError reads back, so GetError returns null until a copy has been
 * attempted.
 */
using System;
using System.IO;
using Xamarin.Forms;
using ZALVERO.Droid;
using Android.OS;
using SQLite;
using Xamarin.Forms.Internals;

[assembly: Dependency(typeof(SqlImplementation))]
namespace ZALVERO.Droid
{
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class SqlImplementation : Interfaces.ISql
    {
        string _error;
        /// <summary>
        /// Resolves to documents/Databases/DatabaseZALVERO.db3, and both connection methods and the
        /// copy use this one path.
        /// </summary>
        readonly string _dbPath = Path.Combine(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments),
            "Databases", "DatabaseZALVERO.db3");
        public SQLiteConnection GetConnection()
        {
            // Each call opens a new connection that the caller has to dispose; the true argument
            // makes sqlite-net store DateTime values as ticks.
            return new SQLiteConnection(_dbPath, true);
        }
        public SQLiteAsyncConnection GetConnectionAsync()
        {
            return new SQLiteAsyncConnection(_dbPath, true);
        }
        public bool CopySqliteToLacal()
        {
            try
            {
                string destPath =
                    Path.Combine(
                      Android.OS.Environment.ExternalStorageDirectory.AbsolutePath,
                      "Download");
                if (!Directory.Exists(destPath))
                    Directory.CreateDirectory(destPath);
                if (File.Exists(_dbPath))
                {
                    // The true flag overwrites an earlier copy, and the copy keeps the same file
                    // name.
                    File.Copy(_dbPath, Path.Combine(destPath, Path.GetFileName(_dbPath)), true);
                    _error = "Success " + _dbPath + " -> " + destPath;
                    return true;
                }
                else
                {
                    _error = "DB does not exist";
                    return false;
                }
            }
            catch (Exception ex)
            {
                _error = ex.ToString() ;
                return false;
            }
        }

        public string GetError()
        {
            return _error;
        }
    }
}
