// Stands in for PurrNet's NetworkRegister (type hashes) and the type hasher in PurrNet.Utils.
using System;
using System.Collections.Generic;
using PurrNet.Utils;

namespace PurrNet.Packing
{
    /// <summary>
    /// Types registered here travel as a 32-bit hash of their full name instead of their name
    /// (when a value's runtime type must go on the wire). Both ends register the same types at
    /// start-up through the generated [RegisterPackers] methods.
    /// </summary>
    public static class NetworkRegister
    {
        private static readonly object _lock = new object();
        private static readonly Dictionary<uint, Type> _byHash = new Dictionary<uint, Type>();
        private static readonly Dictionary<Type, uint> _byType = new Dictionary<Type, uint>();
        private static readonly HashSet<uint> _collided = new HashSet<uint>();

        /// <summary>Registers the type and returns its hash.</summary>
        public static uint Hash(RuntimeTypeHandle handle) => Hash(Type.GetTypeFromHandle(handle));

        public static uint Hash(Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            uint hash = Hasher.GetStableHashU32(type);
            lock (_lock)
            {
                if (_byType.ContainsKey(type) || _collided.Contains(hash))
                    return hash;
                if (_byHash.TryGetValue(hash, out var other) && other != type)
                {
                    // Two types share a hash: neither uses it; both fall back to their names.
                    _byHash.Remove(hash);
                    _byType.Remove(other);
                    _collided.Add(hash);
                    return hash;
                }
                _byHash[hash] = type;
                _byType[type] = hash;
            }
            return hash;
        }

        public static bool TryGetHash(Type type, out uint hash)
        {
            lock (_lock)
                return _byType.TryGetValue(type, out hash);
        }

        public static bool TryGetType(uint hash, out Type type)
        {
            lock (_lock)
                return _byHash.TryGetValue(hash, out type);
        }
    }
}

namespace PurrNet.Utils
{
    /// <summary>Hashes that are the same in every process (unlike <see cref="object.GetHashCode"/>).</summary>
    public static class Hasher
    {
        /// <summary>FNV-1a over the type's full name.</summary>
        public static uint GetStableHashU32(Type type) => GetStableHashU32(type.FullName ?? type.Name);

        /// <summary>FNV-1a over the UTF-16 code units of <paramref name="text"/>.</summary>
        public static uint GetStableHashU32(string text)
        {
            uint hash = 2166136261;
            foreach (char c in text)
            {
                hash ^= (byte)c;
                hash *= 16777619;
                hash ^= (byte)(c >> 8);
                hash *= 16777619;
            }
            return hash;
        }
    }
}
