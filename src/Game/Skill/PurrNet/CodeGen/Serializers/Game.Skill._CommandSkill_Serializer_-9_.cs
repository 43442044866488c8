using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Game.Skill.PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    [Preserve]
    public static partial class Game_Skill_CommandSkill_Serializer
    {
        // Register
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            // Uses the same registration order as the other skill types, ending with the equality
            // override for delta comparison.
            Packer<CommandSkill>.RegisterWriter(Write);
            DeltaWriteFunc<CommandSkill> delegate_2_type = WriteDelta;
            DeltaPacker<CommandSkill>.RegisterWriter(delegate_2_type);
            NativeDeltaPacker<CommandSkill>.RegisterWriter(delegate_2_type);
            Packer<CommandSkill>.RegisterReader(Read);
            DeltaReadFunc<CommandSkill> delegate_4_type = ReadDelta;
            DeltaPacker<CommandSkill>.RegisterReader(delegate_4_type);
            NativeDeltaPacker<CommandSkill>.RegisterReader(delegate_4_type);
            PurrEquality.Override<CommandSkill>();
        }
    }
}
