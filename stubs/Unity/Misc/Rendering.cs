// Stand-in for the engine's animator, camera and renderers: they keep their state and draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.TryGetValue(name, out var v) && v;
        /// <summary>
        /// A trigger stays set here until SetBool clears it; Unity resets a trigger once a
        /// transition consumes it.
        /// </summary>
        public void SetTrigger(string name) => bools[name] = true;
    }

    public class Camera : Behaviour
    {
        public Color backgroundColor;
        public bool orthographic;
        public float orthographicSize = 5f, fieldOfView = 60f;

        // Screen pixels to world: the screen's centre lies on the view axis, z is the distance in front.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float halfH = Screen.height / 2f;
            float extent = orthographic ? orthographicSize : position.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            var local = new Vector3((position.x - Screen.width / 2f) / halfH * extent, (position.y - halfH) / halfH * extent, position.z);
            return transform.position + transform.rotation * local;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();

        public void SetTextureOffset(string name, Vector2 value) => offsets[name] = value;
        public Vector2 GetTextureOffset(string name) => offsets.TryGetValue(name, out var v) ? v : Vector2.zero;
    }

    public class Renderer : Component
    {
        Material mat;
        public Material material { get => mat ??= new Material { name = name + " (Instance)" }; set => mat = value; }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }
}
