/*
 * Carries player chat and party-loot notices between clients and the server. On a client, TrySend
 * validates and normalizes the text, then calls the server RPC with this process's session id and
 * a fresh sequence number. The server asks ServerChatService to build a dispatch and fill
 * RECIPIENT_BUFFER, then either sends the message to those players, raising OnMessageReceived
 * there, or sends a rejection to the sender alone, raising OnSendRejected. Party loot starts
 * server-side in NotifyPartyLootOnServer and reaches each member PartyService collects, raising
 * OnPartyLootReceived. Both server paths clear the shared static buffer before filling it.
 */
using System;
using System.Collections.Generic;
using Server;
using Server.Chat;
using Server.Party;
using PurrNet;
using PurrNet.Packing;
using PurrNet.Transports;
using UnityEngine;

namespace Game.Chat
{
    public static class ChatNetwork
    {
        /// <summary>
        /// Random non-zero id for this client run; the server echoes it in rejections so a stale
        /// rejection can be told apart.
        /// </summary>
        private static uint _sessionId;
        /// <summary>
        /// Last sequence handed out; NextSequence advances it and never returns 0.
        /// </summary>
        private static uint _nextSequence;
        /// <summary>
        /// Reused recipient list shared by both server-side send paths, so they work without
        /// allocating a list per message.
        /// </summary>
        private static readonly List<PlayerID> RECIPIENT_BUFFER =
            new List<PlayerID>(256);

        public static event Action<ChatMessage> OnMessageReceived;
        public static event Action<PartyLootMessage> OnPartyLootReceived;
        public static event Action<uint, ChatRejectReason> OnSendRejected;

        /// <summary>
        /// Unity runs this at play start, so the statics and event subscribers from an earlier run
        /// don't carry over.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(
            RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetStatics()
        {
            _sessionId = CreateSessionId();
            _nextSequence = 0;
            OnMessageReceived = null;
            OnPartyLootReceived = null;
            OnSendRejected = null;
        }

        public static bool Send(ChatChannel channel, string text,
            string recipientName = null)
        {
            ChatRejectReason ignored;
            return TrySend(channel, text, recipientName, out ignored);
        }

        /// <summary>
        /// Returning true means only that the request was sent; a server-side rejection arrives
        /// later through OnSendRejected, keyed by the sequence number.
        /// </summary>
        public static bool TrySend(ChatChannel channel, string text,
            string recipientName, out ChatRejectReason rejection)
        {
            // Creates a non-zero id on first use if none has been made yet.
            if (_sessionId == 0) _sessionId = CreateSessionId();
            NetworkManager network = NetworkManager.main;
            if (network == null || !network.isClient)
            {
                rejection = ChatRejectReason.ServiceUnavailable;
                return false;
            }
            if (!ChatProtocol.IsPlayerChannel(channel))
            {
                rejection = ChatRejectReason.InvalidChannel;
                return false;
            }
            string normalizedText;
            if (!ChatTextValidator.TryNormalizeMessage(text,
                out normalizedText, out rejection))
            {
                return false;
            }
            // Non-whisper channels send an empty recipient; only whispers need a valid name.
            string normalizedRecipient = string.Empty;
            if (channel == ChatChannel.Whisper
                && !ChatTextValidator.TryNormalizeName(recipientName,
                    out normalizedRecipient))
            {
                rejection = ChatRejectReason.RecipientNotFound;
                return false;
            }

            uint sequence = NextSequence();
            Rpc.RequestChatServerRpc(_sessionId, sequence,
                (byte)channel,
                new ChatWireText(normalizedText),
                new ChatWireName(normalizedRecipient));
            rejection = ChatRejectReason.None;
            return true;
        }

        // Server-only. The picker must own its HeroIdentity; the sender name
        // comes from that identity.
        public static void NotifyPartyLootOnServer(PlayerID picker, int itemId, int amount,
            bool sharedCurrency = false)
        {
            // Returns silently on clients and when no network exists, so callers on either side
            // can call it.
            if (NetworkManager.main == null || !NetworkManager.main.isServer)
            {
                return;
            }
            // Drops the notice when the item or amount isn't positive, there is no party service,
            // or the picker's identity is missing, owned by another player or has an invalid name.
            if (itemId <= 0 || amount <= 0 || PartyService.Current == null
                || !PlayerIdentity<HeroIdentity>.TryGetPlayer(picker,
                    out HeroIdentity pickerIdentity)
                || pickerIdentity == null
                || !pickerIdentity.owner.HasValue
                || pickerIdentity.owner.Value != picker
                || !ChatTextValidator.TryNormalizeName(pickerIdentity.PlayerName, out string pickerName))
            {
                return;
            }
            Rpc.SendPartyLootOnServer(picker, pickerName, itemId, amount, sharedCurrency);
        }

