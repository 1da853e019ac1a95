/*
 * A screen saver that tours the current room. It records the room objects showing at start, then
 * every 30 seconds cuts to the next object's camera and clicks its animation, returning to
 * saverCam after the last one. While an airplane is shown, the kid plays a reading animation and
 * the animator's Showing flag is set. Losing focus or exiting restores the room camera.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cinemachine;
using KindWords;
using SoldeLia;

public class GameModeScreenSaverRoom : GameModeScreenSaverBase
{
    public CinemachineVirtualCamera saverCam;
    float cameraSwitchDelay = 30.0f;
    float animateObjectDelay = 3.0f;
    float cameraSwitchClock;
    int objectViewIndex;
    List<RoomObject> visibleRoomObjects;

    public override void DoStart(DoStartCompleteDelegate onComplete)
    {
        // Objects hidden at start are never visited, and objects shown later are not added until
        // the mode starts again.
        objectViewIndex = 0;
        visibleRoomObjects = new List<RoomObject>();
        foreach (RoomObject ro in gm.roomDisplay.currentRoom.objects)
        {
            if(ro.IsShowing())
                visibleRoomObjects.Add(ro);
        }
        base.DoStart(onComplete);
    }

    protected override void ShowAirplane(Airplane a)
    {
        gm.roomDisplay.currentRoom.kid.AnimReading();
        animator.SetBool("Showing", true);
        base.ShowAirplane(a);
    }

    protected override void HideCurrent()
    {
        animator.SetBool("Showing", false);
        gm.roomDisplay.currentRoom.kid.AnimStopReading();
        base.HideCurrent();
    }

    public override void LoseFocus(ExitCompleteDelegate onComplete)
    {
        gm.cam.SwitchCam(gm.cam.room);
        base.LoseFocus(onComplete);
    }
    public override void DoExit(ExitCompleteDelegate onExitComplete)
    {        
        gm.cam.SwitchCam(gm.cam.room);
        animator.SetBool("Showing", false);
        gm.roomDisplay.currentRoom.kid.AnimStopReading();
        base.DoExit(onExitComplete);
    }

    public override void DoUpdate()
    {
        cameraSwitchClock += Time.deltaTime;
        if(cameraSwitchClock >= cameraSwitchDelay)
        {
            cameraSwitchClock = 0;
            SwitchCamera();
        }

        base.DoUpdate();
    }

    /// <summary>
    /// Example with two visible objects: the cut at 30 s goes to object 0, 60 s to object 1, and 90
    /// s back to saverCam with the index reset, then 120 s to object 0 again. With no visible
    /// objects, every cut goes to saverCam.
    /// </summary>
    private void SwitchCamera()
    {
        int i = -1;

        if (objectViewIndex == visibleRoomObjects.Count)
        {
            objectViewIndex = 0;
            gm.cam.SwitchCam(saverCam);
            return;
        }

        // The loop walks to the element at objectViewIndex, and the index then advances so the
        // next cut takes the following object.
        foreach(RoomObject ro in visibleRoomObjects)
        {
            i++;
            if (i == objectViewIndex)
            {
                gm.cam.SwitchCam(ro.cam);
                StartCoroutine(DelayedClickOnObject(ro));
                objectViewIndex++;
                break;
            }
        }

    }

    /// <summary>
    /// Clicks the object animateObjectDelay seconds after its camera cut and again the same time
    /// before the next cut.
    /// </summary>
    IEnumerator DelayedClickOnObject(RoomObject ro)
    {
        yield return new WaitForSeconds(animateObjectDelay);
        ro.GetComponentInChildren<AnimateOnMouseClick>().OnMouseDown();

        yield return new WaitForSeconds(cameraSwitchDelay - (animateObjectDelay * 2));
        ro.GetComponentInChildren<AnimateOnMouseClick>().OnMouseDown();
    }
}
