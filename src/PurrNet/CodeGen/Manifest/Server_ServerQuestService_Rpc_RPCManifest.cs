/*
 * Registers the eight RPCs of ServerQuestService.Rpc. Indices 0 to 6 are ServerRPCs that clients
 * send, and index 7, ReturnQuestCommandResultTargetRpc, is the only TargetRPC and is sent to one
 * client. Every entry sets disposeAfterCalled and uses the reliable ordered channel, no
 * compression and a cooldown of 5. Each signature is keyed by this type plus its index literal, so
 * inserting an entry in the middle and renumbering would shift the id of every later method.
 */
using System.Runtime.CompilerServices;
using PurrNet.Logging;
using PurrNet.Packing;
using PurrNet.Transports;
using UnityEngine.Scripting;

namespace PurrNet.CodeGen.Manifest;

[GeneratedByIL]
[Preserve]
public static class Server_ServerQuestService_Rpc_RPCManifest
{
    /// <summary>
    /// RegisterPackers(-1) marks this Register for the library's registration pass, like the other
    /// manifests.
    /// </summary>
    [RegisterPackers(-1)]
    public static void Register()
    {
        // RPCs registrations
        global::PurrNet.Manifest.RegisterRPC(typeof(Server.ServerQuestService.Rpc), 0, RPCSignature.Make(global::PurrNet.RPCType.ServerRPC, Channel.ReliableOrdered, requireServer: false, requireOwner: false, asPlayer: false, excludeSender: false, runLocally: false, methodName: "RequestStartQuestServerRpc", disposeAfterCalled: true, cooldown: 5f, compression: global::PurrNet.CompressionLevel.None, asyncCompression: false, displayClientWarnings: false, sBehaviour: global::PurrNet.Transports.MTUBehaviour.Invalid));
        // Start and cancel sit at 0 and 1. Every ServerRPC in this type carries the same flags, so
        // only the method name and index tell them apart.
        global::PurrNet.Manifest.RegisterRPC(typeof(Server.ServerQuestService.Rpc), 1, RPCSignature.Make(global::PurrNet.RPCType.ServerRPC, Channel.ReliableOrdered, requireServer: false, requireOwner: false, asPlayer: false, excludeSender: false, runLocally: false, methodName: "RequestCancelQuestServerRpc", disposeAfterCalled: true, cooldown: 5f, compression: global::PurrNet.CompressionLevel.None, asyncCompression: false, displayClientWarnings: false, sBehaviour: global::PurrNet.Transports.MTUBehaviour.Invalid));
        // RequestRegisterKillServerRpc and RequestRegisterCollectItemServerRpc at index 3 both
        // leave requireServer and requireOwner false. Their signatures therefore place no owner or
        // server condition on the sender.
        global::PurrNet.Manifest.RegisterRPC(typeof(Server.ServerQuestService.Rpc), 2, RPCSignature.Make(global::PurrNet.RPCType.ServerRPC, Channel.ReliableOrdered, requireServer: false, requireOwner: false, asPlayer: false, excludeSender: false, runLocally: false, methodName: "RequestRegisterKillServerRpc", disposeAfterCalled: true, cooldown: 5f, compression: global::PurrNet.CompressionLevel.None, asyncCompression: false, displayClientWarnings: false, sBehaviour: global::PurrNet.Transports.MTUBehaviour.Invalid));
        global::PurrNet.Manifest.RegisterRPC(typeof(Server.ServerQuestService.Rpc), 3, RPCSignature.Make(global::PurrNet.RPCType.ServerRPC, Channel.ReliableOrdered, requireServer: false, requireOwner: false, asPlayer: false, excludeSender: false, runLocally: false, methodName: "RequestRegisterCollectItemServerRpc", disposeAfterCalled: true, cooldown: 5f, compression: global::PurrNet.CompressionLevel.None, asyncCompression: false, displayClientWarnings: false, sBehaviour: global::PurrNet.Transports.MTUBehaviour.Invalid));
        global::PurrNet.Manifest.RegisterRPC(typeof(Server.ServerQuestService.Rpc), 4, RPCSignature.Make(global::PurrNet.RPCType.ServerRPC, Channel.ReliableOrdered, requireServer: false, requireOwner: false, asPlayer: false, excludeSender: false, runLocally: false, methodName: "RequestAdvanceQuestAtNpcServerRpc", disposeAfterCalled: true, cooldown: 5f, compression: global::PurrNet.CompressionLevel.None, asyncCompression: false, displayClientWarnings: false, sBehaviour: global::PurrNet.Transports.MTUBehaviour.Invalid));
        // The two claim requests, at 5 and 6, are separate ids with identical flags.
        global::PurrNet.Manifest.RegisterRPC(typeof(Server.ServerQuestService.Rpc), 5, RPCSignature.Make(global::PurrNet.RPCType.ServerRPC, Channel.ReliableOrdered, requireServer: false, requireOwner: false, asPlayer: false, excludeSender: false, runLocally: false, methodName: "RequestClaimStepRewardServerRpc", disposeAfterCalled: true, cooldown: 5f, compression: global::PurrNet.CompressionLevel.None, asyncCompression: false, displayClientWarnings: false, sBehaviour: global::PurrNet.Transports.MTUBehaviour.Invalid));
        global::PurrNet.Manifest.RegisterRPC(typeof(Server.ServerQuestService.Rpc), 6, RPCSignature.Make(global::PurrNet.RPCType.ServerRPC, Channel.ReliableOrdered, requireServer: false, requireOwner: false, asPlayer: false, excludeSender: false, runLocally: false, methodName: "RequestClaimFinalRewardServerRpc", disposeAfterCalled: true, cooldown: 5f, compression: global::PurrNet.CompressionLevel.None, asyncCompression: false, displayClientWarnings: false, sBehaviour: global::PurrNet.Transports.MTUBehaviour.Invalid));
        // This is the only TargetRPC of the type, so it is the one call here that goes to a single
        // chosen client. It sets excludeSender like every other TargetRPC in these files.
        global::PurrNet.Manifest.RegisterRPC(typeof(Server.ServerQuestService.Rpc), 7, RPCSignature.Make(global::PurrNet.RPCType.TargetRPC, Channel.ReliableOrdered, requireServer: false, requireOwner: false, asPlayer: false, excludeSender: true, runLocally: false, methodName: "ReturnQuestCommandResultTargetRpc", disposeAfterCalled: true, cooldown: 5f, compression: global::PurrNet.CompressionLevel.None, asyncCompression: false, displayClientWarnings: false, sBehaviour: global::PurrNet.Transports.MTUBehaviour.Invalid));
    }
}
