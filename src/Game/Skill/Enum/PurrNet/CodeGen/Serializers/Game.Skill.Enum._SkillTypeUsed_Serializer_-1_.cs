/*
 * Serializes SkillTypeUsed for PurrNet by sending its int value, either in full through Write and
 * Read or as a change from a previous value through WriteDelta and ReadDelta. The delta pair
 * shares one rule: the writer leaves a single flag bit ahead of the int delta, set only if the
 * value changed, and the reader must consume that bit before anything else. Registration makes
 * these the packers behind the SkillTypeUsed field in ActiveSkillAttack.
 */
using System.Runtime.CompilerServices;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Game.Skill.Enum.PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    [Preserve]
    public static partial class Game_Skill_Enum_SkillTypeUsed_Serializer
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, SkillTypeUsed value)
        {
            // The enum goes as its underlying integer.
            Packer<int>.Write(stream, (int)value);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref SkillTypeUsed value)
        {
            int raw = default;
            Packer<int>.Read(stream, ref raw);
            value = (SkillTypeUsed)raw;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, SkillTypeUsed oldValue, SkillTypeUsed value)
        {
            int changedBitPos = stream.AdvanceOneBitAndSet();
            // Worked case: with old 2 and new 2 there is no change, so the flag is cleared below
            // and ReadDelta later reads 0 and keeps 2. With old 2 and new 5 the flag stays 1, and
            // the reader rebuilds 5 from 2 plus the delta.
            bool changed = DeltaPacker<int>.WriteFunc(stream, (int)oldValue, (int)value);
            if (!changed)
            {
                stream.ResetFlagAtAndMovePosition(changedBitPos);
                return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, SkillTypeUsed oldValue, ref SkillTypeUsed value)
        {
            if (stream.ReadBit())
            {
                int raw = default;
                DeltaPacker<int>.ReadFunc(stream, (int)oldValue, ref raw);
                value = (SkillTypeUsed)raw;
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
            Packer<SkillTypeUsed>.RegisterWriter(Write);
            DeltaWriteFunc<SkillTypeUsed> delegate_2_type = WriteDelta;
            DeltaPacker<SkillTypeUsed>.RegisterWriter(delegate_2_type);
            NativeDeltaPacker<SkillTypeUsed>.RegisterWriter(delegate_2_type);
            Packer<SkillTypeUsed>.RegisterReader(Read);
            DeltaReadFunc<SkillTypeUsed> delegate_4_type = ReadDelta;
            DeltaPacker<SkillTypeUsed>.RegisterReader(delegate_4_type);
            NativeDeltaPacker<SkillTypeUsed>.RegisterReader(delegate_4_type);
        }
    }
}
