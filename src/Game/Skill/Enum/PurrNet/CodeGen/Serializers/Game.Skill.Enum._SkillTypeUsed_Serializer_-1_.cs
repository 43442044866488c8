using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Game.Skill.Enum.PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    [Preserve]
    public static partial class Game_Skill_Enum_SkillTypeUsed_Serializer
    {
        // Register
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            // The enum gets full and delta packers; one delta delegate is shared by the managed
            // and native packers.
            Packer<SkillTypeUsed>.RegisterWriter(Write);
            DeltaWriteFunc<SkillTypeUsed> delegate_2_type = WriteDelta;
            DeltaPacker<SkillTypeUsed>.RegisterWriter(delegate_2_type);
            NativeDeltaPacker<SkillTypeUsed>.RegisterWriter(delegate_2_type);
            Packer<SkillTypeUsed>.RegisterReader(Read);
            DeltaReadFunc<SkillTypeUsed> delegate_4_type = ReadDelta;
            DeltaPacker<SkillTypeUsed>.RegisterReader(delegate_4_type);
            NativeDeltaPacker<SkillTypeUsed>.RegisterReader(delegate_4_type);
        }
    }
}
