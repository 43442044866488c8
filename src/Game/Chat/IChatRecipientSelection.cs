/*
 * Holds one selected chat recipient by player name, which can be read with a try-get, set or
 * cleared.
 */
namespace Game.Chat
{
    public interface IChatRecipientSelection
    {
        bool TryGetSelected(out string playerName);
        void Select(string playerName);
        void Clear();
    }
}
