// Stands in for Cysharp UniTask's UniTask and UniTask<T>: awaitable structs, completed when they hold no pending source.
using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Cysharp.Threading.Tasks
{
    /// <summary>
    /// An awaitable without a value. It is a struct: <c>default(UniTask)</c> is an already finished
    /// task, and a pending one refers to a shared <see cref="Promise"/>, so copies of it see the
    /// same completion and it may be awaited more than once.
    /// </summary>
    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly partial struct UniTask
    {
        internal readonly Promise Source;

        internal UniTask(Promise source)
        {
            Source = source;
        }

        /// <summary>An already finished task.</summary>
        public static UniTask CompletedTask => default;

        public UniTaskStatus Status => Source?.Status ?? UniTaskStatus.Succeeded;

        public Awaiter GetAwaiter() => new Awaiter(this);

        /// <summary>Lets the task be awaited again later; these tasks may always be awaited many times.</summary>
        public UniTask Preserve() => this;

        public override string ToString() => Status.ToString();

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly UniTask _task;

            public Awaiter(UniTask task)
            {
                _task = task;
            }

            public bool IsCompleted => _task.Source == null || _task.Source.IsCompleted;

            public void GetResult() => _task.Source?.ThrowIfNotSucceeded();

            public void OnCompleted(Action continuation)
            {
                if (_task.Source == null) continuation();
                else _task.Source.OnCompleted(continuation);
            }

            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }

        // ---- factories ----

        public static UniTask<T> FromResult<T>(T value) => new UniTask<T>(value);

        public static UniTask FromException(Exception exception)
        {
            var promise = new VoidPromise();
            promise.TrySetException(exception);
            return new UniTask(promise);
        }

        public static UniTask<T> FromException<T>(Exception exception)
        {
            var promise = new Promise<T>();
            promise.TrySetException(exception);
            return new UniTask<T>(promise);
        }

        public static UniTask FromCanceled(CancellationToken cancellationToken = default)
        {
            var promise = new VoidPromise();
            promise.TrySetCanceled(cancellationToken);
            return new UniTask(promise);
        }

        public static UniTask<T> FromCanceled<T>(CancellationToken cancellationToken = default)
        {
            var promise = new Promise<T>();
            promise.TrySetCanceled(cancellationToken);
            return new UniTask<T>(promise);
        }
    }

    /// <summary>An awaitable with a value; <c>default</c> is a finished task holding <c>default(T)</c>.</summary>
    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        internal readonly Promise<T> Source;
        private readonly T _result;

        public UniTask(T result)
        {
            Source = null;
            _result = result;
        }

        internal UniTask(Promise<T> source)
        {
            Source = source;
            _result = default;
        }

        public UniTaskStatus Status => Source?.Status ?? UniTaskStatus.Succeeded;

        public Awaiter GetAwaiter() => new Awaiter(this);

        /// <summary>Lets the task be awaited again later; these tasks may always be awaited many times.</summary>
        public UniTask<T> Preserve() => this;

        /// <summary>The same task, without its value.</summary>
        public static implicit operator UniTask(UniTask<T> task) => new UniTask(task.Source);

        public override string ToString() => Source == null ? "(" + _result + ")" : Status.ToString();

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly UniTask<T> _task;

            public Awaiter(UniTask<T> task)
            {
                _task = task;
            }

            public bool IsCompleted => _task.Source == null || _task.Source.IsCompleted;

            public T GetResult() => _task.Source == null ? _task._result : _task.Source.GetResult();

            public void OnCompleted(Action continuation)
            {
                if (_task.Source == null) continuation();
                else _task.Source.OnCompleted(continuation);
            }

            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }
    }
}
