/*
 * Applies server-side skill-point spending: learning or upgrading a skill, and raising one of four
 * base stats. VContainer drives the lifecycle: Initialize publishes the instance as the static
 * Current, and Dispose clears it. Each Try method first confirms that the hero is the server
 * instance and belongs to the requesting player. It then runs its checks in a fixed order, deducts
 * SP, writes the new level to the live data and to the saved progress, recalculates, saves and
 * logs. A rejection is logged through ServerAuthorityLog and returns false with a default
 * snapshot.
 */
using System;
using Player.Controller.PlayerSkill;
using SaveData.DataStorage;
using VContainer.Unity;
using PurrNet;
using Server.Diagnostics;
using UnityEngine;

namespace Server
{
    /// <summary>
    /// Values reported after an accepted change. Fields that do not apply to the operation hold
    /// fillers: a skill change reports Attack and 0 as its base stat, and a base-stat change
    /// reports skill 0 at level 0.
    /// </summary>
    public readonly struct ProgressionSnapshot
    {
        public readonly int Level;
        public readonly int Exp;
        public readonly int Sp;
        public readonly int CurrentHp;
        public readonly int CurrentMp;
        public readonly int SkillId;
        public readonly int SkillLevel;
        public readonly int SpentSp;
        public readonly BaseStatUpgradeType BaseStatType;
        public readonly int BaseStatLevel;
        public readonly bool LeveledUp;

        public ProgressionSnapshot(PlayerStatus status, int skillId, int skillLevel, int spentSp, BaseStatUpgradeType baseStatType, int baseStatLevel, bool leveledUp)
        {
            // A null status reads as level 1 with zero exp, SP, HP and MP.
            Level = status != null ? status.status.lv : 1;
            Exp = status != null ? status.status.exp : 0;
            Sp = status != null ? status.status.sp : 0;
            CurrentHp = status != null ? status.statusCal.hp : 0;
            CurrentMp = status != null ? status.statusCal.mp : 0;
            SkillId = skillId;
            SkillLevel = skillLevel;
            SpentSp = spentSp;
            BaseStatType = baseStatType;
            BaseStatLevel = baseStatLevel;
            LeveledUp = leveledUp;
        }
    }

    public sealed class ServerProgressionService : IInitializable, IDisposable
    {
        public static ServerProgressionService Current { get; private set; }

        public void Initialize()
        {
            Current = this;
        }

        public void Dispose()
        {
            // Only the instance that is still Current clears it, so disposing an older instance
            // cannot remove a newer one.
            if (Current == this)
            {
                Current = null;
            }
        }

        /// <summary>
        /// Learning is the same path as upgrading, from level 0 to 1, with requireUnlearned set to
        /// true.
        /// </summary>
        public bool TryLearnSkill(PlayerID player, HeroIdentity hero, int skillId, out ProgressionSnapshot snapshot)
        {
            return TryUpgradeSkill(player, hero, skillId, true, out snapshot);
        }

