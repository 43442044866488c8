/*
 * Packs PlayerSkillReference objects, carrying skillID, skillName, unlockLevel and the
 * upgradeUnlockLevels list of ints. Write and Read give the full format and run the field block
 * only when the stream's null test returns true. WriteDelta and ReadDelta give a delta format
 * headed by a change bit, with each field encoded against the matching field of an older value.
 * Register_Type_Generated_PurrNet publishes all four methods to the packer registries, and nothing
 * here holds state between calls.
 */
using System.Runtime.CompilerServices;
using PurrNet.Utils;
using Player.Controller.PlayerSkill;
using UnityEngine;
using PurrNet.Packing;
using PurrNet.CodeGen;
using UnityEngine.Scripting;
using PurrNet.Pooling;

namespace Player.Controller.PlayerSkill.PurrNet.CodeGen.Serializers {
    #pragma warning disable CS0472
    #pragma warning disable CS0652

    [UnityEngine.Scripting.Preserve]
    [GeneratedByIL]
    #pragma warning disable CS0169
    #pragma warning disable CS0414
    public static partial class Player_Controller_PlayerSkill_PlayerSkillReference_Serializer {
        /// <summary>
        /// The string and the List&lt;int&gt; go to their own Packer&lt;T&gt; instances, so how an
        /// empty or missing string or list is encoded is decided there, not in this method.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, global::Player.Controller.PlayerSkill.PlayerSkillReference value) {
            // The fields follow the null marker in declaration order; the readers keep that order.
            if (stream.WriteIsNull(value)) {
                Packer<int>.Write(stream, value.skillID);
                Packer<string>.Write(stream, value.skillName);
                Packer<int>.Write(stream, value.unlockLevel);
                Packer<global::System.Collections.Generic.List<int>>.Write(stream, value.upgradeUnlockLevels);
            }
        }

        /// <summary>
        /// Assigns each field of value through ref in Write's order. ReadIsNull also takes value by
        /// ref and runs first, so the fields are assigned on whatever object value refers to after
        /// that call.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref global::Player.Controller.PlayerSkill.PlayerSkillReference value) {
            if (stream.ReadIsNull(ref value)) {
                Packer<int>.Read(stream, ref value.skillID);
                Packer<string>.Read(stream, ref value.skillName);
                Packer<int>.Read(stream, ref value.unlockLevel);
                Packer<global::System.Collections.Generic.List<int>>.Read(stream, ref value.upgradeUnlockLevels);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, global::Player.Controller.PlayerSkill.PlayerSkillReference oldValue, global::Player.Controller.PlayerSkill.PlayerSkillReference value) {
            // Keeps the position of the flag bit so it can be cleared once the four comparisons
            // are done.
            int changedBitPos = stream.AdvanceOneBitAndSet();
            bool changed = default;
            // A null on either side is written whole and counts as a change.
            if (!stream.HandleNullScenarios(oldValue, value, ref changed))
                return true;
            // Because `|=` never short-circuits, all four WriteFunc calls run and write after the
            // null handling, the list included. Only their combined result decides whether the
            // flag is cleared.
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.skillID, value.skillID);
            changed |= DeltaPacker<string>.WriteFunc(stream, oldValue.skillName, value.skillName);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.unlockLevel, value.unlockLevel);
            // The old and new lists are both passed to DeltaPacker<List<int>>, which alone decides
            // how their difference is encoded and whether it counts as a change.
            changed |= DeltaPacker<global::System.Collections.Generic.List<int>>.WriteFunc(stream, oldValue.upgradeUnlockLevels, value.upgradeUnlockLevels);
            // Nothing changed: only the cleared bit stays.
            if (!changed) {
                stream.ResetFlagAtAndMovePosition(changedBitPos);
                return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, global::Player.Controller.PlayerSkill.PlayerSkillReference oldValue, ref global::Player.Controller.PlayerSkill.PlayerSkillReference value) {
            // Must read in WriteDelta's order: flag bit, then ReadIsNull, then skillID, skillName,
            // unlockLevel and the list. Any mismatch shifts every later field.
            if (stream.ReadBit()) {
                if (stream.ReadIsNull(ref value)) {
                    DeltaPacker<int>.ReadFunc(stream, oldValue.skillID, ref value.skillID);
                    DeltaPacker<string>.ReadFunc(stream, oldValue.skillName, ref value.skillName);
                    DeltaPacker<int>.ReadFunc(stream, oldValue.unlockLevel, ref value.unlockLevel);
                    DeltaPacker<global::System.Collections.Generic.List<int>>.ReadFunc(stream, oldValue.upgradeUnlockLevels, ref value.upgradeUnlockLevels);
                }
            } else {
                // Unchanged: a copy of the old value, sharing nothing with it.
                value = Packer.Copy(ref oldValue);
            }
        }

        /// <summary>
        /// Carries the RegisterPackers attribute. The same delta delegates are given to both
        /// DeltaPacker and NativeDeltaPacker, and PurrEquality.Override is applied after the four
        /// packers.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet() {
            // Writer and reader must stay in the same field order.
            Packer<global::Player.Controller.PlayerSkill.PlayerSkillReference>.RegisterWriter(Write);
            DeltaWriteFunc<global::Player.Controller.PlayerSkill.PlayerSkillReference> DeltaPacker0 = WriteDelta;
            DeltaPacker<global::Player.Controller.PlayerSkill.PlayerSkillReference>.RegisterWriter(DeltaPacker0);
            NativeDeltaPacker<global::Player.Controller.PlayerSkill.PlayerSkillReference>.RegisterWriter(DeltaPacker0);
            Packer<global::Player.Controller.PlayerSkill.PlayerSkillReference>.RegisterReader(Read);
            DeltaReadFunc<global::Player.Controller.PlayerSkill.PlayerSkillReference> DeltaPacker1 = ReadDelta;
            DeltaPacker<global::Player.Controller.PlayerSkill.PlayerSkillReference>.RegisterReader(DeltaPacker1);
            NativeDeltaPacker<global::Player.Controller.PlayerSkill.PlayerSkillReference>.RegisterReader(DeltaPacker1);
            PurrEquality.Override<global::Player.Controller.PlayerSkill.PlayerSkillReference>();
        }
    }

    #pragma warning restore CS0414
    #pragma warning restore CS0169
    #pragma warning restore CS0652
    #pragma warning restore CS0472
}
