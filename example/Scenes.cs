// Stands in for the game's scene files: scene 0 (the hardware check), "Main" and the network check scene, built in code.
using System.Linq;
using Cinemachine;
using KindWords;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using static Builder;

public static class Scenes
{
    public const string Start = "HardwareCheck", Main = "Main", NetworkTest = "NetworkTest";

    // Registers the three scenes and the room prefabs; call once before SceneManager.LoadScene(0).
    public static void Register()
    {
        EngineHost.RegisterScene(Start, 0, BuildStart);
        EngineHost.RegisterScene(Main, 1, BuildMain);
        EngineHost.RegisterScene(NetworkTest, 2, BuildNetworkTest);
        Rooms.Register();
    }

    static GameObject Root(string name)
    {
        var root = new GameObject(name);
        // Children added under an inactive root do not get Awake or OnEnable until the root is
        // activated, so each builder can set every reference first and activate the root as its
        // last step.
        root.SetActive(false);
        Add<EventSystem>("EventSystem", root.transform);
        // Builder's static prefabs is pointed at a fresh "Prefabs" child on every call, so
        // whatever is parented to prefabs lands in the scene being built, not in one built
        // earlier.
        prefabs = Obj("Prefabs", root.transform).transform;
        // Kept inactive on its own, so objects under it stay inactive even after the root is
        // switched on at the end of a build.
        prefabs.gameObject.SetActive(false);
        return root;
    }

    public static void BuildStart()
    {
        var root = Root(Start);
        var hw = Obj("HardwareInspector", root.transform).AddComponent<HardwareInspector>();
        // Plain strings kept as typed, including the "(R)" marks.
        hw.slowCPUPrefixes = new[] { "Intel(R) Atom", "Intel(R) Celeron" };
        hw.OSBlacklist = new[] { "Windows XP", "Windows Vista", "Windows 7" };
        Fill(hw, hw.transform);
        // Activated only after the inspector and its filled children are in place, so they wake
        // with their fields already set.
        root.SetActive(true);
    }

    public static void BuildNetworkTest()
    {
        var root = Root(NetworkTest);
        Obj("SoldeLia.Test", root.transform).AddComponent<SoldeLia.Test>();
        root.SetActive(true);
    }

