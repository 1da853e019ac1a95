using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Automatically instantiated by Menu System 2
/// </summary>

public class SettingWidgetString : MonoBehaviour {

	public TMP_Text description;
	public InputField input;

	/// <summary>
	/// A focus flag; nothing reads or writes it at present.
	/// </summary>
	public bool wasFocused;

	// Update is called once per frame
	void Update () {
		
	}
}
