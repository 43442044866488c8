/*
 * Registers six HeroWeaponSync RPCs with PurrNet's manifest. ServerRPC entries 0 and 1 set a
 * weapon or an equipment snapshot. TargetRPC entries 2 to 4 carry an equipment penalty, a snapshot
 * validation result and a weapon rejection to one client. ObserversRPC entry 5 applies the weapon
 * on observers. All use the reliable ordered channel, 5f, no compression and RequireSingle.
 */
using Server.PurrNet.CodeGen.Manifest;
using System.Buffers;
using PurrNet;
using PurrNet.Packing;
using PurrNet.Codegen;
using PurrNet.Pooling;
using PurrNet.Transports;
using PurrNet.Authentication;
using PurrNet.Logging;
using PurrNet.Modules;
using UnityEngine;
using UnityEngine.Scripting;

namespace Server.PurrNet.CodeGen.Manifest
{
    /// <summary>
    /// Preserve keeps Unity's code stripping from removing this class, which nothing in the file
    /// names.
    /// </summary>
    [GeneratedByIL]
    [Preserve]
    public static class Server_HeroWeaponSync_RPCManifest
    {
        [RegisterPackers(-1)]
        public static void Register()
        {
            global::PurrNet.Manifest.RegisterRPC(typeof(HeroWeaponSync), 0, RPCSignature.Make(RPCType.ServerRPC, Channel.ReliableOrdered, false, true, false, false, false, "SetWeaponServerRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            global::PurrNet.Manifest.RegisterRPC(typeof(HeroWeaponSync), 1, RPCSignature.Make(RPCType.ServerRPC, Channel.ReliableOrdered, false, true, false, false, false, "SetEquipmentSnapshotServerRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            global::PurrNet.Manifest.RegisterRPC(typeof(HeroWeaponSync), 2, RPCSignature.Make(RPCType.TargetRPC, Channel.ReliableOrdered, false, false, false, true, false, "ApplyEquipmentPenaltyTargetRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            global::PurrNet.Manifest.RegisterRPC(typeof(HeroWeaponSync), 3, RPCSignature.Make(RPCType.TargetRPC, Channel.ReliableOrdered, false, false, false, true, false, "EquipmentSnapshotValidationResultTargetRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            global::PurrNet.Manifest.RegisterRPC(typeof(HeroWeaponSync), 4, RPCSignature.Make(RPCType.TargetRPC, Channel.ReliableOrdered, false, false, false, true, false, "RejectWeaponTargetRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            // ApplyWeaponObserversRpc passes true, false, true, true, false, the same flags as the
            // presentation observer entries at 0, 2 and 3 of HeroIdentity.
            global::PurrNet.Manifest.RegisterRPC(typeof(HeroWeaponSync), 5, RPCSignature.Make(RPCType.ObserversRPC, Channel.ReliableOrdered, true, false, true, true, false, "ApplyWeaponObserversRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
        }
    }
}
