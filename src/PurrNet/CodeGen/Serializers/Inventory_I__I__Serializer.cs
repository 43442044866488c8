/*
 * Registers Inventory[] with the packer system by calling PackCollections.RegisterArray for the
 * Inventory element type; the class has no other members.
 */
using System.Runtime.CompilerServices;
using PurrNet.Utils;
using UnityEngine;
using PurrNet.Packing;
using PurrNet.CodeGen;
using UnityEngine.Scripting;
using PurrNet.Pooling;

namespace PurrNet.CodeGen.Serializers {
    #pragma warning disable CS0472
    #pragma warning disable CS0652

    [UnityEngine.Scripting.Preserve]
    [GeneratedByIL]
    #pragma warning disable CS0169
    #pragma warning disable CS0414
    public static class Inventory_I__I__Serializer {
        /// <summary>
        /// Reached through its RegisterPackers attribute rather than by a direct call.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register() {
            PackCollections.RegisterArray<global::Inventory>();
        }
    }

    #pragma warning restore CS0414
    #pragma warning restore CS0169
    #pragma warning restore CS0652
    #pragma warning restore CS0472
}
