/*
 * Runs the lobby screen: wires its buttons, shows or hides the new-hero, load and delete controls
 * from the stored hero count, and mirrors the selected hero's status panel. Loading a game runs in
 * a fixed order: an update check, hero session setup, client transport start, a hero-select RPC, a
 * wait for the client connection, and then server-synced navigation to the game scene. Logging out
 * stops the client, ends the server session, and waits for a new login before reloading heroes and
 * re-entering the lobby. Boolean flags block repeated join, logout and trace loops. Every network
 * wait is a polling loop timed with realtimeSinceStartup.
 */
using System;
using Assets.Script.Navigation.Scenes.Lobby;
using Assets.Script.Navigation.Scenes.Menu;
using Assets.Script.UI.Popups;
using Assets.Scripts.Navigation.Scenes;
using Authentication;
using Character;
using Cysharp.Threading.Tasks;
using Game.Locations;
using NorroVel;
using NorroVel.Localizations;
using Navigation;
using Navigation.Scenes.Game;
using PurrNet.Transports;
using Player.Controller;
using PurrNet;
using SaveData;
using SaveData.DataStorage;
using UI;
using UI.Popups;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using VContainer;
using Object = UnityEngine.Object;

namespace Navigation.Scenes.Lobby
{
    internal class LobbyScene : BaseScene
    {
        #region const

        /// <summary>
        /// Limit on active heroes: when the count reaches it, the new-hero root is hidden and
        /// OnNewGameButton shows an error popup instead of opening the menu.
        /// </summary>
        private const int MaxHeroCount = 5;
        /// <summary>
        /// Compared ordinally with HeroProfileService.LastErrorMessage; on an exact match a failed
        /// join closes the loading popup without showing an error popup.
        /// </summary>
        private const string HeroNotSynchronizedMessage = "The selected hero is not synchronized with the server yet.";
        private const string ClientFlowLogPrefix = "[CLIENTFLOW]";

        #endregion
        
        #region Properties

        public override SceneType SceneType => SceneType.Lobby;

        #endregion
        
        #region Serializable Fields

        [SerializeField] private Button _helpButton;
        [SerializeField] private Button _loadGameButton;
        [SerializeField] private GameObject _loadGameRoot;
        [SerializeField] private Button _newGameButton;
        [SerializeField] private GameObject _newHeroRoot;
        [SerializeField] private Button _deleteButton;
        [SerializeField] private GameObject _deleteRoot;
        [SerializeField] private Button _settingsButton;
        [SerializeField] private Button _quitGameButton;
        [SerializeField] private Button _logoutButton;
        [SerializeField] private ShowHeroes _showHeroes;
        [SerializeField] private HeroStatus _heroStatus;

        #endregion

        #region Injected Dependencies
        [Inject] public NetworkManager NetworkManager { get; set; }
        [Inject] public HeroProgress HeroProgress { get; set; }
        [Inject] public HeroStorage HeroStorage { get; set; }
        [Inject] public IHeroProfileService HeroProfileService { get; set; }
        [Inject] public AuthSessionStore AuthSessionStore { get; set; }
        #endregion

        /// <summary>
        /// True while TraceClientConnectionAsync is polling, so a second start of the trace returns
        /// at once instead of running a parallel loop.
        /// </summary>
        private bool _isTracingClientConnection;
        /// <summary>
        /// Blocks JoinGameAsync re-entry from repeated Load clicks; it is cleared in a finally
        /// block, so a cancelled or failed join still releases it.
        /// </summary>
        private bool _isJoiningGame;
        /// <summary>
        /// Set at the start of LogoutAsync; OnLogoutButton ignores clicks while it is true.
        /// </summary>
        private bool _isLoggingOut;

        /// <summary>
        /// Detaches the back-button handler and the hero selection handler so this scene stops
        /// reacting once another scene is shown.
        /// </summary>
        public override void OnNavigatedFrom()
        {
            if (BackButtonManager.Instance.BackButtonAction != null)
            {
                BackButtonManager.Instance.BackButtonAction -= BackButtonActions;
            }

            UnsubscribeShowHeroes();
        }

        public override void OnNavigatedTo(NavigationArgs args)
        {
            base.OnNavigatedTo(args);
            SubscribeShowHeroes();
            // The default layout is applied at once, and the async refresh corrects it after hero
            // storage has loaded.
            ApplyInitialViewState();
            WaitAndRefreshView().Forget();
        }

