/*
 * Shows one airplane's text. Callers set it with SetAirplane before pushing this mode, and on
 * focus the kid reads while the panel's Showing animation plays. Exiting stops both and removes
 * the back button's listeners.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using KindWords;
using SoldeLia;

public class GameModeViewAirplane : GameModeBase
{
    public Button backButton;
    public TMP_Text body;
    public Animator animator;
    float exitDelay = 1.0f;
    Airplane airplane;
    float exitPreventClock;

    public void SetAirplane(Airplane a)
    {
        body.text = a.content;
        airplane = a;
        exitPreventClock = 0;
    }

    public override void GainFocus()
    {
        gm.roomDisplay.currentRoom.kid.AnimReading();
        backButton.onClick.AddListener(() => {
            gm.modes.Pop();
        });

        animator.SetBool("Showing", true);
        base.GainFocus();
    }

    public override void DoUpdate()
    {
        exitPreventClock += Time.deltaTime;
    }

    /// <summary>
    /// Clicks on the backing area are ignored until exitDelay (1 second) has passed since
    /// SetAirplane, as counted by DoUpdate.
    /// </summary>
    public void OnBackingAreaButton()
    {
        if(exitPreventClock >= exitDelay)
            gm.modes.Pop();
    }

    public void OnBackButton()
    {
    }

    /// <summary>
    /// The report mode gets the airplane's content guid before it is pushed.
    /// </summary>
    public void OnReport()
    {
        gm.modes.Get<GameModeReport>().SetAirplaneGUID(airplane.contentguid);
        gm.modes.Push<GameModeReport>();
    }

    public override void DoExit(ExitCompleteDelegate onExitComplete)
    {
        animator.SetBool("Showing", false);
        gm.roomDisplay.currentRoom.kid.AnimStopReading();
        backButton.onClick.RemoveAllListeners();
        base.DoExit(onExitComplete);
    }
}
