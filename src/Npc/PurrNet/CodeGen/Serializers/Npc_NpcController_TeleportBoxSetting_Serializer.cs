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
    public static partial class Npc_NpcController_TeleportBoxSetting_Serializer
    {
        /// <summary>
        /// Binds the partial class's full and delta methods for TeleportBoxSetting.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<global::Npc.NpcController.TeleportBoxSetting>.RegisterWriter(Write);
            // The managed and native delta packers share one writer delegate and one reader
            // delegate.
            var _deltaWriterDelegate_global__NpcController_TeleportBoxSetting = new DeltaWriteFunc<global::Npc.NpcController.TeleportBoxSetting>(WriteDelta);
            DeltaPacker<global::Npc.NpcController.TeleportBoxSetting>.RegisterWriter(_deltaWriterDelegate_global__NpcController_TeleportBoxSetting);
            NativeDeltaPacker<global::Npc.NpcController.TeleportBoxSetting>.RegisterWriter(_deltaWriterDelegate_global__NpcController_TeleportBoxSetting);

            Packer<global::Npc.NpcController.TeleportBoxSetting>.RegisterReader(Read);
            var _deltaReaderDelegate_global__NpcController_TeleportBoxSetting = new DeltaReadFunc<global::Npc.NpcController.TeleportBoxSetting>(ReadDelta);
            DeltaPacker<global::Npc.NpcController.TeleportBoxSetting>.RegisterReader(_deltaReaderDelegate_global__NpcController_TeleportBoxSetting);
            NativeDeltaPacker<global::Npc.NpcController.TeleportBoxSetting>.RegisterReader(_deltaReaderDelegate_global__NpcController_TeleportBoxSetting);

            // Compares TeleportBoxSetting values through PurrNet equality, including list deltas.
            PurrEquality.Override<global::Npc.NpcController.TeleportBoxSetting>();
        }
    }
}
