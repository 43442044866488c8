using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Game.Skill.PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    [Preserve]
    public static partial class Game_Skill_ActiveSkillAttack_Serializer
    {
        // Register
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            // Writers register before readers, then PurrEquality is overridden for change
            // detection in delta sync.
            Packer<ActiveSkillAttack>.RegisterWriter(Write);
            DeltaWriteFunc<ActiveSkillAttack> delegate_2_type = WriteDelta;
            DeltaPacker<ActiveSkillAttack>.RegisterWriter(delegate_2_type);
            NativeDeltaPacker<ActiveSkillAttack>.RegisterWriter(delegate_2_type);
            Packer<ActiveSkillAttack>.RegisterReader(Read);
            DeltaReadFunc<ActiveSkillAttack> delegate_4_type = ReadDelta;
            DeltaPacker<ActiveSkillAttack>.RegisterReader(delegate_4_type);
            NativeDeltaPacker<ActiveSkillAttack>.RegisterReader(delegate_4_type);
            PurrEquality.Override<ActiveSkillAttack>();
        }
    }
}
