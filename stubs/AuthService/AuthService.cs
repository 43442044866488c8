// Stands in for the sign-in web service that the game's AuthApiClient calls (accounts, sessions,
// registration invites, password recovery, the hero roster, support tickets) and for its public
// content-version route. Listens on 127.0.0.1 under /auth/api/v1/; keeps its data in MariaDB.
// No mail is sent: reset codes, recovery codes and generated passwords are printed to its log.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MySqlConnector;

namespace AuthService
{
    internal sealed class HttpError : Exception
    {
        public HttpError(int status, string code) : base(code)
        {
            Status = status;
        }

        public int Status { get; }
    }

    public static class AuthServiceProgram
    {
        private const string BasePath = "/auth/api/v1/";
        private const int DefaultPort = 7780;
        private const int MaxHeroes = 5;
        private const int MinPasswordLength = 12;
        private static readonly Regex HeroNamePattern = new Regex(@"^[\p{L}\p{Nd}_]{3,16}$");
        private static readonly Regex EmailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        private static readonly Regex RecoveryCodePattern = new Regex(@"^WOH-[A-Z0-9]{8}-[A-Z0-9]{8}-[A-Z0-9]{8}$");
        private static readonly string[] TicketCategories = { "bug", "report", "payment", "question" };
        private static AuthStore _store;

        /// <summary>
        /// Settings: WOH_AUTH_PORT (7780), WOH_PLAYER_DB_CONNECTION_STRING (the shared MariaDB),
        /// WOH_CONTENT_VERSION or WOH_CONTENT_VERSION_FILE (the world content version it serves).
        /// </summary>
        public static int Main(string[] args)
        {
            string connectionString = Environment.GetEnvironmentVariable("WOH_PLAYER_DB_CONNECTION_STRING");
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                Console.Error.WriteLine("[AUTH] WOH_PLAYER_DB_CONNECTION_STRING is not set");
                return 1;
            }

            int port = int.TryParse(Environment.GetEnvironmentVariable("WOH_AUTH_PORT"), out int configured) ? configured : DefaultPort;
            _store = new AuthStore(connectionString);
            _store.CreateSchema();

            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Console.WriteLine($"[AUTH] listening on http://127.0.0.1:{port}{BasePath}");
            while (listener.IsListening)
            {
                HttpListenerContext context = listener.GetContext();
                Task.Run(() => Serve(context));
            }

            return 0;
        }

