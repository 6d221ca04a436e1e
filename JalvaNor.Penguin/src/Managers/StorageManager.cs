using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using JalvaNor.Penguin.Util;
using UnityEngine;

namespace JalvaNor.Penguin.Managers
{
    /// <summary>
    /// The app's folders and files under Application.persistentDataPath. Paths are built from
    /// persistentDataPath on every access and folders are created when they are asked for, so a
    /// caller can write to a returned folder straight away.
    /// Layout: bundles/{product key}, covers/, user_content/{update key}/drawings and /theatre,
    /// temp/, and data/ for the cached service answers and app data.
    /// </summary>
    public class StorageManager
    {
        private const string TAG = "StorageManager";

        // Folders
        private const string FOLDER_BUNDLES = "bundles";
        private const string FOLDER_COVERS = "covers";
        private const string FOLDER_USER_CONTENT = "user_content";
        private const string FOLDER_DRAWINGS = "drawings";
        private const string FOLDER_THEATRE = "theatre";
        private const string FOLDER_TEMP = "temp";
        private const string FOLDER_DATA = "data";

        // Data files
        private const string FILE_USER = "user.xml";
        private const string FILE_LICENSES_DEFAULT = "licenses_default.xml";
        private const string FILE_LICENSES_USER = "licenses_user.xml";
        private const string FILE_ACTIVATIONS_DEFAULT = "activations_default.xml";
        private const string FILE_ACTIVATIONS_USER = "activations_user.xml";
        private const string FILE_FAVORITES = "favorites.json";
        private const string FILE_CATALOG_CACHE = "catalog.xml";
        private const string FILE_APP_DATA = "app_data.xml";
        private const string FILE_LOCALE_LIST = "locale_list.txt";
        private const string FILE_LIBRARY_LIST = "library_list.txt";
        private const string FILE_LIBRARY_SCHOOL_LIST = "library_school_list.txt";

        /// <summary>
        /// Windows error codes ERROR_HANDLE_DISK_FULL and ERROR_DISK_FULL, carried in the low word
        /// of an IOException's HResult.
        /// </summary>
        private const int ERROR_HANDLE_DISK_FULL = 39;
        private const int ERROR_DISK_FULL = 112;

        private static StorageManager singleton;

        private StorageManager()
        {
        }

        public static StorageManager Instance
        {
            get
            {
                if (singleton == null)
                {
                    singleton = new StorageManager();
                }
                return singleton;
            }
        }

        #region Folders

        public string BundlesDirectory => GetFolder(FOLDER_BUNDLES);

        public string CoversCacheFolder => GetFolder(FOLDER_COVERS);

        public string UserContentDirectory => GetFolder(FOLDER_USER_CONTENT);

        private string DataDirectory => GetFolder(FOLDER_DATA);

        /// <summary>
        /// The folder a downloaded product is unpacked to.
        /// </summary>
        public string GetBundleDirectory(string productKey)
        {
            return Path.Combine(BundlesDirectory, productKey);
        }

        /// <summary>
        /// The user's drawings for one book. Deleting the book's user content removes them.
        /// </summary>
        public string GetDrawingDirectory(string updateKey)
        {
            return GetFolder(FOLDER_USER_CONTENT, updateKey, FOLDER_DRAWINGS);
        }

        /// <summary>
        /// The user's theatre recordings for one book. Deleting the book's user content removes
        /// them.
        /// </summary>
        public string GetTheatreDirectory(string updateKey)
        {
            return GetFolder(FOLDER_USER_CONTENT, updateKey, FOLDER_THEATRE);
        }

        public string GetTempDirectory()
        {
            return GetFolder(FOLDER_TEMP);
        }

        private static string GetFolder(params string[] parts)
        {
            var path = Path.Combine(Application.persistentDataPath, Path.Combine(parts));
            Directory.CreateDirectory(path);
            return path;
        }

        public void ClearCoversCache()
        {
            ClearFolder(CoversCacheFolder);
        }

        public void ClearTempFolder()
        {
            ClearFolder(GetTempDirectory());
        }

        /// <summary>
        /// Empties the folder but keeps it. Failures are logged only.
        /// </summary>
        private static void ClearFolder(string path)
        {
            try
            {
                var directory = new DirectoryInfo(path);
                foreach (var file in directory.GetFiles())
                {
                    file.Delete();
                }
                foreach (var subDirectory in directory.GetDirectories())
                {
                    subDirectory.Delete(true);
                }
            }
            catch (Exception e)
            {
                PLog.Exception(TAG, "Failed to clear folder '" + path + "'", e, "ClearFolder");
            }
        }

        public void DeleteBundle(Model.Bundle.Bundle bundle)
        {
            DeleteDirectory(bundle.Location);
        }

        #endregion

        #region Data

        public void SaveUserData(string xml) => SaveData(FILE_USER, xml);
        public string LoadUserData() => LoadData(FILE_USER);
        public void DeleteUserData() => DeleteData(FILE_USER);

        public void SaveLicensesDefault(string xml) => SaveData(FILE_LICENSES_DEFAULT, xml);
        public string LoadLicensesDefault() => LoadData(FILE_LICENSES_DEFAULT);

