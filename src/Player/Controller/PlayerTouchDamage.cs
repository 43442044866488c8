/*
 * Server-side trigger that hits a player once per touch, counting how many of that player's
 * colliders are inside so several colliders do not cause several hits. The count rises on each
 * enter and falls on each exit. When the last collider leaves, or the player's
 * EnvironmentDamageTrackingReset fires, the player is forgotten, so their next entry hits again.
 * Disabling the component clears all tracking.
 */
using System.Collections.Generic;
using PurrNet;
using UnityEngine;

namespace Player.Controller {
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Collider))]
    public sealed class PlayerTouchDamage : MonoBehaviour {
        /// <summary>
        /// Passed unchanged to TryApplyDamage on each first touch.
        /// </summary>
        [SerializeField, Min(0f)]
        private int _damage = 1;

        private const int MAX_TRACKED_PLAYERS = 128;

        /// <summary>
        /// Maps each tracked player to the number of their colliders currently inside.
        /// </summary>
        private readonly Dictionary<PlayerStatus, int> _contactCounts = new Dictionary<PlayerStatus, int>();

        private Game.Locations.LocationsType _locationType = Game.Locations.LocationsType.None;

        private void Awake() {
            GetComponent<Collider>().isTrigger = true;
        }

        private void OnTriggerEnter(Collider other) {
            if (!CanProcessDamage() ||
                !TryResolvePlayerStatus(other, out PlayerStatus playerStatus) ||
                !IsPlayerInDamageLocation(playerStatus)) {
                return;
            }

            // A further collider of a tracked player only raises the count and deals no damage.
            if (_contactCounts.TryGetValue(playerStatus, out int contactCount)) {
                _contactCounts[playerStatus] = contactCount + 1;
                return;
            }
            // Players beyond the cap are neither tracked nor damaged.
            if (_contactCounts.Count >= MAX_TRACKED_PLAYERS) {
                return;
            }

            _contactCounts.Add(playerStatus, 1);
            playerStatus.EnvironmentDamageTrackingReset += ResetTrackedPlayer;
            // The result is ignored, so the player stays tracked even if the damage is refused.
            playerStatus.TryApplyDamage(_damage, PlayerDamageSource.Environment, true);
        }

        /// <summary>
        /// Exits skip the location check, so a tracked player can always be released. For example,
        /// with two colliders inside, the count is 2; the first exit lowers it to 1 and the second
        /// removes the player.
        /// </summary>
        private void OnTriggerExit(Collider other) {
            if (!CanProcessDamage() ||
                !TryResolvePlayerStatus(other, out PlayerStatus playerStatus) ||
                !_contactCounts.TryGetValue(playerStatus, out int contactCount)) {
                return;
            }

            if (contactCount > 1) {
                _contactCounts[playerStatus] = contactCount - 1;
                return;
            }

            RemovePlayer(playerStatus);
        }

        private void OnDisable() {
            ClearTrackedPlayers();
        }

        internal void SetLocationType(Game.Locations.LocationsType locationType) {
            _locationType = locationType;
        }

        /// <summary>
        /// Dropping the player here means their next enter is treated as a fresh touch and hits
        /// again.
        /// </summary>
        private void ResetTrackedPlayer(PlayerStatus playerStatus) {
            RemovePlayer(playerStatus);
        }

        private void RemovePlayer(PlayerStatus playerStatus) {
            // Remove returns false for untracked players, so only tracked ones are unsubscribed.
            if (playerStatus == null || !_contactCounts.Remove(playerStatus)) {
                return;
            }
            playerStatus.EnvironmentDamageTrackingReset -= ResetTrackedPlayer;
        }

        private void ClearTrackedPlayers() {
            // Unsubscribes every tracked player before the dictionary is emptied.
            foreach (KeyValuePair<PlayerStatus, int> trackedPlayer in _contactCounts) {
                if (trackedPlayer.Key != null) {
                    trackedPlayer.Key.EnvironmentDamageTrackingReset -= ResetTrackedPlayer;
                }
            }
            _contactCounts.Clear();
        }

        /// <summary>
        /// With a location set, players whose progress is missing or whose currentLocation differs
        /// are ignored on enter.
        /// </summary>
        private bool IsPlayerInDamageLocation(PlayerStatus playerStatus) {
            if (_locationType == Game.Locations.LocationsType.None) {
                return true;
            }

            SaveData.DataStorage.PlayerStatusProgress playerStatusProgress = playerStatus.PlayerStatusProgress;
            return playerStatusProgress != null && playerStatusProgress.currentLocation == _locationType;
        }

        private static bool CanProcessDamage() {
            return NetworkManager.main != null && NetworkManager.main.isServer;
        }

        private static bool TryResolvePlayerStatus(Collider other, out PlayerStatus playerStatus) {
            playerStatus = null;
            if (other == null) {
                return false;
            }

            playerStatus = other.GetComponentInParent<PlayerStatus>();
            return playerStatus != null && playerStatus.status != null;
        }
    }
}
