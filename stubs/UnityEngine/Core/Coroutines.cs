// Stand-in for the Unity engine's coroutines, yield instructions and AsyncOperation, so the game's scripts run outside the engine.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal IEnumerator rootRoutine;
        internal bool done;
        internal Coroutines.Wait wait;
        internal object waitOn;
        internal float resumeTime;
        internal int yieldFrame;

        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Unlike the engine's AsyncOperation, this stub has no public completed event, so nothing
        /// outside the class can set this handler.
        /// </summary>
        Action<AsyncOperation> m_Completed;
        bool m_IsDone;

        public bool isDone { get => m_IsDone; internal set => m_IsDone = value; }
        public bool allowSceneActivation { get; set; } = true;

        // Marks the operation finished and raises completed (used by the engine parts that run operations).
        internal void Complete()
        {
            if (m_IsDone) return;
            m_IsDone = true;
            var c = m_Completed;
            m_Completed = null;
            if (c != null)
            {
                try { c(this); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    internal static class Coroutines
    {
        internal enum Wait { NextFrame, Seconds, FixedUpdate, EndOfFrame, Custom, Coroutine, Async }

        static readonly List<Coroutine> s_All = new List<Coroutine>();

        internal static void Clear() => s_All.Clear();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var co = new Coroutine { owner = owner, rootRoutine = routine };
            co.stack.Push(routine);
            s_All.Add(co);
            Advance(co);
            return co;
        }

        internal static void Stop(Coroutine co)
        {
            if (co == null) return;
            co.done = true;
            co.stack.Clear();
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in s_All)
                if (co.owner == (object)owner && !co.done && (co.rootRoutine == routine || co.stack.Contains(routine))) Stop(co);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var co in s_All)
                if (co.owner == (object)owner) Stop(co);
        }

        // Runs the coroutine until its next yield and records what it waits for.
        static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                if (co.stack.Count == 0) { co.done = true; return; }
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e, co.owner);
                    Stop(co);
                    return;
                }
                if (co.done) return;
                if (!moved)
                {
                    co.stack.Pop();
                    continue;
                }
                object y = top.Current;
                co.yieldFrame = Time.frameCount;
                co.waitOn = y;
                switch (y)
                {
                    case null: co.wait = Wait.NextFrame; return;
                    case WaitForSeconds w: co.wait = Wait.Seconds; co.resumeTime = Time.time + w.m_Seconds; return;
                    case WaitForFixedUpdate _: co.wait = Wait.FixedUpdate; return;
                    case WaitForEndOfFrame _: co.wait = Wait.EndOfFrame; return;
                    case CustomYieldInstruction c:
                        if (KeepWaiting(co, c)) { co.wait = Wait.Custom; return; }
                        continue;
                    case Coroutine other:
                        if (other.done || other == co) continue;
                        co.wait = Wait.Coroutine; return;
                    case AsyncOperation op:
                        if (op.isDone) { co.wait = Wait.NextFrame; return; }
                        co.wait = Wait.Async; return;
                    case IEnumerator nested:
                        co.stack.Push(nested);
                        continue;
                    default: co.wait = Wait.NextFrame; return;
                }
            }
        }

        static bool KeepWaiting(Coroutine co, CustomYieldInstruction c)
        {
            try { return c.keepWaiting; }
            catch (Exception e)
            {
                Debug.LogException(e, co.owner);
                Stop(co);
                return false;
            }
        }

        static bool Alive(Coroutine co)
        {
            var o = co.owner;
            return !co.done && Object.IsAlive(o) && o.m_GameObject != null && o.m_GameObject.activeInHierarchy;
        }

        // Resumes the coroutines whose wait of this kind of phase is over.
        internal static void Tick(bool fixedPhase, bool endOfFrame)
        {
            if (s_All.Count == 0) return;
            var snapshot = s_All.ToArray();
            foreach (var co in snapshot)
            {
                if (!Alive(co)) { co.done = true; continue; }
                bool resume = false;
                switch (co.wait)
                {
                    case Wait.FixedUpdate: resume = fixedPhase; break;
                    case Wait.EndOfFrame: resume = endOfFrame; break;
                    default:
                        if (fixedPhase || endOfFrame || co.yieldFrame >= Time.frameCount) break;
                        switch (co.wait)
                        {
                            case Wait.NextFrame: resume = true; break;
                            case Wait.Seconds: resume = Time.time >= co.resumeTime; break;
                            case Wait.Custom: resume = !KeepWaiting(co, (CustomYieldInstruction)co.waitOn); break;
                            case Wait.Coroutine: resume = ((Coroutine)co.waitOn).done; break;
                            case Wait.Async: resume = ((AsyncOperation)co.waitOn).isDone; break;
                        }
                        break;
                }
                if (resume && !co.done) Advance(co);
            }
            s_All.RemoveAll(c => c.done);
        }
    }
}
