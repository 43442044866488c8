using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Game.Skill.Enum.PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    [Preserve]
    public static partial class Game_Skill_Enum_PlayerCommandType_Serializer
    {
        // Register
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            // The enum reuses one delta delegate per direction for the managed and native packers.
            Packer<PlayerCommandType>.RegisterWriter(Write);
            DeltaWriteFunc<PlayerCommandType> delegate_2_type = WriteDelta;
            DeltaPacker<PlayerCommandType>.RegisterWriter(delegate_2_type);
            NativeDeltaPacker<PlayerCommandType>.RegisterWriter(delegate_2_type);
            Packer<PlayerCommandType>.RegisterReader(Read);
            DeltaReadFunc<PlayerCommandType> delegate_4_type = ReadDelta;
            DeltaPacker<PlayerCommandType>.RegisterReader(delegate_4_type);
            NativeDeltaPacker<PlayerCommandType>.RegisterReader(delegate_4_type);
        }
    }
}
