using System;
using System.Runtime.CompilerServices;
using PurrNet.Packing;

using PurrNet;
using PurrNet.Pooling;
using PurrNet.Logging;
using PurrNet.CodeGen;
using PurrNet.Utils;
using PurrNet.Packing;
using UnityEngine;
using UnityEngine.Scripting;
#pragma warning disable CS0109 // Disable warning about redundant 'new' keyword
namespace PurrNet.CodeGen.Serializers
{
    [UnityEngine.Scripting.Preserve, GeneratedByIL]
    public static partial class EnemyStatus_Attribute_Serializer
    {
        /// <summary>
        /// Registers packers for the nested EnemyStatus.Attribute type, whose Write, Read and delta
        /// methods live in another part of this partial class.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<EnemyStatus.Attribute>.RegisterWriter(Write);
            DeltaWriteFunc<EnemyStatus.Attribute> deltaWrite = WriteDelta;
            DeltaPacker<EnemyStatus.Attribute>.RegisterWriter(deltaWrite);
            NativeDeltaPacker<EnemyStatus.Attribute>.RegisterWriter(deltaWrite);
            Packer<EnemyStatus.Attribute>.RegisterReader(Read);
            DeltaReadFunc<EnemyStatus.Attribute> deltaRead = ReadDelta;
            DeltaPacker<EnemyStatus.Attribute>.RegisterReader(deltaRead);
            NativeDeltaPacker<EnemyStatus.Attribute>.RegisterReader(deltaRead);
            // The override makes PurrNet compare EnemyStatus.Attribute values with its own
            // equality when checking for changes.
            PurrEquality.Override<EnemyStatus.Attribute>();
        }
    }
}
#pragma warning restore CS0109
