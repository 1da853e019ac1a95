using Cinemachine;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using KindWords;
using static GameSettings;
using static SettingsModuleAudio;

/// <summary>
/// Empty class with no members.
/// </summary>
public class MenuSystemLevel3Auto : MonoBehaviour
{
}
