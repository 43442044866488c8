/*
 * Packs EquipmentSnapshotItem in two forms: a full form that writes EquipmentType then ItemId, and
 * a delta form written against an earlier value. Register_Type_Generated_PurrNet installs the four
 * functions into Packer, DeltaPacker and NativeDeltaPacker and overrides PurrEquality, so packing
 * of this type goes through them. If one method reorders or drops a field, the matching reader
 * takes the wrong bits for every later field.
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
public static partial class Server_EquipmentSnapshotItem_Serializer
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Write(BitPacker stream, Server.EquipmentSnapshotItem value)
    {
        // The fields in declaration order; the readers keep that order.
        Packer<byte>.Write(stream, value.EquipmentType);
        Packer<int>.Write(stream, value.ItemId);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Read(BitPacker stream, ref Server.EquipmentSnapshotItem value)
    {
        Packer<byte>.Read(stream, ref value.EquipmentType);
        Packer<int>.Read(stream, ref value.ItemId);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool WriteDelta(BitPacker stream, Server.EquipmentSnapshotItem oldValue, Server.EquipmentSnapshotItem value)
    {
        // Reserves one bit set to 1 and keeps its position, so that bit can be cleared later if no
        // field changed.
        int changedBitPos = stream.AdvanceOneBitAndSet();
        bool changed = default;
        // The code uses |= rather than ||, so each field delta is written even after an earlier
        // one reports a change; ReadDelta reads both fields whenever the flag is 1. For example,
        // if only ItemId goes from 5 to 7, EquipmentType reports false, ItemId reports true and
        // changed ends true.
        changed |= DeltaPacker<byte>.WriteFunc(stream, oldValue.EquipmentType, value.EquipmentType);
        changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.ItemId, value.ItemId);
        // Nothing changed: only the cleared bit stays.
        if (!changed)
        {
            stream.ResetFlagAtAndMovePosition(changedBitPos);
            return false;
        }
        return true;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void ReadDelta(BitPacker stream, Server.EquipmentSnapshotItem oldValue, ref Server.EquipmentSnapshotItem value)
    {
        // Reads the flag that WriteDelta wrote; a 1 means both field deltas follow in write order,
        // each read against oldValue.
        if (stream.ReadBit())
        {
            DeltaPacker<byte>.ReadFunc(stream, oldValue.EquipmentType, ref value.EquipmentType);
            DeltaPacker<int>.ReadFunc(stream, oldValue.ItemId, ref value.ItemId);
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
        Packer<Server.EquipmentSnapshotItem>.RegisterWriter(Write);
        DeltaWriteFunc<Server.EquipmentSnapshotItem> __deltaWriteFn = WriteDelta;
        DeltaPacker<Server.EquipmentSnapshotItem>.RegisterWriter(__deltaWriteFn);
        NativeDeltaPacker<Server.EquipmentSnapshotItem>.RegisterWriter(__deltaWriteFn);
        Packer<Server.EquipmentSnapshotItem>.RegisterReader(Read);
        DeltaReadFunc<Server.EquipmentSnapshotItem> __deltaReadFn = ReadDelta;
        DeltaPacker<Server.EquipmentSnapshotItem>.RegisterReader(__deltaReadFn);
        NativeDeltaPacker<Server.EquipmentSnapshotItem>.RegisterReader(__deltaReadFn);
        global::PurrNet.Packing.PurrEquality.Override<Server.EquipmentSnapshotItem>();
    }
}
