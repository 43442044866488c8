/*
 * Boots the app and takes one of three paths: a load-test client, a dedicated server (batch mode
 * outside the editor), or the normal interactive client. Every path first awaits
 * InitializeScopeAsync, which loads world content, builds the dependency scope and injects this
 * object. Each path stops unless that method set _scopeReady. The client path initializes the
 * platform services, then hands control to LegalManager; consent starts AfterGdprAccepted, which
 * runs the updater check and authentication and opens the lobby. On success each path ends by
 * destroying this object.
 */
using Assets.Script;
using Assets.Script.RemoteConfig;
using Assets.Script.Navigation.Scenes.Lobby;
using Assets.Script.Server;
using Client.Store;
using Client.VContainer;
using Cysharp.Threading.Tasks;
using Sound;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Game.Content;
using Data;
using NorroVel.Analytics;
using NorroVel.Crashlytics;
using NorroVel.DataManager;
using NorroVel.Legal;
using NorroVel.Localizations;
using NorroVel.Notifications;
using NorroVel.RemoteConfig;
using NorroVel.Session;
using NorroVel.Store;
using NorroVel.Tools;
using NorroVel.Vibration;
using NorroVel.Versions;
using NorroVel.Windows;
using NorroVel.Wrappers.StatusBar;
using LunarConsolePlugin;
using PurrNet;
using PurrNet.Packets;
using PurrNet.Transports;
using Server;
using Server.LoadTesting;
using Server.Persistence;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using VContainer;
using SoundClip = AudioKeys.SoundClip;

public class InitializeInstaller : MonoHelper
{
    private const string DedicatedServerSceneName = "GameScene";
    private const int DedicatedServerTargetFrameRate = 20;
    private const int ClientTargetFrameRate = 60;
    private const string PURRNET_TICK_RATE_ENV = "WOH_PURRNET_TICK_RATE";
    /// <summary>
    /// Inclusive bounds for a tick rate read from the environment; a parsed value outside 1..128
    /// fails validation.
    /// </summary>
    private const int MIN_PURRNET_TICK_RATE = 1;
    private const int MAX_PURRNET_TICK_RATE = 128;
    [Inject] public Navigation.NavigationService NavigationService { set; get; }
    [Inject] public NetworkManager NetworkManager { set; get; }
    public InternetReachabilityController InternetReachabilityController;
    [SerializeField]
    private ClientLifetimeScope _scopePrefab;
    [SerializeField]
    private string _worldContentUrl;
    [SerializeField]
    private GDPRWindow _gdprWindow;
    [SerializeField]
    private WindowsConfig _windowsConfig;
    [SerializeField]
    private LoadingAssetsWindow _loadingAssetsWindow;
    private Authentication.AuthenticationPopupPresenter _authenticationPopupPresenter;
    [Inject] private ServerPlayerManager ServerPlayerManager { get; set; }
    private LoadingAssetsWindow _worldContentWindow;
    /// <summary>
    /// Set only after the scope is fully built and injected. Callers check it to decide whether to
    /// continue, and the finally block in InitializeScopeAsync uses it to decide whether to dispose
    /// partial work.
    /// </summary>
    private bool _scopeReady;

    private void Awake()
    {
        // Threads without an explicit culture then format and parse numbers and dates the same way
        // on every device locale.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.InvariantCulture;
        StatusBarWrapper.Initialize();
        UnityMainThreadDispatcher.Instance().Enqueue(() =>
        {
        });
        MainTimer.Exists();
        SessionManager.Initialize();
    }

