using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Program.Tests.Start
{
    // The dedicated server and the load-test client as their operators start them. Each logs the
    // steps of its path and quits with the game's code where a part a later issue supplies is still
    // missing; the stop point is the last assertion of each test.
    public class HeadlessStartTests
    {
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void The_dedicated_server_starts_by_loading_world_content_and_quits_with_1_when_none_is_served()
        {
            var environment = new Dictionary<string, string> { ["WOH_CONTENT_URL"] = $"http://127.0.0.1:{FreePort()}/" };

            var (exitCode, output) = PlayerProcess.Run("-batchmode", "", 120, environment);

            Assert.Contains("[Startup] Dedicated server: loading world content and building the scope", output);
            // Stop point: no world content is served yet.
            Assert.Contains("[WorldContent] Startup failed", output);
            Assert.Equal(1, exitCode);
        }

        [Fact]
        public void The_load_test_client_builds_its_scope_and_quits_with_1_without_a_session_or_a_server()
        {
            var (exitCode, output) = PlayerProcess.Run("-batchmode -serverLoadTestClient", "", 120);

            Assert.Contains("[Startup] Load-test client: scope built", output);
            Assert.Contains("[LoadTest] No session", output);
            Assert.Equal(1, exitCode);

            int port = FreePort();
            (exitCode, output) = PlayerProcess.Run(
                $"-batchmode -serverLoadTestClient -serverLoadTestSessionToken token -serverLoadTestPort {port}", "", 120);

            Assert.Contains("[LoadTest] Preparing the local hero", output);
            // Stop point: no dedicated server listens on the port.
            Assert.Contains($"[LoadTest] Connecting to 127.0.0.1:{port}", output);
            Assert.Equal(1, exitCode);
        }
    }
}
