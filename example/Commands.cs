// Stands in for the player at the screen, mouse and keyboard: runs frames and the typed commands against the live scene.
using System;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Drives the engine one frame at a time and answers each command with the text a player would
/// read.
/// </summary>
public class Player
{
    public const float FrameTime = 1f / 60f;
    // A frame's length: the engine paces frames to Application.targetFrameRate when the game sets one.
    static float Step => Application.targetFrameRate > 0 ? 1f / Application.targetFrameRate : FrameTime;
    // True: frames keep to about 60 a second of real time (the program). False: as fast as they run (tests).
    public bool realTime;
    /// <summary>
    /// clock measures real time. played sums the game time stepped by Frame. Comparing them paces
    /// real-time play.
    /// </summary>
    readonly Stopwatch clock = Stopwatch.StartNew();
    double played;
    /// <summary>
    /// lastMode and lastScene make Frame log a mode or scene only when it changes.
    /// </summary>
    string lastMode = "";
    Scene lastScene;

    /// <summary>
    /// EngineHost's quit flag and focus are static, so they are reset here. A new player then
    /// doesn't inherit them from an earlier session in the same process.
    /// </summary>
    public Player(bool realTime = false) { this.realTime = realTime; EngineHost.quitRequested = false; EngineHost.focused = null; }

    // A session as the start begins it: the play folder (working folder, serverlist.json pointing at 127.0.0.1:port,
    // persistentDataPath under it), Windows Explorer's stand-in on the PATH, the scenes registered, scene 0 (or `scene`) loaded and started.
    public static Player Start(string playFolder, int port, string scene = null, bool realTime = false)
    {
        Program.PreparePlayFolder(playFolder, port);
        string explorer = System.IO.Path.Combine(AppContext.BaseDirectory, "Explorer"), path = Environment.GetEnvironmentVariable("PATH");
        // The prefix is added only when missing, so starting several sessions in one process
        // doesn't lengthen PATH each time.
        if (!path.StartsWith(explorer)) Environment.SetEnvironmentVariable("PATH", explorer + System.IO.Path.PathSeparator + path);
        Scenes.Register();
        if (scene != null) SceneManager.LoadScene(scene); else SceneManager.LoadScene(0);
        var p = new Player(realTime);
        // Two frames let the loaded scene start before the first command is run.
        p.RunFrames(2);
        return p;
    }

    /// <summary>
    /// The explicit test uses the engine's null check, so a destroyed manager becomes a real null
    /// and the ?. chains below stop on it.
    /// </summary>
    public static GameManager Game => GameManager.instance != null ? GameManager.instance : null;
    public static GameModeBase Mode => Game?.modes?.current;

    public void Frame()
    {
        // The step is read once, so the frame and the played time agree even if the game changes
        // its frame rate during the frame.
        float step = Step;
        EngineHost.Frame(step);
        played += step;
        var scene = SceneManager.GetActiveScene();
        if (!scene.Equals(lastScene))
        {
            // A scene just built starts (Start, first Update) before anyone sees it.
            EngineHost.log("[scene] " + (lastScene = scene).name);
            // This extra frame is not added to played, so real-time pacing ignores it.
            EngineHost.Frame(FrameTime);
        }
        string mode = Mode != null ? ModeLine() : "";
        // lastMode is updated even when the mode becomes "", so returning to the same mode later
        // is logged again.
        if (mode != lastMode && (lastMode = mode) != "") EngineHost.log("[mode] " + mode);
        if (realTime)
        {
            // Example: played 1.0 s against 980 ms of clock sleeps 20 ms. Being 600 ms behind
            // resets played to the clock instead of running frames fast to catch up.
            long ahead = (long)(played * 1000) - clock.ElapsedMilliseconds;
            if (ahead > 0) Thread.Sleep((int)ahead);
            else if (ahead < -500) played = clock.ElapsedMilliseconds / 1000.0;
        }
    }