    private IEnumerator Start()
    {
        // Keeps this object alive across scene loads, so the startup coroutines keep running while
        // the dedicated server loads its scene.
        PurrNet.UnityProxy.DontDestroyOnLoad(gameObject);
        // Unity can ignore targetFrameRate while vSyncCount is above zero, so vsync is turned off
        // first.
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = ClientTargetFrameRate; 
        OnDemandRendering.renderFrameInterval = 1;
        StatusBarWrapper.SetActive(false, StatusBarTheme.Light);
        VersionManager.Initialize(1, false);
        DM.Initialize();

        // This check must come before the server check: a batch-mode load-test client would
        // otherwise match IsDedicatedServerRuntime.
        if (ServerLoadTestClientBootstrap.IsRequested())
        {
            yield return StartCoroutine(StartLoadTestClientAsync());
            yield break;
        }

        if (IsDedicatedServerRuntime())
        {
            yield return StartCoroutine(StartDedicatedServerAsync());
            yield break;
        }

        AnalyticsManager.PreInitialize(AnalyticPlatforms.Firebase | AnalyticPlatforms.Adjust | AnalyticPlatforms.Facebook, 
            AnalyticPlatforms.Firebase);

        RemoteConfigManager<RemoteKey>.Initialize(RemoteValues._defaults);
        // Waits for remote config before subscribing, so later GetInt and GetBool reads in startup
        // see an initialized manager.
        yield return new WaitUntil(() => RemoteConfigManager<RemoteKey>.IsInitialized);
        RemoteConfigManager<RemoteKey>.OnFetchComplete += OnRemoteConfigFetched;
        OnRemoteConfigFetched(false);
        yield return LocalizationManager.Initialize(AppData.CurrentLanguage, false).ToCoroutine();
        yield return null;
        StoreManager.Initialize(new IapController(StoreManager.Platform));
        yield return null;
        AnalyticsManager.Initialize();
        yield return null;
        CrashlyticsManager.Initialize(true);
        // The first callback supplies the day count from remote config, and the second shows the
        // consent window. The last callback starts AfterGdprAccepted, so Start returns here and
        // the rest of client startup waits for consent.
        LegalManager.Initialize(_gdprWindow, null, false, ()=> 
            RemoteConfigManager<RemoteKey>.GetInt(RemoteKey.cmp_tcf_days), "gdpr_accept_value", () =>
        {
            _gdprWindow.gameObject.SetActive(true);
            _gdprWindow.Show();
        }, _ => StartCoroutine(AfterGdprAccepted()));
    }

    private void OnRemoteConfigFetched(bool isFetched)
    {
        // Audio settings are reapplied only when a fetch actually completed; a call with false
        // does nothing.
        if (!isFetched) return;
        AudioManager<SoundClip>.OnFetchComplete(() => RemoteConfigManager<RemoteKey>.GetBool(RemoteKey.music), 
            () => RemoteConfigManager<RemoteKey>.GetBool(RemoteKey.sounds));
        AudioGameManager.Instance?.ApplyCurrentSettings();
    }

    private IEnumerator AfterGdprAccepted()
    {
        Analytics.ResumeInitialization();
        yield return null;
        yield return InitializeScopeAsync(false, true).ToCoroutine();
        // On failure InitializeScopeAsync has already logged and shown the error window, so
        // startup simply stops here.
        if (!_scopeReady) yield break;
        yield return null;
        WindowsManager.SetWindowsConfig(_windowsConfig);
        // Keeps an existing analytics user id and only fills it when it is empty.
        if (string.IsNullOrEmpty(AppData.AnalyticsUserId.GetValue()))
            AppData.AnalyticsUserId.Set(AnalyticsManager.GetUserId(), true);
        Input.multiTouchEnabled = true;

        Bootstraper.Instance.Run();
        // Anything below may read app data and localized text, so both must report ready first.
        yield return new WaitWhile(() => !AppData.IsInitialized || !LocalizationManager.IsLoaded);

        AnalyticsManager.SetAppData(AppData);
        AudioManager<SoundClip>.Initialize(() => RemoteConfigManager<RemoteKey>.GetBool(RemoteKey.music), 
            () => RemoteConfigManager<RemoteKey>.GetBool(RemoteKey.sounds));
        AudioGameManager.Instance?.ApplyCurrentSettings();
        VibrationManager.Initialize(() => RemoteConfigManager<RemoteKey>.GetBool(RemoteKey.vibration));

        // Preserve lets the task be awaited as a coroutine and then read again through
        // GetAwaiter().GetResult(); without it, a UniTask can be awaited only once.
        var updateTask = Authentication.WindowsClientUpdater
            .EnsureCurrentAsync(WindowsManager, NavigationService, this.GetCancellationTokenOnDestroy()).Preserve();
        yield return updateTask.ToCoroutine();
        // A false result ends startup here, without authentication or lobby navigation, and leaves
        // this object alive.
        if (!updateTask.GetAwaiter().GetResult()) yield break;

        DeepLinksManager.Instance.OnReceiveDynamicLinkHandle += OnReceiveDynamicLinkHandle;
        DeepLinksManager.Instance.CheckStartApplication();
        _authenticationPopupPresenter = new Authentication.AuthenticationPopupPresenter(
            WindowsManager, new Authentication.AuthApiClient(), new Authentication.AuthSessionStore());
        // If no stored session can be restored, startup blocks until the authentication popup
        // reports success.
        var restoreTask = _authenticationPopupPresenter.TryRestoreSessionAsync().Preserve();
        yield return restoreTask.ToCoroutine();
        if (!restoreTask.GetAwaiter().GetResult())
            yield return _authenticationPopupPresenter.WaitForAuthenticationAsync().ToCoroutine();

        NavigationService.Navigate(new LobbyNavigationAgrs());
        Destroy(gameObject);
    }

