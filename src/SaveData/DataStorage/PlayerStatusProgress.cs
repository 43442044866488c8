/*
 * Serializable saved state of one hero: level, vitals, PvP counters, position, trained stat
 * levels, location, skills and regeneration timestamps. Position is stored as three plain floats,
 * and CurrentPosition is only a Vector3 view over them that JSON skips. Skills are held in two
 * lists, per-skill levels and learned ids, which SetSkillLevel keeps in step and IsSkillLearned
 * reads together. InitializeDefault resets every field, including both lists, to a blank
 * first-level hero.
 */
using System;
using System.Collections.Generic;
using Game.Locations;
using UnityEngine;

namespace SaveData.DataStorage
{
    /// <summary>
    /// Saved hero status; its fields mirror Server.StatusSnapshot one to one.
    /// </summary>
    [Serializable]
    public class PlayerStatusProgress : IDataProgress
    {
        public int playerLevel;
        public int currentHp;
        public int currentHpMax;
        public int currentMp;
        public int currentMpMax;
        public bool isDead;
        public int currentExp;
        public float currentExpMax;
        public int currentSp;
        public int karma;
        public int pvpKills;
        public int pkKills;
        public long pvpFlagUntilUnixSeconds;
        public float positionX;
        public float positionY;
        public float positionZ;
        public int levelAtk;
        public int levelDef;
        public int levelAccuracy;
        public int levelEvasion;
        public float levelCriticalRate;
        public float levelAttackSpeed;
        public float levelAttackRange;
        public float levelMoveSpeed;
        public LocationsType currentLocation;
        /// <summary>
        /// Per-skill levels; a skill id should appear at most once, since lookups take the first
        /// match.
        /// </summary>
        public List<SkillLevelProgress> skillLevels = new List<SkillLevelProgress>();
        /// <summary>
        /// Learned skill ids; SetSkillLevel adds and removes ids here in step with skillLevels.
        /// </summary>
        public List<int> learnedSkillIds = new List<int>();
        public double lastHpRegenTime;
        public double lastMpRegenTime;
        public double lastCombatResourceUseTime;

        /// <summary>
        /// JsonIgnore keeps this Vector3 out of the saved JSON, so only the three float fields are
        /// written and read back.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public Vector3 CurrentPosition
        {
            get => new Vector3(positionX, positionY, positionZ);
            set
            {
                positionX = value.x;
                positionY = value.y;
                positionZ = value.z;
            }
        }

        /// <summary>
        /// A first-level hero with no vitals, skills or position; the class values are filled in
        /// later by whoever knows the class.
        /// </summary>
        public void InitializeDefault()
        {
            playerLevel = 1;
            currentHp = currentHpMax = currentMp = currentMpMax = 0;
            isDead = false;
            currentExp = 0;
            currentExpMax = 0f;
            currentSp = 0;
            karma = pvpKills = pkKills = 0;
            pvpFlagUntilUnixSeconds = 0;
            positionX = positionY = positionZ = 0f;
            levelAtk = levelDef = levelAccuracy = levelEvasion = 0;
            levelCriticalRate = levelAttackSpeed = levelAttackRange = levelMoveSpeed = 0f;
            currentLocation = LocationsType.TalkingIsland;
            // New lists rather than Clear, so a list shared with another object is not emptied
            // through this one.
            skillLevels = new List<SkillLevelProgress>();
            learnedSkillIds = new List<int>();
            lastHpRegenTime = lastMpRegenTime = lastCombatResourceUseTime = 0d;
        }

        public int GetSkillLevel(int skillId)
        {
            // Null-safe: a null list, a null entry or an unknown id all read as level 0.
            var entry = skillLevels?.Find(a => a != null && a.skillId == skillId);
            return entry?.level ?? 0;
        }

        /// <summary>
        /// A level of 0 or below forgets the skill; learnedSkillIds follows skillLevels.
        /// </summary>
        public void SetSkillLevel(int skillId, int level)
        {
            // Lists can be null after deserializing, so they are recreated before any write.
            skillLevels ??= new List<SkillLevelProgress>();
            learnedSkillIds ??= new List<int>();
            if (level <= 0)
            {
                // Removes every entry for the id, not just the first, and drops it from the
                // learned ids; for example SetSkillLevel(5, 0) makes GetSkillLevel(5) return 0.
                skillLevels.RemoveAll(a => a != null && a.skillId == skillId);
                learnedSkillIds.Remove(skillId);
                return;
            }

            var entry = skillLevels.Find(a => a != null && a.skillId == skillId);
            if (entry == null)
                skillLevels.Add(new SkillLevelProgress { skillId = skillId, level = level });
            else
                entry.level = level;

            // Contains check keeps the learned ids free of duplicates when a level is raised
            // again.
            if (!learnedSkillIds.Contains(skillId))
                learnedSkillIds.Add(skillId);
        }

        public bool IsSkillLearned(int skillId)
        {
            // Either source counts, so an id present in learnedSkillIds with no level entry is
            // still learned.
            return GetSkillLevel(skillId) > 0 || (learnedSkillIds?.Contains(skillId) ?? false);
        }
    }

    [Serializable]
    public class SkillLevelProgress
    {
        public int skillId;
        public int level;
    }
}
