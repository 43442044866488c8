using PurrNet.Packing;
using UnityEngine.Scripting;
using PurrNet;
using PurrNet.Transports;
using PurrNet.Logging;
using System.Diagnostics.CodeAnalysis;
using System.Buffers;
using System.Runtime.CompilerServices;

namespace PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    [Preserve]
    public static partial class SumAttribute_Serializer
    {
        /// <summary>
        /// Registers the full and delta handlers of this partial class for SumAttribute.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<global::SumAttribute>.RegisterWriter(Write);
            // The delta writer and reader are each shared by the managed and native delta packers.
            var _deltaWriterDelegate_global__SumAttribute = new DeltaWriteFunc<global::SumAttribute>(WriteDelta);
            DeltaPacker<global::SumAttribute>.RegisterWriter(_deltaWriterDelegate_global__SumAttribute);
            NativeDeltaPacker<global::SumAttribute>.RegisterWriter(_deltaWriterDelegate_global__SumAttribute);

            Packer<global::SumAttribute>.RegisterReader(Read);
            var _deltaReaderDelegate_global__SumAttribute = new DeltaReadFunc<global::SumAttribute>(ReadDelta);
            DeltaPacker<global::SumAttribute>.RegisterReader(_deltaReaderDelegate_global__SumAttribute);
            NativeDeltaPacker<global::SumAttribute>.RegisterReader(_deltaReaderDelegate_global__SumAttribute);

            // SumAttribute values are then compared through PurrNet equality.
            PurrEquality.Override<global::SumAttribute>();
        }
    }
}
