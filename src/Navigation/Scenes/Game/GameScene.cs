/*
 * Builds and swaps the playable location in the game scene, loads the player's stored data and
 * places the current hero or asks the network to spawn it. OnNavigatedTo either starts
 * EnterGameAsync or only loads the location. EnterGameAsync loads the hero, and on a client waits
 * for the network scene and syncs profiles. It then calls LoadAllPlayerData, which loads each
 * store in turn before LoadInitialLocationAsync. ReplaceLocationInstance destroys the old instance
 * and wires damage zones and world movers. A dedicated server also keeps one instance per location
 * type. Spawn points are resolved from the instance's colliders, then its terrains, then a default
 * teleport point per location, before SpawnHero runs.
 */
using System;
using System.Collections.Generic;
using Assets.Script;
using Assets.Script.Environment;
using Assets.Scripts.Navigation.Scenes;
using Assets.Script.Navigation.Scenes.Lobby;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Game;
using Game.Content;
using Game.Locations;
using NorroVel.Tools;
using Player.Controller;
using PurrNet;
using SaveData;
using DataStorage = SaveData.DataStorage;
using Server;
using Server.LoadTesting;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UnityEngine.UI;
using VContainer;
using Debug = UnityEngine.Debug;

namespace Navigation.Scenes.Game
{
    /// <summary>
    /// Scene controller. Serialized fields supply fallback location prefabs and an optional parent,
    /// and injected stores hold the player's persisted data. Other gameplay code reaches the public
    /// location and teleport methods through Current.
    /// </summary>
    internal class GameScene : BaseScene
    {
        /// <summary>
        /// Set on every OnNavigatedTo. OnDestroy clears it only while it still refers to this
        /// instance, so a newer scene's value survives an older scene being destroyed.
        /// </summary>
        public static GameScene Current { get; private set; }

        /// <summary>
        /// When assigned, every location instance is parented here, and
        /// DestroyCurrentLocationInstance destroys all of its children rather than only
        /// _currentLocationInstance.
        /// </summary>
        [SerializeField] private GameObject root_location;
        /// <summary>
        /// Fallback prefabs for the three locations. GetLocationPrefab uses them only when
        /// WorldContent is null or has no entry for the type.
        /// </summary>
        [SerializeField] private GameObject talking_island;
        [SerializeField] private GameObject gludin_island;
        [SerializeField] private GameObject gludin_dandeon;
        /// <summary>
        /// Receives every ServerAuthoritativeWorldMover of a location when the location is created
        /// and loses them when it is destroyed; when unassigned, both steps are skipped.
        /// </summary>
        [SerializeField] private TornadoPositionSync _tornadoPositionSync;
        /// <summary>
        /// Opt-in switch read by TryCombineStaticBatches; while false, instantiated locations keep
        /// their renderers uncombined.
        /// </summary>
        [SerializeField] private bool combineStaticBatchesAtRuntime = false;

        [Inject] public BagStorage BagStorage { get; set; }
        [Inject] public BuffStorage BuffStorage { get; set; }
        [Inject] public QuestStorage QuestStorage { get; set; }
        [Inject] public QuestNpcMarkerStorage QuestNpcMarkerStorage { get; set; }
        [Inject] public EquipmentStorage EquipmentStorage { get; set; }
        [Inject] public ActionBarStorage ActionBarStorage { get; set; }
        [Inject] public StatusStorage StatusStorage { get; set; }
        [Inject] public HeroStorage HeroStorage { get; set; }
        [Inject] public DataStorage.HeroProgress HeroProgress { get; set; }
        [Inject] public IHeroProfileService HeroProfileService { get; set; }
        [Inject] public NetworkManager NetworkManager { get; set; }
        [Inject] private WorldContent Content { get; set; }
        public override SceneType SceneType => SceneType.Game;

        /// <summary>
        /// Instance that spawn resolution, teleport lookups and the minimap read; replaced by
        /// ReplaceLocationInstance and set to null when torn down.
        /// </summary>
        private GameObject _currentLocationInstance;
        /// <summary>
        /// Inactive parent, created lazily on a dedicated server, under which prefabs are first
        /// instantiated before being moved under root_location and activated.
        /// </summary>
        private GameObject _serverLocationStagingRoot;
        /// <summary>
        /// Type of _currentLocationInstance. TryGetLocationTeleportPosition and
        /// EnsureServerLocationInstance compare against it so they reuse that instance instead of
        /// building a second copy.
        /// </summary>
        private LocationsType _currentLocationType = LocationsType.None;
        /// <summary>
        /// Dedicated-server cache with one instance per location type, so several locations can
        /// stay loaded at once. RemoveServerLocationInstanceReference drops entries whose instance
        /// is torn down.
        /// </summary>
        private readonly Dictionary<LocationsType, GameObject> _serverLocationInstances = new();
        /// <summary>
        /// Per-instance list of all child colliders, filled on the first spawn query and removed on
        /// teardown. Colliders added to an instance after its first query are not seen.
        /// </summary>
        private readonly Dictionary<GameObject, Collider[]> _locationColliders = new();
        /// <summary>
        /// Blocks overlapping EnterGameAsync runs. Its finally block resets the flag whatever the
        /// outcome.
        /// </summary>
        private bool _isEnteringGame;
        /// <summary>
        /// Cancelled when this component is destroyed. Every wait in this class uses it, and a
        /// cancellation caused by it is swallowed rather than treated as a failure.
        /// </summary>
        private System.Threading.CancellationToken _destroyCancellationToken;
        private const string ClientFlowLogPrefix = "[CLIENTFLOW]";
        /// <summary>
        /// Per-store limit in LoadStorageWithTimeout. A store that exceeds it is not retried, and
        /// the next store starts.
        /// </summary>
        private static readonly TimeSpan PlayerDataLoadTimeout = TimeSpan.FromSeconds(25);
        /// <summary>
        /// Limit for each of the two waits in WaitForLocalPlayerPresentationAsync, so presentation
        /// adds at most about 16 seconds before the loading popup closes.
        /// </summary>
        private static readonly TimeSpan PlayerPresentationTimeout = TimeSpan.FromSeconds(8);
        /// <summary>
        /// Height added above a found collider surface so the hero does not start exactly on the
        /// surface.
        /// </summary>
        private const float PlayerSurfaceOffset = 0.1f;
        /// <summary>
        /// The downward spawn ray starts this far above the higher of the requested and fallback
        /// heights. That start height is also the cap on which hits count.
        /// </summary>
        private const float SpawnSurfaceRaycastStartOffset = 1f;
        /// <summary>
        /// Length of both spawn rays. The upward ray starts this far below the query point.
        /// </summary>
        private const float SpawnSurfaceRaycastDistance = 2048f;

        protected override void Awake()
        {
            base.Awake();
            // Captured once here so async methods can pass it to waits and check it in finally
            // blocks after destruction.
            _destroyCancellationToken = this.GetCancellationTokenOnDestroy();
        }

