// Stands in for Cysharp UniTask's Unity glue: awaiting AsyncOperation and ResourceRequest, ToUniTask on them, and GetCancellationTokenOnDestroy.
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public static class UnityAsyncExtensions
    {
        // ---- AsyncOperation / ResourceRequest ----

        public static UniTask.Awaiter GetAwaiter(this AsyncOperation asyncOperation) =>
            asyncOperation.ToUniTask().GetAwaiter();

        /// <summary>Awaiting a resource request gives the loaded asset.</summary>
        public static UniTask<UnityEngine.Object>.Awaiter GetAwaiter(this ResourceRequest resourceRequest) =>
            resourceRequest.ToUniTask().GetAwaiter();

        /// <summary>Finishes (on the main loop, at the given timing) once the operation is done.</summary>
        public static UniTask ToUniTask(this AsyncOperation asyncOperation, IProgress<float> progress = null,
            PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            if (asyncOperation == null) throw new ArgumentNullException(nameof(asyncOperation));
            if (cancellationToken.IsCancellationRequested) return UniTask.FromCanceled(cancellationToken);
            if (asyncOperation.isDone) return UniTask.CompletedTask;
            var promise = new VoidPromise();
            PlayerLoopRunner.Add(timing, () =>
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    promise.TrySetCanceled(cancellationToken);
                    return false;
                }
                progress?.Report(asyncOperation.progress);
                if (!asyncOperation.isDone) return true;
                promise.TrySetResult();
                return false;
            });
            return new UniTask(promise);
        }

        /// <summary>Finishes with the loaded asset once the request is done.</summary>
        public static UniTask<UnityEngine.Object> ToUniTask(this ResourceRequest resourceRequest, IProgress<float> progress = null,
            PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            if (resourceRequest == null) throw new ArgumentNullException(nameof(resourceRequest));
            if (cancellationToken.IsCancellationRequested) return UniTask.FromCanceled<UnityEngine.Object>(cancellationToken);
            if (resourceRequest.isDone) return new UniTask<UnityEngine.Object>(resourceRequest.asset);
            var promise = new Promise<UnityEngine.Object>();
            PlayerLoopRunner.Add(timing, () =>
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    promise.TrySetCanceled(cancellationToken);
                    return false;
                }
                progress?.Report(resourceRequest.progress);
                if (!resourceRequest.isDone) return true;
                promise.TrySetResult(resourceRequest.asset);
                return false;
            });
            return new UniTask<UnityEngine.Object>(promise);
        }

        // ---- destroy tokens ----

        /// <summary>A token canceled when the component's GameObject is destroyed.</summary>
        public static CancellationToken GetCancellationTokenOnDestroy(this Component component)
        {
            if (component == null) return new CancellationToken(true);
            return DestroyWatch.TokenFor(component.gameObject);
        }

        /// <summary>A token canceled when the GameObject is destroyed.</summary>
        public static CancellationToken GetCancellationTokenOnDestroy(this GameObject gameObject) =>
            DestroyWatch.TokenFor(gameObject);
    }

    /// <summary>
    /// The GameObjects that have handed out a destroy token. The engine destroys objects at the
    /// end of a frame; the watch looks at the start of each frame (before any continuation runs
    /// in it) and cancels the tokens of the objects that are gone.
    /// </summary>
    internal static class DestroyWatch
    {
        private static readonly object Gate = new object();
        private static readonly Dictionary<GameObject, CancellationTokenSource> Sources =
            new Dictionary<GameObject, CancellationTokenSource>(ReferenceEqualityComparer.Instance);

        public static CancellationToken TokenFor(GameObject gameObject)
        {
            // Unity's == null: true for a destroyed object too.
            if (gameObject == null) return new CancellationToken(true);
            EngineBridge.EnsureHooked();
            lock (Gate)
            {
                if (!Sources.TryGetValue(gameObject, out var source))
                {
                    source = new CancellationTokenSource();
                    Sources.Add(gameObject, source);
                }
                return source.Token;
            }
        }

        public static void Poll()
        {
            List<CancellationTokenSource> gone = null;
            lock (Gate)
            {
                if (Sources.Count == 0) return;
                List<GameObject> dead = null;
                foreach (var pair in Sources)
                {
                    if (pair.Key == null) (dead ??= new List<GameObject>()).Add(pair.Key);
                }
                if (dead == null) return;
                gone = new List<CancellationTokenSource>(dead.Count);
                foreach (var gameObject in dead)
                {
                    gone.Add(Sources[gameObject]);
                    Sources.Remove(gameObject);
                }
            }
            foreach (var source in gone)
            {
                try
                {
                    source.Cancel();
                }
                catch (Exception exception)
                {
                    EngineBridge.LogException(exception);
                }
            }
        }

        public static void Clear()
        {
            lock (Gate)
            {
                Sources.Clear();
            }
        }
    }
}
