/*
 * Registers thirty-two HeroIdentity RPCs with PurrNet's manifest under indices 0 to 31, mixing
 * ServerRPC requests from a client, TargetRPC replies to one client and ObserversRPC broadcasts.
 * The requests cover the player name, premium subscription, action bar use and saving, owner state
 * snapshots, reborn, regeneration ticks, consumables, level-up, debug grants and teleport, and
 * skill and base-stat upgrades. The replies and broadcasts carry PvP, trade and player
 * presentation, vitals, buffs, peaceful-zone state, kill notices, teleport and reborn results, and
 * progression. Every entry shares the reliable ordered channel, 5f, no compression and
 * RequireSingle, so entries differ only in type, index, name and the five flags after the channel.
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
    /// Preserve keeps Unity's code stripping from removing this class even though nothing in the
    /// file names it.
    /// </summary>
    [GeneratedByIL]
    [Preserve]
    public static class Server_HeroIdentity_RPCManifest
    {
        /// <summary>
        /// Register holds no state and does nothing but issue the thirty-two RegisterRPC calls in
        /// index order.
        /// </summary>
        [RegisterPackers(-1)]
        public static void Register()
        {
            // The ObserversRPC entries at 0, 2 and 3 pass the flags true, false, true, true,
            // false. Their third flag, true, is the only difference from the observer entries at
            // 11, 15 and 16. Their first flag, true, is the only difference from RpcSyncVitals at
            // 17.
            global::PurrNet.Manifest.RegisterRPC(typeof(HeroIdentity), 0, RPCSignature.Make(RPCType.ObserversRPC, Channel.ReliableOrdered, true, false, true, true, false, "ApplyPvpPresentationObserversRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            // The ServerRPC entries at 1, 4, 10, 12, 21, 22 and 23 set their second flag to true.
            // Those at 5, 6, 8 and 24 to 29 pass false in every flag. That one flag is the whole
            // difference between the two groups.
            global::PurrNet.Manifest.RegisterRPC(typeof(HeroIdentity), 1, RPCSignature.Make(RPCType.ServerRPC, Channel.ReliableOrdered, false, true, false, false, false, "RpcSendPlayerName", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            global::PurrNet.Manifest.RegisterRPC(typeof(HeroIdentity), 2, RPCSignature.Make(RPCType.ObserversRPC, Channel.ReliableOrdered, true, false, true, true, false, "RpcSyncPlayerPresentation", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            global::PurrNet.Manifest.RegisterRPC(typeof(HeroIdentity), 3, RPCSignature.Make(RPCType.ObserversRPC, Channel.ReliableOrdered, true, false, true, true, false, "RpcSyncTradePresentation", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            global::PurrNet.Manifest.RegisterRPC(typeof(HeroIdentity), 4, RPCSignature.Make(RPCType.ServerRPC, Channel.ReliableOrdered, false, true, false, false, false, "RequestPremiumSubscriptionServerRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            // Indices 5 and 6 register two distinct action-bar use requests, general and
            // consumable, beside the single ApplyActionBarUseResultTargetRpc entry at 7.
            global::PurrNet.Manifest.RegisterRPC(typeof(HeroIdentity), 5, RPCSignature.Make(RPCType.ServerRPC, Channel.ReliableOrdered, false, false, false, false, false, "RequestActionBarUseServerRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            global::PurrNet.Manifest.RegisterRPC(typeof(HeroIdentity), 6, RPCSignature.Make(RPCType.ServerRPC, Channel.ReliableOrdered, false, false, false, false, false, "RequestActionBarConsumableUseServerRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            // The TargetRPC entries at 7, 9, 14, 18, 19, 30 and 31 share the flags false, false,
            // false, true, false. The ones at 13 and 20 differ only by a true first flag.
            global::PurrNet.Manifest.RegisterRPC(typeof(HeroIdentity), 7, RPCSignature.Make(RPCType.TargetRPC, Channel.ReliableOrdered, false, false, false, true, false, "ApplyActionBarUseResultTargetRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            global::PurrNet.Manifest.RegisterRPC(typeof(HeroIdentity), 8, RPCSignature.Make(RPCType.ServerRPC, Channel.ReliableOrdered, false, false, false, false, false, "RequestActionBarSaveServerRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            global::PurrNet.Manifest.RegisterRPC(typeof(HeroIdentity), 9, RPCSignature.Make(RPCType.TargetRPC, Channel.ReliableOrdered, false, false, false, true, false, "ApplyActionBarTargetRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            // The snapshot request at 10 and ApplyOwnerStateSnapshotTargetRpc at 20 are
            // independent entries, each with its own index, type and flags.
            global::PurrNet.Manifest.RegisterRPC(typeof(HeroIdentity), 10, RPCSignature.Make(RPCType.ServerRPC, Channel.ReliableOrdered, false, true, false, false, false, "RequestOwnerStateSnapshotServerRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            global::PurrNet.Manifest.RegisterRPC(typeof(HeroIdentity), 11, RPCSignature.Make(RPCType.ObserversRPC, Channel.ReliableOrdered, true, false, false, true, false, "ApplyAdminTeleportObserversRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            global::PurrNet.Manifest.RegisterRPC(typeof(HeroIdentity), 12, RPCSignature.Make(RPCType.ServerRPC, Channel.ReliableOrdered, false, true, false, false, false, "RequestRebornServerRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            global::PurrNet.Manifest.RegisterRPC(typeof(HeroIdentity), 13, RPCSignature.Make(RPCType.TargetRPC, Channel.ReliableOrdered, true, false, false, true, false, "PeacefulZoneStateTargetRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            global::PurrNet.Manifest.RegisterRPC(typeof(HeroIdentity), 14, RPCSignature.Make(RPCType.TargetRPC, Channel.ReliableOrdered, false, false, false, true, false, "ClearKillerTargetLockTargetRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            global::PurrNet.Manifest.RegisterRPC(typeof(HeroIdentity), 15, RPCSignature.Make(RPCType.ObserversRPC, Channel.ReliableOrdered, true, false, false, true, false, "NotifyPvpKillObserversRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            global::PurrNet.Manifest.RegisterRPC(typeof(HeroIdentity), 16, RPCSignature.Make(RPCType.ObserversRPC, Channel.ReliableOrdered, true, false, false, true, false, "ApplyRebornObserversRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            // RpcSyncVitals is the only ObserversRPC entry in this class whose first flag is
            // false. NetworkTimeOfDay's SyncTimeObserversRpc passes the same five flags.
            global::PurrNet.Manifest.RegisterRPC(typeof(HeroIdentity), 17, RPCSignature.Make(RPCType.ObserversRPC, Channel.ReliableOrdered, false, false, true, true, false, "RpcSyncVitals", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            // RpcSyncBuffSnapshot is a TargetRPC of this type. HeroSkillEffectNetwork registers a
            // separate ApplyBuffSnapshotTargetRpc at its own index 7 with the same flags.
            global::PurrNet.Manifest.RegisterRPC(typeof(HeroIdentity), 18, RPCSignature.Make(RPCType.TargetRPC, Channel.ReliableOrdered, false, false, false, true, false, "RpcSyncBuffSnapshot", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            global::PurrNet.Manifest.RegisterRPC(typeof(HeroIdentity), 19, RPCSignature.Make(RPCType.TargetRPC, Channel.ReliableOrdered, false, false, false, true, false, "SyncPremiumSubscriptionTargetRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            global::PurrNet.Manifest.RegisterRPC(typeof(HeroIdentity), 20, RPCSignature.Make(RPCType.TargetRPC, Channel.ReliableOrdered, true, false, false, true, false, "ApplyOwnerStateSnapshotTargetRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            global::PurrNet.Manifest.RegisterRPC(typeof(HeroIdentity), 21, RPCSignature.Make(RPCType.ServerRPC, Channel.ReliableOrdered, false, true, false, false, false, "RequestRegenTickServerRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            global::PurrNet.Manifest.RegisterRPC(typeof(HeroIdentity), 22, RPCSignature.Make(RPCType.ServerRPC, Channel.ReliableOrdered, false, true, false, false, false, "RequestUseConsumableServerRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            global::PurrNet.Manifest.RegisterRPC(typeof(HeroIdentity), 23, RPCSignature.Make(RPCType.ServerRPC, Channel.ReliableOrdered, false, true, false, false, false, "RequestLevelUpApplyServerRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            // The debug requests at 24 to 26 use exactly the signature of ordinary requests such
            // as skill learning at 27, so their entries carry no distinct settings.
            global::PurrNet.Manifest.RegisterRPC(typeof(HeroIdentity), 24, RPCSignature.Make(RPCType.ServerRPC, Channel.ReliableOrdered, false, false, false, false, false, "RequestDebugProgressGrantServerRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            global::PurrNet.Manifest.RegisterRPC(typeof(HeroIdentity), 25, RPCSignature.Make(RPCType.ServerRPC, Channel.ReliableOrdered, false, false, false, false, false, "RequestDebugInventoryGrantServerRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            global::PurrNet.Manifest.RegisterRPC(typeof(HeroIdentity), 26, RPCSignature.Make(RPCType.ServerRPC, Channel.ReliableOrdered, false, false, false, false, false, "RequestDebugTeleportServerRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            global::PurrNet.Manifest.RegisterRPC(typeof(HeroIdentity), 27, RPCSignature.Make(RPCType.ServerRPC, Channel.ReliableOrdered, false, false, false, false, false, "RequestLearnSkillServerRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            global::PurrNet.Manifest.RegisterRPC(typeof(HeroIdentity), 28, RPCSignature.Make(RPCType.ServerRPC, Channel.ReliableOrdered, false, false, false, false, false, "RequestUpgradeSkillServerRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            global::PurrNet.Manifest.RegisterRPC(typeof(HeroIdentity), 29, RPCSignature.Make(RPCType.ServerRPC, Channel.ReliableOrdered, false, false, false, false, false, "RequestUpgradeBaseStatServerRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            global::PurrNet.Manifest.RegisterRPC(typeof(HeroIdentity), 30, RPCSignature.Make(RPCType.TargetRPC, Channel.ReliableOrdered, false, false, false, true, false, "ApplyProgressRewardTargetRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            // Index 31 is the highest, so a new entry would take 32. Inserting one earlier shifts
            // every later index and with it the name each index is registered under.
            global::PurrNet.Manifest.RegisterRPC(typeof(HeroIdentity), 31, RPCSignature.Make(RPCType.TargetRPC, Channel.ReliableOrdered, false, false, false, true, false, "ApplyProgressionSnapshotTargetRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
        }
    }
}
