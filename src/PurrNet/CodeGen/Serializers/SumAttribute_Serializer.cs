/*
 * Serializes SumAttribute for PurrNet as a null marker plus ten fields, four floats and then six
 * ints, or as per-field deltas against an earlier SumAttribute. Its layout matches the SumEquip
 * serializer field for field, and matches Attribute's without lv, exp and sp, yet each type
 * registers its own packers. WriteDelta reserves a changed flag, ORs the ten field results and
 * clears the flag if none changed. ReadDelta reads the flag and then either decodes ten deltas
 * against oldValue or copies oldValue.
 */
using PurrNet.Packing;
using UnityEngine.Scripting;
using PurrNet;
using PurrNet.Transports;
using PurrNet.Logging;
using System.Diagnostics.CodeAnalysis;
using System.Buffers;
using System.Runtime.CompilerServices;

namespace PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    [Preserve]
    public static partial class SumAttribute_Serializer
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, global::SumAttribute value)
        {
            // The fields follow the null marker in declaration order; the readers keep that order.
            if (stream.WriteIsNull(value))
            {
                Packer<float>.Write(stream, value.criticalRate);
                Packer<float>.Write(stream, value.atkSpd);
                Packer<float>.Write(stream, value.atkRange);
                Packer<float>.Write(stream, value.movespd);
                // The ints begin at hp; there is no lv field in this layout.
                Packer<int>.Write(stream, value.hp);
                Packer<int>.Write(stream, value.mp);
                Packer<int>.Write(stream, value.atk);
                Packer<int>.Write(stream, value.def);
                Packer<int>.Write(stream, value.accuracy);
                Packer<int>.Write(stream, value.evasion);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref global::SumAttribute value)
        {
            // With value passed by ref, the null check may replace it before the ten reads fill
            // its fields in place.
            if (stream.ReadIsNull(ref value))
            {
                Packer<float>.Read(stream, ref value.criticalRate);
                Packer<float>.Read(stream, ref value.atkSpd);
                Packer<float>.Read(stream, ref value.atkRange);
                Packer<float>.Read(stream, ref value.movespd);
                Packer<int>.Read(stream, ref value.hp);
                Packer<int>.Read(stream, ref value.mp);
                Packer<int>.Read(stream, ref value.atk);
                Packer<int>.Read(stream, ref value.def);
                Packer<int>.Read(stream, ref value.accuracy);
                Packer<int>.Read(stream, ref value.evasion);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, global::SumAttribute oldValue, global::SumAttribute value)
        {
            // The flag comes first, so the reader knows from one bit whether ten field deltas
            // follow.
            int changedBitPos = stream.AdvanceOneBitAndSet();
            bool changed = default;
            // A null on either side is written whole and counts as a change.
            if (!stream.HandleNullScenarios(oldValue, value, ref changed))
                return true;
            // Every delta is written even after one reports a change, because ReadDelta reads all
            // ten when the flag is set.
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.criticalRate, value.criticalRate);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.atkSpd, value.atkSpd);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.atkRange, value.atkRange);
            // For example, if movespd goes from 5 to 6 with the rest equal, this line sets changed
            // and the method returns true with the flag set.
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.movespd, value.movespd);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.hp, value.hp);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.mp, value.mp);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.atk, value.atk);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.def, value.def);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.accuracy, value.accuracy);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.evasion, value.evasion);
            // Nothing changed: only the cleared bit stays.
            if (!changed)
            {
                // Clearing at changedBitPos leaves the value as one zero bit.
                stream.ResetFlagAtAndMovePosition(changedBitPos);
                return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, global::SumAttribute oldValue, ref global::SumAttribute value)
        {
            // Reads the flag that WriteDelta reserved, before any field data.
            if (stream.ReadBit())
            {
                if (stream.ReadIsNull(ref value))
                {
                    // The baseline for each field is the same field of oldValue; in the movespd
                    // example, the old value of 5 is what 6 is decoded from.
                    DeltaPacker<float>.ReadFunc(stream, oldValue.criticalRate, ref value.criticalRate);
                    DeltaPacker<float>.ReadFunc(stream, oldValue.atkSpd, ref value.atkSpd);
                    DeltaPacker<float>.ReadFunc(stream, oldValue.atkRange, ref value.atkRange);
                    DeltaPacker<float>.ReadFunc(stream, oldValue.movespd, ref value.movespd);
                    DeltaPacker<int>.ReadFunc(stream, oldValue.hp, ref value.hp);
                    DeltaPacker<int>.ReadFunc(stream, oldValue.mp, ref value.mp);
                    DeltaPacker<int>.ReadFunc(stream, oldValue.atk, ref value.atk);
                    DeltaPacker<int>.ReadFunc(stream, oldValue.def, ref value.def);
                    DeltaPacker<int>.ReadFunc(stream, oldValue.accuracy, ref value.accuracy);
                    DeltaPacker<int>.ReadFunc(stream, oldValue.evasion, ref value.evasion);
                }
            }
            else
            {
                // Unchanged: a copy of the old value, sharing nothing with it.
                value = Packer.Copy(ref oldValue);
            }
        }

        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<global::SumAttribute>.RegisterWriter(Write);
            var _deltaWriterDelegate_global__SumAttribute = new DeltaWriteFunc<global::SumAttribute>(WriteDelta);
            // DeltaPacker and NativeDeltaPacker get the same delegate instance.
            DeltaPacker<global::SumAttribute>.RegisterWriter(_deltaWriterDelegate_global__SumAttribute);
            NativeDeltaPacker<global::SumAttribute>.RegisterWriter(_deltaWriterDelegate_global__SumAttribute);

            Packer<global::SumAttribute>.RegisterReader(Read);
            var _deltaReaderDelegate_global__SumAttribute = new DeltaReadFunc<global::SumAttribute>(ReadDelta);
            DeltaPacker<global::SumAttribute>.RegisterReader(_deltaReaderDelegate_global__SumAttribute);
            NativeDeltaPacker<global::SumAttribute>.RegisterReader(_deltaReaderDelegate_global__SumAttribute);

            // The type also gets a PurrEquality.Override call after its packers.
            PurrEquality.Override<global::SumAttribute>();
        }
    }
}
