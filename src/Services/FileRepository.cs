/*
 * Maps logical file keys and folder kinds to paths under the application's base directory and
 * creates folders on demand. GetAppFolder and GetUserFolder resolve their paths once and keep them
 * in static fields. GetFullFileName cleans the key of invalid characters, picks a subfolder named
 * after the FolderType member, and adds a default extension for some kinds when the key has no
 * dot. Temporary, scan and web-upload names use fresh GUIDs. Save and ReadText combine the key
 * with the User folder as given, without cleaning it.
 */
using System;
using System.IO;
using JALRATO.Services.UI;

namespace JALRATO.Services
{
    public class FileRepository
    {
        /// <summary>
        /// Member names double as subfolder names through ToString, so renaming a member changes
        /// which folder on disk it uses.
        /// </summary>
        public enum FolderType { NA, Layouts, ReportTemplate, Report, Log, Variables, Mail, Backup, Help, LocalDatabase, Images, Tile, Tesseract, Deploy, AppPackages, DrillDown, Scan }

        FolderType _subfolder;

        /// <summary>
        /// Empty means not yet resolved. Once set, the value is reused without checking the disk
        /// again.
        /// </summary>
        static string _appBase = string.Empty;
        static string _userFolder = string.Empty;

        public static string GetAppFolder()
        {
            if (string.IsNullOrEmpty(_appBase)) {
                _appBase = AppDomain.CurrentDomain.BaseDirectory;                
                CreateDirectoryIfNotExists(_appBase);
            }

            return _appBase;
        }

        /// <summary>
        /// The instance only stores the folder kind. Every other member is static and ignores it.
        /// </summary>
        public FileRepository(FolderType pSubFolder)
        {
            _subfolder = pSubFolder;
        }

        public static string GetUserFolder()
        {
            if (string.IsNullOrEmpty(_userFolder)) {
                _userFolder = Path.Combine(GetAppFolder(), "User");
                CreateDirectoryIfNotExists(_userFolder);
            }

            return _userFolder;
        }

        /// <summary>
        /// Example: key "weekly" with Log gives &lt;app&gt;\Log\weekly.log, while "weekly.txt" is
        /// kept as is. A null or empty key returns an empty string and creates no folder.
        /// </summary>
        public static string GetFullFileName(string key, FolderType subFolder)
        {
            string filename = string.Empty;
           
            key = NormalizeFileName(key);
            
            if (!string.IsNullOrEmpty(key)) {
                switch (subFolder) {
                    case FolderType.Backup:
                        filename = GetSubFolder(subFolder.ToString());
                        filename = Path.Combine(filename, key);
                        // The dot test looks at the whole cleaned key, so "v1.2" counts as already
                        // having an extension and gets no ".bak".
                        if (!key.Contains(".")) {
                            filename += ".bak";
                        }
                        break;

                    case FolderType.Log:
                        filename = GetSubFolder(subFolder.ToString());
                        filename = Path.Combine(filename, key);
                        if (!key.Contains(".")) {
                            filename += ".log";
                        }
                        break;

                    case FolderType.Mail:
                        filename = GetSubFolder(subFolder.ToString());
                        filename = Path.Combine(filename, key);
                        if (!key.Contains(".")) {
                            filename += ".mail";
                        }
                        break;

                    case FolderType.Images:
                        filename = GetSubFolder(subFolder.ToString());
                        filename = Path.Combine(filename, key);
                        if (!key.Contains(".")) {
                            filename += ".xml";
                        }
                        break;

                    case FolderType.Tile:
                        filename = GetSubFolder(subFolder.ToString());
                        filename = Path.Combine(filename, key);
                        if (!key.Contains(".")) {
                            filename += ".tile";
                        }
                        break;

                    case FolderType.DrillDown:
                        filename = GetSubFolder(subFolder.ToString());
                        filename = Path.Combine(filename, key);
                        if (!key.Contains(".")) {
                            filename += ".drill";
                        }
                        break;

                    // Local database files never get a default extension, so the key must already
                    // include one if the file needs one.
                    case FolderType.LocalDatabase:
                        filename = GetSubFolder(subFolder.ToString());
                        filename = Path.Combine(filename, key);
                        break;

                    // NA puts files directly in the application folder instead of a subfolder,
                    // with ".xml" as the default extension.
                    case FolderType.NA:
                        filename = GetAppFolder();
                        filename = Path.Combine(filename, key);
                        if (!key.Contains(".")) {
                            filename += ".xml";
                        }
                        break;

                    case FolderType.Layouts:
                    case FolderType.ReportTemplate:
                    case FolderType.Report:
                    case FolderType.Variables:
                    case FolderType.Help:
                    // Scan, Tesseract, Deploy and AppPackages also fall through to here: a
                    // subfolder named after the member and no default extension.
                    default:                        
                        filename = GetSubFolder(subFolder.ToString());
                        filename = Path.Combine(filename, key);
                        break;
                }
            }
            return filename;
        }

