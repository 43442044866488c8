/*
 * Encodes ComplexPrefsString values on a BitPacker as their ComplexPrefsValue<string> base, adding
 * only a null marker for full values. The delta writer starts with a change bit, hands null cases
 * to HandleNullScenarios, and hands the rest to the base type's delta writer. If neither reports a
 * change, it clears the bit and rewinds the stream to it. ReadDelta reads that bit to decide
 * between decoding the delta through the same base packer and copying the old value. The
 * registration method wires all four methods and the equality override.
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
    public static class NorroVel_DataManager_ComplexPrefsString_Serializer
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(global::PurrNet.Packing.BitPacker stream, ComplexPrefsString value)
        {
            if (stream.WriteIsNull(value) == true)
            {
                // After the marker, the value is written exactly as a ComplexPrefsValue<string>,
                // so that packer's format is this type's format.
                Packer<ComplexPrefsValue<string>>.WriteAsExactType(stream, value);
            }
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(global::PurrNet.Packing.BitPacker stream, ref ComplexPrefsString value)
        {
            if (stream.ReadIsNull<ComplexPrefsString>(ref value) == true)
            {
                // Routed through a base-typed local because ref needs a variable of the exact
                // parameter type; the result is cast back to ComplexPrefsString.
                ComplexPrefsValue<string> _valueRef = value;
                Packer<ComplexPrefsValue<string>>.ReadAsExactType(stream, ref _valueRef);
                value = (ComplexPrefsString)_valueRef;
            }
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(global::PurrNet.Packing.BitPacker stream, ComplexPrefsString oldValue, ComplexPrefsString value)
        {
            // The returned position lets the rollback below find this bit again.
            var basePos = stream.AdvanceOneBitAndSet();
            bool results = default;
            if (stream.HandleNullScenarios(oldValue, value, ref results) == false)
            {
                return true;
            }
            // With oldValue and value both non-null, whether anything is sent depends only on this
            // call's result.
            results |= DeltaPacker<ComplexPrefsValue<string>>.WriteFunc(stream, oldValue, value);
            if (results == false)
            {
                stream.ResetFlagAtAndMovePosition(basePos);
                return false;
            }
            return true;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(global::PurrNet.Packing.BitPacker stream, ComplexPrefsString oldValue, ref ComplexPrefsString value)
        {
            if (stream.ReadBit() == true)
            {
                if (stream.ReadIsNull<ComplexPrefsString>(ref value) == true)
                {
                    ComplexPrefsValue<string> _valueRef = value;
                    // The delta is decoded against oldValue in its base form, so the reader needs
                    // the same old value the writer compared with.
                    DeltaPacker<ComplexPrefsValue<string>>.ReadFunc(stream, oldValue, ref _valueRef);
                    value = (ComplexPrefsString)_valueRef;
                    return;
                }
            }
            else
            {
                // Bit clear means the writer found no difference, so the old value is copied
                // instead of decoded.
                value = Packer.Copy(in oldValue);
            }
        }
        
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<ComplexPrefsString>.RegisterWriter(Write);
            DeltaWriteFunc<ComplexPrefsString> deltaWrite = WriteDelta;
            DeltaPacker<ComplexPrefsString>.RegisterWriter(deltaWrite);
            NativeDeltaPacker<ComplexPrefsString>.RegisterWriter(deltaWrite);
            Packer<ComplexPrefsString>.RegisterReader(Read);
            DeltaReadFunc<ComplexPrefsString> deltaRead = ReadDelta;
            DeltaPacker<ComplexPrefsString>.RegisterReader(deltaRead);
            NativeDeltaPacker<ComplexPrefsString>.RegisterReader(deltaRead);
            PurrEquality.Override<NorroVel.DataManager.ComplexPrefsString>();
        }
    }
}
#pragma warning restore CS0109
