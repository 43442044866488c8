using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Game.Slot.Enum;
using MySqlConnector;
using Program.Tests.Authentication;
using Server.Diagnostics;
using Server.Persistence;

namespace Program.Tests.Persistence
{
    // The MariaDB of .ci/mariadb.sh. Tests reach it as the game does, through
    // WOH_PLAYER_DB_CONNECTION_STRING; when that is unset (a bare `dotnet test`), the script is run
    // once to start the server and the string it prints is used.
    internal static class PlayerDatabase
    {
        private static readonly object Gate = new object();

        public static string ConnectionString
        {
            get
            {
                lock (Gate)
                {
                    string value = Environment.GetEnvironmentVariable(ServerMySqlConnectionSettings.ConnectionStringEnvironmentVariable);
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        value = StartServer();
                        Environment.SetEnvironmentVariable(ServerMySqlConnectionSettings.ConnectionStringEnvironmentVariable, value);
                    }

                    return value;
                }
            }
        }

        public static string RepositoryRoot
        {
            get
            {
                var folder = new DirectoryInfo(AppContext.BaseDirectory);
                while (folder != null && !File.Exists(Path.Combine(folder.FullName, ".ci", "mariadb.sh")))
                    folder = folder.Parent;
                return folder?.FullName ?? throw new InvalidOperationException(".ci/mariadb.sh not found above " + AppContext.BaseDirectory);
            }
        }

        /// <summary>Runs one statement on the store and returns its first value.</summary>
        public static object Scalar(string sql, params (string name, object value)[] parameters)
        {
            using var connection = new MySqlConnection(ConnectionString);
            connection.Open();
            using var command = new MySqlCommand(sql, connection);
            foreach (var (name, value) in parameters)
                command.Parameters.AddWithValue(name, value);
            return command.ExecuteScalar();
        }

        /// <summary>An account id no other test run uses, for rows that only this test may see.</summary>
        public static long NewAccountId() => 1_000_000_000L + Random.Shared.NextInt64(1L << 40);

        /// <summary>A hero name no other test run uses (names are unique across the store).</summary>
        public static string NewHeroName() => "T" + Guid.NewGuid().ToString("N").Substring(0, 7);

        /// <summary>A new hero of the account in the store's roster; its id.</summary>
        public static int CreateHero(CloudServerPlayerRepository repository, long accountId, ClassType classType = ClassType.Mage)
        {
            string name = NewHeroName();
            var roster = LocalAuthServer.Await(repository.CreateHeroAsync(accountId, name, classType));
            return roster.Heroes.Heroes.Single(hero => hero.name == name).id;
        }

        private static string StartServer()
        {
            var start = new ProcessStartInfo("bash", ".ci/mariadb.sh")
            {
                WorkingDirectory = RepositoryRoot,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using var process = Process.Start(start);
            var errors = process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            if (process.ExitCode != 0)
                throw new InvalidOperationException(".ci/mariadb.sh failed: " + errors.Result);
            return output.Trim();
        }
    }
}
