/*
 * Lets a client ask the server to spawn or move its currently selected hero, and has the server
 * check that request and apply it. The client waits up to ten seconds for the connection to be
 * ready and then sends only the hero id, name, class, position, location and teleport type. The
 * server counts each request per player, so a newer request makes any older one in flight stale.
 * It checks that count after every await before loading roster, session, saved state and store
 * data. It then fixes the location and position, and either updates the hero object the player
 * already has or creates and spawns a new one. Static dictionaries keyed by player id hold the
 * request counts and the pending first spawns.
 */
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Game;
using Game.Locations;
using Game.Slot.Enum;
using Newtonsoft.Json;
using PurrNet;
using PurrNet.Transports;
using Player.Controller.HeroController;
using Player.Controller;
using SaveData;
using SaveData.DataStorage;
using UnityEngine;
using Assets.Script.Environment;
using Navigation.Scenes.Game;
using Server.Diagnostics;
using Server.LocationInterest;
using Server.Persistence;
using Server;
using Client.VContainer;
using VContainer;

namespace Server
{
    /// <summary>
    /// Client-to-server spawn request carrying the selected hero context.
    /// </summary>
    public static class HeroSpawnNetwork
    {
        /// <summary>
        /// How long the client side waits for the network manager to report itself as a client
        /// before it drops the spawn request without sending it.
        /// </summary>
        private static readonly System.TimeSpan ClientReadyTimeout = System.TimeSpan.FromSeconds(10);
        /// <summary>
        /// Horizontal radius, in world units, around a teleport point of the checked location
        /// within which a client-supplied position is accepted as it is.
        /// </summary>
        private const float MaxTeleportPositionDistance = 15f;
        /// <summary>
        /// Shared upper bound for the server-side waits: combat logout, a replaced session's
        /// pending first spawn, and closing the hero's offline store. When any of these runs out,
        /// the spawn is rejected and the requesting player is kicked.
        /// </summary>
        private static readonly System.TimeSpan REPLACED_SPAWN_TIMEOUT = System.TimeSpan.FromSeconds(30);

        /// <summary>
        /// Client entry point. It returns silently, with no error, when an argument is null, the
        /// client never became ready, or there is no current hero.
        /// </summary>
        public static async UniTask RequestCurrentHeroSpawnAsync(
            NetworkManager networkManager,
            SaveData.DataStorage.HeroProgress heroProgress,
            UnityEngine.Vector3 position,
            LocationsType locationType,
            TeleportType teleportType = TeleportType.None,
            CancellationToken cancellationToken = default)
        {
            if (networkManager == null || heroProgress == null)
                return;

            // The condition also counts a null network manager as done, so the wait can end if the
            // object is destroyed. A timeout gives true here rather than an exception, and the
            // check below covers both cases.
            bool clientReadyTimedOut = await UniTask.WaitUntil(
                    () => networkManager == null || networkManager.isClient,
                    cancellationToken: cancellationToken)
                .TimeoutWithoutException(ClientReadyTimeout);

            if (clientReadyTimedOut || networkManager == null || !networkManager.isClient)
                return;

            // The id picks the hero on the server. The name and class are sent as well, but the
            // server rebuilds both from the account roster and uses those copies in the validated
            // request.
            Hero currentHero = heroProgress.GetCurrent();
            if (currentHero == null)
                return;

            Rpc.RequestHeroSpawnServerRpc(
                currentHero.id,
                currentHero.name,
                currentHero.classType,
                position,
                locationType,
                teleportType);
        }

        /// <summary>
        /// Drops the sender's save-ownership binding and its spawn request count. Any spawn request
        /// still running for that sender then fails its next latest-request check and stops.
        /// </summary>
        public static void ClearSenderSession(PlayerID sender)
        {
            // This clears only the request counter and the in-flight first-spawn marker. Entries
            // in the pending-completion dictionary are removed by the finally block of the request
            // that created them.
            SaveDataOwnerSession.Clear(sender);
            Rpc.ClearSpawnRequestSequence(sender);
        }

        internal abstract class Rpc
        {
            /// <summary>
            /// Last request count handed out per player. A running request keeps going only while
            /// its own count still equals this value.
            /// </summary>
            private static readonly Dictionary<PlayerID, uint> LatestSpawnRequestByPlayer = new Dictionary<PlayerID, uint>();
            /// <summary>
            /// Set only while a first spawn (one where the player has no hero identity yet) is in
            /// flight. It blocks a second first-spawn request from the same player until the first
            /// one finishes.
            /// </summary>
            private static readonly Dictionary<PlayerID, InitialSpawnRequest> InitialSpawnRequestByPlayer =
                new Dictionary<PlayerID, InitialSpawnRequest>();
            /// <summary>
            /// Completion signal for each player's in-flight first spawn. When another player takes
            /// over the same hero, that player's request waits on it, so the old spawn ends before
            /// the new one goes on.
            /// </summary>
            private static readonly Dictionary<PlayerID, UniTaskCompletionSource> PendingInitialSpawnByPlayer =
                new Dictionary<PlayerID, UniTaskCompletionSource>();

