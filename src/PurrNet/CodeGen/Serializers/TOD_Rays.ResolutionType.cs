/*
 * Serializes TOD_Rays.ResolutionType for PurrNet by casting it to int, either in full through
 * Write and Read or as a change from an earlier value through WriteDelta and ReadDelta.
 * Register_Type_Generated_PurrNet hooks all four into Packer, DeltaPacker and NativeDeltaPacker
 * for this enum. Delta data starts with one flag bit and carries an int delta only when that bit
 * is 1, so writer and reader must come from this same pair.
 */
#pragma warning disable 0612, 1591, 0618
using System.Runtime.CompilerServices;
using System;
using PurrNet.Modules;
using PurrNet.Packing;
using PurrNet.Utils;
using PurrNet.Authentication;
using PurrNet.Pooling;
using PurrNet.Logging;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;
using Scene = UnityEngine.SceneManagement.Scene;
using UnityScene = UnityEngine.SceneManagement.Scene;

namespace PurrNet.CodeGen.Serializers {
    [GeneratedByIL]
    [UnityEngine.Scripting.PreserveAttribute]
    public static partial class TOD_Rays_ResolutionType_Serializer {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, global::TOD_Rays.ResolutionType value) {
            // The enum goes as its underlying integer.
            Packer<int>.Write(stream, (int)value);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref global::TOD_Rays.ResolutionType value) {
            // Packer<int> can only fill an int, hence the local; casting back keeps any int as-is,
            // named member or not.
            int raw = default;
            Packer<int>.Read(stream, ref raw);
            value = (global::TOD_Rays.ResolutionType)raw;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, global::TOD_Rays.ResolutionType oldValue, global::TOD_Rays.ResolutionType value) {
            // Sets a flag bit to 1 up front and remembers where it sits.
            int changedBitPos = stream.AdvanceOneBitAndSet();
            bool changed = DeltaPacker<int>.WriteFunc(stream, (int)oldValue, (int)value);
            // For example, with old 5 and new 5 the int delta writer returns false, so the flag at
            // changedBitPos is cleared and false reports no change.
            if (!changed) {
                stream.ResetFlagAtAndMovePosition(changedBitPos);
                return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, global::TOD_Rays.ResolutionType oldValue, ref global::TOD_Rays.ResolutionType value) {
            // This flag is the one WriteDelta set or cleared.
            if (stream.ReadBit()) {
                int raw = default;
                DeltaPacker<int>.ReadFunc(stream, (int)oldValue, ref raw);
                value = (global::TOD_Rays.ResolutionType)raw;
            } else {
                // A 0 flag means nothing followed, so oldValue is kept.
                value = Packer.Copy(ref oldValue);
            }
        }

        /// <summary>
        /// Registers the packers for this enum.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet() {
            Packer<global::TOD_Rays.ResolutionType>.RegisterWriter(Write);
            DeltaWriteFunc<global::TOD_Rays.ResolutionType> deltaWrite0 = WriteDelta;
            DeltaPacker<global::TOD_Rays.ResolutionType>.RegisterWriter(deltaWrite0);
            NativeDeltaPacker<global::TOD_Rays.ResolutionType>.RegisterWriter(deltaWrite0);
            Packer<global::TOD_Rays.ResolutionType>.RegisterReader(Read);
            DeltaReadFunc<global::TOD_Rays.ResolutionType> deltaRead0 = ReadDelta;
            DeltaPacker<global::TOD_Rays.ResolutionType>.RegisterReader(deltaRead0);
            NativeDeltaPacker<global::TOD_Rays.ResolutionType>.RegisterReader(deltaRead0);
        }
    }
}
