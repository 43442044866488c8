/*
 * Registers eight GameManager RPCs with PurrNet's manifest, pairing each name with an index and a
 * signature from RPCSignature.Make. ServerRPC entries 0 to 5 let a client ask the server to buy,
 * sell or use an item, move items into or out of a warehouse, or set a warehouse stack amount.
 * TargetRPC entries 6 and 7 answer one client with an inventory snapshot or a rejection. All eight
 * use the reliable ordered channel, 5f, no compression and RequireSingle.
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
    /// Preserve stops Unity's code stripping from removing this class, even though nothing in the
    /// file refers to it by name.
    /// </summary>
    [GeneratedByIL]
    [Preserve]
    public static class Game_GameManager_RPCManifest
    {
        [RegisterPackers(-1)]
        public static void Register()
        {
            // Each ServerRPC entry sets only the second of the five flags after the channel to
            // true. The TargetRPC entries at 6 and 7 set only the fourth.
            global::PurrNet.Manifest.RegisterRPC(typeof(GameManager), 0, RPCSignature.Make(RPCType.ServerRPC, Channel.ReliableOrdered, false, true, false, false, false, "RequestBuyItemServerRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            global::PurrNet.Manifest.RegisterRPC(typeof(GameManager), 1, RPCSignature.Make(RPCType.ServerRPC, Channel.ReliableOrdered, false, true, false, false, false, "RequestSellItemServerRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            global::PurrNet.Manifest.RegisterRPC(typeof(GameManager), 2, RPCSignature.Make(RPCType.ServerRPC, Channel.ReliableOrdered, false, true, false, false, false, "RequestUseItemServerRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            global::PurrNet.Manifest.RegisterRPC(typeof(GameManager), 3, RPCSignature.Make(RPCType.ServerRPC, Channel.ReliableOrdered, false, true, false, false, false, "RequestMoveToWarehouseServerRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            global::PurrNet.Manifest.RegisterRPC(typeof(GameManager), 4, RPCSignature.Make(RPCType.ServerRPC, Channel.ReliableOrdered, false, true, false, false, false, "RequestTakeFromWarehouseServerRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            global::PurrNet.Manifest.RegisterRPC(typeof(GameManager), 5, RPCSignature.Make(RPCType.ServerRPC, Channel.ReliableOrdered, false, true, false, false, false, "RequestSetWarehouseStackAmountServerRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            // The index is the key paired with each name, so reordering or renumbering these lines
            // changes which name each index is registered under.
            global::PurrNet.Manifest.RegisterRPC(typeof(GameManager), 6, RPCSignature.Make(RPCType.TargetRPC, Channel.ReliableOrdered, false, false, false, true, false, "InventorySnapshotTargetRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            global::PurrNet.Manifest.RegisterRPC(typeof(GameManager), 7, RPCSignature.Make(RPCType.TargetRPC, Channel.ReliableOrdered, false, false, false, true, false, "InventoryRejectedTargetRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
        }
    }
}
