/*
 * Checks the machine against minimum specs before the Main scene loads. Start wires the two
 * buttons and runs Inspect. If every check passes it loads Main at once; otherwise it reveals the
 * warning panel, hidden by zero alpha in Awake, with the collected message. Inspect rebuilds
 * message on each call, appending one entry per failed check. Update keeps the cursor visible and
 * reruns the checks when again is set. Accepted continues to Main anyway, and Exit quits.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class HardwareInspector : MonoBehaviour
{
    public string[] slowCPUPrefixes;
    public string[] OSBlacklist;
    public int processorCountMin = 1;
    public int graphicsShaderLevelMin = 46;
    public int graphicsMemorySizeMin = 1024;
    public int systemMemorySizeMin = 3072;
    public bool again = false;
    string message = "";
    public TextMeshProUGUI errorSpecsMessage;
    public CanvasGroup canvasGroup;
    public Button playButton;
    public Button quitButton;
    bool passedInspection;
    void Awake()
    {
        // The panel starts invisible so it only appears once Inspect has failed.
        canvasGroup.alpha = 0;

    }
    void Start()
    {
        playButton.onClick.AddListener(Accepted);
        quitButton.onClick.AddListener(Exit);

        passedInspection = Inspect();
        if (passedInspection)
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene("Main", UnityEngine.SceneManagement.LoadSceneMode.Single);
        }
        else
        {
            canvasGroup.alpha = 1;
            Debug.Log("Failed hardware inspection:\n" + message);
            errorSpecsMessage.text = message;
        }
    }
    bool Inspect()
    {
        Debug.Log(SystemInfo.operatingSystem);
        // Clearing first keeps a rerun from stacking text from earlier runs.
        message = "";
        if (SystemInfo.processorCount < processorCountMin)
        {
            message += "Your processor count is below the recommended minimum.\n    Yours: "+SystemInfo.processorCount +"\n    Recommended: "+processorCountMin+"\n\n";
        }
        if (SystemInfo.graphicsShaderLevel < graphicsShaderLevelMin)
        {
            message += "Your graphics card does not support shader model 4.0.\n    Current shader level: " + SystemInfo.graphicsShaderLevel+"\n\n";
        }
        // SystemInfo reports both memory sizes in megabytes.
        if (SystemInfo.graphicsMemorySize < graphicsMemorySizeMin)
        {
            message += "Your graphics card has less than the recommended RAM.\n    Yours: " + SystemInfo.graphicsMemorySize + "\n    Recommended: "+ graphicsMemorySizeMin + "\n\n";
        }
        if (SystemInfo.systemMemorySize < systemMemorySizeMin)
        {
            message += "Your computer has less than the recommended RAM.\n    Yours: " + SystemInfo.systemMemorySize + "\n    Recommended: " + systemMemorySizeMin + "\n\n";
        }
        // Contains is a case-sensitive substring test. Only the first matching prefix adds an
        // entry, so at most one slow-processor line is written; the OS loop below works the same
        // way.
        foreach (string prefix in slowCPUPrefixes)
        {
            if (SystemInfo.processorType.Contains(prefix))
            {
                message += "Your processor is slower than recommended.\n    Yours: " + SystemInfo.processorType;
                break;

            }
        }
        foreach (string os in OSBlacklist)
        {
            if (SystemInfo.operatingSystem.Contains(os))
            {
                message += "Your operating system is older than recommended.\n    Yours: " + SystemInfo.operatingSystem;
                break;

            }
        }
        // An empty message means every check passed; any failed check leaves text and returns
        // false.
        return message == "";

    }
    public void Update()
    {
        Cursor.visible = true;
        // Setting again reruns the checks.
        if (again)
        {
            again = false;
            passedInspection = Inspect();
            // A rerun that passes leaves the panel as it was and loads nothing.
            if (!passedInspection)
            {
                canvasGroup.alpha = 1;
                Debug.Log("Failed hardware inspection:\n" + message);
                errorSpecsMessage.text = message;
            }
        }
    }
    public void Accepted()
    {
        Debug.Log("Accepted spec warning: "+message);
        canvasGroup.alpha = 0;
        // The scene loads regardless of which checks failed.
        UnityEngine.SceneManagement.SceneManager.LoadScene("Main", UnityEngine.SceneManagement.LoadSceneMode.Single);
    }
    public void Exit()
    {
        Application.Quit();
    }
}
