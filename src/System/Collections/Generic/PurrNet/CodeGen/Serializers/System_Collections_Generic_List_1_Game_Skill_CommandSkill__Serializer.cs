/*
 * Registers PurrNet's list packer for List<CommandSkill>, whose elements use the methods the
 * CommandSkill serializer registers.
 */
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace System.Collections.Generic.PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    [Preserve]
    public static class System_Collections_Generic_List_1_Game_Skill_CommandSkill__Serializer
    {
        // Register
        [RegisterPackers(-1)]
        internal static void Register()
        {
            PackCollections.RegisterList<Game.Skill.CommandSkill>();
        }
    }
}
