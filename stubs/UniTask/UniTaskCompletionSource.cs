// Stands in for Cysharp UniTask's UniTaskCompletionSource and UniTaskCompletionSource<T>: a task finished by hand.
using System;
using System.Threading;

namespace Cysharp.Threading.Tasks
{
    /// <summary>A task that code completes by hand, once; later calls return false.</summary>
    public class UniTaskCompletionSource
    {
        private readonly VoidPromise _promise = new VoidPromise();

        public UniTask Task => new UniTask(_promise);

        public bool TrySetResult() => _promise.TrySetResult();

        public bool TrySetException(Exception exception) => _promise.TrySetException(exception);

        public bool TrySetCanceled(CancellationToken cancellationToken = default) => _promise.TrySetCanceled(cancellationToken);
    }

    /// <summary>A task with a value that code completes by hand, once; later calls return false.</summary>
    public class UniTaskCompletionSource<T>
    {
        private readonly Promise<T> _promise = new Promise<T>();

        public UniTask<T> Task => new UniTask<T>(_promise);

        public bool TrySetResult(T result) => _promise.TrySetResult(result);

        public bool TrySetException(Exception exception) => _promise.TrySetException(exception);

        public bool TrySetCanceled(CancellationToken cancellationToken = default) => _promise.TrySetCanceled(cancellationToken);
    }
}
