/*
 * Encodes ComplexPrefsFloat values on a BitPacker by treating each one as a
 * ComplexPrefsValue<float> and passing the work to that type's packers. Write and Read add a null
 * marker and then defer to the exact-type packer. WriteDelta reserves a change bit, lets
 * HandleNullScenarios deal with null cases, and leaves the rest to the ComplexPrefsValue<float>
 * delta packer, taking the bit back when nothing changed. ReadDelta follows that bit and either
 * decodes the delta or copies the old value, and the registration method installs all four.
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
    public static class NorroVel_DataManager_ComplexPrefsFloat_Serializer
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(global::PurrNet.Packing.BitPacker stream, ComplexPrefsFloat value)
        {
            if (stream.WriteIsNull(value) == true)
            {
                // The payload is encoded as the exact ComplexPrefsValue<float> type, so this type
                // adds nothing of its own beyond the null marker.
                Packer<ComplexPrefsValue<float>>.WriteAsExactType(stream, value);
            }
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(global::PurrNet.Packing.BitPacker stream, ref ComplexPrefsFloat value)
        {
            if (stream.ReadIsNull<ComplexPrefsFloat>(ref value) == true)
            {
                // A ref argument must be a variable of the parameter's type, so value passes
                // through a ComplexPrefsValue<float> local and is cast back afterwards.
                ComplexPrefsValue<float> _valueRef = value;
                Packer<ComplexPrefsValue<float>>.ReadAsExactType(stream, ref _valueRef);
                value = (ComplexPrefsFloat)_valueRef;
            }
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(global::PurrNet.Packing.BitPacker stream, ComplexPrefsFloat oldValue, ComplexPrefsFloat value)
        {
            // basePos remembers where the change bit sits, so it can be cleared later if no
            // difference turns up.
            var basePos = stream.AdvanceOneBitAndSet();
            bool results = default;
            if (stream.HandleNullScenarios(oldValue, value, ref results) == false)
            {
                return true;
            }
            // Which differences count as a change is decided entirely by the base type's delta
            // writer, not here.
            results |= DeltaPacker<ComplexPrefsValue<float>>.WriteFunc(stream, oldValue, value);
            if (results == false)
            {
                stream.ResetFlagAtAndMovePosition(basePos);
                return false;
            }
            return true;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(global::PurrNet.Packing.BitPacker stream, ComplexPrefsFloat oldValue, ref ComplexPrefsFloat value)
        {
            if (stream.ReadBit() == true)
            {
                if (stream.ReadIsNull<ComplexPrefsFloat>(ref value) == true)
                {
                    ComplexPrefsValue<float> _valueRef = value;
                    DeltaPacker<ComplexPrefsValue<float>>.ReadFunc(stream, oldValue, ref _valueRef);
                    value = (ComplexPrefsFloat)_valueRef;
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
            Packer<ComplexPrefsFloat>.RegisterWriter(Write);
            DeltaWriteFunc<ComplexPrefsFloat> deltaWrite = WriteDelta;
            DeltaPacker<ComplexPrefsFloat>.RegisterWriter(deltaWrite);
            NativeDeltaPacker<ComplexPrefsFloat>.RegisterWriter(deltaWrite);
            Packer<ComplexPrefsFloat>.RegisterReader(Read);
            DeltaReadFunc<ComplexPrefsFloat> deltaRead = ReadDelta;
            DeltaPacker<ComplexPrefsFloat>.RegisterReader(deltaRead);
            NativeDeltaPacker<ComplexPrefsFloat>.RegisterReader(deltaRead);
            PurrEquality.Override<NorroVel.DataManager.ComplexPrefsFloat>();
        }
    }
}
#pragma warning restore CS0109
