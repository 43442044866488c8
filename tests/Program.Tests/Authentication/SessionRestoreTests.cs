/*
 * Each test gives player prefs its own temporary folder through UNITY_PERSISTENT_DATA_PATH, clears
 * the stored session, and calls TryRestoreSessionAsync on a fresh AuthenticationPopupPresenter
 * built with a null first argument. The tests then read the prefs key directly to see whether the
 * saved token survived. Accepted and refused tokens are checked against the real sign-in service.
 * A service error, a missing token and a process token use a LocalAuthServer with a fixed reply.
 * The last test covers the pending registration invite kept beside the token.
 */
using System;
using System.IO;
using Authentication;
using UnityEngine;
using Xunit;

namespace Program.Tests.Authentication
{
    // At start-up the presenter checks the session token saved on this device with the account service; a refused token is forgotten.
    [Collection("Engine")]
    public class SessionRestoreTests : IDisposable
    {
        /// <summary>
        /// The PlayerPrefs key under which AuthSessionStore keeps the token; the tests read it
        /// directly to see what was kept.
        /// </summary>
        private const string TokenKey = "woh_auth_session_token";
        private readonly string _prefsFolder = Path.Combine(Path.GetTempPath(), "woh-ta-auth-" + Guid.NewGuid().ToString("N"));
        private readonly string _previousPrefsFolder = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
        private readonly AuthSessionStore _store = new AuthSessionStore();

        public SessionRestoreTests()
        {
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", _prefsFolder);
            EngineLoop.Reset();
            _store.Clear();
        }

        public void Dispose()
        {
            _store.Clear();
            EngineLoop.Reset();
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", _previousPrefsFolder);
            Directory.Delete(_prefsFolder, true);
        }

        /// <summary>
        /// A new presenter and store are built on each call, so only what sits in prefs or is held
        /// for the whole process carries over.
        /// </summary>
        private static bool Restore() =>
            LocalAuthServer.Await(new AuthenticationPopupPresenter(null, new AuthApiClient(), new AuthSessionStore()).TryRestoreSessionAsync());

        [Fact]
        public void A_saved_token_the_service_accepts_restores_the_session()
        {
            using var service = new AuthServiceProcess();
            string token = LocalAuthServer.Await(new AuthApiClient().SignUpAsync("correct horse battery", $"player-{Guid.NewGuid():N}@example.invalid")).SessionToken;
            _store.Save(token);

            Assert.True(Restore());

            Assert.Equal(token, PlayerPrefs.GetString(TokenKey));
        }

        [Fact]
        public void A_refused_token_is_cleared_so_the_sign_in_popup_is_shown()
        {
            using var service = new AuthServiceProcess();
            var client = new AuthApiClient();
            string token = LocalAuthServer.Await(client.SignUpAsync("correct horse battery", $"player-{Guid.NewGuid():N}@example.invalid")).SessionToken;
            // Logging out first turns the token into one that the service refuses.
            LocalAuthServer.Await(client.LogoutAsync(token));
            _store.Save(token);

            Assert.False(Restore());

            Assert.False(PlayerPrefs.HasKey(TokenKey));
            Assert.False(new AuthSessionStore().TryGetToken(out _));
        }

        [Fact]
        public void A_service_error_keeps_the_saved_token_and_shows_the_sign_in_popup()
        {
            using var server = new LocalAuthServer(_ => (503, "{}"));
            _store.Save("saved");
            // A 503 is not a refusal of the token: restore fails, but the token is kept for the
            // next start.
            Assert.False(Restore());
            Assert.Equal("saved", PlayerPrefs.GetString(TokenKey));
        }

        [Fact]
        public void Without_a_saved_token_nothing_is_asked_of_the_service()
        {
            using var server = new LocalAuthServer(_ => (200, "{}"));

            // With no token saved, restore fails before any request is made.
            Assert.False(Restore());

            Assert.Empty(server.Requests);
        }

        [Fact]
        public void A_process_token_wins_over_the_saved_one_and_is_never_written_to_prefs()
        {
            using var server = new LocalAuthServer(_ => (200, "{}"));
            _store.Save("saved");
            // The process token is set on a different store instance and still reaches the
            // presenter's store, so it is held for the whole process rather than per instance.
            new AuthSessionStore().UseProcessToken("load-test");

            Assert.True(Restore());

            Assert.Equal("Bearer load-test", Assert.Single(server.Requests).Authorization);
            Assert.Equal("saved", PlayerPrefs.GetString(TokenKey));
        }

        [Fact]
        public void A_pending_registration_invite_is_offered_until_it_expires_and_then_dropped()
        {
            _store.SavePendingInvite("INV-1", DateTimeOffset.UtcNow.AddHours(1).ToString("o"));
            Assert.True(_store.TryGetPendingInvite(out string invite));
            Assert.Equal("INV-1", invite);

            // Given an expiry long in the past, the invite is not offered, the out value is empty
            // and the prefs key is removed.
            _store.SavePendingInvite("INV-2", "1970-01-01T00:01:40Z");
            Assert.False(_store.TryGetPendingInvite(out invite));
            Assert.Equal(string.Empty, invite);
            Assert.False(PlayerPrefs.HasKey("woh_auth_pending_invite_code"));
        }
    }
}
