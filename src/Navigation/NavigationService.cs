/*
 * Drives scene changes for both client and server, and brings the client back to the lobby after
 * disconnects or rejected connections. Navigate and NavigateWithServerSceneSync close Game-scene
 * windows and notify the outgoing scene. They then start a load that is not awaited; it shows a
 * shared loading popup and raises OnChangeScene when it finishes. Each new scene reports itself
 * through SetCurrentScene, which passes it the stored NavigationArgs. Connection events set flags
 * that OnClientConnectionStateChanged reads to choose between a failure popup and a silent return
 * to the lobby. The current scene, args and loading popup are static, so all instances share them.
 */
using System;
using Assets.Script.Navigation.Scenes.Lobby;
using Assets.Scripts.Navigation.Scenes;
using Authentication;
using Cysharp.Threading.Tasks;
using Game.Locations;
using NorroVel.Localizations;
using NorroVel.Windows;
using Helpers;
using Navigation.Scenes;
using Navigation.Scenes.Game;
using PurrNet;
using PurrNet.Transports;
using SaveData.DataStorage;
using UI.Message;
using UI.Popups;
using UnityEngine.SceneManagement;
using VContainer;
using VContainer.Unity;

namespace Navigation
{
	public class NavigationService : IStartable, IDisposable
	{
		private const string ClientFlowLogPrefix = "[CLIENTFLOW]";

		[Inject] public WindowsManager WindowsManager { get; set; }
		[Inject] public NetworkManager NetworkManager { get; set; }
		[Inject] public HeroProgress HeroProgress { get; set; }


		/// <summary>
		/// Shared loading popup, where null means none is tracked. ShowLoadingPopupIfNeeded sets
		/// it, and closing it or CloseUserWindowsBeforeGameSceneExit clears it.
		/// </summary>
		private static PopupShadow _popupLoading;
		private static BaseScene _currentScene;
		/// <summary>
		/// Args of the latest navigation, handed to the next scene in SetCurrentScene.
		/// GetNavigationArgsForScene may replace them when a client enters Game through server
		/// sync.
		/// </summary>
		private static NavigationArgs _navigationArgs;

		/// <summary>
		/// Set while an exit or recovery flow runs. It makes further exit requests and disconnect
		/// events be ignored, and it aborts a client scene-sync wait.
		/// </summary>
		private bool _isClientExitToLobbyInProgress = false;
		private bool _versionMismatchDisconnectDetected = false;
		private bool _clientAuthenticationDenialDetected = false;
		/// <summary>
		/// True while a non-server client waits for the server to move it into Game; a disconnect
		/// during that wait counts as a connection failure rather than a normal drop. Cleared when
		/// a Game scene registers, on sync timeout, or after failure handling.
		/// </summary>
		private bool _isClientGameSceneSyncPending = false;

		public static event Action OnChangeScene;
		public bool HasClientAuthenticationDenial => _clientAuthenticationDenialDetected ;

		/// <summary>
		/// Subscribes to connection events. The NetworkManager subscription is skipped if injection
		/// left it null, while the static authenticator event is always hooked.
		/// </summary>
		public void Start()
		{
			if (NetworkManager != null)
			{
				NetworkManager.onClientConnectionState += OnClientConnectionStateChanged;
			}

			PurrNetSessionAuthenticator.OnClientAuthenticationDenied += OnClientAuthenticationDenied;
		}

		public void Dispose()
		{
			if (NetworkManager != null)
			{
				NetworkManager.onClientConnectionState -= OnClientConnectionStateChanged;
			}

			PurrNetSessionAuthenticator.OnClientAuthenticationDenied -= OnClientAuthenticationDenied;
		}

		/// <summary>
		/// Call before each connection attempt so flags from an earlier failed attempt don't turn
		/// the next disconnect into a failure popup.
		/// </summary>
		public void BeginClientConnectionAttempt()
		{
			_versionMismatchDisconnectDetected = false;
			_clientAuthenticationDenialDetected = false;
		}

