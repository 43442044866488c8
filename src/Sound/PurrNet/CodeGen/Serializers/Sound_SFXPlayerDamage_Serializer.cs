/*
 * Handles SFXPlayerDamage on PurrNet's BitPacker by sending its int value. Full writes go through
 * Packer<int>. Delta writes put one change flag ahead of the int delta and clear it again when old
 * and new match. The readers mirror both paths, and registration makes these the packers behind
 * the soundFxTarget and soundFX fields of the skill and animation serializers.
 */
using System.Runtime.CompilerServices;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Sound.PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    [Preserve]
    public static partial class Sound_SFXPlayerDamage_Serializer
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, SFXPlayerDamage value)
        {
            // The enum goes as its underlying integer.
            Packer<int>.Write(stream, (int)value);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref SFXPlayerDamage value)
        {
            int raw = default;
            Packer<int>.Read(stream, ref raw);
            // There is no check on the number, so a value outside the named members casts through
            // unchanged.
            value = (SFXPlayerDamage)raw;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, SFXPlayerDamage oldValue, SFXPlayerDamage value)
        {
            int changedBitPos = stream.AdvanceOneBitAndSet();
            bool changed = DeltaPacker<int>.WriteFunc(stream, (int)oldValue, (int)value);
            if (!changed)
            {
                // Example: old 4 and new 4 report no change, so only a 0 bit remains and false is
                // returned.
                stream.ResetFlagAtAndMovePosition(changedBitPos);
                return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, SFXPlayerDamage oldValue, ref SFXPlayerDamage value)
        {
            if (stream.ReadBit())
            {
                int raw = default;
                // The delta is decoded against the old value's int, so a reader holding a
                // different old value than the writer gets a different result.
                DeltaPacker<int>.ReadFunc(stream, (int)oldValue, ref raw);
                value = (SFXPlayerDamage)raw;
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
            Packer<SFXPlayerDamage>.RegisterWriter(Write);
            DeltaWriteFunc<SFXPlayerDamage> delegate_2_type = WriteDelta;
            DeltaPacker<SFXPlayerDamage>.RegisterWriter(delegate_2_type);
            NativeDeltaPacker<SFXPlayerDamage>.RegisterWriter(delegate_2_type);
            Packer<SFXPlayerDamage>.RegisterReader(Read);
            DeltaReadFunc<SFXPlayerDamage> delegate_4_type = ReadDelta;
            DeltaPacker<SFXPlayerDamage>.RegisterReader(delegate_4_type);
            NativeDeltaPacker<SFXPlayerDamage>.RegisterReader(delegate_4_type);
        }
    }
}
