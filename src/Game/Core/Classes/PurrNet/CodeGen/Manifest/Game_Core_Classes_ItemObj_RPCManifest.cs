/*
 * Binds the two RPCs of ItemObj to fixed indices when the library's registration pass runs
 * Register. Index 0 goes out from the server to observers, and index 1 comes from the owning
 * client to the server. Preserve keeps the class and Register from being removed by Unity's code
 * stripping.
 */
using System.Runtime.CompilerServices;
using PurrNet.Logging;
using PurrNet.Packing;
using PurrNet.Transports;
using UnityEngine.Scripting;

namespace Game.Core.Classes.PurrNet.CodeGen.Manifest;

[GeneratedByIL]
[Preserve]
public static class Game_Core_Classes_ItemObj_RPCManifest
{
    [RegisterPackers(-1)]
    public static void Register()
    {
        // RPCs registrations
        global::PurrNet.Manifest.RegisterRPC(typeof(Game.Core.Classes.ItemObj), 0, global::PurrNet.RPCSignature.Make(global::PurrNet.RPCType.ObserversRPC, Channel.ReliableOrdered, requireServer: true, requireOwner: false, asPlayer: false, excludeSender: true, runLocally: false, methodName: "PlayMobDropVisualObserversRpc", disposeAfterCalled: false, cooldown: 5f, compression: global::PurrNet.CompressionLevel.None, asyncCompression: false, displayClientWarnings: false, sBehaviour: global::PurrNet.Transports.MTUBehaviour.Invalid));
        // Unlike index 0, this signature requires the sender to be the owner rather than the
        // server. Both entries leave disposeAfterCalled false.
        global::PurrNet.Manifest.RegisterRPC(typeof(Game.Core.Classes.ItemObj), 1, global::PurrNet.RPCSignature.Make(global::PurrNet.RPCType.ServerRPC, Channel.ReliableOrdered, requireServer: false, requireOwner: true, asPlayer: false, excludeSender: false, runLocally: false, methodName: "SetItemServerRpc", disposeAfterCalled: false, cooldown: 5f, compression: global::PurrNet.CompressionLevel.None, asyncCompression: false, displayClientWarnings: false, sBehaviour: global::PurrNet.Transports.MTUBehaviour.Invalid));
    }
}
