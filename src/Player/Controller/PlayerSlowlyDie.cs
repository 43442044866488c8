/*
 * Server-side trigger zone that damages living players inside it: a player's first registration
 * gets one hit at once, then one async loop hits every tracked player every 5 seconds. Tracked
 * players sit in two parallel lists, holding each status and the collider that touched the zone,
 * and their indices must stay paired. Each tick drops players who died, left the zone's location,
 * or no longer physically overlap the zone. The loop's cancellation source is recreated in
 * OnEnable and cancelled in OnDisable, and a player's EnvironmentDamageTrackingReset event also
 * removes them from tracking.
 */
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using PurrNet;
using Server;
using UI.Message;
using UnityEngine;

namespace Player.Controller {
    [RequireComponent(typeof(Collider))]
    public class PlayerSlowlyDie : MonoBehaviour {
        /// <summary>
        /// Damage dealt per hit, both on entry and on each loop tick. Start clamps negatives to 0,
        /// and at 0 players are still tracked and the loop still runs, but ApplyDamage deals
        /// nothing.
        /// </summary>
        [SerializeField] private int _scalePickUpHealthPerSecond = 1;

        /// <summary>
        /// Delay between loop ticks. With the default damage of 1, a player loses 1 hp on entry and
        /// then 1 more every 5 seconds.
        /// </summary>
        private const int DAMAGE_INTERVAL_MS = 5000;
        /// <summary>
        /// Players beyond this cap are ignored rather than queued. OnTriggerStay keeps retrying
        /// registration, so they are picked up once a slot frees.
        /// </summary>
        private const int MAX_TRACKED_PLAYERS = 128;
        private Collider _zoneCollider;
        private CancellationTokenSource _damageLoopCancellation;
        /// <summary>
        /// Prevents a second loop from starting while one runs. It is cleared by CancelDamageLoop,
        /// or by the loop's finally block only when that loop still owns the current token.
        /// </summary>
        private bool _damageLoopRunning;

        private void Awake() {
            _zoneCollider = GetComponent<Collider>();
            // Forcing trigger mode makes the zone report OnTrigger callbacks instead of blocking
            // players physically.
            _zoneCollider.isTrigger = true;
        }
        private void OnEnable() {
            // Disposes any leftover source before creating a fresh one. TryRegisterPlayer refuses
            // new players while the source is null, which is the case once OnDisable has run.
            CancelDamageLoop();
            _damageLoopCancellation = new CancellationTokenSource();
        }

        private void Start() {
            if (_scalePickUpHealthPerSecond < 0) {
                _scalePickUpHealthPerSecond = 0;
            }
        }

