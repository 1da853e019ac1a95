// Stand-in for the engine's Transform and RectTransform: hierarchy, sibling order and local/world placement.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parent_;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get => parent_; set => SetParent(value, true); }
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public Vector3 position
        {
            get => parent_ == null ? localPosition : parent_.TransformPoint(localPosition);
            set => localPosition = parent_ == null ? value : parent_.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parent_ == null ? localRotation : parent_.rotation * localRotation;
            set => localRotation = parent_ == null ? value : Quaternion.Inverse(parent_.rotation) * value;
        }
        public Vector3 lossyScale => parent_ == null ? localScale : Vector3.Scale(parent_.lossyScale, localScale);

        public Vector3 TransformPoint(Vector3 p)
        {
            var v = localPosition + localRotation * Vector3.Scale(localScale, p);
            return parent_ == null ? v : parent_.TransformPoint(v);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parent_ != null) p = parent_.InverseTransformPoint(p);
            var v = Quaternion.Inverse(localRotation) * (p - localPosition);
            return new Vector3(Div(v.x, localScale.x), Div(v.y, localScale.y), Div(v.z, localScale.z));
        }
        static float Div(float a, float b) => b == 0 ? 0 : a / b;

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }
        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var d = worldPosition - position;
            if (d != Vector3.zero) rotation = Quaternion.LookRotation(d, worldUp);
        }
        internal bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.parent_) if (t == p) return true; return false; }

        List<Transform> Siblings() => parent_ != null ? parent_.children : null;
        List<GameObject> Roots() => go.sd?.roots;
        public int GetSiblingIndex() => parent_ != null ? parent_.children.IndexOf(this) : Roots()?.IndexOf(go) ?? 0;
        public void SetSiblingIndex(int index)
        {
            if (parent_ != null) Move(parent_.children, this, index);
            else if (Roots() != null) Move(Roots(), go, index);
        }
        static void Move<T>(List<T> list, T item, int index)
        {
            list.Remove(item);
            list.Insert(Mathf.Clamp(index, 0, list.Count), item);
        }
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public void SetAsFirstSibling() => SetSiblingIndex(0);

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parent_) return;
            if (p != null && p.IsChildOf(this)) { Debug.LogError("Cannot make a transform its own child."); return; }
            bool was = go.activeInHierarchy;
            Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
            var scene = go.sd;
            Detach();
            if (p != null) Attach(p, -1);
            else { go.sd = scene ?? Runtime.TargetScene(); go.sd.roots.Add(go); foreach (var x in Runtime.Subtree(go)) x.sd = go.sd; }
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                var ps = parent_ == null ? Vector3.one : parent_.lossyScale;
                localScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
            if (was != go.activeInHierarchy) Runtime.ActivationChanged(go, !was);
        }

        internal void Detach()
        {
            if (parent_ != null) parent_.children.Remove(this);
            else go.sd?.roots.Remove(go);
            parent_ = null;
        }
        internal void Attach(Transform p, int index)
        {
            parent_ = p;
            if (index < 0) p.children.Add(this); else p.children.Insert(index, this);
            foreach (var x in Runtime.Subtree(go)) x.sd = p.go.sd;
        }

        internal void ReplaceWith(Transform n)
        {
            n.localPosition = localPosition; n.localRotation = localRotation; n.localScale = localScale;
            n.parent_ = parent_;
            if (parent_ != null) parent_.children[parent_.children.IndexOf(this)] = n;
            foreach (var c in children) { c.parent_ = n; n.children.Add(c); }
            children.Clear();
            n.go = go;
            go.comps[go.comps.IndexOf(this)] = n;
            go.tr = n;
            destroyed = true;
        }
    }

    /// <summary>
    /// This is empty, unlike Unity's RectTransform, which adds anchors, pivot, sizeDelta and rect.
    /// </summary>
    public class RectTransform : Transform { }
}
