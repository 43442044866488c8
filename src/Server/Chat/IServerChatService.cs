using System.Collections.Generic;
using Game.Chat;
using PurrNet;

namespace Server.Chat
{
    /// <summary>
    ///     Authoritative chat policy. Implementations perform no network I/O.
    /// </summary>
    public interface IServerChatService
    {
        /// <summary>
        /// On true, message is filled and recipients lists who should receive it; on false,
        /// rejection holds the reason.
        /// </summary>
        bool TryBuildDispatch(
            PlayerID sender,
            ChatSendRequest request,
            List<PlayerID> recipients,
            out ChatMessage message,
            out ChatRejectReason rejection);
    }
}
