/*
 * Records which location each player is in and keeps three dictionaries in step: player to
 * location, a player count per location, and the set of players per location. Set and Remove
 * update the player map and route count and set changes through the private increment and
 * decrement helpers. Those helpers skip None, so a player placed at None stays in the player map
 * but in neither per-location table. A location's entries are dropped once it empties, so
 * ActiveLocationCount counts only occupied locations.
 */
using System.Collections.Generic;
using Game.Locations;
using PurrNet;

namespace Server.LocationInterest
{
    public sealed class PlayerLocationRegistry
    {
        private readonly Dictionary<PlayerID, LocationsType> _locations = new();
        /// <summary>
        /// This count is kept beside the player sets so HasAnyPlayerInLocation can answer without
        /// touching a set.
        /// </summary>
        private readonly Dictionary<LocationsType, int> _playerCountByLocation = new();
        private readonly Dictionary<LocationsType, HashSet<PlayerID>> _playersByLocation = new();

        public int Count => _locations.Count;
        public int ActiveLocationCount => _playerCountByLocation.Count;

        public bool TryGet(PlayerID player, out LocationsType location)
        {
            return _locations.TryGetValue(player, out location);
        }

        // 公开的快速过滤查询：某地点是否至少有 1 个登录玩家。
        public bool HasAnyPlayerInLocation(LocationsType location)
        {
            return location != LocationsType.None
                && _playerCountByLocation.TryGetValue(location, out var count)
                && count > 0;
        }

        // 收集某地点内的登录玩家 ID。超过 maxPlayers 时清空结果并返回 false。
        public bool CollectPlayers(LocationsType location, int maxPlayers, List<PlayerID> result)
        {
            // Clearing first means the list holds only this call's players; a None location, a
            // non-positive cap or a location with no players all return true with an empty list.
            result.Clear();
            if (location == LocationsType.None || maxPlayers <= 0 || !_playersByLocation.TryGetValue(location, out var players))
                return true;

            foreach (var playerId in players)
            {
                // The check runs before each add, so exactly maxPlayers players still succeed;
                // with a cap of 2 and three players present, the third pass finds two entries,
                // clears them and returns false.
                if (result.Count >= maxPlayers)
                {
                    result.Clear();
                    return false;
                }

                result.Add(playerId);
            }

            return true;
        }

        public LocationsType Get(PlayerID player, LocationsType fallback = LocationsType.None)
        {
            return _locations.TryGetValue(player, out var location) ? location : fallback;
        }

        /// <summary>
        /// Returns false only when the player is already recorded at newLocation; a player seen for
        /// the first time gets None as oldLocation.
        /// </summary>
        public bool Set(PlayerID player, LocationsType newLocation, out LocationsType oldLocation)
        {
            if (_locations.TryGetValue(player, out oldLocation))
            {
                if (oldLocation == newLocation)
                    return false;

                // The old location is released before the map is overwritten, so its count and set
                // lose this player before the new location gains them.
                DecrementLocationCount(oldLocation, player);
                _locations[player] = newLocation;
                IncrementLocationCount(newLocation, player);
                return true;
            }

            oldLocation = LocationsType.None;
            _locations[player] = newLocation;
            IncrementLocationCount(newLocation, player);
            return true;
        }

        public bool Remove(PlayerID player)
        {
            return Remove(player, out _);
        }

        public bool Remove(PlayerID player, out LocationsType oldLocation)
        {
            if (!_locations.TryGetValue(player, out oldLocation))
            {
                oldLocation = LocationsType.None;
                return false;
            }

            _locations.Remove(player);
            DecrementLocationCount(oldLocation, player);
            return true;
        }

        public void Clear()
        {
            _locations.Clear();
            _playerCountByLocation.Clear();
            _playersByLocation.Clear();
        }

        private void IncrementLocationCount(LocationsType location, PlayerID player)
        {
            if (location == LocationsType.None)
                return;

            // A missing entry leaves count at 0, so the first player in a location stores 1.
            _playerCountByLocation.TryGetValue(location, out var count);
            _playerCountByLocation[location] = count + 1;

            if (!_playersByLocation.TryGetValue(location, out var players))
            {
                players = new HashSet<PlayerID>();
                _playersByLocation.Add(location, players);
            }

            players.Add(player);
        }

        private void DecrementLocationCount(LocationsType location, PlayerID player)
        {
            if (location == LocationsType.None)
                return;

            // Without a count entry there is nothing to undo, so the player set is left untouched
            // as well.
            if (!_playerCountByLocation.TryGetValue(location, out var count))
                return;

            if (_playersByLocation.TryGetValue(location, out var players))
            {
                players.Remove(player);
                if (players.Count == 0)
                    _playersByLocation.Remove(location);
            }

            count--;
            // Removing the entry at zero rather than storing 0 keeps ActiveLocationCount equal to
            // the number of occupied locations.
            if (count <= 0)
            {
                _playerCountByLocation.Remove(location);
                return;
            }

            _playerCountByLocation[location] = count;
        }
    }
}
