/*
 * Turns ActiveSkillSupport objects into BitPacker data for PurrNet and back, either in full or as
 * changes from a previous copy. The full pair frames 40 fields with a null marker. The delta pair
 * puts one change flag in front, hands null cases to HandleNullScenarios, writes a delta for each
 * field and, when no field changed, rewinds so that only the cleared flag remains. Every method
 * walks the fields in the same order, and the registration method installs them as this type's
 * packers.
 */
using System.Runtime.CompilerServices;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Game.Skill.PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    [Preserve]
    public static partial class Game_Skill_ActiveSkillSupport_Serializer
    {
        /// <summary>
        /// Nothing here compares values or skips fields: once the marker says an object follows,
        /// all 40 fields are written, each through the packer registered for its type.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, ActiveSkillSupport value)
        {
            // The fields follow the null marker in declaration order; the readers keep that order.
            if (stream.WriteIsNull(value))
            {
                // skillIndex through delayToUse match the leading fields of the other skill
                // serializers in order; the status-effect fields that follow are this class's own
                // sequence.
                Packer<int>.Write(stream, value.skillIndex);
                Packer<string>.Write(stream, value.skillName);
                Packer<global::UnityEngine.Texture2D>.Write(stream, value.skillIcon);
                Packer<int>.Write(stream, value.skillID);
                Packer<string>.Write(stream, value.description);
                Packer<string>.Write(stream, value.parameters);
                Packer<int>.Write(stream, value.skillLv);
                Packer<int>.Write(stream, value.skillSpCost);
                Packer<int>.Write(stream, value.unlockLevel);
                Packer<global::System.Collections.Generic.List<int>>.Write(stream, value.upgradeUnlockLevels);
                Packer<float>.Write(stream, value.upgradeCostMultiplier);
                Packer<float>.Write(stream, value.upgradeEffectStep);
                Packer<bool>.Write(stream, value.isNeedLearn);
                Packer<bool>.Write(stream, value.isNeedShow);
                Packer<global::Game.Skill.SkillItemRequirement>.Write(stream, value.itemRequirement);
                Packer<float>.Write(stream, value.delayToUse);
                // SupportActionType reaches its enum serializer, which writes it as an int.
                Packer<global::Game.Skill.Enum.SupportActionType>.Write(stream, value.supportActionType);
                Packer<global::Game.StatusEffects.StatusEffectType>.Write(stream, value.effectType);
                // effectId is a string and goes through Packer<string>, the same path as skillName
                // and description.
                Packer<string>.Write(stream, value.effectId);
                // The StatusEffectTargetMask serializer packs the target mask as a single int.
                Packer<global::Game.StatusEffects.StatusEffectTargetMask>.Write(stream, value.effectTargetMask);
                Packer<global::Game.StatusEffects.StatusEffectStackMode>.Write(stream, value.stackMode);
                // Here addAttribute is followed by valueSkillType and then addValue. The
                // PassiveSkill serializer uses a different order for these three, so blocks cannot
                // be copied between the two files unchanged.
                Packer<global::Game.Skill.Enum.AddAttribute>.Write(stream, value.addAttribute);
                Packer<global::Game.Skill.Enum.ValueSkillType>.Write(stream, value.valueSkillType);
                Packer<float>.Write(stream, value.addValue);
                Packer<float>.Write(stream, value.tickInterval);
                Packer<float>.Write(stream, value.duration);
                Packer<bool>.Write(stream, value.canRefreshDuration);
                Packer<int>.Write(stream, value.maxStacks);
                Packer<bool>.Write(stream, value.isNeedHideOnPopup);
                Packer<int>.Write(stream, value.mpUse);
                Packer<float>.Write(stream, value.castTimer);
                // castTime follows castTimer here, while ActiveSkillAttack writes castTime before
                // castTimer; each class has its own order.
                Packer<float>.Write(stream, value.castTime);
                Packer<float>.Write(stream, value.activeTimer);
                Packer<float>.Write(stream, value.speedAnimation);
                // buffFX and castFX are GameObject references handed to Packer<GameObject>; what
                // ends up in the stream for them is that packer's choice.
                Packer<global::UnityEngine.GameObject>.Write(stream, value.buffFX);
                Packer<global::UnityEngine.GameObject>.Write(stream, value.castFX);
                Packer<global::UnityEngine.AnimationClip>.Write(stream, value.animationSupport);
                // Two sound enums come in a row, each through its own serializer as an int:
                // soundFX as SFXPlayerDamage and soundFxCast as SFXCastSkill.
                Packer<global::Sound.SFXPlayerDamage>.Write(stream, value.soundFX);
                Packer<global::Sound.SFXCastSkill>.Write(stream, value.soundFxCast);
                // isAdd closes the sequence in all four methods, so any new field must go into the
                // same position in each.
                Packer<bool>.Write(stream, value.isAdd);
            }
        }

        /// <summary>
        /// Reads the marker and, when an object follows, fills its 40 fields by ref in Write's
        /// order, directly into that object.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref ActiveSkillSupport value)
        {
            // ReadIsNull decides from the marker whether fields follow. When they do, it must
            // leave an object in value, since the lines below assign into its fields.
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
                // The list field is passed by ref, so its packer may fill it or replace it.
                Packer<global::System.Collections.Generic.List<int>>.Read(stream, ref value.upgradeUnlockLevels);
                Packer<float>.Read(stream, ref value.upgradeCostMultiplier);
                Packer<float>.Read(stream, ref value.upgradeEffectStep);
                Packer<bool>.Read(stream, ref value.isNeedLearn);
                Packer<bool>.Read(stream, ref value.isNeedShow);
                Packer<global::Game.Skill.SkillItemRequirement>.Read(stream, ref value.itemRequirement);
                Packer<float>.Read(stream, ref value.delayToUse);
                Packer<global::Game.Skill.Enum.SupportActionType>.Read(stream, ref value.supportActionType);
                Packer<global::Game.StatusEffects.StatusEffectType>.Read(stream, ref value.effectType);
                // A mismatch in order would not fail at once: the string reader would take bits
                // meant for another field, and every later field would shift.
                Packer<string>.Read(stream, ref value.effectId);
                Packer<global::Game.StatusEffects.StatusEffectTargetMask>.Read(stream, ref value.effectTargetMask);
                Packer<global::Game.StatusEffects.StatusEffectStackMode>.Read(stream, ref value.stackMode);
                Packer<global::Game.Skill.Enum.AddAttribute>.Read(stream, ref value.addAttribute);
                Packer<global::Game.Skill.Enum.ValueSkillType>.Read(stream, ref value.valueSkillType);
                Packer<float>.Read(stream, ref value.addValue);
                Packer<float>.Read(stream, ref value.tickInterval);
                Packer<float>.Read(stream, ref value.duration);
                Packer<bool>.Read(stream, ref value.canRefreshDuration);
                Packer<int>.Read(stream, ref value.maxStacks);
                Packer<bool>.Read(stream, ref value.isNeedHideOnPopup);
                Packer<int>.Read(stream, ref value.mpUse);
                // Reads castTimer before castTime, exactly as Write sent them.
                Packer<float>.Read(stream, ref value.castTimer);
                Packer<float>.Read(stream, ref value.castTime);
                Packer<float>.Read(stream, ref value.activeTimer);
                Packer<float>.Read(stream, ref value.speedAnimation);
                Packer<global::UnityEngine.GameObject>.Read(stream, ref value.buffFX);
                Packer<global::UnityEngine.GameObject>.Read(stream, ref value.castFX);
                Packer<global::UnityEngine.AnimationClip>.Read(stream, ref value.animationSupport);
                Packer<global::Sound.SFXPlayerDamage>.Read(stream, ref value.soundFX);
                Packer<global::Sound.SFXCastSkill>.Read(stream, ref value.soundFxCast);
                // This is the last field read, and it must match isAdd as the last one written.
                Packer<bool>.Read(stream, ref value.isAdd);
            }
        }

        /// <summary>
        /// Returns whether a change was written. The delta is relative to oldValue, so the receiver
        /// must already hold an equal old copy when it calls ReadDelta.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, ActiveSkillSupport oldValue, ActiveSkillSupport value)
        {
            // The change flag is set before anything else and its position remembered, because the
            // decision to keep it comes only after the last field.
            int changedBitPos = stream.AdvanceOneBitAndSet();
            // False until a null case or a field sets it.
            bool changed = default;
            // A null on either side is written whole and counts as a change.
            if (!stream.HandleNullScenarios(oldValue, value, ref changed))
                return true;
            // Each |= evaluates its WriteFunc call unconditionally, so all 40 field deltas land in
            // the stream in order, which ReadDelta depends on.
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.skillIndex, value.skillIndex);
            changed |= DeltaPacker<string>.WriteFunc(stream, oldValue.skillName, value.skillName);
            changed |= DeltaPacker<global::UnityEngine.Texture2D>.WriteFunc(stream, oldValue.skillIcon, value.skillIcon);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.skillID, value.skillID);
            changed |= DeltaPacker<string>.WriteFunc(stream, oldValue.description, value.description);
            changed |= DeltaPacker<string>.WriteFunc(stream, oldValue.parameters, value.parameters);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.skillLv, value.skillLv);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.skillSpCost, value.skillSpCost);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.unlockLevel, value.unlockLevel);
            changed |= DeltaPacker<global::System.Collections.Generic.List<int>>.WriteFunc(stream, oldValue.upgradeUnlockLevels, value.upgradeUnlockLevels);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.upgradeCostMultiplier, value.upgradeCostMultiplier);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.upgradeEffectStep, value.upgradeEffectStep);
            changed |= DeltaPacker<bool>.WriteFunc(stream, oldValue.isNeedLearn, value.isNeedLearn);
            changed |= DeltaPacker<bool>.WriteFunc(stream, oldValue.isNeedShow, value.isNeedShow);
            changed |= DeltaPacker<global::Game.Skill.SkillItemRequirement>.WriteFunc(stream, oldValue.itemRequirement, value.itemRequirement);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.delayToUse, value.delayToUse);
            // SupportActionType's delta writer adds its own flag bit, so this field costs one bit
            // when unchanged.
            changed |= DeltaPacker<global::Game.Skill.Enum.SupportActionType>.WriteFunc(stream, oldValue.supportActionType, value.supportActionType);
            changed |= DeltaPacker<global::Game.StatusEffects.StatusEffectType>.WriteFunc(stream, oldValue.effectType, value.effectType);
            changed |= DeltaPacker<string>.WriteFunc(stream, oldValue.effectId, value.effectId);
            changed |= DeltaPacker<global::Game.StatusEffects.StatusEffectTargetMask>.WriteFunc(stream, oldValue.effectTargetMask, value.effectTargetMask);
            changed |= DeltaPacker<global::Game.StatusEffects.StatusEffectStackMode>.WriteFunc(stream, oldValue.stackMode, value.stackMode);
            changed |= DeltaPacker<global::Game.Skill.Enum.AddAttribute>.WriteFunc(stream, oldValue.addAttribute, value.addAttribute);
            changed |= DeltaPacker<global::Game.Skill.Enum.ValueSkillType>.WriteFunc(stream, oldValue.valueSkillType, value.valueSkillType);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.addValue, value.addValue);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.tickInterval, value.tickInterval);
            // Worked case: if only duration moves from 5 to 8, this call returns true, changed
            // turns true, and the outer flag survives with every field's delta behind it.
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.duration, value.duration);
            changed |= DeltaPacker<bool>.WriteFunc(stream, oldValue.canRefreshDuration, value.canRefreshDuration);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.maxStacks, value.maxStacks);
            changed |= DeltaPacker<bool>.WriteFunc(stream, oldValue.isNeedHideOnPopup, value.isNeedHideOnPopup);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.mpUse, value.mpUse);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.castTimer, value.castTimer);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.castTime, value.castTime);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.activeTimer, value.activeTimer);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.speedAnimation, value.speedAnimation);
            // GameObject deltas go through DeltaPacker<GameObject>; whether a changed reference
            // counts as a change is that packer's rule.
            changed |= DeltaPacker<global::UnityEngine.GameObject>.WriteFunc(stream, oldValue.buffFX, value.buffFX);
            changed |= DeltaPacker<global::UnityEngine.GameObject>.WriteFunc(stream, oldValue.castFX, value.castFX);
            changed |= DeltaPacker<global::UnityEngine.AnimationClip>.WriteFunc(stream, oldValue.animationSupport, value.animationSupport);
            changed |= DeltaPacker<global::Sound.SFXPlayerDamage>.WriteFunc(stream, oldValue.soundFX, value.soundFX);
            changed |= DeltaPacker<global::Sound.SFXCastSkill>.WriteFunc(stream, oldValue.soundFxCast, value.soundFxCast);
            // After this last call, changed holds the OR of all 40 field results.
            changed |= DeltaPacker<bool>.WriteFunc(stream, oldValue.isAdd, value.isAdd);
            // Nothing changed: only the cleared bit stays.
            if (!changed)
            {
                // The position saved at the start makes this possible; without it the cleared flag
                // could not be located.
                stream.ResetFlagAtAndMovePosition(changedBitPos);
                // False tells the caller that the stream holds no change for this value.
                return false;
            }
            // The flag stays set, and all field deltas remain for the reader.
            return true;
        }

        /// <summary>
        /// Reads what WriteDelta wrote. If the flag is set, the null marker and the 40 field deltas
        /// follow and are decoded against oldValue; if it is clear, the old value is copied.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, ActiveSkillSupport oldValue, ref ActiveSkillSupport value)
        {
            // This is the first bit for this value; skipping or moving this read puts every later
            // read out of step.
            if (stream.ReadBit())
            {
                // The marker pairs with the null handling on the writer, and field deltas are read
                // only when this returns true.
                if (stream.ReadIsNull(ref value))
                {
                    // Each ReadFunc takes oldValue's field and the delta to produce the new value,
                    // written by ref into the object ReadIsNull left in value.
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
                    // Uses the SupportActionType serializer's ReadDelta, which reads its own flag
                    // bit first.
                    DeltaPacker<global::Game.Skill.Enum.SupportActionType>.ReadFunc(stream, oldValue.supportActionType, ref value.supportActionType);
                    DeltaPacker<global::Game.StatusEffects.StatusEffectType>.ReadFunc(stream, oldValue.effectType, ref value.effectType);
                    DeltaPacker<string>.ReadFunc(stream, oldValue.effectId, ref value.effectId);
                    DeltaPacker<global::Game.StatusEffects.StatusEffectTargetMask>.ReadFunc(stream, oldValue.effectTargetMask, ref value.effectTargetMask);
                    DeltaPacker<global::Game.StatusEffects.StatusEffectStackMode>.ReadFunc(stream, oldValue.stackMode, ref value.stackMode);
                    DeltaPacker<global::Game.Skill.Enum.AddAttribute>.ReadFunc(stream, oldValue.addAttribute, ref value.addAttribute);
                    DeltaPacker<global::Game.Skill.Enum.ValueSkillType>.ReadFunc(stream, oldValue.valueSkillType, ref value.valueSkillType);
                    DeltaPacker<float>.ReadFunc(stream, oldValue.addValue, ref value.addValue);
                    DeltaPacker<float>.ReadFunc(stream, oldValue.tickInterval, ref value.tickInterval);
                    DeltaPacker<float>.ReadFunc(stream, oldValue.duration, ref value.duration);
                    DeltaPacker<bool>.ReadFunc(stream, oldValue.canRefreshDuration, ref value.canRefreshDuration);
                    DeltaPacker<int>.ReadFunc(stream, oldValue.maxStacks, ref value.maxStacks);
                    DeltaPacker<bool>.ReadFunc(stream, oldValue.isNeedHideOnPopup, ref value.isNeedHideOnPopup);
                    DeltaPacker<int>.ReadFunc(stream, oldValue.mpUse, ref value.mpUse);
                    DeltaPacker<float>.ReadFunc(stream, oldValue.castTimer, ref value.castTimer);
                    DeltaPacker<float>.ReadFunc(stream, oldValue.castTime, ref value.castTime);
                    // activeTimer's new value comes from oldValue.activeTimer plus its delta, so a
                    // receiver whose old copy has drifted keeps the drift.
                    DeltaPacker<float>.ReadFunc(stream, oldValue.activeTimer, ref value.activeTimer);
                    DeltaPacker<float>.ReadFunc(stream, oldValue.speedAnimation, ref value.speedAnimation);
                    DeltaPacker<global::UnityEngine.GameObject>.ReadFunc(stream, oldValue.buffFX, ref value.buffFX);
                    DeltaPacker<global::UnityEngine.GameObject>.ReadFunc(stream, oldValue.castFX, ref value.castFX);
                    DeltaPacker<global::UnityEngine.AnimationClip>.ReadFunc(stream, oldValue.animationSupport, ref value.animationSupport);
                    DeltaPacker<global::Sound.SFXPlayerDamage>.ReadFunc(stream, oldValue.soundFX, ref value.soundFX);
                    DeltaPacker<global::Sound.SFXCastSkill>.ReadFunc(stream, oldValue.soundFxCast, ref value.soundFxCast);
                    // Final delta read, paired with the final WriteFunc call.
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
            // Installs this type's full writer and reader on Packer and its delta pair on
            // DeltaPacker and NativeDeltaPacker, so every packer call for ActiveSkillSupport
            // routes here.
            Packer<ActiveSkillSupport>.RegisterWriter(Write);
            // The delta writer delegate is made once and handed to both delta tables.
            DeltaWriteFunc<ActiveSkillSupport> delegate_2_type = WriteDelta;
            DeltaPacker<ActiveSkillSupport>.RegisterWriter(delegate_2_type);
            NativeDeltaPacker<ActiveSkillSupport>.RegisterWriter(delegate_2_type);
            Packer<ActiveSkillSupport>.RegisterReader(Read);
            // The same applies to the delta reader.
            DeltaReadFunc<ActiveSkillSupport> delegate_4_type = ReadDelta;
            DeltaPacker<ActiveSkillSupport>.RegisterReader(delegate_4_type);
            NativeDeltaPacker<ActiveSkillSupport>.RegisterReader(delegate_4_type);
            // This type also gets PurrEquality.Override, as the other class serializers do.
            PurrEquality.Override<ActiveSkillSupport>();
        }
    }
}
