/*
 * Carries PlayerCommandType values through PurrNet's BitPacker as plain ints, whole or as a delta
 * against an earlier value. Write and Read cast to and from int. WriteDelta reserves a change bit,
 * writes the int delta and clears the bit again when nothing changed, and ReadDelta reads that bit
 * first to decide between applying the delta and copying the old value. The registration method
 * hands all four methods to the generic packer tables, which is how the CommandSkill serializer
 * reaches them.
 */
using System.Runtime.CompilerServices;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Game.Skill.Enum.PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    [Preserve]
    public static partial class Game_Skill_Enum_PlayerCommandType_Serializer
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, PlayerCommandType value)
        {
            // The enum goes as its underlying integer.
            Packer<int>.Write(stream, (int)value);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref PlayerCommandType value)
        {
            int raw = default;
            Packer<int>.Read(stream, ref raw);
            // Any int casts back without a range check, so a number with no named member arrives
            // as an unnamed enum value instead of failing.
            value = (PlayerCommandType)raw;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, PlayerCommandType oldValue, PlayerCommandType value)
        {
            int changedBitPos = stream.AdvanceOneBitAndSet();
            bool changed = DeltaPacker<int>.WriteFunc(stream, (int)oldValue, (int)value);
            if (!changed)
            {
                // Old and new ints are equal, so the bit goes back to 0 and the delta is dropped;
                // ReadDelta then copies the old value.
                stream.ResetFlagAtAndMovePosition(changedBitPos);
                return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, PlayerCommandType oldValue, ref PlayerCommandType value)
        {
            if (stream.ReadBit())
            {
                int raw = default;
                DeltaPacker<int>.ReadFunc(stream, (int)oldValue, ref raw);
                value = (PlayerCommandType)raw;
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
            Packer<PlayerCommandType>.RegisterWriter(Write);
            DeltaWriteFunc<PlayerCommandType> delegate_2_type = WriteDelta;
            DeltaPacker<PlayerCommandType>.RegisterWriter(delegate_2_type);
            NativeDeltaPacker<PlayerCommandType>.RegisterWriter(delegate_2_type);
            Packer<PlayerCommandType>.RegisterReader(Read);
            DeltaReadFunc<PlayerCommandType> delegate_4_type = ReadDelta;
            DeltaPacker<PlayerCommandType>.RegisterReader(delegate_4_type);
            NativeDeltaPacker<PlayerCommandType>.RegisterReader(delegate_4_type);
        }
    }
}
