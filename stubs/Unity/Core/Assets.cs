// Stand-in for the engine's assets (TextAsset, Texture2D, Sprite, AudioClip) and Resources loading from the copied Resources folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;
        internal TextAsset(byte[] bytes, string name) { data = bytes; objName = name; }
        public string text { get { using (var r = new StreamReader(new MemoryStream(data), Encoding.UTF8, true)) return r.ReadToEnd(); } }
        public byte[] bytes => data;
        public override string ToString() => text;
    }

    public class Texture2D : Object
    {
        internal byte[] file;
        internal Texture2D(byte[] bytes, string name) { file = bytes; objName = name; }
        /// <summary>
        /// Gives back the file's bytes as loaded rather than encoding pixels as Unity does, so the
        /// JPG call below ignores quality and may return PNG bytes.
        /// </summary>
        public byte[] EncodeToPNG() => file;
        public byte[] EncodeToJPG(int quality = 75) => file;
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; internal set; }
    }

    public class AudioClip : Object
    {
        internal int frequency, channels, samples;
        public float length => frequency > 0 ? (float)samples / frequency : 0f;
        internal static AudioClip FromWav(byte[] b, string name)
        {
            var clip = new AudioClip { objName = name };
            int bits = 16;
            for (int i = 12; i + 8 <= b.Length;)
            {
                string id = Encoding.ASCII.GetString(b, i, 4);
                int size = BitConverter.ToInt32(b, i + 4);
                if (id == "fmt ") { clip.channels = BitConverter.ToInt16(b, i + 10); clip.frequency = BitConverter.ToInt32(b, i + 12); bits = BitConverter.ToInt16(b, i + 22); }
                else if (id == "data" && clip.channels > 0) { clip.samples = Math.Min(size, b.Length - i - 8) / (clip.channels * Math.Max(1, bits / 8)); break; }
                i += 8 + size + (size & 1);
            }
            return clip;
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        /// <summary>
        /// Only files with these extensions load, so other image or audio formats that Unity would
        /// import give nothing here.
        /// </summary>
        static readonly string[] textExt = { ".json", ".xml", ".css", ".txt", ".html", ".htm", ".csv", ".bytes" }, imageExt = { ".png", ".jpg", ".jpeg" }, audioExt = { ".wav" };

        public static Object Load(string path) => Load<Object>(path);
        public static T Load<T>(string path) where T : Object => Find<T>(Norm(path)).FirstOrDefault();
        public static T[] LoadAll<T>(string path) where T : Object
        {
            path = Norm(path);
            var result = new List<T>();
            foreach (var kv in EngineHost.prefabs)
                if (path == "" || kv.Key == path || kv.Key.StartsWith(path + "/")) { var a = AsT<T>(kv.Value); if (a != null) result.Add(a); }
            string dir = Path.Combine(EngineHost.resourcesPath, path);
            if (Directory.Exists(dir))
                foreach (var f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                { var a = FromFile<T>(f); if (a != null) result.Add(a); }
            else result.AddRange(Find<T>(path));
            return result.ToArray();
        }

        static string Norm(string p) => (p ?? "").Replace('\\', '/').Trim('/');

        static IEnumerable<T> Find<T>(string path) where T : Object
        {
            if (EngineHost.prefabs.TryGetValue(path, out var pf)) { var a = AsT<T>(pf); if (a != null) yield return a; }
            string dir = Path.GetDirectoryName(Path.Combine(EngineHost.resourcesPath, path)), stem = Path.GetFileName(path);
            if (!Directory.Exists(dir)) yield break;
            // Besides the extension-less name Unity expects, a full file name with its extension
            // also matches here, where Unity would find nothing.
            foreach (var f in Directory.GetFiles(dir).Where(f => Path.GetFileNameWithoutExtension(f) == stem || Path.GetFileName(f) == stem).OrderBy(f => f, StringComparer.Ordinal))
            { var a = FromFile<T>(f); if (a != null) yield return a; }
        }

        static T AsT<T>(GameObject g) where T : Object => g as T ?? (typeof(Component).IsAssignableFrom(typeof(T)) ? g.GetComponent<T>() : null);

        static T FromFile<T>(string file) where T : Object
        {
            string ext = Path.GetExtension(file).ToLowerInvariant(), name = Path.GetFileNameWithoutExtension(file);
            Type kind = textExt.Contains(ext) ? typeof(TextAsset) : imageExt.Contains(ext) ? (typeof(T) == typeof(Sprite) ? typeof(Sprite) : typeof(Texture2D)) : audioExt.Contains(ext) ? typeof(AudioClip) : null;
            if (kind == null || !typeof(T).IsAssignableFrom(kind)) return null;
            string key = kind.Name + ":" + Path.GetFullPath(file);
            if (!cache.TryGetValue(key, out var asset) || asset == null)
            {
                byte[] bytes = File.ReadAllBytes(file);
                asset = kind == typeof(TextAsset) ? new TextAsset(bytes, name)
                    : kind == typeof(AudioClip) ? AudioClip.FromWav(bytes, name)
                    : kind == typeof(Sprite) ? new Sprite { objName = name, texture = FromFile<Texture2D>(file) }
                    : (Object)new Texture2D(bytes, name);
                cache[key] = asset;
            }
            return (T)asset;
        }
    }
}
