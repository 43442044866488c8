// Stands in for Cysharp UniTask's task extensions: Forget, SuppressCancellationThrow, TimeoutWithoutException, AttachExternalCancellation, ToCoroutine.
using System;
using System.Collections;
using System.Threading;

namespace Cysharp.Threading.Tasks
{
    public static class UniTaskExtensions
    {
        // ---- Forget ----

        /// <summary>Lets the task run on unobserved; a failure (not a cancellation) is logged.</summary>
        public static void Forget(this UniTask task)
        {
            if (task.Source != null) LogFailureWhenDone(task.Source);
        }

        public static void Forget<T>(this UniTask<T> task)
        {
            if (task.Source != null) LogFailureWhenDone(task.Source);
        }

        private static void LogFailureWhenDone(Promise source)
        {
            source.OnCompletedInline(() =>
            {
                // Only a fault is reported, so a canceled task is always dropped, unlike UniTask,
                // whose UniTaskScheduler also reports cancellations when
                // PropagateOperationCanceledException is set.
                if (source.Status == UniTaskStatus.Faulted) EngineBridge.LogException(source.Error);
            });
        }

        // ---- cancellation ----

        /// <summary>Turns a cancellation into the value true instead of an exception; false when it ran to the end.</summary>
        public static UniTask<bool> SuppressCancellationThrow(this UniTask task)
        {
            var source = task.Source;
            if (source == null) return new UniTask<bool>(false);
            var promise = new Promise<bool>();
            source.OnCompletedInline(() =>
            {
                switch (source.Status)
                {
                    case UniTaskStatus.Canceled:
                        promise.TrySetResult(true);
                        break;
                    case UniTaskStatus.Faulted:
                        promise.TrySetException(source.Error);
                        break;
                    default:
                        promise.TrySetResult(false);
                        break;
                }
            });
            return new UniTask<bool>(promise);
        }

        public static UniTask<(bool IsCanceled, T Result)> SuppressCancellationThrow<T>(this UniTask<T> task)
        {
            var source = task.Source;
            if (source == null) return new UniTask<(bool, T)>((false, task.GetAwaiter().GetResult()));
            var promise = new Promise<(bool, T)>();
            source.OnCompletedInline(() =>
            {
                switch (source.Status)
                {
                    case UniTaskStatus.Canceled:
                        promise.TrySetResult((true, default));
                        break;
                    case UniTaskStatus.Faulted:
                        promise.TrySetException(source.Error);
                        break;
                    default:
                        promise.TrySetResult((false, source.GetResult()));
                        break;
                }
            });
            return new UniTask<(bool IsCanceled, T Result)>(promise);
        }

        /// <summary>The same task, but canceled as soon as the token is, even if the task itself goes on.</summary>
        public static UniTask AttachExternalCancellation(this UniTask task, CancellationToken cancellationToken)
        {
            if (!cancellationToken.CanBeCanceled) return task;
            if (cancellationToken.IsCancellationRequested) return UniTask.FromCanceled(cancellationToken);
            var source = task.Source;
            if (source == null || source.IsCompleted) return task;
            var promise = new VoidPromise();
            var registration = cancellationToken.Register(() => promise.TrySetCanceled(cancellationToken));
            source.OnCompletedInline(() =>
            {
                registration.Dispose();
                CopyOutcome(source, promise);
            });
            return new UniTask(promise);
        }

        public static UniTask<T> AttachExternalCancellation<T>(this UniTask<T> task, CancellationToken cancellationToken)
        {
            if (!cancellationToken.CanBeCanceled) return task;
            if (cancellationToken.IsCancellationRequested) return UniTask.FromCanceled<T>(cancellationToken);
            var source = task.Source;
            if (source == null || source.IsCompleted) return task;
            var promise = new Promise<T>();
            var registration = cancellationToken.Register(() => promise.TrySetCanceled(cancellationToken));
            source.OnCompletedInline(() =>
            {
                registration.Dispose();
                if (source.Status == UniTaskStatus.Succeeded) promise.TrySetResult(source.GetResult());
                else CopyFailure(source, promise);
            });
            return new UniTask<T>(promise);
        }

        private static void CopyOutcome(Promise from, VoidPromise to)
        {
            if (from.Status == UniTaskStatus.Succeeded) to.TrySetResult();
            else CopyFailure(from, to);
        }

