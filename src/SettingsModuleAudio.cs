/*
 * Audio settings module: music volume, effects volume and music mute, each a public property over
 * a serialized field. The base module saves and loads these properties by reflection. Each key is
 * the module tag, a bar and the property name, and the mute flag is stored as 1 or 0.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering.PostProcessing;
using KindWords;

/// <summary>
/// Applies to individual category of settings for audio level.
/// </summary>
 
//data
public partial class SettingsModuleAudio : SettingsModuleBase
{

}

//code
public partial class SettingsModuleAudio : SettingsModuleBase
{

    [SerializeField]
    public float _musicVolume = 1.0f;

    [SerializeField]
    public float _sfxVolume = 1.0f;

    [SerializeField]
    public bool _musicMute = false;

    public float musicVolume
    {
        get
        {
            return _musicVolume;
        }
        // Writes must go through the property to raise OnChange. ChangeMade stays silent while the
        // base OnLoad is restoring values.
        set
        {
            _musicVolume = value;
            ChangeMade();
        }
    }

    public float sfxVolume
    {
        get
        {
            return _sfxVolume;
        }
        set
        {
            _sfxVolume = value;
            ChangeMade();
        }
    }

    public bool musicMute
    {
        get
        {
            return _musicMute;
        }
        set
        {
            _musicMute = value;
            ChangeMade();
        }
    }

    protected override void Awake()
    {
        base.Awake();
    }

}
