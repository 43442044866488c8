/*
 * Xorshift128 pseudo-random generator: four 32-bit words of state are mixed on every draw, and
 * SetSeed resets that state from one int.
 */
using System;

namespace NorroVel.Core.Tools.SecurePlayerPrefs
{
    public class FastRandom
    {
        /// <summary>
        /// Equals 1/2^31, so a draw from GetNextInt is scaled toward the range 0 to 1.
        /// </summary>
        private const float REAL_UNIT_INT = 1.0f / ((float)int.MaxValue + 1.0f);

        private uint x;
        private uint y;
        private uint z;
        private uint w;

        public FastRandom()
        {
            // Instances created at the same TickCount value start from identical state and produce
            // the same sequence.
            SetSeed(System.Environment.TickCount);
        }

        public int GetNextInt()
        {
            var t = x ^ (x << 11);
            x = y;
            y = z;
            z = w;
            w = w ^ (w >> 19) ^ (t ^ (t >> 8));
            // Masking off the sign bit keeps the result between 0 and int.MaxValue.
            return (int)(0x7FFFFFFF & w);
        }

        public float GetNextFloat()
        {
            return REAL_UNIT_INT * (int)GetNextInt();
        }

        public void SetSeed(int seed)
        {
            // Only x depends on the seed, and y, z and w get fixed values, so one seed always
            // reproduces one sequence.
            x = (uint)(seed * 1431655781 + seed * 1183186591 + seed * 622729787 + seed * 338294347);
            y = 842502087;
            z = 3579807591;
            w = 273326509;
        }
    }
}
