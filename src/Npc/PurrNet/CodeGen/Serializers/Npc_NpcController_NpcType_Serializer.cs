/*
 * Packs the NpcController.NpcType enum for PurrNet as an int, either whole or as a delta behind a
 * one-bit changed flag, by casting it and handing off to the int packers. Read casts back without
 * checking the number, and ReadDelta decodes against oldValue cast to int. Registration installs
 * the four methods into Packer, DeltaPacker and NativeDeltaPacker, and the Dictionary<NpcType,
 * string> registration in these serializers uses this type as its key.
 */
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
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, global::Npc.NpcController.NpcType value)
        {
            // The enum goes as its underlying integer.
            Packer<int>.Write(stream, (int)value);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref global::Npc.NpcController.NpcType value)
        {
            int raw = default;
            Packer<int>.Read(stream, ref raw);
            // Any int is accepted here; one that matches no member becomes an undefined NpcType.
            value = (global::Npc.NpcController.NpcType)raw;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, global::Npc.NpcController.NpcType oldValue, global::Npc.NpcController.NpcType value)
        {
            // Set first so that the flag bit comes before the int delta, which the reader decodes
            // after ReadBit.
            int changedBitPos = stream.AdvanceOneBitAndSet();
            bool changed = DeltaPacker<int>.WriteFunc(stream, (int)oldValue, (int)value);
            if (!changed)
            {
                // For example, if old and new are both the NpcType with the same number, the int
                // delta writer reports no change and only the cleared flag remains.
                stream.ResetFlagAtAndMovePosition(changedBitPos);
                return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, global::Npc.NpcController.NpcType oldValue, ref global::Npc.NpcController.NpcType value)
        {
            if (stream.ReadBit())
            {
                int raw = default;
                DeltaPacker<int>.ReadFunc(stream, (int)oldValue, ref raw);
                value = (global::Npc.NpcController.NpcType)raw;
            }
            else
            {
                // Flag clear: nothing else was written for this value, so oldValue is the result.
                value = Packer.Copy(ref oldValue);
            }
        }

        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<global::Npc.NpcController.NpcType>.RegisterWriter(Write);
            // The delta delegate is created once and shared by both delta packers.
            var _deltaWriterDelegate_global__NpcController_NpcType = new DeltaWriteFunc<global::Npc.NpcController.NpcType>(WriteDelta);
            DeltaPacker<global::Npc.NpcController.NpcType>.RegisterWriter(_deltaWriterDelegate_global__NpcController_NpcType);
            NativeDeltaPacker<global::Npc.NpcController.NpcType>.RegisterWriter(_deltaWriterDelegate_global__NpcController_NpcType);

            Packer<global::Npc.NpcController.NpcType>.RegisterReader(Read);
            var _deltaReaderDelegate_global__NpcController_NpcType = new DeltaReadFunc<global::Npc.NpcController.NpcType>(ReadDelta);
            DeltaPacker<global::Npc.NpcController.NpcType>.RegisterReader(_deltaReaderDelegate_global__NpcController_NpcType);
            NativeDeltaPacker<global::Npc.NpcController.NpcType>.RegisterReader(_deltaReaderDelegate_global__NpcController_NpcType);
        }
    }
}
