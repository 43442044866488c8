/*
 * Serializes SeenQuestNpcContactData for PurrNet as a null marker followed by QuestId, NpcId,
 * StepIndex and Kind, or as per-field deltas against an earlier entry. Kind goes through the
 * QuestNpcContactKind packers, which that enum's serializer registers and which turn it into an
 * int. WriteDelta reserves a changed flag, ORs the four field results and clears the flag when
 * none differs. ReadDelta reads the flag and either decodes four deltas against oldValue or copies
 * it. These entries are the elements of QuestNpcMarkerProgress.SeenContacts.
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
    public static partial class SaveData_DataStorage_SeenQuestNpcContactData_Serializer
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, global::SaveData.DataStorage.SeenQuestNpcContactData value)
        {
            // The fields follow the null marker in declaration order; the readers keep that order.
            if (stream.WriteIsNull(value))
            {
                Packer<int>.Write(stream, value.QuestId);
                Packer<int>.Write(stream, value.NpcId);
                Packer<int>.Write(stream, value.StepIndex);
                // Kind uses Packer<QuestNpcContactKind>, so the enum serializer's Write sends it
                // as an int.
                Packer<global::Game.Quest.QuestNpcContactKind>.Write(stream, value.Kind);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref global::SaveData.DataStorage.SeenQuestNpcContactData value)
        {
            // The null check takes value by ref and may replace it, and the four reads then fill
            // its fields directly.
            if (stream.ReadIsNull(ref value))
            {
                Packer<int>.Read(stream, ref value.QuestId);
                Packer<int>.Read(stream, ref value.NpcId);
                Packer<int>.Read(stream, ref value.StepIndex);
                Packer<global::Game.Quest.QuestNpcContactKind>.Read(stream, ref value.Kind);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, global::SaveData.DataStorage.SeenQuestNpcContactData oldValue, global::SaveData.DataStorage.SeenQuestNpcContactData value)
        {
            // Position of the flag bit, kept so it can be cleared when no field differs.
            int changedBitPos = stream.AdvanceOneBitAndSet();
            bool changed = default;
            // A null on either side is written whole and counts as a change.
            if (!stream.HandleNullScenarios(oldValue, value, ref changed))
                return true;
            // All four deltas are written, since the reader decodes four whenever the flag is set.
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.QuestId, value.QuestId);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.NpcId, value.NpcId);
            // For example, if StepIndex goes from 2 to 3 with the same quest, NPC and kind, this
            // line makes changed true and the entry is sent as changed.
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.StepIndex, value.StepIndex);
            // Kind's delta goes through the enum serializer's WriteDelta, which adds its own
            // changed bit ahead of the int delta.
            changed |= DeltaPacker<global::Game.Quest.QuestNpcContactKind>.WriteFunc(stream, oldValue.Kind, value.Kind);
            // Nothing changed: only the cleared bit stays.
            if (!changed)
            {
                stream.ResetFlagAtAndMovePosition(changedBitPos);
                return false;
            }
            // The flag stays set, and ReadDelta will decode all four fields.
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, global::SaveData.DataStorage.SeenQuestNpcContactData oldValue, ref global::SaveData.DataStorage.SeenQuestNpcContactData value)
        {
            // The outer flag from WriteDelta is consumed before the null check.
            if (stream.ReadBit())
            {
                if (stream.ReadIsNull(ref value))
                {
                    DeltaPacker<int>.ReadFunc(stream, oldValue.QuestId, ref value.QuestId);
                    DeltaPacker<int>.ReadFunc(stream, oldValue.NpcId, ref value.NpcId);
                    DeltaPacker<int>.ReadFunc(stream, oldValue.StepIndex, ref value.StepIndex);
                    // Kind's delta is read by the enum serializer's ReadDelta, which first
                    // consumes that nested bit.
                    DeltaPacker<global::Game.Quest.QuestNpcContactKind>.ReadFunc(stream, oldValue.Kind, ref value.Kind);
                }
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
            // Registers Write, Read and one shared delegate per delta direction, then calls
            // PurrEquality.Override.
            Packer<global::SaveData.DataStorage.SeenQuestNpcContactData>.RegisterWriter(Write);
            var _deltaWriterDelegate_global__SaveData_DataStorage_SeenQuestNpcContactData = new DeltaWriteFunc<global::SaveData.DataStorage.SeenQuestNpcContactData>(WriteDelta);
            DeltaPacker<global::SaveData.DataStorage.SeenQuestNpcContactData>.RegisterWriter(_deltaWriterDelegate_global__SaveData_DataStorage_SeenQuestNpcContactData);
            NativeDeltaPacker<global::SaveData.DataStorage.SeenQuestNpcContactData>.RegisterWriter(_deltaWriterDelegate_global__SaveData_DataStorage_SeenQuestNpcContactData);

            Packer<global::SaveData.DataStorage.SeenQuestNpcContactData>.RegisterReader(Read);
            var _deltaReaderDelegate_global__SaveData_DataStorage_SeenQuestNpcContactData = new DeltaReadFunc<global::SaveData.DataStorage.SeenQuestNpcContactData>(ReadDelta);
            DeltaPacker<global::SaveData.DataStorage.SeenQuestNpcContactData>.RegisterReader(_deltaReaderDelegate_global__SaveData_DataStorage_SeenQuestNpcContactData);
            NativeDeltaPacker<global::SaveData.DataStorage.SeenQuestNpcContactData>.RegisterReader(_deltaReaderDelegate_global__SaveData_DataStorage_SeenQuestNpcContactData);

            PurrEquality.Override<global::SaveData.DataStorage.SeenQuestNpcContactData>();
        }
    }
}