    public static void BuildMain()
    {
        var root = Root(Main);
        var r = root.transform;

        // Camera rig and post-processing.
        var camGo = Obj("Main Camera", r);
        // The same Camera and CinemachineBrain are handed to GameManager's GameCamera later in
        // this method.
        var unityCam = camGo.AddComponent<Camera>();
        unityCam.orthographic = true;
        camGo.AddComponent<AudioListener>();
        var brain = camGo.AddComponent<CinemachineBrain>();
        // One PostProcessVolume is shared by DOFControl here and by the graphics settings module
        // below.
        var volume = Add<PostProcessVolume>("PostProcessVolume", r);
        // The profile is created in code with four effect settings, so no profile asset is loaded.
        volume.profile = new PostProcessProfile { name = "Profile" };
        volume.profile.AddSettings<Bloom>();
        volume.profile.AddSettings<Grain>();
        volume.profile.AddSettings<Vignette>();
        volume.profile.AddSettings<DepthOfField>();
        var dof = camGo.AddComponent<DOFControl>();
        dof.postProcProf = volume;
        dof.cameraControls = brain;
        Fill(dof, camGo.transform);

        // Settings modules as children of GameSettings, found by their tags.
        var settings = Obj("GameSettings", r).AddComponent<GameSettings>();
        settings.gameObject.AddComponent<MenuSystemLevel3Auto>();
        // Adds module T as a child of GameSettings, named after its type, and sets its tag before
        // filling it, so the tag is already there when the scene is activated.
        T Setting<T>(string tag) where T : SettingsModuleBase
        {
            var m = Add<T>(typeof(T).Name, settings.transform);
            m.tag = tag;
            Fill(m, m.transform);
            return m;
        }
        settings.audio = Setting<SettingsModuleAudio>("audio");
        settings.graphics = Setting<SettingsModuleGraphics>("graphics");
        // The graphics module gets the same volume as DOFControl.
        settings.graphics.postProcProf = volume;
        // The screen saver and signature modules are not stored in a GameSettings field, so they
        // are reachable only as children of GameSettings or by their tags.
        Setting<SettingsModuleScreenSaver>("screensaver");
        Setting<SettingsModuleSignature>("signature");
        settings.cheats = Setting<SettingsModuleCheats>("cheats");
        Fill(settings, settings.transform);

        var stringy = Obj("Stringy", r).AddComponent<Stringy>();
        // Resources.Load gives null when there is no "GameStrings" TextAsset under a Resources
        // folder.
        stringy.GameStrings = Resources.Load<TextAsset>("GameStrings");
        var sfx = Obj("SFX", r).AddComponent<SFX>();
        Fill(sfx, sfx.transform);

        // GameModeManager with every mode as a child; modes start before GameManager does.
        var gmGo = Obj("GameManager", r);
        // GameManager is created before the modes because each mode is built with gm passed in.
        var gm = gmGo.AddComponent<GameManager>();
        var modes = Obj("GameModeManager", r).AddComponent<GameModeManager>();
        // Picks every concrete subclass of GameModeBase in the assembly that holds GameModeBase,
        // except names ending in "Base". A concrete GameModeScreenSaverBase, for example, would be
        // left out by the name test alone. Sorting by name makes modeRefs alphabetical, so it
        // comes out in the same order on every run.
        var modeTypes = typeof(GameModeBase).Assembly.GetTypes()
            .Where(t => t.IsSubclassOf(typeof(GameModeBase)) && !t.IsAbstract && !t.Name.EndsWith("Base")).OrderBy(t => t.Name);
        modes.modeRefs = modeTypes.Select(t => Mode(t, modes.transform, gm)).ToArray();
        // First throws InvalidOperationException when no mode of type T was found. The result is
        // typed as the base class, which is why the assignments below cast it.
        GameModeBase M<T>() => modes.modeRefs.First(m => m is T);
        modes.initialize = M<GameModeInitialize>();
        M<GameModeRoom>().canSuspendForAnnouncements = true;
        // Wire looks modes up in modeRefs, so it has to run after modeRefs is filled.
        Wire(modes, gm);

        var confirm = Obj("ConfirmModal", r).AddComponent<ConfirmModal>();
        Fill(confirm, confirm.transform);
        confirm.affirmativeButton.onClick.AddPersistentListener(confirm.OnAffirmative);
        confirm.negativeButton.onClick.AddPersistentListener(confirm.OnNegative);

        // GameManager and its modules; the modules' widgets are its children.
        gmGo.transform.SetAsLastSibling();
        gmGo.AddComponent<Config>();
        gm.settings = settings;
        gm.stringy = stringy;
        gm.modes = modes;
        gm.playing = (GameModePlaying)M<GameModePlaying>();
        gm.error = (GameModeError)M<GameModeError>();
        gm.confirmModal = confirm;
        gm.sfx = sfx;
        gm.cam = new GameCamera { brain = brain, unityCam = unityCam };
        gm.music = new Music { trackJSON = Resources.Load<TextAsset>("Music/tracks") };
        // Takes at most the first three clips that LoadAll returns from "Music", or fewer if the
        // folder holds fewer.
        gm.deerTalk = new DeerTalk { letterSounds = Resources.LoadAll<AudioClip>("Music").Take(3).ToArray() };
        gm.stickerSheets = new StickerSheets { prefabs = Rooms.Sheets };
        var flock = Obj("AirplaneFlock", r);
        gm.airplanes = new AirplaneFlock { airplaneParticles = flock.AddComponent<ParticleSystem>() };
        Fill(flock.AddComponent<MouseParticleInteractor>(), flock.transform);
        Fill(gm, gmGo.transform);
        Button("Demo.resetDemoButton", gm.demo.resetDemoGroup.transform, gm.OnRestartDemo);
        // The ten virtual cameras are gathered so they can be laid out in one row.
        var cams = new[] { gm.cam.room, gm.cam.writing, gm.cam.deer, gm.cam.deerWriting, gm.cam.windowFocus, gm.cam.titleFocus,
            gm.cam.deskCloseup, gm.cam.rightSide, gm.cam.decorate, gm.cam.player };
        // x runs from i - 5, giving -5 for room (i = 0) up to 4 for player (i = 9), all at height
        // 1.5 and z = -6, so no two cameras share a position.
        for (int i = 0; i < cams.Length; i++) cams[i].transform.position = new Vector3(i - 5f, 1.5f, -6f);

        // Runs after gm.cam has been set, because RotateCamera takes the room camera's GameObject
        // from it.
        Effects(r, gm);
        root.SetActive(true);
    }

