/*
 * Carries LocalizationLanguage enum values on a BitPacker in their int form, reusing the int
 * packer for full values and the int delta packer for changes. There is no null marker anywhere,
 * since an enum value cannot be null. The delta writer keeps its leading bit only when the int
 * delta writer reports a difference. The reader either decodes that delta against the old value or
 * copies the old value.
 */
using System.Runtime.CompilerServices;
using PurrNet.Packing;
using NorroVel.Localizations;
using PurrNet;
using PurrNet.Pooling;
using PurrNet.Logging;
using PurrNet.CodeGen;
using PurrNet.Utils;
using PurrNet.Packing;
using UnityEngine;
using UnityEngine.Scripting;
#pragma warning disable CS0109 // Disable warning about redundant 'new' keyword
namespace NorroVel.Localizations.PurrNet.CodeGen.Serializers
{
    [UnityEngine.Scripting.Preserve, GeneratedByIL]
    public static partial class NorroVel_Localizations_LocalizationLanguage_Serializer
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, LocalizationLanguage value)
        {
            // The enum goes as its underlying integer.
            Packer<int>.Write(stream, (int)value);
        }

        /// <summary>
        /// Any int read back is cast to the enum without a range check, so a number that matches no
        /// named member arrives as that bare number.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref LocalizationLanguage value)
        {
            int raw = default;
            Packer<int>.Read(stream, ref raw);
            value = (LocalizationLanguage)raw;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, LocalizationLanguage oldValue, LocalizationLanguage value)
        {
            // For example, if old and new hold the same member and the int delta writer reports no
            // change, the position is moved back so that only a cleared bit remains.
            int changedBitPos = stream.AdvanceOneBitAndSet();
            bool changed = DeltaPacker<int>.WriteFunc(stream, (int)oldValue, (int)value);
            if (!changed)
            {
                stream.ResetFlagAtAndMovePosition(changedBitPos);
                return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, LocalizationLanguage oldValue, ref LocalizationLanguage value)
        {
            if (stream.ReadBit())
            {
                int raw = default;
                // The delta is decoded relative to oldValue's int form, so both sides must start
                // from the same old value for the result to match.
                DeltaPacker<int>.ReadFunc(stream, (int)oldValue, ref raw);
                value = (LocalizationLanguage)raw;
            }
            else
            {
                // Bit clear means the int delta writer found no difference, so the previous member
                // is kept.
                value = Packer.Copy(ref oldValue);
            }
        }

        /// <summary>
        /// Wires Write, Read and the delta pair into the full and delta packers. Unlike the other types, no equality override is
        /// registered here.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<LocalizationLanguage>.RegisterWriter(Write);
            DeltaWriteFunc<LocalizationLanguage> deltaWrite = WriteDelta;
            DeltaPacker<LocalizationLanguage>.RegisterWriter(deltaWrite);
            NativeDeltaPacker<LocalizationLanguage>.RegisterWriter(deltaWrite);
            Packer<LocalizationLanguage>.RegisterReader(Read);
            DeltaReadFunc<LocalizationLanguage> deltaRead = ReadDelta;
            DeltaPacker<LocalizationLanguage>.RegisterReader(deltaRead);
            NativeDeltaPacker<LocalizationLanguage>.RegisterReader(deltaRead);
        }
    }
}
#pragma warning restore CS0109