		/// <summary>
		/// Only records the denial; the popup is shown later, when the resulting Disconnected state
		/// arrives.
		/// </summary>
		private void OnClientAuthenticationDenied(bool isVersionMismatch)
		{
			_clientAuthenticationDenialDetected = true;
			_versionMismatchDisconnectDetected = isVersionMismatch;
		}

		/// <summary>
		/// Undefined until a scene registers through SetCurrentScene.
		/// </summary>
		public static SceneType CurrentSceneType => _currentScene?.SceneType ?? SceneType.Undefined;

		/// <summary>
		/// Windows are closed while CurrentSceneType still reports the old scene, because the
		/// closing check depends on it. The load runs without being awaited.
		/// </summary>
		public void Navigate(NavigationArgs navigator)
		{
			CloseUserWindowsBeforeGameSceneExit(navigator);
			_currentScene?.OnNavigatedFrom();
			LoadLevelAsynchronously(navigator).Forget();
		}

		/// <summary>
		/// On a non-server client heading to Game, the client waits for the server to switch scenes
		/// instead of loading locally. The pending flag is set before the wait starts so a
		/// disconnect during it is treated as a failure.
		/// </summary>
		public void NavigateWithServerSceneSync(NavigationArgs navigator)
		{
			_isClientGameSceneSyncPending =
				navigator != null &&
				navigator.SceneType == SceneType.Game &&
				NetworkManager != null &&
				!NetworkManager.isServer;
			CloseUserWindowsBeforeGameSceneExit(navigator);
			_currentScene?.OnNavigatedFrom();
			LoadLevelWithServerSceneSyncAsync(navigator).Forget();
		}

		/// <summary>
		/// Player-requested exit. It is ignored while another exit runs, and refused with a red
		/// validation message while combat blocks regeneration; a null status skips the combat
		/// check.
		/// </summary>
		public void ExitClientToLobby(PlayerStatus playerStatus)
		{
			if (_isClientExitToLobbyInProgress)
			{
				return;
			}

			if (playerStatus != null && playerStatus.IsRegenBlockedByCombat())
			{
				GLog.I?.AddMessages(
					GLogMessageType.Validation,
					LockitKey.log_mess_exit_blocked_by_combat.Translate(),
					UnityEngine.Color.red
				);
				return;
			}

			ExitClientToLobbyAsync().Forget();
		}

		/// <summary>
		/// Reacts only to a client-side Disconnected outside an exit flow. A recorded denial, a
		/// version mismatch or a pending scene sync leads to the failure popup. Otherwise a drop
		/// while in Game returns to the lobby silently, and a drop in any other scene does nothing.
		/// </summary>
		private void OnClientConnectionStateChanged(ConnectionState state)
		{
			if (state != ConnectionState.Disconnected ||
			    _isClientExitToLobbyInProgress)
			{
				return;
			}

			if (NetworkManager == null || NetworkManager.isServer)
			{
				return;
			}

			if (_versionMismatchDisconnectDetected ||
			    _clientAuthenticationDenialDetected ||
			    _isClientGameSceneSyncPending)
			{
				HandleClientConnectionFailureAsync(_versionMismatchDisconnectDetected).Forget();
				return;
			}

			if (CurrentSceneType != SceneType.Game)
			{
				return;
			}

			ExitClientToLobbyAfterDisconnectAsync().Forget();
		}

