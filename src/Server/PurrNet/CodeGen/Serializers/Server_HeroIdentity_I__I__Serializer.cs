/*
 * Registers array packing for Server.HeroIdentity through PackCollections.RegisterArray, so
 * HeroIdentity[] values can be packed; the class has no other members.
 */
using System.Runtime.CompilerServices;
using PurrNet.Utils;
using Server;
using VContainer;
using UnityEngine;
using PurrNet.Packing;
using PurrNet.CodeGen;
using UnityEngine.Scripting;
using PurrNet.Pooling;
using Game.Skill;
using PurrNet;

namespace Server.PurrNet.CodeGen.Serializers {
    #pragma warning disable CS0472
    #pragma warning disable CS0652

    [UnityEngine.Scripting.Preserve]
    [GeneratedByIL]
    #pragma warning disable CS0169
    #pragma warning disable CS0414
    public static class Server_HeroIdentity_I__I__Serializer {
        /// <summary>
        /// Reached through its RegisterPackers attribute; it only calls RegisterArray once for the
        /// element type.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register() {
            PackCollections.RegisterArray<global::Server.HeroIdentity>();
        }
    }

    #pragma warning restore CS0414
    #pragma warning restore CS0169
    #pragma warning restore CS0652
    #pragma warning restore CS0472
}