    private async UniTask InitializeScopeAsync(bool server, bool showDownloadWindow = false)
    {
        var token = this.GetCancellationTokenOnDestroy();
        // Startup is cancelled when this object is destroyed or after eight real-time minutes,
        // whichever comes first.
        using var startup = CancellationTokenSource.CreateLinkedTokenSource(token);
        using var deadline = startup.CancelAfterSlim(TimeSpan.FromMinutes(8), DelayType.Realtime);
        WorldContent content = null;
        ClientLifetimeScope scope = null;
        try
        {
            // A progress callback is passed only when a download window was requested and a window
            // prefab is assigned.
            content = await WorldContentLoader.LoadAsync(server, _worldContentUrl, startup.Token,
                showDownloadWindow && _loadingAssetsWindow != null ? ReportWorldContentDownload : null);
            startup.Token.ThrowIfCancellationRequested();
            if (content.Lockit != null) content.Lockit.Install();
            // Order matters: the scope must be built and set as the logical root before Inject
            // runs. Inject is what fills NavigationService, NetworkManager and ServerPlayerManager
            // from the new container.
            scope = Instantiate(_scopePrefab);
            scope.BuildWithWorldContent(content);
            Init(scope);
            scope.Container.Inject(this);
            if (!server)
                InternetReachabilityController = scope.Container.Resolve<InternetReachabilityController>();
            // Removes a download-progress or error window left from this or an earlier attempt.
            if (_worldContentWindow != null)
            {
                _worldContentWindow.HideFast();
                Destroy(_worldContentWindow.gameObject);
                _worldContentWindow = null;
            }
            _scopeReady = true;
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
        }
        catch (Exception e)
        {
            Debug.LogError($"[WorldContent] Startup failed: {e}");
            if (!server && !Application.isBatchMode && showDownloadWindow && _loadingAssetsWindow != null)
            {
                if (_worldContentWindow == null)
                    _worldContentWindow = Instantiate(_loadingAssetsWindow, transform);
                // The exception is passed as a CatalogLoadException, or as null when it has
                // another type.
                _worldContentWindow.ShowWorldContentError(e as WorldContentLoader.CatalogLoadException);
            }

            // With no interactive window to show, server and batch-mode runs exit with code 1.
            if (server || Application.isBatchMode) Application.Quit(1);
        }
        finally
        {
            // On any failure, a created scope is disposed together with its content. The content
            // is disposed directly only when no scope exists yet.
            if (!_scopeReady)
            {
                if (scope != null)
                {
                    // A disposed scope must never stay the game's logical root.
                    if (Scope == scope) Init(null);
                    scope.Dispose();
                }
                else
                    content?.Dispose();
            }
        }
    }

    private void ReportWorldContentDownload(long downloaded, long total)
    {
        // The window is created lazily on the first progress report, so a download that never
        // reports progress shows nothing.
        if (_worldContentWindow == null)
        {
            _worldContentWindow = Instantiate(_loadingAssetsWindow, transform);
            _worldContentWindow.BeginWorldContentDownload();
        }

        _worldContentWindow.SetWorldContentProgress(downloaded, total);
    }

    private static bool IsDedicatedServerRuntime()
        => !Application.isEditor && Application.isBatchMode && !ServerLoadTestClientBootstrap.IsRequested();

    private IEnumerator StartLoadTestClientAsync()
    {
        Debug.Log("[Startup] Load-test client: loading world content and building the scope");
        yield return InitializeScopeAsync(false).ToCoroutine();
        if (!_scopeReady) yield break;
        Debug.Log("[Startup] Load-test client: scope built");
        yield return null;

        // The load-test run needs all three hero services and exits with code 1 if any of them
        // cannot be resolved.
        if (!Client.VContainer.MonoHelper.Scope.Container.TryResolve<SaveData.IHeroProfileService>(out var heroProfileService)
            || !Client.VContainer.MonoHelper.Scope.Container.TryResolve<SaveData.DataStorage.HeroProgress>(out var heroProgress)
            || !Client.VContainer.MonoHelper.Scope.Container.TryResolve<SaveData.HeroStorage>(out var heroStorage))
        {
            Application.Quit(1);
            yield break;
        }

        yield return ServerLoadTestClientBootstrap.RunAsync(NetworkManager, NavigationService, heroProfileService,
            heroProgress, heroStorage).ToCoroutine();
        Destroy(gameObject);
    }