            /// <summary>
            /// Returns false, and may kick the sender, when the previous combat logout for this
            /// hero did not finish and save within the timeout. Otherwise it returns whether this
            /// request is still the latest one. When no player state service exists, there is
            /// nothing to wait for, and only the latest-request check applies.
            /// </summary>
            private static async UniTask<bool> WaitForCombatLogoutAsync(
                PlayerID sender,
                int heroId,
                uint sequence)
            {
                var logout = ServerPlayerStateService.Current;
                if (logout != null)
                {
                    // The tuple gives whether the timeout fired and the result of the logout wait.
                    // Either a timeout or a false result counts as not saved.
                    var (timedOut, completed) = await logout.WaitForCombatLogoutAsync(heroId)
                        .TimeoutWithoutException(REPLACED_SPAWN_TIMEOUT);
                    if (timedOut || !completed)
                    {
                        ServerAuthorityLog.Reject(
                            sender, heroId, "spawn", "combat_logout_not_saved");
                        var current = NetworkManager.main;
                        if (current != null && current.isServer && current.playerModule.IsValidPlayer(sender))
                            current.playerModule.KickPlayer(sender);
                        return false;
                    }
                }
                return IsLatestSpawnRequest(sender, sequence);
            }

            [Rpc(
                RPCType.ServerRPC,
                channel: Channel.ReliableOrdered,
                gatherStats: true,
                requireServer: true)]
            public static void RequestHeroSpawnServerRpc(int heroId,
                string heroName,
                ClassType classType,
                Vector3 position,
                LocationsType locationType,
                TeleportType teleportType,
                RPCInfo info = default)
            {
                // A sender without a hero identity counts as a first spawn. When it does have one,
                // the existing identity is later updated in place rather than a new hero being
                // created.
                bool initialSpawn = !PlayerIdentity<HeroIdentity>.TryGetPlayer(info.sender, out var currentHeroIdentity);
                // Asking again for the hero that is already spawned, with no teleport, is dropped
                // as a duplicate. A teleport request for the same hero goes through, because it
                // moves the hero.
                if (teleportType == TeleportType.None
                    && !initialSpawn
                    && currentHeroIdentity.ServerHeroId == heroId)
                {
                    RecordIgnoredDuplicate(info.sender, heroId, "hero_already_spawned");
                    return;
                }
                // While a first spawn is running for this sender, any further first-spawn request
                // is ignored, even one for a different hero. This keeps two hero objects from
                // being created for one player.
                if (initialSpawn
                    && InitialSpawnRequestByPlayer.TryGetValue(info.sender, out var pending))
                {
                    RecordIgnoredDuplicate(
                        info.sender,
                        heroId,
                        $"initial_spawn_in_flight pendingHero={pending.HeroId} request={pending.Sequence}");
                    return;
                }

                // Taking a new count here is what makes any older request from this sender stale
                // at its next check.
                var requestSequence = NextSpawnRequestSequence(info.sender);
                UniTaskCompletionSource initialSpawnCompletion = null;
                if (initialSpawn)
                {
                    InitialSpawnRequestByPlayer[info.sender] =
                        new InitialSpawnRequest(heroId, requestSequence);
                    initialSpawnCompletion = new UniTaskCompletionSource();
                    PendingInitialSpawnByPlayer[info.sender] = initialSpawnCompletion;
                }
                // The RPC handler returns at once. The async work runs on its own, and its result
                // is seen only through logs and through changes to the hero's state.
                HandleHeroSpawnRequestAndReleaseAsync(
                    heroId,
                    heroName,
                    classType,
                    position,
                    locationType,
                    teleportType,
                    requestSequence,
                    initialSpawn,
                    initialSpawnCompletion,
                    info).Forget();
            }

            private static void RecordIgnoredDuplicate(
                PlayerID player,
                int heroId,
                string reason)
            {
                ServerAuthorityLog.Info(
                    player, heroId, "spawn.ignored_duplicate", "reason=" + reason);
            }

            /// <summary>
            /// Wraps the real handler so the first-spawn bookkeeping is always released, even when
            /// the handler throws or returns early.
            /// </summary>
            private static async UniTaskVoid HandleHeroSpawnRequestAndReleaseAsync(
                int heroId,
                string heroName,
                ClassType classType,
                Vector3 position,
                LocationsType locationType,
                TeleportType teleportType,
                uint requestSequence,
                bool releaseInitialSpawn,
                UniTaskCompletionSource initialSpawnCompletion,
                RPCInfo info)
            {
                try
                {
                    await HandleHeroSpawnRequestAsync(
                        heroId,
                        heroName,
                        classType,
                        position,
                        locationType,
                        teleportType,
                        requestSequence,
                        info);
                }
                finally
                {
                    // The marker is removed only if it still carries this request's count, so a
                    // newer request's marker is left alone.
                    if (releaseInitialSpawn
                        && InitialSpawnRequestByPlayer.TryGetValue(info.sender, out var current)
                        && current.Sequence == requestSequence)
                    {
                        InitialSpawnRequestByPlayer.Remove(info.sender);
                    }
                    // The same ownership check is made by reference for the completion source, so
                    // a newer first spawn's signal stays registered.
                    if (releaseInitialSpawn
                        && PendingInitialSpawnByPlayer.TryGetValue(info.sender, out var pendingCompletion)
                        && ReferenceEquals(pendingCompletion, initialSpawnCompletion))
                    {
                        PendingInitialSpawnByPlayer.Remove(info.sender);
                    }
                    // This fires even on failure, so another player waiting on this spawn after
                    // taking over the hero never waits longer than it has to.
                    initialSpawnCompletion?.TrySetResult();
                }
            }

