/*
 * Registers packing for Dictionary<NpcController.NpcType, string> through
 * PackCollections.RegisterDictionary; its key type, NpcType, has its own serializer among these
 * files.
 */
using PurrNet.Packing;
using UnityEngine.Scripting;
using PurrNet;
using PurrNet.Transports;
using PurrNet.Logging;
using System.Diagnostics.CodeAnalysis;
using System.Buffers;
using System.Runtime.CompilerServices;
using Npc;

namespace System.Collections.Generic.PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    [Preserve]
    public static class System_Collections_Generic_Dictionary_2_Npc_NpcController_NpcType_System_String__Serializer
    {
        /// <summary>
        /// Uses the same RegisterPackers(-1) attribute as the other registration methods.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register()
        {
            PackCollections.RegisterDictionary<global::Npc.NpcController.NpcType, string>();
        }
    }
}