        protected override void InitUIHandlers()
        {
            AddButtonEvent(_helpButton, HelpGameButton);
            AddButtonEvent(_newGameButton, OnNewGameButton);
            AddButtonEvent(_loadGameButton, OnLoadGameButton);
            AddButtonEvent(_quitGameButton, OnQuitGameButton);
            AddButtonEvent(_settingsButton, OpenSettingsPopup);
            AddButtonEvent(_deleteButton, OnDeleteButton);
            AddButtonEvent(_logoutButton, OnLogoutButton);
            ApplyInitialViewState();
            WaitAndRefreshView().Forget();
        }

        /// <summary>
        /// Default layout used until HeroStorage.Load finishes: only the new-hero control is
        /// visible, because the hero count is not yet known.
        /// </summary>
        private void ApplyInitialViewState()
        {
            if (_deleteRoot != null)
            {
                _deleteRoot.SetActive(false);
            }

            if (_loadGameRoot != null)
            {
                _loadGameRoot.SetActive(false);
            }

            if (_newHeroRoot != null)
            {
                _newHeroRoot.SetActive(true);
            }

            RefreshSelectedHeroStatusView();
        }

        /// <summary>
        /// After HeroStorage.Load, the controls are recomputed, or left in the default layout if
        /// storage did not initialise. Example: 3 active heroes with current index 1 shows delete
        /// and load, and also new hero since 3 &lt; 5. With 5 heroes, new hero is hidden. If heroes
        /// exist but GetIndexCurrent is -1, delete and load stay hidden.
        /// </summary>
        private async UniTaskVoid WaitAndRefreshView()
        {
            await HeroStorage.Load();

            if (!HeroStorage.IsInit)
            {
                if (_deleteRoot != null)
                {
                    _deleteRoot.SetActive(false);
                }

                if (_loadGameRoot != null)
                {
                    _loadGameRoot.SetActive(false);
                }

                if (_newHeroRoot != null)
                {
                    _newHeroRoot.SetActive(true);
                }

                return;
            }

            int activeHeroCount = HeroProgress.ActiveHeroCount;
            bool hasSelectableHero = activeHeroCount > 0 && HeroProgress.GetIndexCurrent != -1;

            if (_deleteRoot != null)
            {
                _deleteRoot.SetActive(hasSelectableHero);
            }

            if (_loadGameRoot != null)
            {
                _loadGameRoot.SetActive(hasSelectableHero);
            }

            if (_newHeroRoot != null)
            {
                _newHeroRoot.SetActive(activeHeroCount < MaxHeroCount);
            }

            RefreshSelectedHeroStatusView();
        }

        /// <summary>
        /// The lobby's back action closes the application.
        /// </summary>
        protected override void BackButtonActions()
        {
            Application.Quit();
        }

        private void AddButtonEvent(Button button, UnityAction action)
        {
            if (button != null)
                button.onClick.AddListener(action);
        }

        /// <summary>
        /// Listeners are removed with the same method groups used in InitUIHandlers, which produce
        /// equal delegates, so RemoveListener finds them.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            UnsubscribeShowHeroes();
            RemoveButtonEvent(_helpButton, HelpGameButton);
            RemoveButtonEvent(_newGameButton, OnNewGameButton);
            RemoveButtonEvent(_loadGameButton, OnLoadGameButton);
            RemoveButtonEvent(_quitGameButton, OnQuitGameButton);
            RemoveButtonEvent(_settingsButton, OpenSettingsPopup);
            RemoveButtonEvent(_deleteButton, OnDeleteButton);
            RemoveButtonEvent(_logoutButton, OnLogoutButton);
        }

        private void SubscribeShowHeroes()
        {
            if (_showHeroes == null)
            {
                return;
            }

            // Removing before adding keeps one subscription even though OnNavigatedTo can run this
            // more than once; removing an absent handler does nothing.
            _showHeroes.SelectedHeroChanged -= OnSelectedHeroChanged;
            _showHeroes.SelectedHeroChanged += OnSelectedHeroChanged;
        }

        private void UnsubscribeShowHeroes()
        {
            if (_showHeroes != null)
            {
                _showHeroes.SelectedHeroChanged -= OnSelectedHeroChanged;
            }
        }

