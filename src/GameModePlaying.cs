/*
 * Runs the game's modules while this mode is active. DoStart builds a fresh ModuleManager and
 * calls its Awake and then its Start, and the mode forwards Update, LateUpdate and OnDestroy to
 * it. DoUpdate skips the base update.
 */
using UnityEngine;
using SoldeLia;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine.UI;
using KindWords;

public class GameModePlaying : GameModeBase
{
    public ModuleManager modules = new ModuleManager();
    public override void DoStart(DoStartCompleteDelegate onComplete)
    {
        modules = new ModuleManager();
        modules.Awake();
        modules.Start();
        base.DoStart(onComplete);
    }

    public override void DoUpdate()
    {
        modules.Update();
    }

    public override void DoLateUpdate()
    {
        modules.LateUpdate();
    }

    public override void DoExit(ExitCompleteDelegate onExitComplete)
    {
        base.DoExit(onExitComplete);
    }

    void OnDestroy()
    {
        modules.OnDestroy();
    }
}