		/// <summary>
		/// Returns the client to the lobby and shows an error popup. Scene cleanup is switched to
		/// KeepAllLoaded for the duration, and the finally block restores it and clears both
		/// progress flags even if a step throws.
		/// </summary>
		private async UniTaskVoid HandleClientConnectionFailureAsync(bool isVersionMismatch)
		{
			_isClientExitToLobbyInProgress = true;
			SceneCleanupMode? originalCleanupMode = null;

			try
			{
				if (CurrentSceneType != SceneType.Lobby)
				{
					CloseUserWindowsBeforeGameSceneExit(SceneType.Lobby);
					if (NetworkManager.networkRules != null)
					{
						originalCleanupMode = SetSceneCleanupMode(NetworkManager.networkRules, SceneCleanupMode.KeepAllLoaded);
					}
					// Waits one frame after closing windows and changing the cleanup mode before
					// starting the lobby load.
					await UniTask.NextFrame();
					Navigate(new LobbyNavigationAgrs());
					// Set again after Navigate, which stored its own args object, so the stored
					// args are the one built here.
					_navigationArgs = new LobbyNavigationAgrs();

					// Polls up to 300 frames for the lobby to register; at 60 fps that is about
					// five seconds, after which the popup opens regardless.
					for (int attempt = 0; attempt < 300 && CurrentSceneType != SceneType.Lobby; attempt++)
					{
						await UniTask.NextFrame();
					}
				}
				else
				{
					_navigationArgs = new LobbyNavigationAgrs();
				}

				CloseLoadingPopupIfOpen();
				// An empty or whitespace translation falls back to built-in text, and an empty
				// title opens the popup without a title.
				var description = LocalizationManager.TranslateKey(
					isVersionMismatch
						? "popup_connection_version_mismatch_desc"
						: "popup_connection_failed_desc",
					true);
				if (string.IsNullOrWhiteSpace(description))
				{
					description = GetConnectionFailureFallbackDescription(isVersionMismatch);
				}
				var title = LocalizationManager.TranslateKey(
					isVersionMismatch
						? "popup_connection_version_mismatch_title"
						: "popup_connection_failed_title",
					true);

				WindowsManager?
					.Open<Assets.Script.UI.Popups.PopupMessage>()
					?.InitPopup(
						Assets.Script.UI.Popups.PopupMessage.TypeMessage.Error,
						description,
						string.IsNullOrWhiteSpace(title) ? null : title);
			}
			finally
			{
				if (NetworkManager != null && originalCleanupMode.HasValue &&
				    NetworkManager.networkRules != null)
				{
					SetSceneCleanupMode(NetworkManager.networkRules, originalCleanupMode.Value);
				}

				_isClientExitToLobbyInProgress = false;
				_isClientGameSceneSyncPending = false;
			}
		}

		/// <summary>
		/// Built-in text used when the localized description is missing. It is Russian when the UI
		/// language is Russian, Ukrainian or Belarusian, and English otherwise.
		/// </summary>
		private static string GetConnectionFailureFallbackDescription(bool isVersionMismatch)
		{
			var useRussian = LocalizationManager.CurrentLanguage is
				LocalizationLanguage.Russian or
				LocalizationLanguage.Ukrainian or
				LocalizationLanguage.Belarusian;

			if (isVersionMismatch)
			{
				return useRussian
					? "Версия игры не совпадает с версией сервера. Обновите игру и попробуйте подключиться снова."
					: "Your game version does not match the server version. Update the game and try connecting again.";
			}

			return useRussian
				? "Сервер отклонил подключение или соединение было прервано. Попробуйте подключиться ещё раз."
				: "The server rejected the connection or the connection was interrupted. Please try again.";
		}

		/// <summary>
		/// Silent return to the lobby after an unexpected disconnect in Game. It handles the
		/// cleanup mode the same way as the failure path, but shows no popup and does not wait for
		/// the lobby.
		/// </summary>
		private async UniTaskVoid ExitClientToLobbyAfterDisconnectAsync()
		{
			_isClientExitToLobbyInProgress = true;
			SceneCleanupMode? originalCleanupMode = null;

			try
			{
				CloseUserWindowsBeforeGameSceneExit(SceneType.Lobby);

				if (NetworkManager.networkRules != null)
				{
					originalCleanupMode = SetSceneCleanupMode(NetworkManager.networkRules, SceneCleanupMode.KeepAllLoaded);
				}

				await UniTask.NextFrame();
				Navigate(new LobbyNavigationAgrs());
			}
			finally
			{
				if (NetworkManager != null && originalCleanupMode.HasValue &&
				    NetworkManager.networkRules != null)
				{
					SetSceneCleanupMode(NetworkManager.networkRules, originalCleanupMode.Value);
				}

				_isClientExitToLobbyInProgress = false;
			}
		}

