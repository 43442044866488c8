using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Game.Skill.PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    [Preserve]
    public static partial class Game_Skill_ActiveSkillSupport_Serializer
    {
        // Register
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            // Registers the support skill with full and delta packers, then overrides equality for
            // delta change checks.
            Packer<ActiveSkillSupport>.RegisterWriter(Write);
            DeltaWriteFunc<ActiveSkillSupport> delegate_2_type = WriteDelta;
            DeltaPacker<ActiveSkillSupport>.RegisterWriter(delegate_2_type);
            NativeDeltaPacker<ActiveSkillSupport>.RegisterWriter(delegate_2_type);
            Packer<ActiveSkillSupport>.RegisterReader(Read);
            DeltaReadFunc<ActiveSkillSupport> delegate_4_type = ReadDelta;
            DeltaPacker<ActiveSkillSupport>.RegisterReader(delegate_4_type);
            NativeDeltaPacker<ActiveSkillSupport>.RegisterReader(delegate_4_type);
            PurrEquality.Override<ActiveSkillSupport>();
        }
    }
}
