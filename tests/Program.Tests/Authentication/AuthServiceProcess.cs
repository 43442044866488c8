using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Program.Tests.Persistence;
using Server.Diagnostics;

namespace Program.Tests.Authentication
{
    // The sign-in stand-in (stubs/AuthService) run as its own process on 127.0.0.1, as a player
    // runs it, on the tests' MariaDB. WOH_AUTH_API_URL points the game's AuthApiClient at it while
    // it runs; Dispose stops it and restores the variable.
    internal sealed class AuthServiceProcess : IDisposable
    {
        private readonly Process _process;
        private readonly string _previousUrl = Environment.GetEnvironmentVariable("WOH_AUTH_API_URL");

        public AuthServiceProcess()
        {
            string root = PlayerDatabase.RepositoryRoot;
            // Built beside the tests (the test project references it), in the same configuration.
            string outputFolder = Path.GetRelativePath(Path.Combine(root, "tests", "Program.Tests"), AppContext.BaseDirectory);
            int port = LocalAuthServer.FreePort();
            var start = new ProcessStartInfo("dotnet", Path.Combine(root, "stubs", "AuthService", outputFolder, "AuthService.dll"))
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.Environment[ServerMySqlConnectionSettings.ConnectionStringEnvironmentVariable] = PlayerDatabase.ConnectionString;
            start.Environment["WOH_AUTH_PORT"] = port.ToString();
            _process = Process.Start(start);
            _ = _process.StandardError.ReadToEndAsync();

            var ready = Task.Run(() =>
            {
                string line;
                while ((line = _process.StandardOutput.ReadLine()) != null && !line.Contains("listening on")) { }
                // Keeps reading the log so the service never blocks on a full pipe.
                _ = _process.StandardOutput.ReadToEndAsync();
                return line != null;
            });
            if (!ready.Wait(TimeSpan.FromSeconds(30)) || !ready.Result)
            {
                Dispose();
                throw new InvalidOperationException("The sign-in service did not start.");
            }

            Environment.SetEnvironmentVariable("WOH_AUTH_API_URL", $"http://127.0.0.1:{port}/auth/api/v1/");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("WOH_AUTH_API_URL", _previousUrl);
            if (!_process.HasExited)
            {
                _process.Kill();
                _process.WaitForExit();
            }

            _process.Dispose();
        }
    }
}
