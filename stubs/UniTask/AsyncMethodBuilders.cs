// Stands in for Cysharp UniTask's async method builders and UniTaskVoid: what lets `async UniTask`, `async UniTask<T>` and `async UniTaskVoid` methods compile and run.
using System;
using System.Runtime.CompilerServices;

namespace Cysharp.Threading.Tasks
{
    /// <summary>The return type of a fire-and-forget async method; its exceptions are logged.</summary>
    [AsyncMethodBuilder(typeof(AsyncUniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        /// <summary>Nothing to do: the method already runs, and logs its own exceptions.</summary>
        public void Forget()
        {
        }
    }

    /// <summary>
    /// Holds a state machine once its method first waits, so each resumption runs MoveNext on
    /// the same copy.
    /// </summary>
    internal sealed class StateMachineBox<TStateMachine> where TStateMachine : IAsyncStateMachine
    {
        public TStateMachine StateMachine;
        public readonly Action MoveNextAction;

        public StateMachineBox()
        {
            MoveNextAction = Run;
        }

        private void Run() => StateMachine.MoveNext();
    }

    /// <summary>Shared by the three builders: boxes the state machine on the first real wait.</summary>
    internal static class BuilderHelper
    {
        public static Action GetMoveNext<TStateMachine>(ref object box, ref TStateMachine stateMachine)
            where TStateMachine : IAsyncStateMachine
        {
            if (box is StateMachineBox<TStateMachine> existing) return existing.MoveNextAction;
            var created = new StateMachineBox<TStateMachine>();
            // The box is stored in the builder before the state machine (which holds the builder)
            // is copied into it, so the copy knows its box too.
            box = created;
            created.StateMachine = stateMachine;
            return created.MoveNextAction;
        }

        public static void OnCompleted<TAwaiter>(ref TAwaiter awaiter, Action moveNext)
            where TAwaiter : INotifyCompletion
        {
            awaiter.OnCompleted(moveNext);
        }
    }

    public struct AsyncUniTaskMethodBuilder
    {
        private VoidPromise _promise;
        private object _box;
        private bool _finishedSynchronously;

        public static AsyncUniTaskMethodBuilder Create() => default;

        public UniTask Task
        {
            get
            {
                if (_promise != null) return new UniTask(_promise);
                if (_finishedSynchronously) return default;
                _promise = new VoidPromise();
                return new UniTask(_promise);
            }
        }

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            stateMachine.MoveNext();
        }

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }

        public void SetResult()
        {
            if (_promise == null) _finishedSynchronously = true;
            else _promise.TrySetResult();
        }

        public void SetException(Exception exception)
        {
            _promise ??= new VoidPromise();
            _promise.TrySetException(exception);
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion
            where TStateMachine : IAsyncStateMachine
        {
            _promise ??= new VoidPromise();
            BuilderHelper.OnCompleted(ref awaiter, BuilderHelper.GetMoveNext(ref _box, ref stateMachine));
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion
            where TStateMachine : IAsyncStateMachine
        {
            _promise ??= new VoidPromise();
            BuilderHelper.OnCompleted(ref awaiter, BuilderHelper.GetMoveNext(ref _box, ref stateMachine));
        }
    }

    public struct AsyncUniTaskMethodBuilder<T>
    {
        private Promise<T> _promise;
        private object _box;
        private bool _finishedSynchronously;
        private T _result;

        public static AsyncUniTaskMethodBuilder<T> Create() => default;

        public UniTask<T> Task
        {
            get
            {
                if (_promise != null) return new UniTask<T>(_promise);
                if (_finishedSynchronously) return new UniTask<T>(_result);
                _promise = new Promise<T>();
                return new UniTask<T>(_promise);
            }
        }

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            stateMachine.MoveNext();
        }

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }

        public void SetResult(T result)
        {
            if (_promise == null)
            {
                _finishedSynchronously = true;
                _result = result;
            }
            else
            {
                _promise.TrySetResult(result);
            }
        }

        public void SetException(Exception exception)
        {
            _promise ??= new Promise<T>();
            _promise.TrySetException(exception);
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion
            where TStateMachine : IAsyncStateMachine
        {
            _promise ??= new Promise<T>();
            BuilderHelper.OnCompleted(ref awaiter, BuilderHelper.GetMoveNext(ref _box, ref stateMachine));
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion
            where TStateMachine : IAsyncStateMachine
        {
            _promise ??= new Promise<T>();
            BuilderHelper.OnCompleted(ref awaiter, BuilderHelper.GetMoveNext(ref _box, ref stateMachine));
        }
    }

    public struct AsyncUniTaskVoidMethodBuilder
    {
        private object _box;

        public static AsyncUniTaskVoidMethodBuilder Create() => default;

        public UniTaskVoid Task => default;

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            stateMachine.MoveNext();
        }

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }

        public void SetResult()
        {
        }

        /// <summary>Nobody awaits the method, so its failure is logged; a cancellation is not a failure.</summary>
        public void SetException(Exception exception)
        {
            // Cancellations are always dropped here, unlike UniTask, whose UniTaskScheduler passes
            // them on as unobserved exceptions when PropagateOperationCanceledException is set.
            if (exception is OperationCanceledException) return;
            EngineBridge.LogException(exception);
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion
            where TStateMachine : IAsyncStateMachine
        {
            BuilderHelper.OnCompleted(ref awaiter, BuilderHelper.GetMoveNext(ref _box, ref stateMachine));
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion
            where TStateMachine : IAsyncStateMachine
        {
            BuilderHelper.OnCompleted(ref awaiter, BuilderHelper.GetMoveNext(ref _box, ref stateMachine));
        }
    }
}
