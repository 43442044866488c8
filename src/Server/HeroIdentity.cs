/*
 * Runs on both server and clients for a networked hero, and ties together PvP standing, position
 * persistence, name and trade presentation, premium status and owner-state requests. On the
 * server, live status progress drives karma, kill counts and flag expiry; a one-second loop
 * started in OnSpawned broadcasts changes to observers, saves dirty PvP data and persists the
 * transform position. Clients read only the replicated copies that the observer RPCs write. Static
 * lookups scan the shared ServerInstances list newest-first and prune destroyed entries, so save
 * and consumable calls reach the live hero owned by a player.
 */
using System;
using Cysharp.Threading.Tasks;
using NorroVel.Store;
using Game.Controller;
using Game.StatusEffects;
using Newtonsoft.Json.Linq;
using PurrNet;
using Server.Chat;
using Server.Trade;
using UnityEngine;
using UnityEngine.Scripting;
using Player.Controller.HeroController;
using Player.Controller.PlayerSkill;
using SaveData.DataStorage;

namespace Server
{
    [Preserve]
    public partial class HeroIdentity : PlayerIdentity<HeroIdentity>
    {
        internal const int MAX_SERVER_HEROES = 1024;
        /// <summary>
        /// Filled in Awake with every NetworkIdentity on this object and its children, inactive
        /// ones included; KeepAliveForCombatLogout walks this array.
        /// </summary>
        NetworkIdentity[] _combatLogoutIdentities;

        /// <summary>
        /// Karma at which a Chaotic name reaches full red. Together with PK_COLOR_STEPS this splits
        /// the gradient into 16 discrete shades.
        /// </summary>
        const float FULL_RED_KARMA = 2400f;
        const int PK_COLOR_STEPS = 16;
        /// <summary>
        /// Client-side copies of PvP state, written by ApplyPvpPresentationObserversRpc and, before
        /// spawn, by ApplyLobbyPvpStatus. On the server, SyncPvpPresentation compares the live
        /// values against these to decide whether to send again.
        /// </summary>
        PlayerPvpDisposition _replicatedPvpDisposition;
        int _replicatedKarma;
        int _replicatedPvpKills;
        int _replicatedPkKills;
        long _replicatedPvpFlagUntil;
        /// <summary>
        /// Stays false until the first presentation RPC is applied, so SyncPvpPresentation always
        /// sends at least once.
        /// </summary>
        bool _pvpPresentationInitialized;
        /// <summary>
        /// Set by MarkPvpProgressDirty and cleared only after a successful save in
        /// MaintainPvpState, which then waits 30 unscaled seconds (_nextPvpSaveAt) before saving
        /// again.
        /// </summary>
        bool _pvpProgressDirty;
        float _nextPvpSaveAt;
        /// <summary>
        /// Position persistence tuning, all in world units. The loop ticks once a second, a normal
        /// save needs at least 5 units of horizontal movement, and a move is accepted only within
        /// 15 units per second plus 3 of tolerance and 6 vertically.
        /// </summary>
        const float POSITION_PERSIST_INTERVAL_SECONDS = 1f;
        const float POSITION_PERSIST_MIN_DISTANCE = 5f;
        const float MAX_POSITION_PERSIST_SPEED = 15f;
        const float POSITION_PERSIST_DISTANCE_TOLERANCE = 3f;
        const float MAX_POSITION_PERSIST_VERTICAL_DELTA = 6f;
        const float DEFAULT_DEATH_EXP_PENALTY_DIVISOR = 10f;
        const float RESPAWN_DAMAGE_PROTECTION_SECONDS = 2f;
        const long MAX_PREMIUM_SUBSCRIPTION_DURATION_SECONDS = 3024000L;
        const float PREMIUM_SUBSCRIPTION_REQUEST_INTERVAL_SECONDS = 2f;
        [SerializeField]
        private PlayerStatus _playerStatus;
        [SerializeField]
        private HeroController _heroController;
        [SerializeField]
        private PlayerSkill _playerSkill;
        [SerializeField]
        private NetworkTransform _networkTransform;
        [SerializeField]
        private CharacterController _characterController;
        [SerializeField]
        private HeroCombatNetwork _heroCombatNetwork;
        [SerializeField]
        private HeroSkillEffectNetwork _heroSkillEffectNetwork;
        [SerializeField]
        private HeroWeaponSync _heroWeaponSync;
        [SerializeField]
        private Game.GameManager _gameManager;

        bool _isRebornInProgress;
        HeroIdentity _lastPvpAttacker;
        bool _pvpDeathReported;
        bool _deathStatisticsReported;
        int _lostExpOnCurrentDeath;
        bool _countedAsSpawned;
        double _lastServerHpRegenRequestTime;
        double _lastServerMpRegenRequestTime;
        /// <summary>
        /// Save context set by SetServerSaveContext on the server; clients adopt the id through
        /// RpcSyncPlayerPresentation.
        /// </summary>
        int _serverHeroId;
        string _serverHeroToken;
        long _serverAccountId;
        /// <summary>
        /// Written only on the server through SetServerPremiumSubscriptionExpiry; IsPremiumPlayer
        /// compares it with the current Unix time.
        /// </summary>
        long _premiumSubscriptionExpiresAtUnixSeconds;
        float _nextPremiumSubscriptionRequestAt;
        bool _premiumSubscriptionUpdateInProgress;
        uint _lastAppliedStatusSequence;
        uint _lastAppliedEquipmentSequence;
        uint _lastAppliedQuestSequence;
        uint _lastAppliedBuffSequence;
        public string PlayerName;

