/*
 * Registers the fifteen RPCs of PartyService.Rpc. Indices 0 to 7 are ServerRPCs that clients send,
 * and indices 8 to 14 are TargetRPCs the server sends to one client. Each entry sets
 * disposeAfterCalled, keeps a cooldown of 5 with no compression and passes MTUBehaviour.Invalid.
 * Only index 12 uses a different channel, UnreliableSequenced, where the rest use ReliableOrdered.
 * An RPC is addressed by the pair of this type and its index literal, so inserting an entry
 * mid-list and renumbering would change the id of every later method.
 */
using System.Runtime.CompilerServices;
using PurrNet.Logging;
using PurrNet.Packing;
using PurrNet.Transports;
using UnityEngine.Scripting;

namespace PurrNet.CodeGen.Manifest;

[GeneratedByIL]
[Preserve]
public static class Server_Party_PartyService_Rpc_RPCManifest
{
    /// <summary>
    /// Register keeps no state and only makes these calls, each adding one signature to
    /// PurrNet.Manifest. The index literals, not the order of the calls, decide each id.
    /// </summary>
    [RegisterPackers(-1)]
    public static void Register()
    {
        // RPCs registrations
        global::PurrNet.Manifest.RegisterRPC(typeof(Server.Party.PartyService.Rpc), 0, RPCSignature.Make(global::PurrNet.RPCType.ServerRPC, Channel.ReliableOrdered, requireServer: false, requireOwner: false, asPlayer: false, excludeSender: false, runLocally: false, methodName: "UpdateAssistTargetServerRpc", disposeAfterCalled: true, cooldown: 5f, compression: global::PurrNet.CompressionLevel.None, asyncCompression: false, displayClientWarnings: false, sBehaviour: global::PurrNet.Transports.MTUBehaviour.Invalid));
        // Every ServerRPC in this type sets requireOwner, requireServer and excludeSender to
        // false. This is unlike the owner-only ServerRPCs of ItemObj and ItemPickupService.
        global::PurrNet.Manifest.RegisterRPC(typeof(Server.Party.PartyService.Rpc), 1, RPCSignature.Make(global::PurrNet.RPCType.ServerRPC, Channel.ReliableOrdered, requireServer: false, requireOwner: false, asPlayer: false, excludeSender: false, runLocally: false, methodName: "RequestAssistServerRpc", disposeAfterCalled: true, cooldown: 5f, compression: global::PurrNet.CompressionLevel.None, asyncCompression: false, displayClientWarnings: false, sBehaviour: global::PurrNet.Transports.MTUBehaviour.Invalid));
        global::PurrNet.Manifest.RegisterRPC(typeof(Server.Party.PartyService.Rpc), 2, RPCSignature.Make(global::PurrNet.RPCType.ServerRPC, Channel.ReliableOrdered, requireServer: false, requireOwner: false, asPlayer: false, excludeSender: false, runLocally: false, methodName: "RequestInviteServerRpc", disposeAfterCalled: true, cooldown: 5f, compression: global::PurrNet.CompressionLevel.None, asyncCompression: false, displayClientWarnings: false, sBehaviour: global::PurrNet.Transports.MTUBehaviour.Invalid));
        global::PurrNet.Manifest.RegisterRPC(typeof(Server.Party.PartyService.Rpc), 3, RPCSignature.Make(global::PurrNet.RPCType.ServerRPC, Channel.ReliableOrdered, requireServer: false, requireOwner: false, asPlayer: false, excludeSender: false, runLocally: false, methodName: "RequestAcceptServerRpc", disposeAfterCalled: true, cooldown: 5f, compression: global::PurrNet.CompressionLevel.None, asyncCompression: false, displayClientWarnings: false, sBehaviour: global::PurrNet.Transports.MTUBehaviour.Invalid));
        // Accept at 3 and decline at 4 have identical flags, so only the index and the method name
        // tell them apart.
        global::PurrNet.Manifest.RegisterRPC(typeof(Server.Party.PartyService.Rpc), 4, RPCSignature.Make(global::PurrNet.RPCType.ServerRPC, Channel.ReliableOrdered, requireServer: false, requireOwner: false, asPlayer: false, excludeSender: false, runLocally: false, methodName: "RequestDeclineServerRpc", disposeAfterCalled: true, cooldown: 5f, compression: global::PurrNet.CompressionLevel.None, asyncCompression: false, displayClientWarnings: false, sBehaviour: global::PurrNet.Transports.MTUBehaviour.Invalid));
        global::PurrNet.Manifest.RegisterRPC(typeof(Server.Party.PartyService.Rpc), 5, RPCSignature.Make(global::PurrNet.RPCType.ServerRPC, Channel.ReliableOrdered, requireServer: false, requireOwner: false, asPlayer: false, excludeSender: false, runLocally: false, methodName: "RequestLeaveServerRpc", disposeAfterCalled: true, cooldown: 5f, compression: global::PurrNet.CompressionLevel.None, asyncCompression: false, displayClientWarnings: false, sBehaviour: global::PurrNet.Transports.MTUBehaviour.Invalid));
        global::PurrNet.Manifest.RegisterRPC(typeof(Server.Party.PartyService.Rpc), 6, RPCSignature.Make(global::PurrNet.RPCType.ServerRPC, Channel.ReliableOrdered, requireServer: false, requireOwner: false, asPlayer: false, excludeSender: false, runLocally: false, methodName: "RequestKickServerRpc", disposeAfterCalled: true, cooldown: 5f, compression: global::PurrNet.CompressionLevel.None, asyncCompression: false, displayClientWarnings: false, sBehaviour: global::PurrNet.Transports.MTUBehaviour.Invalid));
        // Index 7 is the last ServerRPC; from index 8 on, every entry is a TargetRPC.
        global::PurrNet.Manifest.RegisterRPC(typeof(Server.Party.PartyService.Rpc), 7, RPCSignature.Make(global::PurrNet.RPCType.ServerRPC, Channel.ReliableOrdered, requireServer: false, requireOwner: false, asPlayer: false, excludeSender: false, runLocally: false, methodName: "RequestTransferLeaderServerRpc", disposeAfterCalled: true, cooldown: 5f, compression: global::PurrNet.CompressionLevel.None, asyncCompression: false, displayClientWarnings: false, sBehaviour: global::PurrNet.Transports.MTUBehaviour.Invalid));
        // TargetRPCs here set excludeSender and go to a single client rather than to all
        // observers.
        global::PurrNet.Manifest.RegisterRPC(typeof(Server.Party.PartyService.Rpc), 8, RPCSignature.Make(global::PurrNet.RPCType.TargetRPC, Channel.ReliableOrdered, requireServer: false, requireOwner: false, asPlayer: false, excludeSender: true, runLocally: false, methodName: "ReceiveInvitationTargetRpc", disposeAfterCalled: true, cooldown: 5f, compression: global::PurrNet.CompressionLevel.None, asyncCompression: false, displayClientWarnings: false, sBehaviour: global::PurrNet.Transports.MTUBehaviour.Invalid));
        global::PurrNet.Manifest.RegisterRPC(typeof(Server.Party.PartyService.Rpc), 9, RPCSignature.Make(global::PurrNet.RPCType.TargetRPC, Channel.ReliableOrdered, requireServer: false, requireOwner: false, asPlayer: false, excludeSender: true, runLocally: false, methodName: "ResolveAssistTargetRpc", disposeAfterCalled: true, cooldown: 5f, compression: global::PurrNet.CompressionLevel.None, asyncCompression: false, displayClientWarnings: false, sBehaviour: global::PurrNet.Transports.MTUBehaviour.Invalid));
        global::PurrNet.Manifest.RegisterRPC(typeof(Server.Party.PartyService.Rpc), 10, RPCSignature.Make(global::PurrNet.RPCType.TargetRPC, Channel.ReliableOrdered, requireServer: false, requireOwner: false, asPlayer: false, excludeSender: true, runLocally: false, methodName: "ApplyPartySnapshotTargetRpc", disposeAfterCalled: true, cooldown: 5f, compression: global::PurrNet.CompressionLevel.None, asyncCompression: false, displayClientWarnings: false, sBehaviour: global::PurrNet.Transports.MTUBehaviour.Invalid));
        // ApplyPartyVitalsSnapshotTargetRpc stays on ReliableOrdered. UpdatePartyVitalsTargetRpc,
        // at index 12 just below, is the only entry in these files on another channel.
        global::PurrNet.Manifest.RegisterRPC(typeof(Server.Party.PartyService.Rpc), 11, RPCSignature.Make(global::PurrNet.RPCType.TargetRPC, Channel.ReliableOrdered, requireServer: false, requireOwner: false, asPlayer: false, excludeSender: true, runLocally: false, methodName: "ApplyPartyVitalsSnapshotTargetRpc", disposeAfterCalled: true, cooldown: 5f, compression: global::PurrNet.CompressionLevel.None, asyncCompression: false, displayClientWarnings: false, sBehaviour: global::PurrNet.Transports.MTUBehaviour.Invalid));
        // An unreliable sequenced channel does not resend a lost call and drops a call that
        // arrives after a newer one. A client can therefore miss a given call and only catch up
        // with a later one.
        global::PurrNet.Manifest.RegisterRPC(typeof(Server.Party.PartyService.Rpc), 12, RPCSignature.Make(global::PurrNet.RPCType.TargetRPC, Channel.UnreliableSequenced, requireServer: false, requireOwner: false, asPlayer: false, excludeSender: true, runLocally: false, methodName: "UpdatePartyVitalsTargetRpc", disposeAfterCalled: true, cooldown: 5f, compression: global::PurrNet.CompressionLevel.None, asyncCompression: false, displayClientWarnings: false, sBehaviour: global::PurrNet.Transports.MTUBehaviour.Invalid));
        global::PurrNet.Manifest.RegisterRPC(typeof(Server.Party.PartyService.Rpc), 13, RPCSignature.Make(global::PurrNet.RPCType.TargetRPC, Channel.ReliableOrdered, requireServer: false, requireOwner: false, asPlayer: false, excludeSender: true, runLocally: false, methodName: "ClearPartyTargetRpc", disposeAfterCalled: true, cooldown: 5f, compression: global::PurrNet.CompressionLevel.None, asyncCompression: false, displayClientWarnings: false, sBehaviour: global::PurrNet.Transports.MTUBehaviour.Invalid));
        // Like every TargetRPC here, the rejection entry leaves runLocally and asPlayer false.
        global::PurrNet.Manifest.RegisterRPC(typeof(Server.Party.PartyService.Rpc), 14, RPCSignature.Make(global::PurrNet.RPCType.TargetRPC, Channel.ReliableOrdered, requireServer: false, requireOwner: false, asPlayer: false, excludeSender: true, runLocally: false, methodName: "RejectPartyCommandTargetRpc", disposeAfterCalled: true, cooldown: 5f, compression: global::PurrNet.CompressionLevel.None, asyncCompression: false, displayClientWarnings: false, sBehaviour: global::PurrNet.Transports.MTUBehaviour.Invalid));
    }
}
