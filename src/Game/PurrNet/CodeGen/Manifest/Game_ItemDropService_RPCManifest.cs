/*
 * Registers five ItemDropService RPCs with PurrNet's manifest. A single ServerRPC at index 0
 * carries drop requests. TargetRPC entries 1 to 4 send one client updates to its inventory, a drop
 * rejection, its death-bag drop and its equipment. All use the reliable ordered channel, 5f, no
 * compression and RequireSingle.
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
    /// <summary>
    /// Preserve keeps Unity's code stripping from removing this class, which nothing in the file
    /// names.
    /// </summary>
    [GeneratedByIL]
    [Preserve]
    public static class Game_ItemDropService_RPCManifest
    {
        [RegisterPackers(-1)]
        public static void Register()
        {
            global::PurrNet.Manifest.RegisterRPC(typeof(ItemDropService), 0, RPCSignature.Make(RPCType.ServerRPC, Channel.ReliableOrdered, false, true, false, false, false, "RequestDropServerRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            // Each TargetRPC entry sets only its fourth flag to true, where the request at 0 sets
            // only its second.
            global::PurrNet.Manifest.RegisterRPC(typeof(ItemDropService), 1, RPCSignature.Make(RPCType.TargetRPC, Channel.ReliableOrdered, false, false, false, true, false, "UpdateOwnerInventoryTargetRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            global::PurrNet.Manifest.RegisterRPC(typeof(ItemDropService), 2, RPCSignature.Make(RPCType.TargetRPC, Channel.ReliableOrdered, false, false, false, true, false, "NotifyDropRejectedTargetRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            global::PurrNet.Manifest.RegisterRPC(typeof(ItemDropService), 3, RPCSignature.Make(RPCType.TargetRPC, Channel.ReliableOrdered, false, false, false, true, false, "UpdateOwnerDeathBagDropTargetRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            global::PurrNet.Manifest.RegisterRPC(typeof(ItemDropService), 4, RPCSignature.Make(RPCType.TargetRPC, Channel.ReliableOrdered, false, false, false, true, false, "UpdateOwnerEquipmentTargetRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
        }
    }
}
