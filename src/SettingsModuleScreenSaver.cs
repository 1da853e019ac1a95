/*
 * Holds the screen saver's settings for airplane display and timing, notification interruption and
 * font size. Each value sits in a serialized field and reports changes through ChangeMade when it
 * is set through its property. Awake adds UI entries for three of them: a toggle for showing
 * airplanes and sliders for the two timings.
 */
#region

using UnityEngine;

#endregion

public class SettingsModuleScreenSaver : SettingsModuleBase
{
    /// <summary>
    /// The default sits exactly on the slider's lower bound of 3.
    /// </summary>
    [SerializeField] public float _secondsBetweenAirplanes = 3f;
    public float                  secondsBetweenAirplanes
    {
        get => _secondsBetweenAirplanes;
        set
        {
            _secondsBetweenAirplanes = value;
            ChangeMade();
        }
    }


    /// <summary>
    /// The default of 10 lies inside the 5 to 120 slider range set in Awake.
    /// </summary>
    [SerializeField] public float _secondsToViewAirplane = 10f;
    public float                  secondsToViewAirplane
    {
        get => _secondsToViewAirplane;
        set
        {
            _secondsToViewAirplane = value;
            ChangeMade();
        }
    }


    [SerializeField] public bool _showAirplanes = true;
    public bool                  showAirplanes
    {
        get => _showAirplanes;
        set
        {
            _showAirplanes = value;
            ChangeMade();
        }
    }


    [SerializeField] public bool _interruptForNotifications = true;

    public bool interruptForNotifications
    {
        get => _interruptForNotifications;
        set
        {
            _interruptForNotifications = value;
            ChangeMade();
        }
    }

    /// <summary>
    /// Like interruptForNotifications, this value gets no UI entry in Awake, so it changes only
    /// through code or serialized data.
    /// </summary>
    [SerializeField] public float _fontSize = 50f;
    public float                  fontSize
    {
        get => _fontSize;
        set
        {
            _fontSize = value;
            ChangeMade();
        }
    }

    protected override void Awake()
    {
        base.Awake();

        UIConfigs.Add(new UIConfig("showAirplanes", "Show Airplanes", UIConfig.FIELD_TYPE.BOOL));
        var betweenAirplanesConfig = new UIConfig("secondsBetweenAirplanes", "Seconds Between Airplanes", UIConfig.FIELD_TYPE.SLIDER_FLOAT);
        // Vector2 minMax gives the slider's lower and upper limits as x and y, in seconds.
        betweenAirplanesConfig.minMax = new Vector2(3f, 120);
        UIConfigs.Add(betweenAirplanesConfig);
        var viewAirplaneConfig = new UIConfig("secondsToViewAirplane", "Seconds to View Airplane", UIConfig.FIELD_TYPE.SLIDER_FLOAT);
        viewAirplaneConfig.minMax = new Vector2(5, 120f);
        UIConfigs.Add(viewAirplaneConfig);
    }
}