        /// <summary>
        /// Wraps with unchecked arithmetic: after 4294967295 the counter becomes 0 and is then
        /// bumped to 1, so 0 is never sent.
        /// </summary>
        private static uint NextSequence()
        {
            unchecked { _nextSequence++; }
            if (_nextSequence == 0) _nextSequence = 1;
            return _nextSequence;
        }

        private static uint CreateSessionId()
        {
            // Hash of a new Guid; a result of 0 is replaced with 1 so the id is never zero.
            uint value = unchecked((uint)Guid.NewGuid().GetHashCode());
            return value == 0 ? 1u : value;
        }

        internal abstract class Rpc
        {
            /// <summary>
            /// requireOwnership is false, so any client may call; info.sender identifies who sent
            /// it.
            /// </summary>
            [ServerRpc(Channel.ReliableOrdered, runLocally: false,
                requireOwnership: false)]
            public static void RequestChatServerRpc(uint sessionId, uint sequence,
                byte channel, ChatWireText text, ChatWireName recipientName,
                RPCInfo info = default)
            {
                RECIPIENT_BUFFER.Clear();
                ChatSendRequest request = new ChatSendRequest(
                    sessionId, sequence, (ChatChannel)channel,
                    text.Value, recipientName.Value);
                ChatMessage dispatch;
                IServerChatService chat = ServerChatService.Current;
                // Starts as ServiceUnavailable so a missing chat service is reported with that
                // reason.
                ChatRejectReason rejection = ChatRejectReason.ServiceUnavailable;
                if (chat == null || !chat.TryBuildDispatch(info.sender,
                        request, RECIPIENT_BUFFER, out dispatch, out rejection))
                {
                    // A failed build that left the reason at None is turned into
                    // ServiceUnavailable, so the sender never gets a rejection carrying None.
                    if (rejection == ChatRejectReason.None)
                    {
                        rejection = ChatRejectReason.ServiceUnavailable;
                    }
                    RejectChatTargetRpc(info.sender, sessionId, sequence,
                        (byte)rejection);
                    return;
                }
                // Goes to the players TryBuildDispatch placed in RECIPIENT_BUFFER; the enums
                // travel as bytes and are cast back on arrival.
                ReceiveChatTargetRpc(RECIPIENT_BUFFER, dispatch.MessageId,
                    (byte)dispatch.Channel,
                    dispatch.SenderHeroId, new ChatWireName(dispatch.SenderName),
                    dispatch.RecipientHeroId, new ChatWireName(dispatch.RecipientName),
                    new ChatWireText(dispatch.Text),
                    dispatch.ServerTimestampMilliseconds);
            }

            [TargetRpc(Channel.ReliableOrdered)]
            private static void ReceiveChatTargetRpc(List<PlayerID> targets,
                ulong messageId, byte channel, int senderHeroId,
                ChatWireName senderName, int recipientHeroId,
                ChatWireName recipientName, ChatWireText text,
                long serverTimestampMilliseconds)
            {
                ChatMessage message = new ChatMessage(messageId, (ChatChannel)channel,
                    senderHeroId, senderName.Value,
                    recipientHeroId, recipientName.Value,
                    text.Value, serverTimestampMilliseconds);
                OnMessageReceived?.Invoke(message);
            }

            [TargetRpc(Channel.ReliableOrdered)]
            private static void RejectChatTargetRpc(PlayerID target,
                uint sessionId, uint sequence, byte reason)
            {
                // A rejection carrying a different session id is ignored, so it can't be matched
                // against this run's sequence numbers.
                if (sessionId != _sessionId)
                {
                    return;
                }
                OnSendRejected?.Invoke(sequence, (ChatRejectReason)reason);
            }

            public static void SendPartyLootOnServer(PlayerID picker,
                string pickerName, int itemId, int amount, bool sharedCurrency)
            {
                RECIPIENT_BUFFER.Clear();
                // Sends nothing when the party service reports no members for the picker.
                if (!PartyService.Current.TryCollectMembers(picker,
                        RECIPIENT_BUFFER, false)) {
                    return;
                }
                ReceivePartyLootTargetRpc(RECIPIENT_BUFFER,
                    new ChatWireName(pickerName), itemId, amount, sharedCurrency);
            }

            [TargetRpc(Channel.ReliableOrdered)]
            private static void ReceivePartyLootTargetRpc(List<PlayerID> targets,
                ChatWireName pickerName, int itemId, int amount, bool sharedCurrency)
            {
                // Runs on each party member's client and rebuilds the notice from the wire fields.
                OnPartyLootReceived?.Invoke(
                    new PartyLootMessage(pickerName.Value, itemId, amount, sharedCurrency));
            }
        }
    }
}
