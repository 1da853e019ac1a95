// Stand-in for the engine's player loop: scenes, lifecycle calls, destruction and the frame order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal sealed class SceneData
    {
        public string name;
        public readonly List<GameObject> roots = new List<GameObject>();
        public SceneData(string n) { name = n; }
    }

    internal static class Runtime
    {
        internal static readonly List<SceneData> scenes = new List<SceneData> { new SceneData("Untitled") };
        internal static SceneData active = scenes[0], building;
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static readonly List<Action> pendingLoads = new List<Action>();
        static float fixedAcc;
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static SceneData TargetScene() => building ?? active;

        internal static IEnumerable<GameObject> AllObjects()
        {
            var list = new List<GameObject>();
            foreach (var s in scenes) foreach (var r in s.roots) Walk(r, list);
            return list;
        }
        static void Walk(GameObject g, List<GameObject> list) { list.Add(g); foreach (var c in g.tr.children) Walk(c.go, list); }
        internal static List<GameObject> Subtree(GameObject g) { var l = new List<GameObject>(); Walk(g, l); return l; }

        // ---- lifecycle ----
        static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();
        static MethodInfo Lifecycle(Type t, string name)
        {
            if (cache.TryGetValue((t, name), out var m)) return m;
            for (var k = t; k != null && k != typeof(Object) && m == null; k = k.BaseType)
                m = k.GetMethod(name, All, null, Type.EmptyTypes, null);
            return cache[(t, name)] = m;
        }
        internal static void Call(Behaviour b, string name)
        {
            var m = Lifecycle(b.GetType(), name);
            if (m == null) return;
            try
            {
                var r = m.Invoke(b, null);
                if (r is IEnumerator e && b is MonoBehaviour mb && name == "Start") mb.StartCoroutine(e);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
        }

        internal static void Wake(Behaviour b)
        {
            if (b.destroyed) return;
            if (!b.awoken) { b.awoken = true; Call(b, "Awake"); }
            if (b.en && !b.enabledNow && !b.destroyed && b.go.activeInHierarchy) { b.enabledNow = true; Call(b, "OnEnable"); }
        }
        internal static void Sleep(Behaviour b)
        {
            if (!b.enabledNow) return;
            b.enabledNow = false;
            Call(b, "OnDisable");
        }

        internal static void ActivationChanged(GameObject g, bool nowActive)
        {
            if (nowActive) Activate(g);
            else foreach (var o in Subtree(g))
                {
                    foreach (var c in o.comps.ToArray()) if (c is Behaviour b) { Sleep(b); if (b is MonoBehaviour mb) Coroutines.Stop(mb, _ => true); }
                }
        }
        static void Activate(GameObject g)
        {
            if (!g.activeInHierarchy) return;
            foreach (var c in g.comps.ToArray()) if (c is Behaviour b && g.activeInHierarchy) Wake(b);
            foreach (var ch in g.tr.children.ToArray()) if (ch.go.tr.parent == g.tr) Activate(ch.go);
        }

        // ---- destruction ----
        internal static void Destroy(Object o)
        {
            if (o is null) return;
            if (o is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
            pendingDestroy.Add(o);
        }
        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject g)
            {
                if (g.activeInHierarchy) ActivationChanged(g, false);
                var sub = Subtree(g);
                foreach (var x in sub) foreach (var c in x.comps.ToArray()) if (c is Behaviour b && b.awoken && !b.destroyed) Call(b, "OnDestroy");
                g.tr.Detach();
                foreach (var x in sub) { foreach (var c in x.comps) { c.destroyed = true; if (c is MonoBehaviour mb) Coroutines.Stop(mb, _ => true); } x.destroyed = true; }
            }
            else if (o is Component c)
            {
                if (c is Behaviour b)
                {
                    if (c.go != null && c.go.activeInHierarchy) Sleep(b);
                    if (b is MonoBehaviour mb) Coroutines.Stop(mb, _ => true);
                    if (b.awoken) Call(b, "OnDestroy");
                }
                c.go?.comps.Remove(c);
                c.destroyed = true;
            }
            else o.destroyed = true;
        }
        internal static void FlushDestroys()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                var due = pendingDestroy.ToList();
                if (due.Count == 0) return;
                pendingDestroy.Clear();
                foreach (var p in due) DestroyNow(p);
            }
        }

        // ---- messages ----
        internal static MethodInfo FindMethod(Type t, string name, object arg)
        {
            for (var k = t; k != null && k != typeof(Object); k = k.BaseType)
                foreach (var m in k.GetMethods(All))
                {
                    if (m.Name != name) continue;
                    var ps = m.GetParameters();
                    if (ps.Length == 0 || ps.Length == 1 && (arg == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(arg))) return m;
                }
            return null;
        }
        internal static void Send(GameObject[] targets, string name, object arg, SendMessageOptions opt)
        {
            bool found = false;
            foreach (var g in targets)
            {
                if (!g.activeInHierarchy) continue;
                foreach (var c in g.comps.ToArray())
                {
                    if (!(c is Behaviour b) || c.destroyed) continue;
                    var m = FindMethod(c.GetType(), name, arg);
                    if (m == null) continue;
                    found = true;
                    try
                    {
                        var r = m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { arg });
                        if (r is IEnumerator e && c is MonoBehaviour mb) mb.StartCoroutine(e);
                    }
                    catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
                }
            }
            if (!found && opt == SendMessageOptions.RequireReceiver && targets.Length > 0)
                Debug.LogError("SendMessage " + name + " has no receiver!");
        }

        // ---- frame ----
        static List<Behaviour> Live() => AllObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.comps.OfType<Behaviour>()).ToList();
        static void Pass(List<Behaviour> bs, string name)
        {
            foreach (var b in bs) if (b.enabledNow && b.started && !b.destroyed) Call(b, name);
        }

        internal static void Frame(float dt)
        {
            EngineHost.guiLabels.Clear();
            Input.BeginFrame();
            Time.Advance(dt);
            var bs = Live();
            foreach (var b in bs) if (b.enabledNow && !b.started && !b.destroyed) { b.started = true; Call(b, "Start"); }
            fixedAcc += Time.deltaTime;
            float dtSave = Time.deltaTime;
            for (int i = 0; fixedAcc >= Time.fixedDeltaTime; i++)
            {
                fixedAcc -= Time.fixedDeltaTime;
                // At most 16 fixed steps run in one frame, and any time still owed is thrown away;
                // Unity instead limits the time fed to fixed steps with Time.maximumDeltaTime. For
                // example, a one-second frame with 0.02-second fixed steps owes 50 steps here, but
                // only 16 run and the rest of that second is dropped.
                if (i >= 16) { fixedAcc = 0; break; }
                Time.deltaTime = Time.fixedDeltaTime;
                Pass(bs, "FixedUpdate");
            }
            Time.deltaTime = dtSave;
            Pass(bs, "Update");
            Coroutines.Tick(false);
            Pass(Live(), "LateUpdate");
            // OnGUI runs once per frame here, while Unity calls it several times per frame: once
            // per GUI event, including separate layout and repaint passes.
            Pass(Live(), "OnGUI");
            Coroutines.Tick(true);
            FlushDestroys();
            while (pendingLoads.Count > 0)
            {
                var loads = pendingLoads.ToList();
                pendingLoads.Clear();
                foreach (var l in loads) l();
            }
            Input.EndFrame();
        }

        internal static void UnloadAllScenes()
        {
            foreach (var s in scenes) foreach (var r in s.roots.ToArray()) DestroyNow(r);
            scenes.Clear();
        }
    }
}
