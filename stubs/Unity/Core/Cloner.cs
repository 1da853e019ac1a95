// Stand-in for the engine's Instantiate: deep copy of a GameObject hierarchy by the serializer's field rules.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly Assembly engine = typeof(Object).Assembly;
        static readonly HashSet<Type> coreTypes = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform) };
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static object Create(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
        }

        internal static Object Instantiate(Object original, Transform parent)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.go;
            if (srcGo == null) return original.CloneAsset();
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component, Component)>();
            var root = CloneTree(srcGo, map, pairs);
            foreach (var (a, b) in pairs)
            {
                CopyFields(a, b, map);
                if (a is Behaviour ba) ((Behaviour)b).en = ba.en;
            }
            root.objName = srcGo.objName + "(Clone)";
            if (parent != null) root.tr.Attach(parent, -1);
            else { root.sd = Runtime.TargetScene(); root.sd.roots.Add(root); foreach (var x in Runtime.Subtree(root)) x.sd = root.sd; }
            if (root.activeInHierarchy) Runtime.ActivationChanged(root, true);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var t = (Transform)Create(src.tr.GetType());
            t.localPosition = src.tr.localPosition; t.localRotation = src.tr.localRotation; t.localScale = src.tr.localScale;
            var g = new GameObject(src.objName, t) { selfActive = src.selfActive, tag = src.tag };
            map[src] = g; map[src.tr] = t;
            pairs.Add((src.tr, t));
            foreach (var c in src.comps)
            {
                if (c is Transform) continue;
                var n = (Component)Create(c.GetType());
                n.go = g; g.comps.Add(n);
                map[c] = n; pairs.Add((c, n));
            }
            foreach (var ch in src.tr.children)
            {
                var cg = CloneTree(ch.go, map, pairs);
                cg.tr.parent_ = t; t.children.Add(cg.tr);
            }
            return g;
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (var t = from.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                if (coreTypes.Contains(t)) continue;
                bool standIn = t.Assembly == engine;
                foreach (var f in t.GetFields(All))
                {
                    if (f.IsLiteral || !standIn && !Serialized(f)) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map, standIn));
                }
            }
        }

        internal static bool Serialized(FieldInfo f) =>
            (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsNotSerialized && !f.IsInitOnly && SerializableType(f.FieldType);

        internal static bool SerializableType(Type t)
        {
            // Nested collections such as List<List<int>> or int[][] pass this check, while Unity's
            // serializer skips such fields.
            if (t.IsArray) return t.GetArrayRank() == 1 && SerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return SerializableType(t.GetGenericArguments()[0]);
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface || t.Namespace?.StartsWith("System") == true) return false;
            return t.Assembly == engine || t.IsSerializable;
        }

        static readonly Dictionary<Type, bool> plainStruct = new Dictionary<Type, bool>();
        static bool Plain(Type t)
        {
            if (t.IsPrimitive || t.IsEnum) return true;
            if (plainStruct.TryGetValue(t, out var p)) return p;
            plainStruct[t] = true;
            return plainStruct[t] = t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).All(f => f.FieldType.IsValueType && Plain(f.FieldType));
        }

        static Delegate Remap(Delegate d, Dictionary<object, object> map) =>
            d?.Target != null && map.TryGetValue(d.Target, out var nt) ? Delegate.CreateDelegate(d.GetType(), nt, d.Method) : d;

        static object CopyValue(object v, Dictionary<object, object> map, bool standIn)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var n) ? n : o;
            var t = v.GetType();
            if (t == typeof(string) || t.IsValueType && Plain(t)) return v;
            if (v is UnityEventBase ev) return ev.CloneWith(d => Remap(d, map));
            if (v is Delegate d) return standIn ? Remap(d, map) : d;
            if (t.IsValueType) { CopyFields(v, v, map); return v; }
            // References shared inside the copied data stay shared in the copy, and a null class
            // field stays null, whereas Unity's serializer copies each reference on its own and
            // fills null serializable class fields with new instances.
            if (map.TryGetValue(v, out var seen)) return seen;
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = na;
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, standIn), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                map[v] = nl;
                foreach (var x in (IList)v) nl.Add(CopyValue(x, map, standIn));
                return nl;
            }
            if (standIn && v is IDictionary dict && t.GetConstructor(Type.EmptyTypes) != null)
            {
                var nd = (IDictionary)Activator.CreateInstance(t);
                map[v] = nd;
                foreach (DictionaryEntry e in dict) nd[CopyValue(e.Key, map, standIn)] = CopyValue(e.Value, map, standIn);
                return nd;
            }
            if (t.Namespace?.StartsWith("System") != true && (t.IsSerializable || standIn && t.Assembly == engine))
            {
                var nc = Create(t);
                map[v] = nc;
                CopyFields(v, nc, map);
                return nc;
            }
            return v;
        }
    }
}