            /// <summary>
            /// Applies a validated request. It checks staleness and hero ownership again after each
            /// await, because the player may have sent a newer request or lost the hero while this
            /// one was waiting.
            /// </summary>
            private static async UniTask HandleHeroSpawnRequestAsync(int heroId,
                string heroName,
                ClassType classType,
                Vector3 position,
                LocationsType locationType,
                TeleportType teleportType,
                uint requestSequence,
                RPCInfo info)
            {
                var validatedRequest = await TryBuildValidatedSpawnRequestAsync(
                    heroId,
                    heroName,
                    classType,
                    position,
                    locationType,
                    teleportType,
                    requestSequence,
                    info);

                // Staleness is checked before checking for a null result, so a stale request is
                // logged as stale even when validation had also failed.
                if (!IsLatestSpawnRequest(info.sender, requestSequence))
                {
                    ServerAuthorityLog.Info(
                        info.sender,
                        heroId,
                        "spawn.ignored_stale",
                        $"stage=validated request={requestSequence}");
                    return;
                }

                if (!validatedRequest.HasValue)
                    return;

                var request = validatedRequest.Value;
                if (!SaveDataOwnerSession.IsCurrentHeroOwner(info.sender, request.HeroId))
                {
                    ServerAuthorityLog.Info(
                        info.sender,
                        request.HeroId,
                        "spawn.ignored_stale",
                        $"stage=before_state_apply request={requestSequence}");
                    return;
                }
                // Used only for the log line. When there is no saved state or status, it logs
                // zero.
                var savedPositionForLog = request.State?.Status?.CurrentPosition ?? Vector3.zero;
                ServerAuthorityLog.Info(
                                info.sender,
                                request.HeroId,
                                "spawn.validated",
                                $"location={request.Location} hasState={request.State != null} requestedPosition={FormatPosition(position)} savedPosition={FormatPosition(savedPositionForLog)} selectedPosition={FormatPosition(request.Position)}");
                // The checked position may still be moved here, by the scene or by terrain
                // correction, to the final ground position.
                position = await ResolveSpawnPositionAsync(request.Position, request.Location);
                if (!IsLatestSpawnRequest(info.sender, requestSequence)
                    || !SaveDataOwnerSession.IsCurrentHeroOwner(info.sender, request.HeroId))
                {
                    ServerAuthorityLog.Info(
                        info.sender,
                        request.HeroId,
                        "spawn.ignored_stale",
                        $"stage=position_resolved request={requestSequence}");
                    return;
                }
                ServerAuthorityLog.Info(
                                info.sender,
                                request.HeroId,
                                "spawn.position_resolved",
                                $"location={request.Location} finalPosition={FormatPosition(position)} request={requestSequence}");
                // Resets the sender's local store state before the hero is applied, on both the
                // update and the create paths.
                Server.Trade.PlayerTradeService.Current?.ResetLocalStoreStateFor(info.sender);

                // Update path. The player already owns a spawned hero, so its fields, save
                // context, status, buffs, bag and location are rewritten on the live object.
                if (PlayerIdentity<HeroIdentity>.TryGetPlayer(info.sender, out var heroIdentity))
                {
                    var persisted = request.State;
                    UpdateExistingHero(heroIdentity, request.HeroId, request.HeroName,
                        request.ClassType, position);
                    heroIdentity.SetServerSaveContext(
                        request.HeroId, request.HeroToken, request.AccountId);
                    heroIdentity.SetServerPremiumSubscriptionExpiry(
                        request.PremiumSubscriptionExpiresAtUnixSeconds);
                    heroIdentity.SyncPremiumSubscription();
                    // Status is applied before the vitals sync, so the HP and MP sent out come
                    // from the loaded progress and not from the old values.
                    ApplyServerLoadedStatus(heroIdentity.gameObject, persisted);
                    SyncHeroVitals(heroIdentity);
                    // Owner sync is on here because this identity is already spawned and can send
                    // its buff snapshot at once.
                    ApplyServerLoadedBuffs(heroIdentity.gameObject, persisted, syncOwner: true);
                    // With saved state, the bag is built from that state. Without it, the bag
                    // service loads the player's bag itself using the hero id, account and token.
                    if (persisted != null)
                        ServerBagSnapshotService.Current?.LoadFromState(persisted,
                            request.ClassType, request.HeroToken);
                    else
                        ServerBagSnapshotService.Current?.LoadForPlayer(
                            info.sender, request.HeroId, request.AccountId,
                            request.ClassType, request.HeroToken);
                    heroIdentity.SetServerLocation(request.Location, position);
                    // A hero that already exists applies its location change at once, while a new
                    // hero queues a join further down.
                    TryApplyPlayerLocation(info.sender, request.Location, heroIdentity);
                    heroIdentity.SyncOwnerStateSnapshot();
                    ServerAuthorityLog.Info(
                        info.sender,
                        request.HeroId,
                        "spawn.updated_existing",
                        $"location={request.Location}");
                }
                else
                {
                    // Create path. It needs the environment spawn point to supply a prefab for the
                    // hero's class, and it returns without logging when either the spawn point or
                    // the prefab is missing.
                    var enviromentManager = EnviromentManager.Instance;
                    if (enviromentManager == null ||
                        enviromentManager.SpawnPointHero == null) return;
                    if (!enviromentManager.SpawnPointHero.TryGetHeroPrefab(
                            request.ClassType, out var heroPrefab))
                        return;
                    var loadService = ServerPlayerStateService.Current;
                    // A missing player state service is treated the same as a full server: the
                    // request is rejected and the sender is kicked.
                    if (loadService == null || !loadService.HasServerHeroCapacity)
                    {
                        ServerAuthorityLog.Reject(
                            info.sender, request.HeroId, "spawn", "server_hero_capacity");
                        NetworkManager.main.playerModule.KickPlayer(info.sender);
                        return;
                    }

                    var heroInstance =
                        Player.Controller.SpawnPointHero
                            .CreateHeroInstanceFromPrefab(heroPrefab, position);
                    var persisted = request.State;
                    InitializeHero(heroInstance, request.HeroId, request.HeroName,
                        request.ClassType, position);
                    ApplyServerLoadedStatus(heroInstance.gameObject, persisted);
                    if (persisted != null)
                        ServerBagSnapshotService.Current?.LoadFromState(persisted,
                            request.ClassType, request.HeroToken);
                    else
                        ServerBagSnapshotService.Current?.LoadForPlayer(
                            info.sender, request.HeroId, request.AccountId,
                            request.ClassType, request.HeroToken);
                    ServerSpawnNaming.Apply(heroInstance.gameObject);

                    // An instance without a HeroIdentity cannot be owned or spawned over the
                    // network, so the object is destroyed and nothing is sent.
                    if (!heroInstance.TryGetComponent<HeroIdentity>(out var newHeroIdentity))
                    {
                        global::PurrNet.UnityProxy.Destroy(heroInstance.gameObject);
                        return;
                    }

                    // Ownership, save context, premium expiry and location are set before Spawn is
                    // called.
                    newHeroIdentity.GiveOwnership(info.sender);
                    newHeroIdentity.SetServerSaveContext(
                        request.HeroId, request.HeroToken, request.AccountId);
                    newHeroIdentity.SetServerPremiumSubscriptionExpiry(
                        request.PremiumSubscriptionExpiresAtUnixSeconds);
                    newHeroIdentity.SetServerLocation(request.Location, position);
                    // Buffs are restored on the object without an owner sync because it is not
                    // spawned yet. The buff snapshot is sent after Spawn instead.
                    ApplyServerLoadedBuffs(heroInstance.gameObject, persisted, syncOwner: false);
                    newHeroIdentity.Spawn(heroPrefab.gameObject);
                    SyncHeroVitals(newHeroIdentity);
                    newHeroIdentity.SyncBuffSnapshot(suppressPresentation: true);
                    newHeroIdentity.SyncPremiumSubscription();
                    newHeroIdentity.SyncOwnerStateSnapshot();
                    // Waits one frame after the spawn and snapshot syncs before the player is
                    // queued into the location join.
                    await UniTask.Yield();
                    TryQueuePlayerJoinLocation(info.sender, request.Location, newHeroIdentity);

                    ServerAuthorityLog.Info(
                        info.sender,
                        request.HeroId,
                        "spawn.created",
                        $"location={request.Location} position={FormatPosition(position)}");
                }
            }

