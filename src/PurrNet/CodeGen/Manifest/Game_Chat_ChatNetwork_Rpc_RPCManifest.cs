/*
 * Registers the four RPCs of the nested ChatNetwork.Rpc type. Index 0 is the ServerRPC a client
 * sends, and indices 1 to 3 are TargetRPCs sent to one client. Every entry sets disposeAfterCalled
 * and uses the reliable ordered channel. Unlike the pickup request, this ServerRPC leaves
 * requireOwner off, so its signature does not demand ownership.
 */
using System.Runtime.CompilerServices;
using PurrNet.Logging;
using PurrNet.Packing;
using PurrNet.Transports;
using UnityEngine.Scripting;

namespace PurrNet.CodeGen.Manifest;

[GeneratedByIL]
[Preserve]
public static class Game_Chat_ChatNetwork_Rpc_RPCManifest
{
    /// <summary>
    /// RPCSignature resolves without the global prefix because this namespace,
    /// PurrNet.CodeGen.Manifest, sits inside PurrNet. The other names use global:: so that lookup
    /// starts at the root namespace.
    /// </summary>
    [RegisterPackers(-1)]
    public static void Register()
    {
        // RPCs registrations
        global::PurrNet.Manifest.RegisterRPC(typeof(Game.Chat.ChatNetwork.Rpc), 0, RPCSignature.Make(global::PurrNet.RPCType.ServerRPC, Channel.ReliableOrdered, requireServer: false, requireOwner: false, asPlayer: false, excludeSender: false, runLocally: false, methodName: "RequestChatServerRpc", disposeAfterCalled: true, cooldown: 5f, compression: global::PurrNet.CompressionLevel.None, asyncCompression: false, displayClientWarnings: false, sBehaviour: global::PurrNet.Transports.MTUBehaviour.Invalid));
        global::PurrNet.Manifest.RegisterRPC(typeof(Game.Chat.ChatNetwork.Rpc), 1, RPCSignature.Make(global::PurrNet.RPCType.TargetRPC, Channel.ReliableOrdered, requireServer: false, requireOwner: false, asPlayer: false, excludeSender: true, runLocally: false, methodName: "ReceivePartyLootTargetRpc", disposeAfterCalled: true, cooldown: 5f, compression: global::PurrNet.CompressionLevel.None, asyncCompression: false, displayClientWarnings: false, sBehaviour: global::PurrNet.Transports.MTUBehaviour.Invalid));
        global::PurrNet.Manifest.RegisterRPC(typeof(Game.Chat.ChatNetwork.Rpc), 2, RPCSignature.Make(global::PurrNet.RPCType.TargetRPC, Channel.ReliableOrdered, requireServer: false, requireOwner: false, asPlayer: false, excludeSender: true, runLocally: false, methodName: "ReceiveChatTargetRpc", disposeAfterCalled: true, cooldown: 5f, compression: global::PurrNet.CompressionLevel.None, asyncCompression: false, displayClientWarnings: false, sBehaviour: global::PurrNet.Transports.MTUBehaviour.Invalid));
        global::PurrNet.Manifest.RegisterRPC(typeof(Game.Chat.ChatNetwork.Rpc), 3, RPCSignature.Make(global::PurrNet.RPCType.TargetRPC, Channel.ReliableOrdered, requireServer: false, requireOwner: false, asPlayer: false, excludeSender: true, runLocally: false, methodName: "RejectChatTargetRpc", disposeAfterCalled: true, cooldown: 5f, compression: global::PurrNet.CompressionLevel.None, asyncCompression: false, displayClientWarnings: false, sBehaviour: global::PurrNet.Transports.MTUBehaviour.Invalid));
    }
}