        /// <summary>
        /// Counts list entries, including destroyed heroes that the lookups below have not yet
        /// pruned.
        /// </summary>
        internal static int ServerHeroCount => ServerInstances.Count;

        internal void ClearEscapeCast()
        {
            _heroSkillEffectNetwork?.ClearEscapeCast();
        }

        /// <summary>
        /// Gives each owned child identity a cloned NetworkRules that does not despawn when the
        /// owner disconnects, so the hero stays in the world after a combat logout. The shared
        /// rules assets are left untouched, and each clone is recorded in _combatLogoutRules so
        /// DestroyCombatLogoutRules can free it later.
        /// </summary>
        internal void KeepAliveForCombatLogout()
        {
            foreach (var child in _combatLogoutIdentities)
            {
                // Skips destroyed children, children with another owner, and children with no
                // rules to copy.
                if (child == null || child.owner != owner || child.networkRules == null) continue;
                var rules = CreateCombatLogoutRules(child.networkRules);
                _combatLogoutRules.Add(rules);
                child.SetNetworkRules(rules);
            }
        }

        /// <summary>
        /// Copies the asset, then edits the copy through a JSON round trip: JsonUtility serializes
        /// the source, Json.NET flips one nested field, and FromJsonOverwrite writes the result
        /// onto the copy. This relies on the serialized names _defaultSpawnRules and
        /// despawnIfOwnerDisconnects; if the first is missing, the JObject indexer returns null and
        /// the assignment throws.
        /// </summary>
        internal static NetworkRules CreateCombatLogoutRules(NetworkRules source)
        {
            var rules = UnityProxy.Instantiate(source);
            var json = JObject.Parse(JsonUtility.ToJson(source));
            json["_defaultSpawnRules"]["despawnIfOwnerDisconnects"] = false;
            JsonUtility.FromJsonOverwrite(json.ToString(Newtonsoft.Json.Formatting.None), rules);
            return rules;
        }

        /// <summary>
        /// Frees every clone made for combat logout. Entries Unity already destroyed compare equal
        /// to null and are skipped, and the list is emptied afterwards.
        /// </summary>
        void DestroyCombatLogoutRules()
        {
            foreach (var rules in _combatLogoutRules)
            {
                if (rules != null) UnityProxy.Destroy(rules);
            }
            _combatLogoutRules.Clear();
        }

        /// <summary>
        /// Raised on this instance whenever replicated PvP values are applied, whether from the
        /// lobby cache or from the observer RPC.
        /// </summary>
        public event Action PvpPresentationChanged;

        /// <summary>
        /// Active PvP visibility. Server-owned heroes resolve it from the
        /// authoritative World 3 snapshot; clients use the observer projection.
        /// </summary>
        public PlayerPvpDisposition PvpDisposition =>
            isServer
                ? PlayerPvpRules.Resolve(
                    _playerStatus?.PlayerStatusProgress?.karma ?? 0,
                    _playerStatus?.PlayerStatusProgress?.pvpFlagUntilUnixSeconds ?? 0,
                    DateTimeOffset.UtcNow.ToUnixTimeSeconds()
                )
                : _replicatedPvpDisposition;

        /// <summary>
        /// The server reads live progress and clients read the replicated copy; a missing progress
        /// object yields 0. PvpKills and PkKills below follow the same split.
        /// </summary>
        public int Karma =>
            isServer
                ? _playerStatus?.PlayerStatusProgress?.karma ?? 0
                : _replicatedKarma;

        public int PvpKills =>
            isServer
                ? _playerStatus?.PlayerStatusProgress?.pvpKills ?? 0
                : _replicatedPvpKills;

        public int PkKills =>
            isServer
                ? _playerStatus?.PlayerStatusProgress?.pkKills ?? 0
                : _replicatedPkKills;

        /// <summary>
        /// True for any disposition other than Peaceful.
        /// </summary>
        public bool IsFreelyAttackable => PvpDisposition != PlayerPvpDisposition.Peaceful;

        /// <summary>
        /// Chaotic heroes get a pink-to-red shade that depends on karma. Flagged heroes show purple
        /// and blink to white during the last 5 seconds of the flag. Every other disposition is
        /// white.
        /// </summary>
        public Color PvpNameColor
        {
            get
            {
                var state = PvpDisposition;
                if (state == PlayerPvpDisposition.Chaotic)
                {
                    // Worked examples: karma 1 gives max(0,0)=0, so level 0 and light pink; karma
                    // 1201 gives 1200/2400*16=8, so the lerp factor is 8/15; karma 2401 or more
                    // gives 16, which is clamped to 15 for pure red.
                    var karmaLevel = Mathf.Min(PK_COLOR_STEPS - 1, Mathf.FloorToInt(Mathf.Max(0, Karma - 1) / FULL_RED_KARMA * PK_COLOR_STEPS));
                    return Color.Lerp(new Color(1f, .6f, .6f), Color.red, karmaLevel / (float)(PK_COLOR_STEPS - 1));
                }
                if (state != PlayerPvpDisposition.Flagged) return Color.white;
                var flagUntil = isServer
                    ? _playerStatus?.PlayerStatusProgress?.pvpFlagUntilUnixSeconds ?? 0
                    : _replicatedPvpFlagUntil;
                // Dividing milliseconds by 1000d keeps fractional seconds for the blink phase.
                // With 3.7 s left, (int)7.4=7 is odd, so purple; with 3.2 s, 6 is even, so white.
                // The color therefore toggles every half second, and the result is white once
                // remaining reaches 0 or below.
                var remaining = flagUntil - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000d;
                return remaining <= 5 && (remaining <= 0 || ((int)(remaining * 2) & 1) == 0)
                    ? Color.white
                    : new Color(.8f, .2f, 1f);
            }
        }