		/// <summary>
		/// Closes the tracked popup and then forgets it; it does nothing if none is tracked.
		/// </summary>
		public void CloseLoadingPopupIfOpen()
		{
			if (_popupLoading == null)
			{
				return;
			}

			WindowsManager?.Close(_popupLoading);
			_popupLoading = null;
		}

		/// <summary>
		/// Does nothing if a popup is already tracked, so consecutive navigations share one popup.
		/// InitPersistent runs only when a popup actually opened.
		/// </summary>
		public void ShowLoadingPopupIfNeeded()
		{
			if (_popupLoading != null)
			{
				return;
			}

			_popupLoading = WindowsManager?.Open<PopupShadow>();
			if (_popupLoading == null)
			{
				return;
			}

			_popupLoading.InitPersistent();
		}

		/// <summary>
		/// Stores the args before loading so SetCurrentScene, called from the new scene, can find
		/// them. The load closes the popup only for non-Game targets; for Game it stays open.
		/// </summary>
		public async UniTaskVoid LoadLevelAsynchronously(NavigationArgs navigator)
		{
			_navigationArgs = navigator;
			LogClientFlow($"stage=navigation.load_async begin target={navigator.SceneName} targetType={navigator.SceneType}");
			const float delayBeforeLoading = 0f;

			ShowLoadingPopupIfNeeded();
			await LoadLevelAsync(navigator.SceneName, navigator.SceneType != SceneType.Game, delayBeforeLoading);
			LogClientFlow($"stage=navigation.load_async complete target={navigator.SceneName}");
			OnChangeScene?.Invoke();
		}

		public async UniTaskVoid LoadLevelWithServerSceneSyncAsync(NavigationArgs navigator)
		{
			_navigationArgs = navigator;
			LogClientFlow($"stage=navigation.server_scene_sync begin target={navigator.SceneName} targetType={navigator.SceneType}");
			const float delayBeforeLoading = 0f;

			ShowLoadingPopupIfNeeded();
			await LoadLevelWithServerSceneSyncAsync(
				navigator.SceneName,
				navigator.SceneType != SceneType.Game,
				delayBeforeLoading);
			LogClientFlow($"stage=navigation.server_scene_sync complete target={navigator.SceneName}");
			OnChangeScene?.Invoke();
		}

		/// <summary>
		/// A server loads through the PurrNet scene module, while anything else loads locally
		/// through Unity's SceneManager. A null operation returns early without closing the popup.
		/// </summary>
		private async UniTask LoadLevelAsync(string sceneName, bool closeLoadingPopupOnSceneLoaded, float delayBeforeLoading = 0)
		{
			if (delayBeforeLoading > 0)
			{
				await UniTask.Delay(TimeSpan.FromSeconds(delayBeforeLoading));
			}

			var asyncOp = NetworkManager != null && NetworkManager.isServer
				? NetworkManager.sceneModule.LoadSceneAsync(sceneName)
				: SceneManager.LoadSceneAsync(sceneName);

			if (asyncOp == null)
			{
				return;
			}

			// With activation held off, Unity stops progress at 0.9 once loading is done. The
			// scene is activated one second after that, and the method waits until it is fully
			// done.
			asyncOp.allowSceneActivation = false;

			while (asyncOp.progress < 0.9f)
			{
				await UniTask.Yield();
			}

			await UniTask.Delay(TimeSpan.FromSeconds(1));
			asyncOp.allowSceneActivation = true;
			while (!asyncOp.isDone)
			{
				await UniTask.Yield();
			}
           
            // Adds three seconds before the popup may close and unused assets are unloaded.
            await UniTask.Delay(TimeSpan.FromSeconds(3));
            
            if (closeLoadingPopupOnSceneLoaded && _popupLoading != null)
            {
                CloseLoadingPopupIfOpen();
			}

			UnityEngine.Resources.UnloadUnusedAssets();
		}

