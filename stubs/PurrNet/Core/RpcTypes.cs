// Stand-in for PurrNet's RPC description types (RPCType, CompressionLevel, RPCSignature, RPCInfo,
// RPCPacket, the Manifest table) and for the "current sender" that this stand-in adds: an RPC call
// whose body runs where it is called (see RpcWeaving) has an RPCInfo.sender that answers the
// player on whose behalf the calling code runs (RPCContext).
using System;
using System.Collections.Generic;
using PurrNet.Packing;
using PurrNet.Transports;

namespace PurrNet
{
    /// <summary>Who sends an RPC to whom.</summary>
    public enum RPCType : byte
    {
        ServerRPC,
        ObserversRPC,
        TargetRPC,
    }

    /// <summary>How an RPC payload is compressed; the in-memory transport sends it as it is.</summary>
    public enum CompressionLevel : byte
    {
        None,
        Fast,
        Balanced,
        Best,
    }

    /// <summary>
    /// What an RPC method declares: its kind, channel, checks and (for a TargetRPC) its target.
    /// The weaver-generated code builds one per call and per received packet. The five flags are
    /// in the order the generated code passes them positionally; their names are the ones the
    /// generated manifests pass by name.
    /// </summary>
    public struct RPCSignature
    {
        public RPCType type;
        public Channel channel;
        public bool runLocally;
        public bool requireOwner;
        public bool asPlayer;
        public bool excludeSender;
        public bool requireServer;
        public string methodName;
        public bool disposeAfterCalled;
        public float cooldown;
        public CompressionLevel compression;
        public bool asyncCompression;
        public bool displayClientWarnings;
        public MTUBehaviour mtuBehaviour;
        /// <summary>For a TargetRPC to one player.</summary>
        public PlayerID? targetPlayer;
        /// <summary>For a TargetRPC to several players.</summary>
        public IEnumerable<PlayerID> targetPlayerEnumerable;
        public IList<PlayerID> targetPlayerList;

        public static RPCSignature Make(RPCType type, Channel channel, bool runLocally, bool requireOwner,
            bool asPlayer, bool excludeSender, bool requireServer, string methodName, bool disposeAfterCalled,
            float cooldown, CompressionLevel compression, bool asyncCompression, bool displayClientWarnings,
            MTUBehaviour sBehaviour)
        {
            return new RPCSignature
            {
                type = type,
                channel = channel,
                runLocally = runLocally,
                requireOwner = requireOwner,
                asPlayer = asPlayer,
                excludeSender = excludeSender,
                requireServer = requireServer,
                methodName = methodName,
                disposeAfterCalled = disposeAfterCalled,
                cooldown = cooldown,
                compression = compression,
                asyncCompression = asyncCompression,
                displayClientWarnings = displayClientWarnings,
                mtuBehaviour = sBehaviour,
            };
        }

        public static RPCSignature MakeWithTarget(RPCType type, Channel channel, bool runLocally, bool requireOwner,
            bool asPlayer, bool excludeSender, bool requireServer, string methodName, bool disposeAfterCalled,
            float cooldown, CompressionLevel compression, bool asyncCompression, bool displayClientWarnings,
            MTUBehaviour sBehaviour, PlayerID? targetPlayer, IEnumerable<PlayerID> targetPlayerEnumerable,
            IList<PlayerID> targetPlayerList)
        {
            var signature = Make(type, channel, runLocally, requireOwner, asPlayer, excludeSender, requireServer,
                methodName, disposeAfterCalled, cooldown, compression, asyncCompression, displayClientWarnings, sBehaviour);
            signature.targetPlayer = targetPlayer;
            signature.targetPlayerEnumerable = targetPlayerEnumerable;
            signature.targetPlayerList = targetPlayerList;
            return signature;
        }

        public override string ToString() => $"{type} {methodName}";
    }

    /// <summary>
    /// What a received RPC knows about its call. <see cref="sender"/> is the player the call came
    /// from: the value stored in it when one was (by the stand-in's delivery), otherwise — as for the
    /// <c>RPCInfo info = default</c> parameter of an RPC method called directly — the current sender
    /// of <see cref="RPCContext"/>.
    /// </summary>
    public struct RPCInfo
    {
        private PlayerID _sender;
        private bool _hasSender;

        /// <summary>The signature the receiving method declares (set by the generated handlers).</summary>
        public RPCSignature compileTimeSignature;

