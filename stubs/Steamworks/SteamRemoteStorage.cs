// Stands in for Steamworks' remote (cloud) storage: the cloud files live in the folder SteamManager.CloudFolder names.
using System.IO;

namespace Steamworks
{
    public static class SteamRemoteStorage
    {
        static string PathOf(string name) => SteamManager.Initialized ? Path.Combine(SteamManager.CloudFolder, name) : null;

        // The per-app cloud switch a user would flip in the client: on unless KINDWORDS_STEAM_CLOUD_OFF is set.
        public static bool IsCloudEnabledForApp() =>
            SteamManager.Initialized && string.IsNullOrEmpty(System.Environment.GetEnvironmentVariable("KINDWORDS_STEAM_CLOUD_OFF"));

        public static bool FileExists(string pchFile)
        {
            string p = PathOf(pchFile);
            return p != null && File.Exists(p);
        }

        public static int GetFileSize(string pchFile) => FileExists(pchFile) ? (int)new FileInfo(PathOf(pchFile)).Length : 0;

        public static int FileRead(string pchFile, byte[] pvData, int cubDataToRead)
        {
            if (!FileExists(pchFile)) return 0;
            try
            {
                using var fs = File.OpenRead(PathOf(pchFile));
                int total = 0, n;
                while (total < cubDataToRead && (n = fs.Read(pvData, total, cubDataToRead - total)) > 0) total += n;
                return total;
            }
            catch (IOException) { return 0; }
        }

        /// <summary>
        /// Writes go straight to a file in the folder and are complete when this returns, whereas
        /// the Steam client syncs written files to the cloud afterwards and holds them to a per-app
        /// quota.
        /// </summary>
        public static bool FileWrite(string pchFile, byte[] pvData, int cubData)
        {
            string p = PathOf(pchFile);
            if (p == null) return false;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(p));
                using var fs = File.Create(p);
                fs.Write(pvData, 0, cubData);
                return true;
            }
            catch (System.Exception e) when (e is IOException || e is System.UnauthorizedAccessException) { return false; }
        }

        public static bool FileDelete(string pchFile)
        {
            if (!FileExists(pchFile)) return false;
            try { File.Delete(PathOf(pchFile)); return true; }
            catch (System.Exception e) when (e is IOException || e is System.UnauthorizedAccessException) { return false; }
        }
    }
}
