using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Program.Tests.Authentication;
using Program.Tests.Persistence;
using Server.Diagnostics;
using Xunit;

namespace Program.Tests.Start
{
    // The dedicated server and a load-test client as two processes of the start program on this
    // machine, meeting over the network stand-in's socket: the player store, the sign-in service and
    // the world content served on 127.0.0.1 as an operator runs them.
    [Collection("Engine")]
    public class NetworkProcessTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "woh-net-" + Guid.NewGuid().ToString("N"));
        private readonly WorldContentServer _content = new WorldContentServer();
        private readonly AuthServiceProcess _auth;
        private readonly Dictionary<string, string> _environment;
        private readonly int _port = LocalAuthServer.FreePort();
        // The load-test hero's name comes from the index; names are unique in the store.
        private readonly int _index = Random.Shared.Next(10000);

        public NetworkProcessTests()
        {
            _auth = new AuthServiceProcess();
            Directory.CreateDirectory(Path.Combine(_folder, "tmp"));
            _environment = new Dictionary<string, string>
            {
                ["WOH_CONTENT_URL"] = _content.Url,
                ["WOH_CONTENT_VERSION_URL"] = _content.Url + "content-version",
                ["WOH_AUTH_API_URL"] = Environment.GetEnvironmentVariable("WOH_AUTH_API_URL"),
                [ServerMySqlConnectionSettings.ConnectionStringEnvironmentVariable] = PlayerDatabase.ConnectionString,
                ["PURRNET_SERVER_PORT"] = _port.ToString(),
                ["PURRNET_LOG"] = "1",
                ["TMPDIR"] = Path.Combine(_folder, "tmp"),
            };
        }

        public void Dispose()
        {
            _auth.Dispose();
            _content.Dispose();
            if (Directory.Exists(_folder))
                Directory.Delete(_folder, true);
        }

        [Fact]
        public void A_load_test_client_joins_its_hero_spawns_on_both_sides_and_a_chat_line_comes_back()
        {
            using var server = ServerProcess.Start(_environment, _port);
            string input = "until client: spawned HeroSwordman 900\nframes 30\n" +
                           "type _messageInput hello over the wire\nclick _sendButton\n" +
                           "until client: Rpc.ReceiveChatTargetRpc from Server 300\nframes 5\nscreen\n";

            var (exitCode, output) = PlayerProcess.Run(ClientArgs(duration: 20), input, 240, _environment);

            var joined = Regex.Match(output, @"\[PurrNet\] client: joined the server as (Player:\d+)");
            Assert.True(joined.Success, output);
            string player = joined.Groups[1].Value;
            Assert.Contains($"[PurrNet] server: {player} joined from another process", server.Output);
            // The server spawns the hero it loaded for the player, owned by that player, and the client gets it.
            Assert.Matches($@"\[PurrNet\] server: spawned LoadTest_{_index:0000}_server \(\d+ identities, owner {player}\)", server.Output);
            Assert.Matches($@"\[PurrNet\] client: spawned HeroSwordman\(Clone\) \(\d+ identities, owner {player}\)", output);
            Assert.Contains("[PurrNet] client: HeroIdentity.ApplyOwnerStateSnapshotTargetRpc from Server", output);
            // The server's wolves come with their animators' parameters: the client's copy takes IsRunning.
            Assert.Contains($"[PurrNet] client: Wolf(Clone) animator takes bool {UnityEngine.Animator.StringToHash("IsRunning")}", output);
            // It arrives at the village's own coordinates, inside its peaceful zone, where the server keeps its position,
            // and the village's tornado moves on the server and reaches the client.
            Assert.Contains("[PurrNet] client: HeroIdentity.PeacefulZoneStateTargetRpc from Server", output);
            Assert.Contains("[PurrNet] client: TornadoPositionSync.SyncPositionsObserversRpc from Server", output);
            // The chat line goes to the server, which sends it back to the players around the sender.
            Assert.Contains("[PurrNet] client: Rpc.RequestChatServerRpc to the server", output);
            Assert.Contains($"[PurrNet] server: Rpc.RequestChatServerRpc from {player}", server.Output);
            string screen = output.Substring(output.LastIndexOf("> screen", StringComparison.Ordinal));
            Assert.Contains($"LoadTest_{_index:0000}: hello over the wire", screen);
            // After its time online the client stops: it leaves on both sides and ends with 0.
            Assert.Contains($"[PurrNet] client: left the server as {player}", output);
            Assert.Equal(0, exitCode);
            Assert.True(SpinWait.SpinUntil(() => server.Output.Contains($"[PurrNet] server: {player} left"), 10000), server.Output);
            Assert.DoesNotContain("server_transform_delta_exceeded", server.Output);
        }

        [Fact]
        public void Load_test_heroes_arriving_together_stay_alive()
        {
            using var server = ServerProcess.Start(_environment, _port);

            // Each client's heroes share its one status progress, so they set up their status together.
            var runs = new Task<(int exitCode, string output)>[3];
            for (int i = 0; i < runs.Length; i++)
            {
                int client = i + 1;
                runs[i] = Task.Run(() => PlayerProcess.Run(ClientArgs(duration: 20, client), "", 180, _environment));
            }
            Task.WaitAll(runs);

            foreach (var run in runs)
            {
                Assert.Equal(0, run.Result.exitCode);
                Assert.Equal(3, Regex.Matches(run.Result.output, @"\[PurrNet\] client: spawned HeroSwordman").Count);
                Assert.DoesNotContain("[DEATH_UI]", run.Result.output);
            }
        }

        [Fact]
        public void A_client_of_another_build_is_denied_and_told_why()
        {
            _environment["WOH_REQUIRED_CLIENT_VERSION"] = "0.0.0-other";
            using var server = ServerProcess.Start(_environment, _port);

            var (exitCode, output) = PlayerProcess.Run(ClientArgs(duration: 1), "", 120, _environment);

            Assert.Contains("[LoadTest] Connecting to 127.0.0.1:" + _port, output);
            Assert.Contains("[PurrNet] The server turned this client away: Denied ClientVersionMismatch.", output);
            // The load-test client never becomes a client: it gives up with its setup code.
            Assert.Equal(1, exitCode);
        }

        private string ClientArgs(int duration, int client = 0) =>
            $"-batchmode -serverLoadTestClient -serverLoadTestAddress 127.0.0.1 -serverLoadTestPort {_port} -serverLoadTestIndex {_index + client} " +
            $"-serverLoadTestIdentityFile \"{Path.Combine(_folder, $"identity{client}.json")}\" -serverLoadTestDuration {duration}";

        // The dedicated server, running until disposed; its output is kept.
        internal sealed class ServerProcess : IDisposable
        {
            private readonly Process _process;
            private readonly StringBuilder _output = new StringBuilder();

            private ServerProcess(Process process)
            {
                _process = process;
            }

            public string Output
            {
                get
                {
                    lock (_output)
                        return _output.ToString();
                }
            }

            public static ServerProcess Start(IDictionary<string, string> environment, int port)
            {
                var start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Player.dll") + "\" -batchmode")
                {
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                };
                start.Environment["UNITY_PERSISTENT_DATA_PATH"] = Path.Combine(environment["TMPDIR"], "server");
                start.Environment["PURRNET_START_SERVER"] = "1";
                foreach (var pair in environment)
                    start.Environment[pair.Key] = pair.Value;
                var server = new ServerProcess(new Process { StartInfo = start });
                server._process.OutputDataReceived += (_, e) => server.Append(e.Data);
                server._process.ErrorDataReceived += (_, e) => server.Append(e.Data);
                server._process.Start();
                server._process.BeginOutputReadLine();
                server._process.BeginErrorReadLine();
                // Up once it takes connections on its port.
                var deadline = DateTime.UtcNow.AddSeconds(90);
                while (DateTime.UtcNow < deadline && !server._process.HasExited)
                {
                    try
                    {
                        using var probe = new TcpClient("127.0.0.1", port);
                        return server;
                    }
                    catch (SocketException)
                    {
                        Thread.Sleep(200);
                    }
                }
                server.Dispose();
                throw new InvalidOperationException("The dedicated server did not start:\n" + server.Output);
            }

            private void Append(string line)
            {
                if (line == null)
                    return;
                lock (_output)
                    _output.AppendLine(line);
            }

            public void Dispose()
            {
                if (!_process.HasExited)
                {
                    _process.Kill(true);
                    _process.WaitForExit();
                }
                _process.Dispose();
            }
        }
    }
}
