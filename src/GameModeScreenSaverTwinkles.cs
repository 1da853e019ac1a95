/*
 * A screen saver that swaps to twinkleCam while focused and back to the room camera on losing
 * focus or exiting. Showing an airplane sets the animator's Showing flag, and hiding it clears the
 * flag and stops the kid's reading animation.
 */
using UnityEngine;
using Cinemachine;
using KindWords;

public class GameModeScreenSaverTwinkles : GameModeScreenSaverBase
{
    public CinemachineVirtualCamera twinkleCam;

    public override void GainFocus()
    {
        gm.cam.SwitchCam(twinkleCam);
        base.GainFocus();
    }

    public override void LoseFocus(ExitCompleteDelegate onComplete)
    {
        gm.cam.SwitchCam(gm.cam.room);

        base.LoseFocus(onComplete);
    }

    protected override void ShowAirplane(SoldeLia.Airplane a)
    {
        animator.SetBool("Showing", true);
        base.ShowAirplane(a);
    }
    protected override void HideCurrent()
    {
        animator.SetBool("Showing", false);
        gm.roomDisplay.currentRoom.kid.AnimStopReading();
        base.HideCurrent();
    }
    public override void DoExit(ExitCompleteDelegate onExitComplete)
    {
        animator.SetBool("Showing", false);
        gm.cam.SwitchCam(gm.cam.room);
        base.DoExit(onExitComplete);
    }
}
