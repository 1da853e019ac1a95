/*
 * Defines the shared lifecycle of a game mode, which GameModeManager drives. DoStart prepares the
 * mode and reports back through a callback. GainFocus marks the mode running and fades its top
 * canvas group in. LoseFocus or DoExit fade the group out and return the mode to NONE before
 * invoking their callback. Subclasses override these steps and call the base versions.
 */
using UnityEngine;

/// <summary>
/// Contains the state machine for each game state
/// </summary>
public class GameModeBase : MonoBehaviour
{
    public enum RUN_STATES
    {
        INITIALIZING, RUNNING, BACKGROUND, EXITING, NONE
    }
    /// <summary>
    /// When GameModeManager clears its stack, it exits modes found in BACKGROUND and waits for them
    /// to reach NONE.
    /// </summary>
    public RUN_STATES runState = RUN_STATES.NONE;

    public GameManager gm;

    public bool runsWorldClock;

    public float fadeInTime = 0.2f;
    public float fadeOutTime = 0.1f;

    public CanvasGroup topCanvasGroup;

    public bool canSuspendForAnnouncements;

    /// <summary>
    /// The canvas group is hidden on Start, so a mode stays invisible until it first gains focus.
    /// </summary>
    void Start()
    {
        gm = GameManager.instance;
        if(topCanvasGroup != null)
        {
            gm.canvasGroupFader.Hide(topCanvasGroup);
        }
    }

    public delegate void DoStartCompleteDelegate();
    public delegate void ExitCompleteDelegate();

    public virtual void DoUpdate()
    {
    }

    public void UpdateModules()
    {
    }

    public virtual void DoFixedUpdate()
    {
    }

    public virtual void DoLateUpdate()
    {
    }

    public virtual void OnNewLettersArrived()
    {
        Debug.Log("New letters arrived but are not being handled by this game mode");
    }

    public virtual void DoStart(DoStartCompleteDelegate onComplete)
    {
        if (onComplete != null)
            onComplete();
    }

    public virtual void GainFocus()
    {
        gm = GameManager.instance;
        runState = RUN_STATES.INITIALIZING;
        runState = RUN_STATES.RUNNING;

        if (topCanvasGroup != null)
        {
            gm.canvasGroupFader.In(topCanvasGroup, 0f);
        }
    }

    /// <summary>
    /// By default, losing focus exits the mode completely.
    /// </summary>
    public virtual void LoseFocus(ExitCompleteDelegate onComplete)
    {
        DoExit(onComplete);
    }

    public virtual void DoExit(ExitCompleteDelegate onExitComplete)
    {
        if (topCanvasGroup != null)
        {
            gm.canvasGroupFader.Out(topCanvasGroup, 0f);
        }
        // Nothing to animate out here, so the mode is done at once; GameModeManager waits for NONE.
        runState = RUN_STATES.EXITING;
        runState = RUN_STATES.NONE;

        if (onExitComplete != null)
            onExitComplete();
    }
}
