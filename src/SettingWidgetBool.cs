using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Automatically instantiated by Menu System 2
/// </summary>

public class SettingWidgetBool : MonoBehaviour {

    /// <summary>
    /// These references are filled on the widget prefab.
    /// </summary>
    public TMP_Text description;
    public Toggle toggle;
}
