/*
 * Serializes NpcController.TeleportBoxSetting for PurrNet as a null marker followed by IdCurrency,
 * isPremiumPort, Type and Price, written whole or as per-field deltas against an earlier setting.
 * The readers fill the fields straight into the value by ref, and Type goes through whatever
 * packer is registered for Game.Locations.TeleportType. WriteDelta reserves a changed flag, ORs
 * the four field results and clears the flag when none changed, and ReadDelta reads that flag
 * before anything else. List<TeleportBoxSetting> is registered separately through
 * PackCollections.RegisterList.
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
    public static partial class Npc_NpcController_TeleportBoxSetting_Serializer
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, global::Npc.NpcController.TeleportBoxSetting value)
        {
            // The fields follow the null marker in declaration order; the readers keep that order.
            if (stream.WriteIsNull(value))
            {
                Packer<int>.Write(stream, value.IdCurrency);
                Packer<bool>.Write(stream, value.isPremiumPort);
                Packer<global::Game.Locations.TeleportType>.Write(stream, value.Type);
                Packer<int>.Write(stream, value.Price);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref global::Npc.NpcController.TeleportBoxSetting value)
        {
            // Passing value by ref lets the null check replace it before the fields are filled in
            // place.
            if (stream.ReadIsNull(ref value))
            {
                // Each read writes straight into a field of value, so no staging locals are
                // needed.
                Packer<int>.Read(stream, ref value.IdCurrency);
                Packer<bool>.Read(stream, ref value.isPremiumPort);
                Packer<global::Game.Locations.TeleportType>.Read(stream, ref value.Type);
                Packer<int>.Read(stream, ref value.Price);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, global::Npc.NpcController.TeleportBoxSetting oldValue, global::Npc.NpcController.TeleportBoxSetting value)
        {
            // changedBitPos records where the flag sits so it can be cleared later if no field
            // differs.
            int changedBitPos = stream.AdvanceOneBitAndSet();
            bool changed = default;
            // A null on either side is written whole and counts as a change.
            if (!stream.HandleNullScenarios(oldValue, value, ref changed))
                return true;
            // With |=, one differing field is enough; e.g. Price going from 100 to 150 with the
            // other three equal makes changed true, and the method returns true.
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.IdCurrency, value.IdCurrency);
            changed |= DeltaPacker<bool>.WriteFunc(stream, oldValue.isPremiumPort, value.isPremiumPort);
            changed |= DeltaPacker<global::Game.Locations.TeleportType>.WriteFunc(stream, oldValue.Type, value.Type);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.Price, value.Price);
            // Nothing changed: only the cleared bit stays.
            if (!changed)
            {
                stream.ResetFlagAtAndMovePosition(changedBitPos);
                return false;
            }
            // True leaves the flag set, telling ReadDelta that a null check and four field deltas
            // follow.
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, global::Npc.NpcController.TeleportBoxSetting oldValue, ref global::Npc.NpcController.TeleportBoxSetting value)
        {
            if (stream.ReadBit())
            {
                if (stream.ReadIsNull(ref value))
                {
                    // Each delta is decoded against the matching field of oldValue; in the Price
                    // example the baseline is the old Price of 100 and the result is 150.
                    DeltaPacker<int>.ReadFunc(stream, oldValue.IdCurrency, ref value.IdCurrency);
                    DeltaPacker<bool>.ReadFunc(stream, oldValue.isPremiumPort, ref value.isPremiumPort);
                    DeltaPacker<global::Game.Locations.TeleportType>.ReadFunc(stream, oldValue.Type, ref value.Type);
                    DeltaPacker<int>.ReadFunc(stream, oldValue.Price, ref value.Price);
                }
            }
            else
            {
                // Unchanged: a copy of the old value, sharing nothing with it.
                value = Packer.Copy(ref oldValue);
            }
        }

        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            // Write and Read go to Packer, while one shared delegate each for WriteDelta and
            // ReadDelta goes to DeltaPacker and NativeDeltaPacker.
            Packer<global::Npc.NpcController.TeleportBoxSetting>.RegisterWriter(Write);
            var _deltaWriterDelegate_global__NpcController_TeleportBoxSetting = new DeltaWriteFunc<global::Npc.NpcController.TeleportBoxSetting>(WriteDelta);
            DeltaPacker<global::Npc.NpcController.TeleportBoxSetting>.RegisterWriter(_deltaWriterDelegate_global__NpcController_TeleportBoxSetting);
            NativeDeltaPacker<global::Npc.NpcController.TeleportBoxSetting>.RegisterWriter(_deltaWriterDelegate_global__NpcController_TeleportBoxSetting);

            Packer<global::Npc.NpcController.TeleportBoxSetting>.RegisterReader(Read);
            var _deltaReaderDelegate_global__NpcController_TeleportBoxSetting = new DeltaReadFunc<global::Npc.NpcController.TeleportBoxSetting>(ReadDelta);
            DeltaPacker<global::Npc.NpcController.TeleportBoxSetting>.RegisterReader(_deltaReaderDelegate_global__NpcController_TeleportBoxSetting);
            NativeDeltaPacker<global::Npc.NpcController.TeleportBoxSetting>.RegisterReader(_deltaReaderDelegate_global__NpcController_TeleportBoxSetting);

            // PurrEquality.Override is called for this type once its packers are registered.
            PurrEquality.Override<global::Npc.NpcController.TeleportBoxSetting>();
        }
    }
}
