/*
 * Makes List<LocalizationLanguage> packable with a single PackCollections.RegisterList call, run
 * through the RegisterPackers hook.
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
    public static class System_Collections_Generic_List_1_NorroVel_Localizations_LocalizationLanguage__Serializer
    {
        [RegisterPackers(-1)]
        internal static void Register()
        {
            // The element type has its own serializer, which registers LocalizationLanguage
            // separately from this list registration.
            PackCollections.RegisterList<NorroVel.Localizations.LocalizationLanguage>();
        }
    }
}
#pragma warning restore CS0109
