using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Game.Skill.Enum.PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    [Preserve]
    public static partial class Game_Skill_Enum_TargetSkill_Serializer
    {
        // Register
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            // Registers this enum with both delta packers through one shared delegate per
            // direction.
            Packer<TargetSkill>.RegisterWriter(Write);
            DeltaWriteFunc<TargetSkill> delegate_2_type = WriteDelta;
            DeltaPacker<TargetSkill>.RegisterWriter(delegate_2_type);
            NativeDeltaPacker<TargetSkill>.RegisterWriter(delegate_2_type);
            Packer<TargetSkill>.RegisterReader(Read);
            DeltaReadFunc<TargetSkill> delegate_4_type = ReadDelta;
            DeltaPacker<TargetSkill>.RegisterReader(delegate_4_type);
            NativeDeltaPacker<TargetSkill>.RegisterReader(delegate_4_type);
        }
    }
}