        public override void OnNavigatedTo(NavigationArgs args)
        {
            Current = this;
            GameNavigationArgs gameNavigationArgs = args as GameNavigationArgs;
            // Only GameNavigationArgs with IsLoadGame set trigger a full entry. Any other args
            // type, or null, means a location-only load unless the fallback below applies.
            bool shouldLoadGame = gameNavigationArgs is { IsLoadGame: true };
            LogClientFlow($"stage=game_scene.navigated_to argsType={args?.GetType().Name ?? "null"} shouldLoadGame={shouldLoadGame} teleport={gameNavigationArgs?.TeleportType.ToString() ?? "null"}");

            // A server without a local client has no viewer, so the root UI raycaster and canvas
            // are turned off.
            if (IsDedicatedServerRuntime())
            {
                if (RootRaycaster != null)
                    RootRaycaster.enabled = false;

                if (RootCanvas != null)
                    RootCanvas.enabled = false;
            }

            Bootstraper.Instance.Run();

            // The shared scene camera stays off while in game; OnNavigatedFrom turns it back on.
            OnceOnScene.Camera.enabled = false;

            // A pure client that already has a current hero but arrived without load-game args is
            // treated as loading the game with no teleport. It still loads its stores and requests
            // a spawn.
            if (!shouldLoadGame
                && NetworkManager != null
                && !NetworkManager.isServer
                && HeroProgress.GetCurrent() != null)
            {
                LogClientFlow("stage=game_scene.args.fallback reason=missing_navigation_args");
                gameNavigationArgs = new GameNavigationArgs(true, TeleportType.None);
                shouldLoadGame = true;
            }

            if (shouldLoadGame)
            {
                // A second navigation during an entry that is still running does not start a
                // parallel load.
                if (_isEnteringGame)
                {
                    LogClientFlow("stage=game_scene.enter skipped reason=already_entering");
                    return;
                }

                LogClientFlow("stage=game_scene.enter scheduled");
                // Not awaited: OnNavigatedTo returns before data loading ends, and EnterGameAsync
                // closes the loading popup itself on failure.
                EnterGameAsync(gameNavigationArgs).Forget();
            }
            else
            {
                LogClientFlow("stage=game_scene.load_location scheduled reason=not_load_game");
                // Servers, and offline sessions without load-game args, only build the location
                // and spawn; the stores are not loaded.
                LoadLocation(gameNavigationArgs);
            }
        }

        /// <summary>
        /// Fixed order: make sure a current hero exists by loading HeroStorage if needed, then on a
        /// client wait for the network scene and sync heroes, then load all player data. If no hero
        /// exists after loading, it returns without spawning.
        /// </summary>
        private async UniTaskVoid EnterGameAsync(GameNavigationArgs gameNavigationArgs)
        {
            if (_isEnteringGame)
                return;

            _isEnteringGame = true;
            double startedAt = UnityEngine.Time.realtimeSinceStartupAsDouble;
            LogClientFlow($"stage=enter_game.begin teleport={gameNavigationArgs?.TeleportType.ToString() ?? "null"}");
            try
            {
                if (HeroProgress.GetCurrent() == null)
                {
                    LogClientFlow("stage=enter_game.hero_storage_load begin reason=no_current_hero");
                    double heroLoadStartedAt = Time.realtimeSinceStartupAsDouble;
                    await HeroStorage.Load();
                    LogLoadTiming("HeroStorage.Load", heroLoadStartedAt);
                    LogClientFlow($"stage=enter_game.hero_storage_load complete hasHero={HeroProgress.GetCurrent() != null}");
                }

                if (HeroProgress.GetCurrent() == null)
                {
                    LogClientFlow("stage=enter_game.abort reason=no_current_hero_after_load");
                    return;
                }

                // The readiness wait and profile sync results are only logged, so a failed wait or
                // sync does not stop entry.
                if (NetworkManager != null && !NetworkManager.isServer)
                {
                    LogClientFlow("stage=network_scene_ready.wait begin");
                    double networkSceneReadyStartedAt = Time.realtimeSinceStartupAsDouble;
                    bool networkSceneReady = await WaitForNetworkSceneReadyAsync();
                    LogLoadTiming("WaitForNetworkSceneReady", networkSceneReadyStartedAt);
                    LogClientFlow($"stage=network_scene_ready.wait complete result={networkSceneReady}");

                    LogClientFlow("stage=hero_profile.sync begin");
                    double heroProfileSyncStartedAt = Time.realtimeSinceStartupAsDouble;
                    bool syncSucceeded = await HeroProfileService.SyncLocalHeroesToServerAsync();
                    LogLoadTiming("SyncLocalHeroesToServer", heroProfileSyncStartedAt);
                    LogClientFlow($"stage=hero_profile.sync complete result={syncSucceeded} error={HeroProfileService.LastErrorMessage}");
                }

                // Cancellation from destruction is rethrown here and swallowed by the outer catch.
                // Any other failure closes the loading popup and then propagates.
                try
                {
                    LogClientFlow("stage=player_data.load_all begin");
                    await LoadAllPlayerData(gameNavigationArgs);
                    LogClientFlow("stage=player_data.load_all complete");
                }
                catch (OperationCanceledException) when (_destroyCancellationToken.IsCancellationRequested)
                {
                    throw;
                }
                catch (Exception exception)
                {
                    LogClientFlow($"stage=player_data.load_all failed error={exception.GetType().Name}");
                    NavigationService.CloseLoadingPopupIfOpen();
                    throw;
                }
            }
            catch (OperationCanceledException) when (_destroyCancellationToken.IsCancellationRequested)
            {
            }
            finally
            {
                // Reset before anything else so a later navigation can enter again after an
                // exception. Timing is recorded only if the component still exists.
                _isEnteringGame = false;
                if (!_destroyCancellationToken.IsCancellationRequested)
                {
                    LogClientFlow("stage=enter_game.end");
                    LogLoadTiming("EnterGame total", startedAt);
                }
            }
        }

        /// <summary>
        /// Polls IsNetworkSceneReady every Update for at most 2 real-time seconds.
        /// TimeoutWithoutException yields true on timeout, so the negation returns true only when
        /// readiness came in time. Destruction cancels the wait and throws.
        /// </summary>
        private async UniTask<bool> WaitForNetworkSceneReadyAsync()
        {
            bool completed = await UniTask.WaitUntil(
                    IsNetworkSceneReady,
                    PlayerLoopTiming.Update,
                    _destroyCancellationToken)
                .TimeoutWithoutException(TimeSpan.FromSeconds(2), DelayType.Realtime);

            return !completed;
        }

        /// <summary>
        /// Ready means all of these hold: this peer is a client, the active scene is valid and
        /// loaded, the network manager has an ID and a loaded scene state for it, and the local
        /// player ID is neither default nor the server's ID.
        /// </summary>
        private bool IsNetworkSceneReady()
        {
            if (NetworkManager == null || !NetworkManager.isClient)
                return false;

            if (!SceneManager.GetActiveScene().IsValid() || !SceneManager.GetActiveScene().isLoaded)
                return false;

            if (!NetworkManager.TryGetSceneID(SceneManager.GetActiveScene(), out var sceneID))
                return false;

            if (!NetworkManager.TryGetSceneState(sceneID, out var sceneState))
                return false;

            if (!sceneState.scene.IsValid() || !sceneState.scene.isLoaded)
                return false;

            var localPlayer = NetworkManager.localPlayer;
            return localPlayer != default && localPlayer != PlayerID.Server;
        }

