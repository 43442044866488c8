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
public static partial class Server_InventorySnapshotItem_Serializer
{
    /// <summary>
    /// Registers packers for one inventory snapshot item.
    /// </summary>
    [RegisterPackers(-1)]
    internal static void Register_Type_Generated_PurrNet()
    {
        Packer<Server.InventorySnapshotItem>.RegisterWriter(Write);
        // The same delta writer serves both delta packers.
        DeltaWriteFunc<Server.InventorySnapshotItem> __deltaWriteFn = WriteDelta;
        DeltaPacker<Server.InventorySnapshotItem>.RegisterWriter(__deltaWriteFn);
        NativeDeltaPacker<Server.InventorySnapshotItem>.RegisterWriter(__deltaWriteFn);
        Packer<Server.InventorySnapshotItem>.RegisterReader(Read);
        DeltaReadFunc<Server.InventorySnapshotItem> __deltaReadFn = ReadDelta;
        DeltaPacker<Server.InventorySnapshotItem>.RegisterReader(__deltaReadFn);
        NativeDeltaPacker<Server.InventorySnapshotItem>.RegisterReader(__deltaReadFn);
        // Only equality is overridden here, with no copy override unlike the snapshot.
        global::PurrNet.Packing.PurrEquality.Override<Server.InventorySnapshotItem>();
    }
}
