/*
 * Sends CombatAnimationStyle through PurrNet as an int, whole or as a change from a previous
 * value. The delta writer reserves one flag bit, lets DeltaPacker<int> write the difference, and
 * rewinds to a cleared bit when the ints match. The delta reader reads the bit and either decodes
 * against the old int or keeps the old value. Registration binds these methods for the type, which
 * is also the key type of a Dictionary registered among the collection serializers.
 */
using System.Runtime.CompilerServices;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Player.Controller.PlayerAnimation.PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    [Preserve]
    public static partial class Player_Controller_PlayerAnimation_CombatAnimationStyle_Serializer
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, CombatAnimationStyle value)
        {
            // The enum goes as its underlying integer.
            Packer<int>.Write(stream, (int)value);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref CombatAnimationStyle value)
        {
            int raw = default;
            Packer<int>.Read(stream, ref raw);
            // Ints with no named member still cast, so the result can be an unnamed style.
            value = (CombatAnimationStyle)raw;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, CombatAnimationStyle oldValue, CombatAnimationStyle value)
        {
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
        public static void ReadDelta(BitPacker stream, CombatAnimationStyle oldValue, ref CombatAnimationStyle value)
        {
            if (stream.ReadBit())
            {
                int raw = default;
                // Decodes against the old int, which must match the one WriteDelta compared with.
                DeltaPacker<int>.ReadFunc(stream, (int)oldValue, ref raw);
                value = (CombatAnimationStyle)raw;
            }
            else
            {
                // The flag was 0, so nothing follows in the stream for this value.
                value = Packer.Copy(ref oldValue);
            }
        }

        // Register
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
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
