/*
 * Serializes QuestNpcMarkerProgress for PurrNet as a null marker followed by its SeenContacts
 * list, or as a delta of that list against an earlier progress. The list goes through Packer and
 * DeltaPacker for List<SeenQuestNpcContactData>, and that list type is registered in its own
 * collection serializer. The QuestNpcMarkerService serializer writes its markerProgress field
 * through the packers registered here.
 */
using PurrNet.Packing;
using UnityEngine.Scripting;
using PurrNet;
using PurrNet.Transports;
using PurrNet.Logging;
using System.Diagnostics.CodeAnalysis;
using System.Buffers;
using System.Runtime.CompilerServices;
using SaveData.DataStorage;

namespace SaveData.DataStorage.PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    [Preserve]
    public static class SaveData_DataStorage_QuestNpcMarkerProgress_Serializer
    {

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(global::PurrNet.Packing.BitPacker stream, global::SaveData.DataStorage.QuestNpcMarkerProgress value)
        {
            // SeenContacts is written only when a progress object is present; a null one is just
            // the marker.
            if (stream.WriteIsNull(value))
            {

                Packer<global::System.Collections.Generic.List<global::SaveData.DataStorage.SeenQuestNpcContactData>>.Write(stream, value.SeenContacts);

            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(global::PurrNet.Packing.BitPacker stream, ref global::SaveData.DataStorage.QuestNpcMarkerProgress value)
        {
            if (stream.ReadIsNull(ref value))
            {

                // The list is read by ref into value.SeenContacts, so the list packer can assign a
                // new list to the field.
                Packer<global::System.Collections.Generic.List<global::SaveData.DataStorage.SeenQuestNpcContactData>>.Read(stream, ref value.SeenContacts);

            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(global::PurrNet.Packing.BitPacker stream, global::SaveData.DataStorage.QuestNpcMarkerProgress oldValue, global::SaveData.DataStorage.QuestNpcMarkerProgress value)
        {
            // The changed flag is reserved and set before the list delta.
            int changedBitsPos = stream.AdvanceOneBitAndSet();

            bool changed = default;
            // A false result means this call dealt with a null on either side, and the method then
            // reports a change.
            if (!stream.HandleNullScenarios(oldValue, value, ref changed))
                return true;

            // The single field's result is the whole answer; if the list delta writer reports a
            // difference, changed is true and the flag stays set.
            changed = DeltaPacker<global::System.Collections.Generic.List<global::SaveData.DataStorage.SeenQuestNpcContactData>>.WriteFunc(stream, oldValue.SeenContacts, value.SeenContacts);
            if (!changed)
            {
                // Otherwise the flag is cleared, so an unchanged progress costs one zero bit.
                stream.ResetFlagAtAndMovePosition(changedBitsPos);
                return false;
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(global::PurrNet.Packing.BitPacker stream, global::SaveData.DataStorage.QuestNpcMarkerProgress oldValue, ref global::SaveData.DataStorage.QuestNpcMarkerProgress value)
        {
            // Reads the flag reserved by WriteDelta.
            if (stream.ReadBit())
            {
                if (stream.ReadIsNull(ref value))
                {
                    // The list delta is decoded against oldValue.SeenContacts and written by ref
                    // into value.SeenContacts.
                    DeltaPacker<global::System.Collections.Generic.List<global::SaveData.DataStorage.SeenQuestNpcContactData>>.ReadFunc(stream, oldValue.SeenContacts, ref value.SeenContacts);

                }
            }
            else
            {
                // Clear flag: value becomes a Packer.Copy of oldValue, and no further bits are
                // read.
                value = Packer.Copy(ref oldValue);
            }
        }

        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            // Full-value packers are registered first, then the shared delta delegates, then
            // PurrEquality.Override at the end.
            Packer<global::SaveData.DataStorage.QuestNpcMarkerProgress>.RegisterWriter(Write);
            var _deltaWriterDelegate_global__SaveData_DataStorage_QuestNpcMarkerProgress = new DeltaWriteFunc<global::SaveData.DataStorage.QuestNpcMarkerProgress>(WriteDelta);
            DeltaPacker<global::SaveData.DataStorage.QuestNpcMarkerProgress>.RegisterWriter(_deltaWriterDelegate_global__SaveData_DataStorage_QuestNpcMarkerProgress);
            NativeDeltaPacker<global::SaveData.DataStorage.QuestNpcMarkerProgress>.RegisterWriter(_deltaWriterDelegate_global__SaveData_DataStorage_QuestNpcMarkerProgress);

            Packer<global::SaveData.DataStorage.QuestNpcMarkerProgress>.RegisterReader(Read);
            var _deltaReaderDelegate_global__SaveData_DataStorage_QuestNpcMarkerProgress = new DeltaReadFunc<global::SaveData.DataStorage.QuestNpcMarkerProgress>(ReadDelta);
            DeltaPacker<global::SaveData.DataStorage.QuestNpcMarkerProgress>.RegisterReader(_deltaReaderDelegate_global__SaveData_DataStorage_QuestNpcMarkerProgress);
            NativeDeltaPacker<global::SaveData.DataStorage.QuestNpcMarkerProgress>.RegisterReader(_deltaReaderDelegate_global__SaveData_DataStorage_QuestNpcMarkerProgress);

            PurrEquality.Override<global::SaveData.DataStorage.QuestNpcMarkerProgress>();
        }
    }
}
