// Stands in for PurrNet's packing of object references: network identities by id, other engine objects by a process-local handle.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace PurrNet.Packing
{
    /// <summary>
    /// Objects that cannot be rebuilt from data (engine objects, delegates, reflection objects) are
    /// sent as a handle into a table kept by this process. Every peer of the stand-in runs in the
    /// same process, so the reader gets the very same object back. The table holds objects weakly.
    /// </summary>
    internal static class ObjectReferences
    {
        private static readonly object _lock = new object();
        private static readonly ConditionalWeakTable<object, StrongBox<uint>> _ids = new ConditionalWeakTable<object, StrongBox<uint>>();
        private static readonly Dictionary<uint, WeakReference<object>> _objects = new Dictionary<uint, WeakReference<object>>();
        private static uint _next;
        private static int _writesSinceSweep;

        public static uint GetHandle(object obj)
        {
            lock (_lock)
            {
                if (_ids.TryGetValue(obj, out var box))
                    return box.Value;
                uint id = ++_next;
                _ids.Add(obj, new StrongBox<uint>(id));
                _objects[id] = new WeakReference<object>(obj);
                if (++_writesSinceSweep >= 4096)
                    Sweep();
                return id;
            }
        }

        public static object Resolve(uint handle)
        {
            lock (_lock)
            {
                if (_objects.TryGetValue(handle, out var weak) && weak.TryGetTarget(out var obj))
                    return obj;
                return null;
            }
        }

        private static void Sweep()
        {
            _writesSinceSweep = 0;
            var dead = new List<uint>();
            foreach (var pair in _objects)
            {
                if (!pair.Value.TryGetTarget(out _))
                    dead.Add(pair.Key);
            }
            foreach (var id in dead)
                _objects.Remove(id);
        }
    }

    internal static class ReferencePackers
    {
        public static void WriteReference<T>(BitPacker packer, T value)
        {
            if (!packer.WriteIsNull(value))
                return;
            PackUIntegers.Write(packer, ObjectReferences.GetHandle(value));
        }

        public static void ReadReference<T>(BitPacker packer, ref T value)
        {
            if (!packer.ReadNullFlag(ref value))
                return;
            uint handle = 0;
            PackUIntegers.Read(packer, ref handle);
            value = ObjectReferences.Resolve(handle) is T found ? found : default;
        }

        /// <summary>
        /// A network identity: when the networking stand-in knows it (see
        /// <see cref="PackNetworkIdentity.getReference"/>), its scene and network id; otherwise a
        /// process-local handle.
        /// </summary>
        public static void WriteIdentity<T>(BitPacker packer, T value)
        {
            if (!packer.WriteIsNull(value))
                return;
            var get = PackNetworkIdentity.getReference;
            if (get != null && get(value, out var scene, out var id))
            {
                packer.WriteBit(true);
                Packer<SceneID>.Write(packer, scene);
                Packer<NetworkID>.Write(packer, id);
                return;
            }
            packer.WriteBit(false);
            PackUIntegers.Write(packer, ObjectReferences.GetHandle(value));
        }

        public static void ReadIdentity<T>(BitPacker packer, ref T value)
        {
            if (!packer.ReadNullFlag(ref value))
                return;
            if (packer.ReadBit())
            {
                SceneID scene = default;
                NetworkID id = default;
                Packer<SceneID>.Read(packer, ref scene);
                Packer<NetworkID>.Read(packer, ref id);
                var resolve = PackNetworkIdentity.resolveReference;
                var found = resolve?.Invoke(scene, id, typeof(T));
                value = found is T typed ? typed : default;
                return;
            }
            uint handle = 0;
            PackUIntegers.Read(packer, ref handle);
            value = ObjectReferences.Resolve(handle) is T local ? local : default;
        }
    }

    /// <summary>
    /// Packing of network identities (NetworkIdentity, NetworkBehaviour and their subclasses).
    /// The networking stand-in completes it by setting <see cref="getReference"/> and
    /// <see cref="resolveReference"/>; until then identities travel as process-local handles.
    /// </summary>
    public static class PackNetworkIdentity
    {
        /// <summary>Gives the wire reference of a spawned identity; false when it has none (not spawned).</summary>
        public delegate bool GetReferenceHandler(object identity, out SceneID scene, out NetworkID id);

        /// <summary>Finds the spawned identity with this reference (of <paramref name="expectedType"/> or a subclass), or null.</summary>
        public delegate object ResolveReferenceHandler(SceneID scene, NetworkID id, Type expectedType);

        public static GetReferenceHandler getReference;
        public static ResolveReferenceHandler resolveReference;

        /// <summary>Registers <typeparamref name="T"/> (an identity type) to be packed as a reference to a spawned identity.</summary>
        public static void RegisterIdentity<T>() where T : class
        {
            Packer<T>.RegisterWriter(ReferencePackers.WriteIdentity);
            Packer<T>.RegisterReader(ReferencePackers.ReadIdentity);
        }

        public static void WriteIdentity<T>(BitPacker packer, T value) where T : class => ReferencePackers.WriteIdentity(packer, value);

        public static void ReadIdentity<T>(BitPacker packer, ref T value) where T : class => ReferencePackers.ReadIdentity(packer, ref value);
    }
}