        /// <summary>
        /// Stores load one after another. StatusStorage must finish before
        /// LoadInitialLocationAsync, which reads its saved location and position.
        /// OnLoadDataComplete fires only after the location is built and the spawn is done, and the
        /// popup closes only after presentation settles or times out.
        /// </summary>
        private async UniTask LoadAllPlayerData(GameNavigationArgs gameNavigationArgs)
        {
            double startedAt = Time.realtimeSinceStartupAsDouble;
            await LoadStorageWithTimeout("DataBag", BagStorage.Load(E.OnBagPlayerLoaded));
            await LoadStorageWithTimeout("DataBaff", BuffStorage.Load(E.OnBaffPlayerLoaded));
            await LoadStorageWithTimeout("DataQuest", QuestStorage.Load(E.OnQuestPlayerLoaded));
            await LoadStorageWithTimeout("DataQuestNpcMarker", QuestNpcMarkerStorage.Load());
            await LoadStorageWithTimeout("DataEquipment", EquipmentStorage.Load(E.OnEquipmentPlayerLoaded));
            await LoadStorageWithTimeout("DataActionBar", ActionBarStorage.Load(E.OnSkillPlayerLoaded));
            // On timeout or failure the status progress is reset to defaults so the location
            // lookup has a usable value. The other stores get no fallback.
            await LoadStorageWithTimeout("DataStatus", StatusStorage.Load(E.OnLoadPlayerStatus),
                () => StatusStorage.PlayerStatusProgress.InitializeDefault());

            await LoadInitialLocationAsync(gameNavigationArgs);
            E.OnLoadDataComplete();
            await WaitForLocalPlayerPresentationAsync();
            NavigationService.CloseLoadingPopupIfOpen();
            LogLoadTiming("LoadAllPlayerData total", startedAt);
        }

        /// <summary>
        /// Awaits one store load for at most PlayerDataLoadTimeout. A timeout, or any exception
        /// including cancellation, runs onTimeout and is then swallowed, so one stuck store never
        /// blocks the rest of the chain.
        /// </summary>
        private async UniTask LoadStorageWithTimeout(string storageName, UniTask<DateTime?> loadTask, Action onTimeout = null)
        {
            double startedAt = Time.realtimeSinceStartupAsDouble;
            try
            {
                // Item1 of the result tuple is the timeout flag; the loaded DateTime is not used.
                bool timedOut = (await loadTask.TimeoutWithoutException(PlayerDataLoadTimeout, DelayType.Realtime)).Item1;
                if (timedOut)
                    onTimeout?.Invoke();
            }
            catch (Exception)
            {
                onTimeout?.Invoke();
            }
            finally
            {
                LogLoadTiming($"Storage {storageName}", startedAt);
            }
        }

        /// <summary>
        /// Fire-and-forget entry used when no store loading is needed.
        /// </summary>
        private void LoadLocation(GameNavigationArgs gameNavigationArgs)
        {
            LoadInitialLocationAsync(gameNavigationArgs).Forget();
        }

        /// <summary>
        /// Picks the location, builds it, derives a spawn point and spawns the hero. A teleport in
        /// the args overrides the saved location. Example: saved GludinIsland with teleport None
        /// builds GludinIsland and spawns at the saved position offline, or at zero when networked.
        /// </summary>
        private async UniTask LoadInitialLocationAsync(GameNavigationArgs gameNavigationArgs)
        {
            double startedAt = Time.realtimeSinceStartupAsDouble;
            LogClientFlow($"stage=location.load begin teleport={gameNavigationArgs?.TeleportType.ToString() ?? "null"}");

            LocationsType initialLocation = StatusStorage.PlayerStatusProgress.currentLocation;
            if (gameNavigationArgs != null && gameNavigationArgs.TeleportType != TeleportType.None)
            {
                initialLocation = TeleportManager.GetCurrentLocationType(gameNavigationArgs.TeleportType);
            }

            // None falls back to TalkingIsland. Any other unlisted value throws, which during
            // EnterGameAsync closes the loading popup.
            LocationsType normalizedLocation = initialLocation switch
            {
                LocationsType.TalkingIsland => LocationsType.TalkingIsland,
                LocationsType.GludinIsland => LocationsType.GludinIsland,
                LocationsType.GludinDandeon => LocationsType.GludinDandeon,
                LocationsType.None => LocationsType.TalkingIsland,
                _ => throw new ArgumentOutOfRangeException()
            };

            GameObject prefab = GetLocationPrefab(normalizedLocation);
            _currentLocationInstance = ReplaceLocationInstance(prefab, normalizedLocation);
            // Without an instance the hero is not spawned and the saved location is not updated.
            if (_currentLocationInstance == null)
            {
                LogClientFlow("stage=location.load failed reason=null_location_instance");
                return;
            }

            _currentLocationType = normalizedLocation;
            StatusStorage.PlayerStatusProgress.currentLocation = normalizedLocation;
            // The minimap background is set only when a viewer exists. On a dedicated server the
            // instance is cached by type instead, for later EnsureServerLocationInstance lookups.
            if (!IsDedicatedServerRuntime())
                MinimapCamera.Instance?.SetTerrainBackground(normalizedLocation, _currentLocationInstance?.GetComponentInChildren<Terrain>(true));
            if (IsDedicatedServerRuntime())
                _serverLocationInstances[normalizedLocation] = _currentLocationInstance;

            Vector3 spawnPosition;
            // Teleport spawn: use the teleport point in the loaded instance (or
            // TeleportManager's), else the location's default point, else the saved position.
            if (gameNavigationArgs is { TeleportType: not TeleportType.None })
            {
                Transform fallbackTransform = GetTeleportTransformForLocationInstance(gameNavigationArgs.TeleportType);
                if (fallbackTransform == null)
                    fallbackTransform = GetFallbackTransformForLocation(_currentLocationInstance, normalizedLocation);

                spawnPosition = fallbackTransform != null
                    ? fallbackTransform.position
                    : StatusStorage.PlayerStatusProgress.CurrentPosition;
            }
            else
            {
                // Networked without a teleport: SpawnHero sends this zero unchanged in the network
                // request.
                if (NetworkManager != null)
                {
                    spawnPosition = Vector3.zero;
                }
                else
                {
                    // Offline with an invalid saved position: the location's default teleport
                    // point replaces it, and status is changed and saved at once so the corrected
                    // position persists.
                    if (!TerrainUtils.IsValidTerrainPosition(StatusStorage.PlayerStatusProgress.CurrentPosition))
                    {
                        Transform fallbackTransform = GetFallbackTransformForLocation(_currentLocationInstance, normalizedLocation);
                        if (fallbackTransform != null)
                        {
                            StatusStorage.PlayerStatusProgress.currentLocation = normalizedLocation;
                            StatusStorage.PlayerStatusProgress.CurrentPosition = fallbackTransform.position;
                            if (NetworkManager == null)
                            {
                                GameManager.I?.E?.OnChangePlayerStatus();
                                GameManager.I?.E?.OnSavePlayerStatus();
                            }
                        }
                    }

                    spawnPosition = StatusStorage.PlayerStatusProgress.CurrentPosition;
                }
            }

            // When a load-test bootstrap is requested, the hero is not spawned here; only
            // completion is recorded.
            if (ServerLoadTestClientBootstrap.IsRequested())
            {
                LogClientFlow("stage=spawn_hero.skipped reason=load_test_bootstrap_controls_initial_spawn");
                LogClientFlow(
                    $"stage=location.load complete location={StatusStorage.PlayerStatusProgress.currentLocation} spawn={spawnPosition}");
                LogLoadTiming("LoadLocation", startedAt);
                return;
            }

            // Teleport spawns keep the teleport point's height; other spawns get their height
            // resolved again in SpawnHero.
            TeleportType teleportTypeForSpawn = gameNavigationArgs?.TeleportType ?? TeleportType.None;
            await SpawnHero(
                spawnPosition,
                teleportTypeForSpawn,
                preserveSpawnPointHeight: teleportTypeForSpawn != TeleportType.None);
            LogClientFlow(
                $"stage=location.load complete location={StatusStorage.PlayerStatusProgress.currentLocation} spawn={spawnPosition}");
            LogLoadTiming("LoadLocation", startedAt);
        }

