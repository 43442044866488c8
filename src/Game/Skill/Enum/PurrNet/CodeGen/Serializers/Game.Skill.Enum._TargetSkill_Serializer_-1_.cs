/*
 * Packs TargetSkill as its int for PurrNet, whole or as a delta. WriteDelta's boolean return tells
 * the caller whether anything changed, and the single flag bit it leaves in the stream tells
 * ReadDelta the same thing on the other end. Registration hooks these methods into the generic
 * packers used for ActiveSkillAttack's targetSkill field.
 */
using System.Runtime.CompilerServices;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Game.Skill.Enum.PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    [Preserve]
    public static partial class Game_Skill_Enum_TargetSkill_Serializer
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, TargetSkill value)
        {
            // The enum goes as its underlying integer.
            Packer<int>.Write(stream, (int)value);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref TargetSkill value)
        {
            int raw = default;
            Packer<int>.Read(stream, ref raw);
            // The cast has no range check, so an int outside the named members still becomes a
            // TargetSkill value.
            value = (TargetSkill)raw;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, TargetSkill oldValue, TargetSkill value)
        {
            int changedBitPos = stream.AdvanceOneBitAndSet();
            bool changed = DeltaPacker<int>.WriteFunc(stream, (int)oldValue, (int)value);
            if (!changed)
            {
                // The value is the same on both sides, so the flag is cleared and the position
                // moved back; the unchanged enum costs a single 0 bit.
                stream.ResetFlagAtAndMovePosition(changedBitPos);
                return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, TargetSkill oldValue, ref TargetSkill value)
        {
            if (stream.ReadBit())
            {
                int raw = default;
                DeltaPacker<int>.ReadFunc(stream, (int)oldValue, ref raw);
                value = (TargetSkill)raw;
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
            Packer<TargetSkill>.RegisterWriter(Write);
            // One delegate is built and handed to both DeltaPacker and NativeDeltaPacker, so both
            // tables write this type the same way.
            DeltaWriteFunc<TargetSkill> delegate_2_type = WriteDelta;
            DeltaPacker<TargetSkill>.RegisterWriter(delegate_2_type);
            NativeDeltaPacker<TargetSkill>.RegisterWriter(delegate_2_type);
            Packer<TargetSkill>.RegisterReader(Read);
            DeltaReadFunc<TargetSkill> delegate_4_type = ReadDelta;
            DeltaPacker<TargetSkill>.RegisterReader(delegate_4_type);
            NativeDeltaPacker<TargetSkill>.RegisterReader(delegate_4_type);
        }
    }
}
