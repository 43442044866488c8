/*
 * Registers packing for dictionaries keyed by PurrNet.PlayerID with
 * Server.Party.MobDamageContribution values, through PackCollections.RegisterDictionary; the class
 * has no other members.
 */
using System.Runtime.CompilerServices;
using PurrNet.Utils;
using PurrNet.Packing;
using PurrNet.CodeGen;
using UnityEngine.Scripting;
using PurrNet.Pooling;

namespace System.Collections.Generic.PurrNet.CodeGen.Serializers {
    #pragma warning disable CS0472
    #pragma warning disable CS0652

    [UnityEngine.Scripting.Preserve]
    [GeneratedByIL]
    #pragma warning disable CS0169
    #pragma warning disable CS0414
    public static class System_Collections_Generic_Dictionary_2_PurrNet_PlayerID_Server_Party_MobDamageContribution__Serializer {
        /// <summary>
        /// Reached through its RegisterPackers attribute; the single call names both the key and
        /// the value type.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register() {
            PackCollections.RegisterDictionary<global::PurrNet.PlayerID, global::Server.Party.MobDamageContribution>();
        }
    }

    #pragma warning restore CS0414
    #pragma warning restore CS0169
    #pragma warning restore CS0652
    #pragma warning restore CS0472
}
