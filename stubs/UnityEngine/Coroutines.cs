// Stand-in for Unity's engine API: coroutines and yield instructions (Coroutine, WaitForSeconds,
// WaitForEndOfFrame, CustomYieldInstruction, AsyncOperation) and MonoBehaviour.Invoke timers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Coroutines keeps one global list of running routines and one of pending Invoke timers.
    /// Resume runs for the Update phase and again with endOfFrame set, and it steps each routine
    /// whose yielded wait Ready finds over. RunInvokes fires the timers that are due.
    /// </summary>
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal string m_MethodName;
        internal object m_Wait;
        internal float m_ResumeAt;
        internal int m_AdvancedFrame;
        internal bool m_Done;
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    /// <summary>
    /// Ready has no case for this type, so it resumes on the next frame like a null yield, not
    /// after a physics step as in Unity.
    /// </summary>
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => m_Predicate();
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float m_Until;
        public WaitForSecondsRealtime(float time) { m_Until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < m_Until;
    }

    /// <summary>An operation that finishes later; the loop polls pending ones at the start of each frame and
    /// raises completed on the main thread.</summary>
    public class AsyncOperation : YieldInstruction
    {
        internal static readonly List<AsyncOperation> s_Pending = new List<AsyncOperation>();
        bool m_Done;
        Action<AsyncOperation> m_Completed;
        internal float m_Progress;
        public AsyncOperation() { s_Pending.Add(this); }
        public bool isDone => m_Done;
        public float progress => m_Done ? 1f : m_Progress;
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed
        {
            add { if (m_Done) value?.Invoke(this); else m_Completed += value; }
            remove => m_Completed -= value;
        }
        /// <summary>Returns true when the work is finished; subclasses look at their task.</summary>
        internal virtual bool Poll() => true;
        internal void Complete()
        {
            if (m_Done) return;
            m_Done = true; s_Pending.Remove(this);
            try { m_Completed?.Invoke(this); } catch (Exception e) { Debug.LogUncaught(e); }
        }
        internal static void PollAll()
        {
            foreach (var op in s_Pending.ToArray())
            {
                bool done;
                try { done = op.Poll(); } catch (Exception e) { Debug.LogException(e); done = true; }
                if (done) op.Complete();
            }
        }
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> s_Running = new List<Coroutine>();
        class Pending { public MonoBehaviour owner; public string method; public float at, repeat; }
        static readonly List<Pending> s_Invokes = new List<Pending>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) { Debug.LogError("Coroutine couldn't be started: routine is null"); return null; }
            if (owner == null || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner?.name}' is inactive!");
                return null;
            }
            var co = new Coroutine { m_Owner = owner, m_Routine = routine, m_MethodName = methodName };
            s_Running.Add(co);
            Advance(co);
            return co;
        }

        static void Advance(Coroutine co)
        {
            co.m_AdvancedFrame = EngineLoop.FrameCount;
            co.m_Wait = null;
            try
            {
                if (!co.m_Routine.MoveNext())
                {
                    // a coroutine that yielded this one goes on at once, as in Unity
                    Finish(co);
                    foreach (var parent in s_Running.Where(c => c.m_Wait == co).ToList()) Advance(parent);
                    return;
                }
            }
            catch (Exception e) { Debug.LogUncaught(e); Finish(co); return; }
            var w = co.m_Routine.Current;
            if (w is IEnumerator ie && !(w is CustomYieldInstruction)) w = Start(co.m_Owner, ie, null);
            if (w is WaitForSeconds ws) co.m_ResumeAt = Time.time + ws.m_Seconds;
            co.m_Wait = w;
        }

        static void Finish(Coroutine co) { co.m_Done = true; s_Running.Remove(co); }

        static bool Ready(Coroutine co, bool endOfFrame)
        {
            bool nextFrame = co.m_AdvancedFrame < EngineLoop.FrameCount;
            switch (co.m_Wait)
            {
                case WaitForEndOfFrame _: return endOfFrame;
                case WaitForSeconds _: return !endOfFrame && nextFrame && Time.time >= co.m_ResumeAt - 1e-5f;
                case Coroutine c: return c.m_Done;
                case AsyncOperation op: return op.isDone;
                case CustomYieldInstruction cy: return !endOfFrame && !cy.keepWaiting;
                default: return !endOfFrame && nextFrame;
            }
        }

        /// <summary>Resumes every coroutine whose wait is over (the Update phase, or the end of the frame).</summary>
        internal static void Resume(bool endOfFrame)
        {
            foreach (var co in s_Running.ToArray())
                if (!co.m_Done && Ready(co, endOfFrame)) Advance(co);
        }

        internal static void Stop(MonoBehaviour owner, Coroutine co) { if (co != null) Finish(co); }
        internal static void Stop(MonoBehaviour owner, IEnumerator routine) { foreach (var co in s_Running.Where(c => c.m_Routine == routine).ToList()) Finish(co); }
        internal static void Stop(MonoBehaviour owner, string name) { foreach (var co in s_Running.Where(c => c.m_Owner == (object)owner && c.m_MethodName == name).ToList()) Finish(co); }
        internal static void StopAll(MonoBehaviour owner) { foreach (var co in s_Running.Where(c => c.m_Owner == (object)owner).ToList()) Finish(co); }

        internal static void Invoke(MonoBehaviour owner, string method, float time, float repeat) =>
            s_Invokes.Add(new Pending { owner = owner, method = method, at = Time.time + time, repeat = repeat });
        internal static void CancelInvoke(MonoBehaviour owner, string method) => s_Invokes.RemoveAll(p => p.owner == (object)owner && (method == null || p.method == method));
        internal static bool IsInvoking(MonoBehaviour owner, string method) => s_Invokes.Any(p => p.owner == (object)owner && (method == null || p.method == method));
        internal static void RunInvokes()
        {
            foreach (var p in s_Invokes.ToArray())
            {
                if (p.owner.m_Destroyed) { s_Invokes.Remove(p); continue; }
                if (Time.time + 1e-5f < p.at) continue;
                if (p.repeat > 0) p.at += p.repeat; else s_Invokes.Remove(p);
                EngineLoop.SendMessageTo(p.owner, p.method);
            }
        }

        internal static void Reset() { foreach (var co in s_Running) co.m_Done = true; s_Running.Clear(); s_Invokes.Clear(); }
    }
}
