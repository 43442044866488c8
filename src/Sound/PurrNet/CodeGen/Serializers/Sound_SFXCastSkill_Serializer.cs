/*
 * Writes and reads SFXCastSkill for PurrNet as the enum's int. The delta writer frames the int
 * delta with a leading change bit that survives only when the values differ, and the delta reader
 * consumes that bit before touching the delta. Registration binds these methods, so the
 * soundFxCast fields of ActiveSkillAttack and ActiveSkillSupport are packed here.
 */
using System.Runtime.CompilerServices;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Sound.PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    [Preserve]
    public static partial class Sound_SFXCastSkill_Serializer
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, SFXCastSkill value)
        {
            // The enum goes as its underlying integer.
            Packer<int>.Write(stream, (int)value);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref SFXCastSkill value)
        {
            int raw = default;
            Packer<int>.Read(stream, ref raw);
            // The cast accepts any int, so unknown numbers pass through as unnamed values.
            value = (SFXCastSkill)raw;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, SFXCastSkill oldValue, SFXCastSkill value)
        {
            // The flag is written before the delta because its value is decided afterwards;
            // keeping its position is what lets it be cleared later.
            int changedBitPos = stream.AdvanceOneBitAndSet();
            bool changed = DeltaPacker<int>.WriteFunc(stream, (int)oldValue, (int)value);
            if (!changed)
            {
                stream.ResetFlagAtAndMovePosition(changedBitPos);
                return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, SFXCastSkill oldValue, ref SFXCastSkill value)
        {
            if (stream.ReadBit())
            {
                int raw = default;
                DeltaPacker<int>.ReadFunc(stream, (int)oldValue, ref raw);
                value = (SFXCastSkill)raw;
            }
            else
            {
                // The flag was cleared, so the old value is kept and no delta bits are read.
                value = Packer.Copy(ref oldValue);
            }
        }

        // Register
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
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
