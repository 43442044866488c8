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
        /// <summary>
        /// Binds this partial class's Write, Read and delta methods to the packer tables for
        /// SeenQuestNpcContactData.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<global::SaveData.DataStorage.SeenQuestNpcContactData>.RegisterWriter(Write);
            // One delegate instance is shared by DeltaPacker and NativeDeltaPacker, so both use
            // the same encoding.
            var _deltaWriterDelegate_global__SaveData_DataStorage_SeenQuestNpcContactData = new DeltaWriteFunc<global::SaveData.DataStorage.SeenQuestNpcContactData>(WriteDelta);
            DeltaPacker<global::SaveData.DataStorage.SeenQuestNpcContactData>.RegisterWriter(_deltaWriterDelegate_global__SaveData_DataStorage_SeenQuestNpcContactData);
            NativeDeltaPacker<global::SaveData.DataStorage.SeenQuestNpcContactData>.RegisterWriter(_deltaWriterDelegate_global__SaveData_DataStorage_SeenQuestNpcContactData);

            Packer<global::SaveData.DataStorage.SeenQuestNpcContactData>.RegisterReader(Read);
            var _deltaReaderDelegate_global__SaveData_DataStorage_SeenQuestNpcContactData = new DeltaReadFunc<global::SaveData.DataStorage.SeenQuestNpcContactData>(ReadDelta);
            DeltaPacker<global::SaveData.DataStorage.SeenQuestNpcContactData>.RegisterReader(_deltaReaderDelegate_global__SaveData_DataStorage_SeenQuestNpcContactData);
            NativeDeltaPacker<global::SaveData.DataStorage.SeenQuestNpcContactData>.RegisterReader(_deltaReaderDelegate_global__SaveData_DataStorage_SeenQuestNpcContactData);

            // List comparisons of these elements then use PurrNet equality.
            PurrEquality.Override<global::SaveData.DataStorage.SeenQuestNpcContactData>();
        }
    }
}