    public void RunFrames(int n) { for (int i = 0; i < n && !EngineHost.quitRequested; i++) Frame(); }
    /// <summary>
    /// Example: 0.5 s at 60 frames a second runs 30 frames, or 15 when the game targets 30. Zero or
    /// negative seconds run none.
    /// </summary>
    public void RunSeconds(float seconds) => RunFrames((int)Math.Ceiling(seconds / Step));

    static string ModeLine()
    {
        // Only called when Mode is non-null, which implies Game and its modes are set.
        var stack = Game.modes.gameModeStack.Select(m => m.GetType().Name);
        return Mode.GetType().Name + (stack.Any() ? " (stack: " + string.Join(", ", stack) + ")" : "");
    }

    // ---- what the player sees ----
    // kind: text, button, toggle, slider, input; text: a text's or input's content; caption: the text inside a widget.
    public class Seen { public GameObject go; public string label, kind, text, caption; public Component widget; }

    /// <summary>
    /// An object counts as seen when it is active, when neither it nor any ancestor has a
    /// CanvasGroup at alpha 0 or below, and when, inside a ContentPile, it belongs to the card at
    /// cardIndex. Interactability doesn't affect visibility.
    /// </summary>
    static bool Shown(GameObject g)
    {
        if (!g.activeInHierarchy) return false;
        for (var t = g.transform; t != null; t = t.parent)
        {
            var cg = t.GetComponent<CanvasGroup>();
            if (cg != null && cg.alpha <= 0f) return false;
            var pile = t.parent?.GetComponent<ContentPile>();
            if (pile != null && pile.cards.Contains(t.gameObject) && pile.cards.IndexOf(t.gameObject) != pile.cardIndex) return false;
        }
        return true;
    }

    // Its name, after the names of the copies (cards, rows) it sits in, so each label is unique.
    public static string Label(GameObject g)
    {
        // Keeps the object's own name, clone names with "(Clone)" (7 characters) replaced by their
        // sibling index, and all-digit names. Other ancestors are skipped. Example: "Card.body"
        // inside the third clone of "Card" gives "Card[2]/Card.body".
        var parts = new List<string>();
        for (var t = g.transform; t != null; t = t.parent)
        {
            string n = t.name;
            bool copy = n.EndsWith("(Clone)"), card = n.Length > 0 && n.All(char.IsDigit);
            if (copy) n = n.Substring(0, n.Length - 7) + "[" + t.GetSiblingIndex() + "]";
            if (t == g.transform || copy || card) parts.Insert(0, n);
        }
        return string.Join("/", parts);
    }

    /// <summary>
    /// Lists each enabled widget component of every shown object. Texts that serve as an input's
    /// content or a widget's caption are removed at the end, not skipped on the way, because a text
    /// may come up before the widget that claims it.
    /// </summary>
    public static List<Seen> Visible()
    {
        var list = new List<Seen>();
        var used = new HashSet<Component>();
        foreach (var g in EngineHost.AllObjects().Where(Shown).ToList())
            foreach (var c in g.GetComponents<Component>())
            {
                if (c is Behaviour b && !b.enabled) continue;
                var s = new Seen { go = g, label = Label(g), widget = c };
                switch (c)
                {
                    case Button btn:
                        // A button whose Image is disabled is not listed.
                        if (g.GetComponent<Image>() is Image img && !img.enabled) continue;
                        s.kind = "button"; break;
                    case Toggle tog: s.kind = "toggle"; break;
                    case Slider sl: s.kind = "slider"; break;
                    case InputFieldBase f:
                        s.kind = "input"; s.text = f.text;
                        // The input's own text component is claimed before its caption search, so
                        // the caption is never the typed text.
                        if (f is TMP_InputField tf && tf.textComponent != null) used.Add(tf.textComponent);
                        break;
                    case TMP_Text t: s.kind = "text"; s.text = t.text; break;
                    case Text t: s.kind = "text"; s.text = t.text; break;
                    default: continue;
                }
                if (s.kind is "button" or "toggle" or "input")
                {
                    // The caption is the first text on the widget's object or its children that no
                    // input or earlier widget has claimed.
                    var cap = c.GetComponentsInChildren<Component>().FirstOrDefault(x => (x is TMP_Text || x is Text) && !used.Contains(x));
                    if (cap != null) { used.Add(cap); s.caption = (cap as TMP_Text)?.text ?? ((Text)cap).text; }
                }
                list.Add(s);
            }
        // Texts with no content are dropped as well.
        list.RemoveAll(s => s.kind == "text" && (used.Contains(s.widget) || string.IsNullOrEmpty(s.text)));
        return list;
    }

