/*
 * Fills a quest popup with the current condition's progress text, slider and picture, and shows
 * one button choice: Accept, Ok or GetReward. Initialize must run before use. It loads or creates
 * the quest's progress, draws the view, sets button visibility, and rewires the click handlers.
 * Accept confirms progress through the caller's callback. Ok either closes or confirms, depending
 * on a flag. GetReward asks the server for the final reward, waits one frame, raises quest
 * completion and closes the popup.
 */
using System;
using Client.VContainer;
using Cysharp.Threading.Tasks;
using Game.Quest;
using SaveData.DataStorage;
using Server;
using NorroVel.Localizations;
using NorroVel.Tools;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using VContainer;
using WindowsManager = NorroVel.Windows.WindowsManager;

namespace Assets.Script.UI.Popups
{
    public class QuestProgressInfo : MonoHelper, IAutoInjectable
    {
        [SerializeField] private Button btnAccept;
        [FormerlySerializedAs("btnCancel")]
        [SerializeField] private Button btnOk;
        [SerializeField] private Button btnGetReward;
        [SerializeField] private Slider _progressSlider;
        [SerializeField] private RawImage _progressImage;
        [SerializeField] private GameObject _progressImageObj;
        [SerializeField] private TextMeshProUGUI progressQuest;
        [SerializeField] private GameObject _questProgressInfo;
        
        private Action _close;
        private Action _onAccepted;
        private QuestSetting _quest;
        private QuestProgressData _progress;
        private bool _forceAccept;
        private bool _acceptAsOk;

        [Inject] public Menu.ItemData ItemsData { get; set; }
        [Inject] public QuestManager QuestManager { get; set; }
        [Inject] public QuestProgressService QuestProgressService { get; set; }
        [Inject] public QuestRewardService QuestRewardService { get; set; }
        [Inject] public ServerQuestService ServerQuestService { get; set; }

        public void Initialize(QuestSetting quest, Action closePopup, Action onConfirmProgress, Action<QuestSetting> cancelQuest, bool forcePendingRewardButton = false, bool confirmCurrentStepOnOk = false)
        {
            _quest = quest;
            // _progress must be set before UpdateProgressView and SetButtons, because both read
            // it.
            _progress = QuestProgressService.GetOrCreate(quest.QuestId);
            _forceAccept = forcePendingRewardButton;
            _acceptAsOk  = confirmCurrentStepOnOk;
            UpdateProgressView(quest);
            _close = closePopup;
            _onAccepted = onConfirmProgress;
            SetButtons();
            // Clearing the listeners before adding them keeps handlers from stacking up when the
            // same popup is initialized again.
            btnAccept.onClick.RemoveAllListeners();
            btnOk.onClick.RemoveAllListeners();
            btnGetReward.onClick.RemoveAllListeners();
            btnAccept.onClick.AddListener(OnAcceptClick);
            btnOk.onClick.AddListener(OnCancelClick);
            btnGetReward.onClick.AddListener(OnRewardClick);
        }

        private void UpdateProgressView(QuestSetting quest)
        {
            if (ShouldHideProgressInfo())
            {
                _questProgressInfo.SetActive(false);
                return;
            }

            // The formatter returns the text plus a pair: Item1 is the slider value and Item2 is
            // an item id used to look up a picture.
            var progress = QuestProgressFormatter.FormatProgress(quest, _progress, out var progressValue);

            progressQuest.text = progress;
            _progressSlider.value = progressValue.Item1;

            var progressTexture = ResolveProgressTexture(quest, progressValue.Item2);
            // The info block is shown only when some picture resolves.
            if (progressTexture != null)
            {
                _questProgressInfo.SetActive(true);
                _progressImage.texture = progressTexture;
            }
            else
            {
                _questProgressInfo.SetActive(false);
            }
        }

        /// <summary>
        /// Hides the block when the progress has no ProgressCondition set, or when the current
        /// condition is a Find condition. Missing data or an out-of-range index keeps the block
        /// visible.
        /// </summary>
        private bool ShouldHideProgressInfo()
        {
            if (_progress == null || _quest?.Condition == null)
                return false;

            if (!_progress.ProgressCondition)
                return true;

            var currentCondition = _progress.CurrentCondition;
            if (currentCondition < 0 || currentCondition >= _quest.Condition.Count)
                return false;

            return _quest.Condition[currentCondition]?.conditionType == ConditionType.Find;
        }

