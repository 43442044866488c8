using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Sound.PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    [Preserve]
    public static partial class Sound_SFXPlayerDamage_Serializer
    {
        // Register
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            // Full and delta writers and readers are registered in pairs; each delta writer must
            // match the delta reader registered below.
            Packer<SFXPlayerDamage>.RegisterWriter(Write);
            DeltaWriteFunc<SFXPlayerDamage> delegate_2_type = WriteDelta;
            DeltaPacker<SFXPlayerDamage>.RegisterWriter(delegate_2_type);
            NativeDeltaPacker<SFXPlayerDamage>.RegisterWriter(delegate_2_type);
            Packer<SFXPlayerDamage>.RegisterReader(Read);
            DeltaReadFunc<SFXPlayerDamage> delegate_4_type = ReadDelta;
            DeltaPacker<SFXPlayerDamage>.RegisterReader(delegate_4_type);
            NativeDeltaPacker<SFXPlayerDamage>.RegisterReader(delegate_4_type);
        }
    }
}
