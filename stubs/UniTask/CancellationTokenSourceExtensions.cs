// Stands in for Cysharp UniTask's CancellationTokenSource extensions: CancelAfterSlim, a cancel timer
// measured by the player loop's clock instead of a thread timer.
using System;
using System.Threading;

namespace Cysharp.Threading.Tasks
{
    public static class CancellationTokenSourceExtensions
    {
        /// <summary>Cancels the source once the delay has passed; disposing the result stops the timer.</summary>
        public static IDisposable CancelAfterSlim(this CancellationTokenSource cts, TimeSpan delayTimeSpan,
            DelayType delayType = DelayType.DeltaTime)
        {
            var timer = new CancellationTokenSource();
            RunAsync(cts, delayTimeSpan, delayType, timer.Token).Forget();
            return timer;
        }

        private static async UniTaskVoid RunAsync(CancellationTokenSource cts, TimeSpan delay, DelayType delayType,
            CancellationToken stop)
        {
            if (await UniTask.Delay(delay, delayType, PlayerLoopTiming.Update, stop).SuppressCancellationThrow())
                return;
            try
            {
                cts.Cancel();
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }
}
