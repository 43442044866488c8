/*
 * Registers the eleven RPCs of PlayerTradeService.Rpc. Indices 0 to 4 are ServerRPCs, and 5 to 9
 * are TargetRPCs sent to one client. Index 10 is another ServerRPC, RequestTradeBatchServerRpc,
 * registered after the TargetRPCs. Each entry sets disposeAfterCalled and uses the reliable
 * ordered channel, no compression and a cooldown of 5. Ids follow the index literals, not the
 * grouping, so the batch request holds id 10 even though its kind matches 0 to 4.
 */
using System.Runtime.CompilerServices;
using PurrNet.Logging;
using PurrNet.Packing;
using PurrNet.Transports;
using UnityEngine.Scripting;

namespace PurrNet.CodeGen.Manifest;

[GeneratedByIL]
[Preserve]
public static class Server_Trade_PlayerTradeService_Rpc_RPCManifest
{
    /// <summary>
    /// Register keeps no state of its own. Each call binds one method name to one index for this
    /// type, and no index repeats.
    /// </summary>
    [RegisterPackers(-1)]
    public static void Register()
    {
        // RPCs registrations
        global::PurrNet.Manifest.RegisterRPC(typeof(Server.Trade.PlayerTradeService.Rpc), 0, RPCSignature.Make(global::PurrNet.RPCType.ServerRPC, Channel.ReliableOrdered, requireServer: false, requireOwner: false, asPlayer: false, excludeSender: false, runLocally: false, methodName: "RequestOpenStoreServerRpc", disposeAfterCalled: true, cooldown: 5f, compression: global::PurrNet.CompressionLevel.None, asyncCompression: false, displayClientWarnings: false, sBehaviour: global::PurrNet.Transports.MTUBehaviour.Invalid));
        // Open, close and edit, at 0 to 2, share one set of flags, and none of them requires
        // ownership or the server.
        global::PurrNet.Manifest.RegisterRPC(typeof(Server.Trade.PlayerTradeService.Rpc), 1, RPCSignature.Make(global::PurrNet.RPCType.ServerRPC, Channel.ReliableOrdered, requireServer: false, requireOwner: false, asPlayer: false, excludeSender: false, runLocally: false, methodName: "RequestCloseStoreServerRpc", disposeAfterCalled: true, cooldown: 5f, compression: global::PurrNet.CompressionLevel.None, asyncCompression: false, displayClientWarnings: false, sBehaviour: global::PurrNet.Transports.MTUBehaviour.Invalid));
        global::PurrNet.Manifest.RegisterRPC(typeof(Server.Trade.PlayerTradeService.Rpc), 2, RPCSignature.Make(global::PurrNet.RPCType.ServerRPC, Channel.ReliableOrdered, requireServer: false, requireOwner: false, asPlayer: false, excludeSender: false, runLocally: false, methodName: "RequestEditStoreServerRpc", disposeAfterCalled: true, cooldown: 5f, compression: global::PurrNet.CompressionLevel.None, asyncCompression: false, displayClientWarnings: false, sBehaviour: global::PurrNet.Transports.MTUBehaviour.Invalid));
        // RequestListingByHeroServerRpc carries the same flags as the store requests, and
        // ListingTargetRpc sits at index 5.
        global::PurrNet.Manifest.RegisterRPC(typeof(Server.Trade.PlayerTradeService.Rpc), 3, RPCSignature.Make(global::PurrNet.RPCType.ServerRPC, Channel.ReliableOrdered, requireServer: false, requireOwner: false, asPlayer: false, excludeSender: false, runLocally: false, methodName: "RequestListingByHeroServerRpc", disposeAfterCalled: true, cooldown: 5f, compression: global::PurrNet.CompressionLevel.None, asyncCompression: false, displayClientWarnings: false, sBehaviour: global::PurrNet.Transports.MTUBehaviour.Invalid));
        // RequestTradeServerRpc at index 4 ends the first run of ServerRPCs, and
        // RequestTradeBatchServerRpc is registered separately at 10.
        global::PurrNet.Manifest.RegisterRPC(typeof(Server.Trade.PlayerTradeService.Rpc), 4, RPCSignature.Make(global::PurrNet.RPCType.ServerRPC, Channel.ReliableOrdered, requireServer: false, requireOwner: false, asPlayer: false, excludeSender: false, runLocally: false, methodName: "RequestTradeServerRpc", disposeAfterCalled: true, cooldown: 5f, compression: global::PurrNet.CompressionLevel.None, asyncCompression: false, displayClientWarnings: false, sBehaviour: global::PurrNet.Transports.MTUBehaviour.Invalid));
        // This is the first TargetRPC. These entries set excludeSender and are sent to one client
        // instead of to the server.
        global::PurrNet.Manifest.RegisterRPC(typeof(Server.Trade.PlayerTradeService.Rpc), 5, RPCSignature.Make(global::PurrNet.RPCType.TargetRPC, Channel.ReliableOrdered, requireServer: false, requireOwner: false, asPlayer: false, excludeSender: true, runLocally: false, methodName: "ListingTargetRpc", disposeAfterCalled: true, cooldown: 5f, compression: global::PurrNet.CompressionLevel.None, asyncCompression: false, displayClientWarnings: false, sBehaviour: global::PurrNet.Transports.MTUBehaviour.Invalid));
        global::PurrNet.Manifest.RegisterRPC(typeof(Server.Trade.PlayerTradeService.Rpc), 6, RPCSignature.Make(global::PurrNet.RPCType.TargetRPC, Channel.ReliableOrdered, requireServer: false, requireOwner: false, asPlayer: false, excludeSender: true, runLocally: false, methodName: "RejectTargetRpc", disposeAfterCalled: true, cooldown: 5f, compression: global::PurrNet.CompressionLevel.None, asyncCompression: false, displayClientWarnings: false, sBehaviour: global::PurrNet.Transports.MTUBehaviour.Invalid));
        global::PurrNet.Manifest.RegisterRPC(typeof(Server.Trade.PlayerTradeService.Rpc), 7, RPCSignature.Make(global::PurrNet.RPCType.TargetRPC, Channel.ReliableOrdered, requireServer: false, requireOwner: false, asPlayer: false, excludeSender: true, runLocally: false, methodName: "StoreStateTargetRpc", disposeAfterCalled: true, cooldown: 5f, compression: global::PurrNet.CompressionLevel.None, asyncCompression: false, displayClientWarnings: false, sBehaviour: global::PurrNet.Transports.MTUBehaviour.Invalid));
        // InventorySnapshotTargetRpc at index 8 has the same flags as StoreStateTargetRpc at 7 and
        // every other TargetRPC here.
        global::PurrNet.Manifest.RegisterRPC(typeof(Server.Trade.PlayerTradeService.Rpc), 8, RPCSignature.Make(global::PurrNet.RPCType.TargetRPC, Channel.ReliableOrdered, requireServer: false, requireOwner: false, asPlayer: false, excludeSender: true, runLocally: false, methodName: "InventorySnapshotTargetRpc", disposeAfterCalled: true, cooldown: 5f, compression: global::PurrNet.CompressionLevel.None, asyncCompression: false, displayClientWarnings: false, sBehaviour: global::PurrNet.Transports.MTUBehaviour.Invalid));
        // TradeCompletedTargetRpc at index 9 ends the run of TargetRPCs.
        global::PurrNet.Manifest.RegisterRPC(typeof(Server.Trade.PlayerTradeService.Rpc), 9, RPCSignature.Make(global::PurrNet.RPCType.TargetRPC, Channel.ReliableOrdered, requireServer: false, requireOwner: false, asPlayer: false, excludeSender: true, runLocally: false, methodName: "TradeCompletedTargetRpc", disposeAfterCalled: true, cooldown: 5f, compression: global::PurrNet.CompressionLevel.None, asyncCompression: false, displayClientWarnings: false, sBehaviour: global::PurrNet.Transports.MTUBehaviour.Invalid));
        // Index 10 breaks the grouping because it is a ServerRPC like 0 to 4. Moving it up beside
        // them and renumbering would shift the ids of every TargetRPC from 5 to 9.
        global::PurrNet.Manifest.RegisterRPC(typeof(Server.Trade.PlayerTradeService.Rpc), 10, RPCSignature.Make(global::PurrNet.RPCType.ServerRPC, Channel.ReliableOrdered, requireServer: false, requireOwner: false, asPlayer: false, excludeSender: false, runLocally: false, methodName: "RequestTradeBatchServerRpc", disposeAfterCalled: true, cooldown: 5f, compression: global::PurrNet.CompressionLevel.None, asyncCompression: false, displayClientWarnings: false, sBehaviour: global::PurrNet.Transports.MTUBehaviour.Invalid));
    }
}
