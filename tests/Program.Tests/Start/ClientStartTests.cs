using System;
using System.Collections.Generic;
using Program.Tests.Authentication;
using Xunit;

namespace Program.Tests.Start
{
    // The client as a person starts it, with the sign-in service and world content served: the
    // sign-in popup opens, signing in with empty fields shows the popup's own message, creating an
    // account opens the Lobby, a new hero is made in hero creation, and entering the game asks for
    // the game server.
    public class ClientStartTests
    {
        [Fact]
        public void The_client_signs_in_makes_a_hero_and_asks_for_the_game_server()
        {
            using var service = new AuthServiceProcess();
            using var content = new WorldContentServer();
            var environment = new Dictionary<string, string>
            {
                ["WOH_CONTENT_URL"] = content.Url,
                ["WOH_CONTENT_VERSION_URL"] = content.Url + "content-version",
            };
            var (exitCode, output) = PlayerProcess.Run("", string.Join("\n",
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
                "click _loadGameButton", "frames 900", "screen",
                "quit", ""), 240, environment);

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
            // Stop point: no game server across processes yet.
            Assert.Contains("PopupMessage", screens[5]);
            Assert.Contains("Unable to connect to the game server", screens[5]);
        }
    }
}