        /// <summary>
        /// Hydrates PvP presentation before a hero is spawned in World 3. This is
        /// deliberately just a local cache; the spawn-time sync RPC remains the
        /// authoritative delivery path and will always override this cache.
        /// </summary>
        public void ApplyLobbyPvpStatus(PlayerStatusProgress progress)
        {
            // Ignored once spawned, so it cannot overwrite RPC-delivered state. Counts are clamped
            // to 0 or more, and since no flag time is copied, the result is only Chaotic or
            // Peaceful.
            if (isSpawned) return;
            _replicatedKarma = Math.Max(0, progress?.karma ?? 0);
            _replicatedPkKills = Math.Max(0, progress?.pkKills ?? 0);
            _replicatedPvpKills = Math.Max(0, progress?.pvpKills ?? 0);
            _replicatedPvpDisposition = _replicatedKarma > 0
                ? PlayerPvpDisposition.Chaotic
                : PlayerPvpDisposition.Peaceful;
            PvpPresentationChanged?.Invoke();
        }

        /// <summary>Server-only: legitimate combat against an innocent applies
        /// the timed PvP flag; harmful but stateless interaction with a flagged
        /// target escalates that existing flag duration.</summary>
        internal void RegisterPvpAggression(HeroIdentity target)
        {
            // Does nothing on clients, for self-targeting, or when the target already has karma,
            // so attacking a Chaotic hero never flags the attacker. A target that is already
            // Flagged selects COMBAT_FLAG_SECONDS; otherwise NORMAL_FLAG_SECONDS is used.
            if (!isServer || target == null || target == this || target.Karma > 0) return;
            RefreshPvpFlag(target.PvpDisposition == PlayerPvpDisposition.Flagged ? PlayerPvpRules.COMBAT_FLAG_SECONDS : PlayerPvpRules.NORMAL_FLAG_SECONDS);
        }

        internal void RegisterPvpAssistance(HeroIdentity target)
        {
            // Helping a target that is Flagged or otherwise not Peaceful flags the helper for
            // COMBAT_FLAG_SECONDS.
            if (!isServer || target == null || target == this || !target.IsFreelyAttackable) return;
            RefreshPvpFlag(PlayerPvpRules.COMBAT_FLAG_SECONDS);
        }

        /// <summary>
        /// Only ever extends the flag. If the flag already runs to now+60 and this call asks for 30
        /// seconds, now+30 is not later, so the method returns without a save or broadcast.
        /// </summary>
        void RefreshPvpFlag(int seconds)
        {
            var progress = _playerStatus?.PlayerStatusProgress;
            if (progress == null) return;
            var expiresAt = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + seconds;
            if (expiresAt <= progress.pvpFlagUntilUnixSeconds) return;
            progress.pvpFlagUntilUnixSeconds = expiresAt;
            MarkPvpProgressDirty();
            SyncPvpPresentation();
        }

        internal void RegisterPvpKill(PlayerPvpDisposition victimDisposition)
        {
            var progress = _playerStatus?.PlayerStatusProgress;
            if (!isServer || progress == null) return;
            // ApplyKill reports whether it changed progress; only a change marks the progress
            // dirty and is broadcast.
            if (!PlayerPvpRules.ApplyKill(progress, victimDisposition)) return;
            MarkPvpProgressDirty();
            SyncPvpPresentation();
        }

        internal void ReducePvpKarma(int exp, bool onDeath = false)
        {
            var progress = _playerStatus?.PlayerStatusProgress;
            // Needs positive karma. Outside death it also needs positive exp, while a death
            // reduction applies regardless of exp. No broadcast happens here; the next
            // MaintainPvpState tick sends the new karma.
            if (!isServer || progress == null || progress.karma <= 0 || (!onDeath && exp <= 0)) return;
            progress.karma = onDeath
                ? PlayerPvpRules.ReduceKarmaOnDeath(progress.karma)
                : PlayerPvpRules.ReduceKarma(progress.karma, exp);
            MarkPvpProgressDirty();
        }

        /// <summary>
        /// Pushes the live progress into the player state service right away but leaves the disk
        /// save to MaintainPvpState. Callers have already confirmed that PlayerStatusProgress
        /// exists.
        /// </summary>
        void MarkPvpProgressDirty()
        {
            _pvpProgressDirty = true;
            if (owner != null && ServerPlayerStateService.Current != null && ServerPlayerStateService.Current.TryGet(owner.Value, _serverHeroId, out var state))
                state.SetStatus(_playerStatus.PlayerStatusProgress);
        }

