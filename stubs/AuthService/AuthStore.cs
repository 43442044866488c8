// Stands in for the sign-in web service's storage: accounts, sessions, invites, reset codes and
// support tickets in the MariaDB the game server uses, and heroes in its game_heroes table.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using MySqlConnector;

namespace AuthService
{
    internal sealed class AuthStore
    {
        public const int SessionDays = 30;
        private const int HashIterations = 100_000;
        private readonly string _connectionString;

        public AuthStore(string connectionString)
        {
            _connectionString = connectionString;
        }

        private static readonly string[] Schema =
        {
            // The same roster table the game server's CloudServerPlayerRepository creates and reads.
            "CREATE TABLE IF NOT EXISTS `game_heroes` (id INT NOT NULL AUTO_INCREMENT PRIMARY KEY, account_id BIGINT NOT NULL, " +
            "name VARCHAR(32) NOT NULL, class_type INT NOT NULL, access_token VARCHAR(64) NOT NULL, " +
            "is_current TINYINT(1) NOT NULL DEFAULT 0, is_delete_pending TINYINT(1) NOT NULL DEFAULT 0, " +
            "created_at TIMESTAMP NOT NULL DEFAULT CURRENT_TIMESTAMP, UNIQUE KEY name (name), KEY account_id (account_id)) " +
            "ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci",
            "CREATE TABLE IF NOT EXISTS auth_accounts (id BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY, email VARCHAR(254) NOT NULL, " +
            "recovery_code VARCHAR(32) NOT NULL, password_hash VARCHAR(128) NOT NULL, created_at TIMESTAMP NOT NULL DEFAULT CURRENT_TIMESTAMP, " +
            "UNIQUE KEY email (email), UNIQUE KEY recovery_code (recovery_code)) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci",
            // Only a SHA-256 of each token is kept; the game server checks a token the same way.
            "CREATE TABLE IF NOT EXISTS auth_sessions (token_hash CHAR(64) NOT NULL PRIMARY KEY, account_id BIGINT NOT NULL, " +
            "created_at TIMESTAMP NOT NULL DEFAULT CURRENT_TIMESTAMP, expires_at DATETIME NOT NULL, revoked TINYINT(1) NOT NULL DEFAULT 0, " +
            "KEY account_id (account_id)) ENGINE=InnoDB",
            // Who is in the game: the game server writes a row for each joined hero, refreshes it
            // while it keeps the hero in the world and removes it when it no longer does.
            "CREATE TABLE IF NOT EXISTS game_presence (presence_id CHAR(32) NOT NULL PRIMARY KEY, account_id BIGINT NOT NULL, " +
            "hero_id INT NOT NULL, offline_trade TINYINT(1) NOT NULL DEFAULT 0, started_at TIMESTAMP NOT NULL DEFAULT CURRENT_TIMESTAMP, " +
            "heartbeat_at TIMESTAMP NOT NULL DEFAULT CURRENT_TIMESTAMP, KEY hero_id (hero_id)) ENGINE=InnoDB",
            "CREATE TABLE IF NOT EXISTS auth_invites (code VARCHAR(32) NOT NULL PRIMARY KEY, expires_at DATETIME NOT NULL, used TINYINT(1) NOT NULL DEFAULT 0) ENGINE=InnoDB",
            "CREATE TABLE IF NOT EXISTS auth_password_resets (code VARCHAR(32) NOT NULL PRIMARY KEY, account_id BIGINT NOT NULL, " +
            "expires_at DATETIME NOT NULL, used TINYINT(1) NOT NULL DEFAULT 0) ENGINE=InnoDB",
            "CREATE TABLE IF NOT EXISTS support_tickets (id INT NOT NULL AUTO_INCREMENT PRIMARY KEY, account_id BIGINT NOT NULL, " +
            "category VARCHAR(16) NOT NULL, subject VARCHAR(120) NOT NULL, status VARCHAR(24) NOT NULL, platform VARCHAR(32) NOT NULL, " +
            "client_version VARCHAR(32) NOT NULL, created_at DATETIME NOT NULL, updated_at DATETIME NOT NULL, last_message_at DATETIME NOT NULL, " +
            "closed_at DATETIME NULL, KEY account_id (account_id)) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4",
            "CREATE TABLE IF NOT EXISTS support_ticket_messages (id INT NOT NULL AUTO_INCREMENT PRIMARY KEY, ticket_id INT NOT NULL, " +
            "author_type VARCHAR(16) NOT NULL, operator_label VARCHAR(64) NULL, message TEXT NOT NULL, created_at DATETIME NOT NULL, " +
            "KEY ticket_id (ticket_id)) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4",
        };

