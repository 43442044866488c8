/*
 * Registers the two RPCs of CraftingManager.Rpc. Index 0 is a ServerRPC the client sends, and
 * index 1 is a TargetRPC sent back to one client. Both set disposeAfterCalled and use the reliable
 * ordered channel with no compression.
 */
using System.Runtime.CompilerServices;
using PurrNet.Logging;
using PurrNet.Packing;
using PurrNet.Transports;
using UnityEngine.Scripting;

namespace PurrNet.CodeGen.Manifest;

[GeneratedByIL]
[Preserve]
public static class Game_Craft_CraftingManager_Rpc_RPCManifest
{
    [RegisterPackers(-1)]
    public static void Register()
    {
        // RPCs registrations
        global::PurrNet.Manifest.RegisterRPC(typeof(Game.Craft.CraftingManager.Rpc), 0, RPCSignature.Make(global::PurrNet.RPCType.ServerRPC, Channel.ReliableOrdered, requireServer: false, requireOwner: false, asPlayer: false, excludeSender: false, runLocally: false, methodName: "RequestCraftServerRpc", disposeAfterCalled: true, cooldown: 5f, compression: global::PurrNet.CompressionLevel.None, asyncCompression: false, displayClientWarnings: false, sBehaviour: global::PurrNet.Transports.MTUBehaviour.Invalid));
        // TargetRPC entries set excludeSender, which every ServerRPC entry in these files leaves
        // off.
        global::PurrNet.Manifest.RegisterRPC(typeof(Game.Craft.CraftingManager.Rpc), 1, RPCSignature.Make(global::PurrNet.RPCType.TargetRPC, Channel.ReliableOrdered, requireServer: false, requireOwner: false, asPlayer: false, excludeSender: true, runLocally: false, methodName: "ReturnCraftResultTargetRpc", disposeAfterCalled: true, cooldown: 5f, compression: global::PurrNet.CompressionLevel.None, asyncCompression: false, displayClientWarnings: false, sBehaviour: global::PurrNet.Transports.MTUBehaviour.Invalid));
    }
}
