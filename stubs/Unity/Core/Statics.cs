// Stand-in for the engine's static services: Time, Input, Screen, Cursor, SystemInfo, Application, Debug, StackTraceUtility.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// This is the sum of frame steps, so it stays fixed within a frame, unlike Unity, which
        /// reads the real clock on each call.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static int frameCount { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt; unscaledTime += dt;
            // deltaTime is the raw step with no time scale or cap; Unity scales it by
            // Time.timeScale and limits it to Time.maximumDeltaTime.
            deltaTime = dt; time += deltaTime;
        }
    }

    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, Delete, Insert, Home, End, PageUp, PageDown,
        UpArrow, DownArrow, RightArrow, LeftArrow, KeypadEnter,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt,
        Mouse0, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), pendingDown = new HashSet<KeyCode>(), pendingUp = new HashSet<KeyCode>();
        static HashSet<KeyCode> down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static void BeginFrame()
        {
            down = new HashSet<KeyCode>(pendingDown); up = new HashSet<KeyCode>(pendingUp);
            pendingDown.Clear(); pendingUp.Clear();
        }
        internal static void EndFrame() { EngineHost.inputString = ""; EngineHost.mouseScrollDelta = Vector2.zero; }

        public static bool GetKey(KeyCode key) => held.Contains(key) || down.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetKeyDown(string name) => GetKeyDown(Key(name));
        static KeyCode Key(string name) =>
            Enum.TryParse(name.Replace(" ", ""), true, out KeyCode k) ? k
            : name == "enter" ? KeyCode.Return : throw new ArgumentException("Input Key named: " + name + " is unknown");
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        public static bool anyKey => held.Count > 0 || down.Count > 0;
        public static Vector3 mousePosition => EngineHost.mousePosition;
        public static Vector2 mouseScrollDelta => EngineHost.mouseScrollDelta;
        public static string inputString => EngineHost.inputString ?? "";
        /// <summary>
        /// An axis name that was never set gives 0 here, unlike Unity, which throws an
        /// ArgumentException for an axis that is not set up.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0f;
    }

    public static class Screen
    {
        /// <summary>
        /// These stay fixed at 1920 by 1080, while Unity reports the real window size.
        /// </summary>
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
    }

    public static class Cursor { public static bool visible { get; set; } = true; }

    public static class SystemInfo
    {
        public static int processorCount => Environment.ProcessorCount;
        public static string processorType
        {
            get
            {
                try
                {
                    if (File.Exists("/proc/cpuinfo"))
                    {
                        var line = File.ReadLines("/proc/cpuinfo").FirstOrDefault(l => l.StartsWith("model name"));
                        if (line != null) return line.Substring(line.IndexOf(':') + 1).Trim();
                    }
                }
                catch (IOException) { }
                return Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER") ?? RuntimeInformation.ProcessArchitecture.ToString();
            }
        }
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static string operatingSystem => RuntimeInformation.OSDescription;
        /// <summary>
        /// These give a fixed 0, where Unity reports the device's graphics memory and shader level.
        /// </summary>
        public static int graphicsMemorySize => 0;
        public static int graphicsShaderLevel => 0;
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish,
        French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian,
        Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese,
        ChineseSimplified, ChineseTraditional, Unknown
    }

    public static class Application
    {
        public static string persistentDataPath => EngineHost.persistentDataPath;
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// Only logs the URL, unlike Unity, which opens it in the browser.
        /// </summary>
        public static void OpenURL(string url) => EngineHost.log("OpenURL: " + url);
        /// <summary>
        /// Only sets a flag for the host to read; Unity ends the player itself.
        /// </summary>
        public static void Quit() { PlayerPrefs.Save(); EngineHost.quitRequested = true; }
        public static SystemLanguage systemLanguage
        {
            get
            {
                var c = CultureInfo.CurrentUICulture;
                switch (c.TwoLetterISOLanguageName)
                {
                    case "iv": return SystemLanguage.Unknown;
                    case "zh": return c.Name.Contains("Hant") || c.Name.EndsWith("TW") || c.Name.EndsWith("HK") ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
                    case "nb": case "nn": case "no": return SystemLanguage.Norwegian;
                    case "sr": case "hr": case "bs": return SystemLanguage.SerboCroatian;
                }
                var n = (c.IsNeutralCulture ? c : c.Parent).EnglishName.Split(' ')[0];
                return Enum.TryParse(n, out SystemLanguage l) ? l : SystemLanguage.Unknown;
            }
        }
    }

    public static class Debug
    {
        public static void Log(object message) => EngineHost.log(message?.ToString() ?? "Null");
        public static void LogWarning(object message) => EngineHost.log("Warning: " + (message?.ToString() ?? "Null"));
        public static void LogError(object message) => EngineHost.log("Error: " + (message?.ToString() ?? "Null"));
        public static void LogException(Exception exception) => EngineHost.log(exception.ToString());
    }

    public static class StackTraceUtility
    {
        public static string ExtractStackTrace() => new System.Diagnostics.StackTrace(1, true).ToString();
    }
}
