/*
 * Authenticates PurrNet connections on the server by checking each payload in order: client
 * version against a required version, then content release id, hero id and session token. The
 * token is looked up by its SHA-256 hash in MySQL together with hero ownership. An accepted check
 * stores account and hero per connection in _pendingSessions. OnPrePlayerJoined consumes that
 * entry and binds the account to the player, or kicks the player if either step fails. Each bound
 * player gets a new presence row, refreshed from Update every 30 seconds while it is in
 * _presenceOwners, and deleted on leave unless KeepPresenceForOfflineTrade held it until
 * StopOfflineTradePresence. On the client, BeginClientHeroSession picks the hero and cookie that
 * GetClientPayload sends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using MySqlConnector;
using PurrNet;
using PurrNet.Authentication;
using PurrNet.Modules;
using PurrNet.Transports;
using Server.Diagnostics;
using UnityEngine;

namespace Authentication
{
    /// <summary>
    /// Performs PurrNet connection authentication using the client version,
    /// content release, selected hero and session token. The token must be a live session of the
    /// sign-in service (auth_sessions in the player store) and the hero one of its account's.
    /// Each joined player has a presence row in the service's game_presence, refreshed while the
    /// server keeps the hero in the world (also after the player left, for an offline store or a
    /// combat logout) and removed when it no longer does.
    /// </summary>
    [RequireComponent(typeof(NetworkManager))]
    public sealed class PurrNetSessionAuthenticator : AuthenticationBehaviour<
        SessionAuthenticationPayload,
        SessionAuthenticationDenial>
    {
        /// <summary>
        /// Account and hero of a validated connection; the same value is later kept per presence id
        /// as that presence's owner.
        /// </summary>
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
        /// <summary>
        /// Length caps are checked before any comparison or hashing. An oversized version is
        /// therefore denied as Rejected rather than ClientVersionMismatch.
        /// </summary>
        private const int MAX_CLIENT_VERSION_LENGTH = 32;
        private const int MAX_SESSION_TOKEN_LENGTH = 256;
        /// <summary>
        /// Interval, in unscaled seconds, between batched heartbeat updates in Update.
        /// </summary>
        private const float PRESENCE_HEARTBEAT_SECONDS = 30f;

        /// <summary>
        /// Raised on the client from OnDeniedByServer, which computes the bool.
        /// </summary>
        public static event Action<bool> OnClientAuthenticationDenied;

        /// <summary>
        /// Filled by ValidateClientPayload and emptied by OnPrePlayerJoined or
        /// UnAuthenticateClient. An entry exists only between an accepted validation and the join
        /// or disconnect.
        /// </summary>
        private readonly Dictionary<Connection, PendingSession> _pendingSessions =
            new Dictionary<Connection, PendingSession>();
        /// <summary>
        /// Player to presence id, only for players still connected; OnPlayerLeft removes the entry.
        /// </summary>
        private readonly Dictionary<PlayerID, string> _presenceIds =
            new Dictionary<PlayerID, string>();
        /// <summary>
        /// Presence id to owner, for every presence whose row should exist. This map, not
        /// _presenceIds, drives the heartbeat, so a held presence keeps being refreshed after its
        /// player left.
        /// </summary>
        private readonly Dictionary<string, PendingSession> _presenceOwners =
            new Dictionary<string, PendingSession>();
        /// <summary>
        /// Presence ids held by KeepPresenceForOfflineTrade; OnPlayerLeft does not close these.
        /// </summary>
        private readonly HashSet<string> _offlineTradePresenceIds =
            new HashSet<string>();
        /// <summary>
        /// Reused buffers: one snapshots the ids for a heartbeat, the other collects ids to close
        /// so _offlineTradePresenceIds is not changed while it is enumerated.
        /// </summary>
        private readonly List<string> _heartbeatPresenceIds = new List<string>();
        private readonly List<string> _offlineTradePresenceIdsToClose = new List<string>();
        private NetworkManager _networkManager;
        private PlayersManager _subscribedPlayerModule;
        private string _requiredClientVersion;
        /// <summary>
        /// Client-side selection that stays null and 0 until BeginClientHeroSession runs. A payload
        /// with hero 0 is rejected by the server.
        /// </summary>
        private string _selectedClientHeroCookie;
        private int _selectedClientHeroId;
        /// <summary>
        /// Starts as "builtin" with a default _contentReleaseId, the same id Parse returns for
        /// "builtin"; the setter replaces both.
        /// </summary>
        private string _contentVersion = "builtin";
        private ContentReleaseId _contentReleaseId;
        private float _nextPresenceHeartbeatAt;

        internal string ContentVersion
        {
            set
            {
                // Parse runs first, so a value it cannot parse throws before _contentVersion
                // changes, and the two fields stay in step.
                _contentReleaseId = ContentReleaseId.Parse(value);
                _contentVersion = value;
            }
        }

        private void Awake()
        {
            _networkManager = GetComponent<NetworkManager>();
            // If the environment variable holds non-blank text, it overrides the build version.
            // Otherwise clients must report exactly the server's own Application.version.
            _requiredClientVersion = Environment.GetEnvironmentVariable(REQUIRED_CLIENT_VERSION_ENV);
            if (string.IsNullOrWhiteSpace(_requiredClientVersion))
            {
                _requiredClientVersion = Application.version;
            }
        }

        private void Start()
        {
            // Only the server binds join and leave events. Clients keep _subscribedPlayerModule
            // null, which also makes OnDestroy do nothing.
            if (_networkManager == null || !_networkManager.isServer) { return; }
            if (_networkManager.playerModule == null)
            {
                Debug.LogError("[AUTHFLOW] stage=purr_auth_bind result=player_module_unavailable");
                return;
            }
            // The stored module is the one OnDestroy unsubscribes from.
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
            // Non-positive ids are ignored, leaving any earlier selection and cookie in place.
            if (heroId <= 0) { return; }
            // A fresh 32-character hex GUID per call, so every hero selection sends a different
            // cookie.
            _selectedClientHeroCookie = Guid.NewGuid().ToString("N");
            _selectedClientHeroId = heroId;
            Debug.Log($"[TRADE_CLIENT] stage=hero_session.begin heroId={heroId} newCookie=true");
        }

        protected override Task<AuthenticationRequest<SessionAuthenticationPayload>> GetClientPayload()
        {
            AuthSessionStore store = new AuthSessionStore();
            // The result is ignored and the payload is built even without a token; the server then
            // denies a blank token as Rejected.
            store.TryGetToken(out string token);
            Debug.Log(
                $"[AUTHFLOW] stage=purr_auth.client_payload result={(string.IsNullOrWhiteSpace(token) ? "missing_token" : "ready")} tokenLength={token?.Length ?? 0}");
            // The client reports Application.version, which the server compares ordinally with its
            // required version.
            SessionAuthenticationPayload payload =
                new SessionAuthenticationPayload
                {
                    clientVersion = Application.version,
                    sessionToken = token,
                    heroId = _selectedClientHeroId,
                    contentVersion = _contentReleaseId
                };
            // No asynchronous work is needed, so a completed task is returned. The cookie is null
            // until BeginClientHeroSession runs.
            return Task.FromResult(
                new AuthenticationRequest<SessionAuthenticationPayload>(payload)
                {
                    cookie = _selectedClientHeroCookie
                });
        }

        protected override async Task<AuthenticationResponse<SessionAuthenticationDenial>>
            ValidateClientPayload(Connection connection, SessionAuthenticationPayload payload)
        {
            // Checks go from cheapest to costliest, so malformed payloads never reach the
            // database. Only a version mismatch gets its own denial reason; everything else is
            // Rejected.
            if (string.IsNullOrEmpty(payload.clientVersion) ||
                payload.clientVersion.Length > MAX_CLIENT_VERSION_LENGTH)
            {
                return AuthenticationResponse<SessionAuthenticationDenial>.Deny(
                    SessionAuthenticationDenial.Rejected);
            }

            // Ordinal comparison: case and every character count, so "1.2.0" and "1.2" differ.
            if (!string.Equals(
                    payload.clientVersion,
                    _requiredClientVersion,
                    StringComparison.Ordinal))
            {
                return AuthenticationResponse<SessionAuthenticationDenial>.Deny(
                    SessionAuthenticationDenial.ClientVersionMismatch);
            }

            // Compares the flag and all four parts; a "builtin" server accepts only clients that
            // also report the default id.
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
            // Example: a 300-character token is denied here without being hashed.
            if (string.IsNullOrWhiteSpace(token) ||
                token.Length > MAX_SESSION_TOKEN_LENGTH)
            {
                return AuthenticationResponse<SessionAuthenticationDenial>.Deny(
                    SessionAuthenticationDenial.Rejected);
            }

            // The session must be live in the store and the hero its account's; the join handler
            // then binds the account recorded here.
            double startedAt = Time.realtimeSinceStartupAsDouble;
            // Returns the account id, 0 when no live session owns this hero, and -1 when the store
            // is missing or the query failed. Both non-positive cases deny as Rejected, and only
            // the log tells them apart.
            long accountId = await FindSessionAccountAsync(token, payload.heroId);
            if (accountId <= 0)
            {
                LogValidationTiming(accountId < 0 ? "store_unavailable" : "invalid_session_or_hero", startedAt);
                return AuthenticationResponse<SessionAuthenticationDenial>.Deny(
                    SessionAuthenticationDenial.Rejected);
            }

            // Overwrites any earlier entry for the same connection, so the latest accepted payload
            // is the one the join binds.
            _pendingSessions[connection] = new PendingSession(accountId, payload.heroId);
            LogValidationTiming("accepted", startedAt);
            return AuthenticationResponse<SessionAuthenticationDenial>.Accept();
        }

        /// <summary>
        /// The account of a live session that owns the hero; 0 when there is none, -1 when the
        /// store cannot be asked. The store keeps only a SHA-256 of each token.
        /// </summary>
        private static async Task<long> FindSessionAccountAsync(string token, int heroId)
        {
            // Resolved on every call; a blank result means no store is configured and counts as
            // unavailable (-1).
            string connectionString = ServerMySqlConnectionSettings.ResolveConnectionString(out _);
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                Debug.LogError("[AUTHFLOW] stage=purr_auth result=store_not_configured");
                return -1;
            }

            // 64 lowercase hex characters of the SHA-256 of the token's UTF-8 bytes, compared
            // against token_hash in the query.
            string tokenHash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(token))).ToLowerInvariant();
            try
            {
                await using var connection = new MySqlConnection(connectionString);
                await connection.OpenAsync();
                // A match needs a session that is not revoked and has not expired by the
                // database's UTC clock, plus a hero with this id on the same account that is not
                // pending deletion. Both values go in as parameters.
                using var command = new MySqlCommand(
                    "SELECT s.account_id FROM auth_sessions s JOIN game_heroes h ON h.account_id = s.account_id " +
                    "WHERE s.token_hash = @hash AND s.revoked = 0 AND s.expires_at > UTC_TIMESTAMP() " +
                    "AND h.id = @hero AND h.is_delete_pending = 0", connection);
                command.Parameters.AddWithValue("@hash", tokenHash);
                command.Parameters.AddWithValue("@hero", heroId);
                object account = await command.ExecuteScalarAsync();
                // No row yields null and a NULL column yields DBNull; both mean 0.
                return account == null || account == DBNull.Value ? 0 : Convert.ToInt64(account);
            }
            catch (Exception exception)
            {
                // Any exception, including a failed connection, is logged and becomes -1.
                ServerDatabaseDiagnostics.LogFailure("purr_auth.session", "find_session", exception, -1d, "query", "auth_sessions", heroId);
                return -1;
            }
        }

        protected override void OnDeniedByServer(
            DenialKind kind,
            SessionAuthenticationDenial? reason)
        {
            // Passes true for a Rejected denial kind or a Denied with ClientVersionMismatch. Every
            // other case passes false, including Denied with Rejected or with no reason.
            OnClientAuthenticationDenied?.Invoke(
                kind == DenialKind.Rejected ||
                (kind == DenialKind.Denied &&
                 reason == SessionAuthenticationDenial.ClientVersionMismatch));
        }

        protected override void UnAuthenticateClient(Connection connection)
        {
            // Drops a validated but unjoined session so it cannot be bound later.
            _pendingSessions.Remove(connection);
        }

        private void OnPrePlayerJoined(PlayerID player, bool isReconnect, bool asServer)
        {
            // Acts only on the server's view of the join, and only after Start has subscribed.
            if (!asServer || _subscribedPlayerModule == null) { return; }

            // Remove both fetches and consumes the entry, so one validation allows exactly one
            // bind.
            if (!_subscribedPlayerModule.TryGetConnection(player, out Connection connection) ||
                !_pendingSessions.Remove(connection, out PendingSession metadata))
            {
                Debug.LogError(
                    $"[AUTHFLOW] stage=purr_auth_bind result=missing_account player={player}; disconnecting unauthenticated player");
                // A player without a validated session is kicked rather than joined without an
                // account.
                _subscribedPlayerModule.KickPlayer(player);
                return;
            }
            if (!SaveData.SaveDataOwnerSession.TryBindAuthenticatedAccount(
                    player,
                    metadata.AccountId,
                    "[PurrNetSessionAuthenticator]"))
            {
                // The pending entry is already consumed, so a failed bind ends in a kick with no
                // presence created.
                _subscribedPlayerModule.KickPlayer(player);
                return;
            }
            Debug.Log(
                $"[AUTHFLOW] stage=purr_auth_bind result=connected accountId={metadata.AccountId} heroId={metadata.HeroId} player={player}");
            // Each join gets a new 32-character id even for the same account and hero, so every
            // reconnect creates a separate row.
            string presenceId = Guid.NewGuid().ToString("N");
            // Both maps are filled before the insert runs, so a heartbeat can name this id before
            // its row is written.
            _presenceIds[player] = presenceId;
            _presenceOwners[presenceId] = metadata;
            // Not awaited: the join goes ahead whether the insert succeeds or not.
            WritePresenceAsync(
                "INSERT INTO game_presence (presence_id, account_id, hero_id) VALUES (@id, @account, @hero)",
                ("@id", presenceId), ("@account", metadata.AccountId), ("@hero", metadata.HeroId)).Forget();
        }

        private void OnPlayerLeft(PlayerID player, bool asServer)
        {
            if (asServer)
            {
                // Save-data ownership ends with the connection even when the presence is kept.
                SaveData.SaveDataOwnerSession.Clear(player);
                // A presence kept for an offline store or a combat logout outlives the connection.
                if (_presenceIds.Remove(player, out string presenceId) && !_offlineTradePresenceIds.Contains(presenceId))
                {
                    // ClosePresence also drops the owner entry, which stops heartbeats for this
                    // id.
                    ClosePresence(presenceId);
                }
            }
        }

        private void Update()
        {
            // _nextPresenceHeartbeatAt starts at 0, so the first frame with any presence sends a
            // heartbeat at once. With no presences, nothing is sent and the timer is not advanced.
            if (_presenceOwners.Count == 0 || Time.unscaledTime < _nextPresenceHeartbeatAt) { return; }
            // Scheduled from the current time, so a long stall delays later beats instead of
            // firing several in a row.
            _nextPresenceHeartbeatAt = Time.unscaledTime + PRESENCE_HEARTBEAT_SECONDS;
            _heartbeatPresenceIds.Clear();
            // Keys are copied into one list so parameter names and values are built in the same
            // order.
            _heartbeatPresenceIds.AddRange(_presenceOwners.Keys);
            // Example: ids A and B give "IN (@id0, @id1)" with @id0 = A and @id1 = B. Every
            // presence is refreshed by one statement.
            WritePresenceAsync(
                "UPDATE game_presence SET heartbeat_at = CURRENT_TIMESTAMP WHERE presence_id IN (" +
                string.Join(", ", _heartbeatPresenceIds.Select((_, index) => "@id" + index)) + ")",
                _heartbeatPresenceIds.Select((id, index) => ("@id" + index, (object)id)).ToArray()).Forget();
        }

        /// <summary>
        /// Called as the player leaves while the server keeps the hero: its presence stays until
        /// StopOfflineTradePresence.
        /// </summary>
        public void KeepPresenceForOfflineTrade(PlayerID player)
        {
            // Works only while the player is still in _presenceIds, since OnPlayerLeft removes it
            // there. An id already held fails HashSet.Add and is not written again.
            if (!_presenceIds.TryGetValue(player, out string presenceId) || !_offlineTradePresenceIds.Add(presenceId)) { return; }
            WritePresenceAsync("UPDATE game_presence SET offline_trade = 1 WHERE presence_id = @id", ("@id", presenceId)).Forget();
        }

        /// <summary>
        /// Closes every held presence whose owner matches both hero and account; a pair with no
        /// held presence changes nothing.
        /// </summary>
        public void StopOfflineTradePresence(int heroId, long accountId)
        {
            // Matches are gathered first because removing from a HashSet while enumerating it
            // throws InvalidOperationException.
            _offlineTradePresenceIdsToClose.Clear();
            foreach (string presenceId in _offlineTradePresenceIds)
            {
                if (_presenceOwners.TryGetValue(presenceId, out PendingSession owner) &&
                    owner.HeroId == heroId && owner.AccountId == accountId)
                {
                    _offlineTradePresenceIdsToClose.Add(presenceId);
                }
            }

            foreach (string presenceId in _offlineTradePresenceIdsToClose)
            {
                // Leaves the held set, then ClosePresence drops its owner and deletes the row.
                _offlineTradePresenceIds.Remove(presenceId);
                ClosePresence(presenceId);
            }
        }

        private void ClosePresence(string presenceId)
        {
            // Removing the owner is synchronous, so the next heartbeat already leaves this id out
            // even if the delete has not run yet.
            _presenceOwners.Remove(presenceId);
            WritePresenceAsync("DELETE FROM game_presence WHERE presence_id = @id", ("@id", presenceId)).Forget();
        }

        /// <summary>
        /// Presence rows are a record for the store's other readers; a failed write is logged and
        /// never holds up a join or a leave.
        /// </summary>
        private static async UniTaskVoid WritePresenceAsync(string sql, params (string name, object value)[] parameters)
        {
            // With no configured store, the write is skipped silently, unlike
            // FindSessionAccountAsync, which logs it.
            string connectionString = ServerMySqlConnectionSettings.ResolveConnectionString(out _);
            if (string.IsNullOrWhiteSpace(connectionString)) { return; }
            try
            {
                await using var connection = new MySqlConnection(connectionString);
                await connection.OpenAsync();
                using var command = new MySqlCommand(sql, connection);
                // Each tuple becomes one named parameter; callers pass names that match the
                // placeholders in sql.
                foreach (var (name, value) in parameters)
                {
                    command.Parameters.AddWithValue(name, value);
                }
                await command.ExecuteNonQueryAsync();
            }
            catch (Exception exception)
            {
                // Failures are only logged; the in-memory maps the caller already changed stay as
                // they are.
                ServerDatabaseDiagnostics.LogFailure("purr_auth.presence", "write_presence", exception, -1d, "query", "game_presence");
            }
        }

        private static void LogValidationTiming(string result, double startedAt)
        {
            // Example: starting at 12.40 s and finishing at 12.65 s gives 250 ms, printed without
            // decimals.
            double elapsedMs = (Time.realtimeSinceStartupAsDouble - startedAt) * 1000.0d;
            Debug.Log($"[AUTHFLOW] stage=purr_auth.validate complete result={result} elapsedMs={elapsedMs:F0}");
        }
    }
}
