// Stand-in for the engine's UnityEvent/UnityAction: runtime listeners plus the listeners a scene holds (persistent).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        internal abstract UnityEventBase CloneWith(Func<Delegate, Delegate> remap);
    }

    [Serializable]
    public abstract class UnityEventOf<TAction> : UnityEventBase where TAction : Delegate
    {
        internal List<TAction> persistent = new List<TAction>(), runtime = new List<TAction>();
        public void AddListener(TAction call) => runtime.Add(call);
        public void RemoveListener(TAction call) => runtime.Remove(call);
        public void RemoveAllListeners() => runtime.Clear();
        public void AddPersistentListener(TAction call) => persistent.Add(call);
        protected IEnumerable<TAction> Calls() { var all = new List<TAction>(persistent); all.AddRange(runtime); return all; }
        internal override UnityEventBase CloneWith(Func<Delegate, Delegate> remap)
        {
            var e = (UnityEventOf<TAction>)MemberwiseClone();
            e.persistent = persistent.ConvertAll(d => (TAction)remap(d));
            e.runtime = new List<TAction>();
            return e;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventOf<UnityAction>
    {
        public void Invoke() { foreach (var c in Calls()) c(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventOf<UnityAction<T0>>
    {
        public void Invoke(T0 arg0) { foreach (var c in Calls()) c(arg0); }
    }
}
