// Stand-in for PurrNet's RPCModule helpers that weaver-generated RPC bodies call (streams, raw
// packets, pre/post processing) and for its delivery: in one process a sent RPC is handed straight
// to the same object's generated handler (OnReceivedRpc).
using PurrNet.Packing;
using UnityEngine;

namespace PurrNet.Modules
{
    public static class RPCModule
    {
        /// <summary>A pooled stream to write an RPC's arguments into.</summary>
        public static BitPacker AllocStream(bool reading) => BitPackerPool.Get(reading);

        public static void FreeStream(BitPacker stream) => BitPackerPool.Free(stream);

        /// <summary>A packet for the RPC <paramref name="rpcId"/> of the identity; its data is filled by <see cref="PreProcessRpc"/>.</summary>
        public static RPCPacket BuildRawRPC(NetworkID? networkId, SceneID sceneId, int rpcId, BitPacker stream)
        {
            return new RPCPacket
            {
                networkId = networkId,
                sceneId = sceneId,
                rpcId = rpcId,
                data = new ByteData(stream?.ToArray()),
            };
        }

        /// <summary>After the arguments are written: the packet takes a copy of the stream (no compression in memory).</summary>
        public static void PreProcessRpc(RPCSignature signature, ref BitPacker stream, ref ByteData data)
        {
            data = new ByteData(stream?.ToArray());
        }

        /// <summary>Before the arguments are read: nothing to undo in memory.</summary>
        public static void PostProcessRpc(RPCInfo info, ref ByteData data)
        {
        }

        /// <summary>
        /// Hands a sent RPC to the receiving side, which in one process is the same object: a
        /// server RPC is received as the server (sender: the current sender); an observers RPC once
        /// for the clients, when any client sees the object; a target RPC once, as its target.
        /// Nothing is delivered when the signature runs the body locally, since the caller does.
        /// </summary>
        internal static void Deliver(NetworkIdentity identity, RPCPacket packet, RPCSignature signature)
        {
            if (identity == null || signature.runLocally)
                return;
            var manager = identity.networkManager;
            var info = new RPCInfo { manager = manager, compileTimeSignature = signature };
            switch (signature.type)
            {
                case RPCType.ServerRPC:
                    info.sender = RPCContext.CurrentSender;
                    info.asServer = true;
                    identity.OnReceivedRpc(packet.rpcId, packet, info, true);
                    break;
                case RPCType.ObserversRPC:
                    if (identity._observers.Count == 0 && (manager == null || !manager.isClient))
                        return;
                    info.sender = PlayerID.Server;
                    identity.OnReceivedRpc(packet.rpcId, packet, info, false);
                    break;
                case RPCType.TargetRPC:
                    if (!signature.targetPlayer.HasValue)
                    {
                        Debug.LogWarning($"[PurrNet] {signature.methodName}: a target RPC without a target; not delivered.", identity);
                        return;
                    }
                    info.sender = PlayerID.Server;
                    using (RPCContext.As(signature.targetPlayer.Value))
                        identity.OnReceivedRpc(packet.rpcId, packet, info, false);
                    break;
            }
        }
    }
}
