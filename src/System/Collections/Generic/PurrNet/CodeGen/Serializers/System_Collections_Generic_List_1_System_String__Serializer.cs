/*
 * Makes List<string> packable through one PackCollections.RegisterList call, invoked by the
 * RegisterPackers hook on Register.
 */
using System.Runtime.CompilerServices;
using PurrNet.Packing;

using PurrNet;
using PurrNet.Pooling;
using PurrNet.Logging;
using PurrNet.Utils;
using PurrNet.Packing;
using UnityEngine;
using UnityEngine.Scripting;
#pragma warning disable CS0109 // Disable warning about redundant 'new' keyword
namespace System.Collections.Generic.PurrNet.CodeGen.Serializers
{
    [UnityEngine.Scripting.Preserve, GeneratedByIL]
    public static class System_Collections_Generic_List_1_System_String__Serializer
    {
        [RegisterPackers(-1)]
        internal static void Register()
        {
            // Nothing else is defined here; the list's format is whatever RegisterList installs
            // for string elements.
            PackCollections.RegisterList<string>();
        }
    }
}
#pragma warning restore CS0109
