/*
 * Runs a demo mode that switches on when a demo.txt file exists at startup. It hides the title
 * screen's quit and options buttons, disables the steam module and shows the reset panel on login.
 * After 300 seconds with no key press or mouse movement, it wipes the save file and PlayerPrefs,
 * then reloads the scene. Typing the code creates or deletes demo.txt and restarts.
 */
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

[System.Serializable]
public class Demo : ModuleBase
{
    public bool isActive = false;

    private float activityTimeout = 300f;
    private float idleTimer;
    private Vector3 lastMousePos = Vector3.zero;

    public CanvasGroup resetDemoGroup;
    /// <summary>
    /// Holds the idle timer at zero after activation until the first input, so an untouched demo
    /// does not restart every 300 seconds.
    /// </summary>
    private bool justReset = false;

    // Developer
    // Trigger the whole "get me out of demo mode" thing.
    private string password = "demodemodemodemo";
    private int codeIndex = 0;

    public override void Awake()
    {
        // Set before base.Awake because the demo branch below already reads modules through it.
        gm = GameManager.instance;

        if (File.Exists("demo.txt"))
        {
            Debug.Log("Activating Demo Mode");
            isActive = true;
            justReset = true;

            lastMousePos = Input.mousePosition;

            gm.modes.Get<GameModeTitle>().quitButton.gameObject.SetActive(false);
            gm.modes.Get<GameModeTitle>().optionsButton.gameObject.SetActive(false);

            gm.steam.enabled = false;
        }

        base.Awake();
    }

    public override void OnLogin()
    {
        base.OnLogin();
        if (isActive)
            gm.canvasGroupFader.In(resetDemoGroup, 0f);
    }

    public override void Update()
    {
        if (isActive)
        {
            if (!justReset)
                idleTimer += Time.deltaTime;

            if (Input.anyKey)
            {
                justReset = false;
                idleTimer = 0f;
            }

            if (Input.mousePosition != lastMousePos)
            {
                justReset = false;
                idleTimer = 0f;
            }

            lastMousePos = Input.mousePosition;
            if (idleTimer >= activityTimeout)
            {
                RestartDemo();
            }

        }

        // Global Hotkeys
        if (!string.IsNullOrEmpty(Input.inputString))
        {
            // Only the first character typed this frame is checked, and a wrong one drops progress
            // to 0; for example, "demox" starts over.
            if (Input.inputString[0] == password[codeIndex])
            {
                codeIndex++;
                // On a full match demo.txt is toggled, with Dispose closing the handle that
                // File.Create opens. The restart reloads the scene, so Awake reads the new state.
                if (codeIndex == password.Length)
                {
                    // Toggle demo mode
                    if (File.Exists("demo.txt"))
                        File.Delete("demo.txt");
                    else
                        File.Create("demo.txt").Dispose();

                    RestartDemo();
                }
            }
            else
                codeIndex = 0;
        }

        base.Update();
    }

    public void RestartDemo()
    {
        idleTimer = 0f;

        // Delete our saves
        File.Delete(Application.persistentDataPath + System.IO.Path.DirectorySeparatorChar + GameManager.instance.saves.FileName());
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();

        // Reloading the scene
        Scene scene = SceneManager.GetActiveScene();
        SceneManager.LoadScene(scene.name);
    }

}