            /// <summary>
            /// Called through ClearSenderSession. A request still running for this player then
            /// finds no latest count and stops at its next check.
            /// </summary>
            public static void ClearSpawnRequestSequence(PlayerID player)
            {
                LatestSpawnRequestByPlayer.Remove(player);
                InitialSpawnRequestByPlayer.Remove(player);
            }

            /// <summary>
            /// Counts start at 1 for a new player. The counter may wrap around, and it then skips
            /// 0. For example, with no entry the count goes from 0 to 1, and after 4294967295 it
            /// becomes 0 and is set to 1.
            /// </summary>
            private static uint NextSpawnRequestSequence(PlayerID player)
            {
                LatestSpawnRequestByPlayer.TryGetValue(player, out var sequence);
                unchecked
                {
                    sequence++;
                    // Skipping 0 keeps a stale request whose count is 0 from matching after a
                    // wrap.
                    if (sequence == 0) sequence = 1;
                }
                LatestSpawnRequestByPlayer[player] = sequence;
                return sequence;
            }

            /// <summary>
            /// False when the player has no entry at all, for example after its session was
            /// cleared, so cleared players never pass as latest.
            /// </summary>
            private static bool IsLatestSpawnRequest(PlayerID player, uint requestSequence)
            {
                return LatestSpawnRequestByPlayer.TryGetValue(player, out var latest)
                    && latest == requestSequence;
            }

            /// <summary>
            /// The server-side result of validation. Everything in it, apart from the requested
            /// location and position logic, comes from the roster, the session and the saved state
            /// rather than from the client. State is null when no player state service was
            /// available.
            /// </summary>
            private readonly struct ValidatedHeroSpawnRequest
            {
                public readonly int HeroId;
                public readonly string HeroToken;
                public readonly string HeroName;
                public readonly ClassType ClassType;
                public readonly LocationsType Location;
                public readonly Vector3 Position;
                public readonly long AccountId;
                public readonly long PremiumSubscriptionExpiresAtUnixSeconds;
                public readonly ServerPlayerState State;

                public ValidatedHeroSpawnRequest(int heroId, string heroToken, string heroName, ClassType classType,
                    LocationsType location, Vector3 position, long accountId,
                    long premiumSubscriptionExpiresAtUnixSeconds, ServerPlayerState state)
                {
                    HeroId = heroId;
                    HeroToken = heroToken;
                    HeroName = heroName;
                    ClassType = classType;
                    Location = location;
                    Position = position;
                    AccountId = accountId;
                    PremiumSubscriptionExpiresAtUnixSeconds =
                        premiumSubscriptionExpiresAtUnixSeconds;
                    State = state;
                }
            }

