using System.Collections.Generic;
using Game.Locations;
using PurrNet;
using UnityEngine;
using VContainer.Unity;

namespace Server.LocationInterest
{
    /// <summary>
    /// Spatial hash of heroes and enemies: every tracked object with a location and a live
    /// transform sits in exactly one square cell of its location's grid, keyed by SpatialCellKey.
    /// Tick moves entries whose transforms crossed a cell edge, so radius queries only visit the
    /// cells that overlap the radius instead of every player in the area.
    /// </summary>
    public sealed class SpatialCellRegistry : ITickable
    {
        /// <summary>
        /// Edge length of one cell in meters, on the X and Z axes; height is ignored.
        /// </summary>
        public const float CellSizeMeters = 16f;

        private readonly Dictionary<PlayerID, PlayerEntry> _players = new();
        private readonly Dictionary<EnemyIdentity, EnemyEntry> _enemies = new();
        private readonly Dictionary<SpatialCellKey, HashSet<PlayerID>> _playersByCell = new();
        private readonly Dictionary<SpatialCellKey, HashSet<EnemyIdentity>> _enemiesByCell = new();
        /// <summary>
        /// Reused scratch lists: dictionary values cannot be replaced while the dictionary is
        /// enumerated, so keys are copied first and refreshed afterwards.
        /// </summary>
        private readonly List<PlayerID> _playerBuffer = new(64);
        private readonly List<EnemyIdentity> _enemyBuffer = new(64);

        public void Tick()
        {
            if (_players.Count > 0)
            {
                _playerBuffer.Clear();
                _playerBuffer.AddRange(_players.Keys);
                for (int i = 0; i < _playerBuffer.Count; i++)
                    RefreshPlayerCell(_playerBuffer[i]);
                _playerBuffer.Clear();
            }

            if (_enemies.Count > 0)
            {
                _enemyBuffer.Clear();
                _enemyBuffer.AddRange(_enemies.Keys);
                for (int i = 0; i < _enemyBuffer.Count; i++)
                    RefreshEnemyCell(_enemyBuffer[i]);
                _enemyBuffer.Clear();
            }
        }

        /// <summary>
        /// Tracks the player's hero in the given location, replacing any hero or location recorded
        /// before.
        /// </summary>
        public void RegisterPlayer(PlayerID player, HeroIdentity hero, LocationsType location)
        {
            _players.TryGetValue(player, out PlayerEntry entry);
            entry.Hero = hero;
            entry.Location = location;
            _players[player] = entry;
            RefreshPlayerCell(player);
        }

        /// <summary>
        /// Moves the player to another location and keeps the hero recorded before; a player not
        /// seen before is tracked with no hero until one is found for it.
        /// </summary>
        public void UpdatePlayerLocation(PlayerID player, LocationsType location)
        {
            _players.TryGetValue(player, out PlayerEntry entry);
            entry.Location = location;
            _players[player] = entry;
            RefreshPlayerCell(player);
        }

        public bool RemovePlayer(PlayerID player)
        {
            if (!_players.TryGetValue(player, out PlayerEntry entry))
                return false;

            if (entry.HasCell)
                RemoveFromCell(_playersByCell, entry.Cell, player);

            _players.Remove(player);
            return true;
        }

        public void RegisterEnemy(LocationsType location, EnemyIdentity enemy)
        {
            if (enemy == null || location == LocationsType.None)
                return;

            _enemies.TryGetValue(enemy, out EnemyEntry entry);
            entry.Location = location;
            _enemies[enemy] = entry;
            RefreshEnemyCell(enemy);
        }

        public bool UnregisterEnemy(EnemyIdentity enemy)
        {
            if (ReferenceEquals(enemy, null) || !_enemies.TryGetValue(enemy, out EnemyEntry entry))
                return false;

            if (entry.HasCell)
                RemoveFromCell(_enemiesByCell, entry.Cell, enemy);

            _enemies.Remove(enemy);
            return true;
        }