		/// <summary>
		/// The server side loads the same way as LoadLevelAsync. The client side loads nothing: it
		/// polls until the active scene name matches, for up to 15 seconds of real time, and leaves
		/// early if an exit flow starts or the client drops while a Game sync is pending.
		/// </summary>
		private async UniTask LoadLevelWithServerSceneSyncAsync(
			string sceneName,
			bool closeLoadingPopupOnSceneLoaded,
			float delayBeforeLoading = 0)
		{
			if (delayBeforeLoading > 0)
			{
				await UniTask.Delay(TimeSpan.FromSeconds(delayBeforeLoading));
			}

			if (NetworkManager != null && NetworkManager.isServer)
			{
				LogClientFlow($"stage=scene_load.server begin target={sceneName}");
				var asyncOp = NetworkManager.sceneModule.LoadSceneAsync(sceneName);
				if (asyncOp == null)
				{
					LogClientFlow($"stage=scene_load.server abort target={sceneName} reason=null_async_operation");
					return;
				}

				asyncOp.allowSceneActivation = false;

				while (asyncOp.progress < 0.9f)
				{
					await UniTask.Yield();
				}

				await UniTask.Delay(TimeSpan.FromSeconds(1));
				asyncOp.allowSceneActivation = true;
				while (!asyncOp.isDone)
				{
					await UniTask.Yield();
				}
				LogClientFlow($"stage=scene_load.server complete target={sceneName}");
			}
			else
			{
				var startedAt = UnityEngine.Time.realtimeSinceStartup;
				var nextLogAt = startedAt;
				var isSceneSynced = false;
				LogClientFlow($"stage=scene_sync.client_wait begin target={sceneName}");
				// realtimeSinceStartup keeps the timeout independent of Time.timeScale.
				while ((UnityEngine.Time.realtimeSinceStartup - startedAt) < 15f)
				{
					if (_isClientExitToLobbyInProgress)
					{
						LogClientFlow($"stage=scene_sync.client_wait aborted target={sceneName} reason=disconnect_recovery");
						return;
					}

					var activeScene = SceneManager.GetActiveScene();
					if (activeScene.IsValid() &&
					    activeScene.isLoaded &&
					    activeScene.name == sceneName)
					{
						isSceneSynced = true;
						LogClientFlow($"stage=scene_sync.client_wait complete target={sceneName} elapsed={(UnityEngine.Time.realtimeSinceStartup - startedAt):0.00}");
						break;
					}

					if (NetworkManager != null &&
					    !NetworkManager.isServer &&
					    NetworkManager.clientState == ConnectionState.Disconnected &&
					    _isClientGameSceneSyncPending)
					{
						LogClientFlow($"stage=scene_sync.client_wait failed target={sceneName} reason=disconnected");
						HandleClientConnectionFailureAsync(_versionMismatchDisconnectDetected).Forget();
						return;
					}

					// Limits progress logging to once every two seconds.
					if (UnityEngine.Time.realtimeSinceStartup >= nextLogAt)
					{
						LogClientFlow($"stage=scene_sync.client_wait waiting target={sceneName} active={(activeScene.IsValid() ? activeScene.name : "invalid")} elapsed={(UnityEngine.Time.realtimeSinceStartup - startedAt):0.00}");
						nextLogAt = UnityEngine.Time.realtimeSinceStartup + 2f;
					}

					await UniTask.Yield();
				}

				// On timeout, a dropped connection still goes to failure handling. Otherwise the
				// pending flag is cleared and the method goes on to the delay and popup close as
				// if the scene had synced.
				if (!isSceneSynced)
				{
					LogClientFlow($"stage=scene_sync.client_wait timeout target={sceneName} timeout={15f:0.00}");
					if (NetworkManager != null &&
					    !NetworkManager.isServer &&
					    NetworkManager.clientState == ConnectionState.Disconnected &&
					    _isClientGameSceneSyncPending)
					{
						HandleClientConnectionFailureAsync(_versionMismatchDisconnectDetected).Forget();
						return;
					}

					_isClientGameSceneSyncPending = false;
				}
			}

			await UniTask.Delay(TimeSpan.FromSeconds(3));

			if (closeLoadingPopupOnSceneLoaded && _popupLoading != null)
			{
				CloseLoadingPopupIfOpen();
			}

			UnityEngine.Resources.UnloadUnusedAssets();
		}

