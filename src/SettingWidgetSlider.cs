using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Automatically instantiated by Menu System 2
/// </summary>

public class SettingWidgetSlider : MonoBehaviour {

	/// <summary>
	/// Slider plus label, and a text that displays the current value.
	/// </summary>
	public Slider slider;
    public TMP_Text description;
    public TMP_Text valueDisplay;

}