        /// <summary>
        /// Does nothing on a dedicated server. Networked clients wait up to 8 s for a hero
        /// controller and stop on timeout. The dungeon controller is then aimed again, because at
        /// instantiation the hero may not have existed, and the camera gets up to 8 s to settle.
        /// </summary>
        private async UniTask WaitForLocalPlayerPresentationAsync()
        {
            if (IsDedicatedServerRuntime())
                return;

            System.Threading.CancellationToken token = _destroyCancellationToken;
            if (NetworkManager != null)
            {
                bool timedOut = await UniTask.WaitUntil(
                        () => GameManager.I != null && GameManager.I.HeroController != null,
                        cancellationToken: token)
                    .TimeoutWithoutException(PlayerPresentationTimeout, DelayType.Realtime);
                if (timedOut)
                    return;
            }

            ConfigureDungeonPerformance(_currentLocationInstance);

            await Player.Camera.WowCamera.WaitUntilSettledOnTargetAsync(token)
                .TimeoutWithoutException(PlayerPresentationTimeout, DelayType.Realtime);
        }

        /// <summary>
        /// Swaps to another location synchronously and moves the hero. With a teleport, a hero with
        /// karma above zero is refused before anything changes. Example: karma 3 with any teleport
        /// returns at once, while a teleport of None ignores karma.
        /// </summary>
        public void ChangeLocation(LocationsType newLocation, TeleportType teleportType = TeleportType.None)
        {
            if (teleportType != TeleportType.None)
            {
                var karma = GameManager.I?.PlayerStatus?.HeroIdentity?.Karma ?? 0;
                if (karma > 0)
                    return;
            }

            // Unlike the initial load, a null instance here still updates the stored location
            // type.
            GameObject prefab = GetLocationPrefab(newLocation);
            _currentLocationInstance = ReplaceLocationInstance(prefab, newLocation);

            _currentLocationType = newLocation;
            StatusStorage.PlayerStatusProgress.currentLocation = newLocation;

            if (!IsDedicatedServerRuntime())
                MinimapCamera.Instance?.SetTerrainBackground(newLocation, _currentLocationInstance != null ? _currentLocationInstance.GetComponentInChildren<Terrain>(true) : null);
            if (IsDedicatedServerRuntime() && _currentLocationInstance != null)
                _serverLocationInstances[newLocation] = _currentLocationInstance;

            Vector3 spawnPosition;

            if (teleportType != TeleportType.None)
            {
                // Способ 1: Позиция от телепорта (приоритет)
                Transform teleportTransform = GetTeleportTransformForLocationInstance(teleportType);
                spawnPosition = teleportTransform != null
                    ? teleportTransform.position
                    : StatusStorage.PlayerStatusProgress.CurrentPosition;
            }
            else
            {
                // Способ 2: Позиция из game object или сохранения
                spawnPosition = StatusStorage.PlayerStatusProgress.CurrentPosition;
                // The height is resolved against the new instance: zero becomes the default point,
                // otherwise a collider surface, otherwise terrain.
                spawnPosition = ResolveSpawnPositionForLocationInstance(_currentLocationInstance, newLocation, spawnPosition);
            }

            // Offline the existing hero is moved directly. When networked, a spawn request is sent
            // with the computed height kept.
            if (NetworkManager == null)
            {
                var hero = GameManager.I.HeroController;
                if (hero != null)
                {
                    hero.transform.position = spawnPosition;
                }
                else
                {
                    UnityEngine.Debug.LogError($"Герой не найден! SpawnPointHero должен был создать его при загрузке сцены.");
                }
            }
            else
            {
                SpawnHero(spawnPosition, teleportType, preserveSpawnPointHeight: true).Forget();
            }

            // Position and location are saved even when no hero was found to move.
            StatusStorage.PlayerStatusProgress.CurrentPosition = spawnPosition;
            StatusStorage.PlayerStatusProgress.currentLocation = newLocation;
            GameManager.I?.E?.OnChangePlayerStatus();
            GameManager.I?.E?.OnSavePlayerStatus();
        }

        /// <summary>
        /// Moves the hero to a TeleportManager point inside the current location, after the same
        /// karma check as ChangeLocation. It also calls SpawnHero with the height kept and saves
        /// the position.
        /// </summary>
        public void TeleportWithinCurrentLocation(TeleportType teleportType)
        {
            if (teleportType == TeleportType.None)
                return;

            var karma = GameManager.I?.PlayerStatus?.HeroIdentity?.Karma ?? 0;
            if (karma > 0)
                return;

            Vector3 spawnPosition = TeleportManager.TeleportPosition(teleportType).position;
            var hero = GameManager.I != null ? GameManager.I.HeroController : null;
            hero?.TeleportPlayer(spawnPosition);
            StatusStorage.PlayerStatusProgress.CurrentPosition = spawnPosition;
            SpawnHero(spawnPosition, teleportType, preserveSpawnPointHeight: true).Forget();
        }

