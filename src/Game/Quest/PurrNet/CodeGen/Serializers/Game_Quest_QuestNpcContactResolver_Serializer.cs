/*
 * Serializes a QuestNpcContactResolver for PurrNet as a null marker followed by its QuestCatalog
 * and QuestProgressService, and as per-field deltas against an earlier resolver. The two fields
 * are reached only through the resolver's Purrnet_Get__ and Purrnet_Set__ accessor methods, so the
 * readers stage each value in a local before handing it to the setter. All four methods take the
 * catalog first and then the progress service, and the stream only decodes if writer and reader
 * keep that order. The QuestNpcMarkerService serializer writes its resolver through the Packer
 * entries registered here.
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
    public static class Game_Quest_QuestNpcContactResolver_Serializer
    {

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(global::PurrNet.Packing.BitPacker stream, global::Game.Quest.QuestNpcContactResolver value)
        {
            // Fields follow only when this reports a value; otherwise the marker alone stands for
            // the resolver.
            if (stream.WriteIsNull(value))
            {
                // Each field goes through the packer registered for its own type, so QuestCatalog
                // and QuestProgressService need packers of their own.
                Packer<QuestCatalog>.Write(stream, value.Purrnet_Get__questCatalog());

                Packer<QuestProgressService>.Write(stream, value.Purrnet_Get__questProgressService());

            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(global::PurrNet.Packing.BitPacker stream, ref global::Game.Quest.QuestNpcContactResolver value)
        {
            // Staging locals; they reach the setters only when the null check reports a value.
            QuestCatalog __cache_questCatalog__AutoGetterField_0 = default;
            QuestProgressService __cache_questProgressService__AutoGetterField_1 = default;

            // value is passed by ref, so the null check can replace it before the setters run on
            // it.
            if (stream.ReadIsNull(ref value))
            {
                Packer<QuestCatalog>.Read(stream, ref __cache_questCatalog__AutoGetterField_0);
                value.Purrnet_Set__questCatalog(__cache_questCatalog__AutoGetterField_0);

                Packer<QuestProgressService>.Read(stream, ref __cache_questProgressService__AutoGetterField_1);
                value.Purrnet_Set__questProgressService(__cache_questProgressService__AutoGetterField_1);

            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(global::PurrNet.Packing.BitPacker stream, global::Game.Quest.QuestNpcContactResolver oldValue, global::Game.Quest.QuestNpcContactResolver value)
        {
            int changedBitsPos = stream.AdvanceOneBitAndSet();

            bool changed = default;
            // A false result means the null case was handled by this call, and the method reports
            // a change without touching either field.
            if (!stream.HandleNullScenarios(oldValue, value, ref changed))
                return true;

            changed = DeltaPacker<QuestCatalog>.WriteFunc(stream, oldValue.Purrnet_Get__questCatalog(), value.Purrnet_Get__questCatalog());
            // The |= keeps a change seen in the catalog even if the progress service is unchanged.
            changed |= DeltaPacker<QuestProgressService>.WriteFunc(stream, oldValue.Purrnet_Get__questProgressService(), value.Purrnet_Get__questProgressService());
            if (!changed)
            {
                // For example, if neither field's delta writer reports a difference, the flag is
                // cleared and false tells the caller the resolver is unchanged.
                stream.ResetFlagAtAndMovePosition(changedBitsPos);
                return false;
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(global::PurrNet.Packing.BitPacker stream, global::Game.Quest.QuestNpcContactResolver oldValue, ref global::Game.Quest.QuestNpcContactResolver value)
        {
            QuestCatalog __cache_questCatalog__AutoGetterField_0 = default;
            QuestProgressService __cache_questProgressService__AutoGetterField_1 = default;

            if (stream.ReadBit())
            {
                if (stream.ReadIsNull(ref value))
                {
                    // Each delta is applied against the matching field of oldValue, so the
                    // receiver needs the same baseline the sender compared with.
                    DeltaPacker<QuestCatalog>.ReadFunc(stream, oldValue.Purrnet_Get__questCatalog(), ref __cache_questCatalog__AutoGetterField_0);
                    value.Purrnet_Set__questCatalog(__cache_questCatalog__AutoGetterField_0);

                    DeltaPacker<QuestProgressService>.ReadFunc(stream, oldValue.Purrnet_Get__questProgressService(), ref __cache_questProgressService__AutoGetterField_1);
                    value.Purrnet_Set__questProgressService(__cache_questProgressService__AutoGetterField_1);

                }
            }
            else
            {
                // Flag clear: no field bits follow, so the result comes from oldValue through
                // Packer.Copy.
                value = Packer.Copy(ref oldValue);
            }
        }

        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<global::Game.Quest.QuestNpcContactResolver>.RegisterWriter(Write);
            var _deltaWriterDelegate_global__QuestNpcContactResolver = new DeltaWriteFunc<global::Game.Quest.QuestNpcContactResolver>(WriteDelta);
            DeltaPacker<global::Game.Quest.QuestNpcContactResolver>.RegisterWriter(_deltaWriterDelegate_global__QuestNpcContactResolver);
            NativeDeltaPacker<global::Game.Quest.QuestNpcContactResolver>.RegisterWriter(_deltaWriterDelegate_global__QuestNpcContactResolver);

            Packer<global::Game.Quest.QuestNpcContactResolver>.RegisterReader(Read);
            var _deltaReaderDelegate_global__QuestNpcContactResolver = new DeltaReadFunc<global::Game.Quest.QuestNpcContactResolver>(ReadDelta);
            DeltaPacker<global::Game.Quest.QuestNpcContactResolver>.RegisterReader(_deltaReaderDelegate_global__QuestNpcContactResolver);
            NativeDeltaPacker<global::Game.Quest.QuestNpcContactResolver>.RegisterReader(_deltaReaderDelegate_global__QuestNpcContactResolver);

            // Unlike the enum serializers here, this registration also calls PurrEquality.Override
            // for the type.
            PurrEquality.Override<global::Game.Quest.QuestNpcContactResolver>();
        }
    }
}
