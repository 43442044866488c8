/*
 * Registers the single RPC of HeroSpawnNetwork.Rpc, a ServerRPC at index 0 on the reliable ordered
 * channel with disposeAfterCalled set. No TargetRPC is registered for this type in this manifest.
 */
using System.Runtime.CompilerServices;
using PurrNet.Logging;
using PurrNet.Packing;
using PurrNet.Transports;
using UnityEngine.Scripting;

namespace PurrNet.CodeGen.Manifest;

[GeneratedByIL]
[Preserve]
public static class Server_HeroSpawnNetwork_Rpc_RPCManifest
{
    [RegisterPackers(-1)]
    public static void Register()
    {
        // RPCs registrations
        global::PurrNet.Manifest.RegisterRPC(typeof(Server.HeroSpawnNetwork.Rpc), 0, RPCSignature.Make(global::PurrNet.RPCType.ServerRPC, Channel.ReliableOrdered, requireServer: false, requireOwner: false, asPlayer: false, excludeSender: false, runLocally: false, methodName: "RequestHeroSpawnServerRpc", disposeAfterCalled: true, cooldown: 5f, compression: global::PurrNet.CompressionLevel.None, asyncCompression: false, displayClientWarnings: false, sBehaviour: global::PurrNet.Transports.MTUBehaviour.Invalid));
    }
}