        /// <summary>
        /// Called every second from PersistServerTransformPosition's loop. The broadcast runs first
        /// on every tick, which also publishes flag expiry, because PvpDisposition is resolved
        /// against the current time. The save runs only when the progress is dirty and the throttle
        /// has passed.
        /// </summary>
        void MaintainPvpState()
        {
            if (!isServer || _playerStatus?.PlayerStatusProgress == null) return;
            SyncPvpPresentation();
            if (!_pvpProgressDirty || Time.unscaledTime < _nextPvpSaveAt || owner == null || ServerPlayerStateService.Current == null || !ServerPlayerStateService.Current.TryGet(owner.Value, _serverHeroId, out var state))
                return;
            state.SetStatus(_playerStatus.PlayerStatusProgress);
            // A failed save leaves the dirty flag set and _nextPvpSaveAt unchanged, so the next
            // one-second tick retries.
            if (ServerPlayerStateService.Current.TrySave(owner.Value, _serverHeroId))
            {
                _pvpProgressDirty = false;
                _nextPvpSaveAt = Time.unscaledTime + 30f;
            }
        }

        void SyncPvpPresentation()
        {
            var disposition = PvpDisposition;
            var flagUntil = _playerStatus?.PlayerStatusProgress?.pvpFlagUntilUnixSeconds ?? 0;
            // Sends only when something differs from the last replicated values, or when nothing
            // has been replicated yet.
            if (_pvpPresentationInitialized
                && _replicatedPvpDisposition == disposition
                && _replicatedKarma == Karma
                && _replicatedPvpKills == PvpKills
                && _replicatedPkKills == PkKills
                && _replicatedPvpFlagUntil == flagUntil) return;
            ApplyPvpPresentationObserversRpc((byte)disposition, Karma, PvpKills, PkKills, flagUntil);
        }

        /// <summary>
        /// Writes all five values at once on each receiver. The disposition travels as a byte and
        /// is cast back to the enum.
        /// </summary>
        [ObserversRpc]
        void ApplyPvpPresentationObserversRpc(byte disposition, int karma, int pvpKills, int pkKills, long flagUntil)
        {
            _replicatedPvpDisposition = (PlayerPvpDisposition)disposition;
            _replicatedKarma = karma;
            _replicatedPvpKills = pvpKills;
            _replicatedPkKills = pkKills;
            _replicatedPvpFlagUntil = flagUntil;
            _pvpPresentationInitialized = true;
            PvpPresentationChanged?.Invoke();
        }

        public static event Action<PlayerID> ClientPresentationChanged;
        /// <summary>
        /// Incremented in Awake, while SpawnedInstanceCount rises only once per instance, guarded
        /// by _countedAsSpawned, even if OnSpawned runs again.
        /// </summary>
        public static int LiveInstanceCount { get; private set; }
        public static int SpawnedInstanceCount { get; private set; }
        public int ServerHeroId => _serverHeroId;
        public long ServerAccountId => _serverAccountId;
        public long PremiumSubscriptionExpiresAtUnixSeconds => _premiumSubscriptionExpiresAtUnixSeconds;
        /// <summary>
        /// Strict comparison, so an expiry of 0 or any past time means not premium.
        /// </summary>
        public bool IsPremiumPlayer => _premiumSubscriptionExpiresAtUnixSeconds > DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        public event Action<uint, bool> ActionBarUseResult;

        /// <summary>
        /// These accessors call CacheComponents before returning the reference; CombatBody below
        /// does not.
        /// </summary>
        public PlayerStatus PlayerStatus
        {
            get
            {
                CacheComponents();
                return _playerStatus;
            }
        }

        public CharacterController CombatBody => _characterController;

        public HeroController HeroController
        {
            get
            {
                CacheComponents();
                return _heroController;
            }
        }

        public PlayerSkill PlayerSkill
        {
            get
            {
                CacheComponents();
                return _playerSkill;
            }
        }

        public PlayerTradeMode TradeMode { get; private set; }
        public uint TradeRevision { get; private set; }
        public event Action OnTradePresentationChanged;

        private void Awake()
        {
            LiveInstanceCount += 1;
            // Passing true includes inactive children; GetComponentsInChildren also returns this
            // object's own identity.
            _combatLogoutIdentities = GetComponentsInChildren<NetworkIdentity>(true);
        }

