/*
 * Validates a player's chat send request on the server and turns it into a numbered ChatMessage
 * plus the list of players who should receive it. TryBuildDispatch checks in a fixed order (server
 * role, rate limit, channel, sender identity, text, then recipients) and stops at the first
 * failure with a rejection reason. Recipients come from location, spatial, party or name lookups
 * depending on the channel. Player join and leave events from the network manager reset or remove
 * rate-limiter state and drop departed players from the name directory.
 */
using System;
using System.Collections.Generic;
using Game.Chat;
using Game.Locations;
using PurrNet;
using Server.LocationInterest;
using Server.Party;
using UnityEngine;
using VContainer.Unity;

namespace Server.Chat
{
    public sealed class ServerChatService : IServerChatService, IInitializable, IDisposable
    {
        public static IServerChatService Current { get; private set; }

        private readonly PlayerLocationRegistry _playerLocations;
        private readonly SpatialCellRegistry _spatialCells;
        private readonly IChatPlayerDirectory _playerDirectory;
        private readonly IServerChatSettings _settings;
        private readonly NetworkManager _networkManager;
        private readonly ChatRateLimiter _rateLimiter;
        private readonly PartyService _partyService;
        /// <summary>
        /// Last issued message id; ids start at 1 and skip 0 when the counter wraps.
        /// </summary>
        private ulong _nextMessageId;

        public ServerChatService(
            PlayerLocationRegistry playerLocations,
            SpatialCellRegistry spatialCells,
            IChatPlayerDirectory playerDirectory,
            IServerChatSettings settings,
            NetworkManager networkManager,
            PartyService partyService)
        {
            _playerLocations = playerLocations;
            _spatialCells = spatialCells;
            _playerDirectory = playerDirectory;
            _settings = settings;
            _networkManager = networkManager;
            _partyService = partyService;
            // The limiter is built from the same settings that cap recipient counts.
            _rateLimiter = new ChatRateLimiter(settings);
        }

        public void Initialize()
        {
            Current = this;
            if (_networkManager?.playerModule != null)
            {
                _networkManager.playerModule.onPlayerJoined += OnPlayerJoined;
                _networkManager.playerModule.onPlayerLeft += OnPlayerLeft;
            }
        }

        public void Dispose()
        {
            if (_networkManager?.playerModule != null)
            {
                _networkManager.playerModule.onPlayerJoined -= OnPlayerJoined;
                _networkManager.playerModule.onPlayerLeft -= OnPlayerLeft;
            }

            if (ReferenceEquals(Current, this)) Current = null;
        }

