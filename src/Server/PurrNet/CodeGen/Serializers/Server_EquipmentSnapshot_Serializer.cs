/*
 * Packs EquipmentSnapshot, a uint Sequence followed by an EquipmentSnapshotItem array, in full and
 * delta forms, and registers both forms with Packer, DeltaPacker and NativeDeltaPacker. The array
 * is handed to the packers registered for EquipmentSnapshotItem[], so this file fixes only the
 * order of Sequence then Items. Unlike the item serializer, registration overrides PurrCopy as
 * well as PurrEquality.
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
public static partial class Server_EquipmentSnapshot_Serializer
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Write(BitPacker stream, Server.EquipmentSnapshot value)
    {
        // The fields in declaration order; the readers keep that order.
        Packer<uint>.Write(stream, value.Sequence);
        Packer<global::Server.EquipmentSnapshotItem[]>.Write(stream, value.Items);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Read(BitPacker stream, ref Server.EquipmentSnapshot value)
    {
        Packer<uint>.Read(stream, ref value.Sequence);
        Packer<global::Server.EquipmentSnapshotItem[]>.Read(stream, ref value.Items);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool WriteDelta(BitPacker stream, Server.EquipmentSnapshot oldValue, Server.EquipmentSnapshot value)
    {
        // Sets the change flag now; ResetFlagAtAndMovePosition clears it when neither field
        // changed.
        int changedBitPos = stream.AdvanceOneBitAndSet();
        bool changed = default;
        changed |= DeltaPacker<uint>.WriteFunc(stream, oldValue.Sequence, value.Sequence);
        // The array delta is handled by DeltaPacker for the array type, and its result joins
        // changed just as the uint's does. If only Sequence moves, say from 4 to 5, changed is
        // still true and the flag stays 1.
        changed |= DeltaPacker<global::Server.EquipmentSnapshotItem[]>.WriteFunc(stream, oldValue.Items, value.Items);
        // Nothing changed: only the cleared bit stays.
        if (!changed)
        {
            stream.ResetFlagAtAndMovePosition(changedBitPos);
            return false;
        }
        return true;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void ReadDelta(BitPacker stream, Server.EquipmentSnapshot oldValue, ref Server.EquipmentSnapshot value)
    {
        // A 1 flag means the Sequence delta and then the Items delta follow, each read against the
        // matching field of oldValue.
        if (stream.ReadBit())
        {
            DeltaPacker<uint>.ReadFunc(stream, oldValue.Sequence, ref value.Sequence);
            DeltaPacker<global::Server.EquipmentSnapshotItem[]>.ReadFunc(stream, oldValue.Items, ref value.Items);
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
        Packer<Server.EquipmentSnapshot>.RegisterWriter(Write);
        DeltaWriteFunc<Server.EquipmentSnapshot> __deltaWriteFn = WriteDelta;
        DeltaPacker<Server.EquipmentSnapshot>.RegisterWriter(__deltaWriteFn);
        NativeDeltaPacker<Server.EquipmentSnapshot>.RegisterWriter(__deltaWriteFn);
        Packer<Server.EquipmentSnapshot>.RegisterReader(Read);
        DeltaReadFunc<Server.EquipmentSnapshot> __deltaReadFn = ReadDelta;
        DeltaPacker<Server.EquipmentSnapshot>.RegisterReader(__deltaReadFn);
        NativeDeltaPacker<Server.EquipmentSnapshot>.RegisterReader(__deltaReadFn);
        // The item serializers override only PurrEquality, while this snapshot type also overrides
        // PurrCopy.
        global::PurrNet.Packing.PurrCopy.Override<Server.EquipmentSnapshot>();
        global::PurrNet.Packing.PurrEquality.Override<Server.EquipmentSnapshot>();
    }
}
