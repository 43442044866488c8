using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NorroVel.Analytics.Tools
{
    public static class AnalyticsTools
    {
        /// <summary>
        /// Splits every string value longer than maxLength into key_0, key_1 and so on, each at
        /// most maxLength characters, removing the original key. Non-string values are left as they
        /// are.
        /// </summary>
        public static void ValidateParametersLength(Dictionary<string, object> parameters, int maxLength)
        {
            // Keys are copied up front because the loop removes and adds entries. Split parts are
            // never revisited. An existing key like "x_0" makes Add throw.
            var keys = parameters.Keys.ToList();
            for (int i = 0; i < keys.Count; i++)
            {
                if (parameters[keys[i]] is string parStr && parStr.Length > maxLength)
                {
                    parameters.Remove(keys[i]);
                    var index = 0;

                    while (parStr.Length > 0)
                    {
                        var substr = parStr.Substring(0, Mathf.Min(maxLength, parStr.Length));
                        parameters.Add($"{keys[i]}_{index++}", substr);
                        parStr = parStr.Remove(0, substr.Length);
                    }
                }
            }
        }
    }
}
