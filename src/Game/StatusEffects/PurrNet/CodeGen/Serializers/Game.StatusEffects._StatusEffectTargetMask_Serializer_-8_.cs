/*
 * Packs StatusEffectTargetMask through PurrNet as the enum's int value. The plain pair writes or
 * reads that int. The delta pair wraps DeltaPacker<int> in one leading flag bit, set while writing
 * and cleared if the int did not change, and the reader branches on that bit. Registration binds
 * the methods to the generic packers, which ActiveSkillSupport's effectTargetMask field goes
 * through.
 */
using System.Runtime.CompilerServices;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Game.StatusEffects.PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    [Preserve]
    public static partial class Game_StatusEffects_StatusEffectTargetMask_Serializer
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, StatusEffectTargetMask value)
        {
            // The enum goes as its underlying integer.
            Packer<int>.Write(stream, (int)value);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref StatusEffectTargetMask value)
        {
            int raw = default;
            Packer<int>.Read(stream, ref raw);
            // The int is cast back as is, so any value the writer sent is kept, named or not.
            value = (StatusEffectTargetMask)raw;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, StatusEffectTargetMask oldValue, StatusEffectTargetMask value)
        {
            int changedBitPos = stream.AdvanceOneBitAndSet();
            // The result is the int delta writer's own verdict. For example, old 1 and new 1 give
            // false, so the flag is cleared and false returned.
            bool changed = DeltaPacker<int>.WriteFunc(stream, (int)oldValue, (int)value);
            if (!changed)
            {
                stream.ResetFlagAtAndMovePosition(changedBitPos);
                return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, StatusEffectTargetMask oldValue, ref StatusEffectTargetMask value)
        {
            if (stream.ReadBit())
            {
                int raw = default;
                // The delta is applied to the old value's int, so both sides must hold the same
                // old value.
                DeltaPacker<int>.ReadFunc(stream, (int)oldValue, ref raw);
                value = (StatusEffectTargetMask)raw;
            }
            else
            {
                value = Packer.Copy(ref oldValue);
            }
        }

        // Register
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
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
