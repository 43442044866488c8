/*
 * Packs DeathDropCandidate values by reaching five auto-property backing fields, for ItemId,
 * Amount, EquipmentType, IsEquipment and SourceIndex, through UnsafeAccessor methods that each
 * return a ref. Writers and readers alike go through these accessors. Write and Read move all five
 * fields with no null step. WriteDelta and ReadDelta put a change bit first and encode each field
 * against an older value. Register_Type_Generated_PurrNet installs the four methods and an
 * equality override.
 */
using System.Runtime.CompilerServices;
using PurrNet.Utils;
using Server;
using UnityEngine;
using PurrNet.Packing;
using UnityEngine.Scripting;
using PurrNet.Pooling;

namespace Server.PurrNet.CodeGen.Serializers {
    #pragma warning disable CS0472
    #pragma warning disable CS0652

    [UnityEngine.Scripting.Preserve]
    [GeneratedByIL]
    #pragma warning disable CS0169
    #pragma warning disable CS0414
    public static partial class Server_ServerBagSnapshotService_DeathDropCandidate_Serializer {
        // The weaver reaches the private fields through accessors it adds to the type; without it they
        // are reached by name.
        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "<ItemId>k__BackingField")]
        private static extern ref int ItemIdField(ref global::Server.ServerBagSnapshotService.DeathDropCandidate value);

        /// <summary>
        /// The names follow the backing-field pattern of auto-properties. Giving Amount or another
        /// property an explicit field changes the name, and the accessor then fails with
        /// MissingFieldException at its first call.
        /// </summary>
        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "<Amount>k__BackingField")]
        private static extern ref int AmountField(ref global::Server.ServerBagSnapshotService.DeathDropCandidate value);

        /// <summary>
        /// The return type must stay equal to the property's type, here the
        /// Game.Slot.Enum.EquipmentType enum.
        /// </summary>
        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "<EquipmentType>k__BackingField")]
        private static extern ref global::Game.Slot.Enum.EquipmentType EquipmentTypeField(ref global::Server.ServerBagSnapshotService.DeathDropCandidate value);

        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "<IsEquipment>k__BackingField")]
        private static extern ref bool IsEquipmentField(ref global::Server.ServerBagSnapshotService.DeathDropCandidate value);

        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "<SourceIndex>k__BackingField")]
        private static extern ref int SourceIndexField(ref global::Server.ServerBagSnapshotService.DeathDropCandidate value);

        /// <summary>
        /// value is a by-value parameter, so the refs taken here point into this method's own copy,
        /// which is only read.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, global::Server.ServerBagSnapshotService.DeathDropCandidate value) {
            // The fields in declaration order; the readers keep that order.
            Packer<int>.Write(stream, ItemIdField(ref value));
            Packer<int>.Write(stream, AmountField(ref value));
            // The enum goes through Packer<EquipmentType>, so its encoding is whatever that packer
            // registers.
            Packer<global::Game.Slot.Enum.EquipmentType>.Write(stream, EquipmentTypeField(ref value));
            Packer<bool>.Write(stream, IsEquipmentField(ref value));
            Packer<int>.Write(stream, SourceIndexField(ref value));
        }

        /// <summary>
        /// Assigns each backing field of the caller's value through ref in Write's order, so the
        /// stored values bypass any property setter.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref global::Server.ServerBagSnapshotService.DeathDropCandidate value) {
            Packer<int>.Read(stream, ref ItemIdField(ref value));
            Packer<int>.Read(stream, ref AmountField(ref value));
            Packer<global::Game.Slot.Enum.EquipmentType>.Read(stream, ref EquipmentTypeField(ref value));
            Packer<bool>.Read(stream, ref IsEquipmentField(ref value));
            Packer<int>.Read(stream, ref SourceIndexField(ref value));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, global::Server.ServerBagSnapshotService.DeathDropCandidate oldValue, global::Server.ServerBagSnapshotService.DeathDropCandidate value) {
            // The flag bit is reserved ahead of all field data, and its position is kept so it can
            // be cleared when nothing differs.
            int changedBitPos = stream.AdvanceOneBitAndSet();
            bool changed = default;
            // Both old and new values are read through the same accessors. `|=` keeps all five
            // WriteFunc calls running, so every field reaches the stream once the flag is set.
            changed |= DeltaPacker<int>.WriteFunc(stream, ItemIdField(ref oldValue), ItemIdField(ref value));
            changed |= DeltaPacker<int>.WriteFunc(stream, AmountField(ref oldValue), AmountField(ref value));
            changed |= DeltaPacker<global::Game.Slot.Enum.EquipmentType>.WriteFunc(stream, EquipmentTypeField(ref oldValue), EquipmentTypeField(ref value));
            changed |= DeltaPacker<bool>.WriteFunc(stream, IsEquipmentField(ref oldValue), IsEquipmentField(ref value));
            changed |= DeltaPacker<int>.WriteFunc(stream, SourceIndexField(ref oldValue), SourceIndexField(ref value));
            // Nothing changed: only the cleared bit stays.
            if (!changed) {
                stream.ResetFlagAtAndMovePosition(changedBitPos);
                return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, global::Server.ServerBagSnapshotService.DeathDropCandidate oldValue, ref global::Server.ServerBagSnapshotService.DeathDropCandidate value) {
            // A set bit means five delta-encoded fields follow in WriteDelta's order. Each is
            // decoded with oldValue's backing field as its base and stored through the accessor.
            if (stream.ReadBit()) {
                DeltaPacker<int>.ReadFunc(stream, ItemIdField(ref oldValue), ref ItemIdField(ref value));
                DeltaPacker<int>.ReadFunc(stream, AmountField(ref oldValue), ref AmountField(ref value));
                DeltaPacker<global::Game.Slot.Enum.EquipmentType>.ReadFunc(stream, EquipmentTypeField(ref oldValue), ref EquipmentTypeField(ref value));
                DeltaPacker<bool>.ReadFunc(stream, IsEquipmentField(ref oldValue), ref IsEquipmentField(ref value));
                DeltaPacker<int>.ReadFunc(stream, SourceIndexField(ref oldValue), ref SourceIndexField(ref value));
            } else {
                // Unchanged: a copy of the old value, sharing nothing with it.
                value = Packer.Copy(ref oldValue);
            }
        }

        /// <summary>
        /// The same delta delegates are shared by DeltaPacker and NativeDeltaPacker, and
        /// PurrEquality.Override is applied last.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet() {
            // All four of Write, WriteDelta, Read and ReadDelta must be registered so full and delta
            // packets use the same field order on both ends.
            Packer<global::Server.ServerBagSnapshotService.DeathDropCandidate>.RegisterWriter(Write);
            DeltaWriteFunc<global::Server.ServerBagSnapshotService.DeathDropCandidate> DeltaPacker0 = WriteDelta;
            DeltaPacker<global::Server.ServerBagSnapshotService.DeathDropCandidate>.RegisterWriter(DeltaPacker0);
            NativeDeltaPacker<global::Server.ServerBagSnapshotService.DeathDropCandidate>.RegisterWriter(DeltaPacker0);
            Packer<global::Server.ServerBagSnapshotService.DeathDropCandidate>.RegisterReader(Read);
            DeltaReadFunc<global::Server.ServerBagSnapshotService.DeathDropCandidate> DeltaPacker1 = ReadDelta;
            DeltaPacker<global::Server.ServerBagSnapshotService.DeathDropCandidate>.RegisterReader(DeltaPacker1);
            NativeDeltaPacker<global::Server.ServerBagSnapshotService.DeathDropCandidate>.RegisterReader(DeltaPacker1);
            PurrEquality.Override<global::Server.ServerBagSnapshotService.DeathDropCandidate>();
        }
    }

    #pragma warning restore CS0414
    #pragma warning restore CS0169
    #pragma warning restore CS0652
    #pragma warning restore CS0472
}
