/*
 * Plays the logo sequence on its own virtual camera for six seconds, or until any key is held, and
 * then pushes the title mode.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cinemachine;

public class GameModeLogos : GameModeBase
{
    public Animator animator;
    public CinemachineVirtualCamera cam;

    float duration = 6f;
    float clock;

    public override void DoStart(DoStartCompleteDelegate onComplete)
    {
        base.DoStart(onComplete);
    }

    public override void GainFocus()
    {
        GameManager.instance.cam.SwitchCam(cam);
        clock = 0;
        StartCoroutine(logosCamSwitch());
        base.GainFocus();
    }

    IEnumerator logosCamSwitch()
    {
        while(clock < duration)
        {
            clock += Time.deltaTime;
            yield return null;
            // The key test runs after each yield, so it first applies on the frame after focus.
            if(Input.anyKey)
            {
                break;
            }
        }

        gm.modes.Push<GameModeTitle>();
    }
}
