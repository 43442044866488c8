// Stand-in for PurrNet's GenericTransport and its socket transports. LocalTransport listens on a
// port number in a process-wide table, where a client of the same process finds its server in
// memory, and over TCP on address:port (SocketLink) for clients in other processes; a client whose
// port has no server in this process connects over TCP.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PurrNet.Transports
{
    /// <summary>The transport a NetworkManager uses to listen (server) and connect (client).</summary>
    public abstract class GenericTransport : MonoBehaviour
    {
        /// <summary>The address a client connects to.</summary>
        internal abstract string connectionAddress { get; }

        /// <summary>The port a server listens on and a client connects to.</summary>
        internal abstract ushort connectionPort { get; }
    }

    /// <summary>
    /// The transport. A server listens on <see cref="serverPort"/> in memory and on
    /// <see cref="address"/>:<see cref="serverPort"/> over TCP; a client connects to the server of
    /// this process listening on its <see cref="serverPort"/>, else over TCP. The field names are the
    /// ones ServerLoadTestClientBootstrap sets by reflection. The environment settings
    /// PURRNET_SERVER_ADDRESS and PURRNET_SERVER_PORT, when set, replace the serialized values as
    /// the transport wakes.
    /// </summary>
    public class LocalTransport : GenericTransport
    {
        public string address = "127.0.0.1";
        public ushort serverPort = 5000;

        private void Awake()
        {
            string addressSetting = Environment.GetEnvironmentVariable("PURRNET_SERVER_ADDRESS");
            if (!string.IsNullOrWhiteSpace(addressSetting))
                address = addressSetting.Trim();
            if (ushort.TryParse(Environment.GetEnvironmentVariable("PURRNET_SERVER_PORT"), out var portSetting))
                serverPort = portSetting;
        }

        internal override string connectionAddress => address;
        internal override ushort connectionPort => serverPort;
    }

    /// <summary>The process-wide table of listening servers, by port.</summary>
    internal static class LocalNetwork
    {
        private static readonly Dictionary<ushort, NetworkManager> s_Listening = new Dictionary<ushort, NetworkManager>();

        public static bool TryListen(ushort port, NetworkManager server)
        {
            if (s_Listening.TryGetValue(port, out var existing) && existing != null && existing != server)
                return false;
            s_Listening[port] = server;
            return true;
        }

        public static void StopListening(NetworkManager server)
        {
            var ports = new List<ushort>();
            foreach (var pair in s_Listening)
                if (ReferenceEquals(pair.Value, server))
                    ports.Add(pair.Key);
            foreach (var port in ports)
                s_Listening.Remove(port);
        }

        public static NetworkManager Find(ushort port)
        {
            return s_Listening.TryGetValue(port, out var server) && server != null && server.isServer ? server : null;
        }

        public static void Clear() => s_Listening.Clear();
    }
}
