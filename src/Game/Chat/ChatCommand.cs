/*
 * Immutable chat request built by ChatCommandParser: the target channel, a whisper or fallback
 * recipient name, and the trimmed message text.
 */
namespace Game.Chat
{
    public readonly struct ChatCommand
    {
        public readonly ChatChannel Channel;
        public readonly string RecipientName;
        public readonly string Text;

        public ChatCommand(ChatChannel channel, string recipientName, string text)
        {
            Channel = channel;
            RecipientName = recipientName;
            Text = text;
        }
    }
}
