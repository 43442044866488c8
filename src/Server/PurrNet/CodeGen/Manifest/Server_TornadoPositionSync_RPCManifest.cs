/*
 * Registers TornadoPositionSync's single RPC, SyncPositionsObserversRpc, as an ObserversRPC under
 * index 0.
 */
using Server.PurrNet.CodeGen.Manifest;
using System.Buffers;
using PurrNet;
using PurrNet.Packing;
using PurrNet.Codegen;
using PurrNet.Pooling;
using PurrNet.Transports;
using PurrNet.Authentication;
using PurrNet.Logging;
using PurrNet.Modules;
using UnityEngine;
using UnityEngine.Scripting;

namespace Server.PurrNet.CodeGen.Manifest
{
    [GeneratedByIL]
    [Preserve]
    public static class Server_TornadoPositionSync_RPCManifest
    {
        [RegisterPackers(-1)]
        public static void Register()
        {
            // It is the only entry across these manifests on Channel.UnreliableSequenced rather
            // than ReliableOrdered, so position updates may be lost and are not resent.
            global::PurrNet.Manifest.RegisterRPC(typeof(TornadoPositionSync), 0, RPCSignature.Make(RPCType.ObserversRPC, Channel.UnreliableSequenced, false, false, false, true, false, "SyncPositionsObserversRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
        }
    }
}
