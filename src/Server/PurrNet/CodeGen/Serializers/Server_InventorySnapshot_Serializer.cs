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
public static partial class Server_InventorySnapshot_Serializer
{
    /// <summary>
    /// Registers full and delta writers and readers for InventorySnapshot.
    /// </summary>
    [RegisterPackers(-1)]
    internal static void Register_Type_Generated_PurrNet()
    {
        Packer<Server.InventorySnapshot>.RegisterWriter(Write);
        // One delta function is shared by the managed and native delta packers, so both encode
        // deltas the same way.
        DeltaWriteFunc<Server.InventorySnapshot> __deltaWriteFn = WriteDelta;
        DeltaPacker<Server.InventorySnapshot>.RegisterWriter(__deltaWriteFn);
        NativeDeltaPacker<Server.InventorySnapshot>.RegisterWriter(__deltaWriteFn);
        Packer<Server.InventorySnapshot>.RegisterReader(Read);
        DeltaReadFunc<Server.InventorySnapshot> __deltaReadFn = ReadDelta;
        DeltaPacker<Server.InventorySnapshot>.RegisterReader(__deltaReadFn);
        NativeDeltaPacker<Server.InventorySnapshot>.RegisterReader(__deltaReadFn);
        // Copy and equality are overridden for the snapshot, while its item type overrides only
        // equality.
        global::PurrNet.Packing.PurrCopy.Override<Server.InventorySnapshot>();
        global::PurrNet.Packing.PurrEquality.Override<Server.InventorySnapshot>();
    }
}