        private void OnSelectedHeroChanged(Hero hero, HeroStatusSnapshot statusSnapshot)
        {
            RefreshSelectedHeroStatusView(hero, statusSnapshot);
        }

        /// <summary>
        /// The hero comes from the ShowHeroes selection when that component exists, otherwise from
        /// HeroProgress. A status snapshot is fetched only from ShowHeroes; every other case uses
        /// HeroStatusSnapshot.Empty.
        /// </summary>
        private void RefreshSelectedHeroStatusView()
        {
            var selectedHero = _showHeroes != null ? _showHeroes.SelectedHeroData : HeroProgress.GetCurrent();
            var statusSnapshot = _showHeroes != null && selectedHero != null
                ? _showHeroes.GetHeroStatusSnapshot(selectedHero.id)
                : HeroStatusSnapshot.Empty;
            RefreshSelectedHeroStatusView(selectedHero, statusSnapshot);
        }

        /// <summary>
        /// The panel is shown only when there is a hero and the snapshot reports HasHero. SetActive
        /// is called only when visibility actually changes, and the snapshot is pushed only while
        /// the panel is shown.
        /// </summary>
        private void RefreshSelectedHeroStatusView(Hero hero, HeroStatusSnapshot statusSnapshot)
        {
            if (_heroStatus == null)
                return;

            bool shouldShow = hero != null && statusSnapshot.HasHero;
            if (_heroStatus.gameObject.activeSelf != shouldShow)
            {
                _heroStatus.gameObject.SetActive(shouldShow);
            }

            if (shouldShow)
            {
                _heroStatus.SetLobbySnapshot(statusSnapshot);
            }
        }

        private void RemoveButtonEvent(Button button, UnityAction action)
        {
            if (button != null)
                button.onClick.RemoveListener(action);
        }

        private void OnLogoutButton()
        {
            if (_isLoggingOut)
            {
                return;
            }

            LogoutAsync().Forget();
        }

        /// <summary>
        /// Steps run in order: stop a pure client and wait for disconnect, tell the server to log
        /// out, clear the local session, block on the authentication popup until a new login
        /// succeeds, then reset and reload hero storage for the new account and navigate to a fresh
        /// lobby.
        /// </summary>
        private async UniTaskVoid LogoutAsync()
        {
            _isLoggingOut = true;

            // Falls back to a new store when the injected one is null.
            AuthSessionStore authSessionStore = AuthSessionStore ?? new AuthSessionStore();
            // The token is read before Clear below, because the server logout request needs it.
            bool hasSessionToken = authSessionStore.TryGetToken(out string sessionToken);

            // Only a client that is not also the server is stopped; a host keeps running.
            if (NetworkManager != null && !NetworkManager.isServer && NetworkManager.isClient)
            {
                NetworkManager.StopClient();

                float startedAt = UnityEngine.Time.realtimeSinceStartup;

                // The wait ends on Disconnected, on a null NetworkManager, or after 5 real
                // seconds; logout continues in every case.
                while (NetworkManager != null &&
                       NetworkManager.clientState != ConnectionState.Disconnected &&
                       UnityEngine.Time.realtimeSinceStartup - startedAt < 5f)
                {
                    await UniTask.Yield();
                }
            }

            if (hasSessionToken)
            {
                try
                {
                    var authApiClient = new AuthApiClient();
                    await authApiClient.LogoutAsync(sessionToken);
                }
                catch (Exception exception)
                {
                    // A failed logout request is logged with the exception type only and does not
                    // stop the local logout.
                    Debug.LogWarning($"[WOH_AUTH] logout_request_failed type={exception.GetType().Name}");
                }
            }

            // The local session is cleared whether or not the server request succeeded.
            authSessionStore.Clear();

            var authenticationPresenter = new AuthenticationPopupPresenter(
                WindowsManager,
                new AuthApiClient(),
                authSessionStore);

            await authenticationPresenter.WaitForAuthenticationAsync();

            HeroStorage.ResetForAccountChange();
            await HeroStorage.Load();
            NavigationService.Navigate(new LobbyNavigationAgrs());
        }

        private void HelpGameButton()
        {
            Debug.Log("Help button clicked.");
        }

