/*
 * Log tag constants plus helpers that shorten values for log lines. A blank token prints as "null"
 * and a longer one keeps 8 characters, while Truncate cuts anything past 180 characters by default
 * and appends "...".
 */
namespace SaveData
{
    internal static class SaveDataLog
    {
        public const string Prefix = "[SAVEFLOW]";
        public const string JoinTracePrefix = "[JOINFLOW]";

        public static string FormatToken(string token)
        {
            if (string.IsNullOrWhiteSpace(token))
                return "null";

            return token.Length > 8 ? token.Substring(0, 8) : token;
        }

        public static string Truncate(string value, int maxLength = 180)
        {
            if (string.IsNullOrEmpty(value))
                return "null";

            return value.Length > maxLength ? value.Substring(0, maxLength) + "..." : value;
        }
    }
}
