using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Game.StatusEffects.PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    [Preserve]
    public static partial class Game_StatusEffects_StatusEffectTargetMask_Serializer
    {
        // Register
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            // The mask gets the same full and delta packers as the other enums, with one shared
            // delegate per direction.
            Packer<StatusEffectTargetMask>.RegisterWriter(Write);
            DeltaWriteFunc<StatusEffectTargetMask> delegate_2_type = WriteDelta;
            DeltaPacker<StatusEffectTargetMask>.RegisterWriter(delegate_2_type);
            NativeDeltaPacker<StatusEffectTargetMask>.RegisterWriter(delegate_2_type);
            Packer<StatusEffectTargetMask>.RegisterReader(Read);
            DeltaReadFunc<StatusEffectTargetMask> delegate_4_type = ReadDelta;
            DeltaPacker<StatusEffectTargetMask>.RegisterReader(delegate_4_type);
            NativeDeltaPacker<StatusEffectTargetMask>.RegisterReader(delegate_4_type);
        }
    }
}
