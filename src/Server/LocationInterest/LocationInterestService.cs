/*
 * Decides, per player, which registered enemies that player may see, based on the location the
 * player is in. Player and enemy location changes flow through here into PlayerLocationRegistry,
 * LocationEnemyRegistry and SpatialCellRegistry. Visibility is then pushed onto each enemy: it is
 * blacklisted for players in other locations, and un-blacklisted for players in its own location.
 * Joining players are set to None first, so all enemies are hidden from them. Their target
 * location is queued until they have loaded the game scene, then finalized. Where a hidden enemy
 * still has the player as an observer, PurrNet's private server hierarchy is reached by reflection
 * to remove the observer and send a despawn.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Game.Locations;
using PurrNet;
using PurrNet.Modules;
using PurrNet.Packets;
using UnityEngine;
using SceneState = PurrNet.Modules.SceneState;

namespace Server.LocationInterest
{
    public sealed class LocationInterestService
    {
        private const string GameSceneName = "GameScene";

        /// <summary>
        /// Holds every value of the enum, including None, which each loop over it skips.
        /// </summary>
        private static readonly LocationsType[] TrackedLocations = (LocationsType[])Enum.GetValues(typeof(LocationsType));

        private static readonly BindingFlags InstanceBindingFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        /// <summary>
        /// Reflection handles into PurrNet internals; each is null if the member is not found, and
        /// every use checks for null before calling through it.
        /// </summary>
        private static readonly FieldInfo ServerHierarchyField = typeof(NetworkIdentity).GetField("_serverHierarchy", InstanceBindingFlags);
        private static readonly PropertyInfo ObserversProperty = typeof(NetworkIdentity).GetProperty("observers", InstanceBindingFlags);
        private static readonly FieldInfo ObserversField = typeof(NetworkIdentity).GetField("_observers", InstanceBindingFlags);
        /// <summary>
        /// Looked up on the field's declared type, so it stays null whenever ServerHierarchyField
        /// is null.
        /// </summary>
        private static readonly MethodInfo ManualRemoveObserverMethod = ServerHierarchyField?.FieldType.GetMethod(
            "ManualRemoveObserver",
            InstanceBindingFlags,
            null,
            new[] { typeof(NetworkIdentity), typeof(PlayerID) },
            null);
        private static readonly MethodInfo SendDespawnPacketMethod = ServerHierarchyField?.FieldType.GetMethod(
            "SendDespawnPacket",
            InstanceBindingFlags,
            null,
            new[] { typeof(PlayerID), typeof(NetworkIdentity), typeof(bool) },
            null);

        private readonly PlayerLocationRegistry _playerLocationRegistry;
        private readonly LocationEnemyRegistry _locationEnemyRegistry;
        private readonly SpatialCellRegistry _spatialCellRegistry;
        private readonly NetworkManager _networkManager;
        /// <summary>
        /// Players whose join location is waiting until they have loaded the game scene; any later
        /// location change, finalize or prepare for that player removes the entry.
        /// </summary>
        private readonly Dictionary<PlayerID, LocationsType> _pendingJoinLocations = new();

        public LocationInterestService(
            PlayerLocationRegistry playerLocationRegistry,
            LocationEnemyRegistry locationEnemyRegistry,
            SpatialCellRegistry spatialCellRegistry,
            NetworkManager networkManager)
        {
            _playerLocationRegistry = playerLocationRegistry;
            _locationEnemyRegistry = locationEnemyRegistry;
            _spatialCellRegistry = spatialCellRegistry;
            _networkManager = networkManager;
        }

        /// <summary>
        /// Sets only blacklist state, for every connected player, and calls no visibility
        /// evaluation. It returns true if any per-player call returned true.
        /// </summary>
        public bool PrepareEnemyForSpawn(LocationsType location, EnemyIdentity enemy)
        {
            if (!IsServerRuntime() || enemy == null || location == LocationsType.None)
                return false;

            bool changedAnything = false;
            for (int i = 0; i < _networkManager.players.Count; i++)
            {
                PlayerID player = _networkManager.players[i];
                changedAnything |= ApplyEnemyVisibilityForPlayer(location, enemy, player, out _);
            }

            return changedAnything;
        }

        /// <summary>
        /// Clears null-equal entries for the location before adding. The spatial registry is
        /// updated even when the enemy was already registered, but the return value reports only
        /// whether it was newly added to the location set.
        /// </summary>
        public bool RegisterEnemy(LocationsType location, EnemyIdentity enemy)
        {
            if (!IsServerRuntime() || enemy == null || location == LocationsType.None)
                return false;

            _locationEnemyRegistry.RemoveDestroyedEnemies(location);
            bool added = _locationEnemyRegistry.RegisterEnemy(location, enemy);
            _spatialCellRegistry.RegisterEnemy(location, enemy);
            return added;
        }

        /// <summary>
        /// No server check here, so unregistering also works when this side is not a server.
        /// </summary>
        public bool UnregisterEnemy(LocationsType location, EnemyIdentity enemy)
        {
            if (enemy == null || location == LocationsType.None)
                return false;

            _spatialCellRegistry.UnregisterEnemy(enemy);
            return _locationEnemyRegistry.UnregisterEnemy(location, enemy);
        }

        /// <summary>
        /// The spatial registry is cleared even if the player had no recorded location; false then
        /// means only that no location entry existed.
        /// </summary>
        public bool RemovePlayer(PlayerID player)
        {
            _spatialCellRegistry.RemovePlayer(player);
            if (!_playerLocationRegistry.Remove(player, out LocationsType oldLocation))
                return false;

            UpdateLocationSimulationState(oldLocation);
            return true;
        }

        /// <summary>
        /// Spatial registration runs before the location check, so it happens even when Set returns
        /// false and the method exits early.
        /// </summary>
        public bool ApplyPlayerLocation(PlayerID player, LocationsType newLocation, HeroIdentity heroIdentity = null)
        {
            if (!IsServerRuntime())
                return false;

            _pendingJoinLocations.Remove(player);
            RegisterSpatialPlayer(player, heroIdentity, newLocation);

            if (!_playerLocationRegistry.Set(player, newLocation, out LocationsType oldLocation))
                return false;

            UpdateLocationSimulationState(oldLocation);
            UpdateLocationSimulationState(newLocation);

            // Entering from or leaving to None is handled by a full pass over every location. A
            // move between two real locations only touches the old and new locations, for example
            // moving from A to B syncs A, where the player becomes blacklisted, then B.
            if (oldLocation == LocationsType.None || newLocation == LocationsType.None)
                return RebuildPlayerVisibility(player);

            SyncLocationEnemiesForPlayer(oldLocation, player, true);
            // When the old and new locations are equal, a single sync is enough.
            if (newLocation != oldLocation)
                SyncLocationEnemiesForPlayer(newLocation, player, true);

            return true;
        }

        /// <summary>
        /// Walks every real location with revealImmediately true, so enemies elsewhere are hidden,
        /// and enemies in the player's location are un-blacklisted and re-evaluated.
        /// </summary>
        public bool RebuildPlayerVisibility(PlayerID player)
        {
            if (!IsServerRuntime())
                return false;

            for (int i = 0; i < TrackedLocations.Length; i++)
            {
                LocationsType location = TrackedLocations[i];
                if (location == LocationsType.None)
                    continue;

                SyncLocationEnemiesForPlayer(location, player, true);
            }

            return true;
        }

        private void SyncLocationEnemiesForPlayer(LocationsType location, PlayerID player, bool revealImmediately)
        {
            if (location == LocationsType.None)
                return;

            // Cleanup runs before GetEnemies, because the returned set is the live one and must
            // not be changed while the loop enumerates it.
            _locationEnemyRegistry.RemoveDestroyedEnemies(location);
            IReadOnlyCollection<EnemyIdentity> enemies = _locationEnemyRegistry.GetEnemies(location);
            foreach (EnemyIdentity enemy in enemies)
            {
                if (enemy == null)
                    continue;

                SyncEnemyVisibilityForPlayer(location, enemy, player, revealImmediately);
            }
        }

        /// <summary>
        /// None is rejected here, unlike in ApplyPlayerLocation. The spatial registry receives the
        /// location at once, while the location registry and blacklist are only updated once the
        /// player has loaded the game scene.
        /// </summary>
        public bool QueuePlayerJoinLocation(PlayerID player, LocationsType newLocation, HeroIdentity heroIdentity = null)
        {
            if (!IsServerRuntime())
                return false;

            if (newLocation == LocationsType.None)
                return false;

            RegisterSpatialPlayer(player, heroIdentity, newLocation);

            if (IsPlayerLoadedInGameScene(player))
                return FinalizePlayerJoinLocation(player, newLocation);

            _pendingJoinLocations[player] = newLocation;
            return true;
        }

        /// <summary>
        /// Can be called directly or through TryFinalizePendingJoinLocation. It lifts the blacklist
        /// for enemies in the new location, but calls no visibility evaluation. Returns the result
        /// of Set, but the enemy un-blacklisting still runs when Set returns false.
        /// </summary>
        public bool FinalizePlayerJoinLocation(PlayerID player, LocationsType newLocation)
        {
            if (!IsServerRuntime())
                return false;

            _pendingJoinLocations.Remove(player);
            _spatialCellRegistry.UpdatePlayerLocation(player, newLocation);

            bool applied = _playerLocationRegistry.Set(player, newLocation, out LocationsType oldLocation);
            UpdateLocationSimulationState(oldLocation);
            UpdateLocationSimulationState(newLocation);

            if (newLocation == LocationsType.None)
                return applied;

            // Cleanup comes first because the loop enumerates the live set returned by GetEnemies.
            _locationEnemyRegistry.RemoveDestroyedEnemies(newLocation);
            foreach (EnemyIdentity enemy in _locationEnemyRegistry.GetEnemies(newLocation))
            {
                if (enemy == null)
                    continue;

                enemy.RemoveBlacklistPlayerForLocationInterest(player);
            }

            return applied;
        }

        /// <summary>
        /// Returns false when nothing is queued for the player; otherwise it finalizes with the
        /// stored location.
        /// </summary>
        public bool TryFinalizePendingJoinLocation(PlayerID player)
        {
            if (!_pendingJoinLocations.TryGetValue(player, out LocationsType location))
                return false;

            return FinalizePlayerJoinLocation(player, location);
        }

        /// <summary>
        /// Resets the player to None, so every enemy in every location takes the not-in-location
        /// branch: it is blacklisted, and if it is observed, it is force-despawned for this player.
        /// Nothing is revealed, because revealImmediately is false.
        /// </summary>
        public bool PreparePlayerForJoin(PlayerID player)
        {
            if (!IsServerRuntime())
                return false;

            _pendingJoinLocations.Remove(player);
            _spatialCellRegistry.UpdatePlayerLocation(player, LocationsType.None);
            _playerLocationRegistry.Set(player, LocationsType.None, out LocationsType oldLocation);

            UpdateLocationSimulationState(oldLocation);

            for (int i = 0; i < TrackedLocations.Length; i++)
            {
                LocationsType location = TrackedLocations[i];
                if (location == LocationsType.None)
                    continue;

                SyncLocationEnemiesForPlayer(location, player, false);
            }

            return true;
        }
        
        /// <summary>
        /// A player with no recorded location, or with None, counts as outside every location.
        /// </summary>
        private void SyncEnemyVisibilityForPlayer(LocationsType enemyLocation, EnemyIdentity enemy, PlayerID targetPlayer, bool revealImmediately)
        {
            if (enemy == null)
                return;

            bool inTargetLocation =
                _playerLocationRegistry.TryGet(targetPlayer, out LocationsType playerLocation)
                && playerLocation != LocationsType.None
                && playerLocation == enemyLocation;

            if (!inTargetLocation)
            {
                enemy.BlacklistPlayerForLocationInterest(targetPlayer);
                enemy.EvaluateLocationInterestVisibility(targetPlayer);
                // The forced despawn only runs when the enemy still reports this player as an
                // observer after evaluation. Its outcome and details are not used here.
                if (TryHasAnyObserver(enemy, targetPlayer, out bool hasObserver) && hasObserver)
                    TryForceDespawnForPlayer(enemy, targetPlayer, out _);
                return;
            }

            // The un-blacklist always happens; revealImmediately only controls whether visibility
            // is evaluated afterwards.
            bool removedFromBlacklist = enemy.RemoveBlacklistPlayerForLocationInterest(targetPlayer);
            if (!revealImmediately)
                return;

            // Locations that are already in scope can be revealed immediately when a player crosses the boundary.
            // True newcomers still rely on deferred join or enemy-side visibility refresh so the initial spawn is not spammed.
            if (removedFromBlacklist || !enemy.HasAnyNetworkObserver(targetPlayer))
                enemy.EvaluateLocationInterestVisibility(targetPlayer);
        }

        /// <summary>
        /// Only removes null-equal enemies from the location's set; a None location is ignored.
        /// </summary>
        private void UpdateLocationSimulationState(LocationsType location)
        {
            if (location == LocationsType.None)
                return;

            _locationEnemyRegistry.RemoveDestroyedEnemies(location);
        }
        
        /// <summary>
        /// Uses the same location test as SyncEnemyVisibilityForPlayer, but only changes the
        /// blacklist, with no evaluation or despawn. The out value tells the caller which way it
        /// went.
        /// </summary>
        private bool ApplyEnemyVisibilityForPlayer(LocationsType enemyLocation, EnemyIdentity enemy, PlayerID player, out bool shouldSeeEnemy)
        {
            shouldSeeEnemy = false;
            if (enemy == null)
                return false;

            shouldSeeEnemy =
                _playerLocationRegistry.TryGet(player, out LocationsType playerLocation)
                && playerLocation != LocationsType.None
                && playerLocation == enemyLocation;

            return shouldSeeEnemy
                ? enemy.RemoveBlacklistPlayerForLocationInterest(player)
                : enemy.BlacklistPlayerForLocationInterest(player);
        }

        /// <summary>
        /// Returns false with a reason string when the enemy, the hierarchy field or the despawn
        /// method is missing. Returns true once the despawn packet has been sent. The details
        /// string records whether manual observer removal ran, and the observer state before and
        /// after it.
        /// </summary>
        private static bool TryForceDespawnForPlayer(EnemyIdentity enemy, PlayerID player, out string details)
        {
            details = "reason=not-run";
            if (enemy == null)
            {
                details = "reason=enemy-null";
                return false;
            }

            if (ServerHierarchyField == null)
            {
                details = "reason=missing-server-hierarchy-field";
                return false;
            }

            if (SendDespawnPacketMethod == null)
            {
                details = "reason=missing-send-despawn-method";
                return false;
            }

            object serverHierarchy;
            try
            {
                serverHierarchy = ServerHierarchyField.GetValue(enemy);
            }
            catch (Exception ex)
            {
                details = $"reason=server-hierarchy-read-failed exception={ex.GetType().Name}:{ex.Message}";
                return false;
            }

            if (serverHierarchy == null)
            {
                details = "reason=server-hierarchy-null";
                return false;
            }

            // TryHasAnyObserver returns false only for a null enemy, which is already excluded
            // above, so canReadObservers is true here in practice.
            bool canReadObservers = TryHasAnyObserver(enemy, player, out bool hasObserverBeforeManual);
            bool manualInvoked = false;
            try
            {
                // Manual removal is skipped when the player is known not to be observing. It runs
                // when the state could not be read, or when the player is an observer.
                if (ManualRemoveObserverMethod != null && (!canReadObservers || hasObserverBeforeManual))
                {
                    // Holds at most 8 identities; the count returned by the copy call bounds the
                    // loop, and null slots are skipped.
                    NetworkIdentity[] buffer = new NetworkIdentity[8];
                    int count = enemy.CopyLocationInterestNetworkIdentities(buffer);
                    for (int i = 0; i < count; i++)
                    {
                        NetworkIdentity identity = buffer[i];
                        if (identity == null)
                            continue;

                        ManualRemoveObserverMethod.Invoke(serverHierarchy, new object[] { identity, player });
                    }

                    manualInvoked = true;
                }

                bool observerStateReadable = TryHasAnyObserver(enemy, player, out bool hasObserverAfterManual);
                // The despawn packet targets the root identity, whether or not manual removal ran.
                SendDespawnPacketMethod.Invoke(
                    serverHierarchy,
                    new object[] { player, enemy.GetRootLocationInterestNetworkIdentity(), true });
                details = $"reason=forced manualInvoked={manualInvoked} observerBeforeManualKnown={canReadObservers} observerBeforeManual={hasObserverBeforeManual} observerAfterManualKnown={observerStateReadable} observerAfterManual={hasObserverAfterManual}";
                return true;
            }
            catch (Exception ex)
            {
                // Reflection wraps exceptions thrown by the invoked method in
                // TargetInvocationException; unwrapping it records the real exception type and
                // message.
                Exception effective = ex is TargetInvocationException target && target.InnerException != null
                    ? target.InnerException
                    : ex;
                details = $"reason=force-failed manualInvoked={manualInvoked} exception={effective.GetType().Name}:{effective.Message}";
                return false;
            }
        }

        /// <summary>
        /// The return value only reports whether the enemy was non-null; the observer answer comes
        /// from the enemy's own check.
        /// </summary>
        private static bool TryHasAnyObserver(EnemyIdentity enemy, PlayerID player, out bool hasObserver)
        {
            hasObserver = enemy != null && enemy.HasAnyNetworkObserver(player);
            return enemy != null;
        }

        /// <summary>
        /// Returns false when the observer collection cannot be obtained, and true with hasObserver
        /// false when it was read and the player is absent. Elements that are not PlayerID are
        /// skipped.
        /// </summary>
        private static bool TryHasObserver(NetworkIdentity identity, PlayerID player, out bool hasObserver)
        {
            hasObserver = false;
            if (identity == null)
                return false;

            System.Collections.IEnumerable observers = GetObserversEnumerable(identity);
            if (observers == null)
                return false;

            foreach (object observer in observers)
            {
                if (observer is not PlayerID observerPlayer)
                    continue;

                if (observerPlayer == player)
                {
                    hasObserver = true;
                    return true;
                }
            }

            return true;
        }

        /// <summary>
        /// Tries the property first, then the backing field. Any reflection exception is swallowed
        /// and yields null, the same result as when neither member exists.
        /// </summary>
        private static System.Collections.IEnumerable GetObserversEnumerable(NetworkIdentity identity)
        {
            try
            {
                if (ObserversProperty?.GetValue(identity) is System.Collections.IEnumerable observers)
                    return observers;

                if (ObserversField?.GetValue(identity) is System.Collections.IEnumerable backingField)
                    return backingField;
            }
            catch (Exception)
            {
            }

            return null;
        }

        private bool IsServerRuntime()
        {
            return _networkManager != null && _networkManager.isServer;
        }

        /// <summary>
        /// With a hero identity the player is fully registered; without one, only its recorded
        /// location is updated.
        /// </summary>
        private void RegisterSpatialPlayer(PlayerID player, HeroIdentity heroIdentity, LocationsType location)
        {
            if (heroIdentity != null)
            {
                _spatialCellRegistry.RegisterPlayer(player, heroIdentity, location);
                return;
            }

            _spatialCellRegistry.UpdatePlayerLocation(player, location);
        }

        /// <summary>
        /// True only if one of the player's scenes is named GameScene and the scene module reports
        /// the player as loaded in it. A missing module, or no scene list, gives false.
        /// </summary>
        private bool IsPlayerLoadedInGameScene(PlayerID player)
        {
            ScenePlayersModule scenePlayersModule = _networkManager.scenePlayersModule;
            if (scenePlayersModule == null || !scenePlayersModule.TryGetScenesForPlayer(player, out SceneID[] scenes))
                return false;

            for (int i = 0; i < scenes.Length; i++)
            {
                if (!_networkManager.TryGetSceneState(scenes[i], out SceneState sceneState))
                    continue;

                if (sceneState.scene.name != GameSceneName)
                    continue;

                if (scenePlayersModule.IsPlayerLoadedInScene(player, scenes[i]))
                    return true;
            }

            return false;
        }
    }
}