		/// <summary>
		/// Player-initiated exit. It stops the client, waits up to five seconds for Disconnected,
		/// restores the cleanup mode and navigates to the lobby. Because the exit flag is set, the
		/// disconnect this causes is ignored by OnClientConnectionStateChanged.
		/// </summary>
		private async UniTaskVoid ExitClientToLobbyAsync()
		{
			_isClientExitToLobbyInProgress = true;
			SceneCleanupMode? originalCleanupMode = null;

			try
			{
				CloseUserWindowsBeforeGameSceneExit(SceneType.Lobby);

				// A server or host skips the cleanup-mode change and StopClient and goes straight
				// to the lobby.
				if (NetworkManager != null && !NetworkManager.isServer && NetworkManager.networkRules != null)
				{
					originalCleanupMode = SetSceneCleanupMode(
						NetworkManager.networkRules,
						SceneCleanupMode.KeepAllLoaded);
				}

				if (NetworkManager != null && !NetworkManager.isServer && NetworkManager.isClient)
				{
					NetworkManager.StopClient();

					var startedAt = UnityEngine.Time.realtimeSinceStartup;
					while (NetworkManager != null &&
					       NetworkManager.clientState != ConnectionState.Disconnected &&
					       (UnityEngine.Time.realtimeSinceStartup - startedAt) < 5f)
					{
						await UniTask.Yield();
					}
				}

				if (NetworkManager != null && originalCleanupMode.HasValue && NetworkManager.networkRules != null)
				{
					SetSceneCleanupMode(NetworkManager.networkRules, originalCleanupMode.Value);
				}

				Navigate(new LobbyNavigationAgrs());
			}
			finally
			{
				if (NetworkManager != null && originalCleanupMode.HasValue && NetworkManager.networkRules != null)
				{
					SetSceneCleanupMode(NetworkManager.networkRules, originalCleanupMode.Value);
				}

				_isClientExitToLobbyInProgress = false;
			}
		}

		/// <summary>
		/// Null args close nothing.
		/// </summary>
		private void CloseUserWindowsBeforeGameSceneExit(NavigationArgs navigator)
		{
			if (navigator == null)
			{
				return;
			}

			CloseUserWindowsBeforeGameSceneExit(navigator.SceneType);
		}

		/// <summary>
		/// Acts only when leaving Game for a different scene type, and quick-closes any open popups
		/// and fullscreen windows. The tracked loading popup is cleared because it may have closed
		/// with them, so the next ShowLoadingPopupIfNeeded opens a fresh one.
		/// </summary>
		private void CloseUserWindowsBeforeGameSceneExit(SceneType targetSceneType)
		{
			if (CurrentSceneType != SceneType.Game ||
			    targetSceneType == SceneType.Game ||
			    WindowsManager == null)
			{
				return;
			}

			var hasPopups = WindowsManager.IsOpenedAny(WindowLayersEnum.Popup);
			var hasWindows = WindowsManager.IsOpenedAny(WindowLayersEnum.Fullscreen);
			if (!hasPopups && !hasWindows)
			{
				return;
			}

			if (hasPopups)
			{
				WindowsManager.CloseAllPopUpsFast();
			}

			if (hasWindows)
			{
				WindowsManager.CloseAllWindowsFast();
			}

			_popupLoading = null;
		}

