/*
 * Validates chat text and player names against the ChatProtocol limits and returns them trimmed
 * and in Unicode form C. Messages may contain one line feed; names may contain none. A failure
 * reports InvalidText, or MessageTooLong when a size limit is exceeded.
 */
using System;
using System.Text;

namespace Game.Chat
{
    public static class ChatTextValidator
    {
        /// <summary>
        /// Throws on invalid UTF-16 instead of substituting characters, so malformed text is
        /// rejected rather than counted.
        /// </summary>
        private static readonly UTF8Encoding STRICT_UTF8 =
            new UTF8Encoding(false, true);

        public static bool TryNormalizeMessage(string rawText,
            out string normalized, out ChatRejectReason rejection)
        {
            return TryNormalize(rawText,
                ChatProtocol.MAX_TEXT_UTF16_LENGTH,
                ChatProtocol.MAX_TEXT_ELEMENTS,
                ChatProtocol.MAX_TEXT_UTF8_BYTES,
                true, out normalized, out rejection);
        }

        public static bool TryNormalizeName(string rawName, out string normalized)
        {
            ChatRejectReason ignored;
            return TryNormalize(rawName,
                ChatProtocol.MAX_NAME_UTF16_LENGTH,
                ChatProtocol.MAX_NAME_TEXT_ELEMENTS,
                ChatProtocol.MAX_NAME_UTF8_BYTES,
                false, out normalized, out ignored);
        }

        private static bool TryNormalize(string raw, int maxUtf16Length,
            int maxTextElements, int maxUtf8Bytes, bool allowLineBreaks,
            out string normalized, out ChatRejectReason rejection)
        {
            normalized = string.Empty;
            rejection = ChatRejectReason.InvalidText;
            if (string.IsNullOrWhiteSpace(raw))
            {
                return false;
            }
            // Checked before any work so oversized input is rejected cheaply and reported as too
            // long.
            if (raw.Length > maxUtf16Length)
            {
                rejection = ChatRejectReason.MessageTooLong;
                return false;
            }

            string candidate;
            try
            {
                // Normalize throws ArgumentException on invalid code points, such as unpaired
                // surrogates.
                candidate = raw.Trim().Normalize(NormalizationForm.FormC);
            }
            catch (ArgumentException)
            {
                return false;
            }
            // Rechecked because trimming can empty the string and normalization can change its
            // length.
            if (candidate.Length == 0 || candidate.Length > maxUtf16Length)
            {
                return false;
            }

            int elements = 0;
            int newlines = 0;
            for (int i = 0; i < candidate.Length; i++)
            {
                char ch = candidate[i];
                // Rejects every control character, including '\r' and tab, except '\n' when line
                // breaks are allowed, and also U+2028 and U+2029.
                if (char.IsControl(ch) && (!allowLineBreaks || ch != '\n')
                    || ch == '\u2028' || ch == '\u2029')
                {
                    return false;
                }
                // "a\nb" passes as a message, but "a\n\nb" fails on the second line feed.
                if (ch == '\n' && ++newlines > 1)
                {
                    return false;
                }
                // A surrogate pair counts as one element; a lone surrogate of either kind is
                // rejected.
                if (char.IsHighSurrogate(ch))
                {
                    if (i + 1 >= candidate.Length || !char.IsLowSurrogate(candidate[i + 1]))
                    {
                        return false;
                    }
                    i++;
                }
                else if (char.IsLowSurrogate(ch))
                {
                    return false;
                }
                elements++;
                if (elements > maxTextElements)
                {
                    rejection = ChatRejectReason.MessageTooLong;
                    return false;
                }
            }

            try
            {
                if (STRICT_UTF8.GetByteCount(candidate) > maxUtf8Bytes)
                {
                    rejection = ChatRejectReason.MessageTooLong;
                    return false;
                }
            }
            catch (EncoderFallbackException)
            {
                return false;
            }

            normalized = candidate;
            rejection = ChatRejectReason.None;
            return true;
        }
    }
}
