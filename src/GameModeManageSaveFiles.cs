/*
 * Lists each save file found on disk as a row of LocalSaveWidget instances, shows the cloud-save
 * status, and handles loading or wiping saves through chains of confirm dialogs. Refresh rebuilds
 * the rows on focus and every three seconds while the mode is active. A row's load button calls
 * Load, which keeps the chosen SaveStateMeta in saveToLoad for OnLoadConfirm to use once the
 * dialog is answered. A successful load or a wipe ends by reloading the active scene.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using KindWords;
using static KindWords.Saves;

public class GameModeManageSaveFiles : GameModeBase
{
    public GameObject saveWidgetMountPoint;
    public LocalSaveWidget saveWidgetPrefab;
    public List<LocalSaveWidget> widgets = new List<LocalSaveWidget>();
    float refreshInteval = 3.0f;
    float refreshClock;
    SaveStateMeta saveToLoad;
    public TextMeshProUGUI steamCloudStatus;
    public ScrollRect scroller;

    public override void GainFocus()
    {
        Refresh(true);
        base.GainFocus();
        StartCoroutine(ScrollToTop());
    }

    IEnumerator ScrollToTop()
    {
        // Waits until the end of the frame, so the position is set after the rows that Refresh
        // created have existed for a frame; y = 1 is the top of a ScrollRect.
        yield return new WaitForEndOfFrame();
        scroller.normalizedPosition = new Vector2(0, 1);
    }

    /// <summary>
    /// The status starts as disabled and is replaced only when the client is not ready or cloud
    /// saves are on, so ready-but-disabled keeps the default.
    /// </summary>
    public void Refresh(bool force = false)
    {
        string status = Stringy.Get("SteamCloudStatusDisabled");
        if(!gm.steam.IsSteamReady())
        {
            status = Stringy.Get("SteamNotReadyForCloudSaves");
        }else if(gm.steam.IsSteamCloudEnabledAndReady()) {
            status = Stringy.Get("SteamCloudStatusEnabled");
        }

        status = ReplaceTags(status);
        steamCloudStatus.text = status;



        // Rows are rebuilt only when the scan returns true or force is set, and all old rows are
        // destroyed first so none are duplicated.
        if(gm.saves.FindAllPossibleSaveFiles() || force)
        {
            foreach(LocalSaveWidget w in widgets)
            {
                Destroy(w.gameObject);
            }
            widgets.Clear();
            foreach(SaveStateMeta s in gm.saves.localSaveStates)
            {
                var w = Instantiate(saveWidgetPrefab, saveWidgetMountPoint.transform);
                w.gameObject.SetActive(true);
                w.Set(s);
                widgets.Add(w);
            }
        }
    }

    /// <summary>
    /// Turns the localized strings' keyword and error tags into TextMeshPro color tags.
    /// </summary>
    string ReplaceTags(string line)
    {
        line = line.Replace("<keyword>", "<color=#70FFFF>");
        line = line.Replace("</keyword>", "</color>");
        line = line.Replace("<error>", "<color=red>");
        line = line.Replace("</error>", "</color>");
        return line;
    }

    internal void Load(SaveStateMeta saveStateMeta)
    {
        saveToLoad = saveStateMeta;

        if (gm.steam.IsSteamCloudEnabledAndReady())
        {
            gm.confirmModal.Show(Stringy.Get("SaveFileLoadConfirmSteamCloud"), "Yes", OnLoadConfirm, "No");
        }
        else
        {
            gm.confirmModal.Show(Stringy.Get("SaveFileLoadConfirm"), "Yes", OnLoadConfirm, "No");
        }
    }

    /// <summary>
    /// If the load fails, the scene stays as it is and the error is shown through the deer overlay
    /// mode pushed on top.
    /// </summary>
    public void OnLoadConfirm()
    {
        if (gm.saves.LoadAlternateState(saveToLoad))
        {
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }
        else
        {
            gm.deerTalk.Queue(Stringy.Get("SaveFileLoadError"));
            gm.modes.Push<GameModeDeerOverlay>();
        }
    }

    public override void DoUpdate()
    {
        refreshClock += Time.deltaTime;
        // With refreshInteval at 3, an unforced refresh runs once the summed frame times reach 3
        // seconds, and then the clock restarts at zero.
        if (refreshClock >= refreshInteval)
        {
            refreshClock = 0;
            Refresh();
        }

        base.DoUpdate();
    }

    /// <summary>
    /// A reset needs two confirmations, plus a third when cloud saves are on; each Yes handler
    /// shows the next dialog.
    /// </summary>
    public void OnReset()
    {
        gm.confirmModal.Show("Are you sure you want to COMPLETELY WIPE YOUR ALL SAVES OFF THIS COMPUTER and start fresh?", "Yes", OnResetConfirm, "No");
    }

    void OnResetConfirm()
    {
        gm.confirmModal.Show("To be super clear: You won't be able to access your current letters ever again. All save files will be erased.", "Delete EVERY save", OnResetConfirm2, "Nevermind");
    }

    void OnResetConfirm2()
    {
        if (gm.steam.IsSteamCloudEnabledAndReady())
        {
            gm.confirmModal.Show("This will also remove your save file from Steam's cloud storage. Erase it all?", "Yes. Erase it all.", OnResetConfirm3, "Cancel");
        } else
        {
            OnResetConfirm3();
        }
    }

    /// <summary>
    /// Deletes only the listed files that still exist, clears all PlayerPrefs, has the steam object
    /// wipe and reset, then reloads the scene to start fresh.
    /// </summary>
    void OnResetConfirm3()
    {
        foreach(SaveStateMeta s in gm.saves.localSaveStates)
        {
            if (System.IO.File.Exists(s.file))
            {
                System.IO.File.Delete(s.file);
            }
        }

        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();

        gm.steam.WipeSaveAndResetGame();

        Scene scene = SceneManager.GetActiveScene();
        SceneManager.LoadScene(scene.name);
    }
    public void OnBack()
    {
        gm.modes.Pop();
    }

    /// <summary>
    /// Completes at once without calling the base, so losing focus leaves the rows in place.
    /// </summary>
    public override void LoseFocus(ExitCompleteDelegate onComplete)
    {
        onComplete();
    }

    public override void DoExit(ExitCompleteDelegate onExitComplete)
    {
        foreach(LocalSaveWidget lsw in widgets)
        {
            Destroy(lsw.gameObject);
        }
        widgets.Clear();
        base.DoExit(onExitComplete);
    }
}
