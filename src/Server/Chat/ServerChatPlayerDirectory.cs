/*
 * Keeps a server-side lookup from normalized hero names to the connected players that own them,
 * for resolving chat recipients by name. Two maps stay in step: name to a list of records, and
 * identity to its name, so Unregister can find an identity's entry without scanning names.
 * Register always unregisters first, and a static Current points at the live instance between
 * Initialize and Dispose.
 */
using System;
using System.Collections.Generic;
using PurrNet;
using VContainer.Unity;

namespace Server.Chat
{
    public sealed class ServerChatPlayerDirectory : IChatPlayerDirectory, IInitializable, IDisposable
    {
        public static IChatPlayerDirectory Current { get; private set; }
        private readonly Dictionary<string, List<ChatPlayerRecord>> _playersByName
            = new(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<HeroIdentity, string> _nameByIdentity
            = new(128);

        public void Initialize()
        {
            Current = this;
        }

        public void Dispose()
        {
            // Clears Current only if no newer instance has taken it over.
            if (ReferenceEquals(Current, this)) Current = null;
            _playersByName.Clear();
            _nameByIdentity.Clear();
        }

        public void Register(HeroIdentity identity)
        {
            if (identity == null || !identity.owner.HasValue || identity.ServerHeroId <= 0 ||
                !Game.Chat.ChatTextValidator.TryNormalizeName(identity.PlayerName, out var normalizedName))
            {
                return;
            }

            // Removing any earlier entry first keeps the identity in one list only and keeps the
            // following Add from hitting a duplicate key.
            Unregister(identity);
            if (!_playersByName.TryGetValue(normalizedName, out var players))
            {
                players = new List<ChatPlayerRecord>(1);
                _playersByName.Add(normalizedName, players);
            }

            players.Add(new ChatPlayerRecord(
                identity.owner.Value,
                identity.ServerHeroId,
                normalizedName,
                identity));
            _nameByIdentity.Add(identity, normalizedName);
        }

        public void Unregister(HeroIdentity identity)
        {
            if (identity == null ||
                !_nameByIdentity.Remove(identity, out var normalizedName) ||
                !_playersByName.TryGetValue(normalizedName, out var players))
            {
                return;
            }

            for (int i = players.Count - 1; i >= 0; i--)
            {
                if (players[i].Identity == identity)
                {
                    players.RemoveAt(i);
                }
            }

            if (players.Count == 0)
            {
                _playersByName.Remove(normalizedName);
            }
        }

        public bool TryResolveUnique(string normalizedName, out ChatPlayerRecord player)
        {
            player = default;
            // Fails when the name is unknown or shared by more than one registered identity.
            if (string.IsNullOrEmpty(normalizedName) ||
                !_playersByName.TryGetValue(normalizedName, out var players) ||
                players.Count != 1)
            {
                return false;
            }

            player = players[0];
            // A record whose identity no longer has the owner it was registered with is stale:
            // both map entries are dropped and the lookup fails.
            if (player.Identity != null &&
                player.Identity.owner.HasValue &&
                player.Identity.owner.Value == player.Player)
            {
                return true;
            }

            if (player.Identity != null) _nameByIdentity.Remove(player.Identity);
            _playersByName.Remove(normalizedName);
            player = default;
            return false;
        }

        public void Remove(PlayerID player)
        {
            HeroIdentity removed = null;
            // Stops at the first identity owned by the player, so only one registration is removed
            // per call.
            foreach (var pair in _nameByIdentity)
            {
                HeroIdentity identity = pair.Key;
                if (identity == null ||
                    !identity.owner.HasValue ||
                    identity.owner.Value != player)
                {
                    continue;
                }

                removed = identity;
                break;
            }
            if (removed == null) return;
            Unregister(removed);
        }
    }
}
