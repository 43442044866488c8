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
        /// <summary>
        /// Registers full and delta handlers for QuestNpcContactKind, defined in this partial
        /// class.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<global::Game.Quest.QuestNpcContactKind>.RegisterWriter(Write);
            // The same delta writer serves both the managed and native delta packers.
            var _deltaWriterDelegate_global__QuestNpcContactKind = new DeltaWriteFunc<global::Game.Quest.QuestNpcContactKind>(WriteDelta);
            DeltaPacker<global::Game.Quest.QuestNpcContactKind>.RegisterWriter(_deltaWriterDelegate_global__QuestNpcContactKind);
            NativeDeltaPacker<global::Game.Quest.QuestNpcContactKind>.RegisterWriter(_deltaWriterDelegate_global__QuestNpcContactKind);

            Packer<global::Game.Quest.QuestNpcContactKind>.RegisterReader(Read);
            var _deltaReaderDelegate_global__QuestNpcContactKind = new DeltaReadFunc<global::Game.Quest.QuestNpcContactKind>(ReadDelta);
            DeltaPacker<global::Game.Quest.QuestNpcContactKind>.RegisterReader(_deltaReaderDelegate_global__QuestNpcContactKind);
            // Unlike the class serializers, no equality override is registered for this type.
            NativeDeltaPacker<global::Game.Quest.QuestNpcContactKind>.RegisterReader(_deltaReaderDelegate_global__QuestNpcContactKind);
        }
    }
}
