/*
 * Registers packing for List<NpcController.TeleportBoxSetting> through
 * PackCollections.RegisterList; the TeleportBoxSetting serializer registers the element type's own
 * Write, Read and delta methods.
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
    public static class System_Collections_Generic_List_1_Npc_NpcController_TeleportBoxSetting__Serializer
    {
        [RegisterPackers(-1)]
        internal static void Register()
        {
            PackCollections.RegisterList<global::Npc.NpcController.TeleportBoxSetting>();
        }
    }
}
