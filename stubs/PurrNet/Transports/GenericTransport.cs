// Stand-in for PurrNet's GenericTransport and its socket transports: in this stand-in every peer
// lives in one process, so the only transport is LocalTransport, which "listens" on a port number
// in a process-wide table and "connects" a client to the server listening on the same port.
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
    /// The in-memory transport. A server listens on <see cref="serverPort"/>; a client connects to
    /// the server listening on its own <see cref="serverPort"/> (the address is kept for the callers
    /// that set it and is not used: every server is in this process). The field names are the
    /// ones ServerLoadTestClientBootstrap sets by reflection.
    /// </summary>
    public class LocalTransport : GenericTransport
    {
        public string address = "127.0.0.1";
        public ushort serverPort = 5000;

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