        /// <summary>
        /// The server branch registers the hero, resolves its name, sends the buffered presentation
        /// RPC and starts the persistence loop, then returns. The client branch applies the
        /// controller name, forwards the store subscription expiry if it is the owner, and starts
        /// waiting to request owner state.
        /// </summary>
        protected override void OnSpawned(bool asServer)
        {
            if (!_countedAsSpawned)
            {
                SpawnedInstanceCount += 1;
                _countedAsSpawned = true;
            }

            AController controller = GetComponent<AController>();

            if (asServer)
            {
                // The Contains check keeps a repeated server spawn from adding a duplicate entry.
                if (!ServerInstances.Contains(this))
                    ServerInstances.Add(this);

                // Falls back to the GameObject name when the controller is missing or its name is
                // blank.
                PlayerName = !string.IsNullOrWhiteSpace(controller?.Name)
                    ? controller.Name
                    : name;
                ServerChatPlayerDirectory.Current?.Register(this);
                RpcSyncPlayerPresentation(_serverHeroId, PlayerName);
                PersistServerTransformPositionAsync().Forget();
                return;
            }

            if (!string.IsNullOrWhiteSpace(controller?.Name))
            {
                ApplyPlayerName(controller.Name);
            }
            RpcSendPlayerName(controller != null ? controller.Name : string.Empty);

            if (isOwner && StoreManager.IsSubscribed)
            {
                RequestPremiumSubscriptionSync(new DateTimeOffset(StoreManager.Platform.GetExpirationDate("premiumsub")).ToUnixTimeSeconds());
            }

            RequestOwnerStateSnapshotWhenReadyAsync().Forget();
        }

        private bool _ownerStateRequestLoopRunning;
        private bool _ownerStateApplyLoopRunning;
        private bool _serverPositionPersistenceLoopRunning;
        private float _lastPersistedPositionAt;
        private bool _hasPersistedServerPosition;
        private bool _awaitingServerTransformConfirmation;
        private bool _initialServerTransformMismatchLogged;

        /// <summary>
        /// Polls once per Update frame for up to 600 frames, until the GameManager and all five
        /// progress objects exist, and then requests the snapshot exactly once. isOwner is
        /// rechecked on every frame, and a non-owner gives up at attempt 60 without requesting.
        /// Hitting the limit as owner logs which pieces were missing.
        /// </summary>
        private async UniTaskVoid RequestOwnerStateSnapshotWhenReadyAsync()
        {
            if (isServer || _ownerStateRequestLoopRunning)
                return;

            _ownerStateRequestLoopRunning = true;
            try
            {
                var token = this.GetCancellationTokenOnDestroy();
                for (var attempt = 0; attempt < 600; attempt++)
                {
                    CacheComponents();
                    var gameManager = Game.GameManager.I;
                    if (!isOwner && attempt >= 60)
                        return;

                    if (isOwner &&
                        gameManager != null &&
                        gameManager.BagProgress != null &&
                        gameManager.PlayerStatusProgress != null &&
                        gameManager.SlotProgress != null &&
                        gameManager.QuestProgress != null &&
                        gameManager.BuffProgress != null)
                    {
                        RequestOwnerStateSnapshot();
                        return;
                    }

                    await UniTask.Yield(PlayerLoopTiming.Update, token);
                }

                if (isOwner)
                {
                    Net.Diagnostics.ClientDiagnostics.Stage(
                        "hero.ownerstate.request.timeout",
                        $"hero={name}",
                        string.Join(
                            " ",
                            "reason=client_gamemanager_not_ready",
                            $"gamemanager={Game.GameManager.I != null}",
                            $"bag={Game.GameManager.I?.BagProgress != null}",
                            $"status={Game.GameManager.I?.PlayerStatusProgress != null}",
                            $"slot={Game.GameManager.I?.SlotProgress != null}",
                            $"quest={Game.GameManager.I?.QuestProgress != null}",
                            $"buff={Game.GameManager.I?.BuffProgress != null}"));
                }
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                // Cleared in finally, whether the loop finishes, times out or is cancelled on
                // destroy, so a later spawn can start the loop again.
                _ownerStateRequestLoopRunning = false;
            }
        }

        /// <summary>
        /// At most one loop runs per instance. While isServer holds, it runs the PvP maintenance
        /// and then a non-forced position save once a second, and it stops when the object is
        /// destroyed.
        /// </summary>
        private async UniTaskVoid PersistServerTransformPositionAsync()
        {
            if (_serverPositionPersistenceLoopRunning) return;
            _serverPositionPersistenceLoopRunning = true;
            try
            {
                var token = this.GetCancellationTokenOnDestroy();
                while (isServer)
                {
                    MaintainPvpState();
                    PersistServerTransformPosition(false);
                    await UniTask.Delay(TimeSpan.FromSeconds(POSITION_PERSIST_INTERVAL_SECONDS), cancellationToken: token);
                }
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                _serverPositionPersistenceLoopRunning = false;
            }
        }

        private bool _hasPendingOwnerStateSnapshot;
        private PlayerID _pendingOwnerStateTarget;
        private HeroIdentity _pendingOwnerStateHeroIdentity;
        private InventorySnapshot _pendingOwnerStateInventory;
        private EquipmentSnapshot _pendingOwnerStateEquipment;
        private StatusSnapshot _pendingOwnerStateStatus;
        private QuestSnapshot _pendingOwnerStateQuest;
        private BuffSnapshot _pendingOwnerStateBuff;
        private string _pendingActionBarJson;
        private bool _panelLayoutApplyLoopRunning;
        private float _nextActionBarSaveAllowedAt;
        private float _nextActionBarUseAllowedAt;
        private uint _lastActionBarUseRequestId;

