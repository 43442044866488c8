/*
 * Registers the four RPCs of ItemPickupService under indices 0 to 3. Index 0 is a ServerRPC that
 * only the owner may send, and indices 1 to 3 are TargetRPCs aimed at single clients. All four use
 * the reliable ordered channel, no compression and a cooldown value of 5. Each signature is stored
 * under the pair of this type and its index, so moving a method name to another index changes
 * which signature that id resolves to.
 */
using System.Runtime.CompilerServices;
using PurrNet.Logging;
using PurrNet.Packing;
using PurrNet.Transports;
using UnityEngine.Scripting;

namespace Game.PurrNet.CodeGen.Manifest;

[GeneratedByIL]
[Preserve]
public static class Game_ItemPickupService_RPCManifest
{
    /// <summary>
    /// RegisterPackers(-1) marks Register for the library's registration pass, and every Register
    /// method in these files passes the same -1.
    /// </summary>
    [RegisterPackers(-1)]
    public static void Register()
    {
        // RPCs registrations
        global::PurrNet.Manifest.RegisterRPC(typeof(Game.ItemPickupService), 0, global::PurrNet.RPCSignature.Make(global::PurrNet.RPCType.ServerRPC, Channel.ReliableOrdered, requireServer: false, requireOwner: true, asPlayer: false, excludeSender: false, runLocally: false, methodName: "RequestPickupServerRpc", disposeAfterCalled: false, cooldown: 5f, compression: global::PurrNet.CompressionLevel.None, asyncCompression: false, displayClientWarnings: false, sBehaviour: global::PurrNet.Transports.MTUBehaviour.Invalid));
        // The TargetRPCs set excludeSender and leave requireOwner off, the reverse of the
        // ServerRPC at index 0.
        global::PurrNet.Manifest.RegisterRPC(typeof(Game.ItemPickupService), 1, global::PurrNet.RPCSignature.Make(global::PurrNet.RPCType.TargetRPC, Channel.ReliableOrdered, requireServer: false, requireOwner: false, asPlayer: false, excludeSender: true, runLocally: false, methodName: "PickupResultTargetRpc", disposeAfterCalled: false, cooldown: 5f, compression: global::PurrNet.CompressionLevel.None, asyncCompression: false, displayClientWarnings: false, sBehaviour: global::PurrNet.Transports.MTUBehaviour.Invalid));
        // This is the only entry in this type with disposeAfterCalled set; the other three pass
        // false.
        global::PurrNet.Manifest.RegisterRPC(typeof(Game.ItemPickupService), 2, global::PurrNet.RPCSignature.Make(global::PurrNet.RPCType.TargetRPC, Channel.ReliableOrdered, requireServer: false, requireOwner: false, asPlayer: false, excludeSender: true, runLocally: false, methodName: "PickupConfirmedTargetRpc", disposeAfterCalled: true, cooldown: 5f, compression: global::PurrNet.CompressionLevel.None, asyncCompression: false, displayClientWarnings: false, sBehaviour: global::PurrNet.Transports.MTUBehaviour.Invalid));
        global::PurrNet.Manifest.RegisterRPC(typeof(Game.ItemPickupService), 3, global::PurrNet.RPCSignature.Make(global::PurrNet.RPCType.TargetRPC, Channel.ReliableOrdered, requireServer: false, requireOwner: false, asPlayer: false, excludeSender: true, runLocally: false, methodName: "NotifyPickupRejectedTargetRpc", disposeAfterCalled: false, cooldown: 5f, compression: global::PurrNet.CompressionLevel.None, asyncCompression: false, displayClientWarnings: false, sBehaviour: global::PurrNet.Transports.MTUBehaviour.Invalid));
    }
}