        /// <summary>
        /// Looks for a picture in this order. First, the formatter's item. Next, the first Collect
        /// condition, from the current index onward, with a positive ItemId and an image. Last, the
        /// quest icon. Example: CurrentCondition 1 with [Collect 10, Hunting, Collect 22] skips the
        /// Hunting condition and uses item 22.
        /// </summary>
        private Texture ResolveProgressTexture(QuestSetting quest, int progressItemId)
        {
            var progressTexture = GetItemTexture(progressItemId);
            if (progressTexture != null)
                return progressTexture;

            if (quest?.Condition != null && _progress != null)
            {
                var start = Mathf.Max(_progress.CurrentCondition, 0);
                for (var i = start; i < quest.Condition.Count; i++)
                {
                    var condition = quest.Condition[i];
                    if (condition == null || condition.conditionType != ConditionType.Collect || condition.ItemId <= 0)
                        continue;

                    progressTexture = GetItemTexture(condition.ItemId);
                    if (progressTexture != null)
                        return progressTexture;
                }
            }

            return quest?.QuestIconTexture;
        }

        private Texture GetItemTexture(int itemId)
        {
            // Ids of zero or less mean no item.
            if (itemId <= 0)
                return null;

            return ItemsData.Get_Item(itemId)?.item_Img;
        }

        private void SetButtons()
        {
            // Accept shows when forced or when a step reward is pending. Ok shows while the quest
            // is unrewarded and Accept is hidden. GetReward shows once the quest is rewarded.
            var showAccept = ShouldShowAcceptButton();
            var acceptRoot = btnAccept != null ? btnAccept.transform.parent?.gameObject : null;
            if (acceptRoot != null)
                acceptRoot.SetActive(true);

            SetButtonHierarchyActive(btnAccept, showAccept);
            SetButtonHierarchyActive(btnOk, !_progress.IsRewarded && !showAccept);
            SetButtonHierarchyActive(btnGetReward, _progress.IsRewarded);

            LogButtonState("Accept", btnAccept);
            LogButtonState("Ok", btnOk);
            LogButtonState("GetReward", btnGetReward);
        }

        private void SetButtonHierarchyActive(Button button, bool active)
        {
            if (button == null)
                return;

            SetHierarchyActive(button.gameObject, active);
        }

        /// <summary>
        /// Sets the state on every descendant as well, so a child that was switched off on its own
        /// follows the button.
        /// </summary>
        private void SetHierarchyActive(GameObject gameObject, bool active)
        {
            if (gameObject == null)
                return;

            gameObject.SetActive(active);

            for (var i = 0; i < gameObject.transform.childCount; i++)
            {
                var child = gameObject.transform.GetChild(i).gameObject;
                SetHierarchyActive(child, active);
            }
        }

        private void LogButtonState(string buttonName, Button button)
        {
            if (button == null)
                return;

            var acceptRoot = button.transform;
            var parent = button.transform.parent;
            _ = acceptRoot;
            _ = parent;
        }

        private bool ShouldShowAcceptButton()
        {
            if (_progress == null)
                return _forceAccept;

            // A PendingStepRewardConditionIndex of 0 or more counts as a pending step reward.
            return _forceAccept || _progress.PendingStepRewardConditionIndex >= 0;
        }

        private void OnAcceptClick()
        {
            // The confirm callback runs only while the quest is unrewarded; otherwise the click
            // just closes the popup.
            if (_onAccepted != null && _progress != null && !_progress.IsRewarded)
            {
                _onAccepted();
            }
            else
            {
                _close?.Invoke();
            }
        }
        
        private void OnRewardClick()
        {
            OnRewardClickAsync().Forget();
        }

        private async UniTask OnRewardClickAsync()
        {
            // Uses the progress's RewardNpcId when it is non-zero, and otherwise the quest's own
            // NPC.
            int npcId = _progress?.RewardNpcId != 0 ? _progress.RewardNpcId : _quest.QuestNpcId;
            ServerQuestService?.ClaimFinalReward(_quest.QuestId, npcId);
            // Waits one frame after the claim call before raising OnQuestComplete and closing.
            await UniTask.Yield();
            E.OnQuestComplete();
            _close?.Invoke();
        }

        private void OnCancelClick()
        {
            // With confirmCurrentStepOnOk set, Ok acts as confirmation instead of only closing the
            // popup.
            if (_acceptAsOk)
                _onAccepted?.Invoke();
            else
                _close?.Invoke();
        }

        /// <summary>
        /// Records the quest as completed in QuestManager, raises the status-change event so
        /// listeners such as the quest bar can redraw, then closes.
        /// </summary>
        private void GiveReward()
        {
            QuestManager.LogQuestCompleted(_quest.QuestId);
            E.OnChangeQuestStatus();
            _close?.Invoke();
        }

        private void OnDestroy()
        {
            // Drops the click handlers that Initialize added.
            btnAccept.onClick.RemoveAllListeners();
            btnOk.onClick.RemoveAllListeners();
            btnGetReward.onClick.RemoveAllListeners();
        }
    }
}