        /// <summary>Passes a finished task's cancellation or failure on to another promise.</summary>
        private static void CopyFailure(Promise from, Promise to)
        {
            if (from.Status == UniTaskStatus.Canceled) to.TrySetCanceled((OperationCanceledException)from.Error);
            else to.TrySetException(from.Error);
        }

        // ---- timeouts ----

        /// <summary>
        /// Waits for the task at most the given time on the chosen clock. The value is true when
        /// the time ran out first (the task goes on unobserved, and the given source, if any, is
        /// canceled), false when the task finished; a failure or cancellation of the task is
        /// thrown.
        /// </summary>
        public static UniTask<bool> TimeoutWithoutException(this UniTask task, TimeSpan timeout,
            DelayType delayType = DelayType.DeltaTime, PlayerLoopTiming timeoutCheckTiming = PlayerLoopTiming.Update,
            CancellationTokenSource taskCancellationTokenSource = null)
        {
            var source = task.Source;
            if (source == null) return new UniTask<bool>(false);
            var promise = new Promise<bool>();
            source.OnCompletedInline(() =>
            {
                if (source.Status == UniTaskStatus.Succeeded) promise.TrySetResult(false);
                else CopyFailure(source, promise);
            });
            if (!promise.IsCompleted)
            {
                StartTimer(promise, timeout, delayType, timeoutCheckTiming, () =>
                {
                    if (promise.TrySetResult(true)) CancelQuietly(taskCancellationTokenSource);
                });
            }
            return new UniTask<bool>(promise);
        }

        /// <summary>As above, with the task's value: (true, default) when the time ran out, else (false, value).</summary>
        public static UniTask<(bool IsTimeout, T Result)> TimeoutWithoutException<T>(this UniTask<T> task, TimeSpan timeout,
            DelayType delayType = DelayType.DeltaTime, PlayerLoopTiming timeoutCheckTiming = PlayerLoopTiming.Update,
            CancellationTokenSource taskCancellationTokenSource = null)
        {
            var source = task.Source;
            if (source == null) return new UniTask<(bool, T)>((false, task.GetAwaiter().GetResult()));
            var promise = new Promise<(bool, T)>();
            source.OnCompletedInline(() =>
            {
                if (source.Status == UniTaskStatus.Succeeded) promise.TrySetResult((false, source.GetResult()));
                else CopyFailure(source, promise);
            });
            if (!promise.IsCompleted)
            {
                StartTimer(promise, timeout, delayType, timeoutCheckTiming, () =>
                {
                    if (promise.TrySetResult((true, default))) CancelQuietly(taskCancellationTokenSource);
                });
            }
            return new UniTask<(bool IsTimeout, T Result)>(promise);
        }

        /// <summary>Runs onTimeout when the delay ends, unless the watched promise finished before.</summary>
        private static void StartTimer(Promise watched, TimeSpan timeout, DelayType delayType, PlayerLoopTiming timing, Action onTimeout)
        {
            var timer = new VoidPromise();
            var step = UniTask.DelayStep(timer, timeout, delayType, CancellationToken.None);
            PlayerLoopRunner.Add(timing, () =>
            {
                if (watched.IsCompleted) return false;
                if (step()) return true;
                onTimeout();
                return false;
            });
        }

        private static void CancelQuietly(CancellationTokenSource source)
        {
            if (source == null) return;
            try
            {
                source.Cancel();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        // ---- coroutines ----

        /// <summary>A coroutine that waits, a frame at a time, for the task; a failure goes to the handler, or is thrown.</summary>
        public static IEnumerator ToCoroutine(this UniTask task, Action<Exception> exceptionHandler = null)
        {
            var source = task.Source;
            while (source != null && !source.IsCompleted) yield return null;
            if (source != null && source.Status != UniTaskStatus.Succeeded)
            {
                if (exceptionHandler != null) exceptionHandler(source.Error);
                else source.ThrowIfNotSucceeded();
            }
        }

        public static IEnumerator ToCoroutine<T>(this UniTask<T> task, Action<T> resultHandler = null, Action<Exception> exceptionHandler = null)
        {
            var source = task.Source;
            while (source != null && !source.IsCompleted) yield return null;
            if (source != null && source.Status != UniTaskStatus.Succeeded)
            {
                if (exceptionHandler != null) exceptionHandler(source.Error);
                else source.ThrowIfNotSucceeded();
                yield break;
            }
            resultHandler?.Invoke(task.GetAwaiter().GetResult());
        }
    }
}
