/*
 * Serializes CharacterStats for PurrNet as a null marker followed by six int fields, or as
 * per-field int deltas against an earlier value. WriteDelta writes a changed flag, ORs the six
 * delta results and clears the flag if none changed. ReadDelta reads the flag first and then
 * either decodes six deltas against oldValue or copies oldValue. Registration installs the methods
 * into Packer, DeltaPacker and NativeDeltaPacker and calls PurrEquality.Override.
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
    public static partial class CharacterStats_Serializer
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, global::CharacterStats value)
        {
            // The fields follow the null marker in declaration order; the readers keep that order.
            if (stream.WriteIsNull(value))
            {
                Packer<int>.Write(stream, value.str);
                Packer<int>.Write(stream, value.dex);
                Packer<int>.Write(stream, value.con);
                Packer<int>.Write(stream, value.intelligence);
                Packer<int>.Write(stream, value.wit);
                Packer<int>.Write(stream, value.men);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref global::CharacterStats value)
        {
            // value is passed by ref so the null check can swap the instance, and the six reads
            // then fill its fields in place.
            if (stream.ReadIsNull(ref value))
            {
                Packer<int>.Read(stream, ref value.str);
                Packer<int>.Read(stream, ref value.dex);
                Packer<int>.Read(stream, ref value.con);
                Packer<int>.Read(stream, ref value.intelligence);
                Packer<int>.Read(stream, ref value.wit);
                Packer<int>.Read(stream, ref value.men);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, global::CharacterStats oldValue, global::CharacterStats value)
        {
            // The flag is set before any field so it comes first in the stream, and its position
            // is remembered for a reset.
            int changedBitPos = stream.AdvanceOneBitAndSet();
            bool changed = default;
            // A null on either side is written whole and counts as a change.
            if (!stream.HandleNullScenarios(oldValue, value, ref changed))
                return true;
            // All six deltas are written regardless of earlier results, since ReadDelta decodes
            // six whenever the flag is set.
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.str, value.str);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.dex, value.dex);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.con, value.con);
            // For example, if intelligence goes from 30 to 32 with the rest equal, this line alone
            // turns changed true.
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.intelligence, value.intelligence);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.wit, value.wit);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.men, value.men);
            // Nothing changed: only the cleared bit stays.
            if (!changed)
            {
                stream.ResetFlagAtAndMovePosition(changedBitPos);
                return false;
            }
            // Returning true keeps the flag set, so the reader decodes the six deltas.
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, global::CharacterStats oldValue, ref global::CharacterStats value)
        {
            // ReadBit consumes the flag that WriteDelta reserved, whether set or cleared.
            if (stream.ReadBit())
            {
                if (stream.ReadIsNull(ref value))
                {
                    // Each delta uses the same field of oldValue as its baseline, so sender and
                    // receiver need matching previous values.
                    DeltaPacker<int>.ReadFunc(stream, oldValue.str, ref value.str);
                    DeltaPacker<int>.ReadFunc(stream, oldValue.dex, ref value.dex);
                    DeltaPacker<int>.ReadFunc(stream, oldValue.con, ref value.con);
                    DeltaPacker<int>.ReadFunc(stream, oldValue.intelligence, ref value.intelligence);
                    DeltaPacker<int>.ReadFunc(stream, oldValue.wit, ref value.wit);
                    DeltaPacker<int>.ReadFunc(stream, oldValue.men, ref value.men);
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
            Packer<global::CharacterStats>.RegisterWriter(Write);
            var _deltaWriterDelegate_global__CharacterStats = new DeltaWriteFunc<global::CharacterStats>(WriteDelta);
            // One shared delegate serves DeltaPacker and NativeDeltaPacker.
            DeltaPacker<global::CharacterStats>.RegisterWriter(_deltaWriterDelegate_global__CharacterStats);
            NativeDeltaPacker<global::CharacterStats>.RegisterWriter(_deltaWriterDelegate_global__CharacterStats);

            Packer<global::CharacterStats>.RegisterReader(Read);
            var _deltaReaderDelegate_global__CharacterStats = new DeltaReadFunc<global::CharacterStats>(ReadDelta);
            DeltaPacker<global::CharacterStats>.RegisterReader(_deltaReaderDelegate_global__CharacterStats);
            NativeDeltaPacker<global::CharacterStats>.RegisterReader(_deltaReaderDelegate_global__CharacterStats);

            // Called after both packer sets are registered, as in the other field-by-field
            // serializers in these files.
            PurrEquality.Override<global::CharacterStats>();
        }
    }
}
