// Stands in for the engine's scene files: creates objects and fills a script's serialized fields as a saved scene holds them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Cinemachine;
using UnityEngine.Rendering.PostProcessing;
using KindWords;
using Object = UnityEngine.Object;

public static class Builder
{
    /// <summary>
    /// The game assembly limits which types get filled and which base types Fields walks. The
    /// engine assembly decides which component types Creatable lets a field receive.
    /// </summary>
    static readonly Assembly game = typeof(GameManager).Assembly, engine = typeof(GameObject).Assembly;

    // Game scripts that are widgets of another script (the rest of the game's scripts are placed by the scenes).
    static readonly HashSet<Type> widgets = new HashSet<Type> { typeof(ContentPile), typeof(LetterRequestCard), typeof(LetterDisplay),
        typeof(MusicCard), typeof(SettingWidgetHeader), typeof(SettingWidgetBool), typeof(SettingWidgetString), typeof(LocalSaveWidget),
        typeof(ReportLabelModal) };

    // "Declarer.group: members": the members are children of the group's object, so hiding the group hides them.
    static readonly string[] groups = {
        "HardwareInspector.canvasGroup: errorSpecsMessage playButton quitButton",
        "GameModeTitle.buttonsGroup: startButton creditsButton optionsButton quitButton noticeButton helpButton",
        "GameModeRoom.moreGroup: notificationsButton exportButton optionsButton screensaverButton",
        "GameModeCredits.canvas: backButton twitterButton discordButton",
        "GameModeOptions.canvas: sfxSlider musicSlider loginButton resetButton resetConfirmButton backButton fullscreenToggle mountPoint",
        "GameModeScreenSaverSelector.canvas: backButton roomButton stickersButton twinklesButton",
        "GameModeInitialize.connectingMessageParent: connectingMessage",
        "GameModeFirstTime.messagePanel: textBox advanceButton",
        "GameModeDeerOverlay.messagePanel: textBox advanceButton",
        "DeerTalk.submitNameGroup: nameInputField submitNameButton",
        "DeerTalk.letterGroup: letterInputField",
        "DeerTalk.letterButtonGroup: submitLetterButton",
        "GameModeViewRequests.canvasGroupControls: requestButtonsParent reply next previous reportButton",
        "GameModeRoomDecorate.detailsPanel: detailsObjectName detailsBlurb detailsToggle",
        "GameModeNewSticker.detailsPanel: detailsObjectName detailsBlurb stickerImage",
        "GameModeHelp.gameSupport: feedbackInput sendButton",
        "GameModeSelectStickerForLetter.background: noneButton nextSheetButton previousSheetButton pile",
        "GameModeHelp.feedbackThanks: thanksDismiss",
        "GameModeScreenSaverBase.controlsCanvasGroup: backButton reportButton interruptForNotificationsToggle showAirplanesToggle " +
            "secondsToViewAirplaneSlider secondsToViewAirplaneSliderValue secondsToBetweenAirplanesSlider " +
            "secondsToBetweenAirplanesSliderValue fontSizeSlider fontSizeSliderValue",
        "ConfirmModal.topCanvasGroup: message affirmativeButton negativeButton",
        "ConfirmModal.affirmativeButton: affirmativeLabel",
        "ConfirmModal.negativeButton: negativeLabel",
        "ReportLabelModal.topCanvasGroup: buttonsParent",
        "LetterDisplay.page: body signature sticker",
        "LetterDisplay.envelope: envelopeTo envelopeFrom",
        "LetterRequestCard.canvasGroup: body requestor",
        "SettingWidgetBool.toggle: description",
        "SettingWidgetString.input: description",
    };
    /// <summary>
    /// Each "Declarer.group: members" entry becomes one key per member, pointing at the group's
    /// field name. For example, "DeerTalk.letterGroup: letterInputField" yields
    /// "DeerTalk.letterInputField" → "letterGroup". ToDictionary throws if the same Declarer.member
    /// appears in two entries. Nesting works, as with ConfirmModal's buttons and their labels.
    /// </summary>
    static readonly Dictionary<string, string> groupOf = groups.SelectMany(g =>
    {
        // p[1] keeps the space after the colon, so the member split drops empty entries.
        var p = g.Split(':');
        // Only the declarer's name goes into the key. Place later looks the group up by name among
        // the owner's own fields.
        var owner = p[0].Split('.')[0];
        return p[1].Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(m => (owner + "." + m, p[0].Split('.')[1]));
    }).ToDictionary(x => x.Item1, x => x.Item2);

