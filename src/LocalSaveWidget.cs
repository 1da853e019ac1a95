using static KindWords.Saves;
using System.Diagnostics;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row in the save manager, showing a save's path, owner prefix and letter count.
/// </summary>
public class LocalSaveWidget : MonoBehaviour
{
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI lettersText;
    public Button loadButton;
    public Button viewButton;
    public GameObject inUseMessage;
    public GameObject modifiedMessage;
    public TextMeshProUGUI pathText;

    SaveStateMeta _saveStateMeta;

    public void Set(SaveStateMeta saveStateMeta)
    {
        _saveStateMeta = saveStateMeta;
        pathText.text = saveStateMeta.file;
        switch (saveStateMeta.readStatus)
        {
            case SaveStateMeta.READ_STATUSES.GOOD:
                // Only the first 6 characters are shown; a GUID of 6 characters or fewer shows
                // None.
                if(saveStateMeta.saveState.userGUID.Length > 6)
                    nameText.text = "User: " + saveStateMeta.saveState.userGUID.Substring(0,6);
                else
                    nameText.text = "User: None";

                lettersText.text = "Letters sent: " + saveStateMeta.saveState.lettersSent.ToString();
                bool inUse = saveStateMeta.file == GameManager.instance.saves.FullPathAndFileName();
                // The in-use save counts as modified once the live state differs from the file.
                bool modified = GameManager.instance.saves.Get() != saveStateMeta.saveState;
                inUseMessage.SetActive(inUse && !modified);
                modifiedMessage.SetActive(inUse && modified);
                // Load stays available for any other file, or for the in-use file once the live
                // state no longer matches it.
                loadButton.gameObject.SetActive(!inUse || modified);
                break;
            case SaveStateMeta.READ_STATUSES.ERROR:
                nameText.text = "Unreadable";
                lettersText.text = "";
                inUseMessage.SetActive(false);
                modifiedMessage.SetActive(false);
                loadButton.gameObject.SetActive(false);
                break;
            case SaveStateMeta.READ_STATUSES.UNKNOWN:
                nameText.text = "Unknown";
                lettersText.text = "";
                inUseMessage.SetActive(false);
                modifiedMessage.SetActive(false);
                loadButton.gameObject.SetActive(false);
                break;
        }
    }

    public void OnLoad()
    {
        GameManager.instance.modes.Get<GameModeManageSaveFiles>().Load(_saveStateMeta);

    }

    public void OnView()
    {
        // Explorer's /select argument opens the folder with the file highlighted; forward slashes
        // become backslashes first.
        Process.Start("explorer.exe", "/select," + _saveStateMeta.file.Replace("/", "\\"));
    }

    /// <summary>
    /// Reveals a file in Finder with open -R, or opens a folder's contents directly.
    /// </summary>
    public static void OpenInMac(string path)
    {
        bool openInsidesOfFolder = false;

        // try mac
        string macPath = path.Replace("\\", "/"); // mac finder doesn't like backward slashes

        if (System.IO.Directory.Exists(macPath)) // if path requested is a folder, automatically open insides of that folder
        {
            openInsidesOfFolder = true;
        }

        if (!macPath.StartsWith("\""))
        {
            macPath = "\"" + macPath;
        }

        if (!macPath.EndsWith("\""))
        {
            macPath = macPath + "\"";
        }
        string arguments = (openInsidesOfFolder ? "" : "-R ") + macPath;

        try
        {
            System.Diagnostics.Process.Start("open", arguments);
        }
        catch (System.ComponentModel.Win32Exception e)
        {
            // tried to open mac finder in windows
            // just silently skip error
            // we currently have no platform define for the current OS we are in, so we resort to this
            e.HelpLink = ""; // do anything with this variable to silence warning about not using it
        }

    }
}