        public void SaveLicensesUser(string xml) => SaveData(FILE_LICENSES_USER, xml);
        public string LoadLicensesUser() => LoadData(FILE_LICENSES_USER);
        public void DeleteLicensesUser() => DeleteData(FILE_LICENSES_USER);

        public void SaveActivationsDefault(string xml) => SaveData(FILE_ACTIVATIONS_DEFAULT, xml);
        public string LoadActivationsDefault() => LoadData(FILE_ACTIVATIONS_DEFAULT);

        public void SaveActivationsUser(string xml) => SaveData(FILE_ACTIVATIONS_USER, xml);
        public string LoadActivationsUser() => LoadData(FILE_ACTIVATIONS_USER);
        public void DeleteActivationsUser() => DeleteData(FILE_ACTIVATIONS_USER);

        public void SaveFavorites(string json) => SaveData(FILE_FAVORITES, json);
        public string LoadFavorites() => LoadData(FILE_FAVORITES);

        public void SaveCatalogCache(string xml) => SaveData(FILE_CATALOG_CACHE, xml);
        public string LoadCatalogCache() => LoadData(FILE_CATALOG_CACHE);

        public void SaveAppData(string xml) => SaveData(FILE_APP_DATA, xml);
        public string LoadAppData() => LoadData(FILE_APP_DATA);

        public void SaveLocaleList(string text) => SaveData(FILE_LOCALE_LIST, text);
        public string LoadLocaleList() => LoadData(FILE_LOCALE_LIST);

        public void SaveLibraryList(string text) => SaveData(FILE_LIBRARY_LIST, text);
        public string LoadLibraryList() => LoadData(FILE_LIBRARY_LIST);

        public void SaveLibrarySchoolList(string text) => SaveData(FILE_LIBRARY_SCHOOL_LIST, text);
        public string LoadLibrarySchoolList() => LoadData(FILE_LIBRARY_SCHOOL_LIST);

        /// <summary>
        /// Saving null deletes the file, so a later load gives null again.
        /// </summary>
        private void SaveData(string fileName, string text)
        {
            if (text == null)
            {
                DeleteData(fileName);
                return;
            }
            SaveFile(Path.Combine(DataDirectory, fileName), Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// Null when nothing was saved; the callers treat that as "no cached data".
        /// </summary>
        private string LoadData(string fileName)
        {
            var path = Path.Combine(DataDirectory, fileName);
            if (!File.Exists(path))
            {
                return null;
            }
            return Encoding.UTF8.GetString(LoadFile(path));
        }

        private void DeleteData(string fileName)
        {
            DeleteFile(Path.Combine(DataDirectory, fileName));
        }

        #endregion

        #region Files

        /// <summary>
        /// Writes the whole file, creating its folder when needed. The data goes to a temporary
        /// file first and replaces the old file only once written, so a failed write (for example
        /// a full disk) leaves the old file intact.
        /// </summary>
        public static void SaveFile(string path, byte[] data)
        {
            var directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            var tempPath = path + ".tmp";
            File.WriteAllBytes(tempPath, data);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            File.Move(tempPath, path);
        }

        /// <summary>
        /// Stores a [Serializable] object with public fields as XML.
        /// </summary>
        public static void SaveFile<T>(string path, T data)
        {
            using (var stream = new MemoryStream())
            {
                new XmlSerializer(typeof(T)).Serialize(stream, data);
                SaveFile(path, stream.ToArray());
            }
        }

        /// <summary>
        /// Throws when the file is missing or unreadable.
        /// </summary>
        public static byte[] LoadFile(string path)
        {
            return File.ReadAllBytes(path);
        }

        /// <summary>
        /// Reads an object stored by SaveFile&lt;T&gt;. Throws when the file is missing or is not
        /// such an object.
        /// </summary>
        public static T LoadFile<T>(string path)
        {
            using (var stream = new MemoryStream(LoadFile(path)))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }

        /// <summary>
        /// A missing file is not an error.
        /// </summary>
        public static void DeleteFile(string path)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Deletes the folder and everything in it. A missing folder is not an error.
        /// </summary>
        public static void DeleteDirectory(string path)
        {
            if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }

        /// <summary>
        /// The size in bytes of all files under the folder; 0 when it does not exist.
        /// </summary>
        public static long GetDirectorySize(string path)
        {
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                return 0;
            }

            long size = 0;
            foreach (var file in new DirectoryInfo(path).GetFiles("*", SearchOption.AllDirectories))
            {
                size += file.Length;
            }
            return size;
        }

        /// <summary>
        /// True when the exception, or one it wraps, is an IOException for a full disk (ENOSPC on
        /// Unix, ERROR_DISK_FULL or ERROR_HANDLE_DISK_FULL on Windows).
        /// </summary>
        public static bool IsDiskFull(Exception e)
        {
            for (var exception = e; exception != null; exception = exception.InnerException)
            {
                if (!(exception is IOException))
                {
                    continue;
                }

                var code = exception.HResult & 0xFFFF;
                var message = exception.Message ?? "";
                if (code == ERROR_DISK_FULL || code == ERROR_HANDLE_DISK_FULL
                    || message.IndexOf("No space left on device", StringComparison.OrdinalIgnoreCase) >= 0
                    || message.IndexOf("Disk full", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion
    }
}