        /// <summary>
        /// Gives a spawn position for a location. On a dedicated server it makes sure an instance
        /// for that type exists without disturbing the others. Elsewhere it swaps the current
        /// instance if the type differs. One frame passes at LastPostLateUpdate before resolving.
        /// With no instance, the requested position comes back unchanged.
        /// </summary>
        public async UniTask<Vector3> PrepareServerSpawnPositionAsync(LocationsType locationType, Vector3 requestedPosition)
        {
            LocationsType normalizedLocation = locationType == LocationsType.None
                ? LocationsType.TalkingIsland
                : locationType;

            if (IsDedicatedServerRuntime())
            {
                GameObject locationInstance = EnsureServerLocationInstance(normalizedLocation);
                if (locationInstance == null)
                    return requestedPosition;

                await UniTask.Yield(PlayerLoopTiming.LastPostLateUpdate, _destroyCancellationToken);
                return ResolveSpawnPositionForLocationInstance(locationInstance, normalizedLocation, requestedPosition);
            }

            if (StatusStorage.PlayerStatusProgress.currentLocation != normalizedLocation
                || _currentLocationInstance == null)
            {
                StatusStorage.PlayerStatusProgress.currentLocation = normalizedLocation;
                _currentLocationInstance = ReplaceLocationInstance(GetLocationPrefab(normalizedLocation), normalizedLocation);
                _currentLocationType = normalizedLocation;

                if (_currentLocationInstance == null)
                    return requestedPosition;
            }

            await UniTask.Yield(PlayerLoopTiming.LastPostLateUpdate, _destroyCancellationToken);
            return ResolveSpawnPositionForLocationInstance(_currentLocationInstance, normalizedLocation, requestedPosition);
        }

        /// <summary>
        /// Finds a teleport's world position in the instance of its own location. A teleport type
        /// TeleportManager cannot map raises ArgumentOutOfRangeException and yields false. It
        /// reuses the current instance when the type matches; otherwise
        /// EnsureServerLocationInstance returns a cached instance or builds one.
        /// </summary>
        public bool TryGetLocationTeleportPosition(TeleportType teleportType, out Vector3 position)
        {
            position = Vector3.zero;
            LocationsType locationType;
            try
            {
                locationType = TeleportManager.GetCurrentLocationType(teleportType);
            }
            catch (ArgumentOutOfRangeException)
            {
                return false;
            }

            GameObject locationInstance = _currentLocationType == locationType && _currentLocationInstance != null
                ? _currentLocationInstance
                : EnsureServerLocationInstance(locationType);
            Transform teleportTransform = locationInstance?
                .GetComponentInChildren<Assets.Script.Environment.EnviromentManager>(true)?
                .TeleportPosition(teleportType);
            if (teleportTransform == null)
                return false;

            position = teleportTransform.position;
            return true;
        }

        /// <summary>
        /// A missing prefab returns null before anything is destroyed. Otherwise the old instance
        /// is torn down first; with root_location set, that means all of its children.
        /// </summary>
        private GameObject ReplaceLocationInstance(GameObject locationPrefab, LocationsType locationType)
        {
            double startedAt = UnityEngine.Time.realtimeSinceStartupAsDouble;
            if (locationPrefab == null)
                return null;

            DestroyCurrentLocationInstance();

            bool isDedicatedServer = IsDedicatedServerRuntime();
            GameObject instance = isDedicatedServer
                ? InstantiateDedicatedServerLocation(locationPrefab)
                : root_location != null
                    ? UnityProxy.Instantiate(locationPrefab, root_location.transform)
                    : UnityProxy.Instantiate(locationPrefab);

            // Client-only steps: force the instance active, optionally combine static meshes and
            // aim the dungeon controller at the hero. Damage zones and world movers are set up on
            // both sides.
            if (!isDedicatedServer)
            {
                if (instance != null && !instance.activeSelf)
                    instance.SetActive(true);

                TryCombineStaticBatches(instance);
                ConfigureDungeonPerformance(instance);
            }

            ConfigureEnvironmentDamageZones(instance, locationType);
            ConfigureTornadoPositionSync(instance, locationType);

            LogLoadTiming($"ReplaceLocationInstance {locationPrefab.name}", startedAt);

            return instance;
        }

        /// <summary>
        /// Gives the first DungeonPerformanceController under the instance the hero's transform, or
        /// null while no hero exists.
        /// </summary>
        private static void ConfigureDungeonPerformance(GameObject locationInstance)
        {
            if (locationInstance == null)
                return;

            DungeonPerformanceController performanceController = locationInstance.GetComponentInChildren<DungeonPerformanceController>(true);
            var hero = GameManager.I != null ? GameManager.I.HeroController : null;
            performanceController?.SetTarget(hero != null ? hero.transform : null);
        }
        
        /// <summary>
        /// True only for a server without a local client; a host (server plus client) and offline
        /// play both give false.
        /// </summary>
        private bool IsDedicatedServerRuntime()
        {
            return NetworkManager != null
                   && NetworkManager.isServer
                   && !NetworkManager.isClient;
        }

        /// <summary>
        /// Returns the cached server instance, else adopts the current instance if its type
        /// matches, else builds and configures a new one without destroying anything. Example: with
        /// TalkingIsland current, an empty cache and a request for GludinIsland, a GludinIsland
        /// instance is added beside it.
        /// </summary>
        private GameObject EnsureServerLocationInstance(LocationsType locationType)
        {
            // A destroyed cached object compares equal to null under Unity's overloaded equality,
            // so it falls through to adoption or recreation.
            if (_serverLocationInstances.TryGetValue(locationType, out var existingInstance)
                && existingInstance != null)
            {
                return existingInstance;
            }

            if (_currentLocationInstance != null && _currentLocationType == locationType)
            {
                _serverLocationInstances[locationType] = _currentLocationInstance;
                return _currentLocationInstance;
            }

            GameObject prefab = GetLocationPrefab(locationType);
            if (prefab == null)
                return null;

            GameObject instance = InstantiateDedicatedServerLocation(prefab);
            ConfigureEnvironmentDamageZones(instance, locationType);
            ConfigureTornadoPositionSync(instance, locationType);
            _serverLocationInstances[locationType] = instance;
            return instance;
        }

        /// <summary>
        /// Tells every PlayerSlowlyDie and PlayerTouchDamage in the instance, inactive ones
        /// included, which location they belong to; skipped for None.
        /// </summary>
        private static void ConfigureEnvironmentDamageZones(GameObject locationInstance, LocationsType locationType)
        {
            if (locationInstance == null || locationType == LocationsType.None)
                return;

            foreach (PlayerSlowlyDie playerSlowlyDie in locationInstance.GetComponentsInChildren<PlayerSlowlyDie>(true))
                playerSlowlyDie.SetLocationType(locationType);

            foreach (PlayerTouchDamage playerTouchDamage in locationInstance.GetComponentsInChildren<PlayerTouchDamage>(true))
                playerTouchDamage.SetLocationType(locationType);
        }

        /// <summary>
        /// Each mover is registered with its location and its index in hierarchy order. The index
        /// therefore depends on the prefab's child order staying the same.
        /// </summary>
        private void ConfigureTornadoPositionSync(GameObject locationInstance, LocationsType locationType)
        {
            if (locationInstance == null || _tornadoPositionSync == null)
                return;

            Assets.Script.Environment.ServerAuthoritativeWorldMover[] movers =
                locationInstance.GetComponentsInChildren<Assets.Script.Environment.ServerAuthoritativeWorldMover>(true);
            for (var i = 0; i < movers.Length; i++)
                _tornadoPositionSync.Register(movers[i], locationType, i);
        }

