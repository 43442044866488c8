/*
 * Describes one skill entry for a character: the skill ID, a display name, the hero level that
 * unlocks it, and the levels needed for later upgrades. PurrEquals compares all four fields.
 */
using System;
using System.Collections.Generic;
using PurrNet.Packing;
using UnityEngine;

namespace Player.Controller.PlayerSkill
{
    [Serializable]
    public sealed class PlayerSkillReference : IPurrEquatable<PlayerSkillReference>
    {
        [Tooltip("Skill ID from Player_Skill database.")] public int skillID;
        [Tooltip("Skill name shown in the inspector to make Player_Skill references readable.")] public string skillName = "";
        [Tooltip("Hero level required to unlock this skill on this character.")] public int unlockLevel = 1;
        /// <summary>
        /// Starts as an empty list rather than null, so a new entry has no upgrade levels.
        /// </summary>
        [Tooltip("Hero levels required for skill level 2 and higher on this character.")] public List<int> upgradeUnlockLevels = new();

        public PlayerSkillReference() {}

        public bool PurrEquals(PlayerSkillReference other)
        {
            // Any mismatch in the four fields returns false. Names are compared with string ==,
            // and the list goes through PurrEquality.
            if (other.skillID == skillID &&
                other.skillName == skillName &&
                other.unlockLevel == unlockLevel &&
                PurrEquality<List<int>>.Equals(other.upgradeUnlockLevels, upgradeUnlockLevels))
            {
            }
            else
            {
                return false;
            }
            return true;
        }
    }
}
