/*
 * Packs the QuestNpcContactKind enum for PurrNet by casting it to int and using the int packers,
 * both whole and as a delta against an earlier value. WriteDelta puts a one-bit changed flag ahead
 * of the int delta, and ReadDelta reads that flag first. Registration installs all four methods,
 * so the SeenQuestNpcContactData serializer's Packer<QuestNpcContactKind> calls land here.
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
    public static partial class Game_Quest_QuestNpcContactKind_Serializer
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, global::Game.Quest.QuestNpcContactKind value)
        {
            // The enum goes as its underlying integer.
            Packer<int>.Write(stream, (int)value);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref global::Game.Quest.QuestNpcContactKind value)
        {
            int raw = default;
            Packer<int>.Read(stream, ref raw);
            // The cast checks nothing, so an int that no member declares comes back as an
            // undefined enum value instead of failing.
            value = (global::Game.Quest.QuestNpcContactKind)raw;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, global::Game.Quest.QuestNpcContactKind oldValue, global::Game.Quest.QuestNpcContactKind value)
        {
            // The flag is reserved and set before the delta so that the reader's first bit says
            // whether an int delta follows.
            int changedBitPos = stream.AdvanceOneBitAndSet();
            bool changed = DeltaPacker<int>.WriteFunc(stream, (int)oldValue, (int)value);
            if (!changed)
            {
                // Clearing the flag leaves only a zero bit for an unchanged value, e.g. when old
                // and new both cast to 2.
                stream.ResetFlagAtAndMovePosition(changedBitPos);
                return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, global::Game.Quest.QuestNpcContactKind oldValue, ref global::Game.Quest.QuestNpcContactKind value)
        {
            // The int delta is decoded against oldValue cast to int, the same baseline the writer
            // compared with.
            if (stream.ReadBit())
            {
                int raw = default;
                DeltaPacker<int>.ReadFunc(stream, (int)oldValue, ref raw);
                value = (global::Game.Quest.QuestNpcContactKind)raw;
            }
            else
            {
                value = Packer.Copy(ref oldValue);
            }
        }

        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<global::Game.Quest.QuestNpcContactKind>.RegisterWriter(Write);
            // One delegate per direction is shared by DeltaPacker and NativeDeltaPacker, so both
            // delta paths run the same code.
            var _deltaWriterDelegate_global__QuestNpcContactKind = new DeltaWriteFunc<global::Game.Quest.QuestNpcContactKind>(WriteDelta);
            DeltaPacker<global::Game.Quest.QuestNpcContactKind>.RegisterWriter(_deltaWriterDelegate_global__QuestNpcContactKind);
            NativeDeltaPacker<global::Game.Quest.QuestNpcContactKind>.RegisterWriter(_deltaWriterDelegate_global__QuestNpcContactKind);

            Packer<global::Game.Quest.QuestNpcContactKind>.RegisterReader(Read);
            var _deltaReaderDelegate_global__QuestNpcContactKind = new DeltaReadFunc<global::Game.Quest.QuestNpcContactKind>(ReadDelta);
            DeltaPacker<global::Game.Quest.QuestNpcContactKind>.RegisterReader(_deltaReaderDelegate_global__QuestNpcContactKind);
            NativeDeltaPacker<global::Game.Quest.QuestNpcContactKind>.RegisterReader(_deltaReaderDelegate_global__QuestNpcContactKind);
        }
    }
}
