/*
 * Registers the request and reply pair of QuestInventoryService.Rpc. Index 0 is a ServerRPC from
 * the client, and index 1 is a TargetRPC to a single client. Both use the reliable ordered channel
 * and have disposeAfterCalled set.
 */
using System.Runtime.CompilerServices;
using PurrNet.Logging;
using PurrNet.Packing;
using PurrNet.Transports;
using UnityEngine.Scripting;

namespace PurrNet.CodeGen.Manifest;

[GeneratedByIL]
[Preserve]
public static class Game_Quest_QuestInventoryService_Rpc_RPCManifest
{
    [RegisterPackers(-1)]
    public static void Register()
    {
        // RPCs registrations
        global::PurrNet.Manifest.RegisterRPC(typeof(Game.Quest.QuestInventoryService.Rpc), 0, RPCSignature.Make(global::PurrNet.RPCType.ServerRPC, Channel.ReliableOrdered, requireServer: false, requireOwner: false, asPlayer: false, excludeSender: false, runLocally: false, methodName: "RequestConsumeQuestItemsServerRpc", disposeAfterCalled: true, cooldown: 5f, compression: global::PurrNet.CompressionLevel.None, asyncCompression: false, displayClientWarnings: false, sBehaviour: global::PurrNet.Transports.MTUBehaviour.Invalid));
        // Both entries leave requireServer and requireOwner false, unlike the owner-only
        // ServerRPCs of ItemObj and ItemPickupService.
        global::PurrNet.Manifest.RegisterRPC(typeof(Game.Quest.QuestInventoryService.Rpc), 1, RPCSignature.Make(global::PurrNet.RPCType.TargetRPC, Channel.ReliableOrdered, requireServer: false, requireOwner: false, asPlayer: false, excludeSender: true, runLocally: false, methodName: "ReturnQuestInventorySnapshotTargetRpc", disposeAfterCalled: true, cooldown: 5f, compression: global::PurrNet.CompressionLevel.None, asyncCompression: false, displayClientWarnings: false, sBehaviour: global::PurrNet.Transports.MTUBehaviour.Invalid));
    }
}