        /// <summary>
        /// Applies the save to the most recently listed server hero owned by player and stops at
        /// the first match. Destroyed entries are removed during the scan. Returns false for null
        /// progress or when no hero matches.
        /// </summary>
        public static bool TryApplyStatusProgressSave(PlayerID player, PlayerStatusProgress progress)
        {
            if (progress == null)
                return false;

            for (var index = ServerInstances.Count - 1; index >= 0; index--)
            {
                var candidate = ServerInstances[index];
                if (candidate == null)
                {
                    ServerInstances.RemoveAt(index);
                    continue;
                }

                if (!candidate.owner.HasValue)
                    continue;

                if (candidate.owner.Value != player)
                    continue;

                candidate.ApplyStatusProgressSave(progress);
                return true;
            }

            return false;
        }

        public static bool TryApplyConsumableEffect(PlayerID player, int itemId)
        {
            // Ids of 0 or below are rejected before any scan; otherwise this matches heroes the
            // same way as TryApplyStatusProgressSave.
            if (itemId <= 0)
                return false;

            for (var index = ServerInstances.Count - 1; index >= 0; index--)
            {
                var candidate = ServerInstances[index];
                if (candidate == null)
                {
                    ServerInstances.RemoveAt(index);
                    continue;
                }

                if (!candidate.owner.HasValue)
                    continue;

                if (candidate.owner.Value != player)
                    continue;

                candidate.ApplyConsumableEffectOnly(itemId);
                return true;
            }

            return false;
        }

        /// <summary>
        /// An accountId of 0 or below matches a hero of any account. Otherwise both the id and the
        /// account must match, and the newest matching entry wins.
        /// </summary>
        public static bool TryFindServerHero(int heroId, long accountId, out HeroIdentity identity)
        {
            for (var index = ServerInstances.Count - 1; index >= 0; index--)
            {
                identity = ServerInstances[index];
                if (identity == null)
                {
                    ServerInstances.RemoveAt(index);
                    continue;
                }

                if (identity._serverHeroId != heroId)
                    continue;

                if (accountId > 0 && identity._serverAccountId != accountId)
                    continue;

                return true;
            }

            identity = null;
            return false;
        }

        /// <summary>
        /// Keeps a per-player counter that starts at 1 for an unseen player. Adding one to
        /// uint.MaxValue wraps to 0 in the default unchecked context, and the check turns that into
        /// 1, so 0 is never returned.
        /// </summary>
        public static uint NextOwnerStateSequence(PlayerID player)
        {
            OwnerStateSequences.TryGetValue(player, out var current);
            current += 1;
            if (current == 0)
                current = 1;
            OwnerStateSequences[player] = current;
            return current;
        }

        public void SetServerSaveContext(int heroId, string heroToken, long accountId)
        {
            // Switching heroes clears the position history, so the first save for the new hero
            // uses the one-second base interval in the speed check.
            if (_serverHeroId != heroId)
            {
                _hasPersistedServerPosition = false;
                _lastPersistedPositionAt = 0f;
            }
            _serverHeroId = heroId;
            _serverHeroToken = heroToken;
            _serverAccountId = accountId;
        }

        public void SetServerPremiumSubscriptionExpiry(long expiresAtUnixSeconds)
        {
            if (!isServer)
                return;
            // Negative expiries are clamped to 0, which IsPremiumPlayer treats as not premium.
            _premiumSubscriptionExpiresAtUnixSeconds = Math.Max(0L, expiresAtUnixSeconds);
        }

        public void RequestPremiumSubscriptionSync(long expiresAtUnixSeconds)
        {
            // Only the owner may request, and only with a positive expiry. A host, which is both
            // server and owner, applies the expiry directly; a remote client sends it through the
            // server RPC.
            if (!isOwner || expiresAtUnixSeconds <= 0)
                return;

            if (isServer)
            {
                ApplyPremiumSubscriptionAsync(expiresAtUnixSeconds, owner.GetValueOrDefault()).Forget();
                return;
            }

            RequestPremiumSubscriptionServerRpc(expiresAtUnixSeconds);
        }

        public bool TrySaveAuthoritativeStatus(PlayerStatusProgress progress)
        {
            if (!isServer || progress == null)
                return false;

            // Copies progress into the cached state when present. The save is attempted even if
            // TryGet failed, and only success is logged.
            if (ServerPlayerStateService.Current != null && owner.HasValue && ServerPlayerStateService.Current.TryGet(owner.Value, _serverHeroId, out var state))
                state.SetStatus(progress);
            var saved = ServerPlayerStateService.Current != null && owner.HasValue && ServerPlayerStateService.Current.TrySave(owner.Value, _serverHeroId);
            if (saved)
            {
                Server.Diagnostics.ServerAuthorityLog.Info(
                    owner.GetValueOrDefault(),
                    _serverHeroId,
                    "status.persist",
                    $"result=success hp={progress.currentHp}/{progress.currentHpMax} mp={progress.currentMp}/{progress.currentMpMax} level={progress.playerLevel}");
            }
            return saved;
        }

