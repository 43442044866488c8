/*
 * Registers PurrNet collection packers for four generic types, two dictionaries and two lists.
 * Each class holds one registration call and no methods of its own.
 */
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace System.Collections.Generic.PurrNet.CodeGen.Serializers
{
    /// <summary>
    /// Holds only a registration method; nothing is written or read here.
    /// </summary>
    [GeneratedByIL]
    [Preserve]
    public static class System_Collections_Generic_Dictionary_2_Player_Controller_PlayerAnimation_CombatAnimationStyle_Player_Controller_PlayerAnimation_CombatAnimationProfile__Serializer
    {
        // Register
        [RegisterPackers(-1)]
        internal static void Register()
        {
            // The key type, CombatAnimationStyle, has its own enum serializer, registered
            // separately.
            PackCollections.RegisterDictionary<Player.Controller.PlayerAnimation.CombatAnimationStyle, Player.Controller.PlayerAnimation.CombatAnimationProfile>();
        }
    }
}

namespace System.Collections.Generic.PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    [Preserve]
    public static class System_Collections_Generic_Dictionary_2_System_String_UnityEngine_AnimationClip__Serializer
    {
        // Register
        [RegisterPackers(-1)]
        internal static void Register()
        {
            // String keys with AnimationClip values; the clip values depend on the packer for
            // AnimationClip.
            PackCollections.RegisterDictionary<System.String, UnityEngine.AnimationClip>();
        }
    }
}

namespace System.Collections.Generic.PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    [Preserve]
    public static class System_Collections_Generic_List_1_System_Boolean__Serializer
    {
        // Register
        [RegisterPackers(-1)]
        internal static void Register()
        {
            PackCollections.RegisterList<System.Boolean>();
        }
    }
}

namespace System.Collections.Generic.PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    [Preserve]
    public static class System_Collections_Generic_List_1_Game_Skill_ActiveSkillAttack__Serializer
    {
        // Register
        [RegisterPackers(-1)]
        internal static void Register()
        {
            // The elements are ActiveSkillAttack objects, whose packers come from the
            // ActiveSkillAttack serializer's registration.
            PackCollections.RegisterList<Game.Skill.ActiveSkillAttack>();
        }
    }
}
