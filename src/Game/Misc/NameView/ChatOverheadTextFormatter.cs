using System.Globalization;

namespace Game.Misc.NameView
{
    /// <summary>
    /// Bounds and sanitizes overhead chat text so no long message can make the world
    /// name label too large.
    /// </summary>
    public static class ChatOverheadTextFormatter
    {
        public const int MAX_VISIBLE_TEXT_ELEMENTS = 20;

        private const string ELLIPSIS = "...";

        public static string Format(string value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;

            int[] textElements = StringInfo.ParseCombiningCharacters(value);
            if (textElements.Length <= MAX_VISIBLE_TEXT_ELEMENTS)
                return EscapeRichText(value);

            // The cut is made at the start offset of the 21st text element, so combining sequences
            // are never split.
            string visibleText = value.Substring(0, textElements[MAX_VISIBLE_TEXT_ELEMENTS]);
            return EscapeRichText(visibleText) + ELLIPSIS;
        }

        internal static string EscapeRichText(string value)
        {
            // Angle brackets are replaced with full-width forms so chat text cannot inject
            // TextMeshPro rich-text tags.
            return value
                .Replace('<', '＜')
                .Replace('>', '＞');
        }
    }
}
