// Stands in for the Steam client hookup: "running" only when KINDWORDS_STEAM_CLOUD names the folder that plays the cloud.
using System.IO;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    internal const string CloudFolderVariable = "KINDWORDS_STEAM_CLOUD";

    internal static string CloudFolder => System.Environment.GetEnvironmentVariable(CloudFolderVariable);

    // True when the variable names a folder (created if missing); otherwise the game runs as without the Steam client.
    public static bool Initialized
    {
        get
        {
            string dir = CloudFolder;
            if (string.IsNullOrWhiteSpace(dir) || File.Exists(dir)) return false;
            try { Directory.CreateDirectory(dir); return true; }
            catch (System.Exception e) when (e is IOException || e is System.UnauthorizedAccessException || e is System.ArgumentException) { return false; }
        }
    }
}
