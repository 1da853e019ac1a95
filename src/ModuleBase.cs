using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


/// <summary>
/// Base for game modules; a manager forwards lifecycle calls only to modules whose enabled flag is
/// true.
/// </summary>
[System.Serializable]
public class ModuleBase  {

    public GameManager gm;
    public ModuleManager manager;

    public bool enabled = true;

    /// <summary>
    /// Called to init every module, even if it is not enabled
    /// </summary>
    public virtual void Awake() {
        gm = GameManager.instance;
    }

    /// <summary>
    /// Called broadly once, after all modules have woken
    /// </summary>
    public virtual void Start() { }

    /// <summary>
    /// Called when the API tells us that we are logged in
    /// </summary>
    public virtual void OnLogin() {

    }

    public virtual void OnGameModeChange()
    {
        // Called when we land on a new gamemode
    }

    /// <summary>
    /// Preferred update function for managers. Called every frame.
    /// </summary>
    public virtual void Update() { }
    public virtual void LateUpdate() { }
    public virtual void FixedUpdate() { }

    public virtual void Reset() {

    }

    public virtual void OnDestroy() {
    }

}

/// <summary>
/// Holds modules in insertion order and forwards each lifecycle call to the enabled ones in that
/// order.
/// </summary>
public class ModuleManager : ModuleBase
{
    // List of all managers
    private List<ModuleBase> modules = new List<ModuleBase>();

    /// <summary>
    /// Returns the first module of type T, or default (null for classes) with a log line when none
    /// is found.
    /// </summary>
    public T Get<T>()
    {
        foreach (ModuleBase m in modules)
        {
            if (m is T)
            {
                // Cast the module to the requested type
                return (T)(object)m;
            }
        }

        // Could not find what we were looking for
        Debug.Log("Could not find " + typeof(T));
        return default(T);
    }

    public List<ModuleBase> All()
    {
        return modules;
    }

    /// <summary>
    /// Cast throws if any module is not a T, so this suits only types every module shares.
    /// </summary>
    public List<T> All<T>()
    {
        return modules.Cast<T>().ToList();
    }

    public void Add(ModuleBase mod)
    {
        mod.manager = this;
        modules.Add(mod);
    }

    public void Remove(ModuleBase mod)
    {
        modules.Remove(mod);
    }


    public override void Awake()
    {
        // Get the GM
        gm = GameManager.instance;

        foreach (ModuleBase m in modules)
        {
            // Only enabled modules are woken here.
            if (m.enabled)
                m.Awake();
        }
    }

    public override void Start()
    {
        foreach (ModuleBase m in modules)
        {
            if (m.enabled)
                m.Start();
        }
    }

    public override void Update()
    {
        foreach (ModuleBase m in modules)
        {
            if (m.enabled)
                m.Update();
        }
    }

    public override void OnLogin()
    {
        foreach (ModuleBase m in modules)
        {
            if (m.enabled)
                m.OnLogin();
        }
    }

    public override void OnGameModeChange()
    {
        foreach (ModuleBase m in modules)
        {
            if (m.enabled)
                m.OnGameModeChange();
        }
    }

    public override void FixedUpdate()
    {
        foreach (ModuleBase m in modules)
        {
            if (m.enabled)
                m.FixedUpdate();
        }
    }

    public override void LateUpdate()
    {
        foreach (ModuleBase m in modules)
        {
            if (m.enabled)
                m.LateUpdate();
        }
    }

    public override void Reset()
    {
        foreach (ModuleBase m in modules)
        {
            if (m.enabled)
                m.Reset();
        }
    }

    public override void OnDestroy()
    {
        foreach (ModuleBase m in modules)
        {
            if (m.enabled)
                m.OnDestroy();
        }
    }
}
