/*
 * Starts a server and a client NetworkManager in one process, with the client connecting through a
 * TCP relay so its traffic crosses a real socket. The server spawns a walker owned by the client,
 * and both copies run the Walk update. Once the owner stops, the test checks that the server copy
 * settles at the owner's last position and stays there, even though its own Update keeps moving
 * the transform every frame.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Program.Tests.Authentication;
using PurrNet;
using PurrNet.Transports;
using UnityEngine;
using Xunit;

namespace Program.Tests.Server
{
    // A hero owned by a client in another process: the server's copy runs its own updates (as
    // HeroController.Update's click-to-move and gravity do) but stays where its owner put it.
    [Collection("Engine")]
    public class RemoteCopyTransformTests
    {
        // Moves its object every frame, as a hero's own update does on every copy.
        private sealed class Walk : MonoBehaviour
        {
            /// <summary>
            /// Collects every Walk as it wakes, including the prefab's and each network copy, so
            /// the test can find the client's copy.
            /// </summary>
            public static readonly List<Walk> All = new List<Walk>();
            public int updates;

            /// <summary>
            /// Awake runs even while the component is disabled, so copies register before they are
            /// enabled.
            /// </summary>
            private void Awake() => All.Add(this);

            private void Update()
            {
                updates++;
                // At 0.25 a frame, 60 frames carry x from 1 to about 16, well past the 10 the test
                // checks.
                transform.position += new Vector3(0.25f, -0.1f, 0f);
            }
        }

        [Fact]
        public void The_servers_copy_of_a_remote_owners_object_stays_at_the_owners_state_while_its_own_update_moves_it()
        {
            // Starts from a reset engine loop and an empty list, so walkers from earlier tests are
            // not found.
            EngineLoop.Reset();
            Walk.All.Clear();
            int port = LocalAuthServer.FreePort();
            var server = new GameObject("NetworkManager").AddComponent<NetworkManager>();
            ((LocalTransport)server.transport).serverPort = (ushort)port;
            server.StartServer();
            // The client reaches the server over TCP through another port, as a client of another process does.
            var relay = new TcpListener(IPAddress.Loopback, 0);
            relay.Start();
            // The relay accepts one connection, opens its own connection to the server port and
            // copies bytes both ways until either direction ends.
            Task.Run(async () =>
            {
                using var near = await relay.AcceptTcpClientAsync();
                using var far = new TcpClient();
                await far.ConnectAsync(IPAddress.Loopback, port);
                await Task.WhenAny(near.GetStream().CopyToAsync(far.GetStream()), far.GetStream().CopyToAsync(near.GetStream()));
            });
            try
            {
                var prefab = new GameObject("Walker");
                prefab.AddComponent<NetworkTransform>();
                // Walk is disabled on the prefab so no copy moves until the test turns it on.
                prefab.AddComponent<Walk>().enabled = false;
                var prefabs = ScriptableObject.CreateInstance<NetworkPrefabs>();
                prefabs.prefabs.Add(new NetworkPrefabs.UserPrefabData { prefab = prefab, guid = "walker" });
                server.SetPrefabProvider(prefabs);
                var client = new GameObject("Client").AddComponent<NetworkManager>();
                ((LocalTransport)client.transport).serverPort = (ushort)((IPEndPoint)relay.LocalEndpoint).Port;
                client.SetPrefabProvider(prefabs);
                client.StartClient();
                // Waits until the client is connected and the server counts one player.
                Assert.True(LocalAuthServer.RunUntil(() => client.isClient && server.players.Count == 1));

                var serverCopy = UnityEngine.Object.Instantiate(prefab, new Vector3(1f, 0f, 2f), Quaternion.identity).GetComponent<NetworkTransform>();
                // Ownership goes to the client before spawning, so the client's copy drives the
                // transform.
                serverCopy.GiveOwnership(client.localPlayer);
                serverCopy.Spawn(prefab);
                Walk ownerCopy = null;
                // The owner's copy is the Walk that is neither the prefab nor the server's copy.
                Assert.True(LocalAuthServer.RunUntil(() => (ownerCopy = Walk.All.Find(w => w != null && w.gameObject != prefab && w.gameObject != serverCopy.gameObject)) != null));
                Assert.Equal(new Vector3(1f, 0f, 2f), ownerCopy.transform.position);

                var serverWalk = serverCopy.GetComponent<Walk>();
                serverWalk.enabled = true;
                ownerCopy.enabled = true;
                RunFrames(60);
                // The owner stops; its last state reaches the server, whose copy still runs its update each frame.
                ownerCopy.enabled = false;
                var stop = ownerCopy.transform.position;
                Assert.True(stop.x > 10f);
                // The server copy must reach the owner's final position.
                Assert.True(LocalAuthServer.RunUntil(() => serverCopy.transform.position == stop));
                int updates = serverWalk.updates;
                RunFrames(30);
                // Thirty frames ran the server copy's update thirty more times, yet its position
                // and last read position stay at the stop.
                Assert.Equal(updates + 30, serverWalk.updates);
                Assert.Equal(stop, serverCopy.transform.position);
                Assert.Equal(stop, serverCopy.latestReadPosition);
            }
            finally
            {
                relay.Stop();
                EngineLoop.Reset();
            }
        }

        private static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                EngineLoop.RunFrame();
                // The short sleep gives the socket relay time to move data between frames.
                Thread.Sleep(2);
            }
        }
    }
}