    // Canvas groups a scene saves at alpha 0 (shown by the code when needed).
    static readonly HashSet<string> hidden = Split("GameModeRoom.moreGroup GameModeFirstTime.messagePanel GameModeDeerOverlay.messagePanel " +
        "DeerTalk.submitNameGroup DeerTalk.letterGroup DeerTalk.letterButtonGroup GameModeInboxBase.loadingOverlay " +
        "GameModeViewRequests.loadingOverlay GameModeViewRequests.canvasGroupControls GameModeSelectStickerForLetter.background " +
        "GameModeNewLetters.overlayCanvasGroup ConfirmModal.topCanvasGroup ReportLabelModal.topCanvasGroup Demo.resetDemoGroup " +
        "HardwareInspector.canvasGroup GameModeHelp.feedbackThanks");
    // Objects a scene saves inactive: shown by the code, or unused by it.
    static readonly HashSet<string> inactive = Split("GameModeInitialize.connectingMessageParent GameModeOptions.sfxSlider " +
        "GameModeOptions.musicSlider GameModeOptions.loginButton GameModeOptions.resetConfirmButton GameModeOptions.fullscreenToggle " +
        "GameModeInboxSortedByResponses.nextRequest GameModeInboxSortedByResponses.previousRequest");
    // Fields the code sets itself at run time.
    static readonly HashSet<string> runtime = Split("ContentPile.nextButton ContentPile.previousButton StickerSheet.reportToWhenClicked");
    static HashSet<string> Split(string s) => new HashSet<string>(s.Split(' '));

    // Templates the code instantiates live under an inactive holder of the scene.
    public static Transform prefabs;

    /// <summary>
    /// SetParent with worldPositionStays false keeps the new object's local values as created. A
    /// null parent leaves it at the scene root.
    /// </summary>
    public static GameObject Obj(string name, Transform parent)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>
    /// Every call makes a fresh object holding only this component.
    /// </summary>
    public static T Add<T>(string name, Transform parent) where T : Component => Obj(name, parent).AddComponent<T>();

    public static TextMeshProUGUI Text(string name, Transform parent, string text)
    {
        var t = Add<TextMeshProUGUI>(name, parent);
        t.text = text;
        return t;
    }

    /// <summary>
    /// Make gives the button a RectTransform and an Image as its target graphic. A null onClick
    /// leaves the button with no listener.
    /// </summary>
    public static Button Button(string name, Transform parent, UnityAction onClick)
    {
        var b = (Button)Make(typeof(Button), name, parent);
        if (onClick != null) b.onClick.AddPersistentListener(onClick);
        return b;
    }

    /// <summary>
    /// Creates one object for a field of type t. For GameObject and Transform fields it returns the
    /// object or its transform. Abstract or base UI types are swapped for a concrete type that
    /// AddComponent can add.
    /// </summary>
    static Object Make(Type t, string name, Transform parent)
    {
        var go = Obj(name, parent);
        if (t == typeof(GameObject)) return go;
        if (t == typeof(Transform)) return go.transform;
        if (t == typeof(TMP_Text)) t = typeof(TextMeshProUGUI);
        if (t == typeof(Graphic)) t = typeof(Image);
        if (t == typeof(Renderer)) t = typeof(SpriteRenderer);
        // UI graphics and selectables get a RectTransform before the component itself is added.
        if (typeof(Graphic).IsAssignableFrom(t) || typeof(Selectable).IsAssignableFrom(t)) go.AddComponent<RectTransform>();
        var c = go.AddComponent(t);
        // Every selectable except input fields gets an Image on the same object as its target
        // graphic.
        if (c is Selectable s && !(c is InputFieldBase)) s.targetGraphic = go.AddComponent<Image>();
        // The input's text component is a child named after the field plus ".text". Player.Visible
        // treats it as the input's content, not as a caption.
        if (c is TMP_InputField f) f.textComponent = Add<TextMeshProUGUI>(name + ".text", go.transform);
        // Game scripts are filled in turn, with their widgets placed under their own object.
        if (t.Assembly == game) Fill(c, go.transform);
        return c;
    }

