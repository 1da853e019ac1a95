/*
 * Runs the game modes as a stack: one mode is current, and the modes it was pushed over wait on
 * the stack. A transition stores its target in nextMode and asks the current mode to exit or lose
 * focus. The completion callback then swaps current and either starts the new mode fully (DoStart,
 * then GainFocus) or, for a popped mode, only gives it focus. Modules are told of each change once
 * the new mode has focus. Fresh starts can also drain the stack and take a mode from an additively
 * loaded scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameModeManager : MonoBehaviour
{
    public delegate void OnGameModeLoaded( GameModeBase gameMode );

    public GameModeBase current;
    public GameModeBase previous;
    /// <summary>
    /// This is the staged target of a transition, read by whichever completion callback runs next.
    /// </summary>
    public GameModeBase nextMode;
    public GameModeBase initialize;

    public Stack<GameModeBase> gameModeStack = new Stack<GameModeBase>();

    /// <summary>
    /// These are searched by Get after the stack, current and previous.
    /// </summary>
    public GameModeBase[] modeRefs;

    public void Initialize()
    {
        // gm is assigned here because the mode's own Start may not have run before
        // GameManager.Start calls Initialize.
        initialize.gm = GameManager.instance;

        current = initialize;
        current.DoStart( OnDoStartDone );
    }

    public void DoUpdate()
    {
        current.DoUpdate();
    }

    public void DoFixedUpdate()
    {
        current.DoFixedUpdate();
    }

    public void DoLateUpdate()
    {
        current.DoLateUpdate();
    }

    /// <summary>
    /// With popFullStack and a non-empty stack, the stack is drained after current exits. Otherwise
    /// the stack is left as it is and nextMode is started directly.
    /// </summary>
    public void FreshStart( GameModeBase nextMode, bool popFullStack = true )
    {
        this.nextMode = nextMode;
        if( popFullStack && gameModeStack.Count > 0 )
        {
            current.DoExit( PopFullStack );
        }
        else
        {
            current.DoExit( OnModeExitedForFreshStart );
        }
    }

    /// <summary>
    /// This version never touches the stack: current exits, and the mode found by Get is started.
    /// </summary>
    public T FreshStart<T>()
    {
        T mode = Get<T>();
        Debug.Log("Fresh start called for " + mode);
        nextMode = mode as GameModeBase;

        current.DoExit( OnModeExitedForFreshStart );

        return mode;
    }

    public void FreshStart( string scene )
    {
        StartCoroutine( FreshStartRoutine( scene ) );
    }

    void PopFullStack()
    {
        StartCoroutine( PopFullStackRoutine() );
    }

    /// <summary>
    /// The caller guarantees at least one entry. Every mode is popped, but only those in BACKGROUND
    /// are exited and waited on until they report NONE. The others are simply dropped.
    /// </summary>
    IEnumerator PopFullStackRoutine()
    {
        GameModeBase mode = gameModeStack.Pop();

        while( mode != null )
        {
            if( mode.runState == GameModeBase.RUN_STATES.BACKGROUND)
            {
                mode.DoExit( null );
                while(mode.runState != GameModeBase.RUN_STATES.NONE )
                {
                    yield return null;
                }
            }
            if( gameModeStack.Count <= 0 )
            {
                break;
            }
            else
            {
                mode = gameModeStack.Pop();
            }
        }
        OnModeExitedForFreshStart();
    }

    /// <summary>
    /// This drains the stack like PopFullStackRoutine, loads the scene additively, and stages the
    /// scene's mode as nextMode before current exits. If no root object has a mode, nextMode keeps
    /// its previous value.
    /// </summary>
    public IEnumerator FreshStartRoutine( string sceneName )
    {
        //if theres a stack, pop it all. Background runstate can only be running what we look at now.
        if( gameModeStack.Count > 0 )
        {
            GameModeBase mode = gameModeStack.Pop();

            while(mode != null )
            {
                if( mode.runState == GameModeBase.RUN_STATES.BACKGROUND)
                {
                    mode.DoExit( null );
                    while(mode.runState != GameModeBase.RUN_STATES.NONE )
                    {
                        yield return null;
                    }
                }
                if( gameModeStack.Count <= 0 )
                {
                    break;
                }
                else
                {
                    mode = gameModeStack.Pop();
                }
            }
        }

        // Now do async load of the scene
        AsyncOperation operation = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive );
        operation.allowSceneActivation = true;

        while (!operation.isDone)
        {
            yield return null;
        }

        // One extra frame passes after loading finishes, before the scene's root objects are
        // searched.
        yield return null;

        Scene scene = SceneManager.GetSceneByName(sceneName);

        //by convention, there will only be one gamemode in an scene, so we can do evil things like this
        foreach(GameObject go in scene.GetRootGameObjects())
        {
            if( go.GetComponent<GameModeBase>() != null)
            {
                nextMode = go.GetComponent<GameModeBase>();
            }
        }

        // Now idle the current mode to clean up
        current.DoExit(OnModeExitedForFreshStart );
    }

    public void LoadGameModeFromScene( string sceneName, OnGameModeLoaded onLoaded )
    {
        StartCoroutine( LoadGameModeFromSceneRoutine( sceneName, onLoaded));
    }

    /// <summary>
    /// The found mode's object is activated and handed to onLoaded, but current and the stack are
    /// left unchanged; the caller decides how to enter the mode.
    /// </summary>
    public IEnumerator LoadGameModeFromSceneRoutine( string sceneName, OnGameModeLoaded onLoaded )
    {
        GameModeBase loadedMode = null;

        AsyncOperation operation = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive );
        operation.allowSceneActivation = true;

        while (!operation.isDone)
        {
            yield return null;
        }

        yield return null;

        Scene scene = SceneManager.GetSceneByName(sceneName);

        //by convention, there will only be one gamemode in an scene, so we can do evil things like this
        foreach(GameObject go in scene.GetRootGameObjects())
        {
            if( go.GetComponent<GameModeBase>() != null)
            {
                loadedMode = go.GetComponent<GameModeBase>();
                go.gameObject.SetActive( true );
            }
        }

        if( loadedMode != null )
        {
            onLoaded( loadedMode );
        }
        else
        {
            Debug.LogError("Could not load game mode from scene: " + sceneName );
        }
    }

    /// <summary>
    /// The search order is stack, current, previous, modeRefs and then child components. The first
    /// four match only the exact type T, not subclasses. The first match wins.
    /// </summary>
    public T Get<T>()
    {
        //check the stack first
        foreach(GameModeBase mode in gameModeStack)
        {
            if(mode.GetType() == typeof(T))
            {
                return (T) Convert.ChangeType( mode, typeof(T) );
            }
        }

        //check current
        if( current != null )
        {
            if( current.GetType() == typeof(T) )
            {
                return (T) Convert.ChangeType( current, typeof(T) );
            }
        }

        //check previous
        if( previous != null )
        {
            if ( previous.GetType() == typeof(T) )
            {
                return (T) Convert.ChangeType( previous, typeof(T) );
            }
        }

        //check hard coded refs
        foreach( GameModeBase mode in modeRefs )
        {
            if(mode.GetType() == typeof(T))
            {
                return (T) Convert.ChangeType( mode, typeof(T) );
            }
        }

        GameModeBase inChildren = GetComponentInChildren<T>() as GameModeBase;

        if(inChildren == null)
        {
            Debug.Log("Could not find mode " + typeof(T));
        }

        return (T) Convert.ChangeType( inChildren, typeof(T) );
    }

    /// <summary>
    /// The replaced mode is neither pushed nor recorded as previous; it first loses focus and then
    /// exits.
    /// </summary>
    public void ReplaceSelf<T>()
    {
        T mode = Get<T>();
        nextMode = mode as GameModeBase;
        current.LoseFocus( OnLoseFocusForReplace );
    }

    void OnLoseFocusForReplace()
    {
        current.DoExit( OnDoExitForReplace );
    }

    void OnDoExitForReplace()
    {
        current = nextMode;
        nextMode.DoStart( OnDoStartDone );
    }

    public T Push<T>()
    {
        T mode = Get<T>();
        Push( mode as GameModeBase );
        return mode;
    }

    /// <summary>
    /// The pushed-over mode keeps its place on the stack, while the new mode receives a full
    /// DoStart and then GainFocus through OnDoStartDone.
    /// </summary>
    public void Push( GameModeBase nextMode )
    {
        gameModeStack.Push( current );
        this.nextMode = nextMode;
        current.LoseFocus( OnModeExitedForFreshStart );
    }

    /// <summary>
    /// A popped mode was already started, so OnModeExited only gives it focus. With an empty stack
    /// the error is logged, and current still exits toward whatever nextMode held.
    /// </summary>
    public void Pop()
    {
        if( gameModeStack.Count > 0)
        {
            nextMode = gameModeStack.Pop();
        }
        else
        {
            Debug.LogError("Error popping stack. Current: " + current + " Next: " + nextMode );
        }

        current.DoExit( OnModeExited );
    }

    void OnModeExited()
    {
        previous = current;
        current = nextMode;
        current.GainFocus();
        GameManager.instance.modules.OnGameModeChange();
    }

    /// <summary>
    /// previous is updated here and in OnModeExited, but not when a mode replaces itself.
    /// </summary>
    void OnModeExitedForFreshStart()
    {
        previous = current;
        current = nextMode;
        current.DoStart( OnDoStartDone );
    }

    void OnDoStartDone()
    {
        current.GainFocus();
        GameManager.instance.modules.OnGameModeChange();
    }

    /// <summary>
    /// Logs current and then the stack from top to bottom, numbered from 0.
    /// </summary>
    public void Echo()
    {
        int i = 0;
        Debug.Log("Stack:");
        Debug.Log("current - " + current);
        foreach(GameModeBase m in gameModeStack)
        {
            Debug.Log(i + " - " + m);
            i++;
        }
    }
}
