using System.Runtime.CompilerServices;

namespace Server.Diagnostics
{
    /// <summary>
    /// Duration and gauge hooks for hot-path profiling. All calls are no-ops in this build.
    /// </summary>
    public static class ServerPerfCounters
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double Begin()
        {
            return 0d;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void End(string name, double startedAt)
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void AddMilliseconds(string name, double elapsedMs)
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void SetGauge(string name, double value)
        {
        }
    }
}