        private void OnTriggerEnter(Collider other) {
            if (!CanProcessDamage()) {
                return;
            }

            TryRegisterPlayer(other);
        }
        /// <summary>
        /// Re-registering on every stay refreshes the stored collider for tracked players. It also
        /// re-adds players who were dropped, by death, location or capacity, while still inside,
        /// and a re-added player takes the entry hit again.
        /// </summary>
        private void OnTriggerStay(Collider other) {
            if (!CanProcessDamage()) {
                return;
            }

            TryRegisterPlayer(other);
        }
        /// <summary>
        /// Unsubscribes from every tracked player so their reset events stop calling into a
        /// destroyed component.
        /// </summary>
        private void OnDestroy() {
            ClearTrackedPlayers();
        }
        private void OnDisable() {
            // The loop is cancelled before the lists are cleared, so it cannot tick over an
            // emptied list.
            CancelDamageLoop();
            ClearTrackedPlayers();
        }
        private void ClearTrackedPlayers() {
            for (int i = _playersInside.Count - 1; i >= 0; i--) {
                PlayerStatus playerStatus = _playersInside[i];
                if (playerStatus != null) {
                    playerStatus.EnvironmentDamageTrackingReset -= ResetTrackedPlayer;
                }
            }
            _playersInside.Clear();
            _playerColliders.Clear();
        }
        /// <summary>
        /// Runs while at least one player is tracked, the component is active and the token is
        /// live. It exits once the list empties, and the next registration starts a new loop.
        /// </summary>
        private async UniTask DamageLoopAsync(CancellationToken cancellationToken) {
            // TryRegisterPlayer calls this on every new player, so only the call made while no
            // loop is running actually loops.
            if (_damageLoopRunning) {
                return;
            }
            _damageLoopRunning = true;
            try {
                while (_playersInside.Count > 0 && isActiveAndEnabled && !cancellationToken.IsCancellationRequested) {
                    // SuppressCancellationThrow turns cancellation into a true result instead of
                    // an exception, so cancelling ends the loop quietly.
                    bool cancelled = await UniTask.Delay(DAMAGE_INTERVAL_MS, cancellationToken: cancellationToken).SuppressCancellationThrow();
                    if (cancelled) {
                        return;
                    }

                    // Iterates backwards so RemovePlayerAt does not shift entries that are still
                    // unvisited. Only players passing all three checks, alive, right location,
                    // still overlapping, take damage.
                    for (int i = _playersInside.Count - 1; i >= 0; i--) {
                        PlayerStatus playerStatus = _playersInside[i];
                        if (!IsAlive(playerStatus)) {
                            RemovePlayerAt(i, "damage_loop_dead");
                            continue;
                        }
                        if (!IsPlayerInDamageLocation(playerStatus)) {
                            RemovePlayerAt(i, "location_mismatch");
                            continue;
                        }
                        if (!IsPlayerStillInside(i)) {
                            RemovePlayerAt(i, "physics_overlap_lost");
                            continue;
                        }

                        ApplyDamage(playerStatus);
                    }
                }
            }
            finally {
                // If OnDisable/OnEnable replaced the source, CancelDamageLoop already reset the
                // flag and a newer loop may own it, so a stale loop must leave it alone.
                if (_damageLoopCancellation != null && _damageLoopCancellation.Token == cancellationToken) {
                    _damageLoopRunning = false;
                }
            }
        }
        private static bool CanProcessDamage() {
            return NetworkManager.main != null && NetworkManager.main.isServer;
        }
        private void TryRegisterPlayer(Collider other) {
            if (!TryResolvePlayerStatus(other, out PlayerStatus playerStatus)) {
                return;
            }
            if (!IsAlive(playerStatus)) {
                return;
            }
            if (!IsPlayerInDamageLocation(playerStatus)) {
                return;
            }

            // An already-tracked player only gets its collider updated to the latest one, so the
            // overlap test uses a collider that is actually touching, and no duplicate entry is
            // made.
            int index = _playersInside.IndexOf(playerStatus);
            if (index >= 0) {
                _playerColliders[index] = other;
                return;
            }
            if (_playersInside.Count >= MAX_TRACKED_PLAYERS || _damageLoopCancellation == null) {
                return;
            }

            _playersInside.Add(playerStatus);
            _playerColliders.Add(other);
            // Lets the player's status evict itself from this zone through ResetTrackedPlayer.
            playerStatus.EnvironmentDamageTrackingReset += ResetTrackedPlayer;

            if (PlayerStatus.EnvironmentDamageTraceEnabled) {
                playerStatus.LogEnvironmentDamageTrace(
                    $"death_place.enter {DescribeZoneForTrace()} collider={other.name} trackedPlayers={_playersInside.Count}");
            }

            // The entry hit lands immediately. The loop call is a no-op if a loop is already
            // running.
            ApplyDamage(playerStatus);
            DamageLoopAsync(_damageLoopCancellation.Token).Forget();
        }
        private void ApplyDamage(PlayerStatus playerStatus) {
            int damage = _scalePickUpHealthPerSecond;
            if (damage <= 0) {
                return;
            }
            if (PlayerStatus.EnvironmentDamageTraceEnabled) {
                playerStatus.LogEnvironmentDamageTrace(
                    $"death_place.damage {DescribeZoneForTrace()} trackedPlayers={_playersInside.Count} damage={damage}");
            }
            // When the status refuses the damage, no log message is written.
            if (!playerStatus.TryApplyDamage(damage, PlayerDamageSource.Environment, true)) {
                return;
            }

            // GLog.I may be null, in which case nothing is logged. The message receives the damage
            // amount and this zone's GameObject name as arguments.
            GLog log = GLog.I;
            log?.AddPersonalMessages(playerStatus.HeroIdentity, GLogMessageType.Damage,
                NorroVel.Localizations.LocalizationManager.TranslateKey(LockitKey.log_mess_took_environment_damage, false), new List<object> {
                    damage,
                    name
                }, Color.red);
        }
        private void ResetTrackedPlayer(PlayerStatus playerStatus) {
            RemovePlayer(playerStatus, "location_or_respawn_reset");
        }
        /// <summary>
        /// No-op for null or untracked players.
        /// </summary>
        private void RemovePlayer(PlayerStatus playerStatus, string reason) {
            if (playerStatus == null) {
                return;
            }
            int index = _playersInside.IndexOf(playerStatus);
            if (index < 0) {
                return;
            }
            RemovePlayerAt(index, reason);
        }
        /// <summary>
        /// Removes the same index from both lists to keep them paired, then unsubscribes. The trace
        /// runs after removal, so it reports the reduced count.
        /// </summary>
        private void RemovePlayerAt(int index, string reason) {
            PlayerStatus playerStatus = _playersInside[index];
            _playersInside.RemoveAt(index);
            _playerColliders.RemoveAt(index);
            if (playerStatus != null) {
                playerStatus.EnvironmentDamageTrackingReset -= ResetTrackedPlayer;
            }
            if (playerStatus != null && PlayerStatus.EnvironmentDamageTraceEnabled) {
                playerStatus.LogEnvironmentDamageTrace(
                    $"death_place.remove reason={reason} {DescribeZoneForTrace()} trackedPlayers={_playersInside.Count}");
            }
        }
        /// <summary>
        /// Checks the collider stored for this player's index. A destroyed, disabled or inactive
        /// collider, or a disabled zone, counts as outside. Otherwise ComputePenetration reports
        /// whether the two colliders overlap at their current poses.
        /// </summary>
        private bool IsPlayerStillInside(int index) {
            Collider playerCollider = _playerColliders[index];
            if (_zoneCollider == null || !_zoneCollider.enabled || playerCollider == null || !playerCollider.enabled || !playerCollider.gameObject.activeInHierarchy) {
                return false;
            }
            return Physics.ComputePenetration(
                _zoneCollider, _zoneCollider.transform.position, _zoneCollider.transform.rotation,
                playerCollider, playerCollider.transform.position, playerCollider.transform.rotation,
                out Vector3 _, out float _);
        }
        /// <summary>
        /// Resetting the running flag here allows the next registration to start a new loop under
        /// the new token.
        /// </summary>
        private void CancelDamageLoop() {
            _damageLoopCancellation?.Cancel();
            _damageLoopCancellation?.Dispose();
            _damageLoopCancellation = null;
            _damageLoopRunning = false;
        }
        /// <summary>
        /// Builds the full hierarchy path by prepending parent names, for example "Root/Zones/Pit"
        /// for a zone named Pit.
        /// </summary>
        private string DescribeZoneForTrace() {
            string path = transform.name;
            Transform parent = transform.parent;
            while (parent != null) {
                path = parent.name + "/" + path;
                parent = parent.parent;
            }
            return $"zone={name} zoneInstanceId={GetInstanceID()} root={transform.root.name} path={path} position={transform.position} colliderBounds={_zoneCollider?.bounds}";
        }
        /// <summary>
        /// None, the default, means the zone applies in every location.
        /// </summary>
        internal void SetLocationType(Game.Locations.LocationsType locationType) {
            _locationType = locationType;
        }
        /// <summary>
        /// With a location set, a player whose progress is missing or whose currentLocation differs
        /// is neither registered nor kept.
        /// </summary>
        private bool IsPlayerInDamageLocation(PlayerStatus playerStatus) {
            if (_locationType == Game.Locations.LocationsType.None) {
                return true;
            }

            SaveData.DataStorage.PlayerStatusProgress playerStatusProgress = playerStatus.PlayerStatusProgress;
            return playerStatusProgress != null && playerStatusProgress.currentLocation == _locationType;
        }
        /// <summary>
        /// Searches up from the touched collider, so child colliders of a player resolve to its
        /// PlayerStatus. A status component without status data is rejected.
        /// </summary>
        private static bool TryResolvePlayerStatus(Collider other, out PlayerStatus playerStatus) {
            playerStatus = null;
            if (other == null) {
                return false;
            }

            playerStatus = other.GetComponentInParent<PlayerStatus>();
            return playerStatus != null && playerStatus.status != null;
        }
        /// <summary>
        /// Alive means the calculated status exists and hp is above 0.
        /// </summary>
        private static bool IsAlive(PlayerStatus playerStatus) {
            return playerStatus != null && playerStatus.status != null && playerStatus.statusCal != null && playerStatus.statusCal.hp > 0;
        }

        /// <summary>
        /// Parallel to _playerColliders: index i in both lists describes the same player.
        /// </summary>
        private readonly List<PlayerStatus> _playersInside = new List<PlayerStatus>();
        private readonly List<Collider> _playerColliders = new List<Collider>();
        private Game.Locations.LocationsType _locationType = Game.Locations.LocationsType.None;
    }
}
