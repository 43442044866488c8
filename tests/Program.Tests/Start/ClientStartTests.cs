using Xunit;

namespace Program.Tests.Start
{
    // The client as a person starts it: the sign-in popup opens, and signing in with empty
    // fields shows the popup's own message.
    public class ClientStartTests
    {
        [Fact]
        public void The_client_opens_the_sign_in_popup_and_refuses_an_empty_login()
        {
            var (exitCode, output) = PlayerProcess.Run("", "frames 300\nscreen\nclick _signInButton\nframes 5\nscreen\nquit\n", 120);

            Assert.Equal(0, exitCode);
            var screens = output.Split("> screen");
            Assert.Equal(3, screens.Length);
            Assert.Contains("AuthenticationPopupView", screens[1]);
            Assert.Contains("_inviteCodeInput \"\" [interactable]", screens[1]);
            Assert.Contains("_passwordInput \"\" [interactable]", screens[1]);
            Assert.Contains("_signInButton [interactable]", screens[1]);
            Assert.DoesNotContain("_errorLabel", screens[1]);
            Assert.Matches("_errorLabel \"[^\"]+\"", screens[2]);
        }
    }
}
