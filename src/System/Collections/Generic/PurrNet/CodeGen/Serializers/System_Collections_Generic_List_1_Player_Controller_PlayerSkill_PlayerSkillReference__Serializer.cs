/*
 * Registers list packing for Player.Controller.PlayerSkill.PlayerSkillReference through
 * PackCollections.RegisterList, so lists of that type can be packed; the class holds nothing else.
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
    public static class System_Collections_Generic_List_1_Player_Controller_PlayerSkill_PlayerSkillReference__Serializer {
        /// <summary>
        /// Reached through its RegisterPackers attribute; the one call names the element type.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register() {
            PackCollections.RegisterList<global::Player.Controller.PlayerSkill.PlayerSkillReference>();
        }
    }

    #pragma warning restore CS0414
    #pragma warning restore CS0169
    #pragma warning restore CS0652
    #pragma warning restore CS0472
}
