/*
 * Registers packing for arrays of UnityEngine.Color through one PackCollections.RegisterArray call
 * and defines no reader or writer of its own.
 */
using PurrNet.Packing;
using UnityEngine.Scripting;
using PurrNet;
using PurrNet.Transports;
using PurrNet.Logging;
using System.Diagnostics.CodeAnalysis;
using System.Buffers;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace UnityEngine.PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    [Preserve]
    public static class UnityEngine_Color_I__I__I__I__Serializer
    {
        [RegisterPackers(-1)]
        internal static void Register()
        {
            PackCollections.RegisterArray<global::UnityEngine.Color[]>();
        }
    }
}
