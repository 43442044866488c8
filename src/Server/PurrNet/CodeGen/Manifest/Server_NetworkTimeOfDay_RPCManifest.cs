/*
 * Registers NetworkTimeOfDay's single RPC, SyncTimeObserversRpc, as an ObserversRPC under index 0
 * on the reliable ordered channel.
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
    public static class Server_NetworkTimeOfDay_RPCManifest
    {
        [RegisterPackers(-1)]
        public static void Register()
        {
            // Its flags, false, false, true, true, false, match those of HeroIdentity's
            // RpcSyncVitals.
            global::PurrNet.Manifest.RegisterRPC(typeof(NetworkTimeOfDay), 0, RPCSignature.Make(RPCType.ObserversRPC, Channel.ReliableOrdered, false, false, true, true, false, "SyncTimeObserversRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
        }
    }
}
