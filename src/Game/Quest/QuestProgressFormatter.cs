/*
 * Turns the player's progress on a quest's current condition into display text plus a numeric
 * fraction and key.
 */
using System;
using static System.Math;
using NorroVel.Localizations;

namespace Game.Quest
{
    public static class QuestProgressFormatter
    {
        /// <summary>
        /// 格式化當前進度
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public static string FormatProgress(
            QuestSetting currentQuest,
            SaveData.DataStorage.QuestProgressData progressData,
            out (float current, int targetKey) progress)
        {
            var desc = "";
            progress = (0, 0);
            // CurrentCondition must be a valid index into the quest's Condition list, because the
            // indexer below is not range-checked here.
            var conditionIndex = progressData.CurrentCondition;
            var condition = currentQuest.Condition[conditionIndex];
            var isComplete = false;
            switch (condition.conditionType)
            {
                case ConditionType.Hunting:
                    // The shown count is capped at the target but the fraction is not: 3 kills of
                    // 5 gives "3/5" and 0.6, while 7 of 5 gives "5/5" and 1.4, with the enemy id
                    // as key.
                    desc = $"{Min(progressData.CurrentEnemyCount, condition.EnemyCount)}/{condition.EnemyCount}";
                    progress = (progressData.CurrentEnemyCount > 0
                            ? (float)progressData.CurrentEnemyCount / condition.EnemyCount
                            : 0f,
                        condition.EnemyId);
                    if (progressData.CurrentEnemyCount >= condition.EnemyCount)
                        isComplete = true;
                    break;

                case ConditionType.Collect:
                    desc = $"{Min(progressData.CurrentItemCount, condition.ItemCount)}/{condition.ItemCount}";
                    progress = (progressData.CurrentItemCount > 0
                            ? (float)progressData.CurrentItemCount / condition.ItemCount
                            : 0f,
                        condition.ItemId);
                    if (progressData.CurrentItemCount >= condition.ItemCount)
                        isComplete = true;
                    break;

                // Find conditions leave the text empty and the progress at (0, 0).
                case ConditionType.Find:
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            // A met target replaces the count text with the translated complete label, but the out
            // progress still carries the fraction computed above.
            if (isComplete)
            {
                return LocalizationManager.TranslateKey(LockitKey.complete);
            }

            return desc;
        }
    }
}
