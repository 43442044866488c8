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
    public static partial class CharacterStats_Serializer
    {
        /// <summary>
        /// Registers the full and delta handlers of this partial class for CharacterStats.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<global::CharacterStats>.RegisterWriter(Write);
            // The managed and native delta packers share one writer delegate.
            var _deltaWriterDelegate_global__CharacterStats = new DeltaWriteFunc<global::CharacterStats>(WriteDelta);
            DeltaPacker<global::CharacterStats>.RegisterWriter(_deltaWriterDelegate_global__CharacterStats);
            NativeDeltaPacker<global::CharacterStats>.RegisterWriter(_deltaWriterDelegate_global__CharacterStats);

            Packer<global::CharacterStats>.RegisterReader(Read);
            var _deltaReaderDelegate_global__CharacterStats = new DeltaReadFunc<global::CharacterStats>(ReadDelta);
            DeltaPacker<global::CharacterStats>.RegisterReader(_deltaReaderDelegate_global__CharacterStats);
            NativeDeltaPacker<global::CharacterStats>.RegisterReader(_deltaReaderDelegate_global__CharacterStats);

            // CharacterStats values are then compared through PurrNet equality.
            PurrEquality.Override<global::CharacterStats>();
        }
    }
}
