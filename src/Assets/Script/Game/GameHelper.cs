/*
 * Static helpers for level-based rewards and display. They scale experience and adena drops by the
 * gap between player and monster level, colour monster names by that gap, format localized and
 * short time strings, and make a random integer id. Both reward scalings give full value while the
 * player is at most 5 levels above the monster.
 */
using System;
using Enemy;
using EnemyHelper = Enemy.EnemyHelper;
using NorroVel.Localizations;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.Script.Game
{
    public class GameHelper : MonoBehaviour
    {
        /// <summary>
        /// Falls by 0.1 per level past 5: with player 12 and monster 5 the gap is 7, giving 0.8; a
        /// gap of 14 gives 0.1, and 15 or more gives 0.
        /// </summary>
        public static float GetExpModifier(int playerLevel, int mobLevel)
        {
            var levelDifference = playerLevel - mobLevel;
            if (levelDifference <= 5) return 1.0f;
            if (levelDifference >= 15) return 0.0f;

            return 1.0f - (0.1f * (levelDifference - 5));
        }
    
        public static int CalculateFinalExp(int baseExp, int playerLevel, int mobLevel)
        {
            var modifier = GetExpModifier(playerLevel, mobLevel);
            // Rounds to the nearest integer: base 55 × 0.8 gives 44.
            return Mathf.RoundToInt(baseExp * modifier);
        }
        public static Color32 GetMobNameColor(int playerLevel, int mobLevel)
        {
            // Positive when the monster is higher: monster 20 against player 14 gives 6, which
            // picks the second band.
            var levelDifference = mobLevel - playerLevel;

            return levelDifference switch
            {
                >= 9 => new Color32(245, 1, 1, 255),
                >= 6 => new Color32(239, 135, 134, 255),
                >= 3 => new Color32(234, 238, 134, 255),
                >= -2 => new Color32(255, 255, 255, 255),
                >= -5 => new Color32(152, 242, 160, 255),
                >= -9 => new Color32(139, 144, 214, 255),
                _ => new Color32(4, 4, 239, 255)
            };
        }
    
        public static string FormatTime(TimeSpan timeSpan)
        {
            // At one hour or more it shows hours and minutes, otherwise minutes and seconds, each
            // as two digits followed by a localized unit suffix.
            return timeSpan.TotalHours >= 1 
                ? $"{timeSpan.Hours:D2}{LockitKey.time_h.Translate()} " + $"{timeSpan.Minutes:D2}{LockitKey.time_m.Translate()}" 
                : $"{timeSpan.Minutes:D2}{LockitKey.time_m.Translate()} " + $"{timeSpan.Seconds:D2}{LockitKey.time_s.Translate()}";
        }
        
        public static string FormatShortTime(TimeSpan timeSpan)
        {
            // The same split as FormatTime, but with colon-separated two-digit fields and no unit
            // text.
            return timeSpan.TotalHours >= 1 
                          ? $"{timeSpan.Hours:D2}:" + $"{timeSpan.Minutes:D2}" 
                          : $"{timeSpan.Minutes:D2}:" + $"{timeSpan.Seconds:D2}";
        }
        
        public static int CalculateAdenaAmount(int mobLevel, int playerLevel, EnemyHelper.MonsterGrade monsterGrade)
        {
            var dropPenalty = GetDropPenalty(playerLevel, mobLevel);
            // Skips the roll entirely when the level gap leaves no drop.
            if (dropPenalty <= 0f)
            {
                return 0;
            }

            CalculateBaseAdenaRange(mobLevel, monsterGrade, out var minAdena, out var maxAdena);

            // UnityEngine's integer Random.Range excludes its upper bound, hence the +1 so that
            // max itself can be rolled before the penalty is applied.
            return Mathf.RoundToInt(Random.Range(minAdena, maxAdena + 1) * dropPenalty);
        }

        public static void CalculateBaseAdenaRange(int mobLevel, EnemyHelper.MonsterGrade monsterGrade, out int min, out int max)
        {
            // Levels below 1 are treated as 1, so the curves always give at least their level-1
            // values.
            var normalizedLevel = Mathf.Max(1, mobLevel);
            var gradeMultiplier = GetAdenaGradeMultiplier(monsterGrade);

            min = Mathf.RoundToInt(CalculateBaseAdenaMin(normalizedLevel) * gradeMultiplier);
            max = Mathf.RoundToInt(CalculateBaseAdenaMax(normalizedLevel) * gradeMultiplier);
        }

        private static int CalculateBaseAdenaMin(int mobLevel)
        {
            // At level 10: 4 + 16 + 35 = 55.
            var curve = 4f + mobLevel * 1.6f + mobLevel * mobLevel * 0.35f;
            return Mathf.Max(1, Mathf.RoundToInt(curve));
        }

        private static int CalculateBaseAdenaMax(int mobLevel)
        {
            var min = CalculateBaseAdenaMin(mobLevel);
            // At level 10: 9 + 30 + 65 = 104.
            var curve = 9f + mobLevel * 3f + mobLevel * mobLevel * 0.65f;
            // The maximum is never allowed below the minimum.
            return Mathf.Max(min, Mathf.RoundToInt(curve));
        }

        private static float GetAdenaGradeMultiplier(EnemyHelper.MonsterGrade monsterGrade)
        {
            // Grades not listed fall back to a multiplier of 1.
            return monsterGrade switch
            {
                EnemyHelper.MonsterGrade.Normal => 1f,
                EnemyHelper.MonsterGrade.X2 => 2f,
                EnemyHelper.MonsterGrade.X4 => 4f,
                EnemyHelper.MonsterGrade.Leader => 1.2f,
                EnemyHelper.MonsterGrade.RaidBoss => 20f,
                _ => 1f
            };
        }

        public static float GetDropPenalty(int playerLevel, int mobLevel)
        {
            var levelDifference = playerLevel - mobLevel;

            // Above a gap of 5 the penalty drops by 0.2 per level, from 0.8 at 6 to 0.2 at 9, and
            // is zero from 10 upward.
            if (levelDifference <= 5) return 1.0f;
            if (levelDifference == 6) return 0.8f;
            if (levelDifference == 7) return 0.6f;
            if (levelDifference == 8) return 0.4f;
            if (levelDifference == 9) return 0.2f;
            return 0f;
        }
        
        public static int GenerateIntId()
        {
            // Reads the first four bytes of a fresh GUID as an int and makes it non-negative with
            // Math.Abs.
            return Math.Abs(BitConverter.ToInt32(Guid.NewGuid().ToByteArray(), 0));
        }
    }
}
