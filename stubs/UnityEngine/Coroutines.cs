// Stand-in for Unity's coroutines: yield null (next frame), WaitForSeconds (game time), WaitForEndOfFrame, a nested
// IEnumerator or Coroutine (waited for); started coroutines run at once up to their first yield, then after Update each
// frame. They stop with StopCoroutine(s), when their behaviour is destroyed or its GameObject deactivated. Also Invoke.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unity also has WaitForFixedUpdate and WaitForSecondsRealtime, and lets coroutines yield
    /// WaitUntil, WaitWhile and other CustomYieldInstruction objects; this stub defines none of
    /// those types.
    /// </summary>
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal int resumeFrame;
        internal float resumeTime = float.NegativeInfinity;
        internal bool atEndOfFrame;
        internal Coroutine waitingOn;

        internal Coroutine()
        {
        }
    }

    internal static class Coroutines
    {
        sealed class Invocation
        {
            internal MonoBehaviour owner;
            internal string methodName;
            internal float due;
            internal float repeat;
        }

        static readonly List<Coroutine> running = new List<Coroutine>();
        static readonly List<Invocation> invokes = new List<Invocation>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) { return null; }
            if (!owner || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object is inactive or destroyed");
                return null;
            }
            Coroutine c = new Coroutine { owner = owner, routine = routine, methodName = methodName };
            c.stack.Push(routine);
            running.Add(c);
            Advance(c);
            return c;
        }

        // Runs the coroutine until it yields something to wait for, or ends.
        static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(c, false);
                    return;
                }
                if (c.done) { return; }
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) { Finish(c, true); return; }
                    continue;
                }
                object y = top.Current;
                IEnumerator nested = y as IEnumerator;
                Coroutine other = y as Coroutine;
                WaitForSeconds wait = y as WaitForSeconds;
                if (nested != null)
                {
                    c.stack.Push(nested);
                    continue;
                }
                if (other != null)
                {
                    if (other.done) { continue; }
                    c.waitingOn = other;
                    return;
                }
                if (y is WaitForEndOfFrame)
                {
                    c.atEndOfFrame = true;
                    c.resumeFrame = EngineHost.inFrame && !EngineHost.pastEndOfFrame ? Time.frameCount : Time.frameCount + 1;
                    return;
                }
                c.resumeFrame = Time.frameCount + 1;
                if (wait != null) { c.resumeTime = Time.time + wait.seconds; }
                return;
            }
        }

        static void Finish(Coroutine c, bool completed)
        {
            c.done = true;
            foreach (Coroutine w in running.ToArray())
            {
                if (w.waitingOn != c || w.done) { continue; }
                w.waitingOn = null;
                if (completed) { Advance(w); }
                else { w.resumeFrame = Time.frameCount + 1; }
            }
        }

        // The frame's pass after Update (endOfFrame false) or after OnGUI (endOfFrame true).
        internal static void Run(bool endOfFrame)
        {
            if (!endOfFrame) { RunInvokes(); }
            foreach (Coroutine c in running.ToArray())
            {
                if (c.done || c.waitingOn != null || c.atEndOfFrame != endOfFrame || c.resumeFrame > Time.frameCount) { continue; }
                if (Time.time < c.resumeTime - 1e-5f) { continue; }
                c.atEndOfFrame = false;
                c.resumeTime = float.NegativeInfinity;
                Advance(c);
            }
            running.RemoveAll(c => c.done);
        }

        internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> which)
        {
            foreach (Coroutine c in running.ToArray())
            {
                if (c.owner == (object)owner && !c.done && which(c)) { Finish(c, false); }
            }
        }

        internal static void AddInvoke(MonoBehaviour owner, string methodName, float time, float repeat)
        {
            invokes.Add(new Invocation { owner = owner, methodName = methodName, due = Time.time + time, repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string methodName)
        {
            invokes.RemoveAll(i => i.owner == (object)owner && (methodName == null || i.methodName == methodName));
        }

        internal static bool IsInvoking(MonoBehaviour owner, string methodName)
        {
            return invokes.Exists(i => i.owner == (object)owner && i.methodName == methodName);
        }

        static void RunInvokes()
        {
            foreach (Invocation i in invokes.ToArray())
            {
                if (Time.time < i.due - 1e-5f) { continue; }
                if (i.repeat > 0f) { i.due += i.repeat; }
                else { invokes.Remove(i); }
                if (!i.owner) { invokes.Remove(i); continue; }
                if (i.owner.isActiveAndEnabled || i.repeat <= 0f) { Messages.Send(i.owner, i.methodName); }
            }
        }

        internal static void Clear()
        {
            running.Clear();
            invokes.Clear();
        }
    }
}