        /// <summary>
        /// Collects the players in the center player's location whose heroes stand within radius
        /// of the center's hero on the X/Z plane, the center included. Every player found in the
        /// cells that overlap the radius counts as a candidate. When the candidates exceed
        /// maxCandidates or the players in range exceed maxRecipients, the result is cleared and
        /// false is returned. A center with no location or no hero yields an empty list and true.
        /// </summary>
        public bool CollectPlayersWithinRadius(
            PlayerID center,
            float radius,
            int maxCandidates,
            int maxRecipients,
            List<PlayerID> result)
        {
            result.Clear();
            if (radius < 0f || maxCandidates <= 0 || maxRecipients <= 0)
                return true;

            // The center's own cell is refreshed first, so a hero that moved since the last tick
            // searches from where it stands now.
            RefreshPlayerCell(center);
            if (!_players.TryGetValue(center, out PlayerEntry centerEntry) || !centerEntry.HasCell)
                return true;

            Vector3 origin = centerEntry.Hero.transform.position;
            float radiusSqr = radius * radius;
            int minX = ToCell(origin.x - radius);
            int maxX = ToCell(origin.x + radius);
            int minZ = ToCell(origin.z - radius);
            int maxZ = ToCell(origin.z + radius);
            int candidates = 0;

            for (int x = minX; x <= maxX; x++)
            {
                for (int z = minZ; z <= maxZ; z++)
                {
                    if (!_playersByCell.TryGetValue(new SpatialCellKey(centerEntry.Location, x, z), out var players))
                        continue;

                    foreach (PlayerID player in players)
                    {
                        candidates++;
                        if (candidates > maxCandidates)
                        {
                            result.Clear();
                            return false;
                        }

                        HeroIdentity hero = _players[player].Hero;
                        if (hero == null)
                            continue;

                        // Cells can lag one tick behind movement, so the distance is always taken
                        // from the live transform.
                        Vector3 position = hero.transform.position;
                        float dx = position.x - origin.x;
                        float dz = position.z - origin.z;
                        if (dx * dx + dz * dz > radiusSqr)
                            continue;

                        if (result.Count >= maxRecipients)
                        {
                            result.Clear();
                            return false;
                        }

                        result.Add(player);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Puts the player in the cell under its hero, or in no cell when it has no location or
        /// its hero is missing or destroyed. A missing hero is looked up by its owner.
        /// </summary>
        private void RefreshPlayerCell(PlayerID player)
        {
            if (!_players.TryGetValue(player, out PlayerEntry entry))
                return;

            if (entry.Hero == null &&
                PlayerIdentity<HeroIdentity>.TryGetPlayer(player, out HeroIdentity hero) &&
                hero != null)
            {
                entry.Hero = hero;
            }

            bool hasCell = entry.Location != LocationsType.None && entry.Hero != null;
            SpatialCellKey cell = hasCell ? ToKey(entry.Location, entry.Hero.transform.position) : default;
            if (entry.HasCell == hasCell && (!hasCell || entry.Cell.Equals(cell)))
            {
                _players[player] = entry;
                return;
            }

            if (entry.HasCell)
                RemoveFromCell(_playersByCell, entry.Cell, player);
            if (hasCell)
                AddToCell(_playersByCell, cell, player);

            entry.HasCell = hasCell;
            entry.Cell = cell;
            _players[player] = entry;
        }

        /// <summary>
        /// Keeps the enemy in the cell under it; a destroyed enemy is dropped altogether.
        /// </summary>
        private void RefreshEnemyCell(EnemyIdentity enemy)
        {
            if (!_enemies.TryGetValue(enemy, out EnemyEntry entry))
                return;

            // Unity's overloaded == treats destroyed objects as null, while the key itself is
            // still held in the dictionary.
            if (enemy == null)
            {
                UnregisterEnemy(enemy);
                return;
            }

            SpatialCellKey cell = ToKey(entry.Location, enemy.transform.position);
            if (entry.HasCell && entry.Cell.Equals(cell))
                return;

            if (entry.HasCell)
                RemoveFromCell(_enemiesByCell, entry.Cell, enemy);
            AddToCell(_enemiesByCell, cell, enemy);

            entry.HasCell = true;
            entry.Cell = cell;
            _enemies[enemy] = entry;
        }

        private static SpatialCellKey ToKey(LocationsType location, Vector3 position)
        {
            return new SpatialCellKey(location, ToCell(position.x), ToCell(position.z));
        }

        private static int ToCell(float coordinate)
        {
            // Floor keeps cells the same size on both sides of zero: -0.5 falls in cell -1.
            return Mathf.FloorToInt(coordinate / CellSizeMeters);
        }

        private static void AddToCell<T>(Dictionary<SpatialCellKey, HashSet<T>> cells, SpatialCellKey cell, T member)
        {
            if (!cells.TryGetValue(cell, out HashSet<T> members))
            {
                members = new HashSet<T>();
                cells.Add(cell, members);
            }

            members.Add(member);
        }

        private static void RemoveFromCell<T>(Dictionary<SpatialCellKey, HashSet<T>> cells, SpatialCellKey cell, T member)
        {
            if (!cells.TryGetValue(cell, out HashSet<T> members))
                return;

            members.Remove(member);
            // Empty cells are dropped so the grid only holds occupied cells.
            if (members.Count == 0)
                cells.Remove(cell);
        }

        private struct PlayerEntry
        {
            public HeroIdentity Hero;
            public LocationsType Location;
            public bool HasCell;
            public SpatialCellKey Cell;
        }

        private struct EnemyEntry
        {
            public LocationsType Location;
            public bool HasCell;
            public SpatialCellKey Cell;
        }
    }
}
