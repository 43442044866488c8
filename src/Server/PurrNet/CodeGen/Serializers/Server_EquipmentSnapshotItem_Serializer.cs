using System.Runtime.CompilerServices;
using PurrNet;
using PurrNet.Packing;
using PurrNet.Pooling;
using PurrNet.Utils;
using UnityEngine.Scripting;
using Server;

namespace Server.PurrNet.CodeGen.Serializers;

[GeneratedByIL]
[Preserve]
public static partial class Server_EquipmentSnapshotItem_Serializer
{
    /// <summary>
    /// Registers packers for one equipment snapshot item.
    /// </summary>
    [RegisterPackers(-1)]
    internal static void Register_Type_Generated_PurrNet()
    {
        Packer<Server.EquipmentSnapshotItem>.RegisterWriter(Write);
        // The same delta writer serves both delta packers.
        DeltaWriteFunc<Server.EquipmentSnapshotItem> __deltaWriteFn = WriteDelta;
        DeltaPacker<Server.EquipmentSnapshotItem>.RegisterWriter(__deltaWriteFn);
        NativeDeltaPacker<Server.EquipmentSnapshotItem>.RegisterWriter(__deltaWriteFn);
        Packer<Server.EquipmentSnapshotItem>.RegisterReader(Read);
        DeltaReadFunc<Server.EquipmentSnapshotItem> __deltaReadFn = ReadDelta;
        DeltaPacker<Server.EquipmentSnapshotItem>.RegisterReader(__deltaReadFn);
        NativeDeltaPacker<Server.EquipmentSnapshotItem>.RegisterReader(__deltaReadFn);
        // Only equality is overridden, matching the inventory item.
        global::PurrNet.Packing.PurrEquality.Override<Server.EquipmentSnapshotItem>();
    }
}
