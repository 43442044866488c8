/*
 * Packs a ServerInventoryService as two nested services, its bag snapshot service and its player
 * state service, taken through the Purrnet_Get__ and Purrnet_Set__ methods. Each nested value goes
 * through Packer or DeltaPacker of its own type. As a result, the bag snapshot part runs through
 * the service serializer registered in the bag snapshot file and, from there, through its two
 * dictionaries. The plain pair and the delta pair both use the order bag snapshots first, then
 * player states, and the registration method installs all four methods for the inventory type.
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
    public static class Server_ServerInventoryService_Serializer
    {
        /// <summary>
        /// A null inventory writes only its marker. Otherwise the two nested services follow, and
        /// the bag snapshot service starts with its own null marker, as its Write shows.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, global::Server.ServerInventoryService value)
        {
            if (!stream.WriteIsNull(value)) return;
            Packer<global::Server.ServerBagSnapshotService>.Write(stream, value.Purrnet_Get__bagSnapshots());
            Packer<global::Server.ServerPlayerStateService>.Write(stream, value.Purrnet_Get__playerStates());
        }

        /// <summary>
        /// Each nested service is read into a local that starts at default and is then passed to
        /// the setter. Value therefore ends up holding the objects the nested readers produced, not
        /// its earlier ones.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref global::Server.ServerInventoryService value)
        {
            if(!stream.ReadIsNull(ref value)) return;
            global::Server.ServerBagSnapshotService _Sf_bagSnapshots = default;
            Packer<global::Server.ServerBagSnapshotService>.Read(stream, ref _Sf_bagSnapshots);
            value.Purrnet_Set__bagSnapshots(_Sf_bagSnapshots);
            global::Server.ServerPlayerStateService _Sf_playerStates = default;
            Packer<global::Server.ServerPlayerStateService>.Read(stream, ref _Sf_playerStates);
            value.Purrnet_Set__playerStates(_Sf_playerStates);
        }

        /// <summary>
        /// Keeps the leading flag set and returns true when either nested service reports a change
        /// or a side is null. Otherwise it clears the flag and returns false.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, global::Server.ServerInventoryService oldValue, global::Server.ServerInventoryService value)
        {
            var __deltaPosition = stream.AdvanceOneBitAndSet();
            bool __isDelta = default;
            if(!stream.HandleNullScenarios(oldValue, value, ref __isDelta)) return true;
            // Through the registration in the bag snapshot serializer, this call reaches that
            // file's WriteDelta, whose unchanged case still leaves one cleared bit. An unchanged
            // nested service therefore still costs bits here.
            __isDelta = DeltaPacker<global::Server.ServerBagSnapshotService>.WriteFunc(stream, oldValue.Purrnet_Get__bagSnapshots(), value.Purrnet_Get__bagSnapshots());
            __isDelta |= DeltaPacker<global::Server.ServerPlayerStateService>.WriteFunc(stream, oldValue.Purrnet_Get__playerStates(), value.Purrnet_Get__playerStates());
            if(!__isDelta)
            {
                stream.ResetFlagAtAndMovePosition(__deltaPosition);
                return false;
            }
            return true;
        }

        /// <summary>
        /// A cleared flag means copy oldValue and stop. A set flag means the null marker follows,
        /// then each nested delta, decoded against oldValue's matching service.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, global::Server.ServerInventoryService oldValue, ref global::Server.ServerInventoryService value)
        {
            if(!stream.ReadBit())
            {
                value = Packer.Copy(oldValue);
                return;
            }

            if(!stream.ReadIsNull(ref value)) return;
            global::Server.ServerBagSnapshotService _dFbagSnapshots = default;
            DeltaPacker<global::Server.ServerBagSnapshotService>.ReadFunc(stream, oldValue.Purrnet_Get__bagSnapshots(), ref _dFbagSnapshots);
            value.Purrnet_Set__bagSnapshots(_dFbagSnapshots);
            global::Server.ServerPlayerStateService _dFplayerStates = default;
            DeltaPacker<global::Server.ServerPlayerStateService>.ReadFunc(stream, oldValue.Purrnet_Get__playerStates(), ref _dFplayerStates);
            value.Purrnet_Set__playerStates(_dFplayerStates);
        }

        /// <summary>
        /// Installs the four methods for ServerInventoryService, which the quest service serializer
        /// relies on when it packs its inventory field.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<global::Server.ServerInventoryService>.RegisterWriter(Write);
            DeltaWriteFunc<global::Server.ServerInventoryService> __deltaWriter_global_Server_ServerInventoryService = WriteDelta;
            DeltaPacker<global::Server.ServerInventoryService>.RegisterWriter(__deltaWriter_global_Server_ServerInventoryService);
            NativeDeltaPacker<global::Server.ServerInventoryService>.RegisterWriter(__deltaWriter_global_Server_ServerInventoryService);
            Packer<global::Server.ServerInventoryService>.RegisterReader(Read);
            DeltaReadFunc<global::Server.ServerInventoryService> __deltaReader_global_Server_ServerInventoryService = ReadDelta;
            DeltaPacker<global::Server.ServerInventoryService>.RegisterReader(__deltaReader_global_Server_ServerInventoryService);
            NativeDeltaPacker<global::Server.ServerInventoryService>.RegisterReader(__deltaReader_global_Server_ServerInventoryService);
            PurrEquality.Override<global::Server.ServerInventoryService>();
        }
    }
}
