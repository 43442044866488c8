/*
 * Serializes ActiveSkillAttack objects for PurrNet, whole or as deltas against an earlier copy.
 * Write sends a null marker and, when a value follows, all fields in one fixed order; Read
 * consumes the marker and the fields in that same order into the object left in value. WriteDelta
 * reserves a change bit, lets HandleNullScenarios deal with nulls, writes one delta per field and
 * rewinds to a cleared bit if none changed. ReadDelta branches on that bit. Enum fields such as
 * SkillTypeUsed and TargetSkill go through the enum serializers, which register themselves
 * separately.
 */
using System.Runtime.CompilerServices;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Game.Skill.PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    [Preserve]
    public static partial class Game_Skill_ActiveSkillAttack_Serializer
    {
        /// <summary>
        /// Full write: 39 fields follow the marker, each through the Packer&lt;T&gt; registered for
        /// its declared type, so the bits per field depend on those packers rather than on this
        /// method. Nothing is compared with a previous value.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, ActiveSkillAttack value)
        {
            // The fields follow the null marker in declaration order; the readers keep that order.
            if (stream.WriteIsNull(value))
            {
                // The first 16 fields, skillIndex through delayToUse, appear in this same order in
                // the ActiveSkillSupport, CommandSkill and PassiveSkill serializers. The order
                // after them is specific to this class.
                Packer<int>.Write(stream, value.skillIndex);
                Packer<string>.Write(stream, value.skillName);
                // Texture2D, AnimationClip and GameObject fields are passed to their Packer<T>
                // like any other value; how such Unity references travel is up to those packers.
                Packer<global::UnityEngine.Texture2D>.Write(stream, value.skillIcon);
                Packer<int>.Write(stream, value.skillID);
                Packer<string>.Write(stream, value.description);
                Packer<string>.Write(stream, value.parameters);
                Packer<int>.Write(stream, value.skillLv);
                Packer<int>.Write(stream, value.skillSpCost);
                Packer<int>.Write(stream, value.unlockLevel);
                // The whole list is one value to Packer<List<int>>, which handles its count and
                // items itself.
                Packer<global::System.Collections.Generic.List<int>>.Write(stream, value.upgradeUnlockLevels);
                Packer<float>.Write(stream, value.upgradeCostMultiplier);
                Packer<float>.Write(stream, value.upgradeEffectStep);
                Packer<bool>.Write(stream, value.isNeedLearn);
                Packer<bool>.Write(stream, value.isNeedShow);
                // SkillItemRequirement goes through the packer registered for that type; its own
                // fields are not listed here.
                Packer<global::Game.Skill.SkillItemRequirement>.Write(stream, value.itemRequirement);
                Packer<float>.Write(stream, value.delayToUse);
                Packer<global::UnityEngine.AnimationClip>.Write(stream, value.animationAttack);
                Packer<float>.Write(stream, value.attackTimer);
                Packer<float>.Write(stream, value.castTime);
                Packer<float>.Write(stream, value.castTimeFirst);
                Packer<float>.Write(stream, value.castTimer);
                Packer<float>.Write(stream, value.flichValue);
                Packer<bool>.Write(stream, value.isAdd);
                Packer<int>.Write(stream, value.mpUse);
                Packer<float>.Write(stream, value.multipleDamage);
                Packer<int>.Write(stream, value.skillAccurate);
                Packer<float>.Write(stream, value.skillArea);
                Packer<global::UnityEngine.GameObject>.Write(stream, value.skillFX);
                Packer<global::UnityEngine.GameObject>.Write(stream, value.castFX);
                Packer<global::UnityEngine.GameObject>.Write(stream, value.skillFxTarget);
                Packer<float>.Write(stream, value.skillRange);
                // Packer<SkillTypeUsed> reaches the SkillTypeUsed serializer's Write once that
                // class has registered, so the enum travels as an int.
                Packer<global::Game.Skill.Enum.SkillTypeUsed>.Write(stream, value.SkillTypeUsed);
                Packer<bool>.Write(stream, value.resumeBasicAttackAfterUse);
                Packer<global::Sound.SFXCastSkill>.Write(stream, value.soundFxCast);
                Packer<global::Sound.SFXPlayerDamage>.Write(stream, value.soundFxTarget);
                Packer<float>.Write(stream, value.speedAnimation);
                Packer<float>.Write(stream, value.speedAnimationFirst);
                Packer<bool>.Write(stream, value.speedTuning);
                // This is the last field written. Read, WriteDelta and ReadDelta must all end with
                // targetSkill as well, and a new field needs the same slot in all four methods.
                Packer<global::Game.Skill.Enum.TargetSkill>.Write(stream, value.targetSkill);
            }
        }

        /// <summary>
        /// Full read: the marker comes first, then every field is read by ref straight into the
        /// object that value holds after ReadIsNull, so nothing is copied afterwards.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref ActiveSkillAttack value)
        {
            // Fields are read only in the branch where Write sent them; otherwise the marker is
            // the only thing consumed for this value.
            if (stream.ReadIsNull(ref value))
            {
                // Reading by ref fills the existing object's fields. Because that object is
                // dereferenced here, ReadIsNull must leave an instance in value whenever it
                // returns true.
                Packer<int>.Read(stream, ref value.skillIndex);
                Packer<string>.Read(stream, ref value.skillName);
                Packer<global::UnityEngine.Texture2D>.Read(stream, ref value.skillIcon);
                Packer<int>.Read(stream, ref value.skillID);
                Packer<string>.Read(stream, ref value.description);
                Packer<string>.Read(stream, ref value.parameters);
                Packer<int>.Read(stream, ref value.skillLv);
                Packer<int>.Read(stream, ref value.skillSpCost);
                Packer<int>.Read(stream, ref value.unlockLevel);
                // The list field is passed by ref, so the list packer may either fill the list
                // already there or put a new one in the field.
                Packer<global::System.Collections.Generic.List<int>>.Read(stream, ref value.upgradeUnlockLevels);
                Packer<float>.Read(stream, ref value.upgradeCostMultiplier);
                Packer<float>.Read(stream, ref value.upgradeEffectStep);
                Packer<bool>.Read(stream, ref value.isNeedLearn);
                Packer<bool>.Read(stream, ref value.isNeedShow);
                Packer<global::Game.Skill.SkillItemRequirement>.Read(stream, ref value.itemRequirement);
                Packer<float>.Read(stream, ref value.delayToUse);
                Packer<global::UnityEngine.AnimationClip>.Read(stream, ref value.animationAttack);
                Packer<float>.Read(stream, ref value.attackTimer);
                Packer<float>.Read(stream, ref value.castTime);
                Packer<float>.Read(stream, ref value.castTimeFirst);
                Packer<float>.Read(stream, ref value.castTimer);
                Packer<float>.Read(stream, ref value.flichValue);
                Packer<bool>.Read(stream, ref value.isAdd);
                Packer<int>.Read(stream, ref value.mpUse);
                Packer<float>.Read(stream, ref value.multipleDamage);
                Packer<int>.Read(stream, ref value.skillAccurate);
                Packer<float>.Read(stream, ref value.skillArea);
                Packer<global::UnityEngine.GameObject>.Read(stream, ref value.skillFX);
                Packer<global::UnityEngine.GameObject>.Read(stream, ref value.castFX);
                Packer<global::UnityEngine.GameObject>.Read(stream, ref value.skillFxTarget);
                Packer<float>.Read(stream, ref value.skillRange);
                // Reads back through the SkillTypeUsed serializer's Read, which casts the int
                // without a range check.
                Packer<global::Game.Skill.Enum.SkillTypeUsed>.Read(stream, ref value.SkillTypeUsed);
                Packer<bool>.Read(stream, ref value.resumeBasicAttackAfterUse);
                Packer<global::Sound.SFXCastSkill>.Read(stream, ref value.soundFxCast);
                Packer<global::Sound.SFXPlayerDamage>.Read(stream, ref value.soundFxTarget);
                Packer<float>.Read(stream, ref value.speedAnimation);
                Packer<float>.Read(stream, ref value.speedAnimationFirst);
                Packer<bool>.Read(stream, ref value.speedTuning);
                Packer<global::Game.Skill.Enum.TargetSkill>.Read(stream, ref value.targetSkill);
            }
        }

        /// <summary>
        /// Delta write: returns true when the stream now holds a change for this value, and false
        /// when it holds only a cleared flag bit. The caller must pass the same oldValue that the
        /// reader will later hand to ReadDelta, because every field delta is relative to it.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, ActiveSkillAttack oldValue, ActiveSkillAttack value)
        {
            // The flag is written set before any field, and its position is kept, because whether
            // anything changed is only known after the last field.
            int changedBitPos = stream.AdvanceOneBitAndSet();
            // Starts false. HandleNullScenarios can set it through ref, and each field then ORs
            // its own result in.
            bool changed = default;
            // A null on either side is written whole and counts as a change.
            if (!stream.HandleNullScenarios(oldValue, value, ref changed))
                return true;
            // With |= the right-hand side always runs, so every field writes its delta even after
            // an earlier one reported a change. A short-circuiting || would skip later fields that
            // ReadDelta still reads.
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.skillIndex, value.skillIndex);
            changed |= DeltaPacker<string>.WriteFunc(stream, oldValue.skillName, value.skillName);
            changed |= DeltaPacker<global::UnityEngine.Texture2D>.WriteFunc(stream, oldValue.skillIcon, value.skillIcon);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.skillID, value.skillID);
            changed |= DeltaPacker<string>.WriteFunc(stream, oldValue.description, value.description);
            changed |= DeltaPacker<string>.WriteFunc(stream, oldValue.parameters, value.parameters);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.skillLv, value.skillLv);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.skillSpCost, value.skillSpCost);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.unlockLevel, value.unlockLevel);
            // The DeltaPacker for List<int> compares and writes the list, and its result joins
            // changed like any scalar field.
            changed |= DeltaPacker<global::System.Collections.Generic.List<int>>.WriteFunc(stream, oldValue.upgradeUnlockLevels, value.upgradeUnlockLevels);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.upgradeCostMultiplier, value.upgradeCostMultiplier);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.upgradeEffectStep, value.upgradeEffectStep);
            changed |= DeltaPacker<bool>.WriteFunc(stream, oldValue.isNeedLearn, value.isNeedLearn);
            changed |= DeltaPacker<bool>.WriteFunc(stream, oldValue.isNeedShow, value.isNeedShow);
            changed |= DeltaPacker<global::Game.Skill.SkillItemRequirement>.WriteFunc(stream, oldValue.itemRequirement, value.itemRequirement);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.delayToUse, value.delayToUse);
            changed |= DeltaPacker<global::UnityEngine.AnimationClip>.WriteFunc(stream, oldValue.animationAttack, value.animationAttack);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.attackTimer, value.attackTimer);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.castTime, value.castTime);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.castTimeFirst, value.castTimeFirst);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.castTimer, value.castTimer);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.flichValue, value.flichValue);
            changed |= DeltaPacker<bool>.WriteFunc(stream, oldValue.isAdd, value.isAdd);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.mpUse, value.mpUse);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.multipleDamage, value.multipleDamage);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.skillAccurate, value.skillAccurate);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.skillArea, value.skillArea);
            changed |= DeltaPacker<global::UnityEngine.GameObject>.WriteFunc(stream, oldValue.skillFX, value.skillFX);
            changed |= DeltaPacker<global::UnityEngine.GameObject>.WriteFunc(stream, oldValue.castFX, value.castFX);
            changed |= DeltaPacker<global::UnityEngine.GameObject>.WriteFunc(stream, oldValue.skillFxTarget, value.skillFxTarget);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.skillRange, value.skillRange);
            // DeltaPacker<SkillTypeUsed> is the enum serializer's WriteDelta, which leaves its own
            // one-bit flag here, so an unchanged enum field costs one bit inside this object's
            // delta.
            changed |= DeltaPacker<global::Game.Skill.Enum.SkillTypeUsed>.WriteFunc(stream, oldValue.SkillTypeUsed, value.SkillTypeUsed);
            changed |= DeltaPacker<bool>.WriteFunc(stream, oldValue.resumeBasicAttackAfterUse, value.resumeBasicAttackAfterUse);
            changed |= DeltaPacker<global::Sound.SFXCastSkill>.WriteFunc(stream, oldValue.soundFxCast, value.soundFxCast);
            changed |= DeltaPacker<global::Sound.SFXPlayerDamage>.WriteFunc(stream, oldValue.soundFxTarget, value.soundFxTarget);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.speedAnimation, value.speedAnimation);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.speedAnimationFirst, value.speedAnimationFirst);
            changed |= DeltaPacker<bool>.WriteFunc(stream, oldValue.speedTuning, value.speedTuning);
            // Worked case: if only skillLv went from 3 to 4, its delta reports true, changed ends
            // true, and the outer flag stays set with all 39 field deltas behind it.
            changed |= DeltaPacker<global::Game.Skill.Enum.TargetSkill>.WriteFunc(stream, oldValue.targetSkill, value.targetSkill);
            // Nothing changed: only the cleared bit stays.
            if (!changed)
            {
                // Every field delta written since the flag is given back, and the false return
                // tells the caller this value had no change to send.
                stream.ResetFlagAtAndMovePosition(changedBitPos);
                return false;
            }
            // True leaves the set flag and all field deltas in the stream for ReadDelta.
            return true;
        }

        /// <summary>
        /// Delta read: mirrors WriteDelta bit for bit. A set flag means either a null case, decided
        /// by the marker, or a full run of field deltas; a clear flag means the old value is kept.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, ActiveSkillAttack oldValue, ref ActiveSkillAttack value)
        {
            // This must be the first read, because it is the bit WriteDelta reserved before
            // anything else.
            if (stream.ReadBit())
            {
                // The marker read here must match what HandleNullScenarios wrote on the other
                // side; field deltas are read only when this returns true.
                if (stream.ReadIsNull(ref value))
                {
                    // Each field is rebuilt from oldValue's matching field plus its delta. If
                    // oldValue differs from what the writer compared against, the fields come out
                    // wrong without any error here.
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
                    DeltaPacker<global::UnityEngine.AnimationClip>.ReadFunc(stream, oldValue.animationAttack, ref value.animationAttack);
                    DeltaPacker<float>.ReadFunc(stream, oldValue.attackTimer, ref value.attackTimer);
                    DeltaPacker<float>.ReadFunc(stream, oldValue.castTime, ref value.castTime);
                    DeltaPacker<float>.ReadFunc(stream, oldValue.castTimeFirst, ref value.castTimeFirst);
                    DeltaPacker<float>.ReadFunc(stream, oldValue.castTimer, ref value.castTimer);
                    DeltaPacker<float>.ReadFunc(stream, oldValue.flichValue, ref value.flichValue);
                    DeltaPacker<bool>.ReadFunc(stream, oldValue.isAdd, ref value.isAdd);
                    DeltaPacker<int>.ReadFunc(stream, oldValue.mpUse, ref value.mpUse);
                    DeltaPacker<float>.ReadFunc(stream, oldValue.multipleDamage, ref value.multipleDamage);
                    DeltaPacker<int>.ReadFunc(stream, oldValue.skillAccurate, ref value.skillAccurate);
                    DeltaPacker<float>.ReadFunc(stream, oldValue.skillArea, ref value.skillArea);
                    DeltaPacker<global::UnityEngine.GameObject>.ReadFunc(stream, oldValue.skillFX, ref value.skillFX);
                    DeltaPacker<global::UnityEngine.GameObject>.ReadFunc(stream, oldValue.castFX, ref value.castFX);
                    DeltaPacker<global::UnityEngine.GameObject>.ReadFunc(stream, oldValue.skillFxTarget, ref value.skillFxTarget);
                    DeltaPacker<float>.ReadFunc(stream, oldValue.skillRange, ref value.skillRange);
                    DeltaPacker<global::Game.Skill.Enum.SkillTypeUsed>.ReadFunc(stream, oldValue.SkillTypeUsed, ref value.SkillTypeUsed);
                    DeltaPacker<bool>.ReadFunc(stream, oldValue.resumeBasicAttackAfterUse, ref value.resumeBasicAttackAfterUse);
                    DeltaPacker<global::Sound.SFXCastSkill>.ReadFunc(stream, oldValue.soundFxCast, ref value.soundFxCast);
                    DeltaPacker<global::Sound.SFXPlayerDamage>.ReadFunc(stream, oldValue.soundFxTarget, ref value.soundFxTarget);
                    DeltaPacker<float>.ReadFunc(stream, oldValue.speedAnimation, ref value.speedAnimation);
                    DeltaPacker<float>.ReadFunc(stream, oldValue.speedAnimationFirst, ref value.speedAnimationFirst);
                    DeltaPacker<bool>.ReadFunc(stream, oldValue.speedTuning, ref value.speedTuning);
                    // This is the last delta read, and it must stay in step with the last
                    // WriteFunc call in WriteDelta.
                    DeltaPacker<global::Game.Skill.Enum.TargetSkill>.ReadFunc(stream, oldValue.targetSkill, ref value.targetSkill);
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
            // Publishes the four methods for ActiveSkillAttack: the full writer and reader on
            // Packer, and the delta writer and reader on both DeltaPacker and NativeDeltaPacker.
            // Any Packer<ActiveSkillAttack> or DeltaPacker<ActiveSkillAttack> call ends up in
            // these methods.
            Packer<ActiveSkillAttack>.RegisterWriter(Write);
            // One delegate instance feeds both delta tables, so DeltaPacker and NativeDeltaPacker
            // write this type the same way.
            DeltaWriteFunc<ActiveSkillAttack> delegate_2_type = WriteDelta;
            DeltaPacker<ActiveSkillAttack>.RegisterWriter(delegate_2_type);
            NativeDeltaPacker<ActiveSkillAttack>.RegisterWriter(delegate_2_type);
            Packer<ActiveSkillAttack>.RegisterReader(Read);
            DeltaReadFunc<ActiveSkillAttack> delegate_4_type = ReadDelta;
            DeltaPacker<ActiveSkillAttack>.RegisterReader(delegate_4_type);
            NativeDeltaPacker<ActiveSkillAttack>.RegisterReader(delegate_4_type);
            // The enum serializers here skip this call; the class serializers, this one included,
            // make it.
            PurrEquality.Override<ActiveSkillAttack>();
        }
    }
}
