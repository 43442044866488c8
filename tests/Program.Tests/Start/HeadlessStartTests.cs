/*
 * Starts the real Player program headless, as its operators would, and checks its logged start-up
 * steps and exit code. One test runs the dedicated server with a live world-content server and the
 * player database and expects a clean exit. Another points it at a port with nothing behind it and
 * expects exit code 1. The load-test client is run first without a session token and then with one
 * aimed at a port where no server listens.
 */
using System.Collections.Generic;
using Program.Tests.Authentication;
using Program.Tests.Persistence;
using Server.Diagnostics;
using Xunit;

namespace Program.Tests.Start
{
    // The dedicated server and the load-test client as their operators start them. Each logs the
    // steps of its path and quits with the game's code where a part a later issue supplies is still
    // missing; the stop point is the last assertion of each test.
    public class HeadlessStartTests
    {
        [Fact]
        public void The_dedicated_server_loads_world_content_its_player_store_and_GameScene()
        {
            // The content server runs until the end of the test and is stopped when it is
            // disposed.
            using var content = new WorldContentServer();
            // Supplies the content URL, the player database connection string and a currently free
            // port for the network server.
            var environment = new Dictionary<string, string>
            {
                ["WOH_CONTENT_URL"] = content.Url,
                [ServerMySqlConnectionSettings.ConnectionStringEnvironmentVariable] = PlayerDatabase.ConnectionString,
                ["PURRNET_SERVER_PORT"] = LocalAuthServer.FreePort().ToString(),
            };

            // The input is a console script on standard input. It waits for GameScene to load and
            // then quits, and the whole run is limited to 120 seconds.
            var (exitCode, output) = PlayerProcess.Run("-batchmode", "until GameScene loaded 1200\nquit\n", 120, environment);

            Assert.Contains("[WorldContent] Loaded server content", output);
            Assert.Contains("[Startup] Dedicated server: initializing the player repository", output);
            Assert.Contains("[Startup] Dedicated server: starting the network server", output);
            Assert.Contains("[Startup] Dedicated server: GameScene loaded", output);
            // This line appears when the wait in the script ends without GameScene loading.
            Assert.DoesNotContain("until: gave up", output);
            // Exit code 0 comes only from the scripted quit.
            Assert.Equal(0, exitCode);
        }

        [Fact]
        public void The_dedicated_server_quits_with_1_when_no_world_content_is_served()
        {
            // The port was free when chosen, so nothing serves content at this URL and loading
            // world content fails.
            var environment = new Dictionary<string, string> { ["WOH_CONTENT_URL"] = $"http://127.0.0.1:{LocalAuthServer.FreePort()}/" };

            // No input is given, because start-up is expected to end on its own with the failure.
            var (exitCode, output) = PlayerProcess.Run("-batchmode", "", 120, environment);

            Assert.Contains("[Startup] Dedicated server: loading world content and building the scope", output);
            Assert.Contains("[WorldContent] Startup failed", output);
            Assert.Equal(1, exitCode);
        }

        [Fact]
        public void The_load_test_client_builds_its_scope_and_quits_with_1_without_a_session_or_a_server()
        {
            // Without a session token the client stops after building its scope.
            var (exitCode, output) = PlayerProcess.Run("-batchmode -serverLoadTestClient", "", 120);

            Assert.Contains("[Startup] Load-test client: scope built", output);
            Assert.Contains("[LoadTest] No session", output);
            Assert.Equal(1, exitCode);

            // Nothing is started on this port, so the client's connection has nothing to reach.
            int port = LocalAuthServer.FreePort();
            (exitCode, output) = PlayerProcess.Run(
                $"-batchmode -serverLoadTestClient -serverLoadTestSessionToken token -serverLoadTestPort {port}", "", 120);

            Assert.Contains("[LoadTest] Preparing the local hero", output);
            // Stop point: no dedicated server listens on the port.
            Assert.Contains($"[LoadTest] Connecting to 127.0.0.1:{port}", output);
            // The failed connection ends the client with exit code 1.
            Assert.Equal(1, exitCode);
        }
    }
}
