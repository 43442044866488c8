using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Player.Controller.PlayerAnimation.PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    [Preserve]
    public static partial class Player_Controller_PlayerAnimation_CombatAnimationStyle_Serializer
    {
        // Register
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            // The same delta delegate serves the managed and native packers, so both paths encode
            // this style identically.
            Packer<CombatAnimationStyle>.RegisterWriter(Write);
            DeltaWriteFunc<CombatAnimationStyle> delegate_2_type = WriteDelta;
            DeltaPacker<CombatAnimationStyle>.RegisterWriter(delegate_2_type);
            NativeDeltaPacker<CombatAnimationStyle>.RegisterWriter(delegate_2_type);
            Packer<CombatAnimationStyle>.RegisterReader(Read);
            DeltaReadFunc<CombatAnimationStyle> delegate_4_type = ReadDelta;
            DeltaPacker<CombatAnimationStyle>.RegisterReader(delegate_4_type);
            NativeDeltaPacker<CombatAnimationStyle>.RegisterReader(delegate_4_type);
        }
    }
}
