// Stands in for Cysharp UniTask's player-loop plumbing: PlayerLoopTiming, DelayType and the per-frame runner that drives Yield, Delay and WaitUntil.
using System;
using System.Collections.Generic;

namespace Cysharp.Threading.Tasks
{
    /// <summary>Where in the frame a continuation resumes.</summary>
    public enum PlayerLoopTiming
    {
        EarlyUpdate = 2,
        FixedUpdate = 4,
        Update = 8,
        PreLateUpdate = 10,
        PostLateUpdate = 12,
        LastPostLateUpdate = 13
    }

    /// <summary>Which clock a Delay counts.</summary>
    public enum DelayType
    {
        /// <summary>Scaled game time: the sum of Time.deltaTime.</summary>
        DeltaTime,
        /// <summary>Game time without time scale: the sum of Time.unscaledDeltaTime.</summary>
        UnscaledDeltaTime,
        /// <summary>Wall-clock time, checked once a frame.</summary>
        Realtime
    }

    /// <summary>
    /// Runs waiting steps on the engine's main loop. Each timing maps to one of the loop's
    /// phases: the early phase (before scripts' Update) for EarlyUpdate, FixedUpdate and Update,
    /// the phase after Update for PreLateUpdate, and the phase after LateUpdate for the
    /// PostLateUpdate timings. A step returns true to be run again next frame. A step added while
    /// its phase runs waits for the next frame, so a loop that awaits Yield again and again moves
    /// on one frame at a time.
    /// </summary>
    internal static class PlayerLoopRunner
    {
        internal const int PhaseEarly = 0;
        internal const int PhaseAfterUpdate = 1;
        internal const int PhaseAfterLateUpdate = 2;
        private const int PhaseCount = 3;

        private static readonly object Gate = new object();
        private static readonly List<Func<bool>>[] Incoming = NewLists();
        private static readonly List<Func<bool>>[] Running = NewLists();
        private static readonly List<Func<bool>>[] Survivors = NewLists();

        private static List<Func<bool>>[] NewLists()
        {
            var lists = new List<Func<bool>>[PhaseCount];
            for (int i = 0; i < PhaseCount; i++) lists[i] = new List<Func<bool>>();
            return lists;
        }

        internal static int PhaseOf(PlayerLoopTiming timing)
        {
            switch (timing)
            {
                case PlayerLoopTiming.PreLateUpdate:
                    return PhaseAfterUpdate;
                case PlayerLoopTiming.PostLateUpdate:
                case PlayerLoopTiming.LastPostLateUpdate:
                    return PhaseAfterLateUpdate;
                default:
                    return PhaseEarly;
            }
        }

        /// <summary>Adds a step; safe from any thread.</summary>
        public static void Add(PlayerLoopTiming timing, Func<bool> step)
        {
            EngineBridge.EnsureHooked();
            lock (Gate)
            {
                Incoming[PhaseOf(timing)].Add(step);
            }
        }

        /// <summary>Called by the engine loop in each phase.</summary>
        internal static void Run(int phase)
        {
            var running = Running[phase];
            lock (Gate)
            {
                running.AddRange(Incoming[phase]);
                Incoming[phase].Clear();
            }
            if (running.Count == 0) return;

            var survivors = Survivors[phase];
            survivors.Clear();
            // The lists are swapped before the steps run, so a step that re-enters this phase
            // (through a nested frame) finds a consistent state.
            var batch = running;
            Running[phase] = survivors;
            Survivors[phase] = batch;
            foreach (var step in batch)
            {
                bool again;
                try
                {
                    again = step();
                }
                catch (Exception exception)
                {
                    EngineBridge.LogException(exception);
                    again = false;
                }
                if (again) Running[phase].Add(step);
            }
            batch.Clear();
        }

        /// <summary>Drops every waiting step (the engine loop was reset).</summary>
        internal static void Clear()
        {
            lock (Gate)
            {
                for (int i = 0; i < PhaseCount; i++)
                {
                    Incoming[i].Clear();
                    Running[i].Clear();
                    Survivors[i].Clear();
                }
            }
        }
    }
}
