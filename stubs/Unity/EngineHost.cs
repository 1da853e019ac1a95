// Stand-in for the engine's own host: the start drives frames, input, scenes and prefabs through this class.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        public static string persistentDataPath;
        public static string resourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
        public static bool quitRequested;
        public static Action<string> log = Console.WriteLine;
        public static Vector3 mousePosition;
        public static Vector2 mouseScrollDelta;
        public static string inputString = "";
        public static Component focused;
        public static List<string> guiLabels = new List<string>();
        internal static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        public static void RegisterScene(string name, int buildIndex, Action build) => SceneManager.registered[name] = (buildIndex, build);

        // Takes the object out of every scene as an asset: it never runs, loads never destroy it, and its copies come out active.
        public static void RegisterPrefab(string resourcePath, GameObject prefab)
        {
            if (prefab.tr.parent != null) prefab.tr.SetParent(null, false);
            if (prefab.activeInHierarchy) Runtime.ActivationChanged(prefab, false);
            prefab.tr.Detach();
            foreach (var g in Runtime.Subtree(prefab)) g.sd = null;
            prefab.selfActive = true;
            prefabs[resourcePath.Replace('\\', '/').Trim('/')] = prefab;
        }

        public static void Frame(float deltaTime) => Runtime.Frame(deltaTime);

        public static void KeyDown(KeyCode key) { Input.held.Add(key); Input.pendingDown.Add(key); }
        public static void KeyUp(KeyCode key) { Input.held.Remove(key); Input.pendingUp.Add(key); }
        public static void MouseDown(int button) => KeyDown(KeyCode.Mouse0 + button);
        public static void MouseUp(int button) => KeyUp(KeyCode.Mouse0 + button);
        public static void SetAxis(string name, float value) => Input.axes[name] = value;

        public static IEnumerable<GameObject> AllObjects() => Runtime.AllObjects();
    }
}
