/*
 * Implements ISaveAndLoad for Android and registers it with the Xamarin.Forms DependencyService
 * through the assembly attribute. It keeps CSV files under a "4DW" folder in the app's Personal
 * folder. Paths are built as NEW_PATH, then the directory that CurrentProfil returns, then a
 * caller-named folder, then the file name plus ".csv". Many methods come in pairs: the plain one
 * works under the Narudzba directory and the Inv one under the Inventura directory. Files are
 * written, appended or edited line by line, then moved into a "Poslano" subfolder, where the
 * history methods list them, read dates from their names and count their lines.
 */
using ZALVERO.Interfaces;
using ZALVERO.Shared.Constants;
using ZALVERO.Models.Db;
using System;
using System.Collections.Generic;
using System.IO;
using Xamarin.Forms;
using System.Linq;

[assembly: Xamarin.Forms.Dependency(typeof(ZALVERO.Droid.SaveAndLoad))]
namespace ZALVERO.Droid
{
    /// <summary>
    /// Members are kept from linker stripping because the class is only reached through the
    /// DependencyService registration above, not by direct reference.
    /// </summary>
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class SaveAndLoad : ISaveAndLoad
    {
        /// <summary>
        /// One profile object per instance; every path method calls GetCurrentNarudzbaDir or
        /// GetCurrentInventuraDir on it afresh instead of storing the result in this class.
        /// </summary>
        private readonly Models.Db.Profil CurrentProfil = new Models.Db.Profil();
        /// <summary>
        /// Root of the older layout on external storage; read only by MigrateToPersonalSpace as the
        /// copy source.
        /// </summary>
        private readonly String OLD_PATH = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.ToString(), "4DW");
        /// <summary>
        /// Root for every file and folder the other methods read, write, move or delete.
        /// </summary>
        private readonly String NEW_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "4DW");  // DIrectory.CreateDirectory() will auto-create root directory too
        public SaveAndLoad()
        {
        }

        /// <summary>
        /// Runs only when the old external folder exists and the new private one does not, so after
        /// one successful copy it never runs again. The old folder is deleted only if every file
        /// and subfolder copied. A partial copy removes NEW_PATH again, so a later call retries the
        /// migration.
        /// </summary>
        public void MigrateToPersonalSpace()
        {
            // Anything not already caught by the copy and delete helpers appears as a long toast
            // with the full exception text instead of reaching the caller.
            try
            {
                if (Directory.Exists(OLD_PATH) && !Directory.Exists(NEW_PATH))
                {
                    if (DirectoryCopy(OLD_PATH, NEW_PATH))
                    {
                        // The delete result is ignored. If removing OLD_PATH fails, both trees
                        // remain, and since NEW_PATH now exists the migration is not attempted
                        // again.
                        TryDirectoryDelete(OLD_PATH);
                    }
                    else
                    {
                        TryDirectoryDelete(NEW_PATH);
                    }
                }
            }
            catch (Exception e)
            {
                new ToastMessage().LongAlert(String.Format("MigrateToPersonalSpace:\n\nException:\n{0}", e));
            }
        }

        //https://docs.microsoft.com/en-us/dotnet/standard/io/how-to-copy-directories
        private static bool DirectoryCopy(string source, string dest)
        {
            // Depth first: files at this level are copied before each subfolder is copied
            // recursively into a folder of the same name. For example, source/a.csv and
            // source/X/b.csv become dest/a.csv and dest/X/b.csv.
            try
            {
                // Get the subdirectories for the specified directory.
                DirectoryInfo dir = new DirectoryInfo(source);
                DirectoryInfo[] dirs = dir.GetDirectories();

                // If the destination directory doesn't exist, create it.
                Directory.CreateDirectory(dest);

                // Get the files in the directory and copy them to the new location.
                FileInfo[] files = dir.GetFiles();
                foreach (FileInfo file in files)
                {
                    string tempPath = Path.Combine(dest, file.Name);
                    // With overwrite false, a file already at the target throws, and the catch
                    // below turns that into false.
                    file.CopyTo(tempPath, false);
                }

                foreach (DirectoryInfo subdir in dirs)
                {
                    string tempPath = Path.Combine(dest, subdir.Name);
                    // A false from any depth is passed straight up, so the first failure anywhere
                    // stops the copy and leaves what was already copied in place for the caller to
                    // remove.
                    if (!DirectoryCopy(subdir.FullName, tempPath))
                    {
                        return false;
                    }
                }

                return true;
            }
            catch
            {
                // Any exception, such as a missing source or denied access, becomes false rather
                // than propagating.
                return false;
            }
        }

        /// <summary>
        /// Recursive delete that swallows every error and reports it only through the return value,
        /// which the callers in this class do not check.
        /// </summary>
        private bool TryDirectoryDelete(string path)
        {
            try
            {
                Directory.Delete(path, true);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Creates any missing folder levels, then creates or overwrites dirName/filename.csv under
        /// the Narudzba directory. Callers pass the name without its extension, because ".csv" is
        /// appended here.
        /// </summary>
        public void SaveText(string dirName, string filename, string text)
        {
            try
            {
                var root = Path.Combine(NEW_PATH, CurrentProfil.GetCurrentNarudzbaDir(), dirName);
                if (!Directory.Exists(root))
                {
                    Directory.CreateDirectory(root);
                }
                File.WriteAllText(Path.Combine(root, filename + ".csv"), text);
            }
            catch (Exception e)
            {
                DependencyService.Get<Interfaces.IMessage>().ShortAlert("Greška: " + e);
            }
        }
        /// <summary>
        /// Same as SaveText under the Inventura directory, so an equal dirName and filename in the
        /// two trees are separate files.
        /// </summary>
        public void SaveTextInv(string dirName, string filename, string text)
        {
            try
            {
                var root = Path.Combine(NEW_PATH, CurrentProfil.GetCurrentInventuraDir(), dirName);
                if (!Directory.Exists(root))
                {
                    Directory.CreateDirectory(root);
                }
                File.WriteAllText(Path.Combine(root, filename + ".csv"), text);
            }
            catch (Exception e) { DependencyService.Get<Interfaces.IMessage>().ShortAlert("Greška: " + e); }
        }


        /// <summary>
        /// On failure the toast names the file and an empty text is returned, so the caller reads no
        /// lines.
        /// </summary>
        public string LoadText(string dirName, String filename)
        {
            try
            {
                var root = Path.Combine(NEW_PATH, CurrentProfil.GetCurrentNarudzbaDir(), dirName);
                // Even a read creates the folder, so loading from a new dirName leaves an empty
                // folder behind. Only the missing file then throws and reaches the catch.
                if (!Directory.Exists(root))
                {
                    Directory.CreateDirectory(root);
                }
                return File.ReadAllText(Path.Combine(root, filename + ".csv"));
            }
            catch (Exception)
            {
                DependencyService.Get<Interfaces.IMessage>().ShortAlert("Datoteka ne postoji: " + dirName + "/" + filename);
                return string.Empty;
            }
        }

        /// <summary>
        /// Same as LoadText under the Inventura directory; its toast also carries the exception
        /// message.
        /// </summary>
        public string LoadTextInv(string dirName, String filename)
        {
            try
            {
                var root = Path.Combine(NEW_PATH, CurrentProfil.GetCurrentInventuraDir(), dirName);
                if (!Directory.Exists(root))
                {
                    Directory.CreateDirectory(root);
                }
                return File.ReadAllText(Path.Combine(root, filename + ".csv"));
            }
            catch (Exception e)
            {
                DependencyService.Get<Interfaces.IMessage>().ShortAlert("Datoteka ne postoji: " + dirName + "/" + filename + "\n" + e.Message);
                return string.Empty;
            }
        }
        /// <summary>
        /// Takes a full path, not one relative to NEW_PATH. It returns true both when the file was
        /// deleted and when it did not exist, and false only when the check or the delete throws.
        /// </summary>
        public bool DeleteFile(String path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes dirName/filename.csv under the Narudzba directory. It creates the folder even
        /// though it only deletes, and it swallows every error without a message.
        /// </summary>
        public void DeleteFile(string dirName, String filename)
        {
            try
            {
                var root = Path.Combine(NEW_PATH, CurrentProfil.GetCurrentNarudzbaDir(), dirName);
                if (!Directory.Exists(root))
                {
                    Directory.CreateDirectory(root);
                }
                var tempfile = Path.Combine(root, filename + ".csv");
                if (File.Exists(tempfile))
                {
                    File.Delete(tempfile);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Inventura counterpart of the relative DeleteFile, with the same silent error handling.
        /// </summary>
        public void DeleteFileInv(string dirName, String filename)
        {
            try
            {
                var root = Path.Combine(NEW_PATH, CurrentProfil.GetCurrentInventuraDir(), dirName);
                if (!Directory.Exists(root))
                {
                    Directory.CreateDirectory(root);
                }
                var tempfile = Path.Combine(root, filename + ".csv");
                if (File.Exists(tempfile))
                {
                    File.Delete(tempfile);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Any type that TypeOfDoc.IsNarudzba rejects goes to the Inventura tree. It moves
        /// dirName/sourceName.csv to dirName/Poslano/destinationName.csv and does nothing when the
        /// source is absent. Errors outside the inner try, such as a failed CreateDirectory, reach
        /// the caller.
        /// </summary>
        public void MoveFileGlobal(string type, String dirName, String sourceName, String destinationName)
        {
            var root = Path.Combine(NEW_PATH,
                                (TypeOfDoc.IsNarudzba(type) ? CurrentProfil.GetCurrentNarudzbaDir() : CurrentProfil.GetCurrentInventuraDir()),
                                    dirName);
            var tempfile = Path.Combine(root, sourceName + ".csv");
            var temppath = Path.Combine(root, "Poslano");
            if (File.Exists(tempfile))
            {
                if (!Directory.Exists(temppath))
                {
                    Directory.CreateDirectory(temppath);
                }
                // Joined with Java's separator string, which on Android is the same "/" that
                // Path.Combine would insert.
                var path = (temppath + Java.IO.File.Separator + destinationName + ".csv");
                try
                {
                    File.Move(tempfile, path);
                }
                catch
                {
                    // File.Move fails when the target exists. In that case the earlier Poslano
                    // file is kept and the new source is simply deleted. For example, resending
                    // x.csv leaves the old Poslano/x.csv content in place.
                    if (File.Exists(path))
                    {
                        File.Delete(tempfile);
                    }
                    else
                    {
                        // The fallback copies the bytes and then deletes the source. Exceptions
                        // here are not caught and reach the caller.
                        Byte[] bytes = File.ReadAllBytes(tempfile);
                        File.WriteAllBytes(path, bytes);
                        File.Delete(tempfile);
                    }
                }
            }
        }

        /// <summary>
        /// Narudzba-only move that keeps the file name, so filename.csv lands in Poslano under the
        /// same name.
        /// </summary>
        public void MoveFile(string dirName, String filename)
        {
            var root = Path.Combine(NEW_PATH, CurrentProfil.GetCurrentNarudzbaDir(), dirName);
            var tempfile = Path.Combine(root, filename + ".csv");
            var temppath = Path.Combine(root, "Poslano");
            if (File.Exists(tempfile))
            {
                if (!Directory.Exists(temppath))
                {
                    Directory.CreateDirectory(temppath);
                }
                var path = (temppath + Java.IO.File.Separator + filename + ".csv");
                try
                {
                    File.Move(tempfile, path);
                }
                catch
                {
                    if (File.Exists(path))
                    {
                        File.Delete(tempfile);
                    }
                    else
                    {//SAVE MOVE
                        Byte[] bytes = File.ReadAllBytes(tempfile);
                        File.WriteAllBytes(path, bytes);
                        File.Delete(tempfile);
                    }
                }
            }
        }

        /// <summary>
        /// Inventura counterpart of MoveFile, with the same move, keep-existing-target and copy
        /// fallback steps.
        /// </summary>
        public void MoveFileInv(string dirName, String filename)
        {
            var root = Path.Combine(NEW_PATH, CurrentProfil.GetCurrentInventuraDir(), dirName);
            var tempfile = Path.Combine(root, filename + ".csv");
            var temppath = Path.Combine(root, "Poslano");
            if (File.Exists(tempfile))
            {
                if (!Directory.Exists(temppath))
                {
                    Directory.CreateDirectory(temppath);
                }
                var path = (temppath + Java.IO.File.Separator + filename + ".csv");
                try
                {
                    File.Move(tempfile, path);
                }
                catch
                {
                    if (File.Exists(path))
                    {
                        File.Delete(tempfile);
                    }
                    else
                    {
                        //SAVE MOVE
                        Byte[] bytes = File.ReadAllBytes(tempfile);
                        File.WriteAllBytes(path, bytes);
                        File.Delete(tempfile);
                    }
                }
            }
        }

        /// <summary>
        /// Lists only files directly in the partner folder, so the Poslano subfolder and its
        /// contents never appear. Names are ordered newest creation time first and cut at the first
        /// ".csv", so "a.csv" becomes "a". A name without ".csv" makes IndexOf return -1 and
        /// Substring throw.
        /// </summary>
        public string[] DirList(String partner)
        {
            var root = Path.Combine(NEW_PATH, CurrentProfil.GetCurrentNarudzbaDir(), partner);
            if (!Directory.Exists(root))
            {
                Directory.CreateDirectory(root);
            }
            return Directory.GetFiles(root)
                .OrderByDescending(x => File.GetCreationTime(x))
                .Select((file) => (Path.GetFileName(file)).Substring(0, Path.GetFileName(file).IndexOf(".csv")))
                .ToArray();
        }

        /// <summary>
        /// Inventura counterpart of DirList, with the same ordering and name trimming.
        /// </summary>
        public string[] DirListInv(String dirName)
        {
            var root = Path.Combine(NEW_PATH, CurrentProfil.GetCurrentInventuraDir(), dirName);
            if (!Directory.Exists(root))
            {
                Directory.CreateDirectory(root);
            }
            return Directory.GetFiles(root)
                .OrderByDescending(x => File.GetCreationTime(x))
                .Select((file) => (Path.GetFileName(file)).Substring(0, Path.GetFileName(file).IndexOf(".csv")))
                .ToArray();
        }

        /// <summary>
        /// Returns the bare names of the immediate subfolders of the Narudzba directory. This
        /// method does not create that directory, so GetDirectories throws when it is missing.
        /// </summary>
        public List<String> List4Dir()
        {
            var root = Path.Combine(NEW_PATH, CurrentProfil.GetCurrentNarudzbaDir());
            List<String> list = new List<string>();
            var path = Directory.GetDirectories(root);
            foreach (var dir in path)
            {
                list.Add(new DirectoryInfo(dir).Name);
            }
            return list;
        }

        /// <summary>
        /// Inventura counterpart of List4Dir; it also throws when the Inventura directory is
        /// missing.
        /// </summary>
        public List<String> List4DirInv()
        {
            var root = Path.Combine(NEW_PATH, CurrentProfil.GetCurrentInventuraDir());
            List<String> list = new List<string>();
            var path = Directory.GetDirectories(root);
            foreach (var dir in path)
            {
                list.Add(new DirectoryInfo(dir).Name);
            }
            return list;
        }

        /// <summary>
        /// Ensures both the Narudzba directory and dirName beneath it exist. Repeated calls leave
        /// existing folders as they are.
        /// </summary>
        public void CreateDir(String dirName)
        {
            var root = Path.Combine(NEW_PATH, CurrentProfil.GetCurrentNarudzbaDir());
            if (!Directory.Exists(root))
            {
                Directory.CreateDirectory(root);
            }
            var temp_path = Path.Combine(root, dirName);
            if (!Directory.Exists(temp_path))
            {
                Directory.CreateDirectory(temp_path);
            }
        }

        /// <summary>
        /// Inventura counterpart of CreateDir.
        /// </summary>
        public void CreateDirInv(String dirName)
        {
            var root = Path.Combine(NEW_PATH, CurrentProfil.GetCurrentInventuraDir());
            if (!Directory.Exists(root))
            {
                Directory.CreateDirectory(root);
            }
            var temp_path = Path.Combine(root, dirName);
            if (!Directory.Exists(temp_path))
            {
                Directory.CreateDirectory(temp_path);
            }
        }

        /// <summary>
        /// True when the partner folder holds no files directly, so a folder containing only
        /// Poslano counts as empty. The partner folder itself is not created, so a missing one
        /// throws to the caller.
        /// </summary>
        public bool DirEmpty(string partner)
        {
            var root = Path.Combine(NEW_PATH, CurrentProfil.GetCurrentNarudzbaDir());
            if (!Directory.Exists(root))
            {
                Directory.CreateDirectory(root);
            }
            var temp_path = Path.Combine(root, partner);
            return !Directory.GetFiles(temp_path).Any();
        }

        /// <summary>
        /// Inventura counterpart of DirEmpty, with the same behaviour for a missing folder.
        /// </summary>
        public bool DirEmptyInv(string dirName)
        {
            var root = Path.Combine(NEW_PATH, CurrentProfil.GetCurrentInventuraDir());
            if (!Directory.Exists(root))
            {
                Directory.CreateDirectory(root);
            }
            var temp_path = Path.Combine(root, dirName);
            return !Directory.GetFiles(temp_path).Any();
        }

        /// <summary>
        /// Only the tree root is created. A missing dirName folder makes AppendAllText throw, which
        /// is shown as a toast, while a missing file is created. The text is appended exactly as
        /// given, with no newline added.
        /// </summary>
        public void AppendText(string dirName, String filename, String text)
        {
            var root = Path.Combine(NEW_PATH, CurrentProfil.GetCurrentNarudzbaDir());
            if (!Directory.Exists(root))
            {
                Directory.CreateDirectory(root);
            }
            var path = Path.Combine(root, dirName, filename + ".csv");
            try
            {
                File.AppendAllText(path, text);
            }
            catch (Exception e) { DependencyService.Get<Interfaces.IMessage>().ShortAlert("Greška: " + e.Message); }
        }

        /// <summary>
        /// Inventura counterpart of AppendText; it reports errors with a long toast instead of a
        /// short one.
        /// </summary>
        public void AppendTextInv(string dirName, String filename, String text)
        {
            var root = Path.Combine(NEW_PATH, CurrentProfil.GetCurrentInventuraDir());
            if (!Directory.Exists(root))
            {
                Directory.CreateDirectory(root);
            }
            var path = Path.Combine(root, dirName, filename + ".csv");
            try
            {
                File.AppendAllText(path, text);
            }
            catch (Exception e) { DependencyService.Get<Interfaces.IMessage>().LongAlert("Greška: " + e.Message); }
        }

        /// <summary>
        /// Counts as empty when the folder has no files, or when whichever file GetFiles lists
        /// first has zero bytes. Only that one file is measured: a single 0-byte file gives true,
        /// and a single 120-byte file gives false.
        /// </summary>
        public bool PertnerEmpty(string partner)
        {
            var root = Path.Combine(NEW_PATH, CurrentProfil.GetCurrentNarudzbaDir());
            if (!Directory.Exists(root))
            {
                Directory.CreateDirectory(root);
            }
            var path = Path.Combine(root, partner);
            bool flag = Directory.GetFiles(path).Length == 0;
            if (!flag && new FileInfo(Directory.GetFiles(path)[0]).Length < 1)
            {
                flag = true;
            }

            return flag;
        }

        /// <summary>
        /// Inventura counterpart of PertnerEmpty, with the same first-file length check.
        /// </summary>
        public bool SkladisteEmpty(string skladiste)
        {
            var root = Path.Combine(NEW_PATH, CurrentProfil.GetCurrentInventuraDir());
            if (!Directory.Exists(root))
            {
                Directory.CreateDirectory(root);
            }
            var path = Path.Combine(root, skladiste);
            bool flag = Directory.GetFiles(path).Length == 0;
            if (!flag && new FileInfo(Directory.GetFiles(path)[0]).Length < 1)
            {
                flag = true;
            }

            return flag;
        }

        /// <summary>
        /// Edits the record at zero-based line index of dirName/filename.csv. Each record is
        /// barkod;kolicina;nacin;position;napomena;zaliha;naziv, with a one-based position in the
        /// fourth field. A line with fewer than four fields, or an index past the end, throws and
        /// is shown as a toast.
        /// </summary>
        public void FindAndReplace(string dirName, string filename, int index, string barkod, string kolicina, string nacin, string napomena, string zaliha, string naziv)
        {
            var root = Path.Combine(NEW_PATH, CurrentProfil.GetCurrentNarudzbaDir());
            if (!Directory.Exists(root))
            {
                Directory.CreateDirectory(root);
            }
            var path = Path.Combine(root, dirName, filename + ".csv");
            try
            {
                string[] lines = File.ReadAllLines(path);
                // Only the exact text "0" removes the line; any other quantity text, such as
                // "0.0", takes the replace branch.
                if (kolicina == "0")
                {
                    for (int i = index; i < lines.Length; i++)
                    {
                        var comb = lines[i].Split(';');
                        // Each line from index onward gets field 3 set to i, which becomes its
                        // one-based position once the line at index is gone. For example, with
                        // positions 1,2,3 and index 1, the last line becomes 2, and the line at
                        // index is then blanked.
                        comb[3] = i.ToString();
                        lines[i] = String.Join(";", comb);
                    }
                    lines[index] = string.Empty;
                    File.WriteAllLines(path, lines);

                    // Reads back the file just written and drops every empty or whitespace-only
                    // line, not only the one blanked above.
                    IEnumerable<string> query =
                    from l in File.ReadAllLines(path)
                    where !string.IsNullOrWhiteSpace(l)
                    select l;

                    File.WriteAllLines(path, query);
                }
                else
                {
                    // Rebuilds only this line from the arguments, with position index + 1 and
                    // zaliha placed before naziv; the other lines are written back unchanged.
                    lines[index] = barkod + ";"
                                    + kolicina + ";"
                                    + nacin + ";"
                                    + (index + 1) + ";"
                                    + napomena + ";"
                                    + zaliha + ";" + naziv;
                    File.WriteAllLines(path, lines);
                }
            }
            catch (Exception e){DependencyService.Get<Interfaces.IMessage>().ShortAlert("Greška: " + e);}
        }

        /// <summary>
        /// Same edit as FindAndReplace, with the fields taken from a Kosara: SifraKosare first,
        /// Kolicina second, Izvor third, then the position, Napomena, Zaliha and Naziv.
        /// </summary>
        public void FindAndReplaceV1(string dirName, string filename, int index, Models.Kosara k)
        {
            var root = Path.Combine(NEW_PATH, CurrentProfil.GetCurrentNarudzbaDir());
            if (!Directory.Exists(root))
            {
                Directory.CreateDirectory(root);
            }
            var path = Path.Combine(root, dirName, filename + ".csv");
            try
            {
                string[] lines = File.ReadAllLines(path);
                if (k.Kolicina == "0")
                {
                    for (int i = index; i < lines.Length; i++) // za sve polje ispod treba update-ati lineNumber 
                    {
                        var comb = lines[i].Split(';');
                        comb[3] = i.ToString();// upadte brojača stavke
                        lines[i] = String.Join(";", comb);
                    }
                    lines[index] = string.Empty;
                    File.WriteAllLines(path, lines);

                    IEnumerable<string> query =
                    from l in File.ReadAllLines(path)
                    where !string.IsNullOrWhiteSpace(l)
                    select l;

                    File.WriteAllLines(path, query);
                }
                else
                {
                    lines[index] = string.Join(";", k.SifraKosare, // barkod
                                                    k.Kolicina, // količina
                                                    k.Izvor,  //način
                                                    (index + 1),  // labela u list-i
                                                    k.Napomena,  // napomena
                                                    k.Zaliha, // zaliha
                                                    k.Naziv); // naziv
                    File.WriteAllLines(path, lines);
                }
            }
            catch (Exception e) { DependencyService.Get<Interfaces.IMessage>().ShortAlert("Greška: " + e); }
        }

        /// <summary>
        /// Stock-count variant: the same seven-field record; the stock field is empty unless given.
        /// </summary>
        public void FindAndReplaceInv(string dirName, string filename, int index, string barkod, string kolicina, string nacin, string napomena, string naziv, string zaliha = "")
        {
            var root = Path.Combine(NEW_PATH, CurrentProfil.GetCurrentInventuraDir());
            if (!Directory.Exists(root))
            {
                Directory.CreateDirectory(root);
            }
            var path = Path.Combine(root, dirName, filename + ".csv");
            try
            {
                string[] lines = File.ReadAllLines(path);
                // Removal follows the same renumber, blank and filter steps as FindAndReplace,
                // applied under the Inventura directory.
                if (kolicina == "0")
                {
                    for (int i = index; i < lines.Length; i++)
                    {
                        var comb = lines[i].Split(';');
                        comb[3] = i.ToString();
                        lines[i] = String.Join(";", comb);
                    }
                    lines[index] = string.Empty;
                    File.WriteAllLines(path, lines);

                    IEnumerable<string> query =
                    from l in File.ReadAllLines(path)
                    where !string.IsNullOrWhiteSpace(l)
                    select l;

                    File.WriteAllLines(path, query);
                }
                else
                {
                    // Although naziv comes before zaliha in the parameter list, the record still
                    // places zaliha before naziv, as in the Narudzba variants.
                    lines[index] = barkod + ";"
                                    + kolicina + ";"
                                    + nacin + ";"
                                    + (index + 1) + ";"
                                    + napomena + ";"
                                    + zaliha + ";"
                                    + naziv;
                    File.WriteAllLines(path, lines);
                }
            }
            catch (Exception e) { DependencyService.Get<Interfaces.IMessage>().ShortAlert("Greška: " + e); }
        }

        /// <summary>
        /// Passes Naziv and then Zaliha in FindAndReplaceInv's parameter order, which puts them in
        /// the same record positions that FindAndReplaceV1 writes.
        /// </summary>
        public void FindAndReplaceInvV1(string dirName, string filename, int index, Models.Kosara k) => FindAndReplaceInv(dirName, filename, index, k.SifraKosare, k.Kolicina, k.Izvor, k.Napomena, k.Naziv, k.Zaliha);

        /// <summary>
        /// Returns the name, cut at ".csv", of whichever file GetFiles lists first in the partner
        /// folder. An empty folder makes the [0] access throw, and a missing one makes GetFiles
        /// throw; neither is caught.
        /// </summary>
        public string GetFileName(String partner)
        {
            var root = Path.Combine(NEW_PATH, CurrentProfil.GetCurrentNarudzbaDir());
            if (!Directory.Exists(root))
            {
                Directory.CreateDirectory(root);
            }
            var last = Path.GetFileName(Directory.GetFiles(Path.Combine(root, partner))[0]);
            var temp = last.Substring(0, Path.GetFileName(last).IndexOf(".csv"));
            return temp;
        }

        /// <summary>
        /// Recursively deletes NEW_PATH only, leaving OLD_PATH untouched. Any failure shows the
        /// same permissions toast whatever its cause. Once NEW_PATH is gone, MigrateToPersonalSpace
        /// copies OLD_PATH again if it still exists.
        /// </summary>
        public void FactoryReset()
        {
            try
            {
                if (Directory.Exists(NEW_PATH))
                    Directory.Delete(NEW_PATH, true);
            }
            catch
            {
                DependencyService.Get<Interfaces.IMessage>().ShortAlert("Nemate prava. Molimo u postavkama omogućite prava za 4D Wand ZALVERO.");
            }
        }

        /// <summary>
        /// The warehouse code is used directly as the folder name under the Inventura directory.
        /// </summary>
        public List<Models.ListViewItem.HistoryItem> GetInventuraHistoryItems(string sifraSkladista)
        {
            return GetHistoryItems(sifraSkladista, TypeOfDoc.INVENTURA);
        }

        /// <summary>
        /// The partner name is used directly as the folder name under the Narudzba directory.
        /// </summary>
        public List<Models.ListViewItem.HistoryItem> GetNarudzbaHistoryItems(string partnerName)
        {
            return GetHistoryItems(partnerName, TypeOfDoc.NARUDZBA);
        }

        /// <summary>
        /// Lists files in key/Poslano; any type other than NARUDZBA reads from the Inventura tree.
        /// A missing Poslano folder yields an empty list rather than an error.
        /// </summary>
        private List<Models.ListViewItem.HistoryItem> GetHistoryItems(string key, string typeOfHistory)
        {

            var dirName = string.Empty;

            if (typeOfHistory == TypeOfDoc.NARUDZBA) dirName = CurrentProfil.GetCurrentNarudzbaDir();
            else dirName = CurrentProfil.GetCurrentInventuraDir();


            var root = Path.Combine(NEW_PATH, dirName, key, "Poslano");
            var dirList = new List<Models.ListViewItem.HistoryItem>();
            if (Directory.Exists(root))
            {
                foreach (var file in Directory.GetFiles(root))
                {
                    // A DirectoryInfo is built on a file path only to read its Name and FullName.
                    var info = new DirectoryInfo(file);
                    // Becomes -1 when the file cannot be read.
                    var lines = GetFileLinesCount(file);
                    DateTime dateTime = new DateTime();
                    //za steruju podršku
                    if (!DateTime.TryParseExact(Path.GetFileNameWithoutExtension(info.Name), "yyMMdd-HHmmss", null, System.Globalization.DateTimeStyles.None, out dateTime))
                    {
                        DateTime.TryParseExact(Path.GetFileNameWithoutExtension(info.Name), "yyMMdd-HHmmss-ffff", null, System.Globalization.DateTimeStyles.None, out dateTime);
                    }
                    var item = new Models.ListViewItem.HistoryItem
                    {
                        FileName = Path.GetFileNameWithoutExtension(info.Name),
                        FilePath = info.FullName,
                        DateTime = dateTime,
                        Count = lines
                    };
                    dirList.Add(item);
                }
            }
            // Newest first by the timestamp parsed from the name, not by the file's own times.
            return dirList.OrderByDescending(hi => hi.DateTime).ToList();
        }

        /// <summary>
        /// Counts lines lazily with ReadLines, where a trailing newline adds no extra line:
        /// "a\nb\n" gives 2. An unreadable file shows a toast and returns -1.
        /// </summary>
        private int GetFileLinesCount(string path)
        {
            try
            {
                return File.ReadLines(path).Count();
            }
            catch 
            {
                DependencyService.Get<Interfaces.IMessage>().ShortAlert("Datoteka ne postoji: " + path);
                return -1;
            }
        }

        public List<Models.Kosara> GetKosarasInCsvFile(String filePath)
        {
            var items = new List<Models.Kosara>();
            try
            {
                // Splits on '\n' only, so files with CRLF endings keep a trailing '\r' on each
                // line, and a final newline yields an empty last entry. Both are passed to
                // NapuniStavke unchanged.
                items = Helpers.DataHelper.NapuniStavke(File.ReadAllText(filePath).Split('\n'));
                return items;
            }
            catch(Exception e)
            {
                DependencyService.Get<Interfaces.IMessage>().ShortAlert("Pogreška kod učitavanje datoteke: " + filePath + " Pogreška: " + e.Message);
            }
            // After any failure the list is still the empty one created above, since items is
            // reassigned only when NapuniStavke returns.
            return items;
        }
    }
}
