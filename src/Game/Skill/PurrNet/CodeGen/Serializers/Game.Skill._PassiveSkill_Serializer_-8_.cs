/*
 * Packs PassiveSkill objects for PurrNet. Write and Read carry a null marker and 21 fields in one
 * fixed order, while WriteDelta and ReadDelta carry a change flag, null handling and one delta per
 * field relative to an older copy. An unchanged object costs the writer a single cleared bit,
 * because WriteDelta rewinds over the field deltas it wrote. Beyond the 16 fields shared with the
 * other skill serializers, this class adds typeSkill, addAttribute, addValue, valueSkillType and
 * isAdd.
 */
using System.Runtime.CompilerServices;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Game.Skill.PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    [Preserve]
    public static partial class Game_Skill_PassiveSkill_Serializer
    {
        /// <summary>
        /// Writes every field once the marker allows it; the stream size depends only on the values
        /// and their packers, not on any older copy.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, PassiveSkill value)
        {
            // The fields follow the null marker in declaration order; the readers keep that order.
            if (stream.WriteIsNull(value))
            {
                Packer<int>.Write(stream, value.skillIndex);
                Packer<string>.Write(stream, value.skillName);
                Packer<global::UnityEngine.Texture2D>.Write(stream, value.skillIcon);
                Packer<int>.Write(stream, value.skillID);
                Packer<string>.Write(stream, value.description);
                Packer<string>.Write(stream, value.parameters);
                Packer<int>.Write(stream, value.skillLv);
                Packer<int>.Write(stream, value.skillSpCost);
                Packer<int>.Write(stream, value.unlockLevel);
                // The list of unlock levels is one value to Packer<List<int>>.
                Packer<global::System.Collections.Generic.List<int>>.Write(stream, value.upgradeUnlockLevels);
                Packer<float>.Write(stream, value.upgradeCostMultiplier);
                Packer<float>.Write(stream, value.upgradeEffectStep);
                Packer<bool>.Write(stream, value.isNeedLearn);
                Packer<bool>.Write(stream, value.isNeedShow);
                Packer<global::Game.Skill.SkillItemRequirement>.Write(stream, value.itemRequirement);
                Packer<float>.Write(stream, value.delayToUse);
                // typeSkill is a string here, written by Packer<string> like skillName.
                Packer<string>.Write(stream, value.typeSkill);
                // These three come as addAttribute, addValue, valueSkillType. ActiveSkillSupport
                // writes valueSkillType before addValue, so each file's order is its own.
                Packer<global::Game.Skill.Enum.AddAttribute>.Write(stream, value.addAttribute);
                Packer<float>.Write(stream, value.addValue);
                Packer<global::Game.Skill.Enum.ValueSkillType>.Write(stream, value.valueSkillType);
                // isAdd is last in all four methods of this class.
                Packer<bool>.Write(stream, value.isAdd);
            }
        }

        /// <summary>
        /// Consumes the marker and, if an object follows, assigns its 21 fields by ref in the order
        /// Write used.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref PassiveSkill value)
        {
            // When this returns true the fields below are assigned into value, so an object must
            // be there.
            if (stream.ReadIsNull(ref value))
            {
                Packer<int>.Read(stream, ref value.skillIndex);
                Packer<string>.Read(stream, ref value.skillName);
                Packer<global::UnityEngine.Texture2D>.Read(stream, ref value.skillIcon);
                Packer<int>.Read(stream, ref value.skillID);
                Packer<string>.Read(stream, ref value.description);
                Packer<string>.Read(stream, ref value.parameters);
                Packer<int>.Read(stream, ref value.skillLv);
                Packer<int>.Read(stream, ref value.skillSpCost);
                Packer<int>.Read(stream, ref value.unlockLevel);
                Packer<global::System.Collections.Generic.List<int>>.Read(stream, ref value.upgradeUnlockLevels);
                Packer<float>.Read(stream, ref value.upgradeCostMultiplier);
                Packer<float>.Read(stream, ref value.upgradeEffectStep);
                Packer<bool>.Read(stream, ref value.isNeedLearn);
                Packer<bool>.Read(stream, ref value.isNeedShow);
                Packer<global::Game.Skill.SkillItemRequirement>.Read(stream, ref value.itemRequirement);
                Packer<float>.Read(stream, ref value.delayToUse);
                // A field read out of order here would take its neighbour's bits and shift every
                // later field, with no error at this point.
                Packer<string>.Read(stream, ref value.typeSkill);
                Packer<global::Game.Skill.Enum.AddAttribute>.Read(stream, ref value.addAttribute);
                Packer<float>.Read(stream, ref value.addValue);
                Packer<global::Game.Skill.Enum.ValueSkillType>.Read(stream, ref value.valueSkillType);
                Packer<bool>.Read(stream, ref value.isAdd);
            }
        }

        /// <summary>
        /// Change-tracking write: a flag bit comes first, then nulls or field deltas against
        /// oldValue. The boolean result says whether the flag stayed set.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, PassiveSkill oldValue, PassiveSkill value)
        {
            // The flag's position is kept for the rewind below, and the flag goes first because
            // ReadDelta reads it first.
            int changedBitPos = stream.AdvanceOneBitAndSet();
            // Collects the OR of the null case and every field's result.
            bool changed = default;
            // A null on either side is written whole and counts as a change.
            if (!stream.HandleNullScenarios(oldValue, value, ref changed))
                return true;
            // |= never skips its right-hand call, so all 21 deltas go out in order whatever the
            // earlier results.
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.skillIndex, value.skillIndex);
            changed |= DeltaPacker<string>.WriteFunc(stream, oldValue.skillName, value.skillName);
            changed |= DeltaPacker<global::UnityEngine.Texture2D>.WriteFunc(stream, oldValue.skillIcon, value.skillIcon);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.skillID, value.skillID);
            changed |= DeltaPacker<string>.WriteFunc(stream, oldValue.description, value.description);
            changed |= DeltaPacker<string>.WriteFunc(stream, oldValue.parameters, value.parameters);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.skillLv, value.skillLv);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.skillSpCost, value.skillSpCost);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.unlockLevel, value.unlockLevel);
            // DeltaPacker<List<int>> handles the list's delta, and its result joins changed like a
            // scalar's.
            changed |= DeltaPacker<global::System.Collections.Generic.List<int>>.WriteFunc(stream, oldValue.upgradeUnlockLevels, value.upgradeUnlockLevels);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.upgradeCostMultiplier, value.upgradeCostMultiplier);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.upgradeEffectStep, value.upgradeEffectStep);
            changed |= DeltaPacker<bool>.WriteFunc(stream, oldValue.isNeedLearn, value.isNeedLearn);
            changed |= DeltaPacker<bool>.WriteFunc(stream, oldValue.isNeedShow, value.isNeedShow);
            changed |= DeltaPacker<global::Game.Skill.SkillItemRequirement>.WriteFunc(stream, oldValue.itemRequirement, value.itemRequirement);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.delayToUse, value.delayToUse);
            changed |= DeltaPacker<string>.WriteFunc(stream, oldValue.typeSkill, value.typeSkill);
            changed |= DeltaPacker<global::Game.Skill.Enum.AddAttribute>.WriteFunc(stream, oldValue.addAttribute, value.addAttribute);
            // Worked case: if addValue moves from 1.5 to 2.0 while everything else stays, this
            // call returns true, changed ends true and the flag is kept.
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.addValue, value.addValue);
            changed |= DeltaPacker<global::Game.Skill.Enum.ValueSkillType>.WriteFunc(stream, oldValue.valueSkillType, value.valueSkillType);
            changed |= DeltaPacker<bool>.WriteFunc(stream, oldValue.isAdd, value.isAdd);
            // Nothing changed: only the cleared bit stays.
            if (!changed)
            {
                // Uses the position saved at the start; writing the flag later instead would need
                // a second pass over the fields.
                stream.ResetFlagAtAndMovePosition(changedBitPos);
                // Tells the caller there was nothing to send for this value.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reverses WriteDelta. It reads the flag, then either the marker and 21 field deltas
        /// against oldValue, or keeps a copy of oldValue.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, PassiveSkill oldValue, ref PassiveSkill value)
        {
            // This must come before any other read for this value.
            if (stream.ReadBit())
            {
                // Matches the writer's null handling; fields follow only on true.
                if (stream.ReadIsNull(ref value))
                {
                    // New field values come from oldValue's fields plus the deltas, so both ends
                    // must start from the same old copy.
                    DeltaPacker<int>.ReadFunc(stream, oldValue.skillIndex, ref value.skillIndex);
                    DeltaPacker<string>.ReadFunc(stream, oldValue.skillName, ref value.skillName);
                    DeltaPacker<global::UnityEngine.Texture2D>.ReadFunc(stream, oldValue.skillIcon, ref value.skillIcon);
                    DeltaPacker<int>.ReadFunc(stream, oldValue.skillID, ref value.skillID);
                    DeltaPacker<string>.ReadFunc(stream, oldValue.description, ref value.description);
                    DeltaPacker<string>.ReadFunc(stream, oldValue.parameters, ref value.parameters);
                    DeltaPacker<int>.ReadFunc(stream, oldValue.skillLv, ref value.skillLv);
                    DeltaPacker<int>.ReadFunc(stream, oldValue.skillSpCost, ref value.skillSpCost);
                    DeltaPacker<int>.ReadFunc(stream, oldValue.unlockLevel, ref value.unlockLevel);
                    DeltaPacker<global::System.Collections.Generic.List<int>>.ReadFunc(stream, oldValue.upgradeUnlockLevels, ref value.upgradeUnlockLevels);
                    DeltaPacker<float>.ReadFunc(stream, oldValue.upgradeCostMultiplier, ref value.upgradeCostMultiplier);
                    DeltaPacker<float>.ReadFunc(stream, oldValue.upgradeEffectStep, ref value.upgradeEffectStep);
                    DeltaPacker<bool>.ReadFunc(stream, oldValue.isNeedLearn, ref value.isNeedLearn);
                    DeltaPacker<bool>.ReadFunc(stream, oldValue.isNeedShow, ref value.isNeedShow);
                    DeltaPacker<global::Game.Skill.SkillItemRequirement>.ReadFunc(stream, oldValue.itemRequirement, ref value.itemRequirement);
                    DeltaPacker<float>.ReadFunc(stream, oldValue.delayToUse, ref value.delayToUse);
                    // DeltaPacker<string> rebuilds typeSkill from the old string plus its delta.
                    DeltaPacker<string>.ReadFunc(stream, oldValue.typeSkill, ref value.typeSkill);
                    DeltaPacker<global::Game.Skill.Enum.AddAttribute>.ReadFunc(stream, oldValue.addAttribute, ref value.addAttribute);
                    DeltaPacker<float>.ReadFunc(stream, oldValue.addValue, ref value.addValue);
                    DeltaPacker<global::Game.Skill.Enum.ValueSkillType>.ReadFunc(stream, oldValue.valueSkillType, ref value.valueSkillType);
                    // Last delta; keep it in step with the last WriteFunc call.
                    DeltaPacker<bool>.ReadFunc(stream, oldValue.isAdd, ref value.isAdd);
                }
            }
            else
            {
                // Unchanged: a copy of the old value, sharing nothing with it.
                value = Packer.Copy(ref oldValue);
            }
        }

        // Register
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            // Registers Write and Read on Packer<PassiveSkill>, and WriteDelta and ReadDelta on
            // both delta tables, so packer calls for this type land here.
            Packer<PassiveSkill>.RegisterWriter(Write);
            // Shared by both delta tables.
            DeltaWriteFunc<PassiveSkill> delegate_2_type = WriteDelta;
            DeltaPacker<PassiveSkill>.RegisterWriter(delegate_2_type);
            NativeDeltaPacker<PassiveSkill>.RegisterWriter(delegate_2_type);
            Packer<PassiveSkill>.RegisterReader(Read);
            DeltaReadFunc<PassiveSkill> delegate_4_type = ReadDelta;
            DeltaPacker<PassiveSkill>.RegisterReader(delegate_4_type);
            NativeDeltaPacker<PassiveSkill>.RegisterReader(delegate_4_type);
            // Also hands PassiveSkill to PurrEquality.Override, like the other class serializers.
            PurrEquality.Override<PassiveSkill>();
        }
    }
}
