/*
 * Defines the synced snapshot of a hero's core status. It holds level, health, mana, experience,
 * PvP counters and flag expiry, level-derived combat stats, death state, location, world position
 * and per-skill levels. StatusSnapshot.PurrEquals decides whether a new value differs from the
 * last, and Duplicate returns a by-value copy.
 */
using PurrNet;
using PurrNet.Packing;
using UnityEngine;

namespace Server
{
    [System.Serializable]
    public struct StatusSnapshot : IPurrEquatable<StatusSnapshot>, IDuplicate<StatusSnapshot>
    {
        public uint Sequence;
        public int Level;
        public int CurrentHp;
        public int MaxHp;
        public int CurrentMp;
        public int MaxMp;
        public int CurrentExp;
        public float CurrentExpMax;
        public int CurrentSp;
        public int Karma;
        public int PvpKills;
        public int PkKills;
        /// <summary>
        /// Unix time in seconds; PlayerPvpRules.Resolve takes such a value as flagUntil and counts
        /// the hero as flagged only while it is strictly greater than now.
        /// </summary>
        public long PvpFlagUntilUnixSeconds;
        public int LevelAtk;
        public int LevelDef;
        public int LevelAccuracy;
        public int LevelEvasion;
        public float LevelCriticalRate;
        public float LevelAttackSpeed;
        public float LevelAttackRange;
        public float LevelMoveSpeed;
        public bool IsDead;
        public byte Location;
        public Vector3 Position;
        public SkillLevelSnapshot[] SkillLevels;

        public bool PurrEquals(StatusSnapshot other)
        {
            // Position uses Unity's Vector3 equality, which treats nearly equal vectors as equal,
            // while the float stats here are compared exactly.
            return other.Sequence == Sequence &&
                other.Level == Level &&
                other.CurrentHp == CurrentHp &&
                other.MaxHp == MaxHp &&
                other.CurrentMp == CurrentMp &&
                other.MaxMp == MaxMp &&
                other.CurrentExp == CurrentExp &&
                other.CurrentExpMax == CurrentExpMax &&
                other.CurrentSp == CurrentSp &&
                other.Karma == Karma &&
                other.PvpKills == PvpKills &&
                other.PkKills == PkKills &&
                other.PvpFlagUntilUnixSeconds == PvpFlagUntilUnixSeconds &&
                other.LevelAtk == LevelAtk &&
                other.LevelDef == LevelDef &&
                other.LevelAccuracy == LevelAccuracy &&
                other.LevelEvasion == LevelEvasion &&
                other.LevelCriticalRate == LevelCriticalRate &&
                other.LevelAttackSpeed == LevelAttackSpeed &&
                other.LevelAttackRange == LevelAttackRange &&
                other.LevelMoveSpeed == LevelMoveSpeed &&
                other.IsDead == IsDead &&
                other.Location == Location &&
                other.Position == Position &&
                PurrEquality<SkillLevelSnapshot[]>.Equals(other.SkillLevels, SkillLevels);
        }

        public StatusSnapshot Duplicate()
        {
            // Only the struct itself is copied, so the copy shares the SkillLevels array with the
            // original.
            var copy = this;
            copy.IsDead = PurrCopy<bool>.Duplicate(ref IsDead);
            return copy;
        }
    }

    [System.Serializable]
    public struct SkillLevelSnapshot : IPurrEquatable<SkillLevelSnapshot>
    {
        public int SkillId;
        public ushort Level;

        public bool PurrEquals(SkillLevelSnapshot other)
        {
            return other.SkillId == SkillId && other.Level == Level;
        }
    }
}
