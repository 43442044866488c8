/*
 * Runs on the server only and follows the player lifecycle through PurrNet player-module and
 * scene-load events. On disconnect it persists position and state, clears per-player caches and
 * destroys the hero. A player who leaves in combat while alive keeps the hero in the world for
 * COMBAT_LOGOUT_SECONDS before the final save and cleanup. A player whose offline trade store is
 * kept has state flushed but not cleared. In dedicated batch mode, the frame rate and fixed step
 * follow whether anyone is still simulated, and on destroy or quit all player state is flushed
 * once, blocking.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using NorroVel.Tools;
using PurrNet;
using UnityEngine;
using UnityEngine.SceneManagement;
using VContainer;
using PurrNet.Modules;
using Server.Diagnostics;
using Server.Party;
using SceneID = PurrNet.SceneID;

namespace Server
{
    /// <summary>
    /// 服务端玩家管理器
    ///
    /// 职责：
    /// - 管理所有连接玩家的生命周期
    /// - 玩家离开时清理资源
    ///
    /// 使用 PurrNet.Modules.PlayerModule 事件：
    /// - OnPlayerJoined - 玩家加入时调整服务器帧率
    /// - OnPlayerLeft - 玩家离开时清理
    /// </summary>
    public class ServerPlayerManager : MonoBehaviour, IAutoInjectable
    {
        /// <summary>
        /// A pending join location is finalized only when the loaded scene has this name.
        /// </summary>
        private const string GameSceneName = "GameScene";
        /// <summary>
        /// Dedicated timing pairs: the active setting runs 10 frames per second with a 0.1 s fixed
        /// step and a 0.2 s frame cap, and the idle setting runs 5 frames per second with a 0.2 s
        /// step and a 0.25 s cap.
        /// </summary>
        private const int IdleDedicatedTargetFrameRate = 5;
        private const int ActiveDedicatedTargetFrameRate = 10;
        private const float IdleDedicatedFixedDeltaTime = 0.2f;
        private const float ActiveDedicatedFixedDeltaTime = 0.1f;
        private const float IdleDedicatedMaximumDeltaTime = 0.25f;
        private const float ActiveDedicatedMaximumDeltaTime = 0.2f;
        /// <summary>
        /// Real-time wait before a combat-logged hero is saved and removed.
        /// </summary>
        private const int COMBAT_LOGOUT_SECONDS = 15;

        // VContainer 注入
        [Inject] private NetworkManager NetworkManager { get; set; }
        [Inject] private global::Server.LocationInterest.LocationInterestService LocationInterestService { get; set; }
        [Inject] private global::Server.LocationInterest.PlayerLocationRegistry PlayerLocationRegistry { get; set; }
        [Inject] private ServerPlayerStateService ServerPlayerStateService { get; set; }
        [Inject] private ServerBagSnapshotService ServerBagSnapshotService { get; set; }
        [Inject] private PartyService PartyService { get; set; }
        [Inject] private Server.Trade.PlayerTradeService PlayerTradeService { get; set; }

        /// <summary>
        /// Heroes kept in the world after a disconnect during combat, keyed by player; they count
        /// as an audience for the tick rate until CompleteCombatLogoutAsync removes them.
        /// </summary>
        private readonly Dictionary<PlayerID, HeroIdentity> _combatLogoutHeroes = new Dictionary<PlayerID, HeroIdentity>();
        /// <summary>
        /// Stops the delayed cleanup from being started twice if OnPlayerLeft fires again for the
        /// same player.
        /// </summary>
        private readonly HashSet<PlayerID> _combatLogoutCleanupStarted = new HashSet<PlayerID>();
        /// <summary>
        /// Filled in OnPrePlayerLeft when a trade store is kept, and consumed in OnPlayerLeft to
        /// skip clearing and destroying.
        /// </summary>
        private readonly HashSet<PlayerID> _offlineTradePlayers = new HashSet<PlayerID>();
        /// <summary>
        /// Ensures FlushAllForShutdown runs only once, since both OnApplicationQuit and OnDestroy
        /// call it.
        /// </summary>
        private bool _shutdownFlushStarted;

        private void Awake()
        {
            // Keeps the manager alive across scene loads, so its event subscriptions persist.
            UnityProxy.DontDestroyOnLoad(gameObject);
        }

        private void Start()
        {
            // Without an injected NetworkManager, the object stays alive but subscribes to
            // nothing.
            if (NetworkManager == null)
            {
                return;
            }

            if (!NetworkManager.isServer)
            {
                // On clients, destroying triggers OnDestroy, whose flush returns early because
                // isServer is false.
                UnityProxy.Destroy(gameObject);
                return;
            }

            SubscribeToPlayerModule();
            ApplyAdaptiveDedicatedTickRate(NetworkManager.players.Count);
        }

        private void OnDestroy()
        {
            // Flushes before unsubscribing; after OnApplicationQuit has run, the flag turns this
            // call into a no-op.
            FlushAllForShutdown("server_manager_destroy");
            UnsubscribeFromPlayerModule();
        }

        private void OnApplicationQuit()
        {
            FlushAllForShutdown("application_quit");
        }

        // ==================== 事件处理 ====================

        private void OnPrePlayerLeft(PlayerID player, bool asServer)
        {
            // Runs before the player is removed, so the hero and its status can still be
            // inspected; only the server side acts.
            if (!asServer)
            {
                return;
            }

            // A player already in combat logout is ignored; a second Add with the same key would
            // throw.
            if (_combatLogoutHeroes.ContainsKey(player))
            {
                return;
            }

            // Combat logout starts only when the hero exists, is alive, is blocked from regen by
            // combat and the state service accepts BeginCombatLogout; the return then skips the
            // offline-trade path.
            if (PlayerIdentity<HeroIdentity>.TryGetPlayer(player, out HeroIdentity hero)
                && hero != null
                && hero.PlayerStatus != null
                && hero.PlayerStatus.statusCal.hp > 0
                && hero.PlayerStatus.IsRegenBlockedByCombat()
                && ServerPlayerStateService != null
                && ServerPlayerStateService.BeginCombatLogout(player, hero.ServerHeroId))
            {
                hero.KeepAliveForCombatLogout();
                _combatLogoutHeroes.Add(player, hero);
                if (NetworkManager.authenticator is Authentication.PurrNetSessionAuthenticator sessionAuthenticator)
                {
                    sessionAuthenticator.KeepPresenceForOfflineTrade(player);
                }
                return;
            }

            // Otherwise the trade service may keep the store open after disconnect, which marks
            // the player for the lighter leave path.
            if (PlayerTradeService?.TryKeepStoreAfterDisconnect(player) == true)
            {
                _offlineTradePlayers.Add(player);
                if (NetworkManager?.authenticator is Authentication.PurrNetSessionAuthenticator sessionAuthenticator)
                {
                    sessionAuthenticator.KeepPresenceForOfflineTrade(player);
                }
            }
        }

        private void OnPrePlayerJoined(PlayerID player, bool isReconnect, bool asServer)
        {
            if (asServer)
            {
                // Clears any trade state the trade service still holds for this player before the
                // join proceeds.
                PlayerTradeService?.RemovePlayer(player);
            }
            // Max(1, …) ensures the joining player counts even if the player list does not include
            // them yet, so the rate switches to active.
            ApplyAdaptiveDedicatedTickRate(Mathf.Max(1, NetworkManager?.players.Count ?? 0));
            // 服务器在此阶段先将玩家整理进 pending join 队列。
            // 最终可见性必须等玩家进入目标场景后再提交，避免跨图提前刷新导致 A 看不到 B。
            LocationInterestService?.PreparePlayerForJoin(player);
        }

        private void OnPlayerJoined(PlayerID player, bool isReconnect, bool asServer)
        {
            ApplyAdaptiveDedicatedTickRate(Mathf.Max(1, NetworkManager?.players.Count ?? 0));
        }

        private void OnPlayerLoadedScene(PlayerID player, SceneID scene, bool asServer)
        {
            if (!asServer)
            {
                return;
            }

            // Scenes whose state the NetworkManager cannot find are ignored.
            if (NetworkManager == null
                || !NetworkManager.TryGetSceneState(scene, out global::PurrNet.Modules.SceneState sceneState))
            {
                return;
            }

            if (sceneState.scene.name != GameSceneName)
            {
                return;
            }

            LocationInterestService?.TryFinalizePendingJoinLocation(player);
        }

        private void OnPlayerLeft(PlayerID player, bool asServer)
        {
            // Position is persisted before branching, for both combat and normal leaves.
            if (asServer
                && PlayerIdentity<HeroIdentity>.TryGetPlayer(player, out HeroIdentity leavingHero))
            {
                leavingHero.ClearEscapeCast();
                leavingHero.PersistServerTransformPosition(true);
            }

            // Combat path: the hero is not destroyed here; the session ends and the delayed
            // completion handles saving and removal.
            if (asServer && _combatLogoutHeroes.TryGetValue(player, out HeroIdentity combatHero))
            {
                PlayerTradeService?.RemovePlayer(player);
                HeroSpawnNetwork.ClearSenderSession(player);
                // Unlike the normal path, one is not subtracted here; the kept hero keeps the rate
                // active anyway.
                ApplyAdaptiveDedicatedTickRate(NetworkManager?.players.Count ?? 0);
                if (_combatLogoutCleanupStarted.Add(player))
                {
                    CompleteCombatLogoutAsync(player, combatHero).Forget();
                }
                return;
            }

            // Remove both tests and consumes the flag, so a later leave takes the normal path.
            bool offlineTradeStoreKept = asServer && _offlineTradePlayers.Remove(player);
            if (asServer && !offlineTradeStoreKept)
            {
                PlayerTradeService?.RemovePlayer(player);
            }
            // A kept store flushes without clearing the cached state; otherwise the state is
            // flushed and then cleared.
            if (asServer && offlineTradeStoreKept)
            {
                FlushPlayerStateAsync(player).Forget();
            }
            else if (asServer)
            {
                FlushAndClearPlayerStateAsync(player).Forget();
            }
            RemovePlayerLocation(player);
            HeroSpawnNetwork.ClearSenderSession(player);
            // The bag snapshot survives while the offline store is kept.
            if (!offlineTradeStoreKept)
            {
                ServerBagSnapshotService?.Clear(player);
            }

            // Subtracts the leaving player, who may still be counted; without a NetworkManager,
            // (1) - 1 gives 0, and Max keeps the value non-negative.
            ApplyAdaptiveDedicatedTickRate(Mathf.Max(0, (NetworkManager?.players.Count ?? 1) - 1));

            if (!offlineTradeStoreKept
                && PlayerIdentity<HeroIdentity>.TryGetPlayer(player, out HeroIdentity hero))
            {
                UnityProxy.Destroy(hero.gameObject);
            }
        }

        private async UniTask CompleteCombatLogoutAsync(PlayerID player, HeroIdentity hero)
        {
            // Ids are captured before the wait because the hero object may be destroyed during it.
            int heroId = hero.ServerHeroId;
            long accountId = hero.ServerAccountId;
            // The delay is cancelled when this manager is destroyed; SuppressCancellationThrow
            // returns true instead of throwing.
            bool cancelled = await UniTask
                .Delay(System.TimeSpan.FromSeconds(COMBAT_LOGOUT_SECONDS), DelayType.Realtime, cancellationToken: this.GetCancellationTokenOnDestroy())
                .SuppressCancellationThrow();

            // Unity's overloaded null check detects a destroyed manager after the await.
            if (cancelled || this == null)
            {
                return;
            }

            if (hero != null)
            {
                hero.PersistServerTransformPosition(true);
                hero.PlayerStatus?.SettingsStatusSave();
                UnityProxy.Destroy(hero.gameObject);
            }

            RemovePlayerLocation(player);
            ServerBagSnapshotService?.Clear(player);
            // Removing both entries lowers the audience count for the tick rate below and lets a
            // future combat logout of this player start again.
            _combatLogoutHeroes.Remove(player);
            _combatLogoutCleanupStarted.Remove(player);
            ApplyAdaptiveDedicatedTickRate(NetworkManager?.players.Count ?? 0);
            // Awaited only after local cleanup; the saved result is used only for logging.
            bool saved = await ServerPlayerStateService.FinishCombatLogoutAsync(heroId);
            if (this == null)
            {
                return;
            }

            // Ends the presence kept in OnPrePlayerLeft, using the ids captured before the wait.
            if (NetworkManager?.authenticator is Authentication.PurrNetSessionAuthenticator sessionAuthenticator)
            {
                sessionAuthenticator.StopOfflineTradePresence(heroId, accountId);
            }

            ServerAuthorityLog.Info(player, heroId, "combat.logout.completed", $"saved={saved}");
        }

        private async UniTaskVoid FlushPlayerStateAsync(PlayerID player)
        {
            if (ServerPlayerStateService != null)
            {
                // The state stays cached, so the offline store keeps its owner's data.
                await ServerPlayerStateService.FlushPlayerAsync(player, "offline_store_owner_left");
            }
        }

        private async UniTask FlushAndClearPlayerStateAsync(PlayerID player)
        {
            ServerPlayerStateService service = ServerPlayerStateService;
            if (service == null)
            {
                return;
            }

            // 必须先发起并固定这次快照，再清缓存。
            // 这样状态变更的最终异步落库不会被离开流程误判成“无快照”。
            var flush = service.FlushPlayerAsync(player, "player_left");
            service.Clear(player);
            await flush;
        }

        // ==================== PlayerModule 订阅 ====================

        private void SubscribeToPlayerModule()
        {
            if (NetworkManager == null || NetworkManager.playerModule == null)
            {
                return;
            }

            NetworkManager.playerModule.onPrePlayerJoined += OnPrePlayerJoined;
            NetworkManager.playerModule.onPrePlayerLeft += OnPrePlayerLeft;
            NetworkManager.playerModule.onPlayerJoined += OnPlayerJoined;
            NetworkManager.playerModule.onPlayerLeft += OnPlayerLeft;
            // The scene-load event lives on NetworkManager itself, not on the player module.
            NetworkManager.onPlayerLoadedScene += OnPlayerLoadedScene;
        }

        private void UnsubscribeFromPlayerModule()
        {
            if (NetworkManager == null || NetworkManager.playerModule == null)
            {
                return;
            }

            NetworkManager.playerModule.onPrePlayerJoined -= OnPrePlayerJoined;
            NetworkManager.playerModule.onPrePlayerLeft -= OnPrePlayerLeft;
            NetworkManager.playerModule.onPlayerJoined -= OnPlayerJoined;
            NetworkManager.playerModule.onPlayerLeft -= OnPlayerLeft;
            NetworkManager.onPlayerLoadedScene -= OnPlayerLoadedScene;
        }

        /// <summary>
        /// Uses the interest service if present, and the registry only as a fallback; it never uses
        /// both.
        /// </summary>
        private void RemovePlayerLocation(PlayerID player)
        {
            if (LocationInterestService != null)
            {
                LocationInterestService.RemovePlayer(player);
                return;
            }

            PlayerLocationRegistry?.Remove(player);
        }

        private void FlushAllForShutdown(string reason)
        {
            if (_shutdownFlushStarted || NetworkManager == null || !NetworkManager.isServer)
            {
                return;
            }

            _shutdownFlushStarted = true;
            // Blocks on the asynchronous flush, because quit and destroy callbacks cannot await.
            ServerPlayerStateService?.FlushAllAsync(reason).GetAwaiter().GetResult();
        }

        private static bool IsDedicatedServerRuntime()
        {
            // Dedicated means a built player running in batch mode; the editor never qualifies.
            return !Application.isEditor && Application.isBatchMode;
        }

        private void ApplyAdaptiveDedicatedTickRate(int connectedPlayers)
        {
            if (!IsDedicatedServerRuntime())
            {
                return;
            }

            // Combat-logout heroes count as an audience, so the server keeps active timing even
            // with zero connections.
            bool hasSimulationAudience = connectedPlayers > 0 || _combatLogoutHeroes.Count > 0;
            Application.targetFrameRate = hasSimulationAudience
                ? ActiveDedicatedTargetFrameRate
                : IdleDedicatedTargetFrameRate;
            // Unity 的网络循环依赖这个模拟步长；不要只降低帧率，
            // 否则 PurrNet 同样会用每秒约 50 次的默认 Update 轮询。
            Time.fixedDeltaTime = hasSimulationAudience
                ? ActiveDedicatedFixedDeltaTime
                : IdleDedicatedFixedDeltaTime;
            // Caps how much game time one slow frame can advance, which bounds the fixed-step
            // catch-up per frame.
            Time.maximumDeltaTime = hasSimulationAudience
                ? ActiveDedicatedMaximumDeltaTime
                : IdleDedicatedMaximumDeltaTime;
        }
    }
}