            /// <summary>
            /// Hero and request count of a player's first spawn while it is in flight, used both
            /// for duplicate logging and for safe release.
            /// </summary>
            private readonly struct InitialSpawnRequest
            {
                public readonly int HeroId;
                public readonly uint Sequence;

                public InitialSpawnRequest(int heroId, uint sequence)
                {
                    HeroId = heroId;
                    Sequence = sequence;
                }
            }

            /// <summary>
            /// Returns null to reject. Each path that gives up returns null, and some also log a
            /// rejection or kick the sender. Steps run in order: account, roster ownership, combat
            /// logout, hero binding, takeover of another player's session, offline store close,
            /// state load, and finally location and position checks.
            /// </summary>
            private static async UniTask<ValidatedHeroSpawnRequest?> TryBuildValidatedSpawnRequestAsync(int heroId,
                string heroName,
                ClassType classType,
                Vector3 requestedPosition,
                LocationsType requestedLocation,
                TeleportType requestedTeleportType,
                uint requestSequence,
                RPCInfo info)
            {
                if (!SaveDataOwnerSession.TryGetAccountId(info.sender, out var accountId))
                    return null;
                // With no roster service, the account stays null, and the lookup below fails as
                // hero_not_owned. So the account is non-null wherever it is used later.
                ServerAccountData account = ServerPlayerRosterService.Current == null
                    ? null
                    : await ServerPlayerRosterService.Current.LoadAsync(accountId);
                if (!IsLatestSpawnRequest(info.sender, requestSequence))
                    return null;
                // The hero must be in the account's roster and not marked for deletion. The
                // client's claimed hero id is checked only here.
                var playerInfo = account?.Heroes.Heroes.Find(
                    item => item != null && item.id == heroId && !item.isDeletePending);
                if (playerInfo == null)
                {
                    ServerAuthorityLog.Reject(
                        info.sender,
                        heroId,
                        "spawn",
                        "hero_not_owned");
                    return null;
                }

                if (!await WaitForCombatLogoutAsync(info.sender, playerInfo.id, requestSequence))
                    return null;
                // Binds the hero to this sender. The out values show whether another player's
                // session held the same hero and which player that was.
                if (!SaveDataOwnerSession.TryBindCurrentHero(
                        info.sender, playerInfo.id, playerInfo.accessToken,
                        "[HeroSpawnNetwork]", out var oldOwner, out var replacedExistingHero))
                    return null;
                if (replacedExistingHero)
                {
                    // Captured before the old owner is kicked or cleared, so a first spawn that
                    // player still has running can be waited on below.
                    var pendingOldSpawn = PendingInitialSpawnByPlayer.TryGetValue(oldOwner, out var oldPending)
                        ? oldPending
                        : null;
                    var previousHeroId = SaveDataOwnerSession.TryGetSession(
                        oldOwner, out var oldSession)
                        ? oldSession.CurrentHeroId
                        : 0;
                    var stateService = ServerPlayerStateService.Current;
                    // The old owner's state flush is started before the kick or clear and awaited
                    // later, so it runs alongside the waits that follow. A missing service counts
                    // as a successful flush.
                    var flushOldState = stateService != null
                        ? stateService.FlushPlayerAsync(
                            oldOwner, "same_hero_session_replaced", previousHeroId)
                        : UniTask.FromResult(true);
                    var current = NetworkManager.main;
                    var playerModule = current != null && current.isServer
                        ? current.playerModule
                        : null;
                    // A connected old owner is kicked, and the combat logout wait is repeated,
                    // since a kick during combat may start a new logout. An old owner who is no
                    // longer connected has its session and state cleared directly instead.
                    if (playerModule != null && playerModule.IsValidPlayer(oldOwner))
                    {
                        ServerAuthorityLog.Info(
                            oldOwner,
                            playerInfo.id,
                            "session.hero_replaced",
                            $"replacement={info.sender}");
                        playerModule.KickPlayer(oldOwner);
                        if (!await WaitForCombatLogoutAsync(
                                info.sender, playerInfo.id, requestSequence))
                            return null;
                    }
                    else
                    {
                        SaveDataOwnerSession.Clear(oldOwner);
                        stateService?.Clear(oldOwner, false);
                    }

                    // The awaited value is true when the timeout fired. That is, the old owner's
                    // first spawn did not finish within 30 seconds, and the new sender is rejected
                    // and kicked.
                    if (pendingOldSpawn != null
                        && await pendingOldSpawn.Task.TimeoutWithoutException(REPLACED_SPAWN_TIMEOUT))
                    {
                        ServerAuthorityLog.Reject(
                            info.sender,
                            playerInfo.id,
                            "spawn",
                            "replaced_spawn_timeout");
                        if (playerModule != null && playerModule.IsValidPlayer(info.sender))
                            playerModule.KickPlayer(info.sender);
                        return null;
                    }

                    if (!await flushOldState)
                    {
                        ServerAuthorityLog.Reject(
                            info.sender,
                            playerInfo.id,
                            "spawn",
                            "replaced_hero_flush_failed");
                        if (playerModule != null && playerModule.IsValidPlayer(info.sender))
                            playerModule.KickPlayer(info.sender);
                        return null;
                    }

                    // Takeover needed several awaits, so the request is dropped if it became stale
                    // or lost the hero binding while they ran.
                    if (!IsLatestSpawnRequest(info.sender, requestSequence)
                        || !SaveDataOwnerSession.IsCurrentHeroOwner(
                            info.sender, playerInfo.id))
                    {
                        return null;
                    }
                }

                if (!IsLatestSpawnRequest(info.sender, requestSequence)
                    || !SaveDataOwnerSession.IsCurrentHeroOwner(
                        info.sender, playerInfo.id))
                {
                    return null;
                }

                // Any offline store the hero has open is closed before the hero enters the world.
                // Failing or running out of time rejects the spawn and kicks the sender.
                var tradeService = Server.Trade.PlayerTradeService.Current;
                if (tradeService != null)
                {
                    var (timedOut, completed) = await tradeService
                        .CloseOfflineStoreForHeroAsync(playerInfo.id, accountId)
                        .TimeoutWithoutException(REPLACED_SPAWN_TIMEOUT);
                    if (timedOut || !completed)
                    {
                        ServerAuthorityLog.Reject(
                            info.sender,
                            playerInfo.id,
                            "spawn",
                            timedOut
                                ? "offline_store_close_timeout"
                                : "offline_store_close_failed");
                        var current = NetworkManager.main;
                        var playerModule = current != null && current.isServer
                            ? current.playerModule
                            : null;
                        if (playerModule != null && playerModule.IsValidPlayer(info.sender))
                            playerModule.KickPlayer(info.sender);
                        return null;
                    }
                }
                if (!IsLatestSpawnRequest(info.sender, requestSequence)
                    || !SaveDataOwnerSession.IsCurrentHeroOwner(
                        info.sender, playerInfo.id))
                {
                    return null;
                }

                // Loads saved state for this sender and hero. With no service, state stays null,
                // and later steps fall back to the client request and the location defaults.
                var playerStateService = ServerPlayerStateService.Current;
                var state = playerStateService != null
                    ? await playerStateService.LoadForPlayerAsync(
                        info.sender,
                        playerInfo.id,
                        accountId,
                        playerInfo.classType,
                        playerInfo.name)
                    : null;
                if (!IsLatestSpawnRequest(info.sender, requestSequence)
                    || !SaveDataOwnerSession.IsCurrentHeroOwner(
                        info.sender, playerInfo.id))
                {
                    // The state was loaded for a request that is no longer valid. The flush is
                    // started before Clear runs and awaited only afterward, then the request is
                    // dropped.
                    var flush = ServerPlayerStateService.Current;
                    if (flush != null)
                    {
                        var flushTask = flush.FlushPlayerAsync(
                            info.sender, "stale_hero_spawn_loaded");
                        flush.Clear(info.sender, false);
                        await flushTask;
                    }
                    return null;
                }
                var statusProgress = state?.Status;
                var allowedLocation = ResolveAllowedLocation(statusProgress);
                // No requested location means the saved, allowed location.
                var validatedLocation = requestedLocation == LocationsType.None
                    ? allowedLocation
                    : requestedLocation;
                // A hero with positive karma cannot teleport: the teleport is dropped, and the
                // location is forced to the saved one. For example, karma 5 with any teleport type
                // ends up at the saved location.
                if (statusProgress != null
                    && statusProgress.karma > 0
                    && requestedTeleportType != TeleportType.None)
                {
                    requestedTeleportType = TeleportType.None;
                    validatedLocation = allowedLocation;
                }

                // True only when the teleport type maps to a location and that location equals the
                // one chosen so far.
                var requestedTeleportLocationMatches = TryGetLocationType(
                        requestedTeleportType,
                        out var requestedTeleportLocation)
                    && requestedTeleportLocation == validatedLocation;
                // A location other than the saved one is accepted only when a matching teleport
                // backs it. Otherwise the saved location is used.
                if (validatedLocation != allowedLocation && !requestedTeleportLocationMatches)
                    validatedLocation = allowedLocation;

                var fallbackPosition = ResolveSafeFallbackPosition(validatedLocation);
                // A matching teleport with a known position spawns the hero at that teleport
                // point. All other requests go through ValidateRequestedPosition.
                var validatedPosition = requestedTeleportLocationMatches &&
                                        TryGetTeleportPosition(requestedTeleportType, out var teleportPosition)
                    ? teleportPosition
                    : ValidateRequestedPosition(requestedPosition, statusProgress, validatedLocation, fallbackPosition, heroId);

                return new ValidatedHeroSpawnRequest(
                    playerInfo.id,
                    playerInfo.accessToken,
                    playerInfo.name,
                    playerInfo.classType,
                    validatedLocation,
                    validatedPosition,
                    accountId,
                    account.PremiumSubscriptionExpiresAtUnixSeconds,
                    state);
            }

