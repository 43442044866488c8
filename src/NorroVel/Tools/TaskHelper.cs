/*
 * Async helpers that poll a condition or wait a duration with Task.Delay.
 */
using System;
using System.Threading.Tasks;
using System.Threading;

namespace NorroVel.Tools
{
    public static class TaskHelper
    {
        public static async Task WaitUntil(Func<bool> func)
        {
            // Re-evaluates the condition about every 2 ms and does no timeout, so the wait only
            // ends when the condition turns true.
            while (func.Invoke() == false)
            {
                await Task.Delay(2);
            }
        }

        public static async Task WaitWhile(Func<bool> func)
        {
            while (func.Invoke())
            {
                await Task.Delay(2);
            }
        }

        public static async Task WaitTick()
        {
            await Task.Delay(10);
        }
        
        public static async Task WaitTime(float seconds)
        {
            if (seconds <= 0) return;
            // Seconds become whole milliseconds by truncation, for example 1.2599 becomes 1259 ms.
            // Zero or negative input returns at once, and in the token overload it does so without
            // checking cancellation.
            await Task.Delay((int)(1000 * seconds));
        }
        
        public static async Task WaitTime(float seconds, CancellationToken cancellationToken)
        {
            if (seconds <= 0) return;
            await Task.Delay((int)(1000 * seconds), cancellationToken);
        }
    }
}