    /// <summary>
    /// Prints one line per widget, as in `button GameModeTitle.startButton "Start"`, `toggle X
    /// [on]`, `slider X = 0.5 [0..1]` or `input X: "abc" (focused)`. After those come the GUI
    /// labels and the clickable scene objects. TrimEnd removes the final newline.
    /// </summary>
    public string Look()
    {
        var sb = new StringBuilder();
        sb.Append("scene " + SceneManager.GetActiveScene().name);
        if (Mode != null) sb.Append(" | mode " + ModeLine());
        sb.AppendLine();
        foreach (var s in Visible())
        {
            sb.Append(s.kind + " " + s.label + (string.IsNullOrEmpty(s.caption) ? "" : " \"" + s.caption + "\""));
            switch (s.widget)
            {
                case Toggle t: sb.Append(t.isOn ? " [on]" : " [off]"); break;
                case Slider sl: sb.Append(" = " + sl.value.ToString("0.##", CultureInfo.InvariantCulture) + " [" + sl.minValue + ".." + sl.maxValue + "]"); break;
                case InputFieldBase f: sb.Append(": \"" + f.text + "\"" + (EngineHost.focused == f ? " (focused)" : "")); break;
                // Toggles, sliders and inputs are caught by the cases above, so only other
                // selectables, such as buttons, are marked not interactable.
                case Selectable b when !b.IsInteractable(): sb.Append(" (not interactable)"); break;
            }
            if (s.kind == "text") sb.Append(": " + s.text);
            sb.AppendLine();
        }
        foreach (var l in EngineHost.guiLabels) sb.AppendLine("gui " + l);
        var clickable = Clickables().Select(g => g.name).ToList();
        if (clickable.Count > 0) sb.AppendLine("objects " + string.Join(", ", clickable));
        return sb.ToString().TrimEnd();
    }

    // Scene objects a click reaches: those that take OnMouseDown, and the airplane flock while it flies.
    public static List<GameObject> Clickables()
    {
        // Counts shown objects that have a MonoBehaviour with an instance OnMouseDown method.
        // GetMethod finds public ones up the type chain.
        var list = EngineHost.AllObjects().Where(g => Shown(g) && g.GetComponents<MonoBehaviour>().Any(m => m.GetType().GetMethod("OnMouseDown",
            System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic) != null)).ToList();
        var flock = Game?.airplanes?.airplaneParticles;
        // The flock counts only while its object is active and its emission is on.
        if (flock != null && flock.gameObject.activeInHierarchy && flock.emission.enabled) list.Add(flock.gameObject);
        return list;
    }