    /// <summary>
    /// A GameObject is always creatable. A component from the engine assembly is creatable unless
    /// it is CinemachineBrain or PostProcessVolume. Any other component only if it is listed in
    /// widgets.
    /// </summary>
    static bool Creatable(Type t) =>
        t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t) &&
        (t.Assembly == engine ? t != typeof(CinemachineBrain) && t != typeof(PostProcessVolume) : widgets.Contains(t));

    /// <summary>
    /// Walks from t up through its base types while they are in the game assembly. The derived
    /// type's fields come first. DeclaredOnly lists each field once. A field counts when it is
    /// public or [SerializeField], and not [NonSerialized] or readonly.
    /// </summary>
    static IEnumerable<FieldInfo> Fields(Type t)
    {
        var seen = new List<FieldInfo>();
        for (; t != null && t.Assembly == game; t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly) seen.Add(f);
        return seen;
    }

    // Fills the null serialized fields of a script (or of a [Serializable] part of it) as the scene saves them:
    // widgets become children named Owner.field under `under`, null arrays and lists become empty ones.
    public static void Fill(object owner, Transform under, string ownerName = null, bool top = true)
    {
        var type = owner.GetType();
        // With no name given, widgets are named after the script's type, as in
        // "GameOptions.backButton" for a field backButton.
        ownerName ??= type.Name;
        Transform Place(FieldInfo f)
        {
            // Templates go under the inactive prefabs holder when one is set, whatever group they
            // are listed in.
            if (f.Name.EndsWith("Prefab") && prefabs != null) return prefabs;
            var parent = under;
            if (groupOf.TryGetValue(f.DeclaringType.Name + "." + f.Name, out var g))
            {
                // First throws if the owner's type has no field with the group's name. Building
                // the group first lets members placed before it still land under it. When the
                // group is already set, Build returns without change.
                var gf = Fields(type).First(x => x.Name == g);
                Build(gf);
                // If the group field stays null or destroyed, the member falls back to `under`.
                parent = (gf.GetValue(owner) as GameObject)?.transform ?? (gf.GetValue(owner) as Component)?.transform ?? under;
            }
            return parent;
        }
        void Build(FieldInfo f)
        {
            var ft = f.FieldType;
            var v = f.GetValue(owner);
            string key = f.DeclaringType.Name + "." + f.Name;
            // Fields the code sets at run time are left as they are, even when null.
            if (runtime.Contains(key)) return;
            // A null array or List<> becomes an empty one, so code that loops over it finds zero
            // items.
            if (v == null && (ft.IsArray || ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)))
                f.SetValue(owner, ft.IsArray ? Array.CreateInstance(ft.GetElementType(), 0) : Activator.CreateInstance(ft));
            else if (typeof(Object).IsAssignableFrom(ft))
            {
                // The cast to Object makes the engine's own null test apply, so a destroyed object
                // is replaced like a null one.
                if (v as Object != null || !Creatable(ft)) return;
                var o = Make(ft, ownerName + "." + f.Name, Place(f));
                f.SetValue(owner, o);
                // The hidden and inactive lists apply only to objects created here. A field that
                // was already set keeps its own alpha and active state.
                if (o is CanvasGroup cg && hidden.Contains(key)) cg.alpha = 0f;
                if (inactive.Contains(key)) (o as GameObject ?? ((Component)o).gameObject).SetActive(false);
            }
            else if (top && ft.IsClass && ft.IsDefined(typeof(SerializableAttribute), false) && ft.Assembly == game)
            {
                // Parts are filled only one level deep, because the recursive call passes top
                // false. A part with no parameterless constructor stays null.
                if (v == null && ft.GetConstructor(Type.EmptyTypes) != null) f.SetValue(owner, v = Activator.CreateInstance(ft));
                // Widgets of a ModuleBase part are named after the part's type, others as
                // Owner.field. All of them sit under the same `under` as the owner's widgets.
                if (v != null) Fill(v, under, v is ModuleBase ? ft.Name : ownerName + "." + f.Name, false);
            }
        }
        foreach (var f in Fields(type)) Build(f);
    }

    // A mode: its object under the manager, the top canvas group first, every widget under that group.
    public static GameModeBase Mode(Type t, Transform parent, GameManager gm)
    {
        // gm is set before Fill, and before any filled widget is added.
        var mode = (GameModeBase)Obj(t.Name, parent).AddComponent(t);
        mode.gm = gm;
        // The sticker picker and the connect mode never fade a top group in (their GainFocus skips the base): the picker's
        // widgets sit in its background group, the connect mode's message under its own parent.
        if (t != typeof(GameModeSelectStickerForLetter) && t != typeof(GameModeInitialize)) mode.topCanvasGroup = Add<CanvasGroup>(t.Name + ".topCanvasGroup", mode.transform);
        // The top canvas group exists before Fill runs, so Build finds that field already set.
        // Every other widget, apart from templates and grouped members, goes under the top group.
        // For the two excluded modes they go directly under the mode's object.
        Fill(mode, mode.topCanvasGroup != null ? mode.topCanvasGroup.transform : mode.transform);
        return mode;
    }
}
