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
    public static partial class Attribute_Serializer
    {
        /// <summary>
        /// Binds the partial class's Write, Read and delta methods for Attribute in the global
        /// namespace.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<global::Attribute>.RegisterWriter(Write);
            // A single delta writer delegate is shared by both delta packers.
            var _deltaWriterDelegate_global__Attribute = new DeltaWriteFunc<global::Attribute>(WriteDelta);
            DeltaPacker<global::Attribute>.RegisterWriter(_deltaWriterDelegate_global__Attribute);
            NativeDeltaPacker<global::Attribute>.RegisterWriter(_deltaWriterDelegate_global__Attribute);

            Packer<global::Attribute>.RegisterReader(Read);
            var _deltaReaderDelegate_global__Attribute = new DeltaReadFunc<global::Attribute>(ReadDelta);
            DeltaPacker<global::Attribute>.RegisterReader(_deltaReaderDelegate_global__Attribute);
            NativeDeltaPacker<global::Attribute>.RegisterReader(_deltaReaderDelegate_global__Attribute);

            // Attribute values are compared through PurrNet equality.
            PurrEquality.Override<global::Attribute>();
        }
    }
}
