// Stand-in for the engine's SceneManager: scenes registered by the host, built at the end of the frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal SceneData d;
        internal Scene(SceneData d) { this.d = d; }
        public string name => d?.name;
        public bool IsValid() => d != null;
        /// <summary>
        /// A scene that is not valid gives an empty array here, unlike Unity, which throws an
        /// ArgumentException for a scene that is not loaded.
        /// </summary>
        public GameObject[] GetRootGameObjects() => d?.roots.ToArray() ?? new GameObject[0];
    }

    public static class SceneManager
    {
        internal static readonly Dictionary<string, (int index, Action build)> registered = new Dictionary<string, (int, Action)>();

        public static Scene GetActiveScene() => new Scene(Runtime.active);
        public static Scene GetSceneByName(string name) => new Scene(Runtime.scenes.FirstOrDefault(s => s.name == name));
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(sceneName, mode);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(sceneBuildIndex, mode);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) =>
            LoadSceneAsync(registered.FirstOrDefault(kv => kv.Value.index == sceneBuildIndex).Key ?? "#" + sceneBuildIndex, mode);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!registered.TryGetValue(sceneName, out var reg))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            var op = new AsyncOperation();
            Runtime.pendingLoads.Add(() =>
            {
                if (mode == LoadSceneMode.Single) Runtime.UnloadAllScenes();
                var s = new SceneData(sceneName);
                Runtime.scenes.Add(s);
                if (mode == LoadSceneMode.Single) Runtime.active = s;
                var before = Runtime.building;
                Runtime.building = s;
                try { reg.build?.Invoke(); }
                catch (Exception e) { Debug.LogException(e); }
                finally { Runtime.building = before; }
                op.done = true;
            });
            return op;
        }
    }
}
