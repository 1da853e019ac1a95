/*
 * Acts as the scene's central hub. It publishes itself as a static instance, builds the mailman
 * and the module manager, registers each subsystem module, and then drives all the modules and the
 * game mode manager through Unity's lifecycle. In every per-frame phase the modules run first and
 * the current game mode second. Start begins the mode flow only after the modules have started, so
 * modes can rely on them.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using KindWords;
using SoldeLia;

public class GameManager : MonoBehaviour
{
    public enum STATES { NONE, INITIALIZING, PLAYING, PAUSED, GAME_OVER }

    public static GameManager instance;

    public GameSettings settings;
    public Demo demo;
    public Stringy stringy;
    public GameModeManager modes;
    public GameModePlaying playing;
    public GameModeError error;
    public ConfirmModal confirmModal;
    public GameCamera cam;
    public ModuleManager modules;
    public SFX sfx;

    public Mailman mailman;
    public SteamIntegration steam;
    public RoomIndex roomIndex;
    public StickerIndex stickerIndex;
    public RoomDisplay roomDisplay;
    public StickerSheets stickerSheets;
    public DeerTalk deerTalk;
    public Saves saves;
    public CanvasGroupFader canvasGroupFader;
    public Music music;
    public AnnouncementQueue announcements;

    public PowerTools powerTools;

    public AirplaneFlock airplanes;

    void Awake()
    {
        Application.targetFrameRate = 60;

        // This is set before any module is built or awakened, so code reached from here on can
        // already use GameManager.instance.
        instance = this;

        mailman = new Mailman(this);
        modules = new ModuleManager();
        modules.Add(demo);
        modules.Add(steam);
        modules.Add(saves);
        modules.Add(cam);
        modules.Add(stickerIndex);
        modules.Add(roomIndex);
        modules.Add(roomDisplay);
        modules.Add(stickerSheets);
        modules.Add(deerTalk);
        modules.Add(powerTools);
        modules.Add(music);
        modules.Add(airplanes);
        modules.Add(announcements);

        // The fader is created in code rather than assigned in the inspector, and it is registered
        // last.
        canvasGroupFader = new CanvasGroupFader();
        modules.Add( canvasGroupFader );

        modules.Awake();
    }

    void Start()
    {
        modules.Start();
        modes.Initialize();
    }

    void Update()
    {
        modules.Update();
        modes.DoUpdate();
    }

    void FixedUpdate()
    {
        modules.FixedUpdate();
        modes.DoFixedUpdate();
    }

    void LateUpdate()
    {
        modules.LateUpdate();
        modes.DoLateUpdate();
    }

    /// <summary>
    /// Forwards to whichever mode is current; the base mode only logs the event.
    /// </summary>
    void OnNewLettersArrived()
    {
        modes.current.OnNewLettersArrived();
    }

    public void OnRestartDemo()
    {
        demo.RestartDemo();
    }

	void OnDestroy()
	{
        modules.OnDestroy();
	}
}