    private IEnumerator StartDedicatedServerAsync()
    {
        // InitializeScopeAsync fails closed: any partial scope is cleaned up internally.
        Debug.Log("[Startup] Dedicated server: loading world content and building the scope");
        yield return InitializeScopeAsync(true).ToCoroutine();
        if (!_scopeReady) yield break;
        Debug.Log("[Startup] Dedicated server: scope built; checking the tick rate");
        if (!ValidateDedicatedServerPurrNetTickRate())
        {
            Debug.LogError("[Startup] Dedicated server: " + PURRNET_TICK_RATE_ENV + " does not match the network manager's tick rate");
            Application.Quit(1);
            yield break;
        }

        if (!Client.VContainer.MonoHelper.Scope.Container.TryResolve<IServerPlayerRepository>(out var repository))
        {
            Debug.LogError("[Startup] Dedicated server: no player repository");
            Application.Quit(1);
            yield break;
        }
        Debug.Log("[Startup] Dedicated server: initializing the player repository");
        // Uses the same Preserve pattern as the updater task, so the result can be read after the
        // coroutine wait.
        var repositoryInitialization = repository.InitializeAsync().Preserve();
        yield return repositoryInitialization.ToCoroutine();
        if (!repositoryInitialization.GetAwaiter().GetResult())
        {
            Debug.LogError("[Startup] Dedicated server: the player repository failed to initialize");
            Application.Quit(1);
            yield break;
        }

        yield return null;
        Debug.Log("[Startup] Dedicated server: starting the network server");
        yield return WaitForServerStartupAsync();
        // If the server never started, this logs and stops without quitting, and the object stays
        // alive.
        if (NetworkManager == null || !NetworkManager.isServer)
        {
            Debug.LogError("[Startup] Dedicated server: the network server did not start");
            yield break;
        }
        Debug.Log("[Startup] Dedicated server: loading " + DedicatedServerSceneName);

        // Loads through the network manager's scene module when one exists, and otherwise through
        // Unity's plain scene loader.
        var asyncOp = NetworkManager.sceneModule != null
            ? NetworkManager.sceneModule.LoadSceneAsync(DedicatedServerSceneName)
            : SceneManager.LoadSceneAsync(DedicatedServerSceneName);
        if (asyncOp == null) yield break;
        while (!asyncOp.isDone) yield return null;
        Debug.Log("[Startup] Dedicated server: " + DedicatedServerSceneName + " loaded");
        Destroy(gameObject);
    }

    private bool ValidateDedicatedServerPurrNetTickRate()
    {
        if (NetworkManager == null) return false;
        string requestedTickRate = Environment.GetEnvironmentVariable(PURRNET_TICK_RATE_ENV);
        // An unset or blank variable accepts whatever tick rate the network manager already has.
        // For example, "64" passes only if tickRate is 64, while "abc", "0" and "200" all fail.
        if (string.IsNullOrWhiteSpace(requestedTickRate)) return true;
        if (!int.TryParse(requestedTickRate, NumberStyles.Integer,
                CultureInfo.InvariantCulture, out int configuredTickRate)
            || configuredTickRate < MIN_PURRNET_TICK_RATE || configuredTickRate > MAX_PURRNET_TICK_RATE)
        {
            return false;
        }

        if (NetworkManager.tickRate != configuredTickRate)
            return false;
        return true;
    }

    private IEnumerator WaitForServerStartupAsync()
    {
        // One ten-second real-time budget covers both waits: first for NetworkManager to be
        // injected, then for it to become a server by itself.
        float createDeadline = Time.realtimeSinceStartup + 10f;
        while (NetworkManager == null && Time.realtimeSinceStartup < createDeadline)
            yield return null;

        while (NetworkManager != null && !NetworkManager.isServer
               && Time.realtimeSinceStartup < createDeadline) yield return null;
        // If the manager is neither server nor client by then, the server is started explicitly
        // and gets up to five more seconds.
        if (NetworkManager != null && !NetworkManager.isServer && !NetworkManager.isClient)
        {
            NetworkManager.StartServer();
            float fallbackDeadline = Time.realtimeSinceStartup + 5f;
            while (!NetworkManager.isServer && Time.realtimeSinceStartup < fallbackDeadline)
                yield return null;
        }
    }

    private static void OnReceiveDynamicLinkHandle(string link, Dictionary<string, string> query)
    {
        // A missing key leaves its value null, and that null is still passed to analytics.
        query.TryGetValue("key", out var notification);
        query.TryGetValue("notification_time", out var notification_time);
        AnalyticsManager.NotificationOpen(notification, notification_time);
    }
}
