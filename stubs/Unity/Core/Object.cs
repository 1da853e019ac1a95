// Stand-in for the engine's object model: Object, GameObject, Component, Behaviour, MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class Object
    {
        static int nextId;
        int id = ++nextId;
        internal bool destroyed;
        internal string objName = "";

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => objName;
        internal virtual void SetName(string v) => objName = v;
        public override string ToString() => name + " (" + GetType().FullName + ")";
        public override bool Equals(object o) => o is Object ob ? this == ob : o == null && destroyed;
        public override int GetHashCode() => id;

        static bool Dead(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b) { bool da = Dead(a), db = Dead(b); return da || db ? da && db : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);

        internal Object CloneAsset()
        {
            var c = (Object)MemberwiseClone();
            c.id = ++nextId;
            c.objName = objName + "(Clone)";
            return c;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent);
        public static void Destroy(Object obj) => Runtime.Destroy(obj);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal Transform tr;
        internal bool selfActive = true;
        internal SceneData sd;

        public GameObject(string name)
        {
            objName = name;
            Attach(new Transform());
            sd = Runtime.TargetScene();
            sd.roots.Add(this);
        }
        internal GameObject(string name, Transform t) { objName = name; Attach(t); }
        internal void Attach(Transform t) { tr = t; t.go = this; comps.Insert(0, t); }

        public Transform transform => tr;
        public GameObject gameObject => this;
        /// <summary>
        /// This stub stores any string as the tag, while Unity throws when the tag is not defined
        /// in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => selfActive;
        public bool activeInHierarchy => selfActive && !destroyed && (tr.parent is null ? sd != null : tr.parent.go.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (selfActive == value) return;
            bool was = activeInHierarchy;
            selfActive = value;
            if (was != activeInHierarchy) Runtime.ActivationChanged(this, !was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) || type == typeof(Transform))
            {
                if (type == typeof(RectTransform) && !(tr is RectTransform)) tr.ReplaceWith(new RectTransform());
                return tr;
            }
            var c = (Component)Cloner.Create(type);
            c.go = this;
            comps.Add(c);
            if (c is Behaviour b && activeInHierarchy) Runtime.Wake(b);
            return c;
        }

        public T GetComponent<T>() { foreach (var c in comps) if (c is T t) return t; return default; }
        public T[] GetComponents<T>() => comps.OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>()
        {
            var list = new List<T>();
            if (ActiveChain()) Collect(this, list);
            return list.ToArray();
        }
        bool ActiveChain() => selfActive && !destroyed && (tr.parent is null || tr.parent.go.ActiveChain());
        static void Collect<T>(GameObject g, List<T> list)
        {
            list.AddRange(g.comps.OfType<T>());
            foreach (var ch in g.tr.children)
                if (ch.go.selfActive) Collect(ch.go, list);
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => Runtime.Send(new[] { this }, methodName, value, options);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) =>
            Runtime.Send(GetComponentsInChildren<Transform>().Select(t => t.go).ToArray(), methodName, parameter, options);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go?.tr;
        public string tag { get => go.tag; set => go.tag = value; }
        internal override string GetName() => go != null ? go.name : objName;
        internal override void SetName(string v) { if (go != null) go.name = v; else objName = v; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
    }

    public class Behaviour : Component
    {
        internal bool en = true, awoken, enabledNow, started;
        public bool enabled
        {
            get => en;
            set
            {
                if (en == value) return;
                en = value;
                if (go != null && go.activeInHierarchy) { if (value) Runtime.Wake(this); else Runtime.Sleep(this); }
            }
        }
        public bool isActiveAndEnabled => enabledNow;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Coroutines.Start(this, routine, null);
        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            var m = Runtime.FindMethod(GetType(), methodName, value);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            var e = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
            return Coroutines.Start(this, e, methodName);
        }
        public void StopCoroutine(Coroutine routine) => Coroutines.Stop(this, c => c == routine);
        public void StopCoroutine(string methodName) => Coroutines.Stop(this, c => c.method == methodName);
    }
}
