/*
 * Mirrors the game's save file with Steam Cloud. On Awake, when Steam is initialized and cloud
 * saving is enabled for the app, the cloud copy of the save replaces the local file. A backup is
 * taken first if the local file belongs to another user or can't be parsed. Any exception there is
 * logged and startup goes on. Write uploads bytes only when the cloud is ready, and
 * WipeSaveAndResetGame deletes the cloud copy when Steam is initialized.
 */
using System;
using System.Text;
using UnityEngine;
using KindWords;
using IO = System.IO;
using Steamworks;

[System.Serializable]
public class SteamIntegration : ModuleBase
{
    private bool skipShutdown;
    public override void Awake()
    {
        base.Awake();
        try
        {
            if (IsSteamCloudEnabledAndReady())
            {
                Debug.Log("Using steam cloud saves.");
                PullCloudSave();
            }
        }
        catch (System.Exception e)
        {
            Debug.Log(e);
        }
    }

    public bool IsSteamReady()
    {
        return SteamManager.Initialized;
    }

    public bool IsSteamCloudEnabledAndReady()
    {
        return SteamManager.Initialized && SteamRemoteStorage.IsCloudEnabledForApp();
    }

    void PullCloudSave()
    {
        if (SteamRemoteStorage.FileExists(gm.saves.FileName()))
        {
            Debug.Log($"Using cloud save {gm.saves.FileName()}");
            int size = SteamRemoteStorage.GetFileSize(gm.saves.FileName());
            byte[] buffer = new byte[size];
            int amtRead = SteamRemoteStorage.FileRead(gm.saves.FileName(), buffer, size);
            // The text covers only the amtRead bytes returned. A read of zero leaves the local
            // file untouched below.
            string converted = new UTF8Encoding().GetString(buffer, 0, amtRead);

            if(amtRead == 0)
            {
                Debug.LogError($"Steamworks file read error: status 0");
                return;
            }

            //Back up if the file would be overwritten
            if (IO.File.Exists(gm.saves.FullPathAndFileName()))
            {
                try
                {
                    SaveState currentLocal = JsonUtility.FromJson<SaveState>(IO.File.ReadAllText(gm.saves.FullPathAndFileName()));
                    SaveState incomingCloud = JsonUtility.FromJson<SaveState>(converted);
                    // A save with the same userGUID is overwritten without a backup. Only a change
                    // of user, or a file that fails to parse on either side, triggers BackupSave.
                    if (currentLocal.userGUID != incomingCloud.userGUID)
                    {
                        Debug.LogWarning($"Cloud save is changing users. Creating backup.");
                        gm.saves.BackupSave();
                    }
                }
                catch
                {
                    Debug.LogError("Could not read the save file that steam would overwrite");
                    gm.saves.BackupSave();
                }
            }

            //Overwrite the local file with the cloud contents
            System.IO.File.WriteAllText(gm.saves.FullPathAndFileName(), converted);
        }
        else
        {
            Debug.Log($"Does not have cloud save {gm.saves.FileName()}");
        }
    }

    public void Write(string name, byte[] bytes)
    {
        if (SteamManager.Initialized && IsSteamCloudEnabledAndReady())
        {
            // A false return from FileWrite is logged. When the cloud isn't ready, nothing is
            // written or logged.
            if (!SteamRemoteStorage.FileWrite(name, bytes, bytes.Length))
            {
                Debug.LogError($"Could not write {name} to steam");
            }
            else
            {
                Debug.Log($"File written to steam: {name}");
            }
        }
    }

    private void DeleteCloudData()
    {
        if (SteamManager.Initialized)
        {
            bool success = SteamRemoteStorage.FileDelete(gm.saves.FileName());
            if (success)
            {
                Debug.Log($"Steam Cloud deleted: {gm.saves.FileName()}");
            }
            else
            {
                Debug.LogWarning($"Steam Cloud delete failed for: {gm.saves.FileName()}");
            }
        }
    }


    public void WipeSaveAndResetGame()
    {
        // Only the cloud copy is deleted here; this method does not touch the local file.
        if (SteamManager.Initialized)
        {
            //We should be able to delete our own file
            DeleteCloudData();
        }
    }
}
