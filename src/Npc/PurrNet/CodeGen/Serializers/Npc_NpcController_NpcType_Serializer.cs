using PurrNet.Packing;
using UnityEngine.Scripting;
using PurrNet;
using PurrNet.Transports;
using PurrNet.Logging;
using System.Diagnostics.CodeAnalysis;
using System.Buffers;
using System.Runtime.CompilerServices;
using Npc;

namespace Npc.PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    [Preserve]
    public static partial class Npc_NpcController_NpcType_Serializer
    {
        /// <summary>
        /// Registers the partial class's packers for NpcController.NpcType, which is also used as a
        /// dictionary key.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<global::Npc.NpcController.NpcType>.RegisterWriter(Write);
            // One delta writer delegate is shared by both delta packer tables.
            var _deltaWriterDelegate_global__NpcController_NpcType = new DeltaWriteFunc<global::Npc.NpcController.NpcType>(WriteDelta);
            DeltaPacker<global::Npc.NpcController.NpcType>.RegisterWriter(_deltaWriterDelegate_global__NpcController_NpcType);
            NativeDeltaPacker<global::Npc.NpcController.NpcType>.RegisterWriter(_deltaWriterDelegate_global__NpcController_NpcType);

            Packer<global::Npc.NpcController.NpcType>.RegisterReader(Read);
            var _deltaReaderDelegate_global__NpcController_NpcType = new DeltaReadFunc<global::Npc.NpcController.NpcType>(ReadDelta);
            DeltaPacker<global::Npc.NpcController.NpcType>.RegisterReader(_deltaReaderDelegate_global__NpcController_NpcType);
            // No PurrEquality override is registered here, so default comparison applies.
            NativeDeltaPacker<global::Npc.NpcController.NpcType>.RegisterReader(_deltaReaderDelegate_global__NpcController_NpcType);
        }
    }
}
