/*
 * Turns gameplay actions into quest state changes: starting, cancelling, kill progress and item
 * progress, each with a localized game-log message. Each of these methods first offers the action
 * to ServerQuestService, and a true result skips the local path. Otherwise the local
 * QuestProgressService is updated, a message is logged, and the quest-status event fires.
 * QuestCatalog supplies the settings and current conditions used in those messages. All three
 * dependencies arrive as injected properties.
 */
using System.Linq;
using Client.VContainer;
using Cysharp.Threading.Tasks;
using NorroVel.Localizations;
using NorroVel.Tools;
using PurrNet;
using UI.Message;
using UnityEngine;
using VContainer;

namespace Game.Quest
{
    public class QuestManager : MonoHelper, IAutoInjectable
    {
        [Inject] public QuestCatalog QuestCatalog { get; set; }
        [Inject] public QuestProgressService QuestProgressService { get; set; }
        [Inject] public Server.ServerQuestService ServerQuestService { get; set; }

        public void StartQuest(int id)
        {
            // A true result means the server service handled the start, so no local record is
            // created.
            if (ServerQuestService != null && ServerQuestService.StartQuest(id))
                return;

            var questSetting = QuestCatalog?.GetById(id);
            if (questSetting == null)
                return;

            QuestProgressService.StartQuest(id, questSetting);
            GLog.I?.AddMessages(
                GLogMessageType.Quest,
                LocalizationManager.TranslateKey(LockitKey.log_mess_quest_accepted),
                new System.Collections.Generic.List<object>{ GetQuestLogName(questSetting) },
                Color.cyan);
            // The flag is set after StartQuest has created the record. If Get returns null, the
            // flag is skipped.
            var progressData = QuestProgressService.Get(id);
            if (progressData != null)
                progressData.ProgressCondition = true;
            
            E.OnChangeQuestStatus();
        }

        /// <summary>
        /// Returns the target count for the current step: EnemyCount for Hunting, ItemCount for
        /// Collect, and 0 for other types or when the step is not found. Without progress, step 0
        /// is used, so an unstarted quest reports its first step's target.
        /// </summary>
        public int GetQuestCondition(int id)
        {
            var progressData = QuestProgressService.Get(id);
            QuestCondition condition = QuestCatalog.GetCondition(id, progressData != null ? progressData.CurrentCondition : 0);

            return condition?.conditionType switch
            {
                ConditionType.Hunting => condition.EnemyCount,
                ConditionType.Collect => condition.ItemCount,
                _ => 0
            };
        }

        public void CancelQuest(int id, bool logCancellation = true)
        {
            // The server path only logs the cancellation. It neither removes local progress nor
            // raises the status event.
            if (ServerQuestService != null && ServerQuestService.CancelQuest(id))
            {
                if (logCancellation)
                {
                    var questSetting = QuestCatalog?.GetById(id);
                    GLog.I?.AddMessages(
                        GLogMessageType.Quest,
                        LocalizationManager.TranslateKey(LockitKey.log_mess_quest_canceled),
                        new System.Collections.Generic.List<object>{ GetQuestLogName(questSetting, id) },
                        Color.yellow);
                }
                return;
            }

            // The catalog lookup only supplies the log name. An unknown id is logged as "#id".
            var existing = QuestCatalog?.GetById(id);
            QuestProgressService.Remove(id);
            if (logCancellation)
                GLog.I?.AddMessages(
                    GLogMessageType.Quest,
                    LocalizationManager.TranslateKey(LockitKey.log_mess_quest_canceled),
                    new System.Collections.Generic.List<object>{ GetQuestLogName(existing, id) },
                    Color.yellow);
            E.OnChangeQuestStatus();
        }

        public void LogQuestCompleted(int id)
        {
            var questSetting = QuestCatalog?.GetById(id);
            GLog.I?.AddMessages(
                GLogMessageType.Quest,
                LocalizationManager.TranslateKey(LockitKey.log_mess_quest_completed),
                new System.Collections.Generic.List<object>{ GetQuestLogName(questSetting, id) },
                Color.green);
        }

        /// <summary>
        /// Returns the progress record from GetActive rather than a flag, and passes isLastActive
        /// through.
        /// </summary>
        public SaveData.DataStorage.QuestProgressData IsExistActiveQuest(bool isLastActive = false)
        {
            return QuestProgressService.GetActive(isLastActive);
        }

        public void AddKillCountQuest(int enemyId)
        {
            if (ServerQuestService != null && ServerQuestService.RegisterKill(enemyId))
                return;

            // Any client peer stops here. Kills are counted locally only when NetworkManager.main
            // is missing or is not a client.
            if (NetworkManager.main != null && NetworkManager.main.isClient)
                return;

            // Only the first matching unfinished quest, in catalog order, receives the kill.
            var questSetting = QuestCatalog.GetActiveQuestsByEnemyId(enemyId, QuestProgressService).FirstOrDefault();
            if (questSetting == null)
                return;

            // The progress message is logged only when AddKillCount returns true, but the status
            // event fires either way.
            if (QuestProgressService.AddKillCount(questSetting.QuestId))
            {
                var progressData = QuestProgressService.Get(questSetting.QuestId);
                QuestCondition condition = QuestCatalog.GetCondition(questSetting.QuestId, progressData != null ? progressData.CurrentCondition : 0);
                GLog.I?.AddMessages(
                    GLogMessageType.Quest,
                    LocalizationManager.TranslateKey(LockitKey.log_mess_quest_progress),
                    new System.Collections.Generic.List<object>{ GetQuestLogName(questSetting), progressData != null ? progressData.CurrentEnemyCount : 0, condition != null ? condition.EnemyCount : 0 },
                    Color.cyan);
            }
            E.OnChangeQuestStatus();
        }

        public void ChangeQuestItem(bool drop, int itemID, int itemCount)
        {
            if (ServerQuestService != null && ServerQuestService.RegisterCollectItem(itemID))
                return;

            // As with kills, only the first matching quest in catalog order is updated.
            var questSetting = QuestCatalog.GetActiveQuestsByItemId(itemID, QuestProgressService).FirstOrDefault();
            if (questSetting == null)
                return;

            // A drop is passed as a negative delta, so dropping 3 items sends -3.
            if (QuestProgressService.ChangeItemCount(questSetting.QuestId, drop ? -itemCount : itemCount))
            {
                var progressData = QuestProgressService.Get(questSetting.QuestId);
                QuestCondition condition = QuestCatalog.GetCondition(questSetting.QuestId, progressData != null ? progressData.CurrentCondition : 0);
                GLog.I?.AddMessages(
                    GLogMessageType.Quest,
                    LocalizationManager.TranslateKey(LockitKey.log_mess_quest_progress),
                    new System.Collections.Generic.List<object>{ GetQuestLogName(questSetting), progressData != null ? progressData.CurrentItemCount : 0, condition != null ? condition.ItemCount : 0 },
                    Color.cyan);
            }
            E.OnChangeQuestStatus();
        }

        /// <summary>
        /// Prefers the translated quest name. Otherwise quest id 12 becomes "#12", and an id of 0
        /// or below becomes "Unknown".
        /// </summary>
        private static string GetQuestLogName(QuestSetting questSetting, int fallbackQuestId = 0)
        {
            if (!string.IsNullOrWhiteSpace(questSetting?.QuestName))
                return LocalizationManager.TranslateKey(questSetting.QuestName);

            var questId = questSetting != null ? questSetting.QuestId : fallbackQuestId;
            return questId > 0 ? $"#{questId}" : "Unknown";
        }
    }
}
