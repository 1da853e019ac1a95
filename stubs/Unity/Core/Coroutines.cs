// Stand-in for the engine's coroutine scheduler and yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForSecondsRealtime : YieldInstruction { internal readonly float seconds; public WaitForSecondsRealtime(float time) { seconds = time; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        internal bool done;
        public virtual bool isDone => done;
        /// <summary>
        /// Setting this to false holds nothing back here, while in Unity it stops a scene load at
        /// 0.9 progress with isDone false until it is set back to true.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal string method;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal int waitFrame;
        internal float until;
        internal bool done, yieldedAtEnd;
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> running = new List<Coroutine>();
        static bool inEnd;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string method)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, method = method };
            c.stack.Push(routine);
            running.Add(c);
            Step(c);
            return c;
        }

        internal static void Stop(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var c in running.Where(c => ReferenceEquals(c.owner, owner) && which(c)).ToList()) Finish(c);
        }
        static void Finish(Coroutine c) { c.done = true; running.Remove(c); }

        static void Step(Coroutine c)
        {
            while (!c.done)
            {
                var top = c.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(c); return; }
                if (c.done) return;
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) { Finish(c); return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator inner) { c.stack.Push(inner); continue; }
                c.wait = y;
                c.waitFrame = Time.frameCount;
                c.yieldedAtEnd = inEnd;
                if (y is WaitForSeconds w) c.until = Time.time + w.seconds;
                else if (y is WaitForSecondsRealtime r) c.until = Time.realtimeSinceStartup + r.seconds;
                return;
            }
        }

        static bool Ready(Coroutine c, bool end)
        {
            switch (c.wait)
            {
                case WaitForEndOfFrame _: return end && (!c.yieldedAtEnd || Time.frameCount > c.waitFrame);
                case WaitForSeconds _: return !end && Time.frameCount > c.waitFrame && Time.time >= c.until;
                case WaitForSecondsRealtime _: return !end && Time.frameCount > c.waitFrame && Time.realtimeSinceStartup >= c.until;
                case Coroutine other: return !end && other.done;
                case AsyncOperation op: return !end && op.isDone;
                default: return !end && Time.frameCount > c.waitFrame;
            }
        }

        internal static void Tick(bool end)
        {
            inEnd = end;
            foreach (var c in running.ToList())
            {
                if (c.done) continue;
                if (c.owner == null) { Finish(c); continue; }
                bool ready;
                try { ready = Ready(c, end); } catch (Exception e) { Debug.LogException(e); Finish(c); continue; }
                if (ready) Step(c);
            }
            inEnd = false;
        }
    }
}