        public bool TryBuildDispatch(
            PlayerID sender,
            ChatSendRequest request,
            List<PlayerID> recipients,
            out ChatMessage message,
            out ChatRejectReason rejection)
        {
            message = default;
            rejection = ChatRejectReason.InvalidSender;
            // The caller owns the recipient list; it is cleared on entry and again when recipient
            // collection fails, so a rejected request never leaves partial recipients.
            recipients.Clear();

            if (_networkManager == null || !_networkManager.isServer)
            {
                rejection = ChatRejectReason.ServiceUnavailable;
                return false;
            }

            // Unscaled time since startup is what the limiter receives.
            var now = Time.realtimeSinceStartupAsDouble;
            // The rate limiter is consulted before the channel, sender and text checks, so
            // requests later rejected for those reasons still pass through it.
            if (!_rateLimiter.TryConsume(
                    sender,
                    request.Channel,
                    request.SessionId,
                    request.Sequence,
                    now,
                    out rejection))
            {
                return false;
            }

            if (!ChatProtocol.IsPlayerChannel(request.Channel))
            {
                rejection = ChatRejectReason.InvalidChannel;
                return false;
            }

            if (!TryResolveSender(sender, out var senderIdentity, out var senderName))
            {
                rejection = ChatRejectReason.InvalidSender;
                return false;
            }

            if (!ChatTextValidator.TryNormalizeMessage(request.Text, out var normalizedText, out rejection))
            {
                return false;
            }

            int recipientHeroId = 0;
            var recipientName = string.Empty;
            if (!TryCollectRecipients(
                    sender,
                    request.Channel,
                    request.RecipientName,
                    recipients,
                    out recipientHeroId,
                    out recipientName,
                    out rejection))
            {
                recipients.Clear();
                return false;
            }

            _nextMessageId++;
            // After ulong.MaxValue the increment wraps to 0, which is replaced by 1.
            if (_nextMessageId == 0) _nextMessageId = 1;

            // The timestamp is UTC Unix milliseconds, separate from the time given to the limiter.
            message = new ChatMessage(
                _nextMessageId,
                request.Channel,
                senderIdentity.ServerHeroId,
                senderName,
                recipientHeroId,
                recipientName,
                normalizedText,
                DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
            rejection = ChatRejectReason.None;
            return true;
        }

        private bool TryResolveSender(
            PlayerID sender,
            out HeroIdentity identity,
            out string senderName)
        {
            senderName = string.Empty;
            // The sender must have a hero identity still owned by the same player, a positive
            // server hero id and a name that normalizes.
            if (!PlayerIdentity<HeroIdentity>.TryGetPlayer(sender, out identity) ||
                identity == null ||
                !identity.owner.HasValue ||
                identity.owner.Value != sender ||
                identity.ServerHeroId <= 0 ||
                !ChatTextValidator.TryNormalizeName(identity.PlayerName, out senderName))
            {
                identity = null;
                senderName = string.Empty;
                return false;
            }

            return true;
        }

        private bool TryCollectRecipients(
            PlayerID sender,
            ChatChannel channel,
            string requestedRecipientName,
            List<PlayerID> recipients,
            out int recipientHeroId,
            out string recipientName,
            out ChatRejectReason rejection)
        {
            recipientHeroId = 0;
            recipientName = string.Empty;
            // MissingLocation is the default reason, so Local and Shout report it both for an
            // unknown location and for an empty recipient list.
            rejection = ChatRejectReason.MissingLocation;

            switch (channel)
            {
                case ChatChannel.Local:
                    if (!_playerLocations.TryGet(sender, out var localLocation) ||
                        localLocation == LocationsType.None)
                    {
                        return false;
                    }

                    // The radius, candidate limit and recipient limit come from settings; a false
                    // result from the spatial lookup is reported as TooManyRecipients.
                    if (!_spatialCells.CollectPlayersWithinRadius(
                            sender,
                            _settings.LocalRadiusMeters,
                            _settings.MaxLocalCandidates,
                            _settings.MaxLocalRecipients,
                            recipients))
                    {
                        rejection = ChatRejectReason.TooManyRecipients;
                        return false;
                    }

                    return recipients.Count > 0;
                case ChatChannel.Shout:
                    if (!_playerLocations.TryGet(sender, out var area) || area == LocationsType.None)
                    {
                        return false;
                    }

                    // Shout reaches the sender's whole area, capped by MaxShoutRecipients; a false
                    // result is reported as TooManyRecipients.
                    if (!_playerLocations.CollectPlayers(area, _settings.MaxShoutRecipients, recipients))
                    {
                        rejection = ChatRejectReason.TooManyRecipients;
                        return false;
                    }

                    return recipients.Count > 0;
                // Any channel without its own case is delivered to one player looked up by unique
                // name, and the sender gets a copy.
                default:
                    rejection = ChatRejectReason.RecipientNotFound;
                    if (!ChatTextValidator.TryNormalizeName(requestedRecipientName, out var normalizedName) ||
                        !_playerDirectory.TryResolveUnique(normalizedName, out var recipient))
                    {
                        return false;
                    }

                    recipients.Add(sender);
                    // Messaging yourself adds the sender once rather than twice.
                    if (recipient.Player != sender) recipients.Add(recipient.Player);
                    recipientHeroId = recipient.HeroId;
                    recipientName = recipient.Name;
                    return true;
                // Case order does not matter in a C# switch, so Party still reaches its own case
                // despite following default.
                case ChatChannel.Party:
                    rejection = ChatRejectReason.NotInParty;
                    // A missing party service fails with NotInParty; the member lookup is asked to
                    // require the current area.
                    return _partyService != null &&
                           _partyService.TryCollectMembers(sender, recipients, requireCurrentArea: true);
            }
        }

        private void OnPlayerJoined(PlayerID player, bool _, bool asServer)
        {
            // Only server-side events touch limiter state; a joining player starts with a reset
            // sequence.
            if (!asServer) return;
            _rateLimiter.ResetSequence(player);
        }

        private void OnPlayerLeft(PlayerID player, bool asServer)
        {
            if (!asServer) return;
            // A leaving player is dropped from both the limiter and the name directory.
            _rateLimiter.Remove(player);
            _playerDirectory.Remove(player);
        }
    }
}