        public static void Save(string pKey, string pContent )
        {
            string path = GetUserFolder();
            path = Path.Combine(path, pKey);
            // An existing file with the same name is overwritten.
            File.WriteAllText(path, pContent);           
        }

        public static void WriteAllText(string fileName, string pContent)
        {
            File.WriteAllText(fileName, pContent);                      
        }

        public static string ReadText(string pKey)
        {
            string path = GetUserFolder();

            path = Path.Combine(path, pKey);
            // Throws if the file does not exist, because File.ReadAllText does.
            return File.ReadAllText(path);            
        }

        /// <summary>
        /// Logs before and after creating the folder. On failure it reports the error and then
        /// rethrows, so callers still see the exception.
        /// </summary>
        static void CreateDirectoryIfNotExists(string pDirectory)
        {
            if (!Directory.Exists(pDirectory)) {
                try {
                    AlertService.Alert("Attempt to create directory {0}", pDirectory);
                    Directory.CreateDirectory(pDirectory);
                    AlertService.Alert("Created folder {0}", pDirectory);
                } catch (Exception ex) { AlertService.ShowError(ex); throw; }                
            }                        
        }

        /// <summary>
        /// Each character in GetInvalidFileNameChars becomes '_'. Where ':' is already in that set
        /// it has been replaced by then, so the later ':' to '#' step only matters on platforms
        /// where ':' is valid.
        /// </summary>
        static string NormalizeFileName(string originalName)
        {
            if (string.IsNullOrEmpty(originalName)) {
                return originalName;
            }

            foreach (char c in System.IO.Path.GetInvalidFileNameChars()) {
                originalName = originalName.Replace(c, '_');
            }

            originalName = originalName.Replace(":", "#");
            return originalName;
        }

        /// <summary>
        /// Checks for the folder and creates it on every call, not just the first.
        /// </summary>
        static string GetSubFolder(string SubFolderName)
        {
            string path = Path.Combine(GetAppFolder(), SubFolderName);
            FileRepository.CreateDirectoryIfNotExists(path);

            return path;
        }

        public static string GetWebUploadTemporaryFolder() 
        { 
            // Each call creates a new, distinct folder named "WebUpload_" plus a GUID.
            return GetSubFolder(string.Format("{0}_{1}","WebUpload", Guid.NewGuid().ToString()));
        }

        /// <summary>
        /// Example: "txt" and ".txt" both give &lt;app&gt;\_tempfilesUser\&lt;guid&gt;.txt. An
        /// empty or null extension gives a bare GUID name. The extension is cleaned first, so "a/b"
        /// becomes "a_b".
        /// </summary>
        public static string GetTempFileName(string extension)
        {
            string filename = string.Empty;

            extension = NormalizeFileName(extension);

            filename = GetSubFolder(string.Format("_tempfiles{0}", "User"));

            if (string.IsNullOrEmpty(extension)) {                
                filename = Path.Combine(filename, Guid.NewGuid().ToString());
            } else if (extension.StartsWith(".")) {
                filename = Path.Combine(filename, string.Format("{0}{1}", Guid.NewGuid().ToString(), extension));
            } else {
                filename = Path.Combine(filename, string.Format("{0}.{1}", Guid.NewGuid().ToString(), extension));
            }

            return filename;
        }

        /// <summary>
        /// GetSubFolder recreates the folder just before it is deleted, so the Exists check passes.
        /// Errors are reported, not thrown, and the next GetTempFileName creates the folder again.
        /// </summary>
        public static void CleanUpTemporaryFiles()
        {
            try {
                string filename = GetSubFolder(string.Format("_tempfiles{0}", "User"));
                if (Directory.Exists(filename)) {
                    Directory.Delete(filename, true);
                }
                
            } catch (Exception e) {
                AlertService.ShowError(e);
            }
        }

        /// <summary>
        /// Unlike GetTempFileName, this has no empty check: a null extension throws at StartsWith,
        /// and "" yields "&lt;guid&gt;." with a trailing dot.
        /// </summary>
        public static string GetScanFileName(string extension)
        {
            string filename = string.Empty;

            extension = NormalizeFileName(extension);
            filename = GetSubFolder(FolderType.Scan.ToString());
                        
            if (extension.StartsWith(".")) {
                filename = Path.Combine(filename, string.Format("{0}{1}", Guid.NewGuid().ToString(), extension));
            } else {
                filename = Path.Combine(filename, string.Format("{0}.{1}", Guid.NewGuid().ToString(), extension));
            }

            return filename;
        }
    }
}
