/*
 * Packs a ServerBagSnapshotService as two dictionaries keyed by PlayerID: one of PlayerBagSnapshot
 * values and one of SlotProgress equipment data. Both dictionaries are reached through the
 * service's Purrnet_Get__ and Purrnet_Set__ methods, so each reader decodes into a local and then
 * hands it to the setter. Write/Read and WriteDelta/ReadDelta each walk the maps in the same
 * order, snapshots first and equipment second. The registration method installs all four methods
 * for the service type, and a second class registers the dictionary packer for the
 * PlayerBagSnapshot map.
 */
using System.Collections.Generic;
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
    public static class Server_ServerBagSnapshotService_Serializer
    {
        /// <summary>
        /// A null service writes only its marker and returns. Otherwise the snapshot map is written
        /// before the equipment map, and Read, WriteDelta and ReadDelta all assume that order.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, global::Server.ServerBagSnapshotService value)
        {
            if (!stream.WriteIsNull(value)) return;
            // Each map is fetched through its getter and handed whole to Packer of the dictionary
            // type, so the layout of each entry comes from the packers registered for its key and
            // value types.
            Packer<global::System.Collections.Generic.Dictionary<global::PurrNet.PlayerID, global::Server.ServerBagSnapshotService.PlayerBagSnapshot>>.Write(stream, value.Purrnet_Get__snapshots());
            Packer<global::System.Collections.Generic.Dictionary<global::PurrNet.PlayerID, global::SaveData.DataStorage.SlotProgress>>.Write(stream, value.Purrnet_Get__equipmentSnapshots());
        }

        /// <summary>
        /// Mirrors Write. For a null service, no bits beyond the marker are read.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref global::Server.ServerBagSnapshotService value)
        {
            if(!stream.ReadIsNull(ref value)) return;
            // A local is needed because Packer.Read takes a ref and the getter and setter offer
            // none. The local starts at default, so the map set on value is the one the packer
            // produced, not the one value held before.
            global::System.Collections.Generic.Dictionary<global::PurrNet.PlayerID, global::Server.ServerBagSnapshotService.PlayerBagSnapshot> _Sf_snapshots = default;
            Packer<global::System.Collections.Generic.Dictionary<global::PurrNet.PlayerID, global::Server.ServerBagSnapshotService.PlayerBagSnapshot>>.Read(stream, ref _Sf_snapshots);
            value.Purrnet_Set__snapshots(_Sf_snapshots);
            global::System.Collections.Generic.Dictionary<global::PurrNet.PlayerID, global::SaveData.DataStorage.SlotProgress> _Sf_equipmentSnapshots = default;
            Packer<global::System.Collections.Generic.Dictionary<global::PurrNet.PlayerID, global::SaveData.DataStorage.SlotProgress>>.Read(stream, ref _Sf_equipmentSnapshots);
            value.Purrnet_Set__equipmentSnapshots(_Sf_equipmentSnapshots);
        }

        /// <summary>
        /// Uses the same flag-bit contract as the snapshot serializer's WriteDelta: reserve a set
        /// bit, handle nulls, write both map deltas against oldValue's maps, then clear the bit and
        /// return false if neither map changed.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, global::Server.ServerBagSnapshotService oldValue, global::Server.ServerBagSnapshotService value)
        {
            var __deltaPosition = stream.AdvanceOneBitAndSet();
            bool __isDelta = default;
            if(!stream.HandleNullScenarios(oldValue, value, ref __isDelta)) return true;
            // Plain assignment replaces whatever HandleNullScenarios stored in __isDelta, so from
            // here the return value depends only on the two map comparisons. Both WriteFunc calls
            // always run, so both map deltas are on the stream whenever both services are
            // non-null.
            __isDelta = DeltaPacker<global::System.Collections.Generic.Dictionary<global::PurrNet.PlayerID, global::Server.ServerBagSnapshotService.PlayerBagSnapshot>>.WriteFunc(stream, oldValue.Purrnet_Get__snapshots(), value.Purrnet_Get__snapshots());
            __isDelta |= DeltaPacker<global::System.Collections.Generic.Dictionary<global::PurrNet.PlayerID, global::SaveData.DataStorage.SlotProgress>>.WriteFunc(stream, oldValue.Purrnet_Get__equipmentSnapshots(), value.Purrnet_Get__equipmentSnapshots());
            if(!__isDelta)
            {
                stream.ResetFlagAtAndMovePosition(__deltaPosition);
                return false;
            }
            return true;
        }

        /// <summary>
        /// A cleared flag means the writer found no change. The result is Packer.Copy of oldValue,
        /// and nothing more is read.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, global::Server.ServerBagSnapshotService oldValue, ref global::Server.ServerBagSnapshotService value)
        {
            if(!stream.ReadBit())
            {
                value = Packer.Copy(oldValue);
                return;
            }

            // With the flag set, the null marker follows. Each map is then decoded against
            // oldValue's map into a fresh local and given to value's setter, in the writer's
            // order.
            if(!stream.ReadIsNull(ref value)) return;
            global::System.Collections.Generic.Dictionary<global::PurrNet.PlayerID, global::Server.ServerBagSnapshotService.PlayerBagSnapshot> _dFsnapshots = default;
            DeltaPacker<global::System.Collections.Generic.Dictionary<global::PurrNet.PlayerID, global::Server.ServerBagSnapshotService.PlayerBagSnapshot>>.ReadFunc(stream, oldValue.Purrnet_Get__snapshots(), ref _dFsnapshots);
            value.Purrnet_Set__snapshots(_dFsnapshots);
            global::System.Collections.Generic.Dictionary<global::PurrNet.PlayerID, global::SaveData.DataStorage.SlotProgress> _dFequipmentSnapshots = default;
            DeltaPacker<global::System.Collections.Generic.Dictionary<global::PurrNet.PlayerID, global::SaveData.DataStorage.SlotProgress>>.ReadFunc(stream, oldValue.Purrnet_Get__equipmentSnapshots(), ref _dFequipmentSnapshots);
            value.Purrnet_Set__equipmentSnapshots(_dFequipmentSnapshots);
        }

        /// <summary>
        /// Installs the four methods for ServerBagSnapshotService, which lets the inventory and
        /// quest service serializers pack this service as one of their own fields through Packer
        /// and DeltaPacker.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<global::Server.ServerBagSnapshotService>.RegisterWriter(Write);
            DeltaWriteFunc<global::Server.ServerBagSnapshotService> __deltaWriter_global_Server_ServerBagSnapshotService = WriteDelta;
            DeltaPacker<global::Server.ServerBagSnapshotService>.RegisterWriter(__deltaWriter_global_Server_ServerBagSnapshotService);
            NativeDeltaPacker<global::Server.ServerBagSnapshotService>.RegisterWriter(__deltaWriter_global_Server_ServerBagSnapshotService);
            Packer<global::Server.ServerBagSnapshotService>.RegisterReader(Read);
            DeltaReadFunc<global::Server.ServerBagSnapshotService> __deltaReader_global_Server_ServerBagSnapshotService = ReadDelta;
            DeltaPacker<global::Server.ServerBagSnapshotService>.RegisterReader(__deltaReader_global_Server_ServerBagSnapshotService);
            NativeDeltaPacker<global::Server.ServerBagSnapshotService>.RegisterReader(__deltaReader_global_Server_ServerBagSnapshotService);
            PurrEquality.Override<global::Server.ServerBagSnapshotService>();
        }
    }
}

namespace System.Collections.Generic.PurrNet.CodeGen.Serializers
{
    /// <summary>
    /// Registers the PlayerID to PlayerBagSnapshot dictionary packer that the snapshot map above is
    /// written and read with.
    /// </summary>
    [GeneratedByIL]
    [Preserve]
    public static class System_Collections_Generic_Dictionary_2_PurrNet_PlayerID_Server_ServerBagSnapshotService_PlayerBagSnapshot__Serializer
    {
        [RegisterPackers(-1)]
        internal static void Register()
        {
            PackCollections.RegisterDictionary<global::PurrNet.PlayerID, global::Server.ServerBagSnapshotService.PlayerBagSnapshot>();
        }
    }
}
