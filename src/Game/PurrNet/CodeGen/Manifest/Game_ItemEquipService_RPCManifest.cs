/*
 * Registers ItemEquipService's three RPCs with PurrNet's manifest, all on the reliable ordered
 * channel. RequestEquipmentCommandServerRpc is a ServerRPC at index 0. The TargetRPC entries at 1
 * and 2 return a snapshot or a rejection of an equipment command to one client.
 */
using Game.PurrNet.CodeGen.Manifest;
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

namespace Game.PurrNet.CodeGen.Manifest
{
    [GeneratedByIL]
    [Preserve]
    public static class Game_ItemEquipService_RPCManifest
    {
        [RegisterPackers(-1)]
        public static void Register()
        {
            // The request sets only the second of the five flags after the channel to true, and
            // both replies set only the fourth.
            global::PurrNet.Manifest.RegisterRPC(typeof(ItemEquipService), 0, RPCSignature.Make(RPCType.ServerRPC, Channel.ReliableOrdered, false, true, false, false, false, "RequestEquipmentCommandServerRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            global::PurrNet.Manifest.RegisterRPC(typeof(ItemEquipService), 1, RPCSignature.Make(RPCType.TargetRPC, Channel.ReliableOrdered, false, false, false, true, false, "EquipmentCommandSnapshotTargetRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            global::PurrNet.Manifest.RegisterRPC(typeof(ItemEquipService), 2, RPCSignature.Make(RPCType.TargetRPC, Channel.ReliableOrdered, false, false, false, true, false, "EquipmentCommandRejectedTargetRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
        }
    }
}
