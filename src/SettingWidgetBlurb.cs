/*
 * Holds a reference to the Text that a blurb widget displays.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingWidgetBlurb : MonoBehaviour
{
	public Text text;
}
