/*
 * Defines the value types that chat requests, delivered messages and party-loot notices travel in,
 * together with the shared size limits and channel rules. ChatWireText and ChatWireName wrap
 * strings for RPC arguments, turning null into empty. ChatTextValidator enforces the limits, and
 * IsClientSequenceNewer compares sequence numbers so that wraparound is handled.
 */
using Server;
using Server.Chat;
using Server.Party;
using PurrNet;
using PurrNet.Packing;
using PurrNet.Transports;
using UnityEngine;

namespace Game.Chat
{
    /// <summary>
    /// Server-side view of one client send, built from the RPC arguments.
    /// </summary>
    public readonly struct ChatSendRequest
    {
        public readonly uint SessionId;
        public readonly uint Sequence;
        public readonly ChatChannel Channel;
        public readonly string Text;
        public readonly string RecipientName;

        public ChatSendRequest(uint sessionId, uint sequence, ChatChannel channel,
            string text, string recipientName)
        {
            SessionId = sessionId;
            Sequence = sequence;
            Channel = channel;
            Text = text;
            RecipientName = recipientName;
        }
    }

    /// <summary>
    /// One delivered chat line as rebuilt on each recipient's client.
    /// </summary>
    public readonly struct ChatMessage
    {
        public readonly ulong MessageId;
        public readonly ChatChannel Channel;
        public readonly int SenderHeroId;
        public readonly string SenderName;
        public readonly int RecipientHeroId;
        public readonly string RecipientName;
        public readonly string Text;
        public readonly long ServerTimestampMilliseconds;

        public ChatMessage(ulong messageId, ChatChannel channel,
            int senderHeroId, string senderName,
            int recipientHeroId, string recipientName,
            string text, long serverTimestampMilliseconds)
        {
            MessageId = messageId;
            Channel = channel;
            SenderHeroId = senderHeroId;
            SenderName = senderName;
            RecipientHeroId = recipientHeroId;
            RecipientName = recipientName;
            Text = text;
            ServerTimestampMilliseconds = serverTimestampMilliseconds;
        }
    }

    /// <summary>
    /// RPC wrapper for message text; PurrEquals compares the strings ordinally.
    /// </summary>
    public readonly struct ChatWireText : IPurrEquatable<ChatWireText>
    {
        public readonly string Value;

        public ChatWireText(string value)
        {
            Value = value ?? string.Empty;
        }

        public bool PurrEquals(ChatWireText other)
        {
            return other.Value == Value;
        }
    }

    /// <summary>
    /// RPC wrapper for player names, kept separate from message text.
    /// </summary>
    public readonly struct ChatWireName : IPurrEquatable<ChatWireName>
    {
        public readonly string Value;

        public ChatWireName(string value)
        {
            Value = value ?? string.Empty;
        }

        public bool PurrEquals(ChatWireName other)
        {
            return other.Value == Value;
        }
    }

    public readonly struct PartyLootMessage
    {
        public readonly string PickerName;
        public readonly int ItemId;
        public readonly int Amount;
        public readonly bool SharedCurrency;

        public PartyLootMessage(string pickerName, int itemId, int amount, bool sharedCurrency)
        {
            PickerName = pickerName;
            ItemId = itemId;
            Amount = amount;
            SharedCurrency = sharedCurrency;
        }
    }

    public static class ChatProtocol
    {
        /// <summary>
        /// Elements are counted as code points: 60 astral code points fill exactly 120 UTF-16 units
        /// and 240 UTF-8 bytes, since each takes 2 units and 4 bytes.
        /// </summary>
        public const int MAX_TEXT_ELEMENTS = 60;
        public const int MAX_TEXT_UTF16_LENGTH = 120;
        public const int MAX_TEXT_UTF8_BYTES = 240;
        /// <summary>
        /// Same ratio for names: 32 code points times 2 units gives 64, times 4 bytes gives 128.
        /// </summary>
        public const int MAX_NAME_TEXT_ELEMENTS = 32;
        public const int MAX_NAME_UTF16_LENGTH = 64;
        public const int MAX_NAME_UTF8_BYTES = 128;

        /// <summary>
        /// Wraparound-aware: sequence 1 after 4294967295 gives a difference of 2, so it is newer; 5
        /// after 10 gives 4294967291, which is -5 as int, so it is not.
        /// </summary>
        public static bool IsClientSequenceNewer(uint sequence, uint previous)
        {
            return unchecked((int)(sequence - previous)) > 0;
        }

        /// <summary>
        /// Only these four channels may be sent by players; TrySend rejects any other value.
        /// </summary>
        public static bool IsPlayerChannel(ChatChannel channel)
        {
            return channel == ChatChannel.Local
                || channel == ChatChannel.Shout
                || channel == ChatChannel.Whisper
                || channel == ChatChannel.Party;
        }
    }
}
