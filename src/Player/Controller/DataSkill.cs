/*
 * Holds four serialized lists of skill templates and makes new skill instances from them for the
 * player. Each TryCreate method picks a template by id, preferring one whose name also matches the
 * player's reference. It clones that template field by field, then overrides the unlock levels
 * from the reference. The CreateCopy methods clone without any lookup or override. FindSkill
 * returns a template itself rather than a copy. Awake keeps the object alive across scene loads.
 */
using System.Collections.Generic;
using System.Linq;
using NorroVel.Tools;
using Game.Skill;
using UnityEngine;

namespace Player.Controller
{
    public class DataSkill : MonoBehaviour, IAutoInjectable
    {
        /// <summary>
        /// Template lists edited in the inspector; entries may be null, and every lookup below
        /// skips null entries instead of failing on them.
        /// </summary>
        public List<ActiveSkillAttack> activeSkillAttack = new List<ActiveSkillAttack>();
        public List<ActiveSkillSupport> activeSkillSupport = new List<ActiveSkillSupport>();
        public List<PassiveSkill> passiveSkill = new List<PassiveSkill>();
        public List<CommandSkill> commandSkill = new List<CommandSkill>();

        private void Awake()
        {
            // Keeps this component and its template lists through scene changes, so code in later
            // scenes still finds the same templates.
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// Returns false with skill set to null when no template in the attack list has the id. A
        /// null reference is allowed: name matching and the unlock overrides are then skipped, and
        /// the clone keeps the template's values.
        /// </summary>
        public bool TryCreateActiveSkill(int skillId, PlayerSkill.PlayerSkillReference reference, out ActiveSkillAttack skill)
        {
            var source = FindSource(activeSkillAttack, skillId, reference?.skillName);
            skill = source == null ? null : Clone(source);
            ApplyReference(skill, reference);
            return skill != null;
        }

        /// <summary>
        /// Same flow as TryCreateActiveSkill but searches only the support list, so an id held only
        /// by another list still returns false here.
        /// </summary>
        public bool TryCreateSupportSkill(int skillId, PlayerSkill.PlayerSkillReference reference, out ActiveSkillSupport skill)
        {
            var source = FindSource(activeSkillSupport, skillId, reference?.skillName);
            skill = source == null ? null : Clone(source);
            ApplyReference(skill, reference);
            return skill != null;
        }

        /// <summary>
        /// Passive counterpart of the same lookup, clone and override sequence.
        /// </summary>
        public bool TryCreatePassiveSkill(int skillId, PlayerSkill.PlayerSkillReference reference, out PassiveSkill skill)
        {
            var source = FindSource(passiveSkill, skillId, reference?.skillName);
            skill = source == null ? null : Clone(source);
            ApplyReference(skill, reference);
            return skill != null;
        }

        /// <summary>
        /// Command counterpart of the same lookup, clone and override sequence.
        /// </summary>
        public bool TryCreateCommandSkill(int skillId, PlayerSkill.PlayerSkillReference reference, out CommandSkill skill)
        {
            var source = FindSource(commandSkill, skillId, reference?.skillName);
            skill = source == null ? null : Clone(source);
            ApplyReference(skill, reference);
            return skill != null;
        }

        /// <summary>
        /// Clones the given skill without applying any reference override; a null source yields
        /// null rather than an exception.
        /// </summary>
        public ActiveSkillAttack CreateActiveSkillCopy(ActiveSkillAttack source)
        {
            return Clone(source);
        }

        public ActiveSkillSupport CreateSupportSkillCopy(ActiveSkillSupport source)
        {
            return Clone(source);
        }

        public PassiveSkill CreatePassiveSkillCopy(PassiveSkill source)
        {
            return Clone(source);
        }

        public CommandSkill CreateCommandSkillCopy(CommandSkill source)
        {
            return Clone(source);
        }

        /// <summary>
        /// Returns the stored template, not a clone, so changing the result changes what later
        /// TryCreate calls copy. Lists are searched support, attack, passive, then command, so an
        /// id present in two lists resolves to the earlier list. Returns null when nothing matches
        /// or all lists are empty.
        /// </summary>
        public Game.Skill.Skill FindSkill(int skillId)
        {
            for (int i = 0; i < activeSkillSupport.Count; i++)
            {
                var skill = activeSkillSupport[i];
                if (skill != null && skill.skillID == skillId) return skill;
            }

            for (int i = 0; i < activeSkillAttack.Count; i++)
            {
                var skill = activeSkillAttack[i];
                if (skill != null && skill.skillID == skillId) return skill;
            }

            for (int i = 0; i < passiveSkill.Count; i++)
            {
                var skill = passiveSkill[i];
                if (skill != null && skill.skillID == skillId) return skill;
            }

            for (int i = 0; i < commandSkill.Count; i++)
            {
                var skill = commandSkill[i];
                if (skill != null && skill.skillID == skillId) return skill;
            }

            return null;
        }

        /// <summary>
        /// Copies the fields shared by every skill type. The upgrade level list is rebuilt as a new
        /// list (empty when the source has none), so ApplyReference or later edits on the clone
        /// leave the template's list alone. The item requirement is cloned, or a default one is
        /// created when missing. All other fields are assigned directly.
        /// </summary>
        private static void CopyBaseSkill(Game.Skill.Skill source, Game.Skill.Skill target)
        {
            target.skillIndex = source.skillIndex;
            target.skillName = source.skillName;
            target.skillIcon = source.skillIcon;
            target.skillID = source.skillID;
            target.description = source.description;
            target.parameters = source.parameters;
            target.skillSpCost = source.skillSpCost;
            target.skillLv = source.skillLv;
            target.unlockLevel = source.unlockLevel;
            target.upgradeUnlockLevels = source.upgradeUnlockLevels != null ? new List<int>(source.upgradeUnlockLevels) : new List<int>();
            target.upgradeCostMultiplier = source.upgradeCostMultiplier;
            target.upgradeEffectStep = source.upgradeEffectStep;
            target.isNeedLearn = source.isNeedLearn;
            target.isNeedShow = source.isNeedShow;
            target.itemRequirement = source.itemRequirement != null ? source.itemRequirement.Clone() : new SkillItemRequirement();
            target.delayToUse = source.delayToUse;
        }

        private static ActiveSkillAttack Clone(ActiveSkillAttack source)
        {
            // Null in gives null out, which TryCreate turns into a false result.
            if (source == null) return null;

            // Only the attack-specific fields listed here are carried over; any other field keeps
            // the default of a new ActiveSkillAttack. The base fields are copied after
            // construction.
            var clone = new ActiveSkillAttack
            {
                animationAttack = source.animationAttack,
                attackTimer = source.attackTimer,
                castTime = source.castTime,
                castTimeFirst = source.castTimeFirst,
                castTimer = source.castTimer,
                flichValue = source.flichValue,
                isAdd = source.isAdd,
                mpUse = source.mpUse,
                multipleDamage = source.multipleDamage,
                skillAccurate = source.skillAccurate,
                skillArea = source.skillArea,
                skillFX = source.skillFX,
                castFX = source.castFX,
                skillFxTarget = source.skillFxTarget,
                skillRange = source.skillRange,
                SkillTypeUsed = source.SkillTypeUsed,
                resumeBasicAttackAfterUse = source.resumeBasicAttackAfterUse,
                soundFxCast = source.soundFxCast,
                soundFxTarget = source.soundFxTarget,
                speedAnimation = source.speedAnimation,
                speedAnimationFirst = source.speedAnimationFirst,
                speedTuning = source.speedTuning,
                targetSkill = source.targetSkill
            };

            CopyBaseSkill(source, clone);
            return clone;
        }

        private static ActiveSkillSupport Clone(ActiveSkillSupport source)
        {
            if (source == null) return null;

            // Support-specific fields copied from the template; base fields follow through
            // CopyBaseSkill.
            var clone = new ActiveSkillSupport
            {
                activeTimer = source.activeTimer,
                supportActionType = source.supportActionType,
                effectId = source.effectId,
                effectType = source.effectType,
                effectTargetMask = source.effectTargetMask,
                stackMode = source.stackMode,
                addAttribute = source.addAttribute,
                valueSkillType = source.valueSkillType,
                addValue = source.addValue,
                tickInterval = source.tickInterval,
                canRefreshDuration = source.canRefreshDuration,
                maxStacks = source.maxStacks,
                animationSupport = source.animationSupport,
                buffFX = source.buffFX,
                castFX = source.castFX,
                castTime = source.castTime,
                castTimer = source.castTimer,
                duration = source.duration,
                isAdd = source.isAdd,
                isNeedHideOnPopup = source.isNeedHideOnPopup,
                mpUse = source.mpUse,
                soundFX = source.soundFX,
                soundFxCast = source.soundFxCast,
                speedAnimation = source.speedAnimation
            };

            CopyBaseSkill(source, clone);
            return clone;
        }

        private static PassiveSkill Clone(PassiveSkill source)
        {
            if (source == null) return null;

            // Passive-specific fields, then the shared base fields.
            var clone = new PassiveSkill
            {
                addAttribute = source.addAttribute,
                addValue = source.addValue,
                valueSkillType = source.valueSkillType,
                isAdd = source.isAdd,
                typeSkill = source.typeSkill
            };

            CopyBaseSkill(source, clone);
            return clone;
        }

        private static CommandSkill Clone(CommandSkill source)
        {
            if (source == null) return null;

            // Command-specific fields, then the shared base fields.
            var clone = new CommandSkill
            {
                commandType = source.commandType,
                canUseInCombat = source.canUseInCombat,
                interruptAutoAttack = source.interruptAutoAttack
            };

            CopyBaseSkill(source, clone);
            return clone;
        }

        /// <summary>
        /// Overrides unlock data from the player's reference. The unlock level is raised to at
        /// least 1, so a reference value of 0 or -3 becomes 1. The upgrade level list is replaced
        /// only when the reference has a non-empty one; an empty or null list keeps the list copied
        /// from the template.
        /// </summary>
        private static void ApplyReference(Game.Skill.Skill skill, PlayerSkill.PlayerSkillReference reference)
        {
            if (skill == null || reference == null) return;

            skill.unlockLevel = Mathf.Max(1, reference.unlockLevel);
            var upgradeUnlockLevels = reference.upgradeUnlockLevels;
            if (upgradeUnlockLevels != null && upgradeUnlockLevels.Count > 0)
            {
                skill.upgradeUnlockLevels = new List<int>(reference.upgradeUnlockLevels);
            }
        }

        /// <summary>
        /// Lookup rule: with a non-blank name, the first entry matching both id and name wins.
        /// Otherwise, or when no such entry exists, the first entry with the id wins. For example,
        /// with templates (5, "A") and (5, "B"), name "B" returns B, while name "C" or a blank name
        /// returns A.
        /// </summary>
        private static TSkill FindSource<TSkill>(List<TSkill> skills, int skillId, string skillName) where TSkill : Game.Skill.Skill
        {
            // A null list is treated as holding no match.
            if (skills == null) return null;

            if (!string.IsNullOrWhiteSpace(skillName))
            {
                var sameName = skills.FirstOrDefault(t => t != null && t.skillID == skillId && t.skillName == skillName);
                if (sameName != null) return sameName;
            }

            return skills.FirstOrDefault(t => t != null && t.skillID == skillId);
        }
    }
}
