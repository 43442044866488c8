/*
 * Packs a ServerBagSnapshotService.PlayerBagSnapshot onto a PurrNet BitPacker and reads it back,
 * either whole or as a delta against an earlier snapshot. Its seven property backing fields are
 * reached through UnsafeAccessor methods that return refs. Write and the delta writer pass the
 * current field values, while Read and ReadDelta fill the fields in place. Write pairs with Read
 * and WriteDelta pairs with ReadDelta, and each pair must visit the fields in the same order for
 * the bits to line up. A second class registers the dictionary packer for PlayerID to SlotProgress
 * maps, which the bag snapshot service serializer uses for its equipment snapshots.
 */
using System.Runtime.CompilerServices;
using PurrNet.Packing;
using UnityEngine.SceneManagement;
using PurrNet.Pooling;
using UnityEngine;
using UnityEngine.Scripting;
using PurrNet;

namespace Server.PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    [Preserve]
    public static partial class Server_ServerBagSnapshotService_PlayerBagSnapshot_Serializer
    {
        // The weaver reaches the properties' backing fields through accessors it adds to the type;
        // without it they are reached by name.
        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "<HeroId>k__BackingField")]
        private static extern ref int HeroIdField(global::Server.ServerBagSnapshotService.PlayerBagSnapshot value);

        /// <summary>
        /// Each accessor returns a ref to the named field of the snapshot it is given, so the
        /// result can be read or assigned through. The Name string must match the compiler's
        /// backing-field name exactly, or the call fails at run time.
        /// </summary>
        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "<AccountId>k__BackingField")]
        private static extern ref long AccountIdField(global::Server.ServerBagSnapshotService.PlayerBagSnapshot value);

        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "<HeroToken>k__BackingField")]
        private static extern ref string HeroTokenField(global::Server.ServerBagSnapshotService.PlayerBagSnapshot value);

        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "<PlayerLevel>k__BackingField")]
        private static extern ref int PlayerLevelField(global::Server.ServerBagSnapshotService.PlayerBagSnapshot value);

        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "<BagSlotCount>k__BackingField")]
        private static extern ref int BagSlotCountField(global::Server.ServerBagSnapshotService.PlayerBagSnapshot value);

        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "<WarehouseSlotCount>k__BackingField")]
        private static extern ref int WarehouseSlotCountField(global::Server.ServerBagSnapshotService.PlayerBagSnapshot value);

        /// <summary>
        /// Progress is handed whole to Packer and DeltaPacker of BagProgress, so its bit layout is
        /// decided by whatever is registered for that type, not here.
        /// </summary>
        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "<Progress>k__BackingField")]
        private static extern ref global::SaveData.DataStorage.BagProgress ProgressField(global::Server.ServerBagSnapshotService.PlayerBagSnapshot value);

        /// <summary>
        /// A null snapshot costs only the marker that WriteIsNull writes. Field bits follow only
        /// when WriteIsNull returns true.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static void Write(BitPacker stream, global::Server.ServerBagSnapshotService.PlayerBagSnapshot value)
        {
            // The fields follow the null marker in declaration order; the readers keep that order.
            if (stream.WriteIsNull(value))
            {
                // Swapping two of these lines without the same swap in Read, WriteDelta and
                // ReadDelta makes the reader take part of AccountId's long bits as HeroId, and
                // shifts every field after it.
                Packer<int>.Write(stream, HeroIdField(value));
                Packer<long>.Write(stream, AccountIdField(value));
                Packer<string>.Write(stream, HeroTokenField(value));
                Packer<int>.Write(stream, PlayerLevelField(value));
                Packer<int>.Write(stream, BagSlotCountField(value));
                Packer<int>.Write(stream, WarehouseSlotCountField(value));
                Packer<global::SaveData.DataStorage.BagProgress>.Write(stream, ProgressField(value));
            }
        }

        /// <summary>
        /// The parameter is passed by ref so that ReadIsNull can change which object the caller
        /// holds. When the marker says null, it returns false and no field bits are consumed.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static void Read(BitPacker stream, ref global::Server.ServerBagSnapshotService.PlayerBagSnapshot value)
        {
            if (stream.ReadIsNull(ref value))
            {
                // Each read writes straight into a field through its accessor's ref, so these
                // calls need value to refer to an object once ReadIsNull has returned true.
                Packer<int>.Read(stream, ref HeroIdField(value));
                Packer<long>.Read(stream, ref AccountIdField(value));
                Packer<string>.Read(stream, ref HeroTokenField(value));
                Packer<int>.Read(stream, ref PlayerLevelField(value));
                Packer<int>.Read(stream, ref BagSlotCountField(value));
                Packer<int>.Read(stream, ref WarehouseSlotCountField(value));
                Packer<global::SaveData.DataStorage.BagProgress>.Read(stream, ref ProgressField(value));
            }
        }

        /// <summary>
        /// Returns whether anything differs from oldValue. It also leaves a leading flag bit that
        /// ReadDelta reads first and uses to choose between decoding deltas and copying the old
        /// snapshot.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static bool WriteDelta(BitPacker stream, global::Server.ServerBagSnapshotService.PlayerBagSnapshot oldValue, global::Server.ServerBagSnapshotService.PlayerBagSnapshot value)
        {
            // The flag bit is reserved as set, and its position is kept so that it can be cleared
            // after all field comparisons are known.
            int changedBitPos = stream.AdvanceOneBitAndSet();
            bool changed = default;
            // A null on either side is written whole and counts as a change.
            if (!stream.HandleNullScenarios(oldValue, value, ref changed))
                return true;
            // The compound |= always evaluates WriteFunc, so every field writes its delta bits
            // even after an earlier field has changed. A short-circuit || would skip those writes
            // and leave ReadDelta, which reads all seven, out of step.
            changed |= DeltaPacker<int>.WriteFunc(stream, HeroIdField(oldValue), HeroIdField(value));
            changed |= DeltaPacker<long>.WriteFunc(stream, AccountIdField(oldValue), AccountIdField(value));
            changed |= DeltaPacker<string>.WriteFunc(stream, HeroTokenField(oldValue), HeroTokenField(value));
            // Example: old PlayerLevel 4, new 5, all else equal. Only this call returns true,
            // changed ends true, the flag bit stays set and the method returns true.
            changed |= DeltaPacker<int>.WriteFunc(stream, PlayerLevelField(oldValue), PlayerLevelField(value));
            changed |= DeltaPacker<int>.WriteFunc(stream, BagSlotCountField(oldValue), BagSlotCountField(value));
            changed |= DeltaPacker<int>.WriteFunc(stream, WarehouseSlotCountField(oldValue), WarehouseSlotCountField(value));
            changed |= DeltaPacker<global::SaveData.DataStorage.BagProgress>.WriteFunc(stream, ProgressField(oldValue), ProgressField(value));
            // Nothing changed: only the cleared bit stays.
            if (!changed)
            {
                stream.ResetFlagAtAndMovePosition(changedBitPos);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Mirrors WriteDelta. The first bit is the flag it left, and when that flag is set, the
        /// null marker and seven field deltas follow.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static void ReadDelta(BitPacker stream, global::Server.ServerBagSnapshotService.PlayerBagSnapshot oldValue, ref global::Server.ServerBagSnapshotService.PlayerBagSnapshot value)
        {
            if (stream.ReadBit())
            {
                // Field deltas decode into value's own fields through the ref accessors, using
                // oldValue's fields as the base. The oldValue fields are passed by value here, so
                // oldValue itself is only read.
                if (stream.ReadIsNull(ref value))
                {
                    DeltaPacker<int>.ReadFunc(stream, HeroIdField(oldValue), ref HeroIdField(value));
                    DeltaPacker<long>.ReadFunc(stream, AccountIdField(oldValue), ref AccountIdField(value));
                    DeltaPacker<string>.ReadFunc(stream, HeroTokenField(oldValue), ref HeroTokenField(value));
                    DeltaPacker<int>.ReadFunc(stream, PlayerLevelField(oldValue), ref PlayerLevelField(value));
                    DeltaPacker<int>.ReadFunc(stream, BagSlotCountField(oldValue), ref BagSlotCountField(value));
                    DeltaPacker<int>.ReadFunc(stream, WarehouseSlotCountField(oldValue), ref WarehouseSlotCountField(value));
                    DeltaPacker<global::SaveData.DataStorage.BagProgress>.ReadFunc(stream, ProgressField(oldValue), ref ProgressField(value));
                }
            }
            else
            {
                // Unchanged: a copy of the old value, sharing nothing with it.
                value = Packer.Copy(ref oldValue);
            }
        }

        /// <summary>
        /// Gives the plain pair to Packer and the delta pair to both DeltaPacker and
        /// NativeDeltaPacker. Code that packs a PlayerBagSnapshot through those generic types then
        /// reaches these methods.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<global::Server.ServerBagSnapshotService.PlayerBagSnapshot>.RegisterWriter(Write);
            // The delta writer is bound once to a typed delegate, and that same delegate instance
            // goes to both delta tables.
            DeltaWriteFunc<global::Server.ServerBagSnapshotService.PlayerBagSnapshot> __deltaWriter_global_Server_ServerBagSnapshotService_PlayerBagSnapshot = WriteDelta;
            DeltaPacker<global::Server.ServerBagSnapshotService.PlayerBagSnapshot>.RegisterWriter(__deltaWriter_global_Server_ServerBagSnapshotService_PlayerBagSnapshot);
            NativeDeltaPacker<global::Server.ServerBagSnapshotService.PlayerBagSnapshot>.RegisterWriter(__deltaWriter_global_Server_ServerBagSnapshotService_PlayerBagSnapshot);
            Packer<global::Server.ServerBagSnapshotService.PlayerBagSnapshot>.RegisterReader(Read);
            DeltaReadFunc<global::Server.ServerBagSnapshotService.PlayerBagSnapshot> __deltaReader_global_Server_ServerBagSnapshotService_PlayerBagSnapshot = ReadDelta;
            DeltaPacker<global::Server.ServerBagSnapshotService.PlayerBagSnapshot>.RegisterReader(__deltaReader_global_Server_ServerBagSnapshotService_PlayerBagSnapshot);
            NativeDeltaPacker<global::Server.ServerBagSnapshotService.PlayerBagSnapshot>.RegisterReader(__deltaReader_global_Server_ServerBagSnapshotService_PlayerBagSnapshot);
            PurrEquality.Override<global::Server.ServerBagSnapshotService.PlayerBagSnapshot>();
        }
    }
}

namespace System.Collections.Generic.PurrNet.CodeGen.Serializers
{
    /// <summary>
    /// Registers the PlayerID to SlotProgress dictionary packer. The bag snapshot service
    /// serializer writes and reads its equipment map as that dictionary type.
    /// </summary>
    [GeneratedByIL]
    [Preserve]
    public static class System_Collections_Generic_Dictionary_2_PurrNet_PlayerID_SaveData_DataStorage_SlotProgress__Serializer
    {
        [RegisterPackers(-1)]
        internal static void Register()
        {
            PackCollections.RegisterDictionary<global::PurrNet.PlayerID, global::SaveData.DataStorage.SlotProgress>();
        }
    }
}
