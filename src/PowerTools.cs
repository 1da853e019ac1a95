/*
 * Watches typed characters for a code and sets developerModeActive once the whole code has been
 * typed in order; after that the check stops running.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

[System.Serializable]
public class PowerTools : ModuleBase
{
    private bool developerModeActive;

    // Developer
    // Typing this code activates developer mode.
    private string password = "keeperrules";
    private int index = 0;

    public GameObject apiTest;

    public override void Awake()
    {
        base.Awake();
    }

    public override void Update()
    {
        if (!developerModeActive)
            // Global Hotkeys
            if (!string.IsNullOrEmpty(Input.inputString))
            {
                // Only the first character typed each frame counts, and a mismatch resets index to
                // 0.
                if (Input.inputString[0] == password[index])
                {
                    index++;
                    if (index == password.Length)
                    {
                        ActivateDeveloperMode();
                    }
                }
                else
                    index = 0;
            }
    }

    private void ActivateDeveloperMode()
    {
        developerModeActive = true;
    }

}
