/*
 * Turns one line of typed chat into a ChatCommand by checking prefixes in a fixed order: "/p " for
 * party, "!" for shout, a leading double quote for whisper, and otherwise the caller's fallback
 * channel and recipient. It returns false for blank input or a prefix with nothing after it,
 * leaving command at its default value.
 */
using System;

namespace Game.Chat
{
    public static class ChatCommandParser
    {
        public static bool TryParse(string rawText, ChatChannel fallbackChannel, string fallbackRecipient,
            out ChatCommand command)
        {
            command = default;
            string text = rawText?.Trim();
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            // A bare "/p" has no message; "/party" is not caught here or below, because its third
            // character is not whitespace, so it goes to the fallback channel with the slash kept.
            if (text.Equals("/p", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (text.Length > 2 && text.StartsWith("/p", StringComparison.OrdinalIgnoreCase) &&
                char.IsWhiteSpace(text[2]))
            {
                // Example: "/p  hi all" becomes Party with text "hi all".
                text = text.Substring(2).TrimStart();
                if (text.Length == 0)
                {
                    return false;
                }

                command = new ChatCommand(ChatChannel.Party, string.Empty, text);
                return true;
            }

            if (text[0] == '!')
            {
                // A lone "!" or "!   " trims to empty and is rejected.
                text = text.Substring(1).TrimStart();
                if (text.Length == 0)
                {
                    return false;
                }

                command = new ChatCommand(ChatChannel.Shout, string.Empty, text);
                return true;
            }

            if (text[0] == '"')
            {
                // Only the opening quote is removed; the recipient runs to the first space, so
                // "\"Bob see you" gives recipient "Bob" and text "see you". No space (-1) or a
                // space right after the quote (index 1) is rejected.
                int recipientEnd = text.IndexOf(' ');
                if (recipientEnd <= 1 || recipientEnd >= text.Length - 1)
                {
                    return false;
                }

                string recipient = text.Substring(1, recipientEnd - 1).Trim();
                text = text.Substring(recipientEnd + 1).TrimStart();
                if (recipient.Length == 0 || text.Length == 0)
                {
                    return false;
                }

                command = new ChatCommand(ChatChannel.Whisper, recipient, text);
                return true;
            }

            // Any other input, including unknown slash commands, goes to the fallback channel
            // unchanged; a null fallback recipient becomes empty.
            command = new ChatCommand(fallbackChannel, fallbackRecipient ?? string.Empty, text);
            return true;
        }
    }
}
