/*
 * Serializes a QuestNpcMarkerService for PurrNet as a null marker followed by its contact resolver
 * and marker progress, and as per-field deltas against an earlier service. Both fields go through
 * the Packer and DeltaPacker entries that the QuestNpcContactResolver and QuestNpcMarkerProgress
 * serializers register, so one full write nests downward. The resolver writes its catalog and
 * progress service, and the progress writes its SeenContacts list. The fields are read and set
 * through Purrnet_Get__ and Purrnet_Set__ accessors, and on the read side they are staged in
 * locals.
 */
using PurrNet.Packing;
using UnityEngine.Scripting;
using PurrNet;
using PurrNet.Transports;
using PurrNet.Logging;
using System.Diagnostics.CodeAnalysis;
using System.Buffers;
using System.Runtime.CompilerServices;
using Game.Quest;

namespace Game.Quest.PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    [Preserve]
    public static class Game_Quest_QuestNpcMarkerService_Serializer
    {

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(global::PurrNet.Packing.BitPacker stream, global::Game.Quest.QuestNpcMarkerService value)
        {
            // Only a present service gets its two fields written, and Read expects them in the
            // order resolver, then progress.
            if (stream.WriteIsNull(value))
            {
                Packer<global::Game.Quest.QuestNpcContactResolver>.Write(stream, value.Purrnet_Get__contactResolver());

                Packer<global::SaveData.DataStorage.QuestNpcMarkerProgress>.Write(stream, value.Purrnet_Get__markerProgress());

            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(global::PurrNet.Packing.BitPacker stream, ref global::Game.Quest.QuestNpcMarkerService value)
        {
            // Staging locals, defaulted and passed to the setters only when a value is present.
            global::Game.Quest.QuestNpcContactResolver __cache_contactResolver__AutoGetterField_0 = default;
            global::SaveData.DataStorage.QuestNpcMarkerProgress __cache_markerProgress__AutoGetterField_1 = default;

            // Because value is passed by ref, the null check may swap in the instance that the
            // setters then fill.
            if (stream.ReadIsNull(ref value))
            {
                Packer<global::Game.Quest.QuestNpcContactResolver>.Read(stream, ref __cache_contactResolver__AutoGetterField_0);
                value.Purrnet_Set__contactResolver(__cache_contactResolver__AutoGetterField_0);

                Packer<global::SaveData.DataStorage.QuestNpcMarkerProgress>.Read(stream, ref __cache_markerProgress__AutoGetterField_1);
                value.Purrnet_Set__markerProgress(__cache_markerProgress__AutoGetterField_1);

            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(global::PurrNet.Packing.BitPacker stream, global::Game.Quest.QuestNpcMarkerService oldValue, global::Game.Quest.QuestNpcMarkerService value)
        {
            // The changed flag is reserved and set up front; if no field differs, it is cleared at
            // the same position.
            int changedBitsPos = stream.AdvanceOneBitAndSet();

            bool changed = default;
            // When either side is null, this call handles the write and the method returns true
            // without visiting the fields.
            if (!stream.HandleNullScenarios(oldValue, value, ref changed))
                return true;

            changed = DeltaPacker<global::Game.Quest.QuestNpcContactResolver>.WriteFunc(stream, oldValue.Purrnet_Get__contactResolver(), value.Purrnet_Get__contactResolver());
            // The OR keeps the flag set if either field changed; e.g. an unchanged resolver with
            // changed progress gives true.
            changed |= DeltaPacker<global::SaveData.DataStorage.QuestNpcMarkerProgress>.WriteFunc(stream, oldValue.Purrnet_Get__markerProgress(), value.Purrnet_Get__markerProgress());
            if (!changed)
            {
                // Resetting at changedBitsPos leaves a single zero bit, which ReadDelta's ReadBit
                // turns into a copy of oldValue.
                stream.ResetFlagAtAndMovePosition(changedBitsPos);
                return false;
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(global::PurrNet.Packing.BitPacker stream, global::Game.Quest.QuestNpcMarkerService oldValue, ref global::Game.Quest.QuestNpcMarkerService value)
        {
            global::Game.Quest.QuestNpcContactResolver __cache_contactResolver__AutoGetterField_0 = default;
            global::SaveData.DataStorage.QuestNpcMarkerProgress __cache_markerProgress__AutoGetterField_1 = default;

            if (stream.ReadBit())
            {
                if (stream.ReadIsNull(ref value))
                {
                    // The nested delta readers need oldValue's own resolver and progress as
                    // baselines, matching what WriteDelta compared.
                    DeltaPacker<global::Game.Quest.QuestNpcContactResolver>.ReadFunc(stream, oldValue.Purrnet_Get__contactResolver(), ref __cache_contactResolver__AutoGetterField_0);
                    value.Purrnet_Set__contactResolver(__cache_contactResolver__AutoGetterField_0);

                    DeltaPacker<global::SaveData.DataStorage.QuestNpcMarkerProgress>.ReadFunc(stream, oldValue.Purrnet_Get__markerProgress(), ref __cache_markerProgress__AutoGetterField_1);
                    value.Purrnet_Set__markerProgress(__cache_markerProgress__AutoGetterField_1);

                }
            }
            else
            {
                // No field data follows a clear flag, so the service comes from oldValue.
                value = Packer.Copy(ref oldValue);
            }
        }

        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<global::Game.Quest.QuestNpcMarkerService>.RegisterWriter(Write);
            var _deltaWriterDelegate_global__QuestNpcMarkerService = new DeltaWriteFunc<global::Game.Quest.QuestNpcMarkerService>(WriteDelta);
            DeltaPacker<global::Game.Quest.QuestNpcMarkerService>.RegisterWriter(_deltaWriterDelegate_global__QuestNpcMarkerService);
            NativeDeltaPacker<global::Game.Quest.QuestNpcMarkerService>.RegisterWriter(_deltaWriterDelegate_global__QuestNpcMarkerService);

            Packer<global::Game.Quest.QuestNpcMarkerService>.RegisterReader(Read);
            var _deltaReaderDelegate_global__QuestNpcMarkerService = new DeltaReadFunc<global::Game.Quest.QuestNpcMarkerService>(ReadDelta);
            DeltaPacker<global::Game.Quest.QuestNpcMarkerService>.RegisterReader(_deltaReaderDelegate_global__QuestNpcMarkerService);
            NativeDeltaPacker<global::Game.Quest.QuestNpcMarkerService>.RegisterReader(_deltaReaderDelegate_global__QuestNpcMarkerService);

            // Registration ends by calling PurrEquality.Override for the service type, after both
            // the reader and writer sets are in place.
            PurrEquality.Override<global::Game.Quest.QuestNpcMarkerService>();
        }
    }
}
