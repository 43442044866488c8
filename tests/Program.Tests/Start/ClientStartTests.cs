using System;
using System.Collections.Generic;
using System.IO;
using Program.Tests.Authentication;
using Program.Tests.Persistence;
using Server.Diagnostics;
using Xunit;

namespace Program.Tests.Start
{
    // The client as a person starts it, with the sign-in service, world content and a dedicated
    // server running: the sign-in popup opens, signing in with empty fields shows the popup's own
    // message, creating an account opens the Lobby, a new hero is made in hero creation, and the
    // game opens on the server's GameScene with its HUD showing the player's own hero's status.
    public class ClientStartTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "woh-client-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_folder))
                Directory.Delete(_folder, true);
        }

        [Fact]
        public void The_client_signs_in_makes_a_hero_and_enters_the_game()
        {
            var (exitCode, output) = RunWithStack(_folder, string.Join("\n",
                "frames 600", "screen",
                "click _signInButton", "frames 5", "screen",
                "click _registerButton", "frames 120",
                "type _createEmailInput start-" + Guid.NewGuid().ToString("N") + "@player.example",
                "type _createPasswordInput start-password-1",
                "type _createPasswordConfirmationInput start-password-1",
                "click _createSignInButton", "frames 300", "screen",
                "click _newGameButton", "frames 300",
                "type _playerField St" + Guid.NewGuid().ToString("N").Substring(0, 6),
                "frames 5", "click buttonStart", "until selected for this session 900", "frames 300", "screen",
                "click _loadGameButton", "frames 1500", "screen",
                "quit", ""));

            Assert.Equal(0, exitCode);
            var screens = output.Split("> screen");
            Assert.Equal(6, screens.Length);
            Assert.Contains("AuthenticationPopupView", screens[1]);
            Assert.Contains("_inviteCodeInput \"\" [interactable]", screens[1]);
            Assert.Contains("_passwordInput \"\" [interactable]", screens[1]);
            Assert.Contains("_signInButton [interactable]", screens[1]);
            Assert.DoesNotContain("_errorLabel", screens[1]);
            Assert.Matches("_errorLabel \"[^\"]+\"", screens[2]);
            Assert.DoesNotContain("AuthenticationPopupView", screens[3]);
            Assert.Contains("_newGameButton [interactable]", screens[3]);
            Assert.DoesNotContain("lvlLabel", screens[3]);
            // Back in the Lobby with the new hero's status.
            Assert.Contains("_loadGameButton [interactable]", screens[4]);
            Assert.Contains("lvlLabel \"1\"", screens[4]);
            // In the game: the HUD of GameScene, no connection error.
            Assert.DoesNotContain("LobbyScene", screens[5]);
            Assert.DoesNotContain("PopupMessage", screens[5]);
            Assert.Contains("ButtonBag [interactable]", screens[5]);
            Assert.Matches(@"\[PurrNet\] client: spawned Hero\w+\(Clone\) .*owner Player", output);
            // The hero's own status is bound on the client: its HP from the server's state.
            Assert.Matches(@"hpLabel ""\d+ / \d+""", screens[5]);
        }

        // The client started with the given input while the sign-in service, the world content and a
        // dedicated server run for it on 127.0.0.1; the server's temporary folder is under `folder`.
        internal static (int exitCode, string output) RunWithStack(string folder, string input)
        {
            using var service = new AuthServiceProcess();
            using var content = new WorldContentServer();
            int port = LocalAuthServer.FreePort();
            Directory.CreateDirectory(Path.Combine(folder, "tmp"));
            using var server = NetworkProcessTests.ServerProcess.Start(new Dictionary<string, string>
            {
                ["WOH_CONTENT_URL"] = content.Url,
                [ServerMySqlConnectionSettings.ConnectionStringEnvironmentVariable] = PlayerDatabase.ConnectionString,
                ["PURRNET_SERVER_PORT"] = port.ToString(),
                ["TMPDIR"] = Path.Combine(folder, "tmp"),
            }, port);
            var environment = new Dictionary<string, string>
            {
                ["WOH_CONTENT_URL"] = content.Url,
                ["WOH_CONTENT_VERSION_URL"] = content.Url + "content-version",
                ["PURRNET_SERVER_PORT"] = port.ToString(),
                ["PURRNET_LOG"] = "1",
            };
            return PlayerProcess.Run("", input, 240, environment);
        }
    }
}