        private static void Serve(HttpListenerContext context)
        {
            int status = 200;
            string body;
            string contentType = "application/json";
            string path = context.Request.Url.AbsolutePath;
            try
            {
                if (!path.StartsWith(BasePath, StringComparison.Ordinal))
                    throw new HttpError(404, "not_found");
                string route = path.Substring(BasePath.Length).TrimEnd('/');
                if (context.Request.HttpMethod == "GET" && route == "public/content-version")
                {
                    contentType = "text/plain";
                    body = ContentVersion();
                }
                else
                {
                    JsonElement request = ReadBody(context.Request);
                    body = JsonSerializer.Serialize(Route(context.Request.HttpMethod, route, request, context.Request));
                }
            }
            catch (HttpError error)
            {
                status = error.Status;
                body = JsonSerializer.Serialize(new { error = error.Message });
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine($"[AUTH] {context.Request.HttpMethod} {path} failed: {exception}");
                status = 500;
                body = JsonSerializer.Serialize(new { error = "internal_error" });
            }

            Console.WriteLine($"[AUTH] {context.Request.HttpMethod} {path} -> {status}");
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static object Route(string method, string route, JsonElement body, HttpListenerRequest request)
        {
            string[] parts = route.Split('/');
            switch (method, route)
            {
                case ("POST", "login"): return Login(Text(body, "recoveryCode"), Text(body, "password"));
                case ("POST", "signup"): return CreateAccount(null, Text(body, "password"), Text(body, "email"));
                case ("POST", "register"): return CreateAccount(Text(body, "inviteCode"), Text(body, "password"), Text(body, "email"));
                case ("POST", "registration-invites"): return CreateInvite();
                case ("POST", "password-reset/request"): return RequestPasswordReset(Text(body, "email"));
                case ("POST", "password-reset/confirm"): return ConfirmPasswordReset(Text(body, "resetCode"), Text(body, "password"));
                case ("POST", "recovery-code/request"): return RequestRecoveryCode(Text(body, "email"));
                case ("POST", "generated-password/request"): return RequestGeneratedPassword(Text(body, "email"), Text(body, "recoveryCode"));
            }

            string token = BearerToken(request);
            long account = _store.SessionAccount(token);
            if (account <= 0)
                throw new HttpError(401, "invalid_session");

            switch (method, route)
            {
                case ("GET", "session"): return new { };
                case ("POST", "session/logout"):
                    _store.Execute("UPDATE auth_sessions SET revoked = 1 WHERE token_hash = @hash", ("@hash", AuthStore.TokenHash(token)));
                    return new { };
                case ("GET", "heroes"): return Roster(account);
                case ("POST", "heroes"): return CreateHero(account, Text(body, "name"), body.TryGetProperty("classType", out var type) ? type.GetInt32() : -1);
                case ("GET", "heroes/name-availability"): return new { Available = IsNameAvailable(request.QueryString["name"]) };
                case ("GET", "support/tickets"): return ListTickets(account);
                case ("POST", "support/tickets"):
                    return CreateTicket(account, Text(body, "category"), Text(body, "subject"), Text(body, "message"), Text(body, "platform"), Text(body, "clientVersion"));
            }

            if (parts.Length >= 2 && parts[0] == "heroes" && int.TryParse(parts[1], out int heroId))
            {
                if (method == "POST" && parts.Length == 3 && parts[2] == "select")
                    return SelectHero(account, heroId, Text(body, "heroToken"));
                if (method == "DELETE" && parts.Length == 2)
                    return DeleteHero(account, heroId);
            }

            if (parts.Length >= 3 && parts[0] == "support" && parts[1] == "tickets" && int.TryParse(parts[2], out int ticketId))
            {
                if (method == "GET" && parts.Length == 3)
                    return Ticket(account, ticketId);
                if (method == "POST" && parts.Length == 4 && parts[3] == "messages")
                    return ReplyTicket(account, ticketId, Text(body, "message"));
            }

            throw new HttpError(404, "not_found");
        }

        // ---- accounts and sessions ----

        private static object Login(string recoveryCode, string password)
        {
            var rows = _store.Rows("SELECT id, password_hash FROM auth_accounts WHERE recovery_code = @code", ("@code", recoveryCode?.Trim() ?? string.Empty));
            if (rows.Count == 0 || !AuthStore.VerifyPassword(password, (string)rows[0]["password_hash"]))
                throw new HttpError(401, "invalid_credentials");
            return new { SessionToken = _store.CreateSession(Convert.ToInt64(rows[0]["id"])), RecoveryCode = (string)null };
        }

        /// <summary>
        /// Sign-up makes a new recovery code; registration spends an invite, whose code becomes
        /// the account's recovery code.
        /// </summary>
        private static object CreateAccount(string inviteCode, string password, string email)
        {
            email = email?.Trim() ?? string.Empty;
            if (!EmailPattern.IsMatch(email))
                throw new HttpError(400, "invalid_email");
            CheckPassword(password);
            if (_store.Scalar("SELECT id FROM auth_accounts WHERE email = @email", ("@email", email)) != null)
                throw new HttpError(409, "email_already_in_use");

            string recoveryCode = AuthStore.NewRecoveryCode();
            if (inviteCode != null)
            {
                recoveryCode = inviteCode.Trim();
                if (_store.Execute("UPDATE auth_invites SET used = 1 WHERE code = @code AND used = 0 AND expires_at > UTC_TIMESTAMP()",
                        ("@code", recoveryCode)) == 0)
                    throw new HttpError(400, "invalid_invite");
            }

            try
            {
                _store.Execute("INSERT INTO auth_accounts (email, recovery_code, password_hash) VALUES (@email, @code, @hash)",
                    ("@email", email), ("@code", recoveryCode), ("@hash", AuthStore.HashPassword(password)));
            }
            catch (MySqlException exception) when (exception.ErrorCode == MySqlErrorCode.DuplicateKeyEntry)
            {
                throw new HttpError(409, "email_already_in_use");
            }

            long account = Convert.ToInt64(_store.Scalar("SELECT id FROM auth_accounts WHERE email = @email", ("@email", email)));
            Console.WriteLine($"[AUTH] account {account} created for {email}");
            return new { SessionToken = _store.CreateSession(account), RecoveryCode = recoveryCode };
        }

        private static object CreateInvite()
        {
            string code = AuthStore.NewRecoveryCode();
            DateTime expires = DateTime.UtcNow.AddHours(1);
            _store.Execute("INSERT INTO auth_invites (code, expires_at) VALUES (@code, @expires)", ("@code", code), ("@expires", expires));
            return new { InviteCode = code, ExpiresAt = Iso(expires) };
        }

        private static object RequestPasswordReset(string email)
        {
            long account = AccountByEmail(email, out var refused);
            if (refused != null)
                return refused;
            string code = "WOH-RESET-" + AuthStore.RandomCode(16);
            _store.Execute("INSERT INTO auth_password_resets (code, account_id, expires_at) VALUES (@code, @account, @expires)",
                ("@code", code), ("@account", account), ("@expires", DateTime.UtcNow.AddHours(1)));
            Console.WriteLine($"[AUTH] mail to {email.Trim()}: password reset code {code}");
            return Delivered();
        }

        private static object ConfirmPasswordReset(string resetCode, string password)
        {
            CheckPassword(password);
            var rows = _store.Rows("SELECT a.id, a.recovery_code FROM auth_password_resets r JOIN auth_accounts a ON a.id = r.account_id " +
                                   "WHERE r.code = @code AND r.used = 0 AND r.expires_at > UTC_TIMESTAMP()", ("@code", resetCode?.Trim().ToUpperInvariant() ?? string.Empty));
            if (rows.Count == 0)
                throw new HttpError(400, "invalid_reset_code");
            long account = Convert.ToInt64(rows[0]["id"]);
            _store.Execute("UPDATE auth_password_resets SET used = 1 WHERE code = @code", ("@code", resetCode.Trim().ToUpperInvariant()));
            SetPassword(account, password);
            return new { SessionToken = _store.CreateSession(account), RecoveryCode = (string)rows[0]["recovery_code"] };
        }

        private static object RequestRecoveryCode(string email)
        {
            long account = AccountByEmail(email, out var refused);
            if (refused != null)
                return refused;
            var code = _store.Scalar("SELECT recovery_code FROM auth_accounts WHERE id = @account", ("@account", account));
            Console.WriteLine($"[AUTH] mail to {email.Trim()}: recovery code {code}");
            return Delivered();
        }

        private static object RequestGeneratedPassword(string email, string recoveryCode)
        {
            long account = AccountByEmail(email, out var refused);
            if (refused != null)
                return refused;
            recoveryCode = recoveryCode?.Trim() ?? string.Empty;
            if (!RecoveryCodePattern.IsMatch(recoveryCode))
                return Refused("invalid_recovery_code");
            if (!Equals(_store.Scalar("SELECT recovery_code FROM auth_accounts WHERE id = @account", ("@account", account)), recoveryCode))
                return Refused("credentials_not_matched");
            string password = AuthStore.RandomCode(16);
            SetPassword(account, password);
            Console.WriteLine($"[AUTH] mail to {email.Trim()}: generated password {password}");
            return Delivered();
        }

        /// <summary>A new password ends every session the account had.</summary>
        private static void SetPassword(long account, string password)
        {
            _store.Execute("UPDATE auth_accounts SET password_hash = @hash WHERE id = @account", ("@hash", AuthStore.HashPassword(password)), ("@account", account));
            _store.Execute("UPDATE auth_sessions SET revoked = 1 WHERE account_id = @account", ("@account", account));
        }

        private static long AccountByEmail(string email, out object refused)
        {
            refused = null;
            email = email?.Trim() ?? string.Empty;
            if (!EmailPattern.IsMatch(email))
            {
                refused = Refused("invalid_email");
                return 0;
            }

            var account = _store.Scalar("SELECT id FROM auth_accounts WHERE email = @email", ("@email", email));
            if (account == null)
                refused = Refused("email_not_found");
            return account == null ? 0 : Convert.ToInt64(account);
        }

        private static object Delivered() => new { Accepted = true, DeliveryStatus = "logged", RetryAfterSeconds = 0 };

        private static object Refused(string status) => new { Accepted = false, DeliveryStatus = status, RetryAfterSeconds = 0 };

        private static void CheckPassword(string password)
        {
            if (password == null || password.Length < MinPasswordLength)
                throw new HttpError(400, "password_too_short");
        }

        // ---- heroes, in the game server's game_heroes ----

        // The game server's status table, named as CloudServerPlayerRepository names it from
        // WOH_PLAYER_DB_TABLE; its columns are the fields of the client's PlayerStatusProgress.
        private static readonly string StatusTable = (Regex.IsMatch(Environment.GetEnvironmentVariable("WOH_PLAYER_DB_TABLE") ?? string.Empty, @"^[\p{L}\p{Nd}_.]+$")
            ? Environment.GetEnvironmentVariable("WOH_PLAYER_DB_TABLE") : "server_player") + "_status";

        /// <summary>Each hero's saved status by hero id; none before the game server has made its tables.</summary>
        private static Dictionary<int, Dictionary<string, object>> Statuses(long account)
        {
            try
            {
                return _store.Rows($"SELECT * FROM {StatusTable} WHERE account_id = @account", ("@account", account))
                    .ToDictionary(row => Convert.ToInt32(row["hero_id"]),
                        row => row.Where(column => column.Key != "hero_id" && column.Key != "account_id").ToDictionary(column => column.Key, column => column.Value));
            }
            catch (MySqlException exception) when (exception.ErrorCode == MySqlErrorCode.NoSuchTable)
            {
                return new Dictionary<int, Dictionary<string, object>>();
            }
        }

        private static object Roster(long account)
        {
            var statuses = Statuses(account);
            var heroes = _store.Rows("SELECT id, name, access_token, class_type, is_current, is_delete_pending FROM game_heroes WHERE account_id = @account ORDER BY id",
                    ("@account", account))
                .Select(row => new
                {
                    id = Convert.ToInt32(row["id"]),
                    name = (string)row["name"],
                    accessToken = (string)row["access_token"],
                    classType = Convert.ToInt32(row["class_type"]),
                    isCurrent = Convert.ToBoolean(row["is_current"]),
                    isDeletePending = Convert.ToBoolean(row["is_delete_pending"]),
                    status = statuses.GetValueOrDefault(Convert.ToInt32(row["id"]))
                })
                .ToList();
            return new { Heroes = new { Heroes = heroes }, Error = (string)null };
        }

        private static object CreateHero(long account, string name, int classType)
        {
            name = name?.Trim() ?? string.Empty;
            if (!HeroNamePattern.IsMatch(name) || classType < 0)
                throw new HttpError(400, "invalid_hero_name");
            if (Convert.ToInt32(_store.Scalar("SELECT COUNT(*) FROM game_heroes WHERE account_id = @account AND is_delete_pending = 0", ("@account", account))) >= MaxHeroes)
                throw new HttpError(409, "hero_limit_reached");
            try
            {
                _store.Execute("INSERT INTO game_heroes (account_id, name, class_type, access_token) VALUES (@account, @name, @class, @token)",
                    ("@account", account), ("@name", name), ("@class", classType), ("@token", Guid.NewGuid().ToString("N")));
            }
            catch (MySqlException exception) when (exception.ErrorCode == MySqlErrorCode.DuplicateKeyEntry)
            {
                throw new HttpError(409, "hero_name_taken");
            }

            return Roster(account);
        }

        private static bool IsNameAvailable(string name)
        {
            name = name?.Trim() ?? string.Empty;
            return HeroNamePattern.IsMatch(name) && _store.Scalar("SELECT id FROM game_heroes WHERE name = @name", ("@name", name)) == null;
        }

        private static object SelectHero(long account, int heroId, string heroToken)
        {
            var token = _store.Scalar("SELECT access_token FROM game_heroes WHERE id = @hero AND account_id = @account AND is_delete_pending = 0",
                ("@hero", heroId), ("@account", account));
            if (token == null)
                throw new HttpError(404, "hero_not_found");
            if (!Equals(token, heroToken))
                throw new HttpError(403, "invalid_hero_token");
            _store.Execute("UPDATE game_heroes SET is_current = (id = @hero) WHERE account_id = @account", ("@hero", heroId), ("@account", account));
            return Roster(account);
        }

        /// <summary>The hero is marked for deletion; the game server no longer lets it play.</summary>
        private static object DeleteHero(long account, int heroId)
        {
            if (_store.Execute("UPDATE game_heroes SET is_delete_pending = 1, is_current = 0 WHERE id = @hero AND account_id = @account",
                    ("@hero", heroId), ("@account", account)) == 0)
                throw new HttpError(404, "hero_not_found");
            return Roster(account);
        }

        // ---- support tickets ----

        private static object ListTickets(long account)
        {
            return new
            {
                Tickets = _store.Rows("SELECT * FROM support_tickets WHERE account_id = @account ORDER BY last_message_at DESC", ("@account", account))
                    .Select(Summary).ToList()
            };
        }

        private static object CreateTicket(long account, string category, string subject, string message, string platform, string clientVersion)
        {
            if (!TicketCategories.Contains(category))
                throw new HttpError(400, "invalid_category");
            if (string.IsNullOrWhiteSpace(subject) || string.IsNullOrWhiteSpace(message))
                throw new HttpError(400, "empty_message");
            DateTime now = DateTime.UtcNow;
            using var connection = _store.Open();
            using var command = new MySqlCommand(
                "INSERT INTO support_tickets (account_id, category, subject, status, platform, client_version, created_at, updated_at, last_message_at) " +
                "VALUES (@account, @category, @subject, 'open', @platform, @version, @now, @now, @now)", connection);
            command.Parameters.AddWithValue("@account", account);
            command.Parameters.AddWithValue("@category", category);
            command.Parameters.AddWithValue("@subject", Clip(subject.Trim(), 120));
            command.Parameters.AddWithValue("@platform", Clip(platform, 32));
            command.Parameters.AddWithValue("@version", Clip(clientVersion, 32));
            command.Parameters.AddWithValue("@now", now);
            command.ExecuteNonQuery();
            int ticketId = (int)command.LastInsertedId;
            AddMessage(ticketId, message, now);
            return Ticket(account, ticketId);
        }

        private static object ReplyTicket(long account, int ticketId, string message)
        {
            var ticket = OwnTicket(account, ticketId);
            if ((string)ticket["status"] == "closed")
                throw new HttpError(409, "ticket_closed");
            if (string.IsNullOrWhiteSpace(message))
                throw new HttpError(400, "empty_message");
            DateTime now = DateTime.UtcNow;
            AddMessage(ticketId, message, now);
            _store.Execute("UPDATE support_tickets SET status = 'open', updated_at = @now, last_message_at = @now WHERE id = @ticket",
                ("@now", now), ("@ticket", ticketId));
            return Ticket(account, ticketId);
        }

        private static object Ticket(long account, int ticketId)
        {
            var ticket = OwnTicket(account, ticketId);
            var messages = _store.Rows("SELECT * FROM support_ticket_messages WHERE ticket_id = @ticket ORDER BY id", ("@ticket", ticketId))
                .Select(row => new
                {
                    Id = Convert.ToInt32(row["id"]),
                    AuthorType = (string)row["author_type"],
                    OperatorLabel = (string)row["operator_label"],
                    Message = (string)row["message"],
                    CreatedAt = Iso(row["created_at"])
                })
                .ToList();
            return new { Ticket = Summary(ticket), Messages = messages };
        }

        private static Dictionary<string, object> OwnTicket(long account, int ticketId)
        {
            var rows = _store.Rows("SELECT * FROM support_tickets WHERE id = @ticket AND account_id = @account", ("@ticket", ticketId), ("@account", account));
            if (rows.Count == 0)
                throw new HttpError(404, "ticket_not_found");
            return rows[0];
        }

        private static void AddMessage(int ticketId, string message, DateTime now)
        {
            _store.Execute("INSERT INTO support_ticket_messages (ticket_id, author_type, message, created_at) VALUES (@ticket, 'player', @message, @now)",
                ("@ticket", ticketId), ("@message", Clip(message.Trim(), 4000)), ("@now", now));
        }

        private static object Summary(Dictionary<string, object> row)
        {
            return new
            {
                Id = Convert.ToInt32(row["id"]),
                Category = (string)row["category"],
                Subject = (string)row["subject"],
                Status = (string)row["status"],
                Platform = (string)row["platform"],
                ClientVersion = (string)row["client_version"],
                CreatedAt = Iso(row["created_at"]),
                UpdatedAt = Iso(row["updated_at"]),
                LastMessageAt = Iso(row["last_message_at"]),
                ClosedAt = Iso(row["closed_at"])
            };
        }

        // ---- plumbing ----

        /// <summary>
        /// WOH_CONTENT_VERSION, else the first line of WOH_CONTENT_VERSION_FILE, else "builtin".
        /// </summary>
        private static string ContentVersion()
        {
            string version = Environment.GetEnvironmentVariable("WOH_CONTENT_VERSION");
            string file = Environment.GetEnvironmentVariable("WOH_CONTENT_VERSION_FILE");
            if (string.IsNullOrWhiteSpace(version) && !string.IsNullOrWhiteSpace(file) && File.Exists(file))
                version = File.ReadLines(file).FirstOrDefault();
            return string.IsNullOrWhiteSpace(version) ? "builtin" : version.Trim();
        }

        private static JsonElement ReadBody(HttpListenerRequest request)
        {
            using var reader = new StreamReader(request.InputStream, Encoding.UTF8);
            string text = reader.ReadToEnd();
            if (string.IsNullOrWhiteSpace(text))
                return JsonDocument.Parse("{}").RootElement;
            try
            {
                var root = JsonDocument.Parse(text).RootElement;
                return root.ValueKind == JsonValueKind.Object ? root : throw new HttpError(400, "invalid_json");
            }
            catch (JsonException)
            {
                throw new HttpError(400, "invalid_json");
            }
        }

        private static string Text(JsonElement body, string name)
        {
            return body.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
        }

        private static string BearerToken(HttpListenerRequest request)
        {
            string header = request.Headers["Authorization"];
            return header != null && header.StartsWith("Bearer ", StringComparison.Ordinal) ? header.Substring(7).Trim() : null;
        }

        private static string Iso(object value)
        {
            return value is DateTime time ? DateTime.SpecifyKind(time, DateTimeKind.Utc).ToString("o") : null;
        }

        private static string Clip(string value, int maxLength)
        {
            value ??= string.Empty;
            return value.Length <= maxLength ? value : value.Substring(0, maxLength);
        }
    }
}