    // The scene's effect scripts (JOBS.md J24) on their objects.
    static void Effects(Transform r, GameManager gm)
    {
        var glitter = Obj("Glitter", r);
        glitter.AddComponent<ParticleSystem>();
        glitter.AddComponent<GlitterParticleRegister>();
        Obj("AudioSpectrum", r).AddComponent<AudioSpectrum>();
        var beat = Obj("BeatParticles", r);
        beat.AddComponent<ParticleSystem>();
        var sync = beat.AddComponent<AudioSyncScaleParticle>();
        // AudioSyncer calls OnBeat when AudioSpectrum.spectrumValue crosses 0.5 in either
        // direction and more than 0.15 s have passed since the last beat. For example, a rise from
        // 0.4 to 0.6 counts only if the timer is already above 0.15. beatScale, restScale,
        // timeToBeat and restSmoothTime are read by AudioSyncScaleParticle itself.
        sync.beatScale = 1.5f; sync.restScale = 1f; sync.bias = 0.5f; sync.timeStep = 0.15f; sync.timeToBeat = 0.05f; sync.restSmoothTime = 2f;
        // The order of this list is the order that BackgroundTextureChanger receives.
        var sheet = Resources.LoadAll<Sprite>("Stickers/Bedroom").ToList();
        var bg = Obj("Background", r);
        // Indexing the first sprite throws ArgumentOutOfRangeException when the "Stickers/Bedroom"
        // folder yields no sprites.
        bg.AddComponent<SpriteRenderer>().sprite = sheet[0];
        var btc = bg.AddComponent<BackgroundTextureChanger>();
        btc.textures = sheet; btc.bufferTime = 10f;
        var pt = Obj("ParticleTextures", r);
        pt.AddComponent<ParticleSystem>();
        var ptc = pt.AddComponent<ParticleTextureChanger>();
        // Each name becomes a path under "Export/style/". Resources.Load gives null for any
        // texture that is not found, and that null is kept in the list.
        ptc.textures = new[] { "background", "KindWordsPoster", "LetterBackground" }.Select(n => Resources.Load<Texture2D>("Export/style/" + n)).ToList();
        ptc.bufferTime = 10f;
        var water = Obj("EmissionScroll", r);
        water.AddComponent<SpriteRenderer>();
        water.AddComponent<EmissionScroll>();
        var orbit = Obj("RotateCamera", r).AddComponent<RotateCamera>();
        // Receives the room camera's GameObject rather than its component.
        orbit.virtualCamera = gm.cam.room.gameObject;
        Fill(orbit, orbit.transform);
        Obj("FPS", r).AddComponent<FPS>();
        Obj("SaveScreenshot", r).AddComponent<SaveScreenshot>();
        Obj("SaveVideo", r).AddComponent<SaveVideo>();
        var quotes = Obj("GameModeQuoteTrailer", r).AddComponent<GameModeQuoteTrailer>();
        Fill(quotes, quotes.transform);
    }