        internal void PersistServerTransformPosition(bool force)
        {
            // Skips the save on clients, before a hero id is bound, for NaN or infinite positions,
            // or when the state service has no status for this hero.
            if (!isServer ||
                !owner.HasValue ||
                _serverHeroId <= 0 ||
                !IsFinite(transform.position) ||
                ServerPlayerStateService.Current == null ||
                !ServerPlayerStateService.Current.TryGet(owner.Value, _serverHeroId, out var state) ||
                state.Status == null)
            {
                return;
            }

            var currentPosition = transform.position;
            var persistedPosition = state.Status.CurrentPosition;
            // The Y component is zeroed so distance checks are horizontal only; vertical change is
            // checked separately against MAX_POSITION_PERSIST_VERTICAL_DELTA.
            var distance = currentPosition - persistedPosition;
            distance.y = 0f;

            // While confirmation is pending, the live transform must lie within 3 units
            // horizontally and 6 vertically of the stored position before any save. A mismatch is
            // logged once per wait, and a match ends the wait.
            if (_awaitingServerTransformConfirmation)
            {
                if (distance.sqrMagnitude > POSITION_PERSIST_DISTANCE_TOLERANCE * POSITION_PERSIST_DISTANCE_TOLERANCE ||
                    Mathf.Abs(currentPosition.y - persistedPosition.y) > MAX_POSITION_PERSIST_VERTICAL_DELTA)
                {
                    if (!_initialServerTransformMismatchLogged)
                    {
                        _initialServerTransformMismatchLogged = true;
                        Server.Diagnostics.ServerAuthorityLog.Reject(
                            owner.Value,
                            _serverHeroId,
                            "position.persist",
                            "server_transform_not_aligned_after_spawn");
                    }
                    return;
                }
                _awaitingServerTransformConfirmation = false;
                _initialServerTransformMismatchLogged = false;
            }

            // A non-forced save needs at least 5 units of horizontal movement; force skips this
            // check but not the speed check below.
            if (!force && distance.sqrMagnitude < POSITION_PERSIST_MIN_DISTANCE * POSITION_PERSIST_MIN_DISTANCE)
                return;

            var now = Time.unscaledTime;
            // The allowed distance grows with the time since the last accepted save, with a floor
            // of one second. Last save 4 s ago gives 15*4+3=63 units; a first save, or one under a
            // second later, allows 15+3=18.
            var elapsed = _hasPersistedServerPosition ? Mathf.Max(POSITION_PERSIST_INTERVAL_SECONDS, now - _lastPersistedPositionAt) : POSITION_PERSIST_INTERVAL_SECONDS;
            var maximumDistance = MAX_POSITION_PERSIST_SPEED * elapsed + POSITION_PERSIST_DISTANCE_TOLERANCE;
            if (distance.sqrMagnitude > maximumDistance * maximumDistance ||
                Mathf.Abs(currentPosition.y - persistedPosition.y) > MAX_POSITION_PERSIST_VERTICAL_DELTA)
            {
                // A rejected move leaves the stored position unchanged, so the next check measures
                // from the same point with a longer elapsed time.
                Server.Diagnostics.ServerAuthorityLog.Reject(
                    owner.Value,
                    _serverHeroId,
                    "position.persist",
                    "server_transform_delta_exceeded");
                return;
            }
            CacheComponents();
            // Updates both the cached state and the live progress, so a later status save cannot
            // write back the older position.
            state.Status.CurrentPosition = currentPosition;
            if (_playerStatus?.PlayerStatusProgress != null)
                _playerStatus.PlayerStatusProgress.CurrentPosition = currentPosition;
            _lastPersistedPositionAt = now;
            _hasPersistedServerPosition = true;
            Server.Diagnostics.ServerAuthorityLog.Info(
                owner.Value,
                _serverHeroId,
                "position.persist",
                $"accepted=true position=({currentPosition.x:0.##},{currentPosition.y:0.##},{currentPosition.z:0.##})");
            TrySaveAuthoritativeStatus(_playerStatus?.PlayerStatusProgress ?? state.Status);
        }

        private static bool IsFinite(Vector3 position)
        {
            return !float.IsNaN(position.x) && !float.IsInfinity(position.x) &&
                   !float.IsNaN(position.y) && !float.IsInfinity(position.y) &&
                   !float.IsNaN(position.z) && !float.IsInfinity(position.z);
        }

        /// <summary>
        /// Requires a complete save context: an owner, a positive hero id, a non-blank token and a
        /// positive account id. The list is copied, so later changes to the caller's list do not
        /// alter what was stored, though the effect objects themselves are shared.
        /// </summary>
        public bool TrySaveAuthoritativeBuffs(System.Collections.Generic.List<StatusEffectProgress> effects)
        {
            if (!isServer || !owner.HasValue || _serverHeroId <= 0 || String.IsNullOrWhiteSpace(_serverHeroToken) || _serverAccountId <= 0)
            {
                Server.Diagnostics.ServerAuthorityLog.Reject(
                    owner.GetValueOrDefault(),
                    _serverHeroId,
                    "buff.persist",
                    "missing_server_save_context");
                return false;
            }

            var snapshot = effects != null
                ? new System.Collections.Generic.List<StatusEffectProgress>(effects)
                : new System.Collections.Generic.List<StatusEffectProgress>();

            var ownerId = owner.GetValueOrDefault();
            var timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var progressSnapshot = new BuffProgress { lastSaveTime = timestamp, playerStatusEffects = snapshot };
            // Writes into the cached buff progress only when one exists, while the save below is
            // attempted either way; the outcome is logged as success or failure.
            if (ServerPlayerStateService.Current != null && ServerPlayerStateService.Current.TryGet(owner.Value, _serverHeroId, out var state) && state?.Buff != null)
            {
                state.Buff.lastSaveTime = timestamp;
                state.Buff.playerStatusEffects = snapshot;
            }
            var accepted = ServerPlayerStateService.Current != null && ServerPlayerStateService.Current.TrySave(owner.Value, _serverHeroId);
            if (accepted)
            {
                Server.Diagnostics.ServerAuthorityLog.Info(
                    ownerId,
                    _serverHeroId,
                    "buff.persist",
                    $"result=success effects={snapshot.Count}");
            }
            else
            {
                Server.Diagnostics.ServerAuthorityLog.Error(
                    ownerId,
                    _serverHeroId,
                    "buff.persist",
                    $"result=failed effects={snapshot.Count}");
            }
            return accepted;
        }

