// Stands in for PurrNet's id value types (PlayerID, NetworkID, SceneID): plain structs with value equality, packed by BuiltInPackers.
using System;

namespace PurrNet
{
    /// <summary>
    /// One connected player. <c>default</c> (id 0) means "no player"; <see cref="Server"/> is a separate,
    /// reserved id so that code can tell the two apart. The networking stand-in hands out ids from 1.
    /// Partial so the networking stand-in can add members; keep the fields here, they are what is packed.
    /// </summary>
    [Serializable]
    public readonly partial struct PlayerID : IEquatable<PlayerID>
    {
        /// <summary>The id reserved for the server acting as a player.</summary>
        public const ushort SERVER_ID = ushort.MaxValue;

        public readonly ushort id;
        public readonly bool isBot;

        public PlayerID(ushort id, bool isBot = false)
        {
            this.id = id;
            this.isBot = isBot;
        }

        public static PlayerID Server => new PlayerID(SERVER_ID);

        public bool isServer => id == SERVER_ID;

        /// <summary>Null for <c>default</c> (no player), the id otherwise.</summary>
        public static PlayerID? GetNullable(PlayerID player)
        {
            return player == default ? (PlayerID?)null : player;
        }

        public bool Equals(PlayerID other) => id == other.id && isBot == other.isBot;
        public override bool Equals(object obj) => obj is PlayerID other && Equals(other);
        public override int GetHashCode() => isBot ? id | 0x10000 : id;
        public static bool operator ==(PlayerID a, PlayerID b) => a.Equals(b);
        public static bool operator !=(PlayerID a, PlayerID b) => !a.Equals(b);

        public override string ToString()
        {
            if (isServer) return "Server";
            return isBot ? "Bot:" + id : "Player:" + id;
        }
    }

    /// <summary>
    /// The network id of a spawned identity: a number, scoped by the player that allocated it
    /// (<c>default</c> scope for ids the server allocates).
    /// </summary>
    [Serializable]
    public readonly partial struct NetworkID : IEquatable<NetworkID>
    {
        public readonly ulong id;
        public readonly PlayerID scope;

        public NetworkID(ulong id, PlayerID scope = default)
        {
            this.id = id;
            this.scope = scope;
        }

        public bool Equals(NetworkID other) => id == other.id && scope == other.scope;
        public override bool Equals(object obj) => obj is NetworkID other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(id, scope);
        public static bool operator ==(NetworkID a, NetworkID b) => a.Equals(b);
        public static bool operator !=(NetworkID a, NetworkID b) => !a.Equals(b);
        public override string ToString() => scope == default ? id.ToString() : id + "@" + scope;
    }

    /// <summary>A networked scene, by number.</summary>
    [Serializable]
    public readonly partial struct SceneID : IEquatable<SceneID>
    {
        public readonly ushort id;

        public SceneID(ushort id)
        {
            this.id = id;
        }

        public bool Equals(SceneID other) => id == other.id;
        public override bool Equals(object obj) => obj is SceneID other && Equals(other);
        public override int GetHashCode() => id;
        public static bool operator ==(SceneID a, SceneID b) => a.id == b.id;
        public static bool operator !=(SceneID a, SceneID b) => a.id != b.id;
        public override string ToString() => "Scene:" + id;
    }
}
