using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// This system is used for everything saveable in the game -- including user ("player") settings, but also game library data and roomstates. 
/// This can get a little crazy but I basically wanted a system that let folks select from a bunch of drop-downs, check-boxes, etc., save the results
/// to a file and have that folder automatically rendering. I also wanted those results to be consumable in the running game, ideally without much
/// code glue needed on the hot path.
///
/// The data here are just boxes to hold different kinds of values that will need to be saved -- states of the game. The Code here are all generic behaviors
/// that allow consistency checking, loading, saving, and changing various values. 
/// </summary>

//data
public partial class SettingsModuleBase : MonoBehaviour
{
    /// <summary>
    /// Describes which properties the settings UI shows and how each one is rendered.
    /// </summary>
    public List<UIConfig> UIConfigs = new List<UIConfig>();

    public string tag = "name of setting category";

    public delegate void ChangeEvent();

    public event ChangeEvent OnChange;


    public class UIConfig
    {
        public enum FIELD_TYPE
        {
            BOOL,
            SLIDER_FLOAT,
            SLIDER_INT,
            STRING,
            DROPDOWN,
            HEADER,
            BLURB,
            DIVIDER
        }

        public string property;
        public string displayName;
        public FIELD_TYPE fieldType;
        /// <summary>
        /// The numeric format string for a slider's value display. N0 shows whole numbers with
        /// group separators.
        /// </summary>
        public string valueFormat = "N0";
        public string valueFormatSuffix = "";
        /// <summary>
        /// The default slider range is 0 to 1.
        /// </summary>
        public Vector2 minMax = new Vector2(0.0f, 1.0f);

        public List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();

        public UIConfig(string property, string displayName, FIELD_TYPE fieldType)
        {
            this.property = property;
            this.displayName = displayName;
            this.fieldType = fieldType;
        }

        public void AddOption(string opt)
        {
            options.Add(new Dropdown.OptionData(opt));
        }

    }

}

//code
public partial class SettingsModuleBase : MonoBehaviour
{
    protected bool loading = false;
    
    /// <summary>
    /// Builds the PlayerPrefs key. For example, tag "audio" and propName "sfxVolume" give
    /// "audio|sfxVolume". Two modules with the same tag would share keys.
    /// </summary>
    protected string Key(string propName)
    {
        return tag + "|" + propName;
    }



    private System.Reflection.PropertyInfo[] propertyInfo;

    protected virtual void Awake()
    {
        // This property cache is used by Has and Get. Set and OnSave scan the properties again
        // each time.
        propertyInfo = GetType().GetProperties();
    }

    public virtual void OnFieldInstantiated(string displayName, SettingWidgetString widget)
    {

    }

    public virtual void OnSave()
    {
        System.Reflection.PropertyInfo[] props = GetType().GetProperties();
        foreach (System.Reflection.PropertyInfo p in props)
        {
            // These names are skipped because they are writable properties inherited from
            // MonoBehaviour, not settings.
            if (p.CanWrite && p.Name != "name" && p.Name != "tag" && p.Name != "enabled" && p.Name != "useGUILayout")
            {
                // The type check runs on the current value, so a null string property is skipped.
                // Bools are stored as floats, 1 or 0.
                if (p.GetValue(this, null) is bool)
                {

                    PlayerPrefs.SetFloat(Key(p.Name), ((bool)p.GetValue(this, null)) ? 1 : 0);
                }
                if (p.GetValue(this, null) is float)
                {
                    PlayerPrefs.SetFloat(Key(p.Name), (float)p.GetValue(this, null));
                }
                if (p.GetValue(this, null) is string)
                {
                    PlayerPrefs.SetString(Key(p.Name), (string)p.GetValue(this, null));
                }
                if (p.GetValue(this, null) is int)
                {
                    PlayerPrefs.SetInt(Key(p.Name), (int)p.GetValue(this, null));
                }
            }
        }
    }

    public virtual void OnLoad()
    {
        // The loading flag stops property setters from raising OnChange for every value restored
        // here.
        loading = true;

        System.Reflection.PropertyInfo[] props = GetType().GetProperties();
        foreach (System.Reflection.PropertyInfo p in props)
        {
            if (p.CanWrite && p.Name != "name" && p.Name != "tag" && p.Name != "enabled" && p.Name != "useGUILayout")
            {

                if (p.GetValue(this, null) is bool)
                {
                    // Keys that were never saved leave the value at its default. A stored bool
                    // counts as true for any value above 0.
                    if (PlayerPrefs.HasKey(Key(p.Name)))
                    {
                        bool newValue = PlayerPrefs.GetFloat(Key(p.Name)) > 0.0f;
                        p.SetValue(this, newValue, null);
                    }
                }
                if (p.GetValue(this, null) is float)
                {
                    if (PlayerPrefs.HasKey(Key(p.Name)))
                    {
                        p.SetValue(this, PlayerPrefs.GetFloat(Key(p.Name)), null);
                    }
                }
                if (p.GetValue(this, null) is string)
                {
                    if (PlayerPrefs.HasKey(Key(p.Name)))
                    {
                        p.SetValue(this, PlayerPrefs.GetString(Key(p.Name)), null);
                    }
                }
                if (p.GetValue(this, null) is int)
                {
                    if (PlayerPrefs.HasKey(Key(p.Name)))
                    {
                        p.SetValue(this, PlayerPrefs.GetInt(Key(p.Name)), null);
                    }
                }
            }
        }

        loading = false;
    }

    /// <summary>
    /// The event fires only for user-made changes, never during OnLoad, and only when something is
    /// subscribed.
    /// </summary>
    protected virtual void ChangeMade()
    {
        if(!loading && OnChange != null)
        {
            OnChange();
        }
    }

    /// <summary>
    /// (slow) Check if a property exists
    /// </summary>
    public virtual bool Has<T>(string propertyName)
    {
        foreach (System.Reflection.PropertyInfo p in propertyInfo)
        {
            try
            {
                // Matching is by name alone. The type T is not checked.
                if (p.Name == propertyName)
                {
                    return true;
                }
            }
            catch
            {

            }
        }

        return false;
    }

    /// <summary>
    /// (slow) Allows for settings to be changed without just referencing the monobehavior
    /// </summary>
    public virtual T Get<T>(string propertyName)
    {
        foreach (System.Reflection.PropertyInfo p in propertyInfo)
        {
            try
            {
                if (p.Name == propertyName)
                {
                    // An invalid cast is caught, logged as such, and returns default(T).
                    return (T)p.GetValue(this, null);
                }
            }
            catch
            {
                Debug.LogError($"Not a {typeof(T)}: {propertyName}");
                return default(T);
            }
        }

        Debug.LogError($"Not found: {propertyName}");
        return default(T);
    }

    /// <summary>
    /// (slow) Allows for settings to be changed without just referencing the monobehavior value
    /// </summary>
    public virtual void Set<T>(string name, T value)
    {
        System.Reflection.PropertyInfo[] props = GetType().GetProperties();
        foreach (System.Reflection.PropertyInfo p in props)
        {
            if (p.Name == name)
            {
                // Setting goes through the property setter, so ChangeMade runs and OnChange may
                // fire. A value of the wrong type throws here.
                p.SetValue(this, value, null);
                return;
            }
        }

        Debug.LogError($"Not found: {name}");
        return;
    }
}
