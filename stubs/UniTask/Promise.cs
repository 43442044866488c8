// Stands in for the completion core behind Cysharp UniTask: a one-shot result that any number of awaiters may wait on.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Cysharp.Threading.Tasks
{
    /// <summary>The state a UniTask is in.</summary>
    public enum UniTaskStatus
    {
        Pending = 0,
        Succeeded = 1,
        Faulted = 2,
        Canceled = 3
    }

    /// <summary>
    /// The shared completion state of a pending UniTask. It completes once (result, exception or
    /// cancellation). Continuations registered through <see cref="OnCompleted"/> remember the
    /// SynchronizationContext that was current when they were registered: when the completion
    /// happens under that same context (the engine's main loop, normally) they run at once, in
    /// the completing call; otherwise they are posted to it, so code awaiting on the main loop
    /// always resumes on the main loop.
    /// </summary>
    internal class Promise
    {
        private readonly object _gate = new object();
        private int _status; // UniTaskStatus
        private ExceptionDispatchInfo _error;
        private OperationCanceledException _canceled;
        private List<Continuation> _continuations;
        private ManualResetEventSlim _signal;

        private readonly struct Continuation
        {
            public readonly Action Action;
            public readonly SynchronizationContext Context;
            public Continuation(Action action, SynchronizationContext context)
            {
                Action = action;
                Context = context;
            }
        }

        public UniTaskStatus Status => (UniTaskStatus)Volatile.Read(ref _status);
        public bool IsCompleted => Status != UniTaskStatus.Pending;

        internal Exception Error => _error?.SourceException ?? _canceled;

        private int _claimed;

        /// <summary>Only the first completer gets true; it then stores its outcome and publishes it.</summary>
        protected bool TryClaim() => Interlocked.Exchange(ref _claimed, 1) == 0;

        protected bool TryComplete(UniTaskStatus status, Exception error)
        {
            if (!TryClaim()) return false;
            Publish(status, error);
            return true;
        }

        protected void Publish(UniTaskStatus status, Exception error)
        {
            List<Continuation> toRun;
            lock (_gate)
            {
                if (status == UniTaskStatus.Faulted) _error = ExceptionDispatchInfo.Capture(error);
                if (status == UniTaskStatus.Canceled) _canceled = error as OperationCanceledException ?? new OperationCanceledException();
                Volatile.Write(ref _status, (int)status);
                toRun = _continuations;
                _continuations = null;
                _signal?.Set();
            }
            if (toRun != null)
            {
                foreach (var continuation in toRun) Dispatch(continuation);
            }
        }

        public bool TrySetCanceled(CancellationToken token = default) =>
            TryComplete(UniTaskStatus.Canceled, new OperationCanceledException(token));

        public bool TrySetCanceled(OperationCanceledException exception) =>
            TryComplete(UniTaskStatus.Canceled, exception);

        public bool TrySetException(Exception exception)
        {
            if (exception is OperationCanceledException canceled) return TrySetCanceled(canceled);
            return TryComplete(UniTaskStatus.Faulted, exception);
        }

        /// <summary>Registers an await continuation, capturing the current SynchronizationContext.</summary>
        public void OnCompleted(Action continuation) => Register(continuation, SynchronizationContext.Current);

        /// <summary>Registers a continuation that runs wherever the completion happens.</summary>
        public void OnCompletedInline(Action continuation) => Register(continuation, null);

        private void Register(Action continuation, SynchronizationContext context)
        {
            lock (_gate)
            {
                if (_status == (int)UniTaskStatus.Pending)
                {
                    (_continuations ??= new List<Continuation>(1)).Add(new Continuation(continuation, context));
                    return;
                }
            }
            // Completed between the IsCompleted check and this registration: go on at once.
            continuation();
        }

        private static void Dispatch(Continuation continuation)
        {
            var context = continuation.Context;
            if (context == null || context == SynchronizationContext.Current)
            {
                try
                {
                    continuation.Action();
                }
                catch (Exception exception)
                {
                    EngineBridge.LogException(exception);
                }
            }
            else
            {
                context.Post(state => ((Action)state)(), continuation.Action);
            }
        }

        /// <summary>Throws the stored exception or cancellation, if any; waits first when still pending.</summary>
        public void ThrowIfNotSucceeded()
        {
            if (!IsCompleted) WaitBlocking();
            switch (Status)
            {
                case UniTaskStatus.Faulted:
                    _error.Throw();
                    break;
                case UniTaskStatus.Canceled:
                    throw _canceled;
            }
        }

        /// <summary>
        /// A synchronous GetResult on a task that has not finished. On the engine's main loop the
        /// loop's queued work is run meanwhile (the awaited work usually resumes there); on any
        /// other thread this simply blocks until the task completes.
        /// </summary>
        private void WaitBlocking()
        {
            if (EngineBridge.IsMainThread)
            {
                // Frames cannot run while the main thread waits here, so work that needs one
                // (a Yield, a Delay) would never finish: after a long time without any posted
                // work to run, give up rather than hang.
                var idle = System.Diagnostics.Stopwatch.StartNew();
                while (!IsCompleted)
                {
                    if (EngineBridge.RunQueuedWork())
                    {
                        idle.Restart();
                        continue;
                    }
                    if (idle.Elapsed > MainThreadWaitLimit)
                    {
                        throw new InvalidOperationException(
                            "The task did not finish while the main thread waited for it; it probably waits for a frame, which cannot run until GetResult returns.");
                    }
                    WaitSignal(TimeSpan.FromMilliseconds(1));
                }
                return;
            }
            while (!IsCompleted) WaitSignal(Timeout.InfiniteTimeSpan);
        }

        private static readonly TimeSpan MainThreadWaitLimit = TimeSpan.FromSeconds(30);

        private void WaitSignal(TimeSpan timeout)
        {
            ManualResetEventSlim signal;
            lock (_gate)
            {
                if (_status != (int)UniTaskStatus.Pending) return;
                signal = _signal ??= new ManualResetEventSlim(false);
            }
            signal.Wait(timeout);
        }
    }

    /// <summary>A pending UniTask without a value.</summary>
    internal sealed class VoidPromise : Promise
    {
        public bool TrySetResult() => TryComplete(UniTaskStatus.Succeeded, null);
    }

    /// <summary>A pending UniTask carrying a value of type T.</summary>
    internal sealed class Promise<T> : Promise
    {
        private T _result;

        public bool TrySetResult(T result)
        {
            if (!TryClaim()) return false;
            // The value is written before the state changes, so whoever sees "succeeded" sees it.
            _result = result;
            Publish(UniTaskStatus.Succeeded, null);
            return true;
        }

        public T GetResult()
        {
            ThrowIfNotSucceeded();
            return _result;
        }
    }
}
