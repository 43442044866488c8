/*
 * Packs Drop values for the network in two formats. Write and Read move item_id, percentDrop,
 * minAmount and maxAmount in one fixed order, and only when the stream's null test on the value
 * returns true. WriteDelta and ReadDelta put a change bit first and encode each field against the
 * same field of an older Drop. Register_Type_Generated_PurrNet hands the four methods to the
 * Packer, DeltaPacker and NativeDeltaPacker registries, and the class keeps no state between
 * calls.
 */
using System.Runtime.CompilerServices;
using PurrNet.Utils;
using PurrNet.Packing;
using PurrNet.CodeGen;
using UnityEngine.Scripting;
using PurrNet.Pooling;

namespace Assets.Script.Enemy.PurrNet.CodeGen.Serializers {
    #pragma warning disable CS0472
    #pragma warning disable CS0652

    [UnityEngine.Scripting.Preserve]
    [GeneratedByIL]
    #pragma warning disable CS0169
    #pragma warning disable CS0414
    public static partial class Assets_Script_Enemy_DropItem_Drop_Serializer {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, global::Assets.Script.Enemy.DropItem.Drop value) {
            // The fields follow the null marker in declaration order; the readers keep that order.
            if (stream.WriteIsNull(value)) {
                Packer<int>.Write(stream, value.item_id);
                Packer<float>.Write(stream, value.percentDrop);
                Packer<int>.Write(stream, value.minAmount);
                Packer<int>.Write(stream, value.maxAmount);
            }
        }

        /// <summary>
        /// Fills value in place through ref. Each field is overwritten from the stream in Write's
        /// order, and when ReadIsNull returns false no field is touched.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref global::Assets.Script.Enemy.DropItem.Drop value) {
            if (stream.ReadIsNull(ref value)) {
                Packer<int>.Read(stream, ref value.item_id);
                Packer<float>.Read(stream, ref value.percentDrop);
                Packer<int>.Read(stream, ref value.minAmount);
                Packer<int>.Read(stream, ref value.maxAmount);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, global::Assets.Script.Enemy.DropItem.Drop oldValue, global::Assets.Script.Enemy.DropItem.Drop value) {
            // Reserves the flag bit before any field data and keeps its position, because whether
            // anything changed is known only after all four comparisons.
            int changedBitPos = stream.AdvanceOneBitAndSet();
            bool changed = default;
            // A null on either side is written whole and counts as a change.
            if (!stream.HandleNullScenarios(oldValue, value, ref changed))
                return true;
            // The `|=` on bool evaluates both sides, so every field's WriteFunc runs and writes
            // its part even after an earlier field has set changed. A short-circuit `||` would
            // drop later fields and leave ReadDelta reading data that was never written.
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.item_id, value.item_id);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.percentDrop, value.percentDrop);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.minAmount, value.minAmount);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.maxAmount, value.maxAmount);
            // Nothing changed: only the cleared bit stays.
            if (!changed) {
                stream.ResetFlagAtAndMovePosition(changedBitPos);
                return false;
            }
            // True leaves the flag bit set, with field data after it, which is the case
            // ReadDelta's ReadBit tests for.
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, global::Assets.Script.Enemy.DropItem.Drop oldValue, ref global::Assets.Script.Enemy.DropItem.Drop value) {
            // Reads the flag bit that WriteDelta reserved. When it is set, the null test and the
            // four fields follow in WriteDelta's order, each decoded with oldValue's field as its
            // base.
            if (stream.ReadBit()) {
                if (stream.ReadIsNull(ref value)) {
                    DeltaPacker<int>.ReadFunc(stream, oldValue.item_id, ref value.item_id);
                    DeltaPacker<float>.ReadFunc(stream, oldValue.percentDrop, ref value.percentDrop);
                    DeltaPacker<int>.ReadFunc(stream, oldValue.minAmount, ref value.minAmount);
                    DeltaPacker<int>.ReadFunc(stream, oldValue.maxAmount, ref value.maxAmount);
                }
            } else {
                // Unchanged: a copy of the old value, sharing nothing with it.
                value = Packer.Copy(ref oldValue);
            }
        }

        /// <summary>
        /// Marked with RegisterPackers rather than called from this file. One WriteDelta delegate
        /// serves both DeltaPacker and NativeDeltaPacker, and one ReadDelta delegate serves both
        /// readers, so the two delta paths share one format.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet() {
            // The four packers above must agree on field order.
            Packer<global::Assets.Script.Enemy.DropItem.Drop>.RegisterWriter(Write);
            DeltaWriteFunc<global::Assets.Script.Enemy.DropItem.Drop> DeltaPacker0 = WriteDelta;
            DeltaPacker<global::Assets.Script.Enemy.DropItem.Drop>.RegisterWriter(DeltaPacker0);
            NativeDeltaPacker<global::Assets.Script.Enemy.DropItem.Drop>.RegisterWriter(DeltaPacker0);
            Packer<global::Assets.Script.Enemy.DropItem.Drop>.RegisterReader(Read);
            DeltaReadFunc<global::Assets.Script.Enemy.DropItem.Drop> DeltaPacker1 = ReadDelta;
            DeltaPacker<global::Assets.Script.Enemy.DropItem.Drop>.RegisterReader(DeltaPacker1);
            NativeDeltaPacker<global::Assets.Script.Enemy.DropItem.Drop>.RegisterReader(DeltaPacker1);
            PurrEquality.Override<global::Assets.Script.Enemy.DropItem.Drop>();
        }
    }

    #pragma warning restore CS0414
    #pragma warning restore CS0169
    #pragma warning restore CS0652
    #pragma warning restore CS0472
}