        public void CreateSchema()
        {
            foreach (var statement in Schema)
                Execute(statement);
        }

        public MySqlConnection Open()
        {
            var connection = new MySqlConnection(_connectionString);
            connection.Open();
            return connection;
        }

        public int Execute(string sql, params (string name, object value)[] parameters)
        {
            using var connection = Open();
            using var command = Command(connection, sql, parameters);
            return command.ExecuteNonQuery();
        }

        public object Scalar(string sql, params (string name, object value)[] parameters)
        {
            using var connection = Open();
            using var command = Command(connection, sql, parameters);
            var value = command.ExecuteScalar();
            return value == DBNull.Value ? null : value;
        }

        /// <summary>Each row as column name to value.</summary>
        public List<Dictionary<string, object>> Rows(string sql, params (string name, object value)[] parameters)
        {
            var rows = new List<Dictionary<string, object>>();
            using var connection = Open();
            using var command = Command(connection, sql, parameters);
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                for (int index = 0; index < reader.FieldCount; index++)
                    row[reader.GetName(index)] = reader.IsDBNull(index) ? null : reader.GetValue(index);
                rows.Add(row);
            }

            return rows;
        }

        private static MySqlCommand Command(MySqlConnection connection, string sql, (string name, object value)[] parameters)
        {
            var command = new MySqlCommand(sql, connection);
            foreach (var (name, value) in parameters)
                command.Parameters.AddWithValue(name, value);
            return command;
        }

        /// <summary>A new session for the account; the token itself is only handed to the client.</summary>
        public string CreateSession(long accountId)
        {
            string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();
            Execute("INSERT INTO auth_sessions (token_hash, account_id, expires_at) VALUES (@hash, @account, @expires)",
                ("@hash", TokenHash(token)), ("@account", accountId), ("@expires", DateTime.UtcNow.AddDays(SessionDays)));
            return token;
        }

        /// <summary>The account of a live session, or 0.</summary>
        public long SessionAccount(string token)
        {
            if (string.IsNullOrEmpty(token))
                return 0;
            var account = Scalar("SELECT account_id FROM auth_sessions WHERE token_hash = @hash AND revoked = 0 AND expires_at > UTC_TIMESTAMP()",
                ("@hash", TokenHash(token)));
            return account == null ? 0 : Convert.ToInt64(account);
        }

        public static string TokenHash(string token)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(token))).ToLowerInvariant();
        }

        /// <summary>PBKDF2 with SHA-256 and a random salt: "pbkdf2-sha256$iterations$salt$hash".</summary>
        public static string HashPassword(string password)
        {
            byte[] salt = RandomNumberGenerator.GetBytes(16);
            byte[] hash = Rfc2898DeriveBytes.Pbkdf2(password, salt, HashIterations, HashAlgorithmName.SHA256, 32);
            return $"pbkdf2-sha256${HashIterations}${Convert.ToBase64String(salt)}${Convert.ToBase64String(hash)}";
        }

        public static bool VerifyPassword(string password, string stored)
        {
            var parts = (stored ?? string.Empty).Split('$');
            if (parts.Length != 4 || parts[0] != "pbkdf2-sha256" || !int.TryParse(parts[1], out int iterations))
                return false;
            byte[] expected = Convert.FromBase64String(parts[3]);
            byte[] actual = Rfc2898DeriveBytes.Pbkdf2(password ?? string.Empty, Convert.FromBase64String(parts[2]), iterations,
                HashAlgorithmName.SHA256, expected.Length);
            return CryptographicOperations.FixedTimeEquals(expected, actual);
        }

        /// <summary>Random upper-case letters and digits, as the client's code patterns take them.</summary>
        public static string RandomCode(int length)
        {
            const string alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            var code = new StringBuilder(length);
            for (int index = 0; index < length; index++)
                code.Append(alphabet[RandomNumberGenerator.GetInt32(alphabet.Length)]);
            return code.ToString();
        }

        /// <summary>WOH-XXXXXXXX-XXXXXXXX-XXXXXXXX: the code a player signs in with.</summary>
        public static string NewRecoveryCode()
        {
            return $"WOH-{RandomCode(8)}-{RandomCode(8)}-{RandomCode(8)}";
        }
    }
}
