/*
 * Serializes ActionBarPage objects, whose only field is the slots list, for PurrNet in full and as
 * deltas. The full pair frames the list with a null marker. The delta pair reserves a change flag,
 * hands nulls to HandleNullScenarios and lets the list delta decide whether the flag stays set.
 */
using System.Runtime.CompilerServices;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace SaveData.DataStorage.PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    [Preserve]
    public static class SaveData_DataStorage_ActionBarPage_Serializer
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, ActionBarPage value)
        {
            // The list is written only when the marker says an object follows, and its items go
            // through the ActionBarSlot list packer.
            if (stream.WriteIsNull(value))
            {
                Packer<System.Collections.Generic.List<SaveData.DataStorage.ActionBarSlot>>.Write(stream, value.slots);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref ActionBarPage value)
        {
            if (stream.ReadIsNull(ref value))
            {
                Packer<System.Collections.Generic.List<SaveData.DataStorage.ActionBarSlot>>.Read(stream, ref value.slots);
            }
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, ActionBarPage oldValue, ActionBarPage value)
        {
            int position = stream.AdvanceOneBitAndSet();
            bool success = default;
            if (!stream.HandleNullScenarios(oldValue, value, ref success)) { return true; }
            // With one field, the list delta's result alone decides whether the flag is kept.
            success = DeltaPacker<System.Collections.Generic.List<SaveData.DataStorage.ActionBarSlot>>.WriteFunc(stream, oldValue.slots, value.slots);
            // No change: the flag is cleared and the position moved back over the list delta, and
            // false tells the caller nothing was sent.
            if (!success) { stream.ResetFlagAtAndMovePosition(position); return false; }
            return true;
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, ActionBarPage oldValue, ref ActionBarPage value)
        {
            if (stream.ReadBit())
            {
                // Deltas follow only when the marker pairs with an object; otherwise value stays
                // as ReadIsNull left it and the method ends.
                if (stream.ReadIsNull(ref value))
                {
                    DeltaPacker<System.Collections.Generic.List<SaveData.DataStorage.ActionBarSlot>>.ReadFunc(stream, oldValue.slots, ref value.slots);
                    return;
                }
            }
            else
            {
                // The flag is clear, so the page is the old one copied.
                value = Packer.Copy(ref oldValue);
                return;
            }
        }

        // Register
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<ActionBarPage>.RegisterWriter(Write);
            DeltaWriteFunc<ActionBarPage> delegate_2_type = WriteDelta;
            DeltaPacker<ActionBarPage>.RegisterWriter(delegate_2_type);
            NativeDeltaPacker<ActionBarPage>.RegisterWriter(delegate_2_type);
            Packer<ActionBarPage>.RegisterReader(Read);
            DeltaReadFunc<ActionBarPage> delegate_4_type = ReadDelta;
            DeltaPacker<ActionBarPage>.RegisterReader(delegate_4_type);
            NativeDeltaPacker<ActionBarPage>.RegisterReader(delegate_4_type);
            PurrEquality.Override<ActionBarPage>();
        }
    }
}
