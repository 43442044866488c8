/*
 * Lets GameEventSystem references cross a BitPacker stream as presence only. The full writer and
 * reader carry nothing but the null marker, so no field of the object is encoded. The delta pair
 * adds one leading bit that is set only when the value switches between null and non-null;
 * otherwise the reader copies the old value. The registration method hooks all four methods into
 * the full and delta packers.
 */
using System.Runtime.CompilerServices;
using PurrNet.Packing;
using Game.EventSystem;
using PurrNet;
using PurrNet.Pooling;
using PurrNet.Logging;
using PurrNet.CodeGen;
using PurrNet.Utils;
using PurrNet.Packing;
using UnityEngine;
using UnityEngine.Scripting;
#pragma warning disable CS0109 // Disable warning about redundant 'new' keyword
namespace Game.EventSystem.PurrNet.CodeGen.Serializers
{
    [UnityEngine.Scripting.Preserve, GeneratedByIL]
    public static class Game_EventSystem_GameEventSystem_Serializer
    {
        /// <summary>
        /// Both branches of the null check are empty, so the stream receives the marker and nothing
        /// else, whether or not value is null.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(global::PurrNet.Packing.BitPacker stream, GameEventSystem value)
        {
            if (stream.WriteIsNull(value) == true)
            {
            }
        }
        /// <summary>
        /// Consumes only the marker that Write produced; no fields are read after it, so whatever
        /// ReadIsNull leaves in value is the result.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(global::PurrNet.Packing.BitPacker stream, ref GameEventSystem value)
        {
            if (stream.ReadIsNull<GameEventSystem>(ref value) == true)
            {
            }
        }
        /// <summary>
        /// Two different non-null instances count as unchanged: the stream gets a single 0 bit, and
        /// the reader copies oldValue.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(global::PurrNet.Packing.BitPacker stream, GameEventSystem oldValue, GameEventSystem value)
        {
            // Only a switch between null and non-null counts as a change; then the null flag follows.
            bool changed = (oldValue == null) != (value == null);
            stream.WriteBit(changed);
            if (changed)
                stream.WriteIsNull(value);
            return changed;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(global::PurrNet.Packing.BitPacker stream, GameEventSystem oldValue, ref GameEventSystem value)
        {
            // Kept symmetric with the general delta reader; with this writer the bit is set only
            // when the null state changes.
            if (stream.ReadBit() == true)
            {
                if (stream.ReadIsNull<GameEventSystem>(ref value) == true)
                {
                    return;
                }
            }
            else
            {
                // Bit clear means both sides had the same null state, so the previous value is
                // carried over unchanged.
                value = Packer.Copy(in oldValue);
            }
        }
        
        /// <summary>
        /// Gives Packer the writer and reader, and gives the same delta pair to both DeltaPacker
        /// and NativeDeltaPacker, so either path encodes changes alike. It then calls
        /// PurrEquality.Override for the type.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<GameEventSystem>.RegisterWriter(Write);
            DeltaWriteFunc<GameEventSystem> deltaWrite = WriteDelta;
            DeltaPacker<GameEventSystem>.RegisterWriter(deltaWrite);
            NativeDeltaPacker<GameEventSystem>.RegisterWriter(deltaWrite);
            Packer<GameEventSystem>.RegisterReader(Read);
            DeltaReadFunc<GameEventSystem> deltaRead = ReadDelta;
            DeltaPacker<GameEventSystem>.RegisterReader(deltaRead);
            NativeDeltaPacker<GameEventSystem>.RegisterReader(deltaRead);
            PurrEquality.Override<Game.EventSystem.GameEventSystem>();
        }
    }
}
#pragma warning restore CS0109
