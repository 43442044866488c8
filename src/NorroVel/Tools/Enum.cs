using System;
using System.Linq;

namespace NorroVel.Tools
{
    public static class Enum<T> where T : struct, System.Enum
    {
        /// <summary>
        /// The largest value of the enum as an int; e.g. WindowLayersEnum gives 5 (Hint).
        /// </summary>
        public static int GetMax => System.Enum.GetValues(typeof(T)).Cast<T>().Max(value => Convert.ToInt32(value));
    }
}