    // ---- hands ----
    static List<Seen> Match(IEnumerable<Seen> seen, string name)
    {
        // Rules run in order, and the first rule that matches anything wins, all ignoring case.
        // The order is: full label, last part after '/' or '.', exact caption, label contains,
        // caption contains. Example: "start" doesn't fit the last part "startButton" but fits a
        // caption "Start" exactly.
        var all = seen.ToList();
        foreach (Func<Seen, bool> rule in new Func<Seen, bool>[] {
            s => s.label.Equals(name, StringComparison.OrdinalIgnoreCase),
            s => s.label.Split('/', '.').Last().Equals(name, StringComparison.OrdinalIgnoreCase),
            s => s.caption != null && s.caption.Equals(name, StringComparison.OrdinalIgnoreCase),
            s => s.label.Contains(name, StringComparison.OrdinalIgnoreCase),
            s => s.caption != null && s.caption.Contains(name, StringComparison.OrdinalIgnoreCase) })
        {
            var m = all.Where(rule).ToList();
            if (m.Count > 0) return m;
        }
        return new List<Seen>();
    }

    void MouseClick(GameObject over, Action atRelease)
    {
        var es = EventSystem.current;
        es?.Hover(over);
        // x alternates between two values, so each click's mouse position differs from the last
        // click's.
        EngineHost.mousePosition = new Vector3(EngineHost.mousePosition.x == 960f ? 961f : 960f, 540f, 0f);
        EngineHost.MouseDown(0);
        Frame();
        EngineHost.MouseUp(0);
        es?.Release();
        // An exception thrown by the release handler is logged, so the command still finishes its
        // second frame.
        try { atRelease?.Invoke(); }
        catch (Exception e) { Debug.LogException(e); }
        Frame();
    }

    public string Click(string name)
    {
        // Only buttons, toggles and inputs can be clicked by name. Scene objects are tried only
        // when no widget matches.
        var m = Match(Visible().Where(s => s.kind is "button" or "toggle" or "input"), name);
        if (m.Count > 1) return "which one? " + string.Join(", ", m.Select(s => s.label));
        if (m.Count == 1)
        {
            var s = m[0];
            var sel = (Selectable)s.widget;
            if (!sel.IsInteractable()) return s.label + " is not interactable";
            MouseClick(s.go, () =>
            {
                // A button runs its onClick, a toggle flips, and an input field is selected, which
                // focuses it for typing.
                if (sel is Button b) b.onClick.Invoke();
                else if (sel is Toggle t) t.isOn = !t.isOn;
                else sel.Select();
            });
            return "clicked " + s.label;
        }
        var objs = Clickables();
        var hit = objs.Where(g => g.name == name).ToList();
        // An exact object name beats a partial one, and a partial match ignores case.
        if (hit.Count == 0) hit = objs.Where(g => g.name.Contains(name, StringComparison.OrdinalIgnoreCase)).ToList();
        if (hit.Count == 0) return "nothing called " + name + " is visible";
        if (hit.Count > 1) return "which one? " + string.Join(", ", hit.Select(g => g.name));
        // The mouse is pressed with nothing hovered, then OnMouseDown is sent. Objects with no
        // receiver are skipped silently.
        MouseClick(null, null);
        hit[0].SendMessage("OnMouseDown", SendMessageOptions.DontRequireReceiver);
        Frame();
        return "clicked " + hit[0].name;
    }

    public string Type(string text)
    {
        // The two characters backslash and n stand for a newline.
        text = text.Replace("\\n", "\n");
        foreach (char ch in text)
        {
            // Each character takes one frame, so "hello" runs 5 frames. inputString is set even
            // when no input field has focus.
            if (EngineHost.focused is InputFieldBase f) f.text += ch;
            EngineHost.inputString = ch.ToString();
            Frame();
        }
        return EngineHost.focused is InputFieldBase field ? "typed into " + Label(field.gameObject) : "typed (no input field has focus)";
    }

    public string Key(string name)
    {
        // Key names parse ignoring case, as in "return" for KeyCode.Return.
        if (!Enum.TryParse(name, true, out KeyCode key)) return "no key " + name;
        // Backspace removes the last character itself before the key goes down. An empty text is
        // left as it is.
        if (key == KeyCode.Backspace && EngineHost.focused is InputFieldBase f && f.text.Length > 0) f.text = f.text.Substring(0, f.text.Length - 1);
        EngineHost.KeyDown(key);
        Frame();
        EngineHost.KeyUp(key);
        Frame();
        return "pressed " + key;
    }

