/*
 * Turns four post-processing effects, a set of background particle systems and the frame-rate cap
 * on or off from stored boolean settings. Awake looks up the bloom, vignette, depth-of-field and
 * grain layers in the volume's profile and adds one UI entry per setting. Start subscribes
 * UpdateGraphics to OnChange and runs it once, so each property setter reapplies the whole set by
 * calling ChangeMade. Particle systems join through RegisterGlitterParticles, and UpdateGraphics
 * prunes entries whose objects have been destroyed.
 */
#region

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

#endregion

public class SettingsModuleGraphics : SettingsModuleBase
{
    /// <summary>
    /// Its profile must contain all four effect layers, because UpdateGraphics writes to each layer
    /// without a null check.
    /// </summary>
    public             PostProcessVolume postProcProf;


    private Bloom                bloomLayer;
    private Grain                grainLayer;
    /// <summary>
    /// The underscore fields hold the stored values; only the matching properties also call
    /// ChangeMade.
    /// </summary>
    [SerializeField] public bool _bloom = true;

    [SerializeField] public bool _grain = true;

    [SerializeField] public bool _vignette = true;

    public Vignette vignetteLayer;

    [SerializeField] public bool _dof = true;
    private DepthOfField         dofLayer;

    [SerializeField] public bool _backgroundGlitter = true;

    public bool bloom
    {
        get => _bloom;
        set
        {
            _bloom = value;
            ChangeMade();
        }
    }

    public bool grain
    {
        get => _grain;
        set
        {
            _grain = value;
            ChangeMade();
        }
    }

    public bool vignette
    {
        get => _vignette;
        set
        {
            _vignette = value;
            ChangeMade();
        }
    }

    public bool dof
    {
        get => _dof;
        set
        {
            _dof = value;
            ChangeMade();
        }
    }

    public bool backgroundGlitter
    {
        get => _backgroundGlitter;
        set
        {
            _backgroundGlitter = value;
            ChangeMade();
        }
    }

    [SerializeField] public bool _framerate30;

    public bool framerate30
    {
        get => _framerate30;
        set
        {
            _framerate30 = value;
            ChangeMade();
        }
    }


    private void Start()
    {
        OnChange += UpdateGraphics;
        UpdateGraphics();
    }

    private void UpdateGraphics()
    {
        // Only the layers' enabled parameters change, and the other effect settings in the profile
        // keep their values.
        bloomLayer.enabled.value   = bloom;
        vignetteLayer.enabled.value = vignette;
        dofLayer.enabled.value     = dof;
        grainLayer.enabled.value   = grain;

        foreach (var s in glitterParticleSystems)
            if (s != null)
                s.gameObject.SetActive(_backgroundGlitter);

        // Unity's overloaded == reports destroyed objects as null. Each pass removes the first
        // null entry and rescans from the start, so [a, null, b, null] takes three passes: two
        // that remove an entry and one that finds nothing.
        var found = true;
        while (found)
        {
            found = false;
            for (var x = 0; x < glitterParticleSystems.Count; x++)
                if (glitterParticleSystems[x] == null)
                {
                    found = true;
                    glitterParticleSystems.RemoveAt(x);
                    break;
                }
        }

        // Only 30 and 60 are ever set here, so turning the option off restores 60 rather than an
        // uncapped rate.
        if (framerate30)
            Application.targetFrameRate = 30;
        else
            Application.targetFrameRate = 60;
    }

    private List<ParticleSystem> glitterParticleSystems = new List<ParticleSystem>();

    /// <summary>
    /// A newly registered system is switched to the current glitter value at once instead of
    /// waiting for the next change.
    /// </summary>
    public void RegisterGlitterParticles(ParticleSystem ps)
    {
        glitterParticleSystems.Add(ps);
        ps.gameObject.SetActive(_backgroundGlitter);
    }


    protected override void Awake()
    {
        base.Awake();
        // Runs in Awake so the layer references exist before Start calls UpdateGraphics.
        postProcProf.profile.TryGetSettings(out bloomLayer);
        postProcProf.profile.TryGetSettings(out vignetteLayer);

        postProcProf.profile.TryGetSettings(out dofLayer);
        postProcProf.profile.TryGetSettings(out grainLayer);

        // Apart from the header entry, each first argument matches a property name on this class.
        UIConfigs.Add(new UIConfig("header",              "Graphics",            UIConfig.FIELD_TYPE.HEADER));
        UIConfigs.Add(new UIConfig("bloom",              "Bloom",            UIConfig.FIELD_TYPE.BOOL));
        UIConfigs.Add(new UIConfig("grain",              "Grain",            UIConfig.FIELD_TYPE.BOOL));
        UIConfigs.Add(new UIConfig("dof",              "Depth of Field",            UIConfig.FIELD_TYPE.BOOL));
        UIConfigs.Add(new UIConfig("vignette",              "Vignette",            UIConfig.FIELD_TYPE.BOOL));
        UIConfigs.Add(new UIConfig("backgroundGlitter",              "Background Glitter",            UIConfig.FIELD_TYPE.BOOL));
        UIConfigs.Add(new UIConfig("framerate30",              "Limit to 30 fps",            UIConfig.FIELD_TYPE.BOOL));
    }
}