            /// <summary>
            /// The saved location, or TalkingIsland when there is no status, the location is None,
            /// or the stored value is not a defined enum member.
            /// </summary>
            private static LocationsType ResolveAllowedLocation(PlayerStatusProgress statusProgress)
            {
                if (statusProgress == null || statusProgress.currentLocation == LocationsType.None)
                    return LocationsType.TalkingIsland;

                if (!System.Enum.IsDefined(typeof(LocationsType), statusProgress.currentLocation))
                    return LocationsType.TalkingIsland;

                return statusProgress.currentLocation;
            }

            /// <summary>
            /// Up to two decimals per axis, for example (1.5,0,-2.25).
            /// </summary>
            private static string FormatPosition(Vector3 position)
            {
                return $"({position.x:0.##},{position.y:0.##},{position.z:0.##})";
            }

            /// <summary>
            /// Builds a comma-separated list of hero ids, skipping null entries and tagging heroes
            /// marked for deletion, for example "3,7(deletePending)". It returns "null", "empty" or
            /// "only_null_entries" when no ids can be listed.
            /// </summary>
            private static string DescribeRoster(ServerAccountData account)
            {
                if (account?.Heroes?.Heroes == null)
                    return "null";
                var heroes = account.Heroes.Heroes;
                if (heroes.Count == 0)
                    return "empty";
                var builder = new System.Text.StringBuilder();
                for (var i = 0; i < heroes.Count; i++)
                {
                    var hero = heroes[i];
                    if (hero == null)
                        continue;
                    if (builder.Length > 0)
                        builder.Append(',');
                    builder.Append(hero.id);
                    if (hero.isDeletePending)
                        builder.Append("(deletePending)");
                }

                return builder.Length > 0 ? builder.ToString() : "only_null_entries";
            }