        /// <summary>
        /// Example: with 4 active heroes the menu opens to create one; with 5 the limit popup opens
        /// instead.
        /// </summary>
        private void OnNewGameButton()
        {
            if (HeroProgress.ActiveHeroCount < MaxHeroCount)
                NavigationService.Navigate(new MenuNavigationArgs());
            else
            {
                WindowsManager
                    .Open<PopupMessage>(null, false)
                    .InitPopup(PopupMessage.TypeMessage.Error, $"Maximum number of heroes reached. You cannot create more than {MaxHeroCount} heroes.", "Hero Limit Reached");
            }
        }

        private void OnLoadGameButton()
        {
            JoinGameAsync().Forget();
        }

        /// <summary>
        /// Starts a client connection attempt in NavigationService and then requires the update
        /// check to pass before loading the hero. A false result ends the join, and cancellation
        /// from this scene's destroy token is swallowed.
        /// </summary>
        private async UniTask JoinGameAsync()
        {
            if (_isJoiningGame)
            {
                return;
            }

            _isJoiningGame = true;
            try
            {
                NavigationService.BeginClientConnectionAttempt();

                if (!await WindowsClientUpdater.EnsureCurrentAsync(WindowsManager, NavigationService, this.GetCancellationTokenOnDestroy()))
                {
                    return;
                }

                await LoadSelectedHeroAsync();
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                _isJoiningGame = false;
            }
        }

        /// <summary>
        /// Shows the loading popup first; every exit that shows an error or aborts closes it.
        /// Denial paths return without closing it here.
        /// </summary>
        private async UniTask LoadSelectedHeroAsync()
        {
            NavigationService.ShowLoadingPopupIfNeeded();
            LogClientFlow("stage=load_game.clicked");

            var currentHero = HeroProgress.GetCurrent();

            // Hero storage is loaded only when no current hero is known, and the hero is read
            // again afterwards.
            if (currentHero == null)
            {
                LogClientFlow("stage=hero_cache.load begin");
                await HeroStorage.Load();
                LogClientFlow($"stage=hero_cache.load complete isInit={HeroStorage.IsInit}");
            }

            currentHero = HeroProgress.GetCurrent();
            if (currentHero == null)
            {
                LogClientFlow("stage=load_game.abort reason=no_current_hero");
                NavigationService.CloseLoadingPopupIfOpen();
                return;
            }

            LogClientFlow($"stage=hero.selected heroId={currentHero.id}");
            // The hero id goes to the session authenticator before the client transport is started
            // below.
            if (NetworkManager != null && NetworkManager.authenticator is PurrNetSessionAuthenticator playerAuthenticator)
            {
                playerAuthenticator.BeginClientHeroSession(currentHero.id);
            }

            EnsureClientTransportStarted();

            LogClientFlow($"stage=hero.select_rpc begin heroId={currentHero.id}");
            // Selects the hero on the server with its id and access token; false sends the flow to
            // the failure branch.
            bool isHeroLoaded = await HeroProfileService.SelectHeroAsync(currentHero.id, currentHero.accessToken);
            LogClientFlow($"stage=hero.select_rpc complete heroId={currentHero.id} result={isHeroLoaded} error={HeroProfileService.LastErrorMessage}");

            // After an authentication denial reported by NavigationService, this method stops
            // without its own popup.
            if (NavigationService.HasClientAuthenticationDenial)
            {
                return;
            }

            if (!isHeroLoaded)
            {
                // A failed select result may arrive after the game scene has already started
                // loading, so the method waits up to 1.5 seconds and ignores the failure if the
                // game scene appears.
                bool hasTransitionedToGame = await WaitForGameSceneTransitionAsync();
                if (hasTransitionedToGame)
                {
                    LogClientFlow("stage=hero.select_rpc ignored reason=already_transitioned_to_game");
                    return;
                }

                NavigationService.CloseLoadingPopupIfOpen();

                if (string.Equals(HeroProfileService.LastErrorMessage, HeroNotSynchronizedMessage, StringComparison.Ordinal))
                {
                    return;
                }

                ShowConnectionErrorPopup();
                return;
            }

            // A server or host navigates at once. A client first waits up to 5 seconds for its
            // connection; the denial check is repeated because a denial can arrive during that
            // wait.
            if (NetworkManager != null && NetworkManager.isServer)
            {
                LogClientFlow("stage=navigate.game mode=server_or_host");
                NavigationService.NavigateWithServerSceneSync(new GameNavigationArgs(true, TeleportType.None));
            }
            else if (await WaitForClientReadyToNavigateAsync())
            {
                if (NavigationService.HasClientAuthenticationDenial)
                {
                    return;
                }

                LogClientFlow("stage=navigate.game mode=client_scene_sync");
                NavigationService.NavigateWithServerSceneSync(new GameNavigationArgs(true, TeleportType.None));
            }
            else
            {
                if (NavigationService.HasClientAuthenticationDenial)
                {
                    return;
                }

                NavigationService.CloseLoadingPopupIfOpen();
                LogClientFlow("stage=navigate.game failed reason=network_transport_not_ready");
                ShowConnectionErrorPopup("Unable to connect to the game server. Please make sure the server is running and try again.");
            }
        }

