using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PurrNet;
using PurrNet.Authentication;
using PurrNet.Modules;
using PurrNet.Transports;
using UnityEngine;

namespace Authentication
{
    /// <summary>
    /// Performs PurrNet connection authentication using the client version,
    /// content release, selected hero and session token.
    /// </summary>
    [RequireComponent(typeof(NetworkManager))]
    public sealed class PurrNetSessionAuthenticator : AuthenticationBehaviour<
        SessionAuthenticationPayload,
        SessionAuthenticationDenial>
    {
        private readonly struct PendingSession
        {
            public PendingSession(long accountId, int heroId)
            {
                AccountId = accountId;
                HeroId = heroId;
            }

            public long AccountId { get; }
            public int HeroId { get; }
        }

        private const string REQUIRED_CLIENT_VERSION_ENV = "WOH_REQUIRED_CLIENT_VERSION";
        private const int MAX_CLIENT_VERSION_LENGTH = 32;
        private const int MAX_SESSION_TOKEN_LENGTH = 256;

        public static event Action<bool> OnClientAuthenticationDenied;

        private readonly Dictionary<Connection, PendingSession> _pendingSessions =
            new Dictionary<Connection, PendingSession>();
        private readonly Dictionary<PlayerID, string> _presenceIds =
            new Dictionary<PlayerID, string>();
        private readonly Dictionary<string, PendingSession> _presenceOwners =
            new Dictionary<string, PendingSession>();
        private readonly HashSet<string> _offlineTradePresenceIds =
            new HashSet<string>();
        private readonly List<string> _heartbeatPresenceIds = new List<string>();
        private readonly List<string> _offlineTradePresenceIdsToClose = new List<string>();
        private NetworkManager _networkManager;
        private PlayersManager _subscribedPlayerModule;
        private string _requiredClientVersion;
        private string _selectedClientHeroCookie;
        private int _selectedClientHeroId;
        private string _contentVersion = "builtin";
        private ContentReleaseId _contentReleaseId;

        internal string ContentVersion
        {
            set
            {
                // Parsing runs before the text is stored, so a malformed value throws and leaves
                // both fields at their previous values.
                _contentReleaseId = ContentReleaseId.Parse(value);
                _contentVersion = value;
            }
        }

        private void Awake()
        {
            _networkManager = GetComponent<NetworkManager>();
            _requiredClientVersion = Environment.GetEnvironmentVariable(REQUIRED_CLIENT_VERSION_ENV);
            // A missing or blank environment variable falls back to this build's own version, so
            // by default only identical builds connect.
            if (string.IsNullOrWhiteSpace(_requiredClientVersion))
            {
                _requiredClientVersion = Application.version;
            }
        }

        private void Start()
        {
            // Join and leave events are only watched on the server, where accounts are bound to
            // players.
            if (_networkManager == null || !_networkManager.isServer) { return; }
            if (_networkManager.playerModule == null)
            {
                Debug.LogError("[AUTHFLOW] stage=purr_auth_bind result=player_module_unavailable");
                return;
            }
            _subscribedPlayerModule = _networkManager.playerModule;
            _subscribedPlayerModule.onPrePlayerJoined += OnPrePlayerJoined;
            _subscribedPlayerModule.onPlayerLeft += OnPlayerLeft;
        }

        private void OnDestroy()
        {
            if (_subscribedPlayerModule == null) { return; }
            _subscribedPlayerModule.onPrePlayerJoined -= OnPrePlayerJoined;
            _subscribedPlayerModule.onPlayerLeft -= OnPlayerLeft;
        }

        /// <summary>
        /// Starts an explicit hero session from the client.  A new cookie is
        /// sent with the authentication request.
        /// </summary>
        public void BeginClientHeroSession(int heroId)
        {
            // Zero or negative ids are ignored and leave the previous cookie and hero in place;
            // the server would deny such an id anyway.
            if (heroId <= 0) { return; }
            // A fresh cookie per hero choice keeps a later request from passing for an earlier
            // hero session.
            _selectedClientHeroCookie = Guid.NewGuid().ToString("N");
            _selectedClientHeroId = heroId;
            Debug.Log($"[TRADE_CLIENT] stage=hero_session.begin heroId={heroId} newCookie=true");
        }

        protected override Task<AuthenticationRequest<SessionAuthenticationPayload>> GetClientPayload()
        {
            AuthSessionStore store = new AuthSessionStore();
            // The token may stay null when none is stored; the server then denies the request as
            // Rejected.
            store.TryGetToken(out string token);
            Debug.Log(
                $"[AUTHFLOW] stage=purr_auth.client_payload result={(string.IsNullOrWhiteSpace(token) ? "missing_token" : "ready")} tokenLength={token?.Length ?? 0}");
            SessionAuthenticationPayload payload =
                new SessionAuthenticationPayload
                {
                    clientVersion = Application.version,
                    sessionToken = token,
                    heroId = _selectedClientHeroId,
                    contentVersion = _contentReleaseId
                };
            return Task.FromResult(
                new AuthenticationRequest<SessionAuthenticationPayload>(payload)
                {
                    cookie = _selectedClientHeroCookie
                });
        }

        protected override async Task<AuthenticationResponse<SessionAuthenticationDenial>>
            ValidateClientPayload(Connection connection, SessionAuthenticationPayload payload)
        {
            // Checks go from cheapest to most specific; only an exact version mismatch is reported
            // as ClientVersionMismatch, everything else as Rejected.
            if (string.IsNullOrEmpty(payload.clientVersion) ||
                payload.clientVersion.Length > MAX_CLIENT_VERSION_LENGTH)
            {
                return AuthenticationResponse<SessionAuthenticationDenial>.Deny(
                    SessionAuthenticationDenial.Rejected);
            }

            // Ordinal comparison needs an exact match, so "1.0" and "1.0.0" differ.
            if (!string.Equals(
                    payload.clientVersion,
                    _requiredClientVersion,
                    StringComparison.Ordinal))
            {
                return AuthenticationResponse<SessionAuthenticationDenial>.Deny(
                    SessionAuthenticationDenial.ClientVersionMismatch);
            }

            if (!_contentReleaseId.Matches(payload.contentVersion))
            {
                return AuthenticationResponse<SessionAuthenticationDenial>.Deny(
                    SessionAuthenticationDenial.Rejected);
            }

            if (payload.heroId <= 0)
            {
                return AuthenticationResponse<SessionAuthenticationDenial>.Deny(
                    SessionAuthenticationDenial.Rejected);
            }

            string token = payload.sessionToken;
            if (string.IsNullOrWhiteSpace(token) ||
                token.Length > MAX_SESSION_TOKEN_LENGTH)
            {
                return AuthenticationResponse<SessionAuthenticationDenial>.Deny(
                    SessionAuthenticationDenial.Rejected);
            }

            // Every payload that passes the checks above is still denied here, and no
            // PendingSession is ever added in this method.
            Debug.LogError("[AUTHFLOW] stage=purr_auth result=missing_server_mysql_defines");
            return AuthenticationResponse<SessionAuthenticationDenial>.Deny(
                SessionAuthenticationDenial.Rejected);
        }

        protected override void OnDeniedByServer(
            DenialKind kind,
            SessionAuthenticationDenial? reason)
        {
            // True is passed for an outright rejection or a version mismatch; other denial kinds
            // pass false.
            OnClientAuthenticationDenied?.Invoke(
                kind == DenialKind.Rejected ||
                (kind == DenialKind.Denied &&
                 reason == SessionAuthenticationDenial.ClientVersionMismatch));
        }

        protected override void UnAuthenticateClient(Connection connection)
        {
            // Dropping the pending entry on unauthentication stops a later join on the same
            // connection from reusing it.
            _pendingSessions.Remove(connection);
        }

        private void OnPrePlayerJoined(PlayerID player, bool isReconnect, bool asServer)
        {
            if (!asServer || _subscribedPlayerModule == null) { return; }

            // A player joining without a pending session for its connection is kicked; Remove also
            // consumes the entry so it binds only once.
            if (!_subscribedPlayerModule.TryGetConnection(player, out Connection connection) ||
                !_pendingSessions.Remove(connection, out PendingSession metadata))
            {
                Debug.LogError(
                    $"[AUTHFLOW] stage=purr_auth_bind result=missing_account player={player}; disconnecting unauthenticated player");
                _subscribedPlayerModule.KickPlayer(player);
                return;
            }
            // If binding the account to the player fails, the player is kicked rather than left in
            // the game without an owner.
            if (!SaveData.SaveDataOwnerSession.TryBindAuthenticatedAccount(
                    player,
                    metadata.AccountId,
                    "[PurrNetSessionAuthenticator]"))
            {
                _subscribedPlayerModule.KickPlayer(player);
                return;
            }
            Debug.Log(
                $"[AUTHFLOW] stage=purr_auth_bind result=connected accountId={metadata.AccountId} heroId={metadata.HeroId} player={player}");
        }

        private void OnPlayerLeft(PlayerID player, bool asServer)
        {
            if (asServer)
            {
                // Owner data is cleared only on the server side to match the binding made on join.
                SaveData.SaveDataOwnerSession.Clear(player);
            }
        }

        public void KeepPresenceForOfflineTrade(PlayerID player)
        {
        }

        public void StopOfflineTradePresence(int heroId, long accountId) { }

        private static void LogValidationTiming(string result, double startedAt)
        {
            // startedAt is expected from Time.realtimeSinceStartupAsDouble in seconds; for example
            // 0.25 s elapsed logs elapsedMs=250.
            double elapsedMs = (Time.realtimeSinceStartupAsDouble - startedAt) * 1000.0d;
            Debug.Log($"[AUTHFLOW] stage=purr_auth.validate complete result={result} elapsedMs={elapsedMs:F0}");
        }
    }
}