    // The listeners the scene holds: every public handler no line of src/ wires itself.
    static void Wire(GameModeManager modes, GameManager gm)
    {
        // Typed form of the lookup in BuildMain. It casts to T, so callers get each mode's own
        // fields, and it throws the same way when a type is missing.
        T M<T>() where T : GameModeBase => (T)modes.modeRefs.First(m => m is T);

        var title = M<GameModeTitle>();
        title.startButton.onClick.AddPersistentListener(title.OnStart);
        title.creditsButton.onClick.AddPersistentListener(title.OnCredits);
        title.optionsButton.onClick.AddPersistentListener(title.OnOptions);
        title.noticeButton.onClick.AddPersistentListener(title.OnNotice);
        title.helpButton.onClick.AddPersistentListener(title.OnHelp);
        title.quitButton.onClick.AddPersistentListener(title.OnQuit);

        var room = M<GameModeRoom>();
        // Each room button gets a caption text child that starts hidden and is handed to an
        // EnlargeButton as its textObject.
        foreach (var (b, caption) in new[] { (room.viewRequestsButton, "Read requests"), (room.makeRequestsButton, "Make a request"),
            (room.inboxButton, "Mailbox"), (room.airplaneButton, "Paper airplane"), (room.decorateButton, "Decorate"), (room.moreButton, "More") })
        {
            var text = Text(b.name + ".caption", b.transform, caption).gameObject;
            text.SetActive(false);
            b.gameObject.AddComponent<EnlargeButton>().textObject = text;
        }

        M<GameModeInitialize>().connectingMessage.text = "Connecting to the post office...";
        Text("GameModeNewLetters.message", M<GameModeNewLetters>().overlayCanvasGroup.transform, "New letters have arrived! Click to read them.");

        var options = M<GameModeOptions>();
        Button("GameModeOptions.saveFilesButton", options.canvas.transform, options.OnManageSaveFiles);

        // Both inbox modes share the handlers declared on GameModeInboxBase, so one loop wires the
        // same set of buttons on each.
        foreach (var inbox in new GameModeInboxBase[] { M<GameModeInboxSortedByResponses>(), M<GameModeFullHistory>() })
        {
            inbox.nextLetter.onClick.AddPersistentListener(inbox.OnNextLetter);
            inbox.previousLetter.onClick.AddPersistentListener(inbox.OnPreviousLetter);
            Button(inbox.GetType().Name + ".openButton", inbox.openButtonCanvasGroup.transform, inbox.OnOpen);
            inbox.thanks.onClick.AddPersistentListener(inbox.OnSayThanks);
            inbox.deleteButton.onClick.AddPersistentListener(inbox.OnDelete);
            // retireResponseButton is a bare GameObject here, so it receives a RectTransform first
            // and then the Button whose click calls OnRetireResponse.
            inbox.retireResponseButton.AddComponent<RectTransform>();
            inbox.retireResponseButton.AddComponent<Button>().onClick.AddPersistentListener(inbox.OnRetireResponse);
        }
        // The sort buttons differ between the two inboxes: this inbox switches to sorting by
        // requests and the history switches to sorting by responses.
        var inboxNew = M<GameModeInboxSortedByResponses>();
        inboxNew.sortByRequests.onClick.AddPersistentListener(inboxNew.OnSortByRequests);
        var history = M<GameModeFullHistory>();
        history.nextRequest.onClick.AddPersistentListener(history.OnNextRequest);
        history.previousRequest.onClick.AddPersistentListener(history.OnPreviousRequest);
        history.sortByResponses.onClick.AddPersistentListener(history.OnSortByResponses);

        var view = M<GameModeViewRequests>();
        view.reply.onClick.AddPersistentListener(view.OnRequestSelected);
        view.next.onClick.AddPersistentListener(view.OnNext);
        view.previous.onClick.AddPersistentListener(view.OnPrevious);

        var compose = M<GameModeComposeLetter>();
        compose.addStickerText.text = "Add a sticker";
        // The letter input allows 14 lines, while the request and paper airplane inputs below
        // allow 7.
        compose.input.inputField.lineLimit = 14;
        var request = M<GameModeMakeRequest>();
        request.input.inputField.lineLimit = 7;
        request.pastButton.onClick.AddPersistentListener(request.OnPast);
        Button("GameModeMakeRequest.helpButton", request.topCanvasGroup.transform, request.OnHelp);
        var airplane = M<GameModeCreateAirplane>();
        airplane.input.inputField.lineLimit = 7;
        Button("GameModeCreateAirplane.helpButton", airplane.topCanvasGroup.transform, airplane.OnHelp);
        var viewAirplane = M<GameModeViewAirplane>();
        Button("GameModeViewAirplane.backingArea", viewAirplane.topCanvasGroup.transform, viewAirplane.OnBackingAreaButton);
        Button("GameModeViewAirplane.reportButton", viewAirplane.topCanvasGroup.transform, viewAirplane.OnReport);

        var modal = M<GameModeReport>().labelModal;
        // The toggle and its empty label are built inside the modal's buttonPrefab.
        var labelToggle = Add<Toggle>("ReportLabelModal.labelToggle", modal.buttonPrefab.transform);
        labelToggle.gameObject.AddComponent<RectTransform>();
        Text("ReportLabelModal.label", labelToggle.transform, "");
        Button("ReportLabelModal.okButton", modal.topCanvasGroup.transform, modal.OnAffirmative);
        Button("ReportLabelModal.cancelButton", modal.topCanvasGroup.transform, modal.OnCancel);

        var picker = M<GameModeSelectStickerForLetter>();
        picker.noneButton.onClick.AddPersistentListener(picker.OnSelectNone);
        picker.nextSheetButton.onClick.AddPersistentListener(picker.OnNext);
        picker.previousSheetButton.onClick.AddPersistentListener(picker.OnPrevious);

        var decorate = M<GameModeRoomDecorate>();
        // The toggle's new bool value is discarded; every change calls OnToggleObject.
        decorate.detailsToggle.onValueChanged.AddPersistentListener(on => decorate.OnToggleObject());
        decorate.next.onClick.AddPersistentListener(decorate.OnNextRoom);
        decorate.previous.onClick.AddPersistentListener(decorate.OnPreviousRoom);

        var music = M<GameModeMusicControls>();
        music.musicVolumeSlider.onValueChanged.AddPersistentListener(music.SetMusicVolume);
        music.sfxVolumeSlider.onValueChanged.AddPersistentListener(music.SetSFXVolume);
        // Mute and unmute are two separate buttons that call the same method with true and false.
        music.muteButton.onClick.AddPersistentListener(() => music.ToggleMute(true));
        music.unmuteButton.onClick.AddPersistentListener(() => music.ToggleMute(false));
        // This listener is added on the card prefab itself, not on any card instance.
        music.cardPrefab.includeInPlaylistToggle.onValueChanged.AddPersistentListener(music.cardPrefab.OnIncludeInPlaylistToggle);

        var help = M<GameModeHelp>();
        foreach (var panel in new[] { help.resources, help.privacy, help.howToWriteRequests, help.howToWriteLetters, help.gameSupport })
        {
            // Takes the part of the name after the first dot. A panel named "GameModeHelp.privacy"
            // gives "privacy", a tab button "GameModeHelp.privacyTab" and a text labelled
            // "privacy". A name with no dot throws IndexOutOfRangeException.
            var name = panel.name.Split('.')[1];
            // Since C# 5 the foreach variable is fresh on each pass, so each tab's lambda focuses
            // its own panel.
            Button("GameModeHelp." + name + "Tab", help.topCanvasGroup.transform, () => help.ChangeFocus(panel));
            // Placed first among the panel's children, so in UI draw order it is drawn behind
            // later siblings.
            Text(panel.name + ".text", panel.transform, name).transform.SetAsFirstSibling();
        }
        help.sendButton.onClick.AddPersistentListener(help.OnSendFeedback);
        help.thanksDismiss.onClick.AddPersistentListener(help.OnFeedbackDismiss);

        var sticker = M<GameModeNewSticker>();
        Button("GameModeNewSticker.backButton", sticker.topCanvasGroup.transform, sticker.OnBack);

        var saves = M<GameModeManageSaveFiles>();
        Button("GameModeManageSaveFiles.resetButton", saves.topCanvasGroup.transform, saves.OnReset);
        Button("GameModeManageSaveFiles.backButton", saves.topCanvasGroup.transform, saves.OnBack);
        saves.saveWidgetPrefab.loadButton.onClick.AddPersistentListener(saves.saveWidgetPrefab.OnLoad);
        saves.saveWidgetPrefab.viewButton.onClick.AddPersistentListener(saves.saveWidgetPrefab.OnView);
        Text("LocalSaveWidget.inUseText", saves.saveWidgetPrefab.inUseMessage.transform, "In use");
        Text("LocalSaveWidget.modifiedText", saves.saveWidgetPrefab.modifiedMessage.transform, "In use, modified since loaded");

        // Every screen saver mode found in modeRefs gets the same slider ranges. For example,
        // seconds to view an airplane run from 5 to 120.
        foreach (var saver in modes.modeRefs.OfType<GameModeScreenSaverBase>())
        {
            Range(saver.secondsToViewAirplaneSlider, 5f, 120f);
            Range(saver.secondsToBetweenAirplanesSlider, 3f, 120f);
            Range(saver.fontSizeSlider, 0f, 100f);
        }
        var logos = M<GameModeLogos>();
        var typer = logos.topCanvasGroup.gameObject.AddComponent<TextTyper>();
        typer.tmp = Text("GameModeLogos.text", logos.topCanvasGroup.transform, "Zalvetro presents|.|.|. a game about writing kind letters");
    }

    /// <summary>
    /// Sets only the bounds. The slider's current value is not set here.
    /// </summary>
    static void Range(Slider s, float min, float max) { s.minValue = min; s.maxValue = max; }
}