        /// <summary>
        /// Prefers the service's last error text; when that is blank it uses the given fallback, or
        /// a default connection message.
        /// </summary>
        private void ShowConnectionErrorPopup(string fallbackMessage = null)
        {
            WindowsManager
                .Open<PopupMessage>(null, false)
                .InitPopup(
                    PopupMessage.TypeMessage.Error,
                    string.IsNullOrWhiteSpace(HeroProfileService.LastErrorMessage)
                        ? (fallbackMessage ?? "Unable to connect to the game server. Please make sure the server is running and try again.")
                        : HeroProfileService.LastErrorMessage,
                    "Connection Error");
        }

        /// <summary>
        /// Starts the client only when this instance is neither server nor client yet, then begins
        /// the connection trace.
        /// </summary>
        private void EnsureClientTransportStarted()
        {
            if (NetworkManager == null)
            {
                LogClientFlow("stage=transport.start skipped reason=no_network_manager");
                return;
            }

            if (NetworkManager.isServer || NetworkManager.isClient)
            {
                LogClientFlow($"stage=transport.start skipped isServer={NetworkManager.isServer} isClient={NetworkManager.isClient} clientState={NetworkManager.clientState}");
                return;
            }

            LogClientFlow($"stage=transport.start begin clientState={NetworkManager.clientState}");
            NetworkManager.StartClient();
            LogClientFlow($"stage=transport.start requested clientState={NetworkManager.clientState}");
            TraceClientConnectionAsync().Forget();
        }

        /// <summary>
        /// Returns true at once for a connected client. Otherwise it checks each frame for up to 5
        /// real seconds and returns false early on a null NetworkManager or a Disconnected state.
        /// </summary>
        private async UniTask<bool> WaitForClientReadyToNavigateAsync()
        {
            if (NetworkManager == null)
            {
                LogClientFlow("stage=transport.ready_wait skipped reason=no_network_manager");
                return false;
            }

            if (NetworkManager.isClient)
            {
                LogClientFlow($"stage=transport.ready_wait skipped reason=already_client clientState={NetworkManager.clientState}");
                return true;
            }

            float startedAt = UnityEngine.Time.realtimeSinceStartup;
            LogClientFlow($"stage=transport.ready_wait begin clientState={NetworkManager.clientState}");

            while (UnityEngine.Time.realtimeSinceStartup - startedAt < 5f)
            {
                if (NetworkManager == null)
                {
                    LogClientFlow("stage=transport.ready_wait failed reason=network_manager_destroyed");
                    return false;
                }

                if (NetworkManager.isClient)
                {
                    LogClientFlow($"stage=transport.ready_wait complete clientState={NetworkManager.clientState} elapsed={UnityEngine.Time.realtimeSinceStartup - startedAt:0.00}");
                    return true;
                }

                if (NetworkManager.clientState == ConnectionState.Disconnected)
                {
                    LogClientFlow("stage=transport.ready_wait failed reason=disconnected");
                    return false;
                }

                await UniTask.Yield(this.GetCancellationTokenOnDestroy());
            }

            LogClientFlow($"stage=transport.ready_wait timeout clientState={NetworkManager.clientState}");
            return false;
        }

