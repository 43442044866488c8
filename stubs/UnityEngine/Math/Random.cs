// Stands in for UnityEngine.Random: the engine's shared random source (Range, value), backed
// here by a seedable System.Random.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static readonly object Gate = new object();
        private static System.Random _source = new System.Random();

        /// <summary>
        /// Restarts the sequence from seed, so runs can repeat. Not called by src; the host and
        /// tests use it.
        /// </summary>
        public static void InitState(int seed)
        {
            lock (Gate)
                _source = new System.Random(seed);
        }

        private const int FloatSteps = 1 << 24;

        /// <summary>A float in 0..1 with both ends included.</summary>
        public static float value
        {
            get
            {
                lock (Gate)
                    return _source.Next(FloatSteps + 1) / (float)FloatSteps;
            }
        }

        /// <summary>A float between minInclusive and maxInclusive, both ends included.</summary>
        public static float Range(float minInclusive, float maxInclusive) =>
            minInclusive + (maxInclusive - minInclusive) * value;

        /// <summary>
        /// An int from minInclusive up to but not including maxExclusive; equal bounds give that
        /// value, and reversed bounds give one in (maxExclusive, minInclusive].
        /// </summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            lock (Gate)
            {
                if (maxExclusive > minInclusive)
                    return (int)(minInclusive + (long)(_source.NextDouble() * ((long)maxExclusive - minInclusive)));
                if (maxExclusive == minInclusive)
                    return minInclusive;
                return (int)(maxExclusive + 1 + (long)(_source.NextDouble() * ((long)minInclusive - maxExclusive)));
            }
        }
    }
}
