/*
 * A MonoBehaviour with no fields or methods of its own.
 */
using Cinemachine;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using KindWords;
using static GameSettings;
using static SettingsModuleAudio;

public class MenuSystemLevel3Auto : MonoBehaviour
{
}
