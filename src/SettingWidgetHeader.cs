using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Automatically instantiated by Menu System 2
/// </summary>

public class SettingWidgetHeader : MonoBehaviour {

	/// <summary>
	/// The text object that displays the label
	/// </summary>
	public TMP_Text label;
}
