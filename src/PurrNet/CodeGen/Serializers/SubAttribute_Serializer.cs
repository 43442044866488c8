/*
 * Packs SubAttribute objects field by field: five floats (criticalRate, atkSpd, atkRange, movespd,
 * expRate) followed by six ints (hp, mp, atk, def, accuracy, evasion). The full pair sends every
 * field after a null marker. The delta pair runs the same eleven fields through the float and int
 * delta packers against an older value, behind a single change bit that is cleared when nothing
 * differs. Several field names match EnemyStatus.Attribute, but the order differs and expRate is
 * added, so the two encodings are not interchangeable.
 */
using System.Runtime.CompilerServices;
using PurrNet.Packing;

using PurrNet;
using PurrNet.Pooling;
using PurrNet.Logging;
using PurrNet.CodeGen;
using PurrNet.Utils;
using PurrNet.Packing;
using UnityEngine;
using UnityEngine.Scripting;

#pragma warning disable CS0109 // Disable warning about redundant 'new' keyword
namespace PurrNet.CodeGen.Serializers
{
    [UnityEngine.Scripting.Preserve, GeneratedByIL]
    public static partial class SubAttribute_Serializer
    {
        /// <summary>
        /// Reordering fields here without the same change in Read, WriteDelta and ReadDelta
        /// misaligns the stream. For example, writing hp before criticalRate would make Read decode
        /// hp's encoding as criticalRate.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, SubAttribute value)
        {
            // The fields follow the null marker in declaration order; the readers keep that order.
            if (stream.WriteIsNull(value))
            {
                Packer<float>.Write(stream, value.criticalRate);
                Packer<float>.Write(stream, value.atkSpd);
                Packer<float>.Write(stream, value.atkRange);
                Packer<float>.Write(stream, value.movespd);
                Packer<float>.Write(stream, value.expRate);
                Packer<int>.Write(stream, value.hp);
                Packer<int>.Write(stream, value.mp);
                Packer<int>.Write(stream, value.atk);
                Packer<int>.Write(stream, value.def);
                Packer<int>.Write(stream, value.accuracy);
                Packer<int>.Write(stream, value.evasion);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref SubAttribute value)
        {
            // ReadIsNull gets value by ref, and the fields are then set in place on whatever
            // instance it leaves there.
            if (stream.ReadIsNull(ref value))
            {
                Packer<float>.Read(stream, ref value.criticalRate);
                Packer<float>.Read(stream, ref value.atkSpd);
                Packer<float>.Read(stream, ref value.atkRange);
                Packer<float>.Read(stream, ref value.movespd);
                Packer<float>.Read(stream, ref value.expRate);
                Packer<int>.Read(stream, ref value.hp);
                Packer<int>.Read(stream, ref value.mp);
                Packer<int>.Read(stream, ref value.atk);
                Packer<int>.Read(stream, ref value.def);
                Packer<int>.Read(stream, ref value.accuracy);
                Packer<int>.Read(stream, ref value.evasion);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, SubAttribute oldValue, SubAttribute value)
        {
            // changedBitPos records where the change bit is, so the rollback below can find it.
            int changedBitPos = stream.AdvanceOneBitAndSet();
            bool changed = default;
            // A null on either side is written whole and counts as a change.
            if (!stream.HandleNullScenarios(oldValue, value, ref changed))
                return true;
            // All eleven delta writers always run, because |= evaluates its right side each time
            // and ReadDelta expects every field's delta. For example, if only expRate changes from
            // 1.0 to 1.5, changed turns true at that call and the six int deltas still follow.
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.criticalRate, value.criticalRate);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.atkSpd, value.atkSpd);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.atkRange, value.atkRange);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.movespd, value.movespd);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.expRate, value.expRate);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.hp, value.hp);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.mp, value.mp);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.atk, value.atk);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.def, value.def);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.accuracy, value.accuracy);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.evasion, value.evasion);
            // Nothing changed: only the cleared bit stays.
            if (!changed)
            {
                stream.ResetFlagAtAndMovePosition(changedBitPos);
                return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, SubAttribute oldValue, ref SubAttribute value)
        {
            // A set bit means WriteDelta kept its output; a cleared one means no field differed.
            if (stream.ReadBit())
            {
                // When a value follows, the eleven deltas are read in the writer's order, each
                // against the matching field of oldValue.
                if (stream.ReadIsNull(ref value))
                {
                    DeltaPacker<float>.ReadFunc(stream, oldValue.criticalRate, ref value.criticalRate);
                    DeltaPacker<float>.ReadFunc(stream, oldValue.atkSpd, ref value.atkSpd);
                    DeltaPacker<float>.ReadFunc(stream, oldValue.atkRange, ref value.atkRange);
                    DeltaPacker<float>.ReadFunc(stream, oldValue.movespd, ref value.movespd);
                    DeltaPacker<float>.ReadFunc(stream, oldValue.expRate, ref value.expRate);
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

        /// <summary>
        /// Wires Write, Read and the delta pair into the packers for SubAttribute, plus its equality override.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<SubAttribute>.RegisterWriter(Write);
            DeltaWriteFunc<SubAttribute> deltaWrite = WriteDelta;
            DeltaPacker<SubAttribute>.RegisterWriter(deltaWrite);
            NativeDeltaPacker<SubAttribute>.RegisterWriter(deltaWrite);
            Packer<SubAttribute>.RegisterReader(Read);
            DeltaReadFunc<SubAttribute> deltaRead = ReadDelta;
            DeltaPacker<SubAttribute>.RegisterReader(deltaRead);
            NativeDeltaPacker<SubAttribute>.RegisterReader(deltaRead);
            PurrEquality.Override<SubAttribute>();
        }
    }
}
#pragma warning restore CS0109