        /// <summary>
        /// requireUnlearned picks between the learn rule (current level must be 0) and the upgrade
        /// rule (current level must be above 0). The checks after that, the SP cost and the save
        /// steps are shared.
        /// </summary>
        public bool TryUpgradeSkill(PlayerID player, HeroIdentity hero, int skillId, bool requireUnlearned, out ProgressionSnapshot snapshot)
        {
            snapshot = default;
            if (!TryResolveOwnedProgression(player, hero, out PlayerStatus status, out PlayerSkill skills))
            {
                ServerAuthorityLog.Reject(player, 0, requireUnlearned ? "progression.learn_skill" : "progression.upgrade_skill", "ownership_or_state_missing");
                return false;
            }

            Game.Skill.Skill skill = skills.FindSkill(skillId);
            int currentLevel = skills.GetSkillCurrentLevel(skillId);
            // Skills that do not need learning are rejected here, so this path never changes them.
            if (skill == null || !skill.isNeedLearn)
            {
                return RejectSkill(hero, skillId, "unknownOrNotLearnable");
            }

            if (requireUnlearned && currentLevel > 0)
            {
                return RejectSkill(hero, skillId, "duplicateLearn");
            }
            if (!requireUnlearned && currentLevel <= 0)
            {
                return RejectSkill(hero, skillId, "notLearned");
            }

            int maxLevel = skills.GetSkillMaxLevel(skill);
            if (currentLevel >= maxLevel)
            {
                return RejectSkill(hero, skillId, "maxLevel");
            }

            int? requiredLevel = skills.GetRequiredHeroLevelForNextUpgrade(skill);
            // A null required level counts as a rejection, just like a hero whose level is too
            // low.
            if (!requiredLevel.HasValue || status.status.lv < requiredLevel.Value)
            {
                return RejectSkill(hero, skillId, "heroLevel");
            }

            int cost = skills.GetNextSkillUpgradeCost(skill);
            // The cost is checked before anything changes, so a rejection leaves SP and the levels
            // untouched.
            if (status.status.sp < cost)
            {
                return RejectSkill(hero, skillId, "notEnoughSp");
            }

            int nextLevel = currentLevel + 1;
            // SP is taken only after every check passes, so the deduction and the level change
            // happen together.
            status.status.sp -= cost;
            status.PlayerStatusProgress.SetSkillLevel(skillId, nextLevel);
            // The status is saved after the level change and again after UpdatePassiveStatus and
            // UpdateAttribute, so the last save holds the recalculated values.
            status.SettingsStatusSave(true, false);
            skills.UpdatePassiveStatus();
            status.UpdateAttribute(true, requireUnlearned ? "LearnSkill server" : "UpgradeSkill server", true, "TryUpgradeSkill");
            status.SettingsStatusSave(true, false);
            snapshot = new ProgressionSnapshot(status, skillId, nextLevel, cost, BaseStatUpgradeType.Attack, 0, false);
            ServerAuthorityLog.Info(player, 0, requireUnlearned ? "progression.learn_skill" : "progression.upgrade_skill", $"accepted=true skillId={skillId} level={nextLevel} spentSp={cost} remainingSp={status.status.sp}");
            return true;
        }

        /// <summary>
        /// A negative trainerMaxLevel means there is no trainer cap, and the hero level alone
        /// limits the stat.
        /// </summary>
        public bool TryUpgradeBaseStat(PlayerID player, HeroIdentity hero, BaseStatUpgradeType type, int trainerMaxLevel, out ProgressionSnapshot snapshot)
        {
            snapshot = default;
            if (!TryResolveOwnedProgression(player, hero, out PlayerStatus status, out PlayerSkill skills))
            {
                ServerAuthorityLog.Reject(player, 0, "progression.upgrade_base_stat", "ownership_or_state_missing");
                return false;
            }

            int currentLevel = GetBaseStatLevel(status.spAttribute, type);
            // The cap is the hero level, lowered to the trainer limit when one is given. Example:
            // hero level 10 with trainer limit 5 gives a cap of 5, so a stat already at 5 is
            // rejected as trainerLimit. With trainer limit -1 the cap stays 10.
            int cap = Mathf.Max(0, status.status.lv);
            if (trainerMaxLevel >= 0)
            {
                cap = Mathf.Min(cap, trainerMaxLevel);
            }
            if (currentLevel >= cap)
            {
                return RejectBaseStat(hero, type, "trainerLimit");
            }

            int cost = GetBaseStatCost(status.spAttribute, type, currentLevel);
            // A cost of zero or less comes from an unknown type or a zero base value. It is
            // rejected under the notEnoughSp reason, so an upgrade can never be free.
            if (cost <= 0 || status.status.sp < cost)
            {
                return RejectBaseStat(hero, type, "notEnoughSp");
            }

            status.status.sp -= cost;
            SetBaseStatLevel(status.PlayerStatusProgress, status.spAttribute, type, currentLevel + 1);
            // Here attributes are recalculated before the single save, and passive status is
            // refreshed after it, unlike the skill path.
            status.UpdateAttribute(true, "UpgradeBaseStat server", true, "TryUpgradeBaseStat");
            status.SettingsStatusSave(true, false);
            skills.UpdatePassiveStatus();
            snapshot = new ProgressionSnapshot(status, 0, 0, cost, type, currentLevel + 1, false);
            ServerAuthorityLog.Info(player, 0, "progression.upgrade_base_stat", $"accepted=true type={type} level={currentLevel + 1} spentSp={cost} remainingSp={status.status.sp}");
            return true;
        }

