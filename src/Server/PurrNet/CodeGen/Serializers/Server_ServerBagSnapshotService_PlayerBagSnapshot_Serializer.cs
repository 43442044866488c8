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
        /// <summary>
        /// PlayerBagSnapshot's Write, Read, WriteDelta and ReadDelta belong to this partial class
        /// and are not defined in this file. This method only registers them for full, delta and
        /// native-delta packing.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            // The same method group goes to both the full packer and the native-delta packer. Each
            // registration below is needed for that path to find a handler.
            Packer<global::Server.ServerBagSnapshotService.PlayerBagSnapshot>.RegisterWriter(Write);
            DeltaWriteFunc<global::Server.ServerBagSnapshotService.PlayerBagSnapshot> __deltaWriter_global_Server_ServerBagSnapshotService_PlayerBagSnapshot = WriteDelta;
            DeltaPacker<global::Server.ServerBagSnapshotService.PlayerBagSnapshot>.RegisterWriter(__deltaWriter_global_Server_ServerBagSnapshotService_PlayerBagSnapshot);
            NativeDeltaPacker<global::Server.ServerBagSnapshotService.PlayerBagSnapshot>.RegisterWriter(__deltaWriter_global_Server_ServerBagSnapshotService_PlayerBagSnapshot);
            Packer<global::Server.ServerBagSnapshotService.PlayerBagSnapshot>.RegisterReader(Read);
            DeltaReadFunc<global::Server.ServerBagSnapshotService.PlayerBagSnapshot> __deltaReader_global_Server_ServerBagSnapshotService_PlayerBagSnapshot = ReadDelta;
            DeltaPacker<global::Server.ServerBagSnapshotService.PlayerBagSnapshot>.RegisterReader(__deltaReader_global_Server_ServerBagSnapshotService_PlayerBagSnapshot);
            NativeDeltaPacker<global::Server.ServerBagSnapshotService.PlayerBagSnapshot>.RegisterReader(__deltaReader_global_Server_ServerBagSnapshotService_PlayerBagSnapshot);
            // Equality for PlayerBagSnapshot goes through PurrNet's override. Delta writers that
            // compare snapshots therefore depend on this registration.
            PurrEquality.Override<global::Server.ServerBagSnapshotService.PlayerBagSnapshot>();
        }
    }
}

namespace System.Collections.Generic.PurrNet.CodeGen.Serializers
{
    /// <summary>
    /// Registers the PlayerID to SlotProgress dictionary packer that the equipmentSnapshots field
    /// uses.
    /// </summary>
    [GeneratedByIL]
    [Preserve]
    public static class System_Collections_Generic_Dictionary_2_PurrNet_PlayerID_SaveData_DataStorage_SlotProgress__Serializer
    {
        [RegisterPackers(-1)]
        internal static void Register()
        {
            // Without this registration, packing the equipmentSnapshots dictionary has no matching
            // handler.
            PackCollections.RegisterDictionary<global::PurrNet.PlayerID, global::SaveData.DataStorage.SlotProgress>();
        }
    }
}