        /// <summary>
        /// Checks every 250 ms for up to 10 real seconds, recording each change of client state and
        /// stopping once the client connects. The finally block clears the flag even when destroy
        /// cancels the delay.
        /// </summary>
        private async UniTaskVoid TraceClientConnectionAsync()
        {
            if (_isTracingClientConnection || NetworkManager == null)
            {
                return;
            }

            _isTracingClientConnection = true;
            float startedAt = UnityEngine.Time.realtimeSinceStartup;
            ConnectionState lastState = NetworkManager.clientState;
            LogClientFlow($"stage=transport.trace begin clientState={lastState}");

            try
            {
                while (NetworkManager != null && UnityEngine.Time.realtimeSinceStartup - startedAt < 10f)
                {
                    ConnectionState state = NetworkManager.clientState;
                    if (state != lastState)
                    {
                        lastState = state;
                        LogClientFlow($"stage=transport.trace state_changed clientState={state} elapsed={UnityEngine.Time.realtimeSinceStartup - startedAt:0.00}");
                    }

                    if (NetworkManager.isClient)
                    {
                        LogClientFlow($"stage=transport.trace connected clientState={state} elapsed={UnityEngine.Time.realtimeSinceStartup - startedAt:0.00}");
                        return;
                    }

                    // A realtime delay keeps the interval independent of Time.timeScale.
                    await UniTask.Delay(TimeSpan.FromMilliseconds(250), DelayType.Realtime, cancellationToken: this.GetCancellationTokenOnDestroy());
                }

                LogClientFlow($"stage=transport.trace timeout lastState={lastState}");
            }
            finally
            {
                _isTracingClientConnection = false;
            }
        }

        /// <summary>
        /// Each frame for 1.5 real seconds, checks both NavigationService's current scene type and
        /// Unity's active scene. The name literal matches the scene name GameNavigationArgs passes.
        /// </summary>
        private async UniTask<bool> WaitForGameSceneTransitionAsync()
        {
            float startedAt = UnityEngine.Time.realtimeSinceStartup;
            const float graceSeconds = 1.5f;
            LogClientFlow("stage=scene_transition.grace_wait begin");

            while (UnityEngine.Time.realtimeSinceStartup - startedAt < graceSeconds)
            {
                if (NavigationService.CurrentSceneType == SceneType.Game)
                {
                    LogClientFlow("stage=scene_transition.grace_wait complete source=navigation_service");
                    return true;
                }

                Scene activeScene = SceneManager.GetActiveScene();
                if (activeScene.IsValid() && activeScene.name == "GameScene")
                {
                    LogClientFlow("stage=scene_transition.grace_wait complete source=active_scene");
                    return true;
                }

                await UniTask.Yield();
            }

            LogClientFlow("stage=scene_transition.grace_wait timeout");
            return false;
        }

        private void LogClientFlow(string message)
        {
        }

        /// <summary>
        /// The target is chosen the same way as for the status panel. The hero reference is
        /// captured when the button is pressed, so the confirmation deletes that hero even if the
        /// selection changes while the popup is open.
        /// </summary>
        private void OnDeleteButton()
        {
            var currentHero = _showHeroes != null ? _showHeroes.SelectedHeroData : HeroProgress.GetCurrent();
            if (currentHero == null)
            {
                return;
            }

            WindowsManager
                .Open<PopupMessage>(null, false)
                .InitPopup(
                    PopupMessage.TypeMessage.Warning,
                    string.Format(LockitKey.delete_hero_info_descr.Translate(), currentHero.name),
                    LockitKey.delete_hero_info_title.Translate(),
                    () =>
                    {
                        DeleteHeroAsync(currentHero.id).Forget();
                    });
        }

        /// <summary>
        /// Only a successful delete reloads the hero list and recomputes which controls are
        /// visible; a failure changes nothing here.
        /// </summary>
        private async UniTaskVoid DeleteHeroAsync(int heroId)
        {
            if (!await HeroProfileService.DeleteHeroAsync(heroId))
            {
                return;
            }

            _showHeroes.Reinit().Forget();
            WaitAndRefreshView().Forget();
        }

        /// <summary>
        /// Opens settings only when they are not already open; the null-conditional call skips
        /// SetShadow if Open returns null.
        /// </summary>
        private void OpenSettingsPopup()
        {
            if (!WindowsManager.IsOpened<PopupSettings>())
            {
                WindowsManager.Open<PopupSettings>()?.SetShadow();
            }
        }

        private void OnQuitGameButton()
        {
            Application.Quit();
        }

    }
}
