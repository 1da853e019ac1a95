using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Automatically instantiated by Menu System 2
/// </summary>

public class SettingWidgetDropDown : MonoBehaviour {

    /// <summary>
    /// The legacy Text and Dropdown references for a dropdown setting.
    /// </summary>
    public Text description;
    public Dropdown dropDown;

}
