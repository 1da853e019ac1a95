/*
 * The title screen. On start the button group fades in from invisible, and focus moves the camera
 * to the title view and selects the start button. Each button handler pushes the matching mode or
 * quits.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;
using KindWords;

public class GameModeTitle : GameModeBase
{
    public Button startButton;
    public Button creditsButton;
    public Button optionsButton;
    public Button quitButton;
    public Button noticeButton;
    public Button helpButton;
    public TMP_Text versionText;
    public CanvasGroup buttonsGroup;

    public override void DoStart(DoStartCompleteDelegate onComplete)
    {
        base.DoStart(onComplete);
        buttonsGroup.alpha = 0;
        gm.canvasGroupFader.In(buttonsGroup, 2);
    }
    /// <summary>
    /// Appends an update note only when latest is non-null and differs from the client version,
    /// then wraps the label in a TextMeshPro link tag.
    /// </summary>
    public void SetVersion(string latest)
    {
        string label = "Version " + gm.mailman.ClientVersion();

        if(latest != null && latest != gm.mailman.ClientVersion())
            label += " (update available!)";

        versionText.text = "<link=\"https://store.steampowered.com/news/app/YOUR_STEAM_APP_ID\">" + label + "</link>";
    }

    public override void GainFocus()
    {
        GameManager.instance.cam.SwitchCam(GameManager.instance.cam.titleFocus);
        startButton.Select();
        startButton.OnSelect(null);
        base.GainFocus();
    }

    /// <summary>
    /// The first-time mode is pushed after the room mode, so with no save it runs on top of the
    /// room.
    /// </summary>
    public void OnStart()
    {
        gm.modes.Push<GameModeRoom>();
        gm.roomDisplay.currentRoom.kid.AnimSittingInChair();
        if (!gm.saves.HasSave())
        {
            gm.modes.Push<GameModeFirstTime>();
        }
    }

    public void OnCredits()
    {
        gm.modes.Push<GameModeCredits>();
    }

    public void OnOptions()
    {
        gm.modes.Push<GameModeOptions>();
    }

    /// <summary>
    /// Queues the whole list of notice lines for the deer to speak, then pushes the overlay that
    /// shows them.
    /// </summary>
    public void OnNotice()
    {
        Debug.Log("Begin note to playtesters");
        gm.deerTalk.Queue(Stringy.GetList("NoteToPlaytesters"));
        gm.modes.Push<GameModeDeerOverlay>();
    }

    public void OnHelp()
    {
        gm.modes.Push<GameModeHelp>();
    }

    public void OnQuit()
    {
        Application.Quit();
    }

    public override void DoExit(ExitCompleteDelegate onExitComplete)
    {
        base.DoExit(onExitComplete);
    }
}
