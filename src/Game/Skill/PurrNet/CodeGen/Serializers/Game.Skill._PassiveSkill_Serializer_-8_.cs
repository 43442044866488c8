using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Game.Skill.PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    [Preserve]
    public static partial class Game_Skill_PassiveSkill_Serializer
    {
        // Register
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            // After the delta packers are registered, the equality override lets delta sync tell
            // changed values from unchanged ones.
            Packer<PassiveSkill>.RegisterWriter(Write);
            DeltaWriteFunc<PassiveSkill> delegate_2_type = WriteDelta;
            DeltaPacker<PassiveSkill>.RegisterWriter(delegate_2_type);
            NativeDeltaPacker<PassiveSkill>.RegisterWriter(delegate_2_type);
            Packer<PassiveSkill>.RegisterReader(Read);
            DeltaReadFunc<PassiveSkill> delegate_4_type = ReadDelta;
            DeltaPacker<PassiveSkill>.RegisterReader(delegate_4_type);
            NativeDeltaPacker<PassiveSkill>.RegisterReader(delegate_4_type);
            PurrEquality.Override<PassiveSkill>();
        }
    }
}
