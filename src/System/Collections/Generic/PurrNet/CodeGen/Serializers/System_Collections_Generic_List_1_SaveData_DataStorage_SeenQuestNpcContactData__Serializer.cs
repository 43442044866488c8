/*
 * Registers packing for List<SeenQuestNpcContactData> through PackCollections.RegisterList; this
 * is the list type that the QuestNpcMarkerProgress serializer uses to write and read SeenContacts.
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

namespace System.Collections.Generic.PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    [Preserve]
    public static class System_Collections_Generic_List_1_SaveData_DataStorage_SeenQuestNpcContactData__Serializer
    {
        [RegisterPackers(-1)]
        internal static void Register()
        {
            PackCollections.RegisterList<global::SaveData.DataStorage.SeenQuestNpcContactData>();
        }
    }
}
