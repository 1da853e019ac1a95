/*
 * Runs the options screen. On focus it rebuilds widgets for the audio and graphics settings
 * modules, adding the signature module for an authenticated user, and binds each widget to its
 * setting so edits are written immediately. Settings are saved on exit. The reset button leads
 * through a chain of confirmation dialogs that ends by deleting the local save file and
 * preferences, wiping through the Steam integration, and reloading the active scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.IO;
using UnityEngine.SceneManagement;

public class GameModeOptions : GameModeBase
{
    public GameObject canvas;
    public Slider sfxSlider;
    public Slider musicSlider;
    public Button loginButton;
    public Button resetButton;
    public Button resetConfirmButton;
    public Button backButton;
    public Toggle fullscreenToggle;

    public GameObject mountPoint;
    public GameObject dividerPrefab;
    public SettingWidgetHeader headerPrefab;
    public SettingWidgetBool boolPrefab;
    public SettingWidgetString stringPrefab;

    /// <summary>
    /// This holds every widget spawned by CreateUI, so the next rebuild can destroy them.
    /// </summary>
    List<GameObject> entries = new List<GameObject>();

    public override void GainFocus()
    {
        backButton.onClick.AddListener(OnBack);
        resetButton.onClick.AddListener(OnReset);

        backButton.Select();
        backButton.OnSelect(null);


        // Only an authenticated user gets the signature module's widgets.
        if (gm.mailman.userStatus.isAuthenticated)
        {
            CreateUI(new List<string>() { "audio", "graphics", "signature" });
        }
        else
        {
            CreateUI(new List<string>() { "audio", "graphics" });
        }


        base.GainFocus();
    }

    public void OnBack()
    {
        gm.modes.Pop();
    }

    /// <summary>
    /// Settings are saved before the listeners come off and the base exit runs.
    /// </summary>
    public override void DoExit(ExitCompleteDelegate onExitComplete)
    {
        gm.settings.Save();

        backButton.onClick.RemoveListener(OnBack);
        base.DoExit(onExitComplete);
    }

    /// <summary>
    /// Each dialog's "No" option passes a null callback, so cancelling at any step simply ends the
    /// chain.
    /// </summary>
    void OnReset()
    {
        gm.confirmModal.Show("Are you sure you want to COMPLETELY WIPE YOUR USER OFF THIS COMPUTER and start fresh?",
                             "Yes", OnResetConfirm,
                             "No", null, false);
    }

    void OnResetConfirm()
    {
        gm.confirmModal.Show("To be super clear: You won't be able to access your current letters ever again if you erase your save game.",
                             "Erase it all", OnResetConfirm2,
                             "Nevermind", null, false);
    }

    /// <summary>
    /// The extra cloud warning appears only when cloud saving is enabled and ready; otherwise the
    /// wipe proceeds straight away.
    /// </summary>
    void OnResetConfirm2()
    {
        if (gm.steam.IsSteamCloudEnabledAndReady() )
        {
            gm.confirmModal.Show("This will also remove your save file from Steam's cloud storage. Erase it all?",
                                 "Yes. Erase it all.", OnResetConfirm3,
                                 "Cancel.", null, false);
        }
        else
        {
            OnResetConfirm3();
        }
    }

    void OnResetConfirm3()
    {
        // The save file sits directly under persistentDataPath, named by the save module.
        // File.Delete does not throw if the file is already gone.
        File.Delete(Application.persistentDataPath + Path.DirectorySeparatorChar + GameManager.instance.saves.FileName());
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();
        gm.steam.WipeSaveAndResetGame();

        Scene scene = SceneManager.GetActiveScene();
        // Reloading the active scene restarts the game from nothing, with no saved data.
        SceneManager.LoadScene(scene.name);
    }

    public void OnManageSaveFiles()
    {
        gm.modes.Push<GameModeManageSaveFiles>();
    }

    /// <summary>
    /// These are virtual so that a subclass can intercept or redirect setting writes.
    /// </summary>
    protected virtual void SetBool(string module, string name, bool value)
    {
        gm.settings.Module(module).Set<bool>(name, value);
    }

    protected virtual void SetString(string module, string name, string value)
    {
        gm.settings.Module(module).Set<string>(name, value);
    }

    /// <summary>
    /// For each named module, every UI config is turned into a widget by field type and parented to
    /// mountPoint with its prefab layout kept. DROPDOWN and BLURB entries produce no widget.
    /// </summary>
    public void CreateUI( List<string> settingsModuleNames )
    {
        // Old widgets are destroyed and the list is emptied before each rebuild.
        foreach(GameObject go in entries)
        {
            Destroy(go);
        }
        entries.Clear();

        foreach(string tag in settingsModuleNames)
        {
            // Module names are lookup tags; the same tag is later used to read and write values.
            SettingsModuleBase settingsModule = gm.settings.Module(tag);

            foreach(SettingsModuleBase.UIConfig conf in settingsModule.UIConfigs)
            {
                switch(conf.fieldType)
                {
                    case SettingsModuleBase.UIConfig.FIELD_TYPE.DIVIDER:
                        GameObject divider = Instantiate(dividerPrefab);
                        divider.transform.SetParent(mountPoint.transform, false);
                        entries.Add(divider.gameObject);
                        break;
                    case SettingsModuleBase.UIConfig.FIELD_TYPE.HEADER:
                        SettingWidgetHeader header = Instantiate(headerPrefab);
                        header.transform.SetParent(mountPoint.transform, false);
                        header.label.text = conf.displayName;
                        entries.Add(header.gameObject);
                        break;
                    case SettingsModuleBase.UIConfig.FIELD_TYPE.STRING:
                        SettingWidgetString stringWidget = Instantiate(stringPrefab);

                        stringWidget.transform.SetParent(mountPoint.transform, false);
                        stringWidget.description.text = conf.displayName;
                        stringWidget.input.text = gm.settings.Get<string>(settingsModule.tag, conf.property);
                        // The listener is added after the text is set, so loading the value does
                        // not write it back. The handler reads input.text, which matches the
                        // passed text.
                        stringWidget.input.onValueChanged.AddListener( (text) => SetString(settingsModule.tag, conf.property, stringWidget.input.text));
                        // The module receives the new widget under its display name, so it can
                        // adjust the widget.
                        settingsModule.OnFieldInstantiated(conf.displayName, stringWidget);

                        entries.Add(stringWidget.gameObject);

                        break;
                    case SettingsModuleBase.UIConfig.FIELD_TYPE.BOOL:
                        SettingWidgetBool boolWidget = Instantiate(boolPrefab);

                        boolWidget.transform.SetParent(mountPoint.transform, false);
                        boolWidget.description.text = conf.displayName;
                        Toggle toggle = boolWidget.toggle;
                        // The listener is added before isOn is set. If the loaded value differs
                        // from the prefab's state, that assignment fires the listener and writes
                        // the same value back.
                        toggle.onValueChanged.AddListener( (isOn) => SetBool(settingsModule.tag, conf.property, toggle.isOn) );
                        toggle.isOn = gm.settings.Get<bool>(settingsModule.tag, conf.property);

                        entries.Add(boolWidget.gameObject);
                        break;
                    case SettingsModuleBase.UIConfig.FIELD_TYPE.DROPDOWN:
                        break;
                    case SettingsModuleBase.UIConfig.FIELD_TYPE.BLURB:
                        break;

                }
            }
        }
    }
}
