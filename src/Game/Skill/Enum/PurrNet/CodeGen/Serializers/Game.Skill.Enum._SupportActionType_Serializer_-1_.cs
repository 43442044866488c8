/*
 * Moves SupportActionType values over PurrNet's BitPacker as ints. A full write costs whatever
 * Packer<int> writes. A delta write costs one flag bit, plus the int delta when the value differs
 * from the old one. Each reader mirrors its writer step for step, and the registration method
 * binds the methods to Packer, DeltaPacker and NativeDeltaPacker, so the supportActionType field
 * of ActiveSkillSupport is packed here.
 */
using System.Runtime.CompilerServices;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Game.Skill.Enum.PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    [Preserve]
    public static partial class Game_Skill_Enum_SupportActionType_Serializer
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, SupportActionType value)
        {
            // The enum goes as its underlying integer.
            Packer<int>.Write(stream, (int)value);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref SupportActionType value)
        {
            int raw = default;
            Packer<int>.Read(stream, ref raw);
            value = (SupportActionType)raw;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, SupportActionType oldValue, SupportActionType value)
        {
            // The returned position is kept so the bit can be cleared once the delta writer
            // reports its result. The bit must come before the delta because ReadDelta reads it
            // first.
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
        public static void ReadDelta(BitPacker stream, SupportActionType oldValue, ref SupportActionType value)
        {
            if (stream.ReadBit())
            {
                int raw = default;
                DeltaPacker<int>.ReadFunc(stream, (int)oldValue, ref raw);
                value = (SupportActionType)raw;
            }
            else
            {
                // No change was sent, so the old value stands; for an enum this is just the same
                // number.
                value = Packer.Copy(ref oldValue);
            }
        }

        // Register
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<SupportActionType>.RegisterWriter(Write);
            DeltaWriteFunc<SupportActionType> delegate_2_type = WriteDelta;
            DeltaPacker<SupportActionType>.RegisterWriter(delegate_2_type);
            NativeDeltaPacker<SupportActionType>.RegisterWriter(delegate_2_type);
            Packer<SupportActionType>.RegisterReader(Read);
            DeltaReadFunc<SupportActionType> delegate_4_type = ReadDelta;
            DeltaPacker<SupportActionType>.RegisterReader(delegate_4_type);
            NativeDeltaPacker<SupportActionType>.RegisterReader(delegate_4_type);
        }
    }
}
