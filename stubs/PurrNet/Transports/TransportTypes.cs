// Stand-in for PurrNet's transport value types (Connection, ConnectionState, Channel, MTUBehaviour):
// plain values; the transport of this stand-in hands them out.
using System;

namespace PurrNet.Transports
{
    /// <summary>One transport connection, numbered by the server that accepted it (from 1).</summary>
    public readonly struct Connection : IEquatable<Connection>
    {
        public readonly int connectionId;

        public Connection(int connectionId)
        {
            this.connectionId = connectionId;
        }

        public bool Equals(Connection other) => connectionId == other.connectionId;
        public override bool Equals(object obj) => obj is Connection other && Equals(other);
        public override int GetHashCode() => connectionId;
        public static bool operator ==(Connection a, Connection b) => a.connectionId == b.connectionId;
        public static bool operator !=(Connection a, Connection b) => a.connectionId != b.connectionId;
        public override string ToString() => "Connection:" + connectionId;
    }

    /// <summary>Where a client or a server stands: Connecting → Connected → Disconnecting → Disconnected.</summary>
    public enum ConnectionState
    {
        Disconnected,
        Connecting,
        Connected,
        Disconnecting,
    }

    /// <summary>Delivery channel of a message. The transport delivers every channel reliably and in order.</summary>
    public enum Channel : byte
    {
        ReliableUnordered,
        UnreliableSequenced,
        ReliableOrdered,
        Unreliable,
    }

    /// <summary>What to do with a message larger than one transport packet; the transport has no limit.</summary>
    public enum MTUBehaviour : byte
    {
        Invalid,
        Frag,
        RequireSingle,
    }
}
