/*
 * Registers TextDamageSpawner's two RPCs with PurrNet's manifest, both on the reliable ordered
 * channel. SpawnDamageServerRpc is a ServerRPC at index 0, and RpcSpawnDamage is an ObserversRPC
 * at index 1.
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
    public static class Server_TextDamageSpawner_RPCManifest
    {
        [RegisterPackers(-1)]
        public static void Register()
        {
            // The server entry sets only its second flag to true, and the observer entry below
            // sets only its fourth.
            global::PurrNet.Manifest.RegisterRPC(typeof(TextDamageSpawner), 0, RPCSignature.Make(RPCType.ServerRPC, Channel.ReliableOrdered, false, true, false, false, false, "SpawnDamageServerRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            global::PurrNet.Manifest.RegisterRPC(typeof(TextDamageSpawner), 1, RPCSignature.Make(RPCType.ObserversRPC, Channel.ReliableOrdered, false, false, false, true, false, "RpcSpawnDamage", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
        }
    }
}
