/*
 * Loads, holds and writes the player's save state as JSON. Awake scans the persistent data folder
 * for save-like files and adopts the primary one if it parsed. It then sets loadStatus to describe
 * the outcome, and writes a fresh save when nothing exists. The save path is resolved once and
 * cached: it comes from a PlayerPrefs override if that file exists, else from the default file
 * name under the persistent data path. Most setters change the in-memory SaveState, then write it
 * to disk and through the steam module. SetLastTrack and SetMusicTrackInclusion change memory
 * only, so their changes reach disk with the next write.
 */
using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace KindWords
{

    [Serializable]
    public class Saves : ModuleBase
    {
        [Serializable]
        public class SaveStateMeta
        {
            public enum READ_STATUSES{
                UNKNOWN,
                GOOD,
                ERROR
            }

            public string file;
            public SaveState saveState;
            public DateTime lastFileWrite;
            public READ_STATUSES readStatus;
        }
        /// <summary>
        /// readStatus starts as UNKNOWN, the first enum member, until FindAllPossibleSaveFiles
        /// matches the primary file.
        /// </summary>
        public SaveStateMeta primarySaveStateMeta = new SaveStateMeta();

        public enum LOAD_STATUSES
        {
            UNLOADED,
            GOOD,
            OVERRIDE_SAVE_FILE_MISSING,
            ERROR_CREATING_SAVE,
            ERROR_LOADING_PRIMARY_SAVE,
            NO_PRIMARY_SAVE_BUT_ALTERNATES_EXIST,
            NOTHING_TO_LOAD
        }

        /// <summary>
        /// Starts empty; HasSave reports false until a userGUID is set.
        /// </summary>
        SaveState state = new SaveState();
        public List<SaveStateMeta> localSaveStates = new List<SaveStateMeta>();

        public LOAD_STATUSES loadStatus = LOAD_STATUSES.UNLOADED;

        /// <summary>
        /// An empty string means the path has not been resolved yet.
        /// </summary>
        private string cachedFullPathAndFileName = "";

        public override void Awake()
        {
            // The scan must run first, because it is what fills primarySaveStateMeta.
            this.FindAllPossibleSaveFiles();
            switch (this.primarySaveStateMeta.readStatus)
            {
                case SaveStateMeta.READ_STATUSES.GOOD:
                    this.state = this.primarySaveStateMeta.saveState;
                    this.loadStatus = LOAD_STATUSES.GOOD;
                    // The renamed resources are fixed only in memory and reach disk with the next
                    // WriteToDisk.
                    this.UpdateMusicRecords();
                    break;
                case SaveStateMeta.READ_STATUSES.ERROR:
                    this.loadStatus = LOAD_STATUSES.ERROR_LOADING_PRIMARY_SAVE;
                    break;
                case SaveStateMeta.READ_STATUSES.UNKNOWN:
                    if (this.localSaveStates.Count > 0)
                    {
                        this.loadStatus = LOAD_STATUSES.NO_PRIMARY_SAVE_BUT_ALTERNATES_EXIST;
                    }
                    else
                    {
                        this.loadStatus = LOAD_STATUSES.NOTHING_TO_LOAD;
                    }
                    break;
            }
            // When an override is set but its file is gone, the scan never adopts a primary file,
            // and this status replaces whatever the switch chose. Since the status is then not
            // NOTHING_TO_LOAD, no new file is written.
            if (!this.IsOverridePresentIfUsed())
            {
                this.loadStatus = LOAD_STATUSES.OVERRIDE_SAVE_FILE_MISSING;
            }
            if (this.loadStatus == LOAD_STATUSES.NOTHING_TO_LOAD)
            {
                // Writes the empty default state as compact JSON. loadStatus becomes GOOD even
                // though HasSave stays false until a userGUID is set.
                string json = JsonUtility.ToJson(this.state);
                try
                {
                    File.WriteAllText(this.FullPathAndFileName(), json);
                    Debug.Log("Wrote new save file: " + this.FullPathAndFileName());
                    this.loadStatus = LOAD_STATUSES.GOOD;
                }
                catch
                {
                    this.loadStatus = LOAD_STATUSES.ERROR_CREATING_SAVE;
                }
            }
        }

        public bool LoadAlternateState(SaveStateMeta saveStateMeta)
        {
            // On success the chosen file becomes both the stored override and the cached path, so
            // later writes go to it. Its text is also copied through the steam module under the
            // default file name.
            if (File.Exists(saveStateMeta.file))
            {
                string txt = File.ReadAllText(saveStateMeta.file);
                try
                {
                    this.state = JsonUtility.FromJson<SaveState>(txt);
                }
                catch
                {
                    Debug.LogError("Could not parse save file: " + saveStateMeta.file);
                    return false;
                }
                // Stored in PlayerPrefs so that on the next launch FullPathAndFileName resolves to
                // this file.
                PlayerPrefs.SetString("SaveFilePathOverride", saveStateMeta.file);
                this.cachedFullPathAndFileName = saveStateMeta.file;
                GameManager.instance.steam.Write(this.FileName(), System.Text.Encoding.Default.GetBytes(txt));
            }
            else
            {
                Debug.LogError("Could not find save file: " + saveStateMeta?.ToString());
                return false;
            }
            return true;
        }

        public bool FindAllPossibleSaveFiles()
        {
            // Only the persistent data folder is scanned.
            string[] paths = new string[1] {
                Application.persistentDataPath
            };
            bool diff = false;
            List<SaveStateMeta> metas = new List<SaveStateMeta>();
            bool overridePresent = this.IsOverridePresentIfUsed();
            string primarySaveFile = this.FullPathAndFileName();
            foreach (string p in paths)
            {
                if (Directory.Exists(p))
                {
                    // The pattern also matches backups from BackupSave, such as kindwords.json1,
                    // since they add digits after .json.
                    string[] files = Directory.EnumerateFiles(p, "*kindwords*.json*").ToArray();
                    foreach (string f in files)
                    {
                        SaveStateMeta meta = new SaveStateMeta();
                        meta.file = f;
                        meta.lastFileWrite = File.GetLastWriteTime(f);
                        meta.readStatus = SaveStateMeta.READ_STATUSES.UNKNOWN;
                        try
                        {
                            meta.saveState = JsonUtility.FromJson<SaveState>(File.ReadAllText(f));
                            meta.readStatus = SaveStateMeta.READ_STATUSES.GOOD;
                        }
                        catch
                        {
                            Debug.LogWarning("Could not parse as save: " + f);
                            meta.readStatus = SaveStateMeta.READ_STATUSES.ERROR;
                        }
                        metas.Add(meta);
                        // The primary file is matched by comparing full path strings, and only
                        // while any override in use still exists.
                        if (f == primarySaveFile && overridePresent)
                        {
                            this.primarySaveStateMeta = meta;
                        }
                    }
                }
            }

            // check for any differences for the localSaveStates that we saved since the last time we checked
            if (metas.Count != this.localSaveStates.Count)
            {
                diff = true;
            }
            else
            {
                for (int x = 0; x < this.localSaveStates.Count; x++)
                {
                    // Entries are compared by position, so the same files listed in a different
                    // order count as a difference.
                    if (metas[x].lastFileWrite != this.localSaveStates[x].lastFileWrite)
                    {
                        diff = true;
                    }
                    if (metas[x].file != this.localSaveStates[x].file)
                    {
                        diff = true;
                    }
                    // States are compared only when both entries parsed.
                    if (metas[x].readStatus == SaveStateMeta.READ_STATUSES.GOOD &&
                        this.localSaveStates[x].readStatus == SaveStateMeta.READ_STATUSES.GOOD &&
                        metas[x].saveState != this.localSaveStates[x].saveState)
                    {
                        diff = true;
                    }
                }
            }
            this.localSaveStates = new List<SaveStateMeta>(metas);
            return diff;
        }

        private bool IsOverridePresentIfUsed()
        {
            // True when no override key is set, or when the override's file exists.
            return !PlayerPrefs.HasKey("SaveFilePathOverride") || File.Exists(PlayerPrefs.GetString("SaveFilePathOverride"));
        }

        public string FullPathAndFileName()
        {
            // After the first call the cached value is used. Later changes to the PlayerPrefs
            // override have no effect unless LoadAlternateState sets the cache directly.
            if (this.cachedFullPathAndFileName == string.Empty)
            {
                if (PlayerPrefs.HasKey("SaveFilePathOverride"))
                {
                    string p = PlayerPrefs.GetString("SaveFilePathOverride");
                    if (File.Exists(p))
                    {
                        Debug.Log("Using save file path override: " + p);
                        this.cachedFullPathAndFileName = p;
                        return p;
                    }
                    else
                    {
                        Debug.LogWarning("File not found at Save File Override Path: " + p);
                    }
                }
                // For example, with '/' as separator this gives persistentDataPath +
                // "/kindwords.json".
                this.cachedFullPathAndFileName = Application.persistentDataPath + Path.DirectorySeparatorChar + this.FileName();
            }
            return this.cachedFullPathAndFileName;
        }

        public string FileName()
        {
            return "kindwords.json";
        }

        public void WriteToDisk()
        {
            // Written indented, unlike the compact first write in Awake.
            string saveStateJSONFormatted = JsonUtility.ToJson(this.state, true);
            File.WriteAllText(this.FullPathAndFileName(), saveStateJSONFormatted);

            GameManager.instance.steam.Write(this.FileName(), System.Text.Encoding.Default.GetBytes(saveStateJSONFormatted));
        }

        public void BackupSave()
        {
            // Throws if the save file does not exist. With kindwords.json1 and kindwords.json2
            // present, the loop tries 1 and 2, then writes kindwords.json3.
            string originalSaveData = File.ReadAllText(this.FullPathAndFileName());
            int i = 1;
            bool wrote = false;
            while (!wrote)
            {
                if (!File.Exists(this.FullPathAndFileName() + i.ToString()))
                {
                    File.WriteAllText(this.FullPathAndFileName() + i.ToString(), originalSaveData);
                    wrote = true;
                }
                i++;
            }
        }

        public bool HasSave()
        {
            // A file holding only the empty default state does not count as a save.
            return !string.IsNullOrEmpty(this.state.userGUID);
        }

        public void Delete()
        {
            // Overwrites the file with a fresh state rather than removing it.
            this.state = new SaveState();
            this.WriteToDisk();
        }

        public SaveState Get()
        {
            return this.state;
        }

        public bool HasFlag(string flag)
        {
            return this.state.flags.Contains(flag);
        }

        void UpdateMusicRecords()
        {
            // Maps stored track resource paths to their current names. Each list entry is looked
            // up once, so a replaced name is never mapped a second time.
            Dictionary<string, string> changes = new Dictionary<string, string>();
            changes.Add("Music/Kind Words - 01 - Pushing Up", "Music/Kind Words - 03 - Pushing Up");
            changes.Add("Music/Kind Words - 03 - Fluorescent", "Music/Kind Words - 08 - Fluorescent");
            changes.Add("Music/Kind Words - 04 - Lavender", "Music/Kind Words - 09 - Lavender");
            changes.Add("Music/Kind Words - 05 - Lift You Along", "Music/Kind Words - 13 - Lift You Along");
            changes.Add("Music/Kind Words - 06 - Light Garden", "Music/Kind Words - 07 - Light Garden");
            changes.Add("Music/Kind Words - 07 - Mid-century", "Music/Kind Words - 06 - Mid-century");
            changes.Add("Music/Kind Words - 08 - Ponderer", "Music/Kind Words - 01 - Ponderer");
            changes.Add("Music/Kind Words - 09 - Reflectance", "Music/Kind Words - 14 - Reflectance");
            changes.Add("Music/Kind Words - 10 - Ronne's Theme", "Music/Kind Words - 12 - Ronne's Theme");
            for (int i = 0; i < this.state.unlockedMusicTracks.Count; i++)
            {
                if (changes.ContainsKey(this.state.unlockedMusicTracks[i]))
                {
                    this.state.unlockedMusicTracks[i] = changes[this.state.unlockedMusicTracks[i]];
                }
            }
        }

        /// <summary>
        /// Changes memory only; nothing is written here.
        /// </summary>
        public void SetMusicTrackInclusion(bool shouldPlay, string id)
        {
            if (shouldPlay)
            {
                // Remove it from the list
                if (this.state.musicTracksToSkip.Contains(id))
                {
                    this.state.musicTracksToSkip.Remove(id);
                }
            }
            else
            {
                // Add it to the list
                if (!this.state.musicTracksToSkip.Contains(id))
                {
                    this.state.musicTracksToSkip.Add(id);
                }
            }
        }

        public void SetFlag(string flag, bool status = true)
        {
            // The file is written only when the flag actually changes.
            if (status)
            {
                if (!this.HasFlag(flag))
                {
                    this.state.flags.Add(flag);
                    this.WriteToDisk();
                }
            }
            else
            {
                if (this.HasFlag(flag))
                {
                    this.state.flags.Remove(flag);
                    this.WriteToDisk();
                }
            }
        }

        public void IncrementLettersSent()
        {
            this.state.lettersSent++;
            this.WriteToDisk();
        }

        public void UnlockTrack(string resource)
        {
            // The unlock date moves only on a new unlock, but the state is written either way.
            if (!this.state.unlockedMusicTracks.Contains(resource))
            {
                this.state.unlockedMusicTracks.Add(resource);
                // Stored as a culture-formatted short date, which
                // HasItBeenADaySinceTheLastMusicUnlock reads back with DateTime.Parse.
                this.state.lastMusicUnlockedDay = System.DateTime.Now.ToShortDateString();
            }
            this.WriteToDisk();
        }

        public bool HasItBeenADaySinceTheLastMusicUnlock()
        {
            // An empty date counts as a day having passed.
            if (!string.IsNullOrEmpty(this.state.lastMusicUnlockedDay))
            {
                DateTime d;
                try
                {
                    d = DateTime.Parse(this.state.lastMusicUnlockedDay);
                }
                catch
                {
                    Debug.LogWarning("Could not parse last music unlocked datetime: " + this.state.lastMusicUnlockedDay + ". Resetting.");
                    // An unreadable date is reset to today and reported as false, so the next
                    // unlock waits for the calendar date to change.
                    this.state.lastMusicUnlockedDay = System.DateTime.Now.ToShortDateString();
                    this.WriteToDisk();
                    return false;
                }
                // Compares calendar dates, not elapsed hours: an unlock just before midnight and a
                // check just after it returns true.
                if (d.Day != System.DateTime.Now.Day)
                {
                    return true;
                }
                if (d.Month != System.DateTime.Now.Month)
                {
                    return true;
                }
                if (d.Year != System.DateTime.Now.Year)
                {
                    return true;
                }
                return false;
            }
            else
            {
                return true;
            }
        }

        public void SetLastTrack(string resource)
        {
            // Memory only; saved with the next WriteToDisk.
            this.state.lastMusicTrackResource = resource;
        }

        public void SetUserGUID(string guid)
        {
            this.state.userGUID = guid;
            this.WriteToDisk();
        }

        public void SetSecret(string secret)
        {
            this.state.secret = secret;
            this.WriteToDisk();
        }

        public void SetChosenName(string name)
        {
            this.state.chosenName = name;
            this.WriteToDisk();
        }

        public void SetRoom(string roomID)
        {
            this.state.roomID = roomID;
            this.WriteToDisk();
        }

        public void SetRoomObjectDisplay(string id, bool shouldShow)
        {
            if (shouldShow)
            {
                if (!this.state.displayedRoomObjects.Contains(id))
                {
                    this.state.displayedRoomObjects.Add(id);
                }
            }
            else
            {
                if (this.state.displayedRoomObjects.Contains(id))
                {
                    this.state.displayedRoomObjects.Remove(id);
                }
            }
            // Writes even when the list did not change.
            this.WriteToDisk();
        }

        public override void OnLogin()
        {
            // Copies the signature from the mailman's user status into the signature settings
            // module.
            GameManager.instance.settings.Get<SettingsModuleSignature>().signature = GameManager.instance.mailman.userStatus.signature;
        }
    }
}