        private static bool TryResolveOwnedProgression(PlayerID player, HeroIdentity hero, out PlayerStatus status, out PlayerSkill skills)
        {
            status = null;
            skills = null;
            // Ownership needs a server-side hero with an owner equal to the requesting player. If
            // status or skills is missing, the method returns false even though the found
            // components are still assigned to the out values.
            if (hero == null || !hero.isServer || !hero.owner.HasValue || hero.owner.Value != player)
            {
                return false;
            }

            status = hero.PlayerStatus;
            skills = hero.PlayerSkill;
            return status != null && skills != null;
        }

        private static bool RejectSkill(HeroIdentity hero, int skillId, string reason)
        {
            // The owner falls back to the default PlayerID when the hero is null or has no owner.
            // The rejection is logged under a generic category, with the skill id and reason in
            // the message.
            ServerAuthorityLog.Reject(hero?.owner ?? default, 0, "progression.skill", $"skillId={skillId} {reason}");
            return false;
        }

        private static bool RejectBaseStat(HeroIdentity hero, BaseStatUpgradeType type, string reason)
        {
            ServerAuthorityLog.Reject(hero?.owner ?? default, 0, "progression.base_stat", $"type={type} {reason}");
            return false;
        }

        /// <summary>
        /// An unrecognised type reads as level 0.
        /// </summary>
        private static int GetBaseStatLevel(SpAttribute attribute, BaseStatUpgradeType type)
        {
            switch (type)
            {
                case BaseStatUpgradeType.Attack:
                    return attribute.levelAtk;
                case BaseStatUpgradeType.Defense:
                    return attribute.levelDef;
                case BaseStatUpgradeType.Evasion:
                    return attribute.levelEvasion;
                case BaseStatUpgradeType.Accuracy:
                    return attribute.levelAccuracy;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Each step costs the stat's base value times the level being reached. Example: baseAtk 3
        /// with levelAtk 2 costs 3 × 3 = 9 SP to reach level 3.
        /// </summary>
        private static int GetBaseStatCost(SpAttribute attribute, BaseStatUpgradeType type, int currentLevel)
        {
            switch (type)
            {
                case BaseStatUpgradeType.Attack:
                    return attribute.baseAtk * (currentLevel + 1);
                case BaseStatUpgradeType.Defense:
                    return attribute.baseDef * (currentLevel + 1);
                case BaseStatUpgradeType.Evasion:
                    return attribute.baseEvasion * (currentLevel + 1);
                case BaseStatUpgradeType.Accuracy:
                    return attribute.baseAccuracy * (currentLevel + 1);
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Both the live SpAttribute and the saved PlayerStatusProgress are written so they stay in
        /// step. An unrecognised type changes neither.
        /// </summary>
        private static void SetBaseStatLevel(PlayerStatusProgress progress, SpAttribute attribute, BaseStatUpgradeType type, int level)
        {
            switch (type)
            {
                case BaseStatUpgradeType.Attack:
                    attribute.levelAtk = level;
                    progress.levelAtk = level;
                    break;
                case BaseStatUpgradeType.Defense:
                    attribute.levelDef = level;
                    progress.levelDef = level;
                    break;
                case BaseStatUpgradeType.Evasion:
                    attribute.levelEvasion = level;
                    progress.levelEvasion = level;
                    break;
                case BaseStatUpgradeType.Accuracy:
                    attribute.levelAccuracy = level;
                    progress.levelAccuracy = level;
                    break;
            }
        }
    }
}
