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
    public static partial class SubAttribute_Serializer
    {
        /// <summary>
        /// Wires Write, Read and the delta pair, defined in another part of this partial class,
        /// into the packers for SubAttribute, plus its equality override.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<SubAttribute>.RegisterWriter(Write);
            DeltaWriteFunc<SubAttribute> deltaWrite = WriteDelta;
            DeltaPacker<SubAttribute>.RegisterWriter(deltaWrite);
            // The delta writer is shared by the managed and native delta packers.
            NativeDeltaPacker<SubAttribute>.RegisterWriter(deltaWrite);
            Packer<SubAttribute>.RegisterReader(Read);
            DeltaReadFunc<SubAttribute> deltaRead = ReadDelta;
            DeltaPacker<SubAttribute>.RegisterReader(deltaRead);
            NativeDeltaPacker<SubAttribute>.RegisterReader(deltaRead);
            PurrEquality.Override<SubAttribute>();
        }
    }
}
#pragma warning restore CS0109
