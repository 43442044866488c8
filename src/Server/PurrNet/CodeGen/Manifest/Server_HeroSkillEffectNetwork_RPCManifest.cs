/*
 * Registers ten HeroSkillEffectNetwork RPCs with PurrNet's manifest under indices 0 to 9. Three
 * ServerRPC entries, 3 to 5, request support status, instant or cast effects. The rest deliver
 * status-effect visuals, escape-cast completion, support cast and buff effects, buff snapshots and
 * instant support, either to observers or to one target client. All share the reliable ordered
 * channel, 5f, no compression and RequireSingle.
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
    public static class Server_HeroSkillEffectNetwork_RPCManifest
    {
        [RegisterPackers(-1)]
        public static void Register()
        {
            // SyncStatusEffectVisuals is registered twice, as an ObserversRPC at 0 and a TargetRPC
            // at 1, with identical flags but separate names and indices.
            global::PurrNet.Manifest.RegisterRPC(typeof(HeroSkillEffectNetwork), 0, RPCSignature.Make(RPCType.ObserversRPC, Channel.ReliableOrdered, false, false, false, true, false, "SyncStatusEffectVisualsObserversRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            global::PurrNet.Manifest.RegisterRPC(typeof(HeroSkillEffectNetwork), 1, RPCSignature.Make(RPCType.TargetRPC, Channel.ReliableOrdered, false, false, false, true, false, "SyncStatusEffectVisualsTargetRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            // FinishEscapeCastObserversRpc and PlayInstantSupportBuffFxObserversRpc at 9 set the
            // first flag to true. That is their only difference from the observer entries at 0 and
            // 6.
            global::PurrNet.Manifest.RegisterRPC(typeof(HeroSkillEffectNetwork), 2, RPCSignature.Make(RPCType.ObserversRPC, Channel.ReliableOrdered, true, false, false, true, false, "FinishEscapeCastObserversRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            // Unlike the ServerRPC entries of GameManager or HeroWeaponSync, all three requests
            // here pass false in every flag.
            global::PurrNet.Manifest.RegisterRPC(typeof(HeroSkillEffectNetwork), 3, RPCSignature.Make(RPCType.ServerRPC, Channel.ReliableOrdered, false, false, false, false, false, "RequestSupportStatusEffectServerRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            global::PurrNet.Manifest.RegisterRPC(typeof(HeroSkillEffectNetwork), 4, RPCSignature.Make(RPCType.ServerRPC, Channel.ReliableOrdered, false, false, false, false, false, "RequestSupportInstantEffectServerRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            global::PurrNet.Manifest.RegisterRPC(typeof(HeroSkillEffectNetwork), 5, RPCSignature.Make(RPCType.ServerRPC, Channel.ReliableOrdered, false, false, false, false, false, "RequestSupportCastEffectServerRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            global::PurrNet.Manifest.RegisterRPC(typeof(HeroSkillEffectNetwork), 6, RPCSignature.Make(RPCType.ObserversRPC, Channel.ReliableOrdered, false, false, false, true, false, "PlaySupportCastFxObserversRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            global::PurrNet.Manifest.RegisterRPC(typeof(HeroSkillEffectNetwork), 7, RPCSignature.Make(RPCType.TargetRPC, Channel.ReliableOrdered, false, false, false, true, false, "ApplyBuffSnapshotTargetRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            global::PurrNet.Manifest.RegisterRPC(typeof(HeroSkillEffectNetwork), 8, RPCSignature.Make(RPCType.TargetRPC, Channel.ReliableOrdered, false, false, false, true, false, "ApplyHeroInstantSupportTargetRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
            global::PurrNet.Manifest.RegisterRPC(typeof(HeroSkillEffectNetwork), 9, RPCSignature.Make(RPCType.ObserversRPC, Channel.ReliableOrdered, true, false, false, true, false, "PlayInstantSupportBuffFxObserversRpc", false, 5f, CompressionLevel.None, false, false, MTUBehaviour.RequireSingle));
        }
    }
}