            /// <summary>
            /// Picks the spawn position in this order: a saved non-zero position, the safe fallback
            /// when the request is at the origin, the requested position when it lies near a
            /// teleport point of this location, and otherwise the fallback.
            /// </summary>
            private static Vector3 ValidateRequestedPosition(Vector3 requestedPosition, PlayerStatusProgress statusProgress,
                LocationsType locationType, Vector3 safePosition, int heroId)
            {
                // The saved position always wins over the client's value. Vector3.zero stands for
                // "no saved position".
                if (statusProgress != null && statusProgress.CurrentPosition != Vector3.zero)
                    return statusProgress.CurrentPosition;

                if (requestedPosition == Vector3.zero)
                    return safePosition;

                // Example: requested (10,0,10) and a teleport point at (0,50,0) give dx²+dz² =
                // 200, which is at most 15² = 225, so the request is kept and height is ignored.
                if (IsCloseToTeleportPoint(requestedPosition, locationType, MaxTeleportPositionDistance))
                    return requestedPosition;

                return safePosition;
            }

            /// <summary>
            /// Tries the location's transform, then the environment manager's position, then the
            /// origin.
            /// </summary>
            private static Vector3 ResolveSafeFallbackPosition(LocationsType locationType)
            {
                if (TryGetLocationFallback(locationType, out var locationPosition))
                    return locationPosition;

                return EnviromentManager.Instance != null
                    ? EnviromentManager.Instance.transform.position
                    : Vector3.zero;
            }

            private static bool IsCloseToTeleportPoint(Vector3 position, LocationsType locationType,
                float maxDistance)
            {
                // Tries every teleport type whose location matches, and succeeds on the first
                // point within the horizontal radius.
                foreach (var teleportType in (TeleportType[])System.Enum.GetValues(typeof(TeleportType)))
                {
                    if (!TryGetLocationType(teleportType, out var candidate) || candidate != locationType)
                        continue;

                    if (!TryGetTeleportPosition(teleportType, out var candidatePosition))
                        continue;

                    if (IsCloseEnough2D(position, candidatePosition, maxDistance))
                        return true;
                }

                return false;
            }

            /// <summary>
            /// Any exception while looking up the location is treated as "no fallback", and
            /// position then stays at the origin.
            /// </summary>
            private static bool TryGetLocationFallback(LocationsType locationType, out Vector3 position)
            {
                position = Vector3.zero;
                if (locationType == LocationsType.None)
                    return false;

                try
                {
                    var transform = TeleportManager.IsValidLocation(locationType);
                    if (transform == null)
                        return false;

                    position = transform.position;
                    return true;
                }
                catch (System.Exception)
                {
                    return false;
                }
            }

            /// <summary>
            /// The game scene's teleport table is tried first. The teleport manager is tried only
            /// when there is no scene or the scene has no entry for this type.
            /// </summary>
            private static bool TryGetTeleportPosition(TeleportType teleportType, out Vector3 position)
            {
                position = Vector3.zero;

                if (teleportType == TeleportType.None)
                    return false;

                if (GameScene.Current != null &&
                    GameScene.Current.TryGetLocationTeleportPosition(teleportType, out position))
                {
                    return true;
                }

                try
                {
                    var transform = TeleportManager.TeleportPosition(teleportType);
                    if (transform == null)
                        return false;

                    position = transform.position;
                    return true;
                }
                catch (System.Exception)
                {
                    return false;
                }
            }

            /// <summary>
            /// Only ArgumentOutOfRangeException is turned into false. Any other exception from the
            /// teleport manager reaches the caller.
            /// </summary>
            private static bool TryGetLocationType(TeleportType teleportType, out LocationsType locationType)
            {
                try
                {
                    locationType = TeleportManager.GetCurrentLocationType(teleportType);
                    return true;
                }
                catch (System.ArgumentOutOfRangeException)
                {
                    locationType = LocationsType.None;
                    return false;
                }
            }

            /// <summary>
            /// Compares squared distance on the X and Z plane, which avoids a square root and
            /// ignores height.
            /// </summary>
            private static bool IsCloseEnough2D(Vector3 a, Vector3 b, float maxDistance)
            {
                var dx = a.x - b.x;
                var dz = a.z - b.z;
                return dx * dx + dz * dz <= maxDistance * maxDistance;
            }

