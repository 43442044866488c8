using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Sound.PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    [Preserve]
    public static partial class Sound_SFXCastSkill_Serializer
    {
        // Register
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            // The shared delta writer keeps managed and native delta output identical for this
            // sound event.
            Packer<SFXCastSkill>.RegisterWriter(Write);
            DeltaWriteFunc<SFXCastSkill> delegate_2_type = WriteDelta;
            DeltaPacker<SFXCastSkill>.RegisterWriter(delegate_2_type);
            NativeDeltaPacker<SFXCastSkill>.RegisterWriter(delegate_2_type);
            Packer<SFXCastSkill>.RegisterReader(Read);
            DeltaReadFunc<SFXCastSkill> delegate_4_type = ReadDelta;
            DeltaPacker<SFXCastSkill>.RegisterReader(delegate_4_type);
            NativeDeltaPacker<SFXCastSkill>.RegisterReader(delegate_4_type);
        }
    }
}
