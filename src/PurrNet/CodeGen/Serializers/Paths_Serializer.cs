/*
 * Packs Paths objects as eleven values after a null marker. The first nine are public string
 * fields. The last two are a saves-path string and a ScriptablePaths value, reached through
 * Purrnet_Get_ and Purrnet_Set_ accessor methods. Because those two cannot be passed by ref, Read
 * and ReadDelta decode them into locals and store them through the setters. The delta pair
 * surrounds the field deltas with one change bit that is cleared when nothing differs, and the
 * registration method wires all four methods and the equality override.
 */
using System.Runtime.CompilerServices;
using PurrNet.Packing;
using PurrNet;
using PurrNet.Pooling;
using PurrNet.Logging;
using PurrNet.CodeGen;
using PurrNet.Utils;
using PurrNet.Packing;
using UnityEngine;
using UnityEngine.Scripting;
#pragma warning disable CS0109 // Disable warning about redundant 'new' keyword
namespace PurrNet.CodeGen.Serializers
{
    [UnityEngine.Scripting.Preserve, GeneratedByIL]
    public static class Paths_Serializer
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(global::PurrNet.Packing.BitPacker stream, Paths value)
        {
            // The eleven values follow a fixed order that Read, WriteDelta and ReadDelta all
            // repeat. Inserting a field in one place only shifts every later value: a new string
            // written before ProgressSaveBagPath would be read back into ProgressSaveBagPath.
            if (stream.WriteIsNull(value) == true)
            {
                Packer<string>.Write(stream, value.ProgressSaveHeroPath);
                Packer<string>.Write(stream, value.ProgressSaveBagPath);
                Packer<string>.Write(stream, value.ProgressSaveBuffPath);
                Packer<string>.Write(stream, value.ProgressSaveEquipmentPath);
                Packer<string>.Write(stream, value.ProgressSaveQuestPath);
                Packer<string>.Write(stream, value.ProgressSaveQuestNpcMarkerPath);
                Packer<string>.Write(stream, value.ProgressSaveSkillPath);
                Packer<string>.Write(stream, value.ProgressSaveActionBarPath);
                Packer<string>.Write(stream, value.ProgressSaveStatusPath);
                Packer<string>.Write(stream, value.Purrnet_Get__savesPath());
                // ScriptablePaths is encoded by Packer<ScriptablePaths>, so any change to that
                // type's packing changes this stream too.
                Packer<ScriptablePaths>.Write(stream, value.Purrnet_Get__filePaths());
            }
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(global::PurrNet.Packing.BitPacker stream, ref Paths value)
        {
            // Locals are needed because a method result cannot be passed by ref; the reader fills
            // them, and they are then handed to the setters.
            string __savesPath = default (string);
            ScriptablePaths __filePaths = default (ScriptablePaths);

            if (stream.ReadIsNull<Paths>(ref value) == true)
            {
                Packer<string>.Read(stream, ref value.ProgressSaveHeroPath);
                Packer<string>.Read(stream, ref value.ProgressSaveBagPath);
                Packer<string>.Read(stream, ref value.ProgressSaveBuffPath);
                Packer<string>.Read(stream, ref value.ProgressSaveEquipmentPath);
                Packer<string>.Read(stream, ref value.ProgressSaveQuestPath);
                Packer<string>.Read(stream, ref value.ProgressSaveQuestNpcMarkerPath);
                Packer<string>.Read(stream, ref value.ProgressSaveSkillPath);
                Packer<string>.Read(stream, ref value.ProgressSaveActionBarPath);
                Packer<string>.Read(stream, ref value.ProgressSaveStatusPath);
                // Each setter is called right after its own value is read, which keeps the decode
                // order the same as the write order.
                Packer<string>.Read(stream, ref __savesPath);
                value.Purrnet_Set__savesPath(__savesPath);
                Packer<ScriptablePaths>.Read(stream, ref __filePaths);
                value.Purrnet_Set__filePaths(__filePaths);
            }
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(global::PurrNet.Packing.BitPacker stream, Paths oldValue, Paths value)
        {
            // basePos is the change bit, set now and cleared at the end if no field delta reports
            // a difference.
            var basePos = stream.AdvanceOneBitAndSet();
            bool results = default;
            if (stream.HandleNullScenarios(oldValue, value, ref results) == false)
            {
                return true;
            }
            results = DeltaPacker<string>.WriteFunc(stream, oldValue.ProgressSaveHeroPath, value.ProgressSaveHeroPath);
            results |= DeltaPacker<string>.WriteFunc(stream, oldValue.ProgressSaveBagPath, value.ProgressSaveBagPath);
            results |= DeltaPacker<string>.WriteFunc(stream, oldValue.ProgressSaveBuffPath, value.ProgressSaveBuffPath);
            results |= DeltaPacker<string>.WriteFunc(stream, oldValue.ProgressSaveEquipmentPath, value.ProgressSaveEquipmentPath);
            results |= DeltaPacker<string>.WriteFunc(stream, oldValue.ProgressSaveQuestPath, value.ProgressSaveQuestPath);
            results |= DeltaPacker<string>.WriteFunc(stream, oldValue.ProgressSaveQuestNpcMarkerPath, value.ProgressSaveQuestNpcMarkerPath);
            results |= DeltaPacker<string>.WriteFunc(stream, oldValue.ProgressSaveSkillPath, value.ProgressSaveSkillPath);
            results |= DeltaPacker<string>.WriteFunc(stream, oldValue.ProgressSaveActionBarPath, value.ProgressSaveActionBarPath);
            results |= DeltaPacker<string>.WriteFunc(stream, oldValue.ProgressSaveStatusPath, value.ProgressSaveStatusPath);
            // The accessor values are compared like the public fields, so a changed saves path
            // alone is enough to keep the change bit.
            results |= DeltaPacker<string>.WriteFunc(stream, oldValue.Purrnet_Get__savesPath(), value.Purrnet_Get__savesPath());
            results |= DeltaPacker<ScriptablePaths>.WriteFunc(stream, oldValue.Purrnet_Get__filePaths(), value.Purrnet_Get__filePaths());

            // For example, if all eleven comparisons report no change, the stream is rolled back
            // to basePos and holds one 0 bit for this value.
            if (results == false)
            {
                stream.ResetFlagAtAndMovePosition(basePos);
                return false;
            }
            return true;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(global::PurrNet.Packing.BitPacker stream, Paths oldValue, ref Paths value)
        {
            // Only the decode branch uses these locals; the copy branch leaves them unused.
            string __savesPath = default (string);
            ScriptablePaths __filePaths = default (ScriptablePaths);

            if (stream.ReadBit() == true)
            {
                if (stream.ReadIsNull<Paths>(ref value) == true)
                {
                    DeltaPacker<string>.ReadFunc(stream, oldValue.ProgressSaveHeroPath, ref value.ProgressSaveHeroPath);
                    DeltaPacker<string>.ReadFunc(stream, oldValue.ProgressSaveBagPath, ref value.ProgressSaveBagPath);
                    DeltaPacker<string>.ReadFunc(stream, oldValue.ProgressSaveBuffPath, ref value.ProgressSaveBuffPath);
                    DeltaPacker<string>.ReadFunc(stream, oldValue.ProgressSaveEquipmentPath, ref value.ProgressSaveEquipmentPath);
                    DeltaPacker<string>.ReadFunc(stream, oldValue.ProgressSaveQuestPath, ref value.ProgressSaveQuestPath);
                    DeltaPacker<string>.ReadFunc(stream, oldValue.ProgressSaveQuestNpcMarkerPath, ref value.ProgressSaveQuestNpcMarkerPath);
                    DeltaPacker<string>.ReadFunc(stream, oldValue.ProgressSaveSkillPath, ref value.ProgressSaveSkillPath);
                    DeltaPacker<string>.ReadFunc(stream, oldValue.ProgressSaveActionBarPath, ref value.ProgressSaveActionBarPath);
                    DeltaPacker<string>.ReadFunc(stream, oldValue.ProgressSaveStatusPath, ref value.ProgressSaveStatusPath);
                    // The old accessor values serve as the delta base, and the decoded results go
                    // back through the setters in the same order as in Read.
                    DeltaPacker<string>.ReadFunc(stream, oldValue.Purrnet_Get__savesPath(), ref __savesPath);
                    value.Purrnet_Set__savesPath(__savesPath);
                    DeltaPacker<ScriptablePaths>.ReadFunc(stream, oldValue.Purrnet_Get__filePaths(), ref __filePaths);
                    value.Purrnet_Set__filePaths(__filePaths);
                    return;
                }
            }
            else
            {
                // Bit clear means no field changed, so the old value is copied rather than
                // decoded.
                value = Packer.Copy(in oldValue);
            }
        }
        
        /// <summary>
        /// Installs the same delta pair in both DeltaPacker and NativeDeltaPacker, so both report
        /// and restore changes to Paths in the same way.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<Paths>.RegisterWriter(Write);
            DeltaWriteFunc<Paths> deltaWrite = WriteDelta;
            DeltaPacker<Paths>.RegisterWriter(deltaWrite);
            NativeDeltaPacker<Paths>.RegisterWriter(deltaWrite);
            Packer<Paths>.RegisterReader(Read);
            DeltaReadFunc<Paths> deltaRead = ReadDelta;
            DeltaPacker<Paths>.RegisterReader(deltaRead);
            NativeDeltaPacker<Paths>.RegisterReader(deltaRead);
            PurrEquality.Override<Paths>();
        }
    }
}
#pragma warning restore CS0109