    public string Slide(string name, string value)
    {
        if (!float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float v)) return "not a number: " + value;
        var m = Match(Visible().Where(s => s.kind == "slider"), name);
        // Exactly one slider must match.
        if (m.Count != 1) return m.Count == 0 ? "no slider " + name : "which one? " + string.Join(", ", m.Select(s => s.label));
        var sl = (Slider)m[0].widget;
        // Errors from the slider's listeners are logged. The reply shows the value the slider
        // holds after one frame, which the slider keeps within its minimum and maximum.
        try { sl.value = v; } catch (Exception e) { Debug.LogException(e); }
        Frame();
        return m[0].label + " = " + sl.value.ToString(CultureInfo.InvariantCulture);
    }

    // Holds the left button while the mouse moves dx, dy pixels, about 20 a frame (axes Mouse X/Y: pixels a frame x 0.1), then lets go.
    public string Drag(float dx, float dy)
    {
        // Example: dx 100, dy -30 gives 5 frames, each moving 20, -6 pixels with axes 2, -0.6. A
        // zero drag still runs one frame.
        int n = Math.Max(1, (int)Math.Ceiling(Math.Max(Math.Abs(dx), Math.Abs(dy)) / 20f));
        EngineHost.MouseDown(0);
        for (int i = 0; i < n; i++)
        {
            EngineHost.mousePosition += new Vector3(dx / n, dy / n, 0f);
            EngineHost.SetAxis("Mouse X", dx / n * 0.1f);
            EngineHost.SetAxis("Mouse Y", dy / n * 0.1f);
            Frame();
        }
        // The axes are zeroed before the release, so the release frame reads no movement.
        EngineHost.SetAxis("Mouse X", 0f);
        EngineHost.SetAxis("Mouse Y", 0f);
        EngineHost.MouseUp(0);
        Frame();
        return "dragged " + dx.ToString(CultureInfo.InvariantCulture) + ", " + dy.ToString(CultureInfo.InvariantCulture);
    }

    // One command line: look, click NAME, type TEXT, key KEY, mouse, drag DX DY, slide NAME VALUE, wait SECONDS, quit.
    public string Do(string line)
    {
        line = line.Trim();
        int sp = line.IndexOf(' ');
        // The command is the first word, matched ignoring case. The argument is the rest with its
        // ends trimmed.
        string cmd = sp < 0 ? line : line.Substring(0, sp), arg = sp < 0 ? "" : line.Substring(sp + 1).Trim();
        switch (cmd.ToLowerInvariant())
        {
            case "": case "#": return "";
            case "look": return Look();
            case "click": return Click(arg);
            // Type keeps the text after the first space as written, so inner spacing is kept.
            case "type": return Type(sp < 0 ? "" : line.Substring(sp + 1));
            case "key": return Key(arg);
            case "mouse": MouseClick(null, null); return "clicked the mouse";
            case "drag":
                var d = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                return d.Length == 2 && float.TryParse(d[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float dx)
                    && float.TryParse(d[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float dy) ? Drag(dx, dy) : "drag DX DY";
            case "slide":
                int last = arg.LastIndexOf(' ');
                // The split is at the last space, so slider names may contain spaces.
                return last < 0 ? "slide NAME VALUE" : Slide(arg.Substring(0, last), arg.Substring(last + 1));
            case "wait":
                if (!float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out float s)) return "wait SECONDS";
                RunSeconds(s);
                return "waited " + arg + " s";
            case "quit": Application.Quit(); return "bye";
            // Lines beginning "#" followed by text are treated as comments and answered with
            // nothing.
            default: return line.StartsWith("#") ? "" : "commands: look, click NAME, type TEXT, key KEY, mouse, drag DX DY, slide NAME VALUE, wait SECONDS, quit";
        }
    }
}
