/*
 * Each test starts a host whose NetworkManager object also carries a PurrNetSessionAuthenticator,
 * saves a session token for the client side, picks a hero with BeginClientHeroSession, and then
 * lets the local client try to join. Denials come from the static OnClientAuthenticationDenied
 * event, whose argument is true for a version mismatch and false for the other refusals shown
 * here. Client states come from the manager's onClientConnectionState. Player prefs live in a
 * temporary folder for each test, named by UNITY_PERSISTENT_DATA_PATH. Tests that need live
 * sessions start the sign-in service and count the hero's game_presence rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Authentication;
using Game.Slot.Enum;
using Program.Tests.Persistence;
using PurrNet;
using PurrNet.Transports;
using UnityEngine;
using Xunit;

namespace Program.Tests.Authentication
{
    // A game client joins the server only after the server's session authenticator checks the client's version, content, hero and token.
    [Collection("Engine")]
    public class PurrNetSessionAuthenticatorTests : IDisposable
    {
        private readonly string _prefsFolder = Path.Combine(Path.GetTempPath(), "woh-ta-purr-" + Guid.NewGuid().ToString("N"));
        private readonly string _previousPrefsFolder = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
        private readonly List<bool> _denials = new List<bool>();
        private readonly List<ConnectionState> _clientStates = new List<ConnectionState>();

        public PurrNetSessionAuthenticatorTests()
        {
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", _prefsFolder);
            EngineLoop.Reset();
            new AuthSessionStore().Clear();
            // The event is static, so Dispose removes the handler; otherwise denials from later
            // tests would land in this instance's list. Removing a fresh _denials.Add delegate
            // works because delegates compare by target and method.
            PurrNetSessionAuthenticator.OnClientAuthenticationDenied += _denials.Add;
        }

        public void Dispose()
        {
            PurrNetSessionAuthenticator.OnClientAuthenticationDenied -= _denials.Add;
            // The required version is cleared so that a later host is not held to this test's
            // version.
            Environment.SetEnvironmentVariable("WOH_REQUIRED_CLIENT_VERSION", null);
            new AuthSessionStore().Clear();
            EngineLoop.Reset();
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", _previousPrefsFolder);
            Directory.Delete(_prefsFolder, true);
        }

        // A host as the game runs one: the authenticator sits on the NetworkManager's object.
        private (NetworkManager manager, PurrNetSessionAuthenticator auth) StartHost(string requiredVersion)
        {
            // The variable is set before the authenticator is added and the server is started.
            Environment.SetEnvironmentVariable("WOH_REQUIRED_CLIENT_VERSION", requiredVersion);
            var go = new GameObject("NetworkManager");
            var manager = go.AddComponent<NetworkManager>();
            var auth = go.AddComponent<PurrNetSessionAuthenticator>();
            manager.onClientConnectionState += _clientStates.Add;
            manager.StartServer();
            EngineLoop.RunFrame();
            return (manager, auth);
        }

        private static void Connect(NetworkManager manager)
        {
            manager.StartClient();
            // Returns once the attempt has settled, either refused (Disconnected) or joined
            // (isClient).
            LocalAuthServer.RunUntil(() => manager.clientState == ConnectionState.Disconnected || manager.isClient);
        }

        // An account of the sign-in service with one hero: its session token and hero id.
        private static (string token, int heroId) SignUpWithHero(AuthApiClient client)
        {
            string token = LocalAuthServer.Await(client.SignUpAsync("correct horse battery", $"player-{Guid.NewGuid():N}@example.invalid")).SessionToken;
            var roster = LocalAuthServer.Await(client.CreateHeroAsync(token, PlayerDatabase.NewHeroName(), (int)ClassType.Mage));
            return (token, roster.Heroes.Heroes.Single().id);
        }

        /// <summary>
        /// Counts the game_presence rows for one hero; the tests expect 0 or 1.
        /// </summary>
        private static long Presences(int heroId) =>
            Convert.ToInt64(PlayerDatabase.Scalar("SELECT COUNT(*) FROM game_presence WHERE hero_id = @hero", ("@hero", heroId)));

        [Fact]
        public void A_client_of_another_version_is_turned_away_and_told_it_is_a_version_mismatch()
        {
            new AuthSessionStore().Save("tok-1");
            // Appending .1 makes the required version differ from the client's
            // Application.version.
            var (manager, auth) = StartHost(Application.version + ".1");
            auth.BeginClientHeroSession(7);

            Connect(manager);

            Assert.Equal(new[] { true }, _denials);
            Assert.Equal(ConnectionState.Disconnected, manager.clientState);
            Assert.DoesNotContain(ConnectionState.Connected, _clientStates);
            Assert.Empty(manager.players);
            Assert.True(manager.isServer);
        }

        [Fact]
        public void A_client_that_chose_no_hero_is_rejected_but_not_as_a_version_mismatch()
        {
            new AuthSessionStore().Save("tok-1");
            var (manager, auth) = StartHost(null);
            // Hero id 0 means that no hero was chosen.
            auth.BeginClientHeroSession(0);

            Connect(manager);

            Assert.Equal(new[] { false }, _denials);
            Assert.Equal(ConnectionState.Disconnected, manager.clientState);
            Assert.Empty(manager.players);
        }

        [Fact]
        public void A_live_session_joins_bound_to_its_account_and_the_heros_presence_lasts_while_the_server_keeps_the_hero()
        {
            using var service = new AuthServiceProcess();
            var (token, heroId) = SignUpWithHero(new AuthApiClient());
            // auth_sessions keeps the SHA-256 of each token, so the account is looked up by
            // hashing the token in SQL.
            long account = Convert.ToInt64(PlayerDatabase.Scalar("SELECT account_id FROM auth_sessions WHERE token_hash = SHA2(@token, 256)", ("@token", token)));
            new AuthSessionStore().Save(token);
            var (manager, auth) = StartHost(null);
            auth.BeginClientHeroSession(heroId);

            Connect(manager);

            Assert.Empty(_denials);
            var player = Assert.Single(manager.players);
            // The joined player is bound to the account that owns the token, not only to the hero.
            Assert.True(SaveData.SaveDataOwnerSession.TryGetAccountId(player, out long bound));
            Assert.Equal(account, bound);
            Assert.True(LocalAuthServer.RunUntil(() => Presences(heroId) == 1));

            // The player leaves with an offline store open: the presence stays until the store closes.
            auth.KeepPresenceForOfflineTrade(player);
            manager.StopClient();
            Assert.True(LocalAuthServer.RunUntil(() => manager.players.Count == 0));
            // Ten frames pass after the player has gone, and the presence row must still be there.
            EngineLoop.RunFrames(10);
            Assert.Equal(1, Presences(heroId));
            // The first call names a different account. The count is awaited to reach 0 only after
            // the call with the hero's own account.
            auth.StopOfflineTradePresence(heroId, account + 1);
            auth.StopOfflineTradePresence(heroId, account);
            Assert.True(LocalAuthServer.RunUntil(() => Presences(heroId) == 0));
        }

        [Fact]
        public void An_ended_session_and_another_accounts_hero_are_rejected()
        {
            using var service = new AuthServiceProcess();
            var client = new AuthApiClient();
            var (token, heroId) = SignUpWithHero(client);
            var (_, otherHeroId) = SignUpWithHero(client);
            new AuthSessionStore().Save(token);
            var (manager, auth) = StartHost(null);

            // The first attempt holds the first account's token but names a hero of the second
            // account.
            auth.BeginClientHeroSession(otherHeroId);
            Connect(manager);
            // The second attempt names the right hero, but with a token that logout has just
            // ended.
            LocalAuthServer.Await(client.LogoutAsync(token));
            auth.BeginClientHeroSession(heroId);
            Connect(manager);

            Assert.Equal(new[] { false, false }, _denials);
            Assert.Empty(manager.players);
            // No presence row is written for a hero whose join was refused.
            Assert.Equal(0, Presences(heroId));
        }
    }
}
