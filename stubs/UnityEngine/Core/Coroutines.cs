// Stand-in for UnityEngine's Coroutine and the engine's coroutine scheduler: a coroutine runs
// to its first yield at once, then resumes on the player loop according to what it yielded
// (null or anything else: next frame; WaitForSeconds: scaled time; WaitForEndOfFrame;
// WaitForFixedUpdate; another Coroutine: when it ends; an AsyncOperation: when done; an
// IEnumerator, CustomYieldInstruction included: run nested, the outer one going on when it ends).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { NextFrame, Seconds, EndOfFrame, FixedUpdate, Coroutine, AsyncOperation }

        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Root;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;
        internal bool m_Running;
        internal Wait m_Wait;
        internal int m_YieldFrame;
        internal float m_Until;
        internal Coroutine m_WaitingOn;
        internal AsyncOperation m_Operation;
        internal List<Coroutine> m_Waiters;

        internal Coroutine(MonoBehaviour owner, IEnumerator root)
        {
            m_Owner = owner;
            m_Root = root;
            m_Stack.Push(root);
        }
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> s_All = new List<Coroutine>();
        static List<Coroutine> s_EndOfFrame = new List<Coroutine>();
        static List<Coroutine> s_Fixed = new List<Coroutine>();

        public static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            s_All.Add(co);
            Step(co);
            return co;
        }

        public static void Stop(Coroutine co)
        {
            Finish(co);
        }

        public static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in s_All.ToArray())
                if (co.m_Owner == (object)owner && co.m_Root == routine) Finish(co);
        }

        public static void StopAll(MonoBehaviour owner)
        {
            if (s_All.Count == 0) return;
            foreach (var co in s_All.ToArray())
                if (co.m_Owner == (object)owner) Finish(co);
        }

        static void Finish(Coroutine co)
        {
            if (co.m_Done) return;
            co.m_Done = true;
            s_All.Remove(co);
            s_EndOfFrame.Remove(co);
            s_Fixed.Remove(co);
            var waiters = co.m_Waiters;
            co.m_Waiters = null;
            if (waiters == null) return;
            foreach (var w in waiters)
                if (!w.m_Done && w.m_WaitingOn == co) { w.m_WaitingOn = null; Step(w); }
        }

        // Runs the coroutine until it yields something to wait for, or ends.
        static void Step(Coroutine co)
        {
            if (co.m_Done || co.m_Running) return;
            co.m_Running = true;
            try
            {
                while (true)
                {
                    if (co.m_Done) return;
                    var top = co.m_Stack.Peek();
                    bool moved;
                    try
                    {
                        moved = top.MoveNext();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e, co.m_Owner);
                        co.m_Running = false;
                        Finish(co);
                        return;
                    }
                    if (co.m_Done) return; // stopped from inside its own body
                    if (!moved)
                    {
                        co.m_Stack.Pop();
                        if (co.m_Stack.Count == 0)
                        {
                            co.m_Running = false;
                            Finish(co);
                            return;
                        }
                        continue; // the outer enumerator goes on this same frame
                    }
                    object y = top.Current;
                    co.m_YieldFrame = Time.frameCount;
                    switch (y)
                    {
                        case null:
                            co.m_Wait = Coroutine.Wait.NextFrame;
                            return;
                        case WaitForSeconds w:
                            co.m_Wait = Coroutine.Wait.Seconds;
                            co.m_Until = Time.time + w.m_Seconds;
                            return;
                        case WaitForEndOfFrame _:
                            co.m_Wait = Coroutine.Wait.EndOfFrame;
                            s_EndOfFrame.Add(co);
                            return;
                        case WaitForFixedUpdate _:
                            co.m_Wait = Coroutine.Wait.FixedUpdate;
                            s_Fixed.Add(co);
                            return;
                        case Coroutine other:
                            if (other.m_Done || other == co) continue;
                            co.m_Wait = Coroutine.Wait.Coroutine;
                            co.m_WaitingOn = other;
                            (other.m_Waiters ??= new List<Coroutine>()).Add(co);
                            return;
                        case AsyncOperation op:
                            if (op.isDone) continue;
                            co.m_Wait = Coroutine.Wait.AsyncOperation;
                            co.m_Operation = op;
                            return;
                        case IEnumerator nested:
                            co.m_Stack.Push(nested);
                            continue;
                        default:
                            co.m_Wait = Coroutine.Wait.NextFrame;
                            return;
                    }
                }
            }
            finally
            {
                co.m_Running = false;
            }
        }

        // After Update: coroutines waiting on the next frame, on time, or on an operation.
        public static void RunUpdatePhase()
        {
            if (s_All.Count == 0) return;
            int frame = Time.frameCount;
            foreach (var co in s_All.ToArray())
            {
                if (co.m_Done || co.m_YieldFrame >= frame) continue;
                switch (co.m_Wait)
                {
                    case Coroutine.Wait.NextFrame:
                        Step(co);
                        break;
                    case Coroutine.Wait.Seconds:
                        if (Time.time >= co.m_Until) Step(co);
                        break;
                    case Coroutine.Wait.AsyncOperation:
                        if (co.m_Operation == null || co.m_Operation.isDone)
                        {
                            co.m_Operation = null;
                            Step(co);
                        }
                        break;
                }
            }
        }

        public static void RunEndOfFrame()
        {
            if (s_EndOfFrame.Count == 0) return;
            var list = s_EndOfFrame;
            s_EndOfFrame = new List<Coroutine>();
            foreach (var co in list)
                if (!co.m_Done) Step(co);
        }

        public static void RunAfterFixedUpdate()
        {
            if (s_Fixed.Count == 0) return;
            var list = s_Fixed;
            s_Fixed = new List<Coroutine>();
            foreach (var co in list)
                if (!co.m_Done) Step(co);
        }

        public static void Clear()
        {
            foreach (var co in s_All) co.m_Done = true;
            s_All.Clear();
            s_EndOfFrame.Clear();
            s_Fixed.Clear();
        }
    }

    // Invoke / InvokeRepeating: a method called by name after a delay in scaled time, checked
    // each frame after Update.
    internal static class Invokes
    {
        sealed class Entry
        {
            public MonoBehaviour Owner;
            public string Method;
            public float Time;
            public float Repeat;
            public bool Cancelled;
        }

        static readonly List<Entry> s_Entries = new List<Entry>();

        public static void Add(MonoBehaviour owner, string method, float delay, float repeat)
        {
            if (MessageCache.FindByName(owner.GetType(), method) == null)
            {
                Debug.LogError($"Trying to Invoke method: {owner.GetType().Name}.{method} couldn't be called.");
                return;
            }
            s_Entries.Add(new Entry { Owner = owner, Method = method, Time = UnityEngine.Time.time + Math.Max(0f, delay), Repeat = repeat });
        }

        public static void Cancel(MonoBehaviour owner, string method)
        {
            foreach (var e in s_Entries)
                if (e.Owner == (object)owner && e.Method == method) e.Cancelled = true;
            s_Entries.RemoveAll(e => e.Cancelled);
        }

        public static void CancelAll(MonoBehaviour owner)
        {
            if (s_Entries.Count == 0) return;
            foreach (var e in s_Entries)
                if (e.Owner == (object)owner) e.Cancelled = true;
            s_Entries.RemoveAll(e => e.Cancelled);
        }

        public static void Run()
        {
            if (s_Entries.Count == 0) return;
            float now = UnityEngine.Time.time;
            foreach (var e in s_Entries.ToArray())
            {
                if (e.Cancelled || now < e.Time) continue;
                if (e.Owner.m_Destroyed) { e.Cancelled = true; continue; }
                if (e.Repeat > 0f) e.Time += e.Repeat;
                else e.Cancelled = true;
                if (e.Owner.isActiveAndEnabled || e.Repeat <= 0f)
                    MessageCache.Call(MessageCache.FindByName(e.Owner.GetType(), e.Method), e.Owner);
            }
            s_Entries.RemoveAll(e => e.Cancelled);
        }

        public static void Clear() => s_Entries.Clear();
    }
}
