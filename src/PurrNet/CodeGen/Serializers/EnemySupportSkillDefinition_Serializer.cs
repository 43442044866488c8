/*
 * Packs EnemySupportSkillDefinition objects through Purrnet_Get__ and Purrnet_Set__ methods on the
 * type, carrying definitionId, displayName and an ActiveSkillSupport skill. Write and Read handle
 * the full format after the stream's null test. WriteDelta and ReadDelta put a change bit first
 * and encode each field against an older value. Register_Type_Generated_PurrNet installs the four
 * methods and an equality override for the type.
 */
using System.Runtime.CompilerServices;
using PurrNet.Utils;
using UnityEngine;
using PurrNet.Packing;
using PurrNet.CodeGen;
using UnityEngine.Scripting;
using PurrNet.Pooling;
using Game.Skill;

namespace PurrNet.CodeGen.Serializers {
    #pragma warning disable CS0472
    #pragma warning disable CS0652

    [UnityEngine.Scripting.Preserve]
    [GeneratedByIL]
    #pragma warning disable CS0169
    #pragma warning disable CS0414
    public static class EnemySupportSkillDefinition_Serializer {
        /// <summary>
        /// Reads each field through its Purrnet_Get__ method, never the field itself.
        /// ActiveSkillSupport is handed whole to Packer&lt;ActiveSkillSupport&gt;.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, global::EnemySupportSkillDefinition value) {
            if (stream.WriteIsNull(value)) {
                Packer<string>.Write(stream, value.Purrnet_Get__definitionId());
                Packer<string>.Write(stream, value.Purrnet_Get__displayName());
                Packer<global::Game.Skill.ActiveSkillSupport>.Write(stream, value.Purrnet_Get__skill());
            }
        }

        /// <summary>
        /// A setter cannot receive a ref, so each field is read into a local that starts at default
        /// and is filled by the packer. The local is then passed to the matching Purrnet_Set__
        /// method, and the three reads follow Write's order.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref global::EnemySupportSkillDefinition value) {
            if (stream.ReadIsNull(ref value)) {
                string read0 = default;
                Packer<string>.Read(stream, ref read0);
                value.Purrnet_Set__definitionId(read0);
                string read1 = default;
                Packer<string>.Read(stream, ref read1);
                value.Purrnet_Set__displayName(read1);
                global::Game.Skill.ActiveSkillSupport read2 = default;
                Packer<global::Game.Skill.ActiveSkillSupport>.Read(stream, ref read2);
                value.Purrnet_Set__skill(read2);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, global::EnemySupportSkillDefinition oldValue, global::EnemySupportSkillDefinition value) {
            // Keeps the flag bit's position so ResetFlagAtAndMovePosition can clear it if the
            // three comparisons report no change.
            int write0Flag = stream.AdvanceOneBitAndSet();
            bool write_result0 = default;
            if (!stream.HandleNullScenarios(oldValue, value, ref write_result0)) {
                return true;
            }
            write_result0 = DeltaPacker<string>.WriteFunc(stream, oldValue.Purrnet_Get__definitionId(), value.Purrnet_Get__definitionId());
            // The `|=` forms keep every WriteFunc call running, so displayName and skill are
            // written even when definitionId has already differed.
            write_result0 |= DeltaPacker<string>.WriteFunc(stream, oldValue.Purrnet_Get__displayName(), value.Purrnet_Get__displayName());
            write_result0 |= DeltaPacker<global::Game.Skill.ActiveSkillSupport>.WriteFunc(stream, oldValue.Purrnet_Get__skill(), value.Purrnet_Get__skill());
            if (!write_result0) {
                stream.ResetFlagAtAndMovePosition(write0Flag);
                return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, global::EnemySupportSkillDefinition oldValue, ref global::EnemySupportSkillDefinition value) {
            // ReadIsNull is reached only when the flag bit is set. Each field is then
            // delta-decoded against oldValue's getter into a local and stored through its setter,
            // in WriteDelta's order.
            if (stream.ReadBit()) {
                if (stream.ReadIsNull(ref value)) {
                    string read0_dp = default;
                    DeltaPacker<string>.ReadFunc(stream, oldValue.Purrnet_Get__definitionId(), ref read0_dp);
                    value.Purrnet_Set__definitionId(read0_dp);
                    string read0_dp_1 = default;
                    DeltaPacker<string>.ReadFunc(stream, oldValue.Purrnet_Get__displayName(), ref read0_dp_1);
                    value.Purrnet_Set__displayName(read0_dp_1);
                    global::Game.Skill.ActiveSkillSupport read0_dp_2 = default;
                    DeltaPacker<global::Game.Skill.ActiveSkillSupport>.ReadFunc(stream, oldValue.Purrnet_Get__skill(), ref read0_dp_2);
                    value.Purrnet_Set__skill(read0_dp_2);
                }
            } else {
                // A clear bit means no field data follows for this value.
                value = Packer.Copy(ref oldValue);
            }
        }

        /// <summary>
        /// Carries the RegisterPackers attribute. The same delta delegates go to both DeltaPacker
        /// and NativeDeltaPacker.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet() {
            Packer<global::EnemySupportSkillDefinition>.RegisterWriter(Write);
            DeltaWriteFunc<global::EnemySupportSkillDefinition> DeltaPacker0 = WriteDelta;
            DeltaPacker<global::EnemySupportSkillDefinition>.RegisterWriter(DeltaPacker0);
            NativeDeltaPacker<global::EnemySupportSkillDefinition>.RegisterWriter(DeltaPacker0);
            Packer<global::EnemySupportSkillDefinition>.RegisterReader(Read);
            DeltaReadFunc<global::EnemySupportSkillDefinition> DeltaPacker1 = ReadDelta;
            DeltaPacker<global::EnemySupportSkillDefinition>.RegisterReader(DeltaPacker1);
            NativeDeltaPacker<global::EnemySupportSkillDefinition>.RegisterReader(DeltaPacker1);
            PurrEquality.Override<global::EnemySupportSkillDefinition>();
        }
    }

    #pragma warning restore CS0414
    #pragma warning restore CS0169
    #pragma warning restore CS0652
    #pragma warning restore CS0472
}
