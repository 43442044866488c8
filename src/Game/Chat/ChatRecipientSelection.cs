/*
 * Holds one selected player name, stored trimmed, with whitespace-only input treated as clearing
 * the selection.
 */
using System;

namespace Game.Chat
{
    public sealed class ChatRecipientSelection : IChatRecipientSelection
    {
        private string _selectedPlayerName;

        public bool TryGetSelected(out string playerName)
        {
            playerName = _selectedPlayerName;
            return !string.IsNullOrEmpty(playerName);
        }

        public void Select(string playerName)
        {
            _selectedPlayerName = string.IsNullOrWhiteSpace(playerName)
                ? null
                : playerName.Trim();
        }

        public void Clear()
        {
            _selectedPlayerName = null;
        }
    }
}