        private void ApplyStatusProgressSave(PlayerStatusProgress progress)
        {
            CacheComponents();
            if (_playerStatus == null)
                return;

            var live = _playerStatus.PlayerStatusProgress;
            if (live != null)
            {
                // Karma and PvP counters belong to the World 3 aggression/combat
                // lifecycle, not the World 0 save transaction.  Preserve them so
                // a stale or default StatusProgress save cannot erase a murder.
                progress.karma = live.karma;
                progress.pvpKills = live.pvpKills;
                progress.pkKills = live.pkKills;
                progress.pvpFlagUntilUnixSeconds = live.pvpFlagUntilUnixSeconds;
            }
            // Runs after the PvP fields are restored. The live hero takes the loaded progress,
            // then passive skills are recalculated and combat stats are re-synced from the new
            // values.
            _playerStatus.ApplyServerLoadedProgress(progress, "DataStatus save applied to live server hero", true);
            _playerSkill?.UpdatePassiveStatus();
            _heroCombatNetwork?.SyncAuthoritativeCombatStats();
        }

        /// <summary>
        /// Blank names are dropped. A non-blank name is stored and re-broadcast through the
        /// buffered presentation RPC, carrying this instance's current server hero id.
        /// </summary>
        [ObserversRpc]
        private void RpcSendPlayerName(string npcName)
        {
            if (string.IsNullOrWhiteSpace(npcName))
                return;

            PlayerName = npcName;
            RpcSyncPlayerPresentation(_serverHeroId, npcName);
        }

        [ObserversRpc(bufferLast = true)]
        private void RpcSyncPlayerPresentation(int heroId, string npcName)
        {
            // Character selection can spawn the server-side hero before the
            // requesting client has bound its ControllableData heroId. A
            // connected observer (or a later one, by the buffered last call) therefore receives the authoritative server id
            // and must adopt it for trade/chat/status RPC routing.
            if (heroId > 0)
                _serverHeroId = heroId;
            ApplyPlayerName(npcName);
        }

        /// <summary>
        /// Blank names are ignored. Otherwise the name is copied to the HeroController display and
        /// listeners of ClientPresentationChanged are notified.
        /// </summary>
        private void ApplyPlayerName(string npcName)
        {
            if (string.IsNullOrWhiteSpace(npcName))
                return;

            PlayerName = npcName;
            ApplyDisplayedName();
            NotifyClientPresentationChanged();
        }

        /// <summary>
        /// Server-only. The title is encoded for the wire, and the buffered RPC lets observers
        /// joining later receive the latest trade state.
        /// </summary>
        public void SetTradePresentation(
            PlayerTradeMode mode,
            string title,
            uint revision
        )
        {
            if (!isServer)
                return;

            RpcSyncTradePresentation(
                (byte)mode,
                PlayerTradeRules.EncodeTitleForWire(title),
                revision
            );
        }

        [ObserversRpc(bufferLast = true)]
        private void RpcSyncTradePresentation(byte mode, string wireTitle, uint revision)
        {
            // A title that fails to decode drops the whole update, leaving the previous mode,
            // title and revision in place.
            if (!PlayerTradeRules.TryDecodeTitleFromWire(wireTitle, out var title))
                return;

            // An unknown mode byte falls back to None, and None clears the title and resets the
            // revision to 0.
            TradeMode = Enum.IsDefined(typeof(PlayerTradeMode), mode)
                ? (PlayerTradeMode)mode
                : PlayerTradeMode.None;
            TradeTitle = TradeMode == PlayerTradeMode.None ? string.Empty : title ?? string.Empty;
            TradeRevision = TradeMode == PlayerTradeMode.None ? 0u : revision;
            ApplyDisplayedName();
            OnTradePresentationChanged?.Invoke();
            NotifyClientPresentationChanged();
        }

        private void ApplyDisplayedName()
        {
            CacheComponents();
            if (_heroController == null)
                return;

            _heroController.Name = PlayerName;
        }

        /// <summary>
        /// Applies the vitals locally before broadcasting them through RpcSyncVitals; the two trace
        /// lines bracket both steps.
        /// </summary>
        public void SyncVitals(int currentHp, int currentMp)
        {
            LogServerVitalsTrace($"SyncVitals begin outgoingHpMp={currentHp}/{currentMp}");
            ApplyVitals(currentHp, currentMp);
            RpcSyncVitals(currentHp, currentMp);
            LogServerVitalsTrace($"SyncVitals end outgoingHpMp={currentHp}/{currentMp}");
        }
    }
}
