/*
 * Packs InventorySnapshot as a uint Sequence followed by two InventorySnapshotItem arrays,
 * BagItems then WarehouseItems, in full and delta forms, and registers both forms with Packer,
 * DeltaPacker and NativeDeltaPacker. Both arrays go through the packers registered for
 * InventorySnapshotItem[]. Because the two arrays share a type, swapping their order in one method
 * but not the others would read bag items as warehouse items without any error. Registration
 * overrides PurrCopy and PurrEquality for the type.
 */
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
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Write(BitPacker stream, Server.InventorySnapshot value)
    {
        // The fields in declaration order; the readers keep that order.
        Packer<uint>.Write(stream, value.Sequence);
        Packer<global::Server.InventorySnapshotItem[]>.Write(stream, value.BagItems);
        Packer<global::Server.InventorySnapshotItem[]>.Write(stream, value.WarehouseItems);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Read(BitPacker stream, ref Server.InventorySnapshot value)
    {
        Packer<uint>.Read(stream, ref value.Sequence);
        Packer<global::Server.InventorySnapshotItem[]>.Read(stream, ref value.BagItems);
        Packer<global::Server.InventorySnapshotItem[]>.Read(stream, ref value.WarehouseItems);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool WriteDelta(BitPacker stream, Server.InventorySnapshot oldValue, Server.InventorySnapshot value)
    {
        // Sets the flag to 1 now; it is cleared only if none of the three deltas reports a change.
        int changedBitPos = stream.AdvanceOneBitAndSet();
        bool changed = default;
        changed |= DeltaPacker<uint>.WriteFunc(stream, oldValue.Sequence, value.Sequence);
        changed |= DeltaPacker<global::Server.InventorySnapshotItem[]>.WriteFunc(stream, oldValue.BagItems, value.BagItems);
        // All three delta calls run because of |=. With only WarehouseItems changed, the first two
        // report false, this one reports true and the flag stays 1.
        changed |= DeltaPacker<global::Server.InventorySnapshotItem[]>.WriteFunc(stream, oldValue.WarehouseItems, value.WarehouseItems);
        // Nothing changed: only the cleared bit stays.
        if (!changed)
        {
            stream.ResetFlagAtAndMovePosition(changedBitPos);
            return false;
        }
        return true;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void ReadDelta(BitPacker stream, Server.InventorySnapshot oldValue, ref Server.InventorySnapshot value)
    {
        // A 1 flag means the Sequence, BagItems and WarehouseItems deltas follow, each read
        // against the matching old field.
        if (stream.ReadBit())
        {
            DeltaPacker<uint>.ReadFunc(stream, oldValue.Sequence, ref value.Sequence);
            DeltaPacker<global::Server.InventorySnapshotItem[]>.ReadFunc(stream, oldValue.BagItems, ref value.BagItems);
            DeltaPacker<global::Server.InventorySnapshotItem[]>.ReadFunc(stream, oldValue.WarehouseItems, ref value.WarehouseItems);
        }
        else
        {
            // Unchanged: a copy of the old value, sharing nothing with it.
            value = Packer.Copy(ref oldValue);
        }
    }

    [RegisterPackers(-1)]
    internal static void Register_Type_Generated_PurrNet()
    {
        Packer<Server.InventorySnapshot>.RegisterWriter(Write);
        DeltaWriteFunc<Server.InventorySnapshot> __deltaWriteFn = WriteDelta;
        DeltaPacker<Server.InventorySnapshot>.RegisterWriter(__deltaWriteFn);
        NativeDeltaPacker<Server.InventorySnapshot>.RegisterWriter(__deltaWriteFn);
        Packer<Server.InventorySnapshot>.RegisterReader(Read);
        DeltaReadFunc<Server.InventorySnapshot> __deltaReadFn = ReadDelta;
        DeltaPacker<Server.InventorySnapshot>.RegisterReader(__deltaReadFn);
        NativeDeltaPacker<Server.InventorySnapshot>.RegisterReader(__deltaReadFn);
        // Copy is overridden alongside equality, as it is for EquipmentSnapshot.
        global::PurrNet.Packing.PurrCopy.Override<Server.InventorySnapshot>();
        global::PurrNet.Packing.PurrEquality.Override<Server.InventorySnapshot>();
    }
}