            /// <summary>
            /// When a game scene exists, it decides the final position alone. Otherwise the
            /// position is corrected against the terrain, using a location fallback, the
            /// environment manager's position or the position itself as the safe reference.
            /// </summary>
            private static async UniTask<Vector3> ResolveSpawnPositionAsync(Vector3 position,
                LocationsType locationType)
            {
                if (GameScene.Current != null)
                    return await GameScene.Current.PrepareServerSpawnPositionAsync(locationType, position);

                var safePosition = TryGetLocationFallback(locationType, out var locationPosition)
                    ? locationPosition
                    : EnviromentManager.Instance != null
                        ? EnviromentManager.Instance.transform.position
                        : position;

                // An origin position is treated as unset, so the safe reference is corrected and
                // used instead.
                return position == Vector3.zero
                    ? TerrainUtils.FixPlayerPosition(safePosition, safePosition)
                    : TerrainUtils.FixPlayerPosition(position, safePosition);
            }

            private static void UpdateExistingHero(HeroIdentity identity, int heroId, string heroName,
                ClassType classType, Vector3 position)
            {
                // An identity without a HeroController is left unchanged, with no error.
                var hero = identity.GetComponent<HeroController>();
                if (hero == null)
                    return;

                InitializeHero(hero, heroId, heroName, classType, position);
                ServerSpawnNaming.Apply(hero.gameObject);
            }

            /// <summary>
            /// Writes the server-side id, name and class onto the hero and moves it to the spawn
            /// position.
            /// </summary>
            private static void InitializeHero(HeroController hero, int heroId, string heroName, ClassType classType,
                Vector3 position)
            {
                hero.Id = heroId;
                hero.Name = heroName;
                hero.classType = classType;
                hero.gameObject.name = heroName;
                ServerSpawnNaming.Apply(hero.gameObject);
                // An enabled CharacterController would override a direct change to
                // transform.position, so it is switched off for the move and back on only if it
                // had been on.
                if (hero.TryGetComponent<CharacterController>(out var cc))
                {
                    var wasEnabled = cc.enabled;
                    if (wasEnabled) cc.enabled = false;
                    hero.transform.position = position;

                    if (wasEnabled) cc.enabled = true;
                    return;
                }

                hero.transform.position = position;
            }

            /// <summary>
            /// Does nothing without a PlayerStatus component or saved status. When a GameManager is
            /// present, it is pointed at the progress object that PlayerStatus now holds.
            /// </summary>
            private static void ApplyServerLoadedStatus(GameObject heroObject, ServerPlayerState state)
            {
                if (heroObject == null ||
                    !heroObject.TryGetComponent<PlayerStatus>(out var status))
                    return;
                var save = state?.Status;
                if (save == null) return;

                status.ApplyServerLoadedProgress(save, "HeroSpawn server status load");
                if (heroObject.TryGetComponent<GameManager>(out var manager))
                    manager.PlayerStatusProgress = status.PlayerStatusProgress;
            }

            private static void SyncHeroVitals(HeroIdentity heroIdentity)
            {
                if (heroIdentity == null)
                    return;

                var status = heroIdentity.PlayerStatus;
                if (status == null)
                    return;

                // Sends the HP and MP currently held in the status calculation, so it must run
                // after loaded status has been applied.
                heroIdentity.SyncVitals(status.statusCal.hp, status.statusCal.mp);
            }

            /// <summary>
            /// Restores saved buffs only when the state has buff data. syncOwner also sends the
            /// buff snapshot, which the create path does separately after spawning.
            /// </summary>
            private static void ApplyServerLoadedBuffs(GameObject heroObject,
                ServerPlayerState state, bool syncOwner)
            {
                if (heroObject == null || state?.Buff == null ||
                    !heroObject.TryGetComponent<PlayerStatus>(out var status))
                    return;

                status.RestoreServerStatusEffects(state.Buff);

                if (syncOwner && heroObject.TryGetComponent<HeroIdentity>(out var identity))
                    identity.SyncBuffSnapshot(suppressPresentation: true);
            }

            /// <summary>
            /// Applies the location to an existing hero at once. It does nothing when the DI scope,
            /// its container or the location interest service is missing.
            /// </summary>
            private static void TryApplyPlayerLocation(PlayerID player, LocationsType location,
                HeroIdentity heroIdentity)
            {
                if (MonoHelper.Scope == null || MonoHelper.Scope.Container == null)
                    return;

                if (VContainer.IObjectResolverExtensions.TryResolve<LocationInterestService>(MonoHelper.Scope.Container,
                        out var locationInterestService))
                {
                    locationInterestService.ApplyPlayerLocation(player, location, heroIdentity);
                }
            }

            /// <summary>
            /// Used for new heroes: the player is queued to join the location instead of being
            /// moved at once. It has the same silent no-op conditions as TryApplyPlayerLocation.
            /// </summary>
            private static void TryQueuePlayerJoinLocation(PlayerID player, LocationsType location,
                HeroIdentity heroIdentity)
            {
                if (MonoHelper.Scope == null || MonoHelper.Scope.Container == null)
                    return;

                if (VContainer.IObjectResolverExtensions.TryResolve<LocationInterestService>(MonoHelper.Scope.Container,
                        out var locationInterestService))
                {
                    locationInterestService.QueuePlayerJoinLocation(player, location, heroIdentity);
                }
            }
        }
    }
}
