// Stand-in for the engine's immediate-mode GUI and screen capture: labels are recorded for the host, captures are blank PNGs.
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft }

    public class GUIStyleState { public Color textColor; }

    public class GUIStyle
    {
        public TextAnchor alignment;
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();
    }

    public class GUI
    {
        /// <summary>
        /// Only records the text for the host and draws nothing, unlike Unity, which draws the
        /// label on screen.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style = null) => EngineHost.guiLabels.Add(text);
    }

    public static class ScreenCapture
    {
        /// <summary>
        /// Writes a blank image the size of the screen times superSize, unlike Unity, which saves
        /// the rendered frame.
        /// </summary>
        public static void CaptureScreenshot(string filename, int superSize = 1)
        {
            int k = System.Math.Max(1, superSize), w = Screen.width * k, h = Screen.height * k;
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
            {
                var row = new byte[1 + w * 3];
                for (int y = 0; y < h; y++) z.Write(row, 0, row.Length);
            }
            using var f = File.Create(Path.GetFullPath(filename));
            f.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var ihdr = new byte[13];
            Be(ihdr, 0, (uint)w); Be(ihdr, 4, (uint)h); ihdr[8] = 8; ihdr[9] = 2;
            Chunk(f, "IHDR", ihdr);
            Chunk(f, "IDAT", raw.ToArray());
            Chunk(f, "IEND", new byte[0]);
        }

        static void Be(byte[] b, int at, uint v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            Be(head, 0, (uint)data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8; i++) crc = Crc(crc, head[i]);
            foreach (byte b in data) crc = Crc(crc, b);
            var tail = new byte[4];
            Be(tail, 0, ~crc);
            s.Write(head); s.Write(data); s.Write(tail);
        }

        static uint Crc(uint c, byte b)
        {
            c ^= b;
            for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
            return c;
        }
    }
}