        /// <summary>The manager that received the call (null for a direct call).</summary>
        public NetworkManager manager;

        /// <summary>True when the call was received by the server.</summary>
        public bool asServer;

        public PlayerID sender
        {
            get => _hasSender ? _sender : RPCContext.CurrentSender;
            set
            {
                _sender = value;
                _hasSender = true;
            }
        }

        public override string ToString() => $"RPCInfo(sender {sender}, {compileTimeSignature})";
    }

    /// <summary>The payload of an RPC: a copy of the bytes the sender wrote.</summary>
    public readonly struct ByteData
    {
        private readonly byte[] _data;

        public ByteData(byte[] data)
        {
            _data = data ?? Array.Empty<byte>();
        }

        internal int length => _data?.Length ?? 0;

        /// <summary>A packer over the bytes, positioned at their start for reading.</summary>
        public BitPacker packer => new BitPacker(new ReadOnlySpan<byte>(_data ?? Array.Empty<byte>()));
    }

    /// <summary>One RPC on the wire: which identity, which method, and its payload.</summary>
    public struct RPCPacket
    {
        public NetworkID? networkId;
        public SceneID sceneId;
        public int rpcId;
        public ByteData data;

        public override string ToString() => $"RPCPacket(identity {networkId}, scene {sceneId}, rpc {rpcId}, {data.length} bytes)";
    }

    /// <summary>The RPCs each networked type declares, by index; filled by the generated manifests at start-up.</summary>
    public static class Manifest
    {
        private static readonly Dictionary<(Type, int), RPCSignature> s_Rpcs = new Dictionary<(Type, int), RPCSignature>();

        public static void RegisterRPC(Type type, int id, RPCSignature signature)
        {
            if (type == null)
                return;
            lock (s_Rpcs)
                s_Rpcs[(type, id)] = signature;
        }

        /// <summary>The signature registered for the type (or a base type) and index.</summary>
        public static bool TryGetRPC(Type type, int id, out RPCSignature signature)
        {
            lock (s_Rpcs)
            {
                for (var t = type; t != null; t = t.BaseType)
                    if (s_Rpcs.TryGetValue((t, id), out signature))
                        return true;
            }
            signature = default;
            return false;
        }
    }

    /// <summary>
    /// The current sender: the player on whose behalf the running code acts, which is what
    /// <see cref="RPCInfo.sender"/> of a directly called RPC answers and what <c>isOwner</c> compares
    /// the owner with. By default it is the local client's player of <see cref="NetworkManager.main"/>
    /// (or <see cref="PlayerID.Server"/> on a server without a local client, and no player when no
    /// network runs). Tests and the host switch it for a block of code:
    /// <code>using (RPCContext.As(secondClient.localPlayer)) { hero.RequestReborn(); }</code>
    /// </summary>
    public static class RPCContext
    {
        private static readonly List<PlayerID> s_Stack = new List<PlayerID>();

        /// <summary>The player the running code acts for.</summary>
        public static PlayerID CurrentSender
        {
            get
            {
                if (s_Stack.Count > 0)
                    return s_Stack[s_Stack.Count - 1];
                return DefaultSender;
            }
        }

        /// <summary>The sender outside any scope: the main manager's local client player, else the server, else none.</summary>
        internal static PlayerID DefaultSender
        {
            get
            {
                var main = NetworkManager.main;
                if (main == null)
                    return default;
                if (main.isClient)
                    return main.localPlayer;
                return main.isServer ? PlayerID.Server : default;
            }
        }

        /// <summary>Makes <paramref name="player"/> the current sender until the returned scope is disposed (scopes nest).</summary>
        public static Scope As(PlayerID player)
        {
            s_Stack.Add(player);
            return new Scope(s_Stack.Count);
        }

        internal static void Reset() => s_Stack.Clear();

        /// <summary>Closes an <see cref="As"/> scope (and any scope opened inside it and left open).</summary>
        public readonly struct Scope : IDisposable
        {
            private readonly int _depth;

            internal Scope(int depth)
            {
                _depth = depth;
            }

            public void Dispose()
            {
                if (_depth <= 0 || s_Stack.Count < _depth)
                    return;
                s_Stack.RemoveRange(_depth - 1, s_Stack.Count - _depth + 1);
            }
        }
    }

    /// <summary>A networked object that wants a callback on every network tick (at the manager's tick rate).</summary>
    public interface ITick
    {
        void OnTick(float delta);
    }
}
