/*
 * Gives central access to the game's settings modules. Awake gathers every SettingsModuleBase on
 * this object and its children and loads each one from PlayerPrefs straight away.
 * InitializeForEditorUse gathers them without loading. Lookups scan that array in order, by tag
 * string or by type, and Save and Load call the modules in that same order.
 */
using Cinemachine;
using Steamworks;
using UnityEngine;
using static SettingsModuleBase.UIConfig;

/// <summary>
/// These are all of the possible settings in the game. Many of these settings are YOUR PLAYER CHOICES.
/// </summary>

public class GameSettings : MonoBehaviour
{
    public SettingsModuleBase[] modules;

    public SettingsModuleCheats cheats;
    public SettingsModuleAudio audio;
    public SettingsModuleGraphics graphics;

    void Awake()
    {
        modules = GetComponentsInChildren<SettingsModuleBase>();
        Load();
    }

    public void InitializeForEditorUse()
    {
        modules = GetComponentsInChildren<SettingsModuleBase>();

        //Get all modules
    }

    public SettingsModuleBase Module(string tag)
    {
        foreach(var m in modules)
        {
            if(m.tag == tag)
            {
                return m;
            }
        }

        // A missing tag returns null, so Get<T>(module, name) then throws a NullReferenceException
        // rather than returning a default.
        Debug.LogError($"No such settings module: {tag}");
        return null;
    }

    public T Get<T>()
    {
        foreach (var m in modules)
        {
            if (m is T)
            {
                return (T)(object)m;
            }
        }

        Debug.Log($"Could not find {typeof(T)}");

        return GetComponent<T>();
    }

    public T Get<T>(string module, string name)
    {
        return Module(module).Get<T>(name);
    }

    public void Save()
    {
        foreach (var m in modules)
        {
            m.OnSave();
        }
    }

    public void Load()
    {
        foreach (var m in modules)
        {
            m.OnLoad();
        }
    }
}
