/*
 * Packs EnemyStatus.Attribute objects field by field: six ints (hp, mp, atk, def, accuracy,
 * evasion) followed by four floats (criticalRate, atkSpd, atkRange, movespd). Write and Read send
 * or restore every field after a null marker. WriteDelta and ReadDelta walk the same ten fields
 * through the int and float delta packers against an older value. The delta form opens with one
 * change bit, which WriteDelta clears and rewinds to when no field differs, and which ReadDelta
 * uses to choose between decoding and copying. The registration method connects all four methods
 * and the type's equality override.
 */
using System;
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
    public static partial class EnemyStatus_Attribute_Serializer
    {
        /// <summary>
        /// Moving, adding or dropping a field here without the same change in Read and in both
        /// delta methods shifts every later field. For example, swapping hp and mp would read each
        /// into the other.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, EnemyStatus.Attribute value)
        {
            // The fields follow the null marker in declaration order; the readers keep that order.
            if (stream.WriteIsNull(value))
            {
                Packer<int>.Write(stream, value.hp);
                Packer<int>.Write(stream, value.mp);
                Packer<int>.Write(stream, value.atk);
                Packer<int>.Write(stream, value.def);
                Packer<int>.Write(stream, value.accuracy);
                Packer<int>.Write(stream, value.evasion);
                Packer<float>.Write(stream, value.criticalRate);
                Packer<float>.Write(stream, value.atkSpd);
                Packer<float>.Write(stream, value.atkRange);
                Packer<float>.Write(stream, value.movespd);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref EnemyStatus.Attribute value)
        {
            // Fields are filled in place, through ref, on the instance that ReadIsNull leaves in
            // value, in the order Write used.
            if (stream.ReadIsNull(ref value))
            {
                Packer<int>.Read(stream, ref value.hp);
                Packer<int>.Read(stream, ref value.mp);
                Packer<int>.Read(stream, ref value.atk);
                Packer<int>.Read(stream, ref value.def);
                Packer<int>.Read(stream, ref value.accuracy);
                Packer<int>.Read(stream, ref value.evasion);
                Packer<float>.Read(stream, ref value.criticalRate);
                Packer<float>.Read(stream, ref value.atkSpd);
                Packer<float>.Read(stream, ref value.atkRange);
                Packer<float>.Read(stream, ref value.movespd);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, EnemyStatus.Attribute oldValue, EnemyStatus.Attribute value)
        {
            // changedBitPos marks the change bit, which is set now and cleared if no field turns
            // out to differ.
            int changedBitPos = stream.AdvanceOneBitAndSet();
            bool changed = default;
            // A null on either side is written whole and counts as a change.
            if (!stream.HandleNullScenarios(oldValue, value, ref changed))
                return true;
            // Every field delta is written even after one reports a change, because |= always
            // evaluates its right side and ReadDelta reads all ten. For example, if only hp goes
            // from 100 to 90, the first call sets changed and the other nine still append their
            // own deltas.
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.hp, value.hp);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.mp, value.mp);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.atk, value.atk);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.def, value.def);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.accuracy, value.accuracy);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.evasion, value.evasion);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.criticalRate, value.criticalRate);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.atkSpd, value.atkSpd);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.atkRange, value.atkRange);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.movespd, value.movespd);
            // Nothing changed: only the cleared bit stays.
            if (!changed)
            {
                stream.ResetFlagAtAndMovePosition(changedBitPos);
                return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, EnemyStatus.Attribute oldValue, ref EnemyStatus.Attribute value)
        {
            // A set bit means a null marker follows and then, when a value is present, the ten
            // field deltas in the writer's order.
            if (stream.ReadBit())
            {
                if (stream.ReadIsNull(ref value))
                {
                    // Each field is decoded relative to the same field of oldValue, so the reader
                    // must hold the same old value the writer compared against.
                    DeltaPacker<int>.ReadFunc(stream, oldValue.hp, ref value.hp);
                    DeltaPacker<int>.ReadFunc(stream, oldValue.mp, ref value.mp);
                    DeltaPacker<int>.ReadFunc(stream, oldValue.atk, ref value.atk);
                    DeltaPacker<int>.ReadFunc(stream, oldValue.def, ref value.def);
                    DeltaPacker<int>.ReadFunc(stream, oldValue.accuracy, ref value.accuracy);
                    DeltaPacker<int>.ReadFunc(stream, oldValue.evasion, ref value.evasion);
                    DeltaPacker<float>.ReadFunc(stream, oldValue.criticalRate, ref value.criticalRate);
                    DeltaPacker<float>.ReadFunc(stream, oldValue.atkSpd, ref value.atkSpd);
                    DeltaPacker<float>.ReadFunc(stream, oldValue.atkRange, ref value.atkRange);
                    DeltaPacker<float>.ReadFunc(stream, oldValue.movespd, ref value.movespd);
                }
            }
            else
            {
                // Unchanged: a copy of the old value, sharing nothing with it.
                value = Packer.Copy(ref oldValue);
            }
        }

        /// <summary>
        /// Registers packers for the nested EnemyStatus.Attribute type.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<EnemyStatus.Attribute>.RegisterWriter(Write);
            DeltaWriteFunc<EnemyStatus.Attribute> deltaWrite = WriteDelta;
            DeltaPacker<EnemyStatus.Attribute>.RegisterWriter(deltaWrite);
            NativeDeltaPacker<EnemyStatus.Attribute>.RegisterWriter(deltaWrite);
            Packer<EnemyStatus.Attribute>.RegisterReader(Read);
            DeltaReadFunc<EnemyStatus.Attribute> deltaRead = ReadDelta;
            DeltaPacker<EnemyStatus.Attribute>.RegisterReader(deltaRead);
            NativeDeltaPacker<EnemyStatus.Attribute>.RegisterReader(deltaRead);
            PurrEquality.Override<EnemyStatus.Attribute>();
        }
    }
}
#pragma warning restore CS0109
