/*
 * Packs InventorySnapshotItem's five fields (SlotIndex, ItemId, Amount, EquipmentType, BottleType)
 * in full and as a delta against an older value. Register_Type_Generated_PurrNet installs both
 * forms into Packer, DeltaPacker and NativeDeltaPacker and overrides PurrEquality only. A new
 * field has to go into all four methods at the same position. If it does not, every later field on
 * the reading side takes the wrong bits, and since several fields share the int type, the mismatch
 * would not fail by type.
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
public static partial class Server_InventorySnapshotItem_Serializer
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Write(BitPacker stream, Server.InventorySnapshotItem value)
    {
        // The fields in declaration order; the readers keep that order.
        Packer<ushort>.Write(stream, value.SlotIndex);
        Packer<int>.Write(stream, value.ItemId);
        Packer<long>.Write(stream, value.Amount);
        Packer<byte>.Write(stream, value.EquipmentType);
        Packer<int>.Write(stream, value.BottleType);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Read(BitPacker stream, ref Server.InventorySnapshotItem value)
    {
        Packer<ushort>.Read(stream, ref value.SlotIndex);
        Packer<int>.Read(stream, ref value.ItemId);
        Packer<long>.Read(stream, ref value.Amount);
        Packer<byte>.Read(stream, ref value.EquipmentType);
        Packer<int>.Read(stream, ref value.BottleType);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool WriteDelta(BitPacker stream, Server.InventorySnapshotItem oldValue, Server.InventorySnapshotItem value)
    {
        // Writes a flag bit set to 1 and keeps its position, so it can be cleared when all five
        // fields match the old value.
        int changedBitPos = stream.AdvanceOneBitAndSet();
        bool changed = default;
        changed |= DeltaPacker<ushort>.WriteFunc(stream, oldValue.SlotIndex, value.SlotIndex);
        changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.ItemId, value.ItemId);
        // Worked case: old Amount is 10 and new Amount is 12, with the other fields equal. Only
        // this call reports a change, and changed stays true through the later |= calls. Those
        // calls still run, so their bits are in the stream where ReadDelta expects them.
        changed |= DeltaPacker<long>.WriteFunc(stream, oldValue.Amount, value.Amount);
        changed |= DeltaPacker<byte>.WriteFunc(stream, oldValue.EquipmentType, value.EquipmentType);
        changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.BottleType, value.BottleType);
        // Nothing changed: only the cleared bit stays.
        if (!changed)
        {
            stream.ResetFlagAtAndMovePosition(changedBitPos);
            return false;
        }
        return true;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void ReadDelta(BitPacker stream, Server.InventorySnapshotItem oldValue, ref Server.InventorySnapshotItem value)
    {
        // A 1 flag means all five field deltas follow in write order, each read against the
        // matching field of oldValue.
        if (stream.ReadBit())
        {
            DeltaPacker<ushort>.ReadFunc(stream, oldValue.SlotIndex, ref value.SlotIndex);
            DeltaPacker<int>.ReadFunc(stream, oldValue.ItemId, ref value.ItemId);
            DeltaPacker<long>.ReadFunc(stream, oldValue.Amount, ref value.Amount);
            DeltaPacker<byte>.ReadFunc(stream, oldValue.EquipmentType, ref value.EquipmentType);
            DeltaPacker<int>.ReadFunc(stream, oldValue.BottleType, ref value.BottleType);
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
        Packer<Server.InventorySnapshotItem>.RegisterWriter(Write);
        DeltaWriteFunc<Server.InventorySnapshotItem> __deltaWriteFn = WriteDelta;
        DeltaPacker<Server.InventorySnapshotItem>.RegisterWriter(__deltaWriteFn);
        NativeDeltaPacker<Server.InventorySnapshotItem>.RegisterWriter(__deltaWriteFn);
        Packer<Server.InventorySnapshotItem>.RegisterReader(Read);
        DeltaReadFunc<Server.InventorySnapshotItem> __deltaReadFn = ReadDelta;
        DeltaPacker<Server.InventorySnapshotItem>.RegisterReader(__deltaReadFn);
        NativeDeltaPacker<Server.InventorySnapshotItem>.RegisterReader(__deltaReadFn);
        // Only equality is overridden for this item type; both snapshot serializers also override
        // PurrCopy.
        global::PurrNet.Packing.PurrEquality.Override<Server.InventorySnapshotItem>();
    }
}