        /// <summary>
        /// Counterpart of the registration, run before the instance is destroyed.
        /// </summary>
        private void UnregisterTornadoPositionSync(GameObject locationInstance)
        {
            if (locationInstance == null || _tornadoPositionSync == null)
                return;

            Assets.Script.Environment.ServerAuthoritativeWorldMover[] movers =
                locationInstance.GetComponentsInChildren<Assets.Script.Environment.ServerAuthoritativeWorldMover>(true);
            for (var i = 0; i < movers.Length; i++)
                _tornadoPositionSync.Unregister(movers[i]);
        }

        /// <summary>
        /// Instantiates under the inactive staging root, then reparents to root_location (or the
        /// scene root) keeping local transform values, then activates the instance.
        /// </summary>
        private GameObject InstantiateDedicatedServerLocation(GameObject locationPrefab)
        {
            if (locationPrefab == null)
                return null;

            if (_serverLocationStagingRoot == null)
            {
                _serverLocationStagingRoot = new GameObject("[ServerLocationStaging]");
                _serverLocationStagingRoot.SetActive(false);
            }

            GameObject instance = UnityProxy.Instantiate(locationPrefab, _serverLocationStagingRoot.transform);
            instance.transform.SetParent(root_location != null ? root_location.transform : null, false);
            if (!instance.activeSelf)
                instance.SetActive(true);

            return instance;
        }

        /// <summary>
        /// Order: collider surface in the target column, else the fallback point when the request
        /// is zero, else terrain alignment. Zero means use the location's default teleport point.
        /// Example: request (10,0,20) and fallback at y 5 put the ray start at y 6; the highest hit
        /// at or below 6, plus 0.1, wins.
        /// </summary>
        private Vector3 ResolveSpawnPositionForLocationInstance(
            GameObject locationInstance,
            LocationsType locationType,
            Vector3 requestedPosition)
        {
            if (locationInstance == null)
                return requestedPosition;

            Transform fallbackTransform = GetFallbackTransformForLocation(locationInstance, locationType);
            Vector3 fallbackPosition = fallbackTransform != null
                ? fallbackTransform.position
                : requestedPosition;

            Vector3 targetPosition = requestedPosition == Vector3.zero ? fallbackPosition : requestedPosition;
            float maxSurfaceY = Mathf.Max(targetPosition.y, fallbackPosition.y) + SpawnSurfaceRaycastStartOffset;
            if (TryGetLocationColliderSurfacePosition(locationInstance, targetPosition, maxSurfaceY, out var colliderSpawnPosition))
                return colliderSpawnPosition;

            Terrain[] terrainsInLocation = locationInstance.GetComponentsInChildren<Terrain>(true);
            if (requestedPosition == Vector3.zero)
                return fallbackPosition;

            return FixPositionOnTerrains(requestedPosition, fallbackPosition, terrainsInLocation);
        }

        /// <summary>
        /// For each enabled, active, non-trigger collider whose XZ bounds cover the point, casts
        /// down from maxSurfaceY and up from 2048 below. The upward ray is one unit longer, so it
        /// ends 1 above the point. It keeps the highest hit from either ray that is not above
        /// maxSurfaceY.
        /// </summary>
        private bool TryGetLocationColliderSurfacePosition(
            GameObject locationInstance,
            Vector3 position,
            float maxSurfaceY,
            out Vector3 surfacePosition)
        {
            float highestSurfaceY = float.MinValue;
            Collider[] colliders = GetLocationColliders(locationInstance);
            var downRay = new Ray(
                new Vector3(position.x, maxSurfaceY, position.z),
                Vector3.down);
            var upRay = new Ray(
                position - Vector3.up * SpawnSurfaceRaycastDistance,
                Vector3.up);

            for (var i = 0; i < colliders.Length; i++)
            {
                Collider collider = colliders[i];
                if (collider == null
                    || !collider.enabled
                    || !collider.gameObject.activeInHierarchy
                    || collider.isTrigger
                    || !ColliderBoundsContainVerticalRay(collider.bounds, position))
                {
                    continue;
                }

                if (collider.Raycast(downRay, out RaycastHit downHit, SpawnSurfaceRaycastDistance))
                    TryUseLocationSurface(downHit, maxSurfaceY, ref highestSurfaceY);

                if (collider.Raycast(upRay, out RaycastHit upHit, SpawnSurfaceRaycastDistance + 1f))
                    TryUseLocationSurface(upHit, maxSurfaceY, ref highestSurfaceY);
            }

            // The sentinel survives only when no hit qualified.
            if (highestSurfaceY == float.MinValue)
            {
                surfacePosition = default;
                return false;
            }

            surfacePosition = new Vector3(position.x, highestSurfaceY + PlayerSurfaceOffset, position.z);
            return true;
        }

        private Collider[] GetLocationColliders(GameObject locationInstance)
        {
            if (_locationColliders.TryGetValue(locationInstance, out Collider[] cachedColliders) && cachedColliders != null)
                return cachedColliders;

            Collider[] colliders = locationInstance.GetComponentsInChildren<Collider>(true);
            _locationColliders[locationInstance] = colliders;
            return colliders;
        }

        /// <summary>
        /// Only X and Z are tested; the vertical range is left to the rays.
        /// </summary>
        private static bool ColliderBoundsContainVerticalRay(Bounds bounds, Vector3 position)
        {
            return position.x >= bounds.min.x
                && position.x <= bounds.max.x
                && position.z >= bounds.min.z
                && position.z <= bounds.max.z;
        }

        /// <summary>
        /// Keeps only the highest hit under the cap; a hit at the same height does not replace it.
        /// </summary>
        private static void TryUseLocationSurface(RaycastHit hit, float maxSurfaceY, ref float highestSurfaceY)
        {
            if (hit.point.y > maxSurfaceY || hit.point.y <= highestSurfaceY)
                return;

            highestSurfaceY = hit.point.y;
        }

        /// <summary>
        /// Default teleport point of the location from its EnviromentManager. It is null when the
        /// instance or the manager is missing; there is no global fallback here.
        /// </summary>
        private static Transform GetFallbackTransformForLocation(
            GameObject locationInstance,
            LocationsType locationType)
        {
            var enviroment = locationInstance != null
                ? locationInstance.GetComponentInChildren<Assets.Script.Environment.EnviromentManager>(true)
                : null;

            return enviroment != null
                ? enviroment.TeleportPosition(GetDefaultTeleportType(locationType))
                : null;
        }

        /// <summary>
        /// Teleport point inside the current instance, or TeleportManager's global point when the
        /// instance has no EnviromentManager.
        /// </summary>
        private Transform GetTeleportTransformForLocationInstance(TeleportType teleportType)
        {
            var enviroment = _currentLocationInstance != null
                ? _currentLocationInstance.GetComponentInChildren<Assets.Script.Environment.EnviromentManager>(true)
                : null;

            return enviroment != null
                ? enviroment.TeleportPosition(teleportType)
                : TeleportManager.TeleportPosition(teleportType);
        }

