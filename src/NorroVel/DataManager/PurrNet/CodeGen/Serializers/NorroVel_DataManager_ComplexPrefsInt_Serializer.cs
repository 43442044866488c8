/*
 * Encodes ComplexPrefsInt values on a BitPacker through their ComplexPrefsValue<int> form, so the
 * int-valued base type's packers decide the actual format. The full pair writes or reads a null
 * marker and then the exact base type. The delta writer sets a change bit, routes null cases
 * through HandleNullScenarios and other cases through the base delta writer, and rolls the bit
 * back when nothing differs. The delta reader mirrors that bit, and the registration method
 * installs all four methods plus the equality override.
 */
using System.Runtime.CompilerServices;
using PurrNet.Packing;
using NorroVel.DataManager;
using PurrNet;
using PurrNet.Pooling;
using PurrNet.Logging;
using PurrNet.CodeGen;
using PurrNet.Utils;
using PurrNet.Packing;
using UnityEngine;
using UnityEngine.Scripting;
#pragma warning disable CS0109 // Disable warning about redundant 'new' keyword
namespace NorroVel.DataManager.PurrNet.CodeGen.Serializers
{
    [UnityEngine.Scripting.Preserve, GeneratedByIL]
    public static class NorroVel_DataManager_ComplexPrefsInt_Serializer
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(global::PurrNet.Packing.BitPacker stream, ComplexPrefsInt value)
        {
            if (stream.WriteIsNull(value) == true)
            {
                // Only the null marker is specific to this type; everything after it is the
                // ComplexPrefsValue<int> encoding.
                Packer<ComplexPrefsValue<int>>.WriteAsExactType(stream, value);
            }
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(global::PurrNet.Packing.BitPacker stream, ref ComplexPrefsInt value)
        {
            if (stream.ReadIsNull<ComplexPrefsInt>(ref value) == true)
            {
                // The local of the base type exists only so the value can be passed by ref; the
                // cast back restores the declared type.
                ComplexPrefsValue<int> _valueRef = value;
                Packer<ComplexPrefsValue<int>>.ReadAsExactType(stream, ref _valueRef);
                value = (ComplexPrefsInt)_valueRef;
            }
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(global::PurrNet.Packing.BitPacker stream, ComplexPrefsInt oldValue, ComplexPrefsInt value)
        {
            // The bit set here stays only if the null handling or the base delta writer reports a
            // change.
            var basePos = stream.AdvanceOneBitAndSet();
            bool results = default;
            if (stream.HandleNullScenarios(oldValue, value, ref results) == false)
            {
                return true;
            }
            results |= DeltaPacker<ComplexPrefsValue<int>>.WriteFunc(stream, oldValue, value);
            if (results == false)
            {
                // Clearing the bit and moving back to basePos leaves a single 0 bit, which
                // ReadDelta answers with a copy of oldValue.
                stream.ResetFlagAtAndMovePosition(basePos);
                return false;
            }
            return true;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(global::PurrNet.Packing.BitPacker stream, ComplexPrefsInt oldValue, ref ComplexPrefsInt value)
        {
            if (stream.ReadBit() == true)
            {
                if (stream.ReadIsNull<ComplexPrefsInt>(ref value) == true)
                {
                    ComplexPrefsValue<int> _valueRef = value;
                    DeltaPacker<ComplexPrefsValue<int>>.ReadFunc(stream, oldValue, ref _valueRef);
                    value = (ComplexPrefsInt)_valueRef;
                    return;
                }
            }
            else
            {
                value = Packer.Copy(in oldValue);
            }
        }
        
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<ComplexPrefsInt>.RegisterWriter(Write);
            DeltaWriteFunc<ComplexPrefsInt> deltaWrite = WriteDelta;
            DeltaPacker<ComplexPrefsInt>.RegisterWriter(deltaWrite);
            NativeDeltaPacker<ComplexPrefsInt>.RegisterWriter(deltaWrite);
            Packer<ComplexPrefsInt>.RegisterReader(Read);
            DeltaReadFunc<ComplexPrefsInt> deltaRead = ReadDelta;
            DeltaPacker<ComplexPrefsInt>.RegisterReader(deltaRead);
            NativeDeltaPacker<ComplexPrefsInt>.RegisterReader(deltaRead);
            PurrEquality.Override<NorroVel.DataManager.ComplexPrefsInt>();
        }
    }
}
#pragma warning restore CS0109
