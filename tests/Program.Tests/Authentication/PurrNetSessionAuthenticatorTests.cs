using System;
using System.Collections.Generic;
using System.IO;
using Authentication;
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
            PurrNetSessionAuthenticator.OnClientAuthenticationDenied += _denials.Add;
        }

        public void Dispose()
        {
            PurrNetSessionAuthenticator.OnClientAuthenticationDenied -= _denials.Add;
            Environment.SetEnvironmentVariable("WOH_REQUIRED_CLIENT_VERSION", null);
            new AuthSessionStore().Clear();
            EngineLoop.Reset();
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", _previousPrefsFolder);
            Directory.Delete(_prefsFolder, true);
        }

        // A host as the game runs one: the authenticator sits on the NetworkManager's object.
        private (NetworkManager manager, PurrNetSessionAuthenticator auth) StartHost(string requiredVersion)
        {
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
            EngineLoop.RunUntil(() => manager.clientState == ConnectionState.Disconnected || manager.isClient, 60);
        }

        [Fact]
        public void A_client_of_another_version_is_turned_away_and_told_it_is_a_version_mismatch()
        {
            new AuthSessionStore().Save("tok-1");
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
            auth.BeginClientHeroSession(0);

            Connect(manager);

            Assert.Equal(new[] { false }, _denials);
            Assert.Equal(ConnectionState.Disconnected, manager.clientState);
            Assert.Empty(manager.players);
        }
    }
}