        /// <summary>
        /// Unlisted types, None included, fall back to the TalkingIsland village point.
        /// </summary>
        private static TeleportType GetDefaultTeleportType(LocationsType locationType)
        {
            return locationType switch
            {
                LocationsType.TalkingIsland => TeleportType.TalkingIslandVillage,
                LocationsType.GludinIsland => TeleportType.GludinIslandSeaPort,
                LocationsType.GludinDandeon => TeleportType.GludinDandeonLocation,
                _ => TeleportType.TalkingIslandVillage
            };
        }

        /// <summary>
        /// Snaps to terrain only when the height differs by more than maxHeightDiff. Example: a
        /// request at y 12 over terrain at 10 gives 10.1; the gap of 1.9 is within 2, so y 12
        /// stays, while y 15 would become 10.1. If no terrain covers the request, the fallback is
        /// aligned or returned as it is.
        /// </summary>
        private static Vector3 FixPositionOnTerrains(Vector3 position, Vector3 fallbackPosition, Terrain[] terrains, float maxHeightDiff = 2f)
        {
            if (TryAlignToTerrains(position, terrains, out Vector3 alignedPosition))
            {
                if (Mathf.Abs(position.y - alignedPosition.y) > maxHeightDiff)
                    return alignedPosition;
                return position;
            }

            if (TryAlignToTerrains(fallbackPosition, terrains, out alignedPosition))
                return alignedPosition;

            return fallbackPosition;
        }

        /// <summary>
        /// The first terrain whose XZ rectangle contains the point wins. SampleHeight is relative
        /// to the terrain, so the terrain's world y is added.
        /// </summary>
        private static bool TryAlignToTerrains(Vector3 position, Terrain[] terrains, out Vector3 alignedPosition, float yOffset = 0.1f)
        {
            if (terrains != null)
            {
                for (var i = 0; i < terrains.Length; i++)
                {
                    Terrain terrain = terrains[i];
                    if (terrain == null || terrain.terrainData == null)
                        continue;

                    Vector3 terrainPosition = terrain.GetPosition();
                    Vector3 terrainSize = terrain.terrainData.size;

                    bool inX = position.x >= terrainPosition.x &&
                               position.x <= terrainPosition.x + terrainSize.x;
                    bool inZ = position.z >= terrainPosition.z &&
                               position.z <= terrainPosition.z + terrainSize.z;

                    if (!inX || !inZ)
                        continue;

                    float terrainHeight = terrain.SampleHeight(position) + terrainPosition.y;
                    alignedPosition = new Vector3(position.x, terrainHeight + yOffset, position.z);
                    return true;
                }
            }

            alignedPosition = position;
            return false;
        }

        /// <summary>
        /// With a root, every child is torn down, server-cached instances included; without a root,
        /// only the tracked instance is. Each teardown unregisters movers, drops cached colliders
        /// and cache entries, and despawns network objects before destroying the object.
        /// </summary>
        private void DestroyCurrentLocationInstance()
        {
            if (root_location != null)
            {
                for (var i = root_location.transform.childCount - 1; i >= 0; i--)
                {
                    GameObject child = root_location.transform.GetChild(i).gameObject;
                    UnregisterTornadoPositionSync(child);
                    _locationColliders.Remove(child);
                    RemoveServerLocationInstanceReference(child);
                    DespawnNetworkChildrenIfServer(child);
                    UnityProxy.Destroy(child);
                }

                _currentLocationInstance = null;
                return;
            }

            if (_currentLocationInstance != null)
            {
                UnregisterTornadoPositionSync(_currentLocationInstance);
                _locationColliders.Remove(_currentLocationInstance);
                RemoveServerLocationInstanceReference(_currentLocationInstance);
                DespawnNetworkChildrenIfServer(_currentLocationInstance);
                UnityProxy.Destroy(_currentLocationInstance);
                _currentLocationInstance = null;
            }
        }

        /// <summary>
        /// Keys are collected first because a Dictionary cannot be changed while it is enumerated;
        /// several keys may point at the same instance.
        /// </summary>
        private void RemoveServerLocationInstanceReference(GameObject instance)
        {
            if (instance == null || _serverLocationInstances.Count == 0)
                return;

            var keysToRemove = new List<LocationsType>();
            foreach (KeyValuePair<LocationsType, GameObject> serverInstance in _serverLocationInstances)
            {
                if (serverInstance.Value == instance)
                    keysToRemove.Add(serverInstance.Key);
            }

            for (var i = 0; i < keysToRemove.Count; i++)
                _serverLocationInstances.Remove(keysToRemove[i]);
        }

        /// <summary>
        /// Runs on a server only. Despawns only top-level spawned identities: an identity with
        /// another NetworkIdentity higher in its parent chain is skipped, so each nested tree gets
        /// one despawn call.
        /// </summary>
        private void DespawnNetworkChildrenIfServer(GameObject root)
        {
            if (root == null || NetworkManager == null || !NetworkManager.isServer)
                return;

            var networkIdentities = root.GetComponentsInChildren<NetworkIdentity>(true);
            for (var i = 0; i < networkIdentities.Length; i++)
            {
                var identity = networkIdentities[i];
                if (identity == null || !identity.isSpawned)
                    continue;

                var parent = identity.transform.parent;
                if (parent != null && parent.GetComponentInParent<NetworkIdentity>() != null)
                    continue;

                identity.Despawn();
            }
        }

        /// <summary>
        /// A WorldContent entry wins. Serialized prefabs are the fallback, with None mapped to
        /// TalkingIsland and any other type throwing.
        /// </summary>
        private GameObject GetLocationPrefab(LocationsType locationType)
        {
            if (Content != null && Content.TryGetLocation(locationType, out GameObject location))
                return location;

            return locationType switch
            {
                LocationsType.TalkingIsland => talking_island,
                LocationsType.GludinIsland => gludin_island,
                LocationsType.GludinDandeon => gludin_dandeon,
                LocationsType.None => talking_island,
                _ => throw new ArgumentOutOfRangeException(nameof(locationType), locationType, null)
            };
        }

