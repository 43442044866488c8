// Stands in for Cysharp UniTask's UnityWebRequest glue: awaiting UnityWebRequestAsyncOperation, its ToUniTask, and UnityWebRequestException.
using System;
using System.Threading;
using UnityEngine.Networking;

namespace Cysharp.Threading.Tasks
{
    /// <summary>Thrown when an awaited web request ends in a connection, protocol or data error.</summary>
    public class UnityWebRequestException : Exception
    {
        public UnityWebRequestException(UnityWebRequest unityWebRequest)
            : base(unityWebRequest.error)
        {
            UnityWebRequest = unityWebRequest;
        }

        public UnityWebRequest UnityWebRequest { get; }
    }

    public static class UnityWebRequestAsyncExtensions
    {
        /// <summary>Awaiting the operation gives the request, or throws UnityWebRequestException when it failed.</summary>
        public static UniTask<UnityWebRequest>.Awaiter GetAwaiter(this UnityWebRequestAsyncOperation asyncOperation) =>
            asyncOperation.ToUniTask().GetAwaiter();

        /// <summary>
        /// Finishes (on the main loop) when the request is done. A failed request throws
        /// UnityWebRequestException; a canceled token aborts the request and cancels the task.
        /// </summary>
        public static UniTask<UnityWebRequest> ToUniTask(this UnityWebRequestAsyncOperation asyncOperation,
            IProgress<float> progress = null, PlayerLoopTiming timing = PlayerLoopTiming.Update,
            CancellationToken cancellationToken = default)
        {
            if (asyncOperation == null) throw new ArgumentNullException(nameof(asyncOperation));
            var request = asyncOperation.webRequest;
            if (cancellationToken.IsCancellationRequested)
            {
                request.Abort();
                return UniTask.FromCanceled<UnityWebRequest>(cancellationToken);
            }
            var promise = new Promise<UnityWebRequest>();
            if (asyncOperation.isDone)
            {
                Finish(promise, request);
                return new UniTask<UnityWebRequest>(promise);
            }
            PlayerLoopRunner.Add(timing, () =>
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    request.Abort();
                    promise.TrySetCanceled(cancellationToken);
                    return false;
                }
                progress?.Report(asyncOperation.progress);
                if (!asyncOperation.isDone) return true;
                Finish(promise, request);
                return false;
            });
            return new UniTask<UnityWebRequest>(promise);
        }

        private static void Finish(Promise<UnityWebRequest> promise, UnityWebRequest request)
        {
            switch (request.result)
            {
                case UnityWebRequest.Result.ConnectionError:
                case UnityWebRequest.Result.ProtocolError:
                case UnityWebRequest.Result.DataProcessingError:
                    promise.TrySetException(new UnityWebRequestException(request));
                    break;
                default:
                    promise.TrySetResult(request);
                    break;
            }
        }
    }
}
