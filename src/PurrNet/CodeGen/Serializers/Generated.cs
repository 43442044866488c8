/*
 * Converts nineteen TOD_ types to and from a BitPacker bit stream, each in a full form
 * (Write/Read) and in a delta form measured against a previous value (WriteDelta/ReadDelta). The
 * six enum types travel as their int value; the thirteen parameter types travel as a marker from
 * WriteIsNull followed by their fields in a fixed order, and eight of those have no fields, so
 * only the marker is written. Every delta write first reserves one flag bit, then writes a delta
 * for each field, and clears that flag when nothing changed; the matching reader checks the flag
 * and either applies the deltas to the old value or copies the old value. Each class's
 * Register_Type_Generated_PurrNet hands its four methods to Packer<T>, DeltaPacker<T> and
 * NativeDeltaPacker<T>, and the parameter types also call PurrEquality.Override<T>(). The writer
 * and reader of each pair must consume the same bits in the same order, or later reads in the
 * stream come out misaligned.
 */
using System.Runtime.CompilerServices;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace PurrNet.CodeGen.Serializers
{ 

#region EnumSerializers

    [GeneratedByIL]
    [Preserve]
    public static partial class TOD_StarQualityType_Serializer
    {
        /// <summary>
        /// Full write with no flag bit and no base value, so Read needs only the stream position.
        /// The whole encoding is whatever Packer&lt;int&gt; emits for the cast value.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, TOD_StarQualityType value)
        {
            // The enum goes as its underlying integer.
            Packer<int>.Write(stream, (int)value);
        }

        /// <summary>
        /// Mirror of Write: consumes one int at the current position and overwrites value, so
        /// whatever value held on entry is ignored.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref TOD_StarQualityType value)
        {
            // A ref argument must match the parameter type exactly, so the enum cannot be passed
            // straight to Packer<int>.Read; a local int takes the bits first.
            int raw = default;
            Packer<int>.Read(stream, ref raw);
            // The cast does not check the int against the enum's named members, so a stream value
            // of 42 arrives as (TOD_StarQualityType)42 without complaint.
            value = (TOD_StarQualityType)raw;
        }

        /// <summary>
        /// Delta write against oldValue. Returns true when the int delta reports a change and false
        /// otherwise; a flag bit is spent either way, so ReadDelta must be given the same oldValue
        /// to stay aligned.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, TOD_StarQualityType oldValue, TOD_StarQualityType value)
        {
            // The flag goes ahead of the payload but its final state is only known after WriteFunc
            // has run, so its position is kept for clearing later.
            int changedBitPos = stream.AdvanceOneBitAndSet();
            // Example: old 2 and new 2 give false, and the flag is cleared below; old 2 and new 3
            // give true, and the set flag stays in front of whatever DeltaPacker<int> wrote.
            bool changed = DeltaPacker<int>.WriteFunc(stream, (int)oldValue, (int)value);
            if (!changed)
            {
                // Once the flag is cleared, ReadDelta takes its copy branch and reads no int delta
                // for this value.
                stream.ResetFlagAtAndMovePosition(changedBitPos);
                return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, TOD_StarQualityType oldValue, ref TOD_StarQualityType value)
        {
            // Consumes the flag that WriteDelta wrote first; it must be the first read for this
            // value, or every later read is shifted.
            if (stream.ReadBit())
            {
                int raw = default;
                // oldValue is the base the int delta is applied to, so the reader's old value must
                // equal the writer's, or the rebuilt enum differs.
                DeltaPacker<int>.ReadFunc(stream, (int)oldValue, ref raw);
                value = (TOD_StarQualityType)raw;
            }
            else
            {
                // Flag clear: nothing more for this value is in the stream, and value takes the
                // old value unchanged.
                value = Packer.Copy(ref oldValue);
            }
        }

        /// <summary>
        /// Registers the full pair with Packer&lt;T&gt; and the delta pair with both
        /// DeltaPacker&lt;T&gt; and NativeDeltaPacker&lt;T&gt;. Unlike the parameter-type
        /// registrations, the enum ones make no PurrEquality.Override call.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<TOD_StarQualityType>.RegisterWriter(Write);
            DeltaPacker<TOD_StarQualityType>.RegisterWriter(WriteDelta);
            // NativeDeltaPacker gets the same WriteDelta and ReadDelta as DeltaPacker, so any
            // change to the delta layout affects both at once.
            NativeDeltaPacker<TOD_StarQualityType>.RegisterWriter(WriteDelta);
            Packer<TOD_StarQualityType>.RegisterReader(Read);
            DeltaPacker<TOD_StarQualityType>.RegisterReader(ReadDelta);
            NativeDeltaPacker<TOD_StarQualityType>.RegisterReader(ReadDelta);
        }
    }

#endregion
#region TypeSerializers

    [GeneratedByIL]
    [Preserve]
    public static partial class TOD_CycleParameters_Serializer
    {
        /// <summary>
        /// Full write of a parameter value: the marker from WriteIsNull, then Hour as a float and
        /// Day, Month and Year as ints. Fields are touched only when WriteIsNull returns true, and
        /// Read calls ReadIsNull at the same spot, so both sides branch on the same marker.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, TOD_CycleParameters value)
        {
            // The fields follow the null marker in declaration order; the readers keep that order.
            if (stream.WriteIsNull(value))
            {
                // Order in the stream is Hour, Day, Month, Year. Reordering here without the same
                // change in Read, WriteDelta and ReadDelta shifts every field after the change.
                Packer<float>.Write(stream, value.Hour);
                Packer<int>.Write(stream, value.Day);
                Packer<int>.Write(stream, value.Month);
                Packer<int>.Write(stream, value.Year);
            }
        }

        /// <summary>
        /// ReadIsNull receives value by ref and so may replace it before the fields are filled in
        /// place through ref arguments.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref TOD_CycleParameters value)
        {
            if (stream.ReadIsNull(ref value))
            {
                // Same order as Write: one float, then three ints.
                Packer<float>.Read(stream, ref value.Hour);
                Packer<int>.Read(stream, ref value.Day);
                Packer<int>.Read(stream, ref value.Month);
                Packer<int>.Read(stream, ref value.Year);
            }
        }

        /// <summary>
        /// Delta write: the flag bit, then the null handling, then one delta per field against the
        /// old field, in Write's order. Returns true when anything was written as changed and false
        /// when the flag was cleared.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, TOD_CycleParameters oldValue, TOD_CycleParameters value)
        {
            // The position is kept so the flag can be cleared after all four field deltas have
            // been compared.
            int changedBitPos = stream.AdvanceOneBitAndSet();
            // Starts false. HandleNullScenarios gets it by ref, and after that each field delta
            // can only switch it on.
            bool changed = default;
            // A null on either side is written whole and counts as a change.
            if (!stream.HandleNullScenarios(oldValue, value, ref changed))
                return true;
            // A compound |= evaluates its right side every time, so each field's delta is written
            // even after an earlier field has set changed. Example: Hour going from 6.0 to 7.5
            // sets changed, yet Day going from 3 to 3 is still passed to WriteFunc, which keeps
            // the stream in step with ReadDelta, since ReadDelta calls ReadFunc for all four
            // fields.
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.Hour, value.Hour);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.Day, value.Day);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.Month, value.Month);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.Year, value.Year);
            // Nothing changed: only the cleared bit stays.
            if (!changed)
            {
                // Reached only when the null handling let the method continue and all four deltas
                // reported no change.
                stream.ResetFlagAtAndMovePosition(changedBitPos);
                return false;
            }
            // At least one field delta, or the null handling, set changed, so the set flag stays
            // in front of the deltas.
            return true;
        }

        /// <summary>
        /// Delta read: the flag, then, when it is set, the marker and four field deltas, each
        /// applied to the matching field of oldValue. The fields of oldValue here must match those
        /// the writer compared against, or the rebuilt fields differ.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, TOD_CycleParameters oldValue, ref TOD_CycleParameters value)
        {
            // Reads the flag that WriteDelta reserved first.
            if (stream.ReadBit())
            {
                // Read at the point where WriteDelta called HandleNullScenarios, so the two must
                // consume the same bits; when this returns false the field deltas are skipped,
                // matching the writer's early return.
                if (stream.ReadIsNull(ref value))
                {
                    // Each field is rebuilt from oldValue's field plus its delta, in the same
                    // order as the writer's WriteFunc calls.
                    DeltaPacker<float>.ReadFunc(stream, oldValue.Hour, ref value.Hour);
                    DeltaPacker<int>.ReadFunc(stream, oldValue.Day, ref value.Day);
                    DeltaPacker<int>.ReadFunc(stream, oldValue.Month, ref value.Month);
                    DeltaPacker<int>.ReadFunc(stream, oldValue.Year, ref value.Year);
                }
            }
            else
            {
                // Unchanged: a copy of the old value, sharing nothing with it.
                value = Packer.Copy(ref oldValue);
            }
        }

        /// <summary>
        /// Same wiring as the enum registrations, plus the PurrEquality.Override call that every
        /// parameter type here makes.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<TOD_CycleParameters>.RegisterWriter(Write);
            DeltaPacker<TOD_CycleParameters>.RegisterWriter(WriteDelta);
            NativeDeltaPacker<TOD_CycleParameters>.RegisterWriter(WriteDelta);
            Packer<TOD_CycleParameters>.RegisterReader(Read);
            DeltaPacker<TOD_CycleParameters>.RegisterReader(ReadDelta);
            NativeDeltaPacker<TOD_CycleParameters>.RegisterReader(ReadDelta);
            PurrEquality.Override<TOD_CycleParameters>();
        }
    }

    [GeneratedByIL]
    [Preserve]
    public static partial class TOD_WorldParameters_Serializer
    {
        /// <summary>
        /// The branch is empty, but the call still has to run: Read calls ReadIsNull at the same
        /// position, so the marker must be in the stream even with no fields behind it.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, TOD_WorldParameters value)
        {
            // No fields: only the null marker goes.
            if (stream.WriteIsNull(value))
            {
            }
        }

        /// <summary>
        /// Consumes the marker although no fields follow; without this call the marker's bits would
        /// be misread by whatever is read next.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref TOD_WorldParameters value)
        {
            if (stream.ReadIsNull(ref value))
            {
            }
        }

        /// <summary>
        /// With no fields, changed can become true only through HandleNullScenarios; when it stays
        /// false, the flag is cleared and false is returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, TOD_WorldParameters oldValue, TOD_WorldParameters value)
        {
            // The flag is reserved before the null handling, in the same layout as the types that
            // have fields.
            int changedBitPos = stream.AdvanceOneBitAndSet();
            bool changed = default;
            // A null on either side is written whole and counts as a change.
            if (!stream.HandleNullScenarios(oldValue, value, ref changed))
                return true;
            // Nothing changed: only the cleared bit stays.
            if (!changed)
            {
                // Clears the reserved flag, so ReadDelta will copy oldValue instead of reading a
                // marker.
                stream.ResetFlagAtAndMovePosition(changedBitPos);
                return false;
            }
            return true;
        }

        /// <summary>
        /// When the flag is set, only the marker follows; when it is clear, value becomes a copy of
        /// oldValue and nothing more is read.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, TOD_WorldParameters oldValue, ref TOD_WorldParameters value)
        {
            if (stream.ReadBit())
            {
                // Empty body, but the marker is still consumed so the position matches what
                // WriteDelta left.
                if (stream.ReadIsNull(ref value))
                {
                }
            }
            else
            {
                // Unchanged: a copy of the old value, sharing nothing with it.
                value = Packer.Copy(ref oldValue);
            }
        }

        /// <summary>
        /// Same registration as the other parameter types, including the PurrEquality.Override
        /// call.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<TOD_WorldParameters>.RegisterWriter(Write);
            DeltaPacker<TOD_WorldParameters>.RegisterWriter(WriteDelta);
            NativeDeltaPacker<TOD_WorldParameters>.RegisterWriter(WriteDelta);
            Packer<TOD_WorldParameters>.RegisterReader(Read);
            DeltaPacker<TOD_WorldParameters>.RegisterReader(ReadDelta);
            NativeDeltaPacker<TOD_WorldParameters>.RegisterReader(ReadDelta);
            PurrEquality.Override<TOD_WorldParameters>();
        }
    }
    [GeneratedByIL]
    [Preserve]
    public static partial class TOD_AtmosphereParameters_Serializer
    {
        /// <summary>
        /// Writes only the marker; Read depends on finding it at exactly this spot.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, TOD_AtmosphereParameters value)
        {
            // No fields: only the null marker goes.
            if (stream.WriteIsNull(value))
            {
            }
        }

        /// <summary>
        /// Reads the marker and nothing else; value, passed by ref, is whatever ReadIsNull leaves
        /// in it.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref TOD_AtmosphereParameters value)
        {
            if (stream.ReadIsNull(ref value))
            {
            }
        }

        /// <summary>
        /// No field deltas follow the null handling, so the result depends only on what
        /// HandleNullScenarios sets in changed, or on its early return, which always reports true.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, TOD_AtmosphereParameters oldValue, TOD_AtmosphereParameters value)
        {
            // Reserved before anything else so ReadDelta can test it first.
            int changedBitPos = stream.AdvanceOneBitAndSet();
            bool changed = default;
            // A null on either side is written whole and counts as a change.
            if (!stream.HandleNullScenarios(oldValue, value, ref changed))
                return true;
            // Nothing changed: only the cleared bit stays.
            if (!changed)
            {
                // No change: the flag is cleared and false tells the caller nothing new was
                // written.
                stream.ResetFlagAtAndMovePosition(changedBitPos);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Mirrors WriteDelta: flag first, then, if it is set, the marker alone.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, TOD_AtmosphereParameters oldValue, ref TOD_AtmosphereParameters value)
        {
            if (stream.ReadBit())
            {
                // Consumes the marker so the next value's reads start at the right bit.
                if (stream.ReadIsNull(ref value))
                {
                }
            }
            else
            {
                // Unchanged: a copy of the old value, sharing nothing with it.
                value = Packer.Copy(ref oldValue);
            }
        }

        /// <summary>
        /// Wires Write/Read into Packer&lt;T&gt; and WriteDelta/ReadDelta into both delta packers
        /// for this type.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<TOD_AtmosphereParameters>.RegisterWriter(Write);
            DeltaPacker<TOD_AtmosphereParameters>.RegisterWriter(WriteDelta);
            NativeDeltaPacker<TOD_AtmosphereParameters>.RegisterWriter(WriteDelta);
            Packer<TOD_AtmosphereParameters>.RegisterReader(Read);
            DeltaPacker<TOD_AtmosphereParameters>.RegisterReader(ReadDelta);
            NativeDeltaPacker<TOD_AtmosphereParameters>.RegisterReader(ReadDelta);
            PurrEquality.Override<TOD_AtmosphereParameters>();
        }
    }

    [GeneratedByIL]
    [Preserve]
    public static partial class TOD_DayParameters_Serializer
    {
        /// <summary>
        /// Marker only, since there are no fields to follow it.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, TOD_DayParameters value)
        {
            // No fields: only the null marker goes.
            if (stream.WriteIsNull(value))
            {
            }
        }

        /// <summary>
        /// Consumes the marker that Write put down; the empty branch still keeps the position
        /// aligned.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref TOD_DayParameters value)
        {
            if (stream.ReadIsNull(ref value))
            {
            }
        }

        /// <summary>
        /// Result is decided by the null handling alone; with both values passing it and changed
        /// still false, the flag is cleared and false returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, TOD_DayParameters oldValue, TOD_DayParameters value)
        {
            // Flag position held for the possible clear below.
            int changedBitPos = stream.AdvanceOneBitAndSet();
            bool changed = default;
            // A null on either side is written whole and counts as a change.
            if (!stream.HandleNullScenarios(oldValue, value, ref changed))
                return true;
            // Nothing changed: only the cleared bit stays.
            if (!changed)
            {
                // Clears the flag reserved at the start, leaving ReadDelta to take its copy
                // branch.
                stream.ResetFlagAtAndMovePosition(changedBitPos);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the flag and, if it is set, the marker; otherwise value is copied from oldValue.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, TOD_DayParameters oldValue, ref TOD_DayParameters value)
        {
            if (stream.ReadBit())
            {
                // Marker consumed even with nothing after it, matching WriteDelta's null handling.
                if (stream.ReadIsNull(ref value))
                {
                }
            }
            else
            {
                // Unchanged: a copy of the old value, sharing nothing with it.
                value = Packer.Copy(ref oldValue);
            }
        }

        /// <summary>
        /// Registration follows the same six-call pattern plus PurrEquality.Override.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<TOD_DayParameters>.RegisterWriter(Write);
            DeltaPacker<TOD_DayParameters>.RegisterWriter(WriteDelta);
            NativeDeltaPacker<TOD_DayParameters>.RegisterWriter(WriteDelta);
            Packer<TOD_DayParameters>.RegisterReader(Read);
            DeltaPacker<TOD_DayParameters>.RegisterReader(ReadDelta);
            NativeDeltaPacker<TOD_DayParameters>.RegisterReader(ReadDelta);
            PurrEquality.Override<TOD_DayParameters>();
        }
    }

    [GeneratedByIL]
    [Preserve]
    public static partial class TOD_NightParameters_Serializer
    {
        /// <summary>
        /// Only the marker reaches the stream for this type.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, TOD_NightParameters value)
        {
            // No fields: only the null marker goes.
            if (stream.WriteIsNull(value))
            {
            }
        }

        /// <summary>
        /// Reads back the marker written by Write and nothing more.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref TOD_NightParameters value)
        {
            if (stream.ReadIsNull(ref value))
            {
            }
        }

        /// <summary>
        /// The early return of true after HandleNullScenarios is the only way out without reaching
        /// the changed check; with no fields, changed is otherwise whatever that call set.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, TOD_NightParameters oldValue, TOD_NightParameters value)
        {
            // Flag goes first, matching the ReadBit at the start of ReadDelta.
            int changedBitPos = stream.AdvanceOneBitAndSet();
            bool changed = default;
            // A null on either side is written whole and counts as a change.
            if (!stream.HandleNullScenarios(oldValue, value, ref changed))
                return true;
            // Nothing changed: only the cleared bit stays.
            if (!changed)
            {
                // Nothing changed, so the reserved flag is cleared.
                stream.ResetFlagAtAndMovePosition(changedBitPos);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Flag, then marker when set; otherwise a copy of oldValue.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, TOD_NightParameters oldValue, ref TOD_NightParameters value)
        {
            if (stream.ReadBit())
            {
                // Keeps the reader in step with the null handling written by WriteDelta.
                if (stream.ReadIsNull(ref value))
                {
                }
            }
            else
            {
                // Unchanged: a copy of the old value, sharing nothing with it.
                value = Packer.Copy(ref oldValue);
            }
        }

        /// <summary>
        /// Same wiring as every parameter type in this region.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<TOD_NightParameters>.RegisterWriter(Write);
            DeltaPacker<TOD_NightParameters>.RegisterWriter(WriteDelta);
            NativeDeltaPacker<TOD_NightParameters>.RegisterWriter(WriteDelta);
            Packer<TOD_NightParameters>.RegisterReader(Read);
            DeltaPacker<TOD_NightParameters>.RegisterReader(ReadDelta);
            NativeDeltaPacker<TOD_NightParameters>.RegisterReader(ReadDelta);
            PurrEquality.Override<TOD_NightParameters>();
        }
    }

    [GeneratedByIL]
    [Preserve]
    public static partial class TOD_SunParameters_Serializer
    {
        /// <summary>
        /// Marker only; no fields are written.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, TOD_SunParameters value)
        {
            // No fields: only the null marker goes.
            if (stream.WriteIsNull(value))
            {
            }
        }

        /// <summary>
        /// Marker consumed to keep later reads aligned.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref TOD_SunParameters value)
        {
            if (stream.ReadIsNull(ref value))
            {
            }
        }

        /// <summary>
        /// With no field deltas, only HandleNullScenarios can mark this value as changed.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, TOD_SunParameters oldValue, TOD_SunParameters value)
        {
            // Flag reserved ahead of the null handling.
            int changedBitPos = stream.AdvanceOneBitAndSet();
            bool changed = default;
            // A null on either side is written whole and counts as a change.
            if (!stream.HandleNullScenarios(oldValue, value, ref changed))
                return true;
            // Nothing changed: only the cleared bit stays.
            if (!changed)
            {
                // Clears the flag so the reader copies oldValue.
                stream.ResetFlagAtAndMovePosition(changedBitPos);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the flag first, then the marker if the flag is set.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, TOD_SunParameters oldValue, ref TOD_SunParameters value)
        {
            if (stream.ReadBit())
            {
                // Marker consumed, mirroring HandleNullScenarios on the writer side.
                if (stream.ReadIsNull(ref value))
                {
                }
            }
            else
            {
                // Unchanged: a copy of the old value, sharing nothing with it.
                value = Packer.Copy(ref oldValue);
            }
        }

        /// <summary>
        /// Full pair to Packer&lt;T&gt;, delta pair to DeltaPacker&lt;T&gt; and
        /// NativeDeltaPacker&lt;T&gt;, then PurrEquality.Override.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<TOD_SunParameters>.RegisterWriter(Write);
            DeltaPacker<TOD_SunParameters>.RegisterWriter(WriteDelta);
            NativeDeltaPacker<TOD_SunParameters>.RegisterWriter(WriteDelta);
            Packer<TOD_SunParameters>.RegisterReader(Read);
            DeltaPacker<TOD_SunParameters>.RegisterReader(ReadDelta);
            NativeDeltaPacker<TOD_SunParameters>.RegisterReader(ReadDelta);
            PurrEquality.Override<TOD_SunParameters>();
        }
    }

    [GeneratedByIL]
    [Preserve]
    public static partial class TOD_MoonParameters_Serializer
    {
        /// <summary>
        /// Marker only, as for the other parameter types without fields.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, TOD_MoonParameters value)
        {
            // No fields: only the null marker goes.
            if (stream.WriteIsNull(value))
            {
            }
        }

        /// <summary>
        /// Reads only the marker.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref TOD_MoonParameters value)
        {
            if (stream.ReadIsNull(ref value))
            {
            }
        }

        /// <summary>
        /// Delta write for a type with no fields: flag, null handling, then the flag is cleared
        /// unless changed was set along the way.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, TOD_MoonParameters oldValue, TOD_MoonParameters value)
        {
            // Position kept for a possible clear.
            int changedBitPos = stream.AdvanceOneBitAndSet();
            bool changed = default;
            // A null on either side is written whole and counts as a change.
            if (!stream.HandleNullScenarios(oldValue, value, ref changed))
                return true;
            // Nothing changed: only the cleared bit stays.
            if (!changed)
            {
                // Clears the flag reserved at the start of this method.
                stream.ResetFlagAtAndMovePosition(changedBitPos);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Flag, then the marker if set; a clear flag copies oldValue.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, TOD_MoonParameters oldValue, ref TOD_MoonParameters value)
        {
            if (stream.ReadBit())
            {
                // Marker consumed so the stream stays aligned with the writer.
                if (stream.ReadIsNull(ref value))
                {
                }
            }
            else
            {
                // Unchanged: a copy of the old value, sharing nothing with it.
                value = Packer.Copy(ref oldValue);
            }
        }

        /// <summary>
        /// Standard registration for a parameter type, including PurrEquality.Override.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<TOD_MoonParameters>.RegisterWriter(Write);
            DeltaPacker<TOD_MoonParameters>.RegisterWriter(WriteDelta);
            NativeDeltaPacker<TOD_MoonParameters>.RegisterWriter(WriteDelta);
            Packer<TOD_MoonParameters>.RegisterReader(Read);
            DeltaPacker<TOD_MoonParameters>.RegisterReader(ReadDelta);
            NativeDeltaPacker<TOD_MoonParameters>.RegisterReader(ReadDelta);
            PurrEquality.Override<TOD_MoonParameters>();
        }
    }

    [GeneratedByIL]
    [Preserve]
    public static partial class TOD_MoonPositionType_Serializer
    {
        /// <summary>
        /// Full write with no flag bit: just the int from Packer&lt;int&gt;.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, TOD_MoonPositionType value)
        {
            // The enum goes as its underlying integer.
            Packer<int>.Write(stream, (int)value);
        }

        /// <summary>
        /// Reverses Write by reading one int at the current position; value's earlier contents are
        /// discarded.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref TOD_MoonPositionType value)
        {
            // A local int is needed because a ref argument cannot be the enum where the packer
            // expects an int.
            int raw = default;
            Packer<int>.Read(stream, ref raw);
            // The cast accepts any int, whether or not it names a member of TOD_MoonPositionType.
            value = (TOD_MoonPositionType)raw;
        }

        /// <summary>
        /// Delta against oldValue through the int delta packer; true only when that packer reports
        /// a change.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, TOD_MoonPositionType oldValue, TOD_MoonPositionType value)
        {
            // The flag is reserved before the int delta so its position is known when the result
            // comes back.
            int changedBitPos = stream.AdvanceOneBitAndSet();
            // Example: old 0 and new 1 report a change and keep the flag set; old 1 and new 1 lead
            // to the flag being cleared below.
            bool changed = DeltaPacker<int>.WriteFunc(stream, (int)oldValue, (int)value);
            if (!changed)
            {
                // Cleared flag means ReadDelta reads no int delta for this value.
                stream.ResetFlagAtAndMovePosition(changedBitPos);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the flag, then either applies the int delta to oldValue or copies oldValue.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, TOD_MoonPositionType oldValue, ref TOD_MoonPositionType value)
        {
            // First read for this value, matching the flag written first by WriteDelta.
            if (stream.ReadBit())
            {
                int raw = default;
                // The delta is applied to the int form of oldValue, so both sides must hold the
                // same old value.
                DeltaPacker<int>.ReadFunc(stream, (int)oldValue, ref raw);
                value = (TOD_MoonPositionType)raw;
            }
            else
            {
                // Nothing more was written for this value; it keeps the old value.
                value = Packer.Copy(ref oldValue);
            }
        }

        /// <summary>
        /// Enum registration: the six packer hooks with no PurrEquality.Override.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<TOD_MoonPositionType>.RegisterWriter(Write);
            DeltaPacker<TOD_MoonPositionType>.RegisterWriter(WriteDelta);
            NativeDeltaPacker<TOD_MoonPositionType>.RegisterWriter(WriteDelta);
            Packer<TOD_MoonPositionType>.RegisterReader(Read);
            DeltaPacker<TOD_MoonPositionType>.RegisterReader(ReadDelta);
            NativeDeltaPacker<TOD_MoonPositionType>.RegisterReader(ReadDelta);
        }
    }
    [GeneratedByIL]
    [Preserve]
    public static partial class TOD_StarParameters_Serializer
    {
        /// <summary>
        /// Writes just the marker from WriteIsNull.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, TOD_StarParameters value)
        {
            // No fields: only the null marker goes.
            if (stream.WriteIsNull(value))
            {
            }
        }

        /// <summary>
        /// Matching marker read with nothing after it.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref TOD_StarParameters value)
        {
            if (stream.ReadIsNull(ref value))
            {
            }
        }

        /// <summary>
        /// Only the null handling can set changed here, since no field deltas follow.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, TOD_StarParameters oldValue, TOD_StarParameters value)
        {
            // Flag reserved first, so the reader's ReadBit finds it at the start.
            int changedBitPos = stream.AdvanceOneBitAndSet();
            bool changed = default;
            // A null on either side is written whole and counts as a change.
            if (!stream.HandleNullScenarios(oldValue, value, ref changed))
                return true;
            // Nothing changed: only the cleared bit stays.
            if (!changed)
            {
                // Nothing changed: the flag is cleared and false returned.
                stream.ResetFlagAtAndMovePosition(changedBitPos);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Flag, then, if set, the marker; if not, value is copied from oldValue.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, TOD_StarParameters oldValue, ref TOD_StarParameters value)
        {
            if (stream.ReadBit())
            {
                // Marker read at the point where WriteDelta did its null handling.
                if (stream.ReadIsNull(ref value))
                {
                }
            }
            else
            {
                // Unchanged: a copy of the old value, sharing nothing with it.
                value = Packer.Copy(ref oldValue);
            }
        }

        /// <summary>
        /// Same registration as the other parameter types.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<TOD_StarParameters>.RegisterWriter(Write);
            DeltaPacker<TOD_StarParameters>.RegisterWriter(WriteDelta);
            NativeDeltaPacker<TOD_StarParameters>.RegisterWriter(WriteDelta);
            Packer<TOD_StarParameters>.RegisterReader(Read);
            DeltaPacker<TOD_StarParameters>.RegisterReader(ReadDelta);
            NativeDeltaPacker<TOD_StarParameters>.RegisterReader(ReadDelta);
            PurrEquality.Override<TOD_StarParameters>();
        }
    }

    [GeneratedByIL]
    [Preserve]
    public static partial class TOD_StarsPositionType_Serializer
    {
        /// <summary>
        /// Full write as one int, with no flag and no base value.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, TOD_StarsPositionType value)
        {
            // The enum goes as its underlying integer.
            Packer<int>.Write(stream, (int)value);
        }

        /// <summary>
        /// Reads one int back and casts it; no prior state is used.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref TOD_StarsPositionType value)
        {
            // Local int holds the bits, since ref arguments must match the packer's int type
            // exactly.
            int raw = default;
            Packer<int>.Read(stream, ref raw);
            // Any int is accepted by the cast, including values outside the enum's named members.
            value = (TOD_StarsPositionType)raw;
        }

        /// <summary>
        /// Int delta between the two enum values behind a reserved flag; returns whether the flag
        /// stays set.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, TOD_StarsPositionType oldValue, TOD_StarsPositionType value)
        {
            // The flag precedes the delta but is set before the result is known, hence the saved
            // position.
            int changedBitPos = stream.AdvanceOneBitAndSet();
            // Example: old 3 and new 3 report no change, so the flag is cleared; old 3 and new 4
            // keep it set with the delta after it.
            bool changed = DeltaPacker<int>.WriteFunc(stream, (int)oldValue, (int)value);
            if (!changed)
            {
                // With the flag cleared, ReadDelta copies oldValue and reads no delta.
                stream.ResetFlagAtAndMovePosition(changedBitPos);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the flag first, then the int delta on top of oldValue when it is set.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, TOD_StarsPositionType oldValue, ref TOD_StarsPositionType value)
        {
            if (stream.ReadBit())
            {
                int raw = default;
                // The base for the delta is oldValue as an int, the same value the writer compared
                // against.
                DeltaPacker<int>.ReadFunc(stream, (int)oldValue, ref raw);
                value = (TOD_StarsPositionType)raw;
            }
            else
            {
                // Flag clear: value keeps the old enum value.
                value = Packer.Copy(ref oldValue);
            }
        }

        /// <summary>
        /// Enum registration, without PurrEquality.Override.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<TOD_StarsPositionType>.RegisterWriter(Write);
            DeltaPacker<TOD_StarsPositionType>.RegisterWriter(WriteDelta);
            NativeDeltaPacker<TOD_StarsPositionType>.RegisterWriter(WriteDelta);
            Packer<TOD_StarsPositionType>.RegisterReader(Read);
            DeltaPacker<TOD_StarsPositionType>.RegisterReader(ReadDelta);
            NativeDeltaPacker<TOD_StarsPositionType>.RegisterReader(ReadDelta);
        }
    }

    [GeneratedByIL]
    [Preserve]
    public static partial class TOD_CloudParameters_Serializer
    {
        /// <summary>
        /// Full write: the marker, then Scattering, Brightness and Saturation as floats in that
        /// order, which every other method in this class follows.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, TOD_CloudParameters value)
        {
            // The fields follow the null marker in declaration order; the readers keep that order.
            if (stream.WriteIsNull(value))
            {
                // Wire order starts here; Read, WriteDelta and ReadDelta all expect Scattering,
                // Brightness, Saturation.
                Packer<float>.Write(stream, value.Scattering);
                Packer<float>.Write(stream, value.Brightness);
                Packer<float>.Write(stream, value.Saturation);
            }
        }

        /// <summary>
        /// ReadIsNull may replace value through its ref parameter before the three floats are read
        /// into its fields.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref TOD_CloudParameters value)
        {
            if (stream.ReadIsNull(ref value))
            {
                // Same three floats in the same order as Write.
                Packer<float>.Read(stream, ref value.Scattering);
                Packer<float>.Read(stream, ref value.Brightness);
                Packer<float>.Read(stream, ref value.Saturation);
            }
        }

        /// <summary>
        /// Flag, null handling, then a float delta per field; true when any of them reports a
        /// change.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, TOD_CloudParameters oldValue, TOD_CloudParameters value)
        {
            // Position kept so the flag can be cleared after all three comparisons.
            int changedBitPos = stream.AdvanceOneBitAndSet();
            // Starts false and is only ever switched on after this line.
            bool changed = default;
            // A null on either side is written whole and counts as a change.
            if (!stream.HandleNullScenarios(oldValue, value, ref changed))
                return true;
            // |= always runs WriteFunc, so all three deltas are written. Example: Brightness 1.0
            // to 0.8 with the other two unchanged sets changed at the second call, and Saturation
            // is still passed to WriteFunc, which ReadDelta relies on.
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.Scattering, value.Scattering);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.Brightness, value.Brightness);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.Saturation, value.Saturation);
            // Nothing changed: only the cleared bit stays.
            if (!changed)
            {
                // Reached only when the null handling let the method continue and no float delta
                // reported a change.
                stream.ResetFlagAtAndMovePosition(changedBitPos);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Flag, then marker and three float deltas applied to oldValue's fields in Write's order.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, TOD_CloudParameters oldValue, ref TOD_CloudParameters value)
        {
            // Flag written first by WriteDelta.
            if (stream.ReadBit())
            {
                // When this returns false the three deltas are not read, matching the writer's
                // early return after HandleNullScenarios.
                if (stream.ReadIsNull(ref value))
                {
                    // Each float is rebuilt from the matching field of oldValue plus its delta.
                    DeltaPacker<float>.ReadFunc(stream, oldValue.Scattering, ref value.Scattering);
                    DeltaPacker<float>.ReadFunc(stream, oldValue.Brightness, ref value.Brightness);
                    DeltaPacker<float>.ReadFunc(stream, oldValue.Saturation, ref value.Saturation);
                }
            }
            else
            {
                // Unchanged: a copy of the old value, sharing nothing with it.
                value = Packer.Copy(ref oldValue);
            }
        }

        /// <summary>
        /// Registers the four methods with the three packers and calls PurrEquality.Override for
        /// this type.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<TOD_CloudParameters>.RegisterWriter(Write);
            DeltaPacker<TOD_CloudParameters>.RegisterWriter(WriteDelta);
            NativeDeltaPacker<TOD_CloudParameters>.RegisterWriter(WriteDelta);
            Packer<TOD_CloudParameters>.RegisterReader(Read);
            DeltaPacker<TOD_CloudParameters>.RegisterReader(ReadDelta);
            NativeDeltaPacker<TOD_CloudParameters>.RegisterReader(ReadDelta);
            PurrEquality.Override<TOD_CloudParameters>();
        }
    }

    [GeneratedByIL]
    [Preserve]
    public static partial class TOD_LightParameters_Serializer
    {
        /// <summary>
        /// Full write: the marker, then UpdateInterval as the single float field.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, TOD_LightParameters value)
        {
            // The fields follow the null marker in declaration order; the readers keep that order.
            if (stream.WriteIsNull(value))
            {
                // The only field; Read, WriteDelta and ReadDelta each handle it at this same
                // position.
                Packer<float>.Write(stream, value.UpdateInterval);
            }
        }

        /// <summary>
        /// Reads the marker through ReadIsNull, then the float into value.UpdateInterval by ref.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref TOD_LightParameters value)
        {
            if (stream.ReadIsNull(ref value))
            {
                // The float written by Write, read at the same position.
                Packer<float>.Read(stream, ref value.UpdateInterval);
            }
        }

        /// <summary>
        /// Flag, null handling, then a single float delta; true when that delta or the null
        /// handling reports a change.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, TOD_LightParameters oldValue, TOD_LightParameters value)
        {
            // Flag position kept for the clear below.
            int changedBitPos = stream.AdvanceOneBitAndSet();
            // Only HandleNullScenarios and the one field delta can turn this on.
            bool changed = default;
            // A null on either side is written whole and counts as a change.
            if (!stream.HandleNullScenarios(oldValue, value, ref changed))
                return true;
            // Example: UpdateInterval 0.5 to 0.5 leaves changed false and the flag is cleared; 0.5
            // to 1.0 sets it.
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.UpdateInterval, value.UpdateInterval);
            // Nothing changed: only the cleared bit stays.
            if (!changed)
            {
                // Clears the reserved flag so ReadDelta copies oldValue.
                stream.ResetFlagAtAndMovePosition(changedBitPos);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Flag, then, when it is set, the marker and one float delta applied to
        /// oldValue.UpdateInterval.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, TOD_LightParameters oldValue, ref TOD_LightParameters value)
        {
            if (stream.ReadBit())
            {
                // Marker read where WriteDelta did its null handling; a false result skips the
                // field delta.
                if (stream.ReadIsNull(ref value))
                {
                    // Rebuilds UpdateInterval from oldValue's field and the delta.
                    DeltaPacker<float>.ReadFunc(stream, oldValue.UpdateInterval, ref value.UpdateInterval);
                }
            }
            else
            {
                // Unchanged: a copy of the old value, sharing nothing with it.
                value = Packer.Copy(ref oldValue);
            }
        }

        /// <summary>
        /// Parameter-type registration, including PurrEquality.Override.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<TOD_LightParameters>.RegisterWriter(Write);
            DeltaPacker<TOD_LightParameters>.RegisterWriter(WriteDelta);
            NativeDeltaPacker<TOD_LightParameters>.RegisterWriter(WriteDelta);
            Packer<TOD_LightParameters>.RegisterReader(Read);
            DeltaPacker<TOD_LightParameters>.RegisterReader(ReadDelta);
            NativeDeltaPacker<TOD_LightParameters>.RegisterReader(ReadDelta);
            PurrEquality.Override<TOD_LightParameters>();
        }
    }

    [GeneratedByIL]
    [Preserve]
    public static partial class TOD_FogParameters_Serializer
    {
        /// <summary>
        /// Marker only, since this type has no fields to write.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, TOD_FogParameters value)
        {
            // No fields: only the null marker goes.
            if (stream.WriteIsNull(value))
            {
            }
        }

        /// <summary>
        /// Consumes the marker; nothing follows it for this type.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref TOD_FogParameters value)
        {
            if (stream.ReadIsNull(ref value))
            {
            }
        }

        /// <summary>
        /// No field deltas, so the outcome rests on HandleNullScenarios: its early return gives
        /// true; otherwise changed decides.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, TOD_FogParameters oldValue, TOD_FogParameters value)
        {
            // Flag reserved ahead of the null handling.
            int changedBitPos = stream.AdvanceOneBitAndSet();
            bool changed = default;
            // A null on either side is written whole and counts as a change.
            if (!stream.HandleNullScenarios(oldValue, value, ref changed))
                return true;
            // Nothing changed: only the cleared bit stays.
            if (!changed)
            {
                // Clears the flag so the reader copies oldValue.
                stream.ResetFlagAtAndMovePosition(changedBitPos);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Flag first; marker if it is set; otherwise a copy of oldValue.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, TOD_FogParameters oldValue, ref TOD_FogParameters value)
        {
            if (stream.ReadBit())
            {
                // Consumes the marker to keep the reader aligned with WriteDelta.
                if (stream.ReadIsNull(ref value))
                {
                }
            }
            else
            {
                // Unchanged: a copy of the old value, sharing nothing with it.
                value = Packer.Copy(ref oldValue);
            }
        }

        /// <summary>
        /// Same registration as the other parameter types.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<TOD_FogParameters>.RegisterWriter(Write);
            DeltaPacker<TOD_FogParameters>.RegisterWriter(WriteDelta);
            NativeDeltaPacker<TOD_FogParameters>.RegisterWriter(WriteDelta);
            Packer<TOD_FogParameters>.RegisterReader(Read);
            DeltaPacker<TOD_FogParameters>.RegisterReader(ReadDelta);
            NativeDeltaPacker<TOD_FogParameters>.RegisterReader(ReadDelta);
            PurrEquality.Override<TOD_FogParameters>();
        }
    }

    [GeneratedByIL]
    [Preserve]
    public static partial class TOD_FogType_Serializer
    {
        /// <summary>
        /// Full write as a single int with no flag.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, TOD_FogType value)
        {
            // The enum goes as its underlying integer.
            Packer<int>.Write(stream, (int)value);
        }

        /// <summary>
        /// Reads one int and casts it back; value's prior contents are not used.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref TOD_FogType value)
        {
            // Local int needed because ref arguments must match the int parameter exactly.
            int raw = default;
            Packer<int>.Read(stream, ref raw);
            // The cast keeps any int, whether or not it names a TOD_FogType member.
            value = (TOD_FogType)raw;
        }

        /// <summary>
        /// Int delta behind a reserved flag; returns true only when the int packer reports a
        /// change.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, TOD_FogType oldValue, TOD_FogType value)
        {
            // Saved so the flag can be cleared once WriteFunc's result is known.
            int changedBitPos = stream.AdvanceOneBitAndSet();
            // Example: old 1 and new 2 report a change and the flag stays; equal values lead to
            // the clear below.
            bool changed = DeltaPacker<int>.WriteFunc(stream, (int)oldValue, (int)value);
            if (!changed)
            {
                // Cleared flag tells ReadDelta no delta follows.
                stream.ResetFlagAtAndMovePosition(changedBitPos);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Flag, then either the int delta on oldValue or a copy of oldValue.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, TOD_FogType oldValue, ref TOD_FogType value)
        {
            // Matches the flag written first by WriteDelta.
            if (stream.ReadBit())
            {
                int raw = default;
                // oldValue as an int is the base the delta is applied to.
                DeltaPacker<int>.ReadFunc(stream, (int)oldValue, ref raw);
                value = (TOD_FogType)raw;
            }
            else
            {
                // Flag clear: value keeps the old enum value.
                value = Packer.Copy(ref oldValue);
            }
        }

        /// <summary>
        /// Enum registration, with no PurrEquality.Override call.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<TOD_FogType>.RegisterWriter(Write);
            DeltaPacker<TOD_FogType>.RegisterWriter(WriteDelta);
            NativeDeltaPacker<TOD_FogType>.RegisterWriter(WriteDelta);
            Packer<TOD_FogType>.RegisterReader(Read);
            DeltaPacker<TOD_FogType>.RegisterReader(ReadDelta);
            NativeDeltaPacker<TOD_FogType>.RegisterReader(ReadDelta);
        }
    }

    [GeneratedByIL]
    [Preserve]
    public static partial class TOD_AmbientParameters_Serializer
    {
        /// <summary>
        /// Full write: the marker, then UpdateInterval as the only float field.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, TOD_AmbientParameters value)
        {
            // The fields follow the null marker in declaration order; the readers keep that order.
            if (stream.WriteIsNull(value))
            {
                // The single field; every other method here handles it at this same position.
                Packer<float>.Write(stream, value.UpdateInterval);
            }
        }

        /// <summary>
        /// ReadIsNull may replace value through its ref parameter, then the float is read into its
        /// field.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref TOD_AmbientParameters value)
        {
            if (stream.ReadIsNull(ref value))
            {
                // Reads the float Write put after the marker.
                Packer<float>.Read(stream, ref value.UpdateInterval);
            }
        }

        /// <summary>
        /// Flag, null handling, then one float delta; true when anything was marked changed.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, TOD_AmbientParameters oldValue, TOD_AmbientParameters value)
        {
            // Position kept for the possible clear.
            int changedBitPos = stream.AdvanceOneBitAndSet();
            // Switched on only by HandleNullScenarios or the field delta.
            bool changed = default;
            // A null on either side is written whole and counts as a change.
            if (!stream.HandleNullScenarios(oldValue, value, ref changed))
                return true;
            // Example: UpdateInterval 2.0 to 2.0 keeps changed false; 2.0 to 3.0 sets it.
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.UpdateInterval, value.UpdateInterval);
            // Nothing changed: only the cleared bit stays.
            if (!changed)
            {
                // Clears the reserved flag, so the reader copies oldValue.
                stream.ResetFlagAtAndMovePosition(changedBitPos);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Flag, then marker and one float delta applied to oldValue.UpdateInterval.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, TOD_AmbientParameters oldValue, ref TOD_AmbientParameters value)
        {
            if (stream.ReadBit())
            {
                // False here skips the field delta, matching the writer's early return after the
                // null handling.
                if (stream.ReadIsNull(ref value))
                {
                    // Rebuilds the field from oldValue's UpdateInterval and the delta.
                    DeltaPacker<float>.ReadFunc(stream, oldValue.UpdateInterval, ref value.UpdateInterval);
                }
            }
            else
            {
                // Unchanged: a copy of the old value, sharing nothing with it.
                value = Packer.Copy(ref oldValue);
            }
        }

        /// <summary>
        /// Registers with all three packers and calls PurrEquality.Override.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<TOD_AmbientParameters>.RegisterWriter(Write);
            DeltaPacker<TOD_AmbientParameters>.RegisterWriter(WriteDelta);
            NativeDeltaPacker<TOD_AmbientParameters>.RegisterWriter(WriteDelta);
            Packer<TOD_AmbientParameters>.RegisterReader(Read);
            DeltaPacker<TOD_AmbientParameters>.RegisterReader(ReadDelta);
            NativeDeltaPacker<TOD_AmbientParameters>.RegisterReader(ReadDelta);
            PurrEquality.Override<TOD_AmbientParameters>();
        }
    }

    [GeneratedByIL]
    [Preserve]
    public static partial class TOD_AmbientType_Serializer
    {
        /// <summary>
        /// Full write as one int, with no flag bit.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, TOD_AmbientType value)
        {
            // The enum goes as its underlying integer.
            Packer<int>.Write(stream, (int)value);
        }

        /// <summary>
        /// Reads one int and casts it; value's prior contents are overwritten.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref TOD_AmbientType value)
        {
            // Local int is needed because the ref argument must be an int, not the enum.
            int raw = default;
            Packer<int>.Read(stream, ref raw);
            // Any int is accepted by the cast, named member or not.
            value = (TOD_AmbientType)raw;
        }

        /// <summary>
        /// Int delta behind a flag; returns whether the flag stays set.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, TOD_AmbientType oldValue, TOD_AmbientType value)
        {
            // Flag reserved first, with its position kept for clearing.
            int changedBitPos = stream.AdvanceOneBitAndSet();
            // Example: old 0 and new 0 report no change and the flag is cleared; old 0 and new 2
            // keep it set.
            bool changed = DeltaPacker<int>.WriteFunc(stream, (int)oldValue, (int)value);
            if (!changed)
            {
                // With the flag cleared, ReadDelta reads no int delta.
                stream.ResetFlagAtAndMovePosition(changedBitPos);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Flag, then the int delta on oldValue, or a copy of oldValue when the flag is clear.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, TOD_AmbientType oldValue, ref TOD_AmbientType value)
        {
            // Reads the flag WriteDelta reserved first.
            if (stream.ReadBit())
            {
                int raw = default;
                // The delta is applied to oldValue's int form, which must match the writer's.
                DeltaPacker<int>.ReadFunc(stream, (int)oldValue, ref raw);
                value = (TOD_AmbientType)raw;
            }
            else
            {
                // No delta in the stream: value keeps the old value.
                value = Packer.Copy(ref oldValue);
            }
        }

        /// <summary>
        /// Enum registration without PurrEquality.Override.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<TOD_AmbientType>.RegisterWriter(Write);
            DeltaPacker<TOD_AmbientType>.RegisterWriter(WriteDelta);
            NativeDeltaPacker<TOD_AmbientType>.RegisterWriter(WriteDelta);
            Packer<TOD_AmbientType>.RegisterReader(Read);
            DeltaPacker<TOD_AmbientType>.RegisterReader(ReadDelta);
            NativeDeltaPacker<TOD_AmbientType>.RegisterReader(ReadDelta);
        }
    }

    [GeneratedByIL]
    [Preserve]
    public static partial class TOD_ReflectionParameters_Serializer
    {
        /// <summary>
        /// Full write: the marker, then the single float field UpdateInterval.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, TOD_ReflectionParameters value)
        {
            // The fields follow the null marker in declaration order; the readers keep that order.
            if (stream.WriteIsNull(value))
            {
                // Only field; Read, WriteDelta and ReadDelta all expect it right after the marker.
                Packer<float>.Write(stream, value.UpdateInterval);
            }
        }

        /// <summary>
        /// ReadIsNull gets value by ref and may replace it; the float then fills its field.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref TOD_ReflectionParameters value)
        {
            if (stream.ReadIsNull(ref value))
            {
                // Same float, at the same position Write used.
                Packer<float>.Read(stream, ref value.UpdateInterval);
            }
        }

        /// <summary>
        /// Flag, null handling, then one float delta; true when a change was recorded.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, TOD_ReflectionParameters oldValue, TOD_ReflectionParameters value)
        {
            // Position kept so the flag can be cleared after the comparison.
            int changedBitPos = stream.AdvanceOneBitAndSet();
            // Set only by the null handling or the single field delta.
            bool changed = default;
            // A null on either side is written whole and counts as a change.
            if (!stream.HandleNullScenarios(oldValue, value, ref changed))
                return true;
            // Example: UpdateInterval 1.0 to 1.0 keeps changed false and the flag is cleared; 1.0
            // to 0.25 sets it.
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.UpdateInterval, value.UpdateInterval);
            // Nothing changed: only the cleared bit stays.
            if (!changed)
            {
                // Clears the flag reserved at the start, so the reader copies oldValue.
                stream.ResetFlagAtAndMovePosition(changedBitPos);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Flag, then marker and one float delta applied to oldValue.UpdateInterval.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, TOD_ReflectionParameters oldValue, ref TOD_ReflectionParameters value)
        {
            if (stream.ReadBit())
            {
                // A false result skips the delta, matching the writer's early return.
                if (stream.ReadIsNull(ref value))
                {
                    // Rebuilds UpdateInterval from the old field plus the delta.
                    DeltaPacker<float>.ReadFunc(stream, oldValue.UpdateInterval, ref value.UpdateInterval);
                }
            }
            else
            {
                // Unchanged: a copy of the old value, sharing nothing with it.
                value = Packer.Copy(ref oldValue);
            }
        }

        /// <summary>
        /// Registers with the three packers and calls PurrEquality.Override for this type.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<TOD_ReflectionParameters>.RegisterWriter(Write);
            DeltaPacker<TOD_ReflectionParameters>.RegisterWriter(WriteDelta);
            NativeDeltaPacker<TOD_ReflectionParameters>.RegisterWriter(WriteDelta);
            Packer<TOD_ReflectionParameters>.RegisterReader(Read);
            DeltaPacker<TOD_ReflectionParameters>.RegisterReader(ReadDelta);
            NativeDeltaPacker<TOD_ReflectionParameters>.RegisterReader(ReadDelta);
            PurrEquality.Override<TOD_ReflectionParameters>();
        }
    }

    [GeneratedByIL]
    [Preserve]
    public static partial class TOD_ReflectionType_Serializer
    {
        /// <summary>
        /// Full write as a single int with no flag.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, TOD_ReflectionType value)
        {
            // The enum goes as its underlying integer.
            Packer<int>.Write(stream, (int)value);
        }

        /// <summary>
        /// Reads one int and casts it back, ignoring value's earlier contents.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref TOD_ReflectionType value)
        {
            // Local int is needed because the ref argument must match the packer's int type.
            int raw = default;
            Packer<int>.Read(stream, ref raw);
            // The cast accepts ints that name no TOD_ReflectionType member as well.
            value = (TOD_ReflectionType)raw;
        }

        /// <summary>
        /// Int delta against oldValue behind a reserved flag; true only when the int packer reports
        /// a change.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, TOD_ReflectionType oldValue, TOD_ReflectionType value)
        {
            // Position saved because the flag's final state is known only after WriteFunc returns.
            int changedBitPos = stream.AdvanceOneBitAndSet();
            // Example: old 1 and new 1 report no change, so the flag is cleared; old 1 and new 0
            // keep it set.
            bool changed = DeltaPacker<int>.WriteFunc(stream, (int)oldValue, (int)value);
            if (!changed)
            {
                // Cleared flag: ReadDelta will copy oldValue and read no delta.
                stream.ResetFlagAtAndMovePosition(changedBitPos);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Flag first, then the int delta on oldValue or a copy of oldValue.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, TOD_ReflectionType oldValue, ref TOD_ReflectionType value)
        {
            // Consumes the flag written first by WriteDelta.
            if (stream.ReadBit())
            {
                int raw = default;
                // oldValue's int form is the base; the writer's and reader's old values must
                // agree.
                DeltaPacker<int>.ReadFunc(stream, (int)oldValue, ref raw);
                value = (TOD_ReflectionType)raw;
            }
            else
            {
                // Flag clear: value keeps the old enum value.
                value = Packer.Copy(ref oldValue);
            }
        }

        /// <summary>
        /// Last enum registration: the six packer hooks, with no PurrEquality.Override.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<TOD_ReflectionType>.RegisterWriter(Write);
            DeltaPacker<TOD_ReflectionType>.RegisterWriter(WriteDelta);
            NativeDeltaPacker<TOD_ReflectionType>.RegisterWriter(WriteDelta);
            Packer<TOD_ReflectionType>.RegisterReader(Read);
            DeltaPacker<TOD_ReflectionType>.RegisterReader(ReadDelta);
            NativeDeltaPacker<TOD_ReflectionType>.RegisterReader(ReadDelta);
        }
    }

#endregion
}