		/// <summary>
		/// Swaps the disconnect cleanup mode inside the private default scene rules through
		/// reflection and returns the previous value. It returns null if any field or object is
		/// missing, which tells callers there is nothing to restore.
		/// </summary>
		private static SceneCleanupMode? SetSceneCleanupMode(NetworkRules networkRules, SceneCleanupMode mode)
		{
			if (networkRules == null)
			{
				return null;
			}

			var defaultRulesField = typeof(NetworkRules).GetField(
				"_defaultSceneRules",
				System.Reflection.BindingFlags.Instance |
				System.Reflection.BindingFlags.NonPublic
			);
			if (defaultRulesField == null)
			{
				return null;
			}

			var defaultRules = defaultRulesField.GetValue(networkRules);
			if (defaultRules == null)
			{
				return null;
			}

			var cleanupField = defaultRules.GetType().GetField(
				"sceneCleanupModeOnDisconnect",
				System.Reflection.BindingFlags.Instance |
				System.Reflection.BindingFlags.Public
			);
			if (cleanupField == null)
			{
				return null;
			}

			var previousValue = (SceneCleanupMode)cleanupField.GetValue(defaultRules);
			cleanupField.SetValue(defaultRules, mode);
			// Writes the object back so the change persists if the default rules are a value type,
			// where GetValue returns a boxed copy.
			defaultRulesField.SetValue(networkRules, defaultRules);
			return previousValue;
		}

		/// <summary>
		/// Setting the same scene again does nothing. Registering a Game scene ends any pending
		/// client sync, and the new scene then receives its args through OnNavigatedTo.
		/// </summary>
		public void SetCurrentScene(BaseScene scene)
		{
			if (scene != _currentScene)
			{
				_currentScene = scene;
				if (scene != null && scene.SceneType == SceneType.Game)
				{
					_isClientGameSceneSyncPending = false;
				}
				LogClientFlow(
					$"stage=navigation.current_scene set scene={(scene != null ? scene.SceneType.ToString() : "null")} argsType={_navigationArgs?.GetType().Name ?? "null"} argsScene={_navigationArgs?.SceneType.ToString() ?? "null"}");
				_currentScene?.OnNavigatedTo(GetNavigationArgsForScene(scene));
			}
		}

		/// <summary>
		/// Stored args whose scene type matches are passed through unchanged. A non-server client
		/// landing in Game with other args gets new GameNavigationArgs(true, TeleportType.None)
		/// when HeroProgress.GetCurrent() is non-null; this happens, for example, after it follows
		/// the server's scene switch. Otherwise the stored args are returned as they are, possibly
		/// null or for another scene.
		/// </summary>
		private NavigationArgs GetNavigationArgsForScene(BaseScene scene)
		{
			if (scene == null)
			{
				return _navigationArgs;
			}

			if (_navigationArgs != null &&
			    _navigationArgs.SceneType == scene.SceneType)
			{
				return _navigationArgs;
			}

			if (scene.SceneType == SceneType.Game &&
			    NetworkManager != null &&
			    !NetworkManager.isServer &&
			    HeroProgress.GetCurrent() != null)
			{
				LogClientFlow("stage=navigation.args.restore target=GameScene reason=client_scene_sync");
				_navigationArgs = new GameNavigationArgs(true, TeleportType.None);
			}

			return _navigationArgs;
		}

		private void LogClientFlow(string message)
		{
		}

		/// <summary>
		/// Returns null until a scene registers through SetCurrentScene.
		/// </summary>
		public static BaseScene GetCurrentScene()
		{
			return _currentScene;
		}
	}
}