        /// <summary>
        /// Combines enabled, static MeshRenderer objects under the instance, with the instance as
        /// batch root. Skipped when the option is off, when there is no graphics device, or when
        /// nothing qualifies.
        /// </summary>
        private void TryCombineStaticBatches(GameObject locationInstance)
        {
            double startedAt = UnityEngine.Time.realtimeSinceStartupAsDouble;
            if (!combineStaticBatchesAtRuntime || locationInstance == null)
                return;

            if (SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null)
            {
                return;
            }

            MeshFilter[] meshFilters = locationInstance.GetComponentsInChildren<MeshFilter>(true);
            if (meshFilters == null || meshFilters.Length == 0)
                return;

            var candidates = new List<GameObject>(meshFilters.Length);
            for (var i = 0; i < meshFilters.Length; i++)
            {
                MeshFilter meshFilter = meshFilters[i];
                if (meshFilter == null)
                    continue;

                GameObject objectToCheck = meshFilter.gameObject;
                if (!objectToCheck.isStatic)
                    continue;

                MeshRenderer renderer = objectToCheck.GetComponent<MeshRenderer>();
                if (renderer == null || !renderer.enabled)
                    continue;

                candidates.Add(objectToCheck);
            }

            if (candidates.Count == 0)
                return;

            try
            {
                StaticBatchingUtility.Combine(candidates.ToArray(), locationInstance);
                LogLoadTiming($"StaticBatching {locationInstance.name} candidates={candidates.Count}", startedAt);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Turns the scene camera back on and removes the back-button handler; the removal runs
        /// only when the delegate is non-null.
        /// </summary>
        public override void OnNavigatedFrom()
        {
            OnceOnScene.Camera.enabled = true;
            if (BackButtonManager.Instance.BackButtonAction != null)
            {
                BackButtonManager.Instance.BackButtonAction -= BackButtonActions;
            }
        }

        /// <summary>
        /// Clears the server cache and type and destroys the staging root, and releases Current
        /// only if it still points here.
        /// </summary>
        private void OnDestroy()
        {
            _serverLocationInstances.Clear();
            _currentLocationType = LocationsType.None;
            if (_serverLocationStagingRoot != null)
                UnityProxy.Destroy(_serverLocationStagingRoot);

            if (Current == this)
                Current = null;
        }

        /// <summary>
        /// Networked clients leave through ExitClientToLobby with the player's status; servers and
        /// offline play navigate to the lobby directly.
        /// </summary>
        protected override void BackButtonActions()
        {
            if (NetworkManager != null && !NetworkManager.isServer)
            {
                NavigationService.ExitClientToLobby(GameManager.I?.PlayerStatus);
                return;
            }

            NavigationService.Navigate(new LobbyNavigationAgrs());
        }

        protected override void InitUIHandlers()
        {
        }

        /// <summary>
        /// Returns early without a current hero. The height is resolved again unless preserved,
        /// except that a networked non-teleport spawn at zero passes through unchanged. Offline,
        /// the scene's SpawnPointHero creates the hero; a dedicated server does nothing; a client
        /// sends a network spawn request.
        /// </summary>
        private async UniTask SpawnHero(
            Vector3 spawnPosition,
            TeleportType teleportType = TeleportType.None,
            bool preserveSpawnPointHeight = false)
        {
            double startedAt = UnityEngine.Time.realtimeSinceStartupAsDouble;
            LogClientFlow($"stage=spawn_hero.begin requestedPosition={spawnPosition} teleport={teleportType}");
            if (HeroProgress.GetCurrent() == null)
            {
                LogClientFlow("stage=spawn_hero.skipped reason=no_current_hero");
                return;
            }

            if (NetworkManager == null
                || teleportType != TeleportType.None
                || spawnPosition != Vector3.zero)
            {
                if (!preserveSpawnPointHeight)
                {
                    double resolveStartedAt = UnityEngine.Time.realtimeSinceStartupAsDouble;
                    // With an instance, colliders and terrains decide at once. Without one,
                    // ResolveSpawnPositionAsync polls over several frames for the scene data.
                    spawnPosition = _currentLocationInstance != null
                        ? ResolveSpawnPositionForLocationInstance(
                            _currentLocationInstance,
                            StatusStorage.PlayerStatusProgress.currentLocation,
                            spawnPosition)
                        : await ResolveSpawnPositionAsync(spawnPosition);
                    LogLoadTiming("ResolveSpawnPosition", resolveStartedAt);

                    StatusStorage.PlayerStatusProgress.CurrentPosition = spawnPosition;
                }
            }

            if (NetworkManager == null)
            {
                LogClientFlow($"stage=spawn_hero.local begin resolvedPosition={spawnPosition}");
                Assets.Script.Environment.EnviromentManager.Instance.SpawnPointHero.Init(spawnPosition);
                LogLoadTiming("SpawnHero local", startedAt);
                LogClientFlow("stage=spawn_hero.local complete");
                return;
            }

            if (NetworkManager.isServer && !NetworkManager.isClient)
            {
                LogClientFlow("stage=spawn_hero.skipped reason=dedicated_server");
                return;
            }

            LogClientFlow($"stage=spawn_hero.network_request begin resolvedPosition={spawnPosition}");
            // Only teleport spawns send the current location; other spawns send None.
            LocationsType hubLocation = teleportType == TeleportType.None
                ? LocationsType.None
                : StatusStorage.PlayerStatusProgress.currentLocation;
            await HeroSpawnNetwork.RequestCurrentHeroSpawnAsync(
                NetworkManager,
                HeroProgress,
                spawnPosition,
                hubLocation,
                teleportType,
                cancellationToken: _destroyCancellationToken);
            LogLoadTiming("SpawnHero network request", startedAt);
            LogClientFlow("stage=spawn_hero.network_request complete");
        }

        private static void LogLoadTiming(string stepName, double startedAt)
        {
            double duration = UnityEngine.Time.realtimeSinceStartupAsDouble - startedAt;
        }

        /// <summary>
        /// Waits up to 60 frames for a default teleport point, trying the instance first and then
        /// TeleportManager, and uses it in place of a zero position. If the position is already
        /// valid terrain it returns. Otherwise it waits up to 60 more frames for active terrains
        /// and a fix that passes the 5f check; after that the last fix is returned unchecked.
        /// </summary>
        private async UniTask<Vector3> ResolveSpawnPositionAsync(Vector3 spawnPosition)
        {
            Transform fallbackTransform = null;
            for (var attempt = 0; attempt < 60; attempt++)
            {
                fallbackTransform = GetFallbackTransformForLocation(_currentLocationInstance, StatusStorage.PlayerStatusProgress.currentLocation);
                if (fallbackTransform == null)
                    fallbackTransform = TeleportManager.IsValidLocation(StatusStorage.PlayerStatusProgress.currentLocation);

                if (fallbackTransform != null)
                    break;

                await UniTask.Yield(PlayerLoopTiming.LastPostLateUpdate, _destroyCancellationToken);
            }

            Vector3 fallbackPosition = fallbackTransform != null
                ? fallbackTransform.position
                : spawnPosition;
            if (spawnPosition == Vector3.zero)
                spawnPosition = fallbackPosition;

            if (TerrainUtils.IsValidTerrainPosition(spawnPosition))
                return spawnPosition;

            for (var attempt = 0; attempt < 60; attempt++)
            {
                if (Terrain.activeTerrains.Length > 0)
                {
                    Vector3 fixedPosition = TerrainUtils.FixPlayerPosition(spawnPosition, fallbackPosition);
                    if (TerrainUtils.IsValidTerrainPosition(fixedPosition, 5f))
                        return fixedPosition;
                }

                await UniTask.Yield(PlayerLoopTiming.LastPostLateUpdate, _destroyCancellationToken);
            }

            return TerrainUtils.FixPlayerPosition(spawnPosition, fallbackPosition);
        }

        private void LogClientFlow(string message)
        {
        }
    }
}
