// Stands in for Cysharp UniTask's link to the Unity player loop: hooks the engine stand-in's EngineLoop phases, clocks, main thread and log.
using System;
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    /// <summary>Everything the UniTask stand-in asks of the engine, in one place.</summary>
    internal static class EngineBridge
    {
        private static readonly object Gate = new object();
        private static bool _hooked;

        /// <summary>Subscribes the runner to the engine loop's phases, once.</summary>
        public static void EnsureHooked()
        {
            if (Volatile.Read(ref _hooked)) return;
            lock (Gate)
            {
                if (_hooked) return;
                EngineLoop.EarlyUpdate += () =>
                {
                    DestroyWatch.Poll();
                    PlayerLoopRunner.Run(PlayerLoopRunner.PhaseEarly);
                };
                EngineLoop.PreLateUpdate += () => PlayerLoopRunner.Run(PlayerLoopRunner.PhaseAfterUpdate);
                EngineLoop.PostLateUpdate += () => PlayerLoopRunner.Run(PlayerLoopRunner.PhaseAfterLateUpdate);
                EngineLoop.Resetting += () =>
                {
                    DestroyWatch.Poll();
                    DestroyWatch.Clear();
                    PlayerLoopRunner.Clear();
                };
                Volatile.Write(ref _hooked, true);
            }
        }

        public static int FrameCount => Time.frameCount;

        public static float DeltaTime => Time.deltaTime;

        public static float UnscaledDeltaTime => Time.unscaledDeltaTime;

        public static double RealtimeSinceStartup => Time.realtimeSinceStartupAsDouble;

        /// <summary>True on the thread that runs the engine loop.</summary>
        public static bool IsMainThread
        {
            get
            {
                var main = EngineLoop.MainThread;
                return main != null && main == Thread.CurrentThread;
            }
        }

        /// <summary>Runs on the main loop: posted to the engine's SynchronizationContext.</summary>
        public static void PostToMainThread(Action action) => EngineLoop.Post(action);

        /// <summary>
        /// From the main thread: runs the work posted to the engine's SynchronizationContext
        /// (continuations waiting to resume there). False when there was none.
        /// </summary>
        public static bool RunQueuedWork()
        {
            if (!IsMainThread) return false;
            var context = EngineLoop.SynchronizationContext;
            if (context.PendingCount == 0) return false;
            context.ExecutePending();
            return true;
        }

        public static void LogException(Exception exception)
        {
            if (exception != null) Debug.LogException(exception);
        }
    }
}
