/*
 * Keeps, for each location, the set of enemies registered there, and answers count, lookup and
 * membership queries over those sets. A location key exists only while its set has at least one
 * enemy: registering creates the set on first use, and unregistering or cleanup drops the key once
 * the set empties. The two cleanup methods remove entries that compare equal to null, one location
 * at a time or across every location. Both cleanup methods share two reusable scratch lists, so
 * cleanup allocates nothing in steady state.
 */
using System;
using System.Collections.Generic;
using Game.Locations;
using UnityEngine;

namespace Server.LocationInterest
{
    public sealed class LocationEnemyRegistry
    {
        private static readonly IReadOnlyCollection<EnemyIdentity> EmptyEnemies = Array.Empty<EnemyIdentity>();

        /// <summary>
        /// Per-location enemy sets; the same enemy may sit in several locations' sets, because each
        /// location has its own set.
        /// </summary>
        private readonly Dictionary<LocationsType, HashSet<EnemyIdentity>> _enemiesByLocation = new();
        /// <summary>
        /// Scratch list reused by both RemoveDestroyedEnemies overloads; each overload clears it
        /// before and after use, so no entries carry over between calls.
        /// </summary>
        private readonly List<EnemyIdentity> _enemyCleanupBuffer = new(32);
        /// <summary>
        /// Scratch list of location keys whose sets emptied during the all-locations cleanup; these
        /// keys are removed only after that enumeration ends.
        /// </summary>
        private readonly List<LocationsType> _emptyLocationBuffer = new(8);

        public int LocationCount => _enemiesByLocation.Count;

        /// <summary>
        /// Sums set sizes across locations, so an enemy registered under two locations is counted
        /// twice.
        /// </summary>
        public int TotalEnemyCount
        {
            get
            {
                int count = 0;
                foreach (HashSet<EnemyIdentity> enemies in _enemiesByLocation.Values)
                    count += enemies.Count;
                return count;
            }
        }

        /// <summary>
        /// A null predicate yields 0 instead of throwing. Only locations whose key is currently
        /// present are passed to the predicate.
        /// </summary>
        public int CountEnemiesWhere(Predicate<LocationsType> predicate)
        {
            if (predicate == null)
                return 0;

            int count = 0;
            foreach (KeyValuePair<LocationsType, HashSet<EnemyIdentity>> pair in _enemiesByLocation)
            {
                if (predicate(pair.Key))
                    count += pair.Value.Count;
            }

            return count;
        }

        /// <summary>
        /// Returns false for a null enemy, for LocationsType.None, or when the enemy is already in
        /// this location's set. Registering under one location does not remove it from another.
        /// </summary>
        public bool RegisterEnemy(LocationsType location, EnemyIdentity enemy)
        {
            if (enemy == null || location == LocationsType.None)
                return false;

            if (!_enemiesByLocation.TryGetValue(location, out HashSet<EnemyIdentity> enemies))
            {
                enemies = new HashSet<EnemyIdentity>();
                _enemiesByLocation.Add(location, enemies);
            }

            return enemies.Add(enemy);
        }

        public bool UnregisterEnemy(LocationsType location, EnemyIdentity enemy)
        {
            // An unknown location returns false without creating a set.
            if (enemy == null || !_enemiesByLocation.TryGetValue(location, out HashSet<EnemyIdentity> enemies))
                return false;

            bool removed = enemies.Remove(enemy);
            if (enemies.Count == 0)
                _enemiesByLocation.Remove(location);

            return removed;
        }

        /// <summary>
        /// Returns the registry's own HashSet, not a copy, so it reflects later changes; changing
        /// that location's set while a caller enumerates it makes the enumeration throw.
        /// </summary>
        public IReadOnlyCollection<EnemyIdentity> GetEnemies(LocationsType location)
        {
            return _enemiesByLocation.TryGetValue(location, out HashSet<EnemyIdentity> enemies)
                ? enemies
                : EmptyEnemies;
        }

        public bool Contains(LocationsType location, EnemyIdentity enemy)
        {
            return enemy != null
                && _enemiesByLocation.TryGetValue(location, out HashSet<EnemyIdentity> enemies)
                && enemies.Contains(enemy);
        }

        public int RemoveDestroyedEnemies(LocationsType location)
        {
            // Matching entries are collected in a first pass and removed in a second, because
            // removing from a HashSet while enumerating it would invalidate the enumerator.
            if (!_enemiesByLocation.TryGetValue(location, out HashSet<EnemyIdentity> enemies))
                return 0;

            int removedCount = 0;
            _enemyCleanupBuffer.Clear();
            foreach (EnemyIdentity enemy in enemies)
            {
                if (enemy == null)
                    _enemyCleanupBuffer.Add(enemy);
            }

            for (int i = 0; i < _enemyCleanupBuffer.Count; i++)
            {
                if (enemies.Remove(_enemyCleanupBuffer[i]))
                    removedCount++;
            }

            _enemyCleanupBuffer.Clear();

            // Keeps the invariant that no empty set stays in the dictionary.
            if (enemies.Count == 0)
                _enemiesByLocation.Remove(location);

            return removedCount;
        }

        /// <summary>
        /// Enemy sets may be changed inside the dictionary loop because only the values change, not
        /// the dictionary. Emptied location keys are deferred to the buffer and removed after the
        /// loop, since removing keys during enumeration would throw.
        /// </summary>
        public int RemoveDestroyedEnemies()
        {
            int removedCount = 0;
            _emptyLocationBuffer.Clear();

            foreach (KeyValuePair<LocationsType, HashSet<EnemyIdentity>> pair in _enemiesByLocation)
            {
                HashSet<EnemyIdentity> enemies = pair.Value;
                _enemyCleanupBuffer.Clear();

                foreach (EnemyIdentity enemy in enemies)
                {
                    if (enemy == null)
                        _enemyCleanupBuffer.Add(enemy);
                }

                for (int i = 0; i < _enemyCleanupBuffer.Count; i++)
                {
                    if (enemies.Remove(_enemyCleanupBuffer[i]))
                        removedCount++;
                }

                if (enemies.Count == 0)
                    _emptyLocationBuffer.Add(pair.Key);
            }

            _enemyCleanupBuffer.Clear();

            for (int i = 0; i < _emptyLocationBuffer.Count; i++)
                _enemiesByLocation.Remove(_emptyLocationBuffer[i]);

            _emptyLocationBuffer.Clear();
            return removedCount;
        }

        public void Clear()
        {
            _enemiesByLocation.Clear();
        }
    }
}
