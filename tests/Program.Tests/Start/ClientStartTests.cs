using System;
using Program.Tests.Authentication;
using Xunit;

namespace Program.Tests.Start
{
    // The client as a person starts it, with the sign-in service running: the sign-in popup
    // opens, signing in with empty fields shows the popup's own message, and creating an account
    // opens the Lobby.
    public class ClientStartTests
    {
        [Fact]
        public void The_client_signs_in_through_its_popup_and_opens_the_lobby()
        {
            using var service = new AuthServiceProcess();
            var (exitCode, output) = PlayerProcess.Run("", string.Join("\n",
                "frames 300", "screen",
                "click _signInButton", "frames 5", "screen",
                "click _registerButton", "frames 120",
                "type _createEmailInput start-" + Guid.NewGuid().ToString("N") + "@player.example",
                "type _createPasswordInput start-password-1",
                "type _createPasswordConfirmationInput start-password-1",
                "click _createSignInButton", "frames 300", "screen",
                "quit", ""), 180);

            Assert.Equal(0, exitCode);
            var screens = output.Split("> screen");
            Assert.Equal(4, screens.Length);
            Assert.Contains("AuthenticationPopupView", screens[1]);
            Assert.Contains("_inviteCodeInput \"\" [interactable]", screens[1]);
            Assert.Contains("_passwordInput \"\" [interactable]", screens[1]);
            Assert.Contains("_signInButton [interactable]", screens[1]);
            Assert.DoesNotContain("_errorLabel", screens[1]);
            Assert.Matches("_errorLabel \"[^\"]+\"", screens[2]);
            Assert.DoesNotContain("AuthenticationPopupView", screens[3]);
            Assert.Contains("LobbyScene", screens[3]);
            Assert.Contains("_newGameButton [interactable]", screens[3]);
        }
    }
}
