using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Player.Controller.PlayerAnimation.PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    [Preserve]
    public static partial class Player_Controller_PlayerAnimation_AnimationAttack_Serializer
    {
        // Register
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            // Registers the full writer, then one delta writer shared by the managed and native
            // delta packers so both emit the same bits; readers follow the same pattern.
            Packer<AnimationAttack>.RegisterWriter(Write);
            DeltaWriteFunc<AnimationAttack> delegate_2_type = WriteDelta;
            DeltaPacker<AnimationAttack>.RegisterWriter(delegate_2_type);
            NativeDeltaPacker<AnimationAttack>.RegisterWriter(delegate_2_type);
            Packer<AnimationAttack>.RegisterReader(Read);
            DeltaReadFunc<AnimationAttack> delegate_4_type = ReadDelta;
            DeltaPacker<AnimationAttack>.RegisterReader(delegate_4_type);
            NativeDeltaPacker<AnimationAttack>.RegisterReader(delegate_4_type);
            // Makes PurrNet use its generated equality for this type, which delta sync relies on
            // to detect changes.
            PurrEquality.Override<AnimationAttack>();
        }
    }
}
