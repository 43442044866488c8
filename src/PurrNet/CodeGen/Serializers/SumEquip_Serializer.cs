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
    public static partial class SumEquip_Serializer
    {
        /// <summary>
        /// Registers the full and delta handlers of this partial class for SumEquip.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<global::SumEquip>.RegisterWriter(Write);
            // One delegate serves both delta packer tables.
            var _deltaWriterDelegate_global__SumEquip = new DeltaWriteFunc<global::SumEquip>(WriteDelta);
            DeltaPacker<global::SumEquip>.RegisterWriter(_deltaWriterDelegate_global__SumEquip);
            NativeDeltaPacker<global::SumEquip>.RegisterWriter(_deltaWriterDelegate_global__SumEquip);

            Packer<global::SumEquip>.RegisterReader(Read);
            var _deltaReaderDelegate_global__SumEquip = new DeltaReadFunc<global::SumEquip>(ReadDelta);
            DeltaPacker<global::SumEquip>.RegisterReader(_deltaReaderDelegate_global__SumEquip);
            NativeDeltaPacker<global::SumEquip>.RegisterReader(_deltaReaderDelegate_global__SumEquip);

            // SumEquip values are then compared through PurrNet equality.
            PurrEquality.Override<global::SumEquip>();
        }
    }
}
