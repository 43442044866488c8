/*
 * Serializes the Attribute type for PurrNet as a null marker followed by thirteen fields, four
 * floats and then nine ints, or as per-field deltas against an earlier Attribute. Write and Read
 * move the fields whole. WriteDelta reserves a changed flag, ORs every field's delta result and
 * clears the flag when none differs, and ReadDelta reads that flag before choosing between
 * decoding deltas and copying oldValue. Registration installs all four methods and calls
 * PurrEquality.Override; SumAttribute and SumEquip use the same layout without lv, exp and sp.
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
    public static partial class Attribute_Serializer
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, global::Attribute value)
        {
            // The fields follow the null marker in declaration order; the readers keep that order.
            if (stream.WriteIsNull(value))
            {
                // The four float fields come first, and the nine int fields start with lv.
                Packer<float>.Write(stream, value.criticalRate);
                Packer<float>.Write(stream, value.atkSpd);
                Packer<float>.Write(stream, value.atkRange);
                Packer<float>.Write(stream, value.movespd);
                Packer<int>.Write(stream, value.lv);
                // hp follows lv here, whereas SumAttribute and SumEquip have no lv and start their
                // ints at hp.
                Packer<int>.Write(stream, value.hp);
                Packer<int>.Write(stream, value.mp);
                Packer<int>.Write(stream, value.atk);
                Packer<int>.Write(stream, value.def);
                Packer<int>.Write(stream, value.accuracy);
                Packer<int>.Write(stream, value.evasion);
                Packer<int>.Write(stream, value.exp);
                Packer<int>.Write(stream, value.sp);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref global::Attribute value)
        {
            // Reads land directly in value's fields by ref, and passing value by ref also lets the
            // null check replace the instance first.
            if (stream.ReadIsNull(ref value))
            {
                Packer<float>.Read(stream, ref value.criticalRate);
                Packer<float>.Read(stream, ref value.atkSpd);
                Packer<float>.Read(stream, ref value.atkRange);
                Packer<float>.Read(stream, ref value.movespd);
                Packer<int>.Read(stream, ref value.lv);
                Packer<int>.Read(stream, ref value.hp);
                Packer<int>.Read(stream, ref value.mp);
                Packer<int>.Read(stream, ref value.atk);
                Packer<int>.Read(stream, ref value.def);
                Packer<int>.Read(stream, ref value.accuracy);
                Packer<int>.Read(stream, ref value.evasion);
                Packer<int>.Read(stream, ref value.exp);
                Packer<int>.Read(stream, ref value.sp);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, global::Attribute oldValue, global::Attribute value)
        {
            // The flag position is kept so it can be cleared if all thirteen field deltas report
            // no change.
            int changedBitPos = stream.AdvanceOneBitAndSet();
            bool changed = default;
            // A null on either side is written whole and counts as a change.
            if (!stream.HandleNullScenarios(oldValue, value, ref changed))
                return true;
            // Every field delta is written even after a change is found, because the reader
            // decodes all thirteen whenever the flag is set.
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.criticalRate, value.criticalRate);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.atkSpd, value.atkSpd);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.atkRange, value.atkRange);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.movespd, value.movespd);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.lv, value.lv);
            // For example, with an old hp of 500, a new hp of 480 and everything else equal, only
            // this call reports a change, which is enough for changed to end up true.
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.hp, value.hp);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.mp, value.mp);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.atk, value.atk);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.def, value.def);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.accuracy, value.accuracy);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.evasion, value.evasion);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.exp, value.exp);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.sp, value.sp);
            // Nothing changed: only the cleared bit stays.
            if (!changed)
            {
                stream.ResetFlagAtAndMovePosition(changedBitPos);
                return false;
            }
            // The flag stays set, so the reader runs the null check and then the thirteen field
            // readers.
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, global::Attribute oldValue, ref global::Attribute value)
        {
            // A clear flag means the writer left one zero bit and nothing else for this value.
            if (stream.ReadBit())
            {
                if (stream.ReadIsNull(ref value))
                {
                    // Baselines come from oldValue field by field; in the hp example, the old hp
                    // of 500 is the baseline that 480 is rebuilt from.
                    DeltaPacker<float>.ReadFunc(stream, oldValue.criticalRate, ref value.criticalRate);
                    DeltaPacker<float>.ReadFunc(stream, oldValue.atkSpd, ref value.atkSpd);
                    DeltaPacker<float>.ReadFunc(stream, oldValue.atkRange, ref value.atkRange);
                    DeltaPacker<float>.ReadFunc(stream, oldValue.movespd, ref value.movespd);
                    DeltaPacker<int>.ReadFunc(stream, oldValue.lv, ref value.lv);
                    DeltaPacker<int>.ReadFunc(stream, oldValue.hp, ref value.hp);
                    DeltaPacker<int>.ReadFunc(stream, oldValue.mp, ref value.mp);
                    DeltaPacker<int>.ReadFunc(stream, oldValue.atk, ref value.atk);
                    DeltaPacker<int>.ReadFunc(stream, oldValue.def, ref value.def);
                    DeltaPacker<int>.ReadFunc(stream, oldValue.accuracy, ref value.accuracy);
                    DeltaPacker<int>.ReadFunc(stream, oldValue.evasion, ref value.evasion);
                    DeltaPacker<int>.ReadFunc(stream, oldValue.exp, ref value.exp);
                    DeltaPacker<int>.ReadFunc(stream, oldValue.sp, ref value.sp);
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
            Packer<global::Attribute>.RegisterWriter(Write);
            var _deltaWriterDelegate_global__Attribute = new DeltaWriteFunc<global::Attribute>(WriteDelta);
            // The same delta writer delegate is registered with DeltaPacker and NativeDeltaPacker.
            DeltaPacker<global::Attribute>.RegisterWriter(_deltaWriterDelegate_global__Attribute);
            NativeDeltaPacker<global::Attribute>.RegisterWriter(_deltaWriterDelegate_global__Attribute);

            Packer<global::Attribute>.RegisterReader(Read);
            var _deltaReaderDelegate_global__Attribute = new DeltaReadFunc<global::Attribute>(ReadDelta);
            DeltaPacker<global::Attribute>.RegisterReader(_deltaReaderDelegate_global__Attribute);
            NativeDeltaPacker<global::Attribute>.RegisterReader(_deltaReaderDelegate_global__Attribute);

            // Besides the packers, the type gets a PurrEquality.Override call.
            PurrEquality.Override<global::Attribute>();
        }
    }
}
