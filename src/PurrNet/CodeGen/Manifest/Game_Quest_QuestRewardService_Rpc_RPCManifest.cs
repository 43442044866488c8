/*
 * Registers the validate-and-claim pair of QuestRewardService.Rpc. Index 0 is the ServerRPC a
 * client sends, and index 1 is the TargetRPC sent to one client.
 */
using System.Runtime.CompilerServices;
using PurrNet.Logging;
using PurrNet.Packing;
using PurrNet.Transports;
using UnityEngine.Scripting;

namespace PurrNet.CodeGen.Manifest;

[GeneratedByIL]
[Preserve]
public static class Game_Quest_QuestRewardService_Rpc_RPCManifest
{
    [RegisterPackers(-1)]
    public static void Register()
    {
        // RPCs registrations
        global::PurrNet.Manifest.RegisterRPC(typeof(Game.Quest.QuestRewardService.Rpc), 0, RPCSignature.Make(global::PurrNet.RPCType.ServerRPC, Channel.ReliableOrdered, requireServer: false, requireOwner: false, asPlayer: false, excludeSender: false, runLocally: false, methodName: "RequestValidateClaimQuestRewardServerRpc", disposeAfterCalled: true, cooldown: 5f, compression: global::PurrNet.CompressionLevel.None, asyncCompression: false, displayClientWarnings: false, sBehaviour: global::PurrNet.Transports.MTUBehaviour.Invalid));
        // This entry has the same flags as index 0 apart from the RPC type and excludeSender. Both
        // keep a cooldown of 5, apply no compression and pass MTUBehaviour.Invalid.
        global::PurrNet.Manifest.RegisterRPC(typeof(Game.Quest.QuestRewardService.Rpc), 1, RPCSignature.Make(global::PurrNet.RPCType.TargetRPC, Channel.ReliableOrdered, requireServer: false, requireOwner: false, asPlayer: false, excludeSender: true, runLocally: false, methodName: "ReturnValidateClaimQuestRewardTargetRpc", disposeAfterCalled: true, cooldown: 5f, compression: global::PurrNet.CompressionLevel.None, asyncCompression: false, displayClientWarnings: false, sBehaviour: global::PurrNet.Transports.MTUBehaviour.Invalid));
    }
}
