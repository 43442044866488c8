// Stands in for Cysharp UniTask's static waits: Yield, NextFrame, Delay, WaitUntil, WaitWhile, WhenAll and the thread switches.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Cysharp.Threading.Tasks
{
    public readonly partial struct UniTask
    {
        // ---- frames ----

        /// <summary>Resumes on the main loop at the given timing, the next time it comes round.</summary>
        public static UniTask Yield() => Yield(PlayerLoopTiming.Update, CancellationToken.None);

        public static UniTask Yield(PlayerLoopTiming timing) => Yield(timing, CancellationToken.None);

        public static UniTask Yield(CancellationToken cancellationToken) => Yield(PlayerLoopTiming.Update, cancellationToken);

        public static UniTask Yield(PlayerLoopTiming timing, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested) return FromCanceled(cancellationToken);
            var promise = new VoidPromise();
            PlayerLoopRunner.Add(timing, () =>
            {
                if (cancellationToken.IsCancellationRequested) promise.TrySetCanceled(cancellationToken);
                else promise.TrySetResult();
                return false;
            });
            return new UniTask(promise);
        }

        /// <summary>Resumes on the main loop in a later frame than the one it is called in.</summary>
        public static UniTask NextFrame() => NextFrame(PlayerLoopTiming.Update, CancellationToken.None);

        public static UniTask NextFrame(PlayerLoopTiming timing) => NextFrame(timing, CancellationToken.None);

        public static UniTask NextFrame(CancellationToken cancellationToken) => NextFrame(PlayerLoopTiming.Update, cancellationToken);

        public static UniTask NextFrame(PlayerLoopTiming timing, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested) return FromCanceled(cancellationToken);
            var promise = new VoidPromise();
            int startFrame = EngineBridge.FrameCount;
            PlayerLoopRunner.Add(timing, () =>
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    promise.TrySetCanceled(cancellationToken);
                    return false;
                }
                if (EngineBridge.FrameCount == startFrame) return true;
                promise.TrySetResult();
                return false;
            });
            return new UniTask(promise);
        }

        // ---- time ----

        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false,
            PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default) =>
            Delay(TimeSpan.FromMilliseconds(millisecondsDelay), ignoreTimeScale, delayTiming, cancellationToken);

        public static UniTask Delay(TimeSpan delayTimeSpan, bool ignoreTimeScale = false,
            PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default) =>
            Delay(delayTimeSpan, ignoreTimeScale ? DelayType.UnscaledDeltaTime : DelayType.DeltaTime, delayTiming, cancellationToken);

        public static UniTask Delay(int millisecondsDelay, DelayType delayType,
            PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default) =>
            Delay(TimeSpan.FromMilliseconds(millisecondsDelay), delayType, delayTiming, cancellationToken);

        /// <summary>
        /// Resumes on the main loop once the given time has passed on the chosen clock. Game time
        /// is counted from the frames after the call (the frame it is called in has already had
        /// its time step), so 100 ms at 60 frames a second end six frames later. A negative delay
        /// counts as none.
        /// </summary>
        public static UniTask Delay(TimeSpan delayTimeSpan, DelayType delayType,
            PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested) return FromCanceled(cancellationToken);
            var promise = new VoidPromise();
            PlayerLoopRunner.Add(delayTiming, DelayStep(promise, delayTimeSpan, delayType, cancellationToken));
            return new UniTask(promise);
        }

        /// <summary>
        /// A per-frame step that finishes the promise when the time is up. Realtime reads the
        /// engine's realtimeSinceStartup (the wall clock, or the loop's own clock when the loop
        /// runs on fixed steps).
        /// </summary>
        internal static Func<bool> DelayStep(VoidPromise promise, TimeSpan delay, DelayType delayType, CancellationToken cancellationToken)
        {
            double target = Math.Max(0d, delay.TotalSeconds);
            // Game clocks are floats: a few microseconds of slack keep 6 steps of 1/60 s from
            // falling short of 0.1 s.
            const double slack = 1e-5;
            int startFrame = EngineBridge.FrameCount;
            double startRealtime = EngineBridge.RealtimeSinceStartup;
            double elapsed = 0d;
            return () =>
            {
                if (promise.IsCompleted) return false;
                if (cancellationToken.IsCancellationRequested)
                {
                    promise.TrySetCanceled(cancellationToken);
                    return false;
                }
                if (delayType == DelayType.Realtime)
                {
                    elapsed = EngineBridge.RealtimeSinceStartup - startRealtime;
                }
                else if (EngineBridge.FrameCount != startFrame)
                {
                    elapsed += delayType == DelayType.UnscaledDeltaTime ? EngineBridge.UnscaledDeltaTime : EngineBridge.DeltaTime;
                }
                if (elapsed + slack < target) return true;
                promise.TrySetResult();
                return false;
            };
        }

        // ---- conditions ----

        /// <summary>
        /// Finishes once the predicate is true: at once when it already is, else at the first
        /// frame (at the given timing) where it becomes so.
        /// </summary>
        public static UniTask WaitUntil(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update,
            CancellationToken cancellationToken = default) =>
            WaitFor(predicate, true, timing, cancellationToken);

        /// <summary>Finishes once the predicate is false: at once when it already is.</summary>
        public static UniTask WaitWhile(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update,
            CancellationToken cancellationToken = default) =>
            WaitFor(predicate, false, timing, cancellationToken);

        private static UniTask WaitFor(Func<bool> predicate, bool until, PlayerLoopTiming timing, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested) return FromCanceled(cancellationToken);
            try
            {
                if (predicate() == until) return CompletedTask;
            }
            catch (Exception exception)
            {
                return FromException(exception);
            }
            var promise = new VoidPromise();
            PlayerLoopRunner.Add(timing, () =>
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    promise.TrySetCanceled(cancellationToken);
                    return false;
                }
                try
                {
                    if (predicate() != until) return true;
                }
                catch (Exception exception)
                {
                    promise.TrySetException(exception);
                    return false;
                }
                promise.TrySetResult();
                return false;
            });
            return new UniTask(promise);
        }

        // ---- combinations ----

        public static UniTask WhenAll(params UniTask[] tasks) => WhenAll((IEnumerable<UniTask>)tasks);

        /// <summary>Finishes when every task has; fails with the first failure.</summary>
        public static UniTask WhenAll(IEnumerable<UniTask> tasks)
        {
            var pending = new List<Promise>();
            foreach (var task in tasks)
            {
                if (task.Source == null) continue;
                if (task.Source.IsCompleted && task.Source.Status == UniTaskStatus.Succeeded) continue;
                pending.Add(task.Source);
            }
            if (pending.Count == 0) return CompletedTask;

            var promise = new VoidPromise();
            int remaining = pending.Count;
            foreach (var source in pending)
            {
                var item = source;
                item.OnCompletedInline(() =>
                {
                    if (item.Status != UniTaskStatus.Succeeded)
                    {
                        if (item.Status == UniTaskStatus.Canceled) promise.TrySetCanceled((OperationCanceledException)item.Error);
                        else promise.TrySetException(item.Error);
                    }
                    if (Interlocked.Decrement(ref remaining) == 0) promise.TrySetResult();
                });
            }
            return new UniTask(promise);
        }

        public static UniTask<T[]> WhenAll<T>(params UniTask<T>[] tasks) => WhenAll((IEnumerable<UniTask<T>>)tasks);

        /// <summary>Finishes with every task's value, in order, when all have; fails with the first failure.</summary>
        public static UniTask<T[]> WhenAll<T>(IEnumerable<UniTask<T>> tasks)
        {
            var list = new List<UniTask<T>>(tasks);
            var results = new T[list.Count];
            var promise = new Promise<T[]>();
            int remaining = list.Count + 1;
            for (int i = 0; i < list.Count; i++)
            {
                int index = i;
                var task = list[i];
                void Collect()
                {
                    try
                    {
                        results[index] = task.GetAwaiter().GetResult();
                    }
                    catch (Exception exception)
                    {
                        promise.TrySetException(exception);
                    }
                    if (Interlocked.Decrement(ref remaining) == 0) promise.TrySetResult(results);
                }
                if (task.Source == null || task.Source.IsCompleted) Collect();
                else task.Source.OnCompletedInline(Collect);
            }
            if (Interlocked.Decrement(ref remaining) == 0) promise.TrySetResult(results);
            return new UniTask<T[]>(promise);
        }

        // ---- threads ----

        /// <summary>Continues on a thread-pool thread.</summary>
        public static SwitchToThreadPoolAwaitable SwitchToThreadPool() => default;

        /// <summary>Continues on the engine's main loop: at once when already there, else posted to it.</summary>
        public static SwitchToMainThreadAwaitable SwitchToMainThread(CancellationToken cancellationToken = default) =>
            new SwitchToMainThreadAwaitable(cancellationToken);
    }

    public readonly struct SwitchToThreadPoolAwaitable
    {
        public Awaiter GetAwaiter() => default;

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            public bool IsCompleted => false;

            public void GetResult()
            {
            }

            public void OnCompleted(Action continuation) =>
                ThreadPool.QueueUserWorkItem(state => ((Action)state)(), continuation);

            public void UnsafeOnCompleted(Action continuation) =>
                ThreadPool.UnsafeQueueUserWorkItem(state => ((Action)state)(), continuation);
        }
    }

    public readonly struct SwitchToMainThreadAwaitable
    {
        private readonly CancellationToken _cancellationToken;

        public SwitchToMainThreadAwaitable(CancellationToken cancellationToken)
        {
            _cancellationToken = cancellationToken;
        }

        public Awaiter GetAwaiter() => new Awaiter(_cancellationToken);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly CancellationToken _cancellationToken;

            public Awaiter(CancellationToken cancellationToken)
            {
                _cancellationToken = cancellationToken;
            }

            public bool IsCompleted => EngineBridge.IsMainThread;

            public void GetResult() => _cancellationToken.ThrowIfCancellationRequested();

            public void OnCompleted(Action continuation) => EngineBridge.PostToMainThread(continuation);

            public void UnsafeOnCompleted(Action continuation) => EngineBridge.PostToMainThread(continuation);
        }
    }
}
