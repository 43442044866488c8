/*
 * Limits chat messages with token buckets: one per player per channel, plus one global bucket
 * shared by every player. TryConsume first refuses a zero session or sequence, and any sequence
 * that ChatProtocol.IsClientSequenceNewer does not rate as newer than the last one seen. It then
 * spends one channel token and one global token, but only if both buckets have one. Per-player
 * state is created on a player's first message with full buckets, and it stays until Remove.
 */
using System;
using System.Collections.Generic;
using Game.Chat;

namespace Server.Chat
{
    public sealed class ChatRateLimiter
    {
        private readonly IServerChatSettings _settings;
        /// <summary>
        /// Entries are deleted only by Remove; nothing else here shrinks this map.
        /// </summary>
        private readonly Dictionary<global::PurrNet.PlayerID, PlayerRateState> _players
            = new Dictionary<global::PurrNet.PlayerID, PlayerRateState>(128);
        /// <summary>
        /// Created lazily, stamped with the time of the first call that passes the sequence checks;
        /// _globalInitialized marks that it exists, since a default struct has zero capacity and
        /// zero tokens.
        /// </summary>
        private TokenBucket _global;
        private bool _globalInitialized;

        public ChatRateLimiter(IServerChatSettings settings)
        {
            _settings = settings;
        }

        public bool TryConsume(global::PurrNet.PlayerID player, ChatChannel channel, uint sessionId,
            uint sequence, double now, out ChatRejectReason rejection)
        {
            rejection = ChatRejectReason.RateLimited;
            // A zero session or sequence is refused as DuplicateRequest rather than RateLimited,
            // and it creates or changes no state.
            if (sessionId == 0 || sequence == 0)
            {
                rejection = ChatRejectReason.DuplicateRequest;
                return false;
            }

            if (!_players.TryGetValue(player, out PlayerRateState state))
            {
                state = CreatePlayerState(now);
                _players.Add(player, state);
            }

            // A different session id discards the remembered sequence, so the first sequence of
            // the new session is accepted whatever its value.
            if (!state.HasSession || state.SessionId != sessionId)
            {
                state.HasSession = true;
                state.SessionId = sessionId;
                state.HasSequence = false;
                state.LastSequence = 0;
            }

            if (state.HasSequence && !ChatProtocol.IsClientSequenceNewer(sequence, state.LastSequence))
            {
                rejection = ChatRejectReason.DuplicateRequest;
                return false;
            }
            // The sequence is recorded before the bucket check, so a message refused as
            // RateLimited still uses up its number; resending it with the same number is refused
            // as DuplicateRequest.
            state.HasSequence = true;
            state.LastSequence = sequence;

            if (!_globalInitialized)
            {
                _global = new TokenBucket(_settings.GlobalTokenCapacity, _settings.GlobalTokensPerSecond, now);
                _globalInitialized = true;
            }

            // SelectBucket returns a ref into the player's state; TokenBucket is a struct, so
            // working on a copy would refill and spend tokens that are then lost.
            ref TokenBucket channelBucket = ref SelectBucket(state, channel);
            // Both buckets are checked before either is charged, so a refusal by the global bucket
            // takes no token from the channel bucket.
            if (!channelBucket.CanConsume(now) || !_global.CanConsume(now))
                return false;

            channelBucket.Consume();
            _global.Consume();
            rejection = ChatRejectReason.None;
            return true;
        }

        public void Remove(global::PurrNet.PlayerID player)
        {
            _players.Remove(player);
        }

        /// <summary>
        /// Keeps the session but forgets the last sequence, so the next nonzero sequence from this
        /// player is accepted as new.
        /// </summary>
        public void ResetSequence(global::PurrNet.PlayerID player)
        {
            if (!_players.TryGetValue(player, out PlayerRateState state))
                return;
            state.HasSequence = false;
            state.LastSequence = 0;
        }

        public int TrackedPlayerCount => _players.Count;

        private PlayerRateState CreatePlayerState(double now)
        {
            return new PlayerRateState
            {
                Local = new TokenBucket(_settings.LocalTokenCapacity, _settings.LocalTokensPerSecond, now),
                Shout = new TokenBucket(_settings.ShoutTokenCapacity, _settings.ShoutTokensPerSecond, now),
                Whisper = new TokenBucket(_settings.WhisperTokenCapacity, _settings.WhisperTokensPerSecond, now)
            };
        }

        /// <summary>
        /// Any channel other than Shout or Whisper is charged to the Local bucket.
        /// </summary>
        private static ref TokenBucket SelectBucket(PlayerRateState state, ChatChannel channel)
        {
            if (channel == ChatChannel.Shout)
                return ref state.Shout;
            if (channel == ChatChannel.Whisper)
                return ref state.Whisper;
            return ref state.Local;
        }

        private sealed class PlayerRateState
        {
            public bool HasSession;
            public uint SessionId;
            public bool HasSequence;
            public uint LastSequence;
            public TokenBucket Local;
            public TokenBucket Shout;
            public TokenBucket Whisper;
        }

        /// <summary>
        /// Holds up to _capacity tokens, refilled continuously at _tokensPerSecond. With capacity 3
        /// and a rate of 1, three messages at t=0 leave 0 tokens; one at t=0.5 sees 0.5 and is
        /// refused, and one at t=1.2 sees 1.2 and is allowed, leaving 0.2.
        /// </summary>
        private struct TokenBucket
        {
            private readonly double _capacity;
            private readonly double _tokensPerSecond;
            private double _tokens;
            private double _lastRefillAt;

            public TokenBucket(double capacity, double tokensPerSecond, double now)
            {
                _capacity = capacity;
                _tokensPerSecond = tokensPerSecond;
                _tokens = capacity;
                _lastRefillAt = now;
            }

            public bool CanConsume(double now)
            {
                Refill(now);
                return _tokens >= 1.0;
            }

            public void Consume()
            {
                _tokens -= 1.0;
            }

            private void Refill(double now)
            {
                // A time equal to or earlier than the last refill adds nothing, so a clock that
                // steps backwards never removes tokens.
                if (now <= _lastRefillAt)
                    return;
                _tokens = Math.Min(_capacity, _tokens + (now - _lastRefillAt) * _tokensPerSecond);
                _lastRefillAt = now;
            }
        }
    }

    /// <summary>
    /// An immutable pairing of a network player with a hero id, a name and a HeroIdentity.
    /// </summary>
    public readonly struct ChatPlayerRecord
    {
        public readonly global::PurrNet.PlayerID Player;
        public readonly int HeroId;
        public readonly string Name;
        public readonly HeroIdentity Identity;

        public ChatPlayerRecord(global::PurrNet.PlayerID player, int heroId, string name,
            HeroIdentity identity)
        {
            Player = player;
            HeroId = heroId;
            Name = name;
            Identity = identity;
        }
    }
}
