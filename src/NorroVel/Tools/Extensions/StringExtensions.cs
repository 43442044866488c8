/*
 * Helpers over strings, mostly extension methods: logging stubs, hex color parsing, a readable
 * dump of a dictionary, localization lookup, weekday-name parsing, lenient number extraction,
 * parsing of simple key-value lists, URL escaping, and compact number and array formatting. The
 * methods are independent of each other, except that CutFloat builds on CutFloatString and
 * TryParseDayOfWeek builds on ParseDayOfWeek.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using NorroVel.Localizations;
using UnityEngine;
using UnityEngine.Networking;

namespace NorroVel.Tools.Extensions
{
    public static class StringExtensions
    {
        private static readonly Color WHITE_COLOR = Color.white;
        
        /// <summary>
        /// These are conditional on the RT_DEV symbol. Without it the compiler drops every call,
        /// including the evaluation of its arguments; with it the calls run these empty bodies.
        /// </summary>
        [Conditional("RT_DEV")]
        public static void Log(this string value) { }
        
        [Conditional("RT_DEV")]
        public static void Log(this string value, Color color) { }
        
        [Conditional("RT_DEV")]
        public static void LogWarning(this string value) { }
        
        [Conditional("RT_DEV")]
        public static void LogWarning(this string value, Color color) { }
        
        public static Color ToColor(this string value)
        {
            // Accepts colors with or without the leading '#'. An empty string throws at value[0],
            // and text that Unity cannot parse yields white.
            if (value[0] != '#')
                value = '#' + value;
            
            return ColorUtility.TryParseHtmlString(value, out Color result) ? result : WHITE_COLOR;
        }
        
        public static Color32 ToColor32(this string value)
        {
            if (value[0] != '#')
                value = '#' + value;
            
            // Parses as Color and relies on the implicit conversion to Color32, so the white
            // fallback comes back as 255 in every channel.
            return ColorUtility.TryParseHtmlString(value, out Color result) ? result : WHITE_COLOR;
        }

        /// <summary>
        /// Produces a JSON-like string with keys and values unquoted, for example "{ a: 1, b:
        /// null}". A null or empty dictionary gives "{ }".
        /// </summary>
        public static string DictionaryToJsonString<TKey, TValue>(this Dictionary<TKey, TValue> dictionary)
        {
            if (dictionary == null || dictionary.Count == 0)
                return "{ }";

            var builder = new System.Text.StringBuilder("{ ");
            var lastKey = dictionary.Last().Key;
            
            foreach (var keyValue in dictionary)
            {
                builder.Append(keyValue.Key + ": ");

                if (keyValue.Value == null)
                    builder.Append("null");
                else
                    builder.Append(keyValue.Value);
                
                // The separator is skipped only for the key that Last() reported, which is the
                // final entry in the same enumeration order, so no trailing comma is written.
                if (!keyValue.Key.Equals(lastKey))
                    builder.Append(", ");
            }

            builder.Append("}");
            string result = builder.ToString();
            builder.Clear();

            return result;
        }
        
        public static string Translate(this string value, bool emptyIfNotFound = false) => LocalizationManager.TranslateKey(value, emptyIfNotFound);

        public static DayOfWeek ParseDayOfWeek(this string value)
        {
            // ToLower uses the current culture. Only full English day names match, and anything
            // else throws IndexOutOfRangeException.
            value = value.Trim().ToLower();

            return value switch
            {
                "sunday" => DayOfWeek.Sunday,
                "monday" => DayOfWeek.Monday,
                "tuesday" => DayOfWeek.Tuesday,
                "wednesday" => DayOfWeek.Wednesday,
                "thursday" => DayOfWeek.Thursday,
                "friday" => DayOfWeek.Friday,
                "saturday" => DayOfWeek.Saturday,
                _ => throw new IndexOutOfRangeException()
            };
        }
        
        public static DayOfWeek? TryParseDayOfWeek(this string value)
        {
            try
            {
                // Any exception, including one from a null string, becomes null.
                return value.ParseDayOfWeek();
            }
            catch
            {
                return null;
            }
        }
        
        /// <summary>
        /// Keeps only digits and dots, so "$1,234.50" becomes "1234.50", and "-5" loses its sign to
        /// give "5".
        /// </summary>
        public static string CutFloatString(this string value)
        {
            var floatString = "1234567890.";

            var sb = new System.Text.StringBuilder("");

            for (int i = 0; i < value.Length; i++)
            {
                if (floatString.Contains(value[i]))
                    sb.Append(value[i]);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Parsed with the invariant culture, so the dot is always the decimal point. A result such
        /// as "1.2.3" or an empty string fails to parse and returns 0.
        /// </summary>
        public static float CutFloat(this string value) =>
            float.TryParse(value.CutFloatString(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float result) ? result : 0;

        /// <summary>
        /// Reads "1-10,2-20" as {1:10, 2:20}. Entries that do not split into exactly two integers
        /// are skipped, so a negative number such as "-1-5" is dropped. A repeated key makes
        /// Dictionary.Add throw.
        /// </summary>
        public static Dictionary<int, int> ToIntDictionary(this string value)
        {
            var pairs = value.Split(',');
             
            var dict = new Dictionary<int, int>();
             
            for (int i = 0; i < pairs.Length; i++)
            {
                var pair = pairs[i].Split('-');
                 
                if (pair.Length == 2 && int.TryParse(pair[0], out var key) && int.TryParse(pair[1], out var val))
                    dict.Add(key, val);
            }

            return dict;
        }

        public static Dictionary<int, float> ToFloatDictionary(this string value)
        {
            var pairs = value.Split(',');
             
            var dict = new Dictionary<int, float>();

            for (int i = 0; i < pairs.Length; i++)
            {
                var pair = pairs[i].Split('-');
                
                // Keys are parsed with the current culture, values with the invariant culture, so
                // "3-0.5" maps 3 to 0.5 whatever the device locale.
                if (pair.Length == 2 && int.TryParse(pair[0], out var key) && float.TryParse(pair[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var val))
                    dict.Add(key, val);
            }

            return dict;
        }

        public static string UrlEscape(this string value)
        {
            // EscapeURL turns spaces into '+', and the two replacements turn those into %20; for
            // example, "a b" becomes "a%20b".
            return UnityWebRequest.EscapeURL(value).Replace("+", " ").Replace(" ", "%20");
        }

        /// <summary>
        /// Values of 1,000,000 and up are shown in millions, and values of 1,000 and up in
        /// thousands, with at most one decimal: 1,240,000 gives 1.2M and 15,300 gives 15.3k.
        /// Smaller and negative values get group separators, so -5000 gives -5,000. All formats use
        /// the current culture.
        /// </summary>
        public static string FormatNumber(long num)
        {
            if (num >= 100000000)
                return (num / 1000000D).ToString("0.#M");

            if (num >= 1000000)
                return (num / 1000000D).ToString("0.#M");

            if (num >= 100000)
                return (num / 1000D).ToString("0.#k");
            if (num >= 10000)
                return (num / 1000D).ToString("0.#k");

            if (num >= 1000)
                return (num / 1000D).ToString("0.#k");

            return num.ToString("#,0");
        }
        
        /// <summary>
        /// Joins the items with the separator and ends with the postfix, so {"a","b"} gives "a,b;".
        /// A null or empty array gives an empty string.
        /// </summary>
        public static string ArrayToString(string[] v, string separator = ",", string postfix = ";")
        {
            string vStr = "";

            if (v == null)
                return vStr;

            for (int i = 0; i < v.Length; i++)
            {
                vStr += v[i];
                if (i != v.Length - 1)
                    vStr += separator;
                else
                    vStr += postfix;
            }

            return vStr;
        }
    }
}
