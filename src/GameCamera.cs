/*
 * Picks the active Cinemachine camera by priority. SwitchCam gives the chosen virtual camera 100
 * and every other listed one 10, so the brain moves to the chosen one.
 */
using Cinemachine;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class GameCamera : ModuleBase
{
    public CinemachineVirtualCamera room;
    public CinemachineVirtualCamera writing;
    public CinemachineVirtualCamera deer;
    public CinemachineVirtualCamera deerWriting;
    public CinemachineVirtualCamera windowFocus;
    public CinemachineVirtualCamera titleFocus;

    public CinemachineVirtualCamera deskCloseup;
    public CinemachineVirtualCamera rightSide;
    public CinemachineVirtualCamera decorate;
    public CinemachineVirtualCamera player;

    public CinemachineBrain brain;
    public Camera unityCam;
    public GameObject roomContentMount;


    // List of all cams
    private List<CinemachineVirtualCamera> cams = new List<CinemachineVirtualCamera>();

    /// <summary>
    /// Every camera field must be assigned in the inspector.
    /// </summary>
    public override void Awake()
    {
        cams.Add(room);
        cams.Add(writing);
        cams.Add(deer);
        cams.Add(deerWriting);
        cams.Add(windowFocus);
        cams.Add(titleFocus);
        cams.Add(deskCloseup);
        cams.Add(rightSide);
        cams.Add(decorate);
        cams.Add(player);
    }

    /// <summary>
    /// Add does not check for duplicates, and SwitchCam registers an unknown camera itself, so
    /// calling Add first is optional.
    /// </summary>
    public void Add(CinemachineVirtualCamera cam)
    {
        cams.Add(cam);
    }

    public void SwitchCam(CinemachineVirtualCamera cam)
    {
        // Registering it first makes sure the loop below sets its priority; a camera missing from
        // the list would keep whatever priority it had.
        if (!cams.Contains(cam))
            cams.Add(cam);

        foreach (CinemachineVirtualCamera c in cams)
        {
            if (c == cam)
            {
                c.Priority = 100;
                // Puts it ahead of any other camera with the same priority, so it wins a tie.
                c.MoveToTopOfPrioritySubqueue();
            }
            else
            {
                c.Priority = 10;
            }
        }
    }

}
