/*
 * Runs a load-test client, started with -serverLoadTestClient, through the full join sequence. It
 * resolves a session token, waits for app data, points the transport at the target server and
 * makes sure a local hero exists. It then begins the hero session, connects, syncs and selects the
 * hero, waits for GameScene, requests a spawn and stays online for the set duration. Setup
 * failures exit with code 1, a lost connection during the hold with 2, and a finished run with 0.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Cysharp.Threading.Tasks;
using Data;
using Game.Locations;
using Game.Slot.Enum;
using Navigation;
using Newtonsoft.Json;
using PurrNet;
using PurrNet.Transports;
using SaveData;
using SaveData.DataStorage;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

namespace Server.LoadTesting
{
    /// <summary>
    /// Used only when the application is launched with -serverLoadTestClient.
    /// Normal player builds do not execute this path.
    /// </summary>
    public static class ServerLoadTestClientBootstrap
    {
        /// <summary>
        /// Flags are matched case-insensitively; a flag that carries a value takes it from the
        /// argument that follows.
        /// </summary>
        public const string EnableArg = "-serverLoadTestClient";
        public const string AddressArg = "-serverLoadTestAddress";
        public const string PortArg = "-serverLoadTestPort";
        public const string IndexArg = "-serverLoadTestIndex";
        public const string ClientLabelPrefixArg = "-serverLoadTestClientLabelPrefix";
        /// <summary>
        /// Read only when -serverLoadTestClientLabelPrefix is absent.
        /// </summary>
        private const string LegacyUserPrefixArg = "-serverLoadTestUserPrefix";
        public const string SessionTokenArg = "-serverLoadTestSessionToken";
        public const string IdentityFileArg = "-serverLoadTestIdentityFile";
        public const string DurationArg = "-serverLoadTestDuration";
        public const string StaggerArg = "-serverLoadTestStagger";
        public const string LocationArg = "-serverLoadTestLocation";
        public const string TeleportArg = "-serverLoadTestTeleport";
        public const string ClassArg = "-serverLoadTestClass";

        private const string GameSceneName = "GameScene";
        /// <summary>
        /// Each wait ends at its timeout without throwing; only the connect wait then quits.
        /// </summary>
        private static readonly TimeSpan AppDataTimeout = TimeSpan.FromSeconds(10);
        private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(15);
        private static readonly TimeSpan GameSceneTimeout = TimeSpan.FromSeconds(20);

        public static bool IsRequested()
        {
            return HasArg(EnableArg);
        }

        internal static async UniTask RunAsync(
            NetworkManager networkManager,
            NavigationService navigationService,
            IHeroProfileService heroProfileService,
            HeroProgress heroProgress,
            HeroStorage heroStorage)
        {
            var settings = LoadTestClientSettings.Parse();
            // vSync is turned off so that the 15 fps target takes effect and keeps per-process
            // frame work low.
            QualitySettings.vSyncCount = 0;
            Application.targetFrameRate = 15;

            // An optional delay before any work, so that clients launched together start at
            // spread-out times.
            if (settings.StaggerSeconds > 0.0f)
                await UniTask.Delay(TimeSpan.FromSeconds(settings.StaggerSeconds), DelayType.Realtime);

            Debug.Log("[LoadTest] Resolving the session");
            var sessionToken = await ResolveSessionTokenAsync(settings);
            if (string.IsNullOrWhiteSpace(sessionToken))
            {
                Debug.LogError("[LoadTest] No session: give " + SessionTokenArg + " or " + IdentityFileArg);
                QuitWithError();
                return;
            }
            // The token goes to the session store before any connection is made.
            new Authentication.AuthSessionStore().UseProcessToken(sessionToken);

            // Continues after 10 s even if AppData never reports itself initialized.
            await WaitForAppDataAsync();

            if (networkManager == null)
            {
                QuitWithError();
                return;
            }

            // Address and port are written before ConnectClientAsync starts the client.
            ConfigureTransport(networkManager.transport, settings.Address, settings.Port);
            Debug.Log("[LoadTest] Preparing the local hero");
            await heroStorage.Load();
            await EnsureLocalHeroAsync(heroProfileService, heroProgress, settings);
            // As LobbyScene does, the hero session begins before connecting, so the connection
            // authenticates for the selected hero.
            if (networkManager.authenticator is Authentication.PurrNetSessionAuthenticator authenticator)
                authenticator.BeginClientHeroSession(heroProgress.GetCurrent()?.id ?? 0);

            Debug.Log("[LoadTest] Connecting to " + settings.Address + ":" + settings.Port);
            // A failed connection calls QuitWithError, which asks Unity to exit with code 1 and
            // does not throw.
            await ConnectClientAsync(networkManager);

            Debug.Log("[LoadTest] Syncing and selecting the hero");
            await SyncAndSelectHeroAsync(heroProfileService, heroProgress);
            Debug.Log("[LoadTest] Waiting for " + GameSceneName);
            await WaitForGameSceneAsync(navigationService);
            Debug.Log("[LoadTest] Requesting the hero's spawn");
            await RequestHeroSpawnAsync(networkManager, heroProgress, settings);
            Debug.Log("[LoadTest] Online for " + settings.DurationSeconds + " s");
            await KeepAliveAsync(networkManager, settings.DurationSeconds);
        }

        /// <summary>
        /// Tries token sources in this order: the -serverLoadTestSessionToken value, then a stored
        /// token from the identity file that the auth API still accepts. Next comes a login with
        /// the stored recovery code and password, and last a fresh signup. Any failure other than a
        /// 401 on validation returns an empty string, which RunAsync treats as fatal.
        /// </summary>
        private static async UniTask<string> ResolveSessionTokenAsync(LoadTestClientSettings settings)
        {
            if (!string.IsNullOrWhiteSpace(settings.SessionToken))
                return settings.SessionToken;

            if (string.IsNullOrWhiteSpace(settings.IdentityFile))
                return string.Empty;

            LoadTestIdentity identity = LoadIdentity(settings.IdentityFile);
            var authApi = new Authentication.AuthApiClient();
            if (identity != null && !string.IsNullOrWhiteSpace(identity.SessionToken))
            {
                try
                {
                    await authApi.ValidateSessionAsync(identity.SessionToken);
                    return identity.SessionToken;
                }
                catch (Authentication.AuthApiException ex) when (ex.StatusCode == 401)
                {
                    // Recreate only credentials, never provenance. The fresh session must come from the configured API.
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }

            // Reached with no identity, with an identity that has no token, or after the stored
            // token was rejected with 401.
            try
            {
                Authentication.AuthResult authResult;
                if (identity != null && !string.IsNullOrWhiteSpace(identity.RecoveryCode)
                    && !string.IsNullOrWhiteSpace(identity.Password))
                {
                    authResult = await authApi.LoginAsync(identity.RecoveryCode, identity.Password);
                    if (authResult == null || string.IsNullOrWhiteSpace(authResult.SessionToken))
                        throw new InvalidOperationException("Auth API returned an empty login session.");

                    // The new token is written back so that the validation path can reuse it on
                    // the next run; a failed write is caught below, and the run then gets no token
                    // even though the login succeeded.
                    identity.SessionToken = authResult.SessionToken;
                    SaveIdentity(settings.IdentityFile, identity);
                    return authResult.SessionToken;
                }

                // Each signup uses new random credentials: Guid format N gives 32 hex digits, and
                // the .invalid top-level domain is reserved and never resolves.
                string password = $"WOH-LoadTest-{Guid.NewGuid():N}";
                string email = $"loadtest-{Guid.NewGuid():N}@example.invalid";
                authResult = await authApi.SignUpAsync(password, email);
                if (authResult == null || string.IsNullOrWhiteSpace(authResult.SessionToken)
                    || string.IsNullOrWhiteSpace(authResult.RecoveryCode))
                    throw new InvalidOperationException("Auth API returned incomplete signup credentials.");

                // The generated password is stored next to the returned recovery code, since the
                // login path needs both.
                identity = new LoadTestIdentity
                {
                    SessionToken = authResult.SessionToken,
                    RecoveryCode = authResult.RecoveryCode,
                    Password = password
                };
                SaveIdentity(settings.IdentityFile, identity);
                return authResult.SessionToken;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns null for a missing, unreadable or malformed file, which sends the caller on to
        /// signup.
        /// </summary>
        private static LoadTestIdentity LoadIdentity(string path)
        {
            try
            {
                return File.Exists(path)
                    ? JsonConvert.DeserializeObject<LoadTestIdentity>(File.ReadAllText(path))
                    : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Creates the parent directory first; a bare file name has no directory part and is
        /// written relative to the working directory. Write errors propagate to the caller.
        /// </summary>
        private static void SaveIdentity(string path, LoadTestIdentity identity)
        {
            string directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrWhiteSpace(directory))
                Directory.CreateDirectory(directory);
            File.WriteAllText(path, JsonConvert.SerializeObject(identity));
        }

        private static async UniTask WaitForAppDataAsync()
        {
            await UniTask.WaitUntil(() => AppData.IsInitialized)
                .TimeoutWithoutException(AppDataTimeout, DelayType.Realtime);
        }

        private static async UniTask EnsureLocalHeroAsync(
            IHeroProfileService heroProfileService,
            HeroProgress heroProgress,
            LoadTestClientSettings settings)
        {
            // An existing current hero is reused; otherwise one is created and named from the
            // index, so index 7 gives LoadTest_0007.
            if (heroProgress.GetCurrent() != null)
                return;

            await heroProfileService.CreateHeroAsync(settings.HeroName, settings.ClassType);
        }

        private static async UniTask ConnectClientAsync(NetworkManager networkManager)
        {
            // StartClient is called only when the manager is neither client nor server, so a peer
            // that is already running is not restarted.
            if (!networkManager.isClient && !networkManager.isServer)
                networkManager.StartClient();

            // TimeoutWithoutException yields true when the 15 s limit passes first; the wait also
            // ends if the manager is destroyed.
            bool timedOut = await UniTask
                .WaitUntil(() => networkManager == null || networkManager.isClient)
                .TimeoutWithoutException(ConnectTimeout, DelayType.Realtime);

            if (timedOut || networkManager == null || !networkManager.isClient)
                QuitWithError();
        }

        private static async UniTask SyncAndSelectHeroAsync(
            IHeroProfileService heroProfileService,
            HeroProgress heroProgress)
        {
            // Sync is awaited before selection; if there is no current hero afterwards, the client
            // quits with code 1.
            await heroProfileService.SyncLocalHeroesToServerAsync();

            Hero hero = heroProgress.GetCurrent();
            if (hero == null)
            {
                QuitWithError();
                return;
            }

            await heroProfileService.SelectHeroAsync(hero.id, hero.accessToken);
        }

        private static async UniTask WaitForGameSceneAsync(NavigationService navigationService)
        {
            // TimeoutWithoutException yields true on timeout, so here loaded is true only when
            // GameScene did not become active within 20 s. In that case the scene is loaded
            // directly; otherwise the method returns at once.
            bool loaded = await UniTask
                .WaitUntil(IsGameSceneLoaded)
                .TimeoutWithoutException(GameSceneTimeout, DelayType.Realtime);

            if (!loaded)
                return;

            AsyncOperation asyncOp = SceneManager.LoadSceneAsync(GameSceneName);
            if (asyncOp != null)
            {
                // Polls once per frame until the scene load finishes, then yields one more frame
                // before closing any loading popup.
                while (!asyncOp.isDone)
                    await UniTask.Yield();
            }

            await UniTask.Yield();
            navigationService?.CloseLoadingPopupIfOpen();
        }

        private static async UniTask RequestHeroSpawnAsync(
            NetworkManager networkManager,
            HeroProgress heroProgress,
            LoadTestClientSettings settings)
        {
            // Position is always Vector3.zero from Parse; location and teleport type come from the
            // flags.
            await HeroSpawnNetwork.RequestCurrentHeroSpawnAsync(
                networkManager,
                heroProgress,
                settings.Position,
                settings.Location,
                settings.TeleportType);
        }

        /// <summary>
        /// A duration of zero keeps the client online until the connection drops. The connection is
        /// checked once a second: losing it exits with code 2, and reaching the duration stops the
        /// client and exits with code 0.
        /// </summary>
        private static async UniTask KeepAliveAsync(NetworkManager networkManager, float durationSeconds)
        {
            float startedAt = Time.realtimeSinceStartup;
            float nextLogAt = startedAt + 10.0f;

            while (durationSeconds <= 0.0f || Time.realtimeSinceStartup - startedAt < durationSeconds)
            {
                if (networkManager == null || !networkManager.isClient)
                {
                    Application.Quit(2);
                    return;
                }

                if (Time.realtimeSinceStartup >= nextLogAt)
                {
                    nextLogAt = Time.realtimeSinceStartup + 10.0f;
                }

                await UniTask.Delay(TimeSpan.FromSeconds(1), DelayType.Realtime);
            }

            if (networkManager != null && networkManager.isClient)
                networkManager.StopClient();

            Application.Quit(0);
        }

        private static bool IsGameSceneLoaded()
        {
            Scene activeScene = SceneManager.GetActiveScene();
            return activeScene.IsValid() && activeScene.isLoaded && activeScene.name == GameSceneName;
        }

        /// <summary>
        /// Each value is written under both a plain and an underscore-prefixed name; any name the
        /// transport type lacks is skipped without error.
        /// </summary>
        private static void ConfigureTransport(GenericTransport transport, string address, ushort port)
        {
            if (transport == null)
                return;

            SetMember(transport, "address", address);
            SetMember(transport, "serverPort", port);
            SetMember(transport, "_address", address);
            SetMember(transport, "_serverPort", port);

        }

        /// <summary>
        /// A writable property of that name, public or not, is used first; otherwise a field of
        /// that name is set, and if neither exists nothing happens.
        /// </summary>
        private static void SetMember(object target, string memberName, object value)
        {
            Type type = target.GetType();
            PropertyInfo property = type.GetProperty(memberName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (property != null && property.CanWrite)
            {
                property.SetValue(target, value);
                return;
            }

            FieldInfo field = type.GetField(memberName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            field?.SetValue(target, value);
        }

        private static bool HasArg(string name)
        {
            string[] args = Environment.GetCommandLineArgs();
            for (int i = 0; i < args.Length; i++)
            {
                if (string.Equals(args[i], name, StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the argument right after the first matching flag, whatever it is; a flag in last
        /// position has no value and gives the fallback.
        /// </summary>
        private static string GetArg(string name, string fallback)
        {
            string[] args = Environment.GetCommandLineArgs();
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (string.Equals(args[i], name, StringComparison.OrdinalIgnoreCase))
                    return args[i + 1];
            }

            return fallback;
        }

        private static void QuitWithError()
        {
            Application.Quit(1);
        }

        private sealed class LoadTestClientSettings
        {
            public int Index { get; private set; }
            public string Address { get; private set; }
            public ushort Port { get; private set; }
            public string ClientLabel { get; private set; }
            public string SessionToken { get; private set; }
            public string IdentityFile { get; private set; }
            public string HeroName { get; private set; }
            public ClassType ClassType { get; private set; }
            public LocationsType Location { get; private set; }
            public TeleportType TeleportType { get; private set; }
            public Vector3 Position { get; private set; }
            public float DurationSeconds { get; private set; }
            public float StaggerSeconds { get; private set; }

            public static LoadTestClientSettings Parse()
            {
                int index = ParseInt(GetArg(IndexArg, "0"), 0);
                string labelPrefix = GetArg(ClientLabelPrefixArg, GetArg(LegacyUserPrefixArg, "loadtest"));
                ClassType classType = ParseEnum(GetArg(ClassArg, nameof(ClassType.Swordman)), ClassType.Swordman);
                TeleportType teleportType = ParseDefinedEnum(GetArg(TeleportArg, nameof(TeleportType.None)), TeleportType.None);
                // A teleport type other than None decides the location through TeleportManager,
                // and -serverLoadTestLocation is then ignored.
                LocationsType location = teleportType == TeleportType.None
                    ? ParseDefinedEnum(GetArg(LocationArg, nameof(LocationsType.TalkingIsland)), LocationsType.TalkingIsland)
                    : TeleportManager.GetCurrentLocationType(teleportType);

                // Ports out of range are clamped, so 70000 becomes 65535 and 0 becomes 1, and
                // unparseable text gives 54498. A negative duration or stagger becomes 0, so a
                // negative duration also means running until disconnected.
                return new LoadTestClientSettings
                {
                    Index = index,
                    Address = GetArg(AddressArg, "127.0.0.1"),
                    Port = (ushort)Mathf.Clamp(ParseInt(GetArg(PortArg, "54498"), 54498), 1, ushort.MaxValue),
                    ClientLabel = $"{labelPrefix}_{index:0000}",
                    SessionToken = GetArg(SessionTokenArg, string.Empty),
                    IdentityFile = GetArg(IdentityFileArg, string.Empty),
                    HeroName = $"LoadTest_{index:0000}",
                    ClassType = classType,
                    Location = location,
                    TeleportType = teleportType,
                    Position = Vector3.zero,
                    DurationSeconds = Mathf.Max(0.0f, ParseFloat(GetArg(DurationArg, "0"), 0.0f)),
                    StaggerSeconds = Mathf.Max(0.0f, ParseFloat(GetArg(StaggerArg, "0"), 0.0f))
                };
            }

            private static int ParseInt(string value, int fallback)
            {
                return int.TryParse(value, out int parsed) ? parsed : fallback;
            }

            /// <summary>
            /// float.TryParse without a format provider uses the current culture, so the decimal
            /// separator it accepts depends on the machine.
            /// </summary>
            private static float ParseFloat(string value, float fallback)
            {
                return float.TryParse(value, out float parsed) ? parsed : fallback;
            }

            private static T ParseEnum<T>(string value, T fallback) where T : struct
            {
                return Enum.TryParse(value, true, out T parsed) ? parsed : fallback;
            }

            /// <summary>
            /// Enum.TryParse also accepts numeric text, so a number that names no member, such as
            /// 999, parses but is replaced by the fallback here.
            /// </summary>
            private static T ParseDefinedEnum<T>(string value, T fallback) where T : struct
            {
                T parsed = ParseEnum(value, fallback);
                return Enum.IsDefined(typeof(T), parsed) ? parsed : fallback;
            }

        }

        /// <summary>
        /// Saved as JSON in the identity file, with the session token, recovery code and password
        /// in plain text.
        /// </summary>
        private sealed class LoadTestIdentity
        {
            public string SessionToken { get; set; }
            public string RecoveryCode { get; set; }
            public string Password { get; set; }
        }
    }
}
