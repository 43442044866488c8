/*
 * Shows an NPC's quest popup. With no quests it shows the NPC's default dialog and a close
 * control. With several quests it lists them for the player to choose from. With one quest it
 * shows either the accept view or the current step's text, progress and rewards. Quest state is
 * read from QuestProgressService into _qProgress each time details are shown. Advancing a step at
 * the NPC and claiming a step reward both send a server request, wait briefly for a
 * ChangeQuestStatus snapshot, then rebuild the popup through Reinitialize or close it. A side help
 * panel slides and fades with DOTween, and closing waits for that panel to hide.
 */
using System;
using System.Collections.Generic;
using Assets.Script.UI.Popups;
using Game.Bag;
using Game.Quest;
using Npc;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using NorroVel.Localizations;
using PurrNet;
using SaveData;
using SaveData.DataStorage;
using Server;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VContainer;
using Windows;

namespace UI.Popups
{
    internal class PopupQuest : BaseWindowAnimatedAlphaMoved
    {
        [Header("Quest")]
        [SerializeField] private TextMeshProUGUI titleQuest;
        [SerializeField] private TextMeshProUGUI descriptionQuest;
        [SerializeField] private QuestInfo QuestInfo;
        [SerializeField] private QuestProgressInfo _questProgressInfo;
        [SerializeField] private GameObject _progressPanel;
        [SerializeField] private GameObject _rewardPanel;
        [SerializeField] private Button _customCloseButton;
        [SerializeField] private BagItem _questReward;

        [Header("Help Info")]
        [SerializeField] private Button helpButton;
        [SerializeField] private RectTransform helpInfoRoot;
        [SerializeField] private CanvasGroup helpInfoCanvasGroup;
        [SerializeField] private Button helpInfoCloseButton;
        [SerializeField] private RectTransform _questContent;
        [SerializeField] private ItemQuestView _questItemPrefab;

        /// <summary>
        /// _npc and _questSettings keep the arguments of the last Initialized call so that
        /// Reinitialize can rebuild the same view. SelectQuest narrows _questSettings to the chosen
        /// quest.
        /// </summary>
        private NpcController _npc;
        private List<QuestSetting> _questSettings;
        private QuestTextParser _questTextParser;
        /// <summary>
        /// Cached progress for the quest being shown. Null means the quest is shown as not started,
        /// which includes a completed repeat quest at its own NPC.
        /// </summary>
        private QuestProgressData _qProgress;
        private Sequence _helpInfoSequence;
        private bool _isHelpInfoVisible;
        /// <summary>
        /// These two flags block a second request of the same kind while one is still waiting for
        /// its snapshot. Each is cleared in its method's finally block.
        /// </summary>
        private bool _autoAdvanceInFlight;
        private bool _stepRewardClaimInFlight;
        /// <summary>
        /// One-shot flag. It is set just before a rebuild so that the refreshed step is displayed
        /// instead of being auto-advanced again. ShowQuestDetails consumes it and OnStartHide
        /// clears it.
        /// </summary>
        private bool _showCurrentStepWithoutAutoAdvance;
        /// <summary>
        /// Duration in seconds shared by the slide and the fade of the help panel.
        /// </summary>
        private const float HelpInfoAnimationDuration = 0.25f;
        /// <summary>
        /// Gap kept on each side of a selection row inside _questContent.
        /// </summary>
        private const float QuestSelectionHorizontalInset = 20f;
        /// <summary>
        /// Rows created by ShowQuestSelection. ClearQuestSelectionItems destroys them before every
        /// rebuild or selection.
        /// </summary>
        private readonly List<ItemQuestView> _questSelectionItems = new();

        [Inject] public QuestManager QuestManager { get; set; }
        [Inject] public QuestCatalog QuestCatalog { get; set; }
        [Inject] public QuestProgressService QuestProgressService { get; set; }
        [Inject] public QuestInventoryService QuestInventoryService { get; set; }
        [Inject] public QuestRewardService QuestRewardService { get; set; }
        [Inject] public QuestStorage QuestStorage { get; set; }
        [Inject] public ServerQuestService ServerQuestService { get; set; }
        [Inject] public Game.EventSystem.GameEventSystem Events { get; set; }

        /// <summary>
        /// Binds the help buttons and snaps the help panel hidden before the first show.
        /// </summary>
        void Awake()
        {
            SetupHelpInfo(true);
        }

        /// <summary>
        /// Rebinds the help buttons and resets the panel on every show, because OnStartHide removes
        /// those listeners.
        /// </summary>
        public override void OnStartShow()
        {
            base.OnStartShow();
            SetupHelpInfo(true);
        }

        /// <summary>
        /// Undoes show-time state: drops a pending accept refresh, clears the one-shot flag,
        /// unbinds the help buttons and stops any help tween. Killing a hide tween still runs its
        /// OnKill callback.
        /// </summary>
        public override void OnStartHide()
        {
            UnsubscribeRefreshAfterAccept();
            _showCurrentStepWithoutAutoAdvance = false;
            RemoveHelpInfoButtonListeners();
            KillHelpInfoSequence();
            base.OnStartHide();
        }

        /// <summary>
        /// Entry point for the popup and for Reinitialize. It chooses between the no-quest view,
        /// the selection list and the details of the first quest.
        /// </summary>
        public void Initialized(NpcController npc, List<QuestSetting> questSettings = null)
        {
            ClearQuestSelectionItems();

            // Removing before adding keeps exactly one listener, even though Reinitialize calls
            // this method repeatedly.
            _customCloseButton.onClick.RemoveListener(OnCloseButtonClicked);
            _customCloseButton.onClick.AddListener(OnCloseButtonClicked);

            SetupHelpInfo(false);

            _questTextParser = new QuestTextParser(QuestManager.GetQuestCondition);
            // The NPC's default dialog is the starting description. The quest views overwrite it,
            // and the selection view hides it.
            descriptionQuest.text = _questTextParser.Parse(LocalizationManager.TranslateKey(npc.defaultNpcDialog));

            // No-quest view: both panels are hidden and QuestInfo offers only a close action.
            // _qProgress is reset so later checks treat nothing as active.
            if (npc == null || questSettings == null || questSettings.Count == 0)
            {
                _npc = npc;
                _questSettings = questSettings;
                _qProgress = null;
                _progressPanel.SetActive(false);
                _rewardPanel.SetActive(false);

                if (_questProgressInfo != null)
                    _questProgressInfo.gameObject.SetActive(false);

                if (QuestInfo != null)
                {
                    QuestInfo.gameObject.SetActive(true);
                    QuestInfo.InitializeCloseOnly(OnCloseButtonClicked);
                }

                return;
            }

            _npc = npc;
            _questSettings = questSettings;

            // The list is shown only for two or more quests and only if both the prefab and the
            // content root are assigned. Otherwise the first quest is shown directly, even when
            // more were given.
            if (questSettings.Count > 1 && _questContent != null && _questItemPrefab != null)
            {
                ShowQuestSelection();
                return;
            }

            ShowQuestDetails(questSettings[0]);
        }

        /// <summary>
        /// Builds one of two views for a quest. It shows the accept view when _qProgress ends up
        /// null, otherwise the step text, progress and reward panels. It may instead start an
        /// auto-advance and return without building anything.
        /// </summary>
        private void ShowQuestDetails(QuestSetting qSettings)
        {
            if (qSettings == null)
                return;

            titleQuest.gameObject.SetActive(true);
            descriptionQuest.gameObject.SetActive(true);

            _qProgress = QuestProgressService.Get(qSettings.QuestId);
            // A completed repeat quest opened at its own NPC is offered again, as if it had never
            // started.
            if (ShouldShowRepeatQuestStart(qSettings, _npc))
                _qProgress = null;

            HasPendingStepRewards(qSettings);

            if (_qProgress != null)
            {
                // The collect count is refreshed first and progress is then read again, so the
                // checks below use the refreshed counts.
                QuestProgressService.RefreshCurrentCollectItemCount(qSettings);
                _qProgress = QuestProgressService.Get(qSettings.QuestId);

                // The flag is read and cleared in one place so that it affects only this one
                // display.
                bool showCurrentStepWithoutAutoAdvance = _showCurrentStepWithoutAutoAdvance;
                _showCurrentStepWithoutAutoAdvance = false;

                // Find steps are never auto-advanced here; the player confirms them through
                // OnProgressConfirmed. When an auto-advance starts, the views are left unchanged
                // and the async method later rebuilds or closes the popup.
                if (!showCurrentStepWithoutAutoAdvance && !IsCurrentConditionFind(qSettings) &&
                    ShouldAutoAdvanceAtNpc(qSettings))
                {
                    AutoAdvanceAtNpcAsync(qSettings).Forget();
                    return;
                }

                SetQuestInfo(qSettings);
                SetProgressView(qSettings);
                SetRewardView(qSettings);
                return;
            }

            // Not-started view: the panels are hidden and QuestInfo calls AcceptClick when the
            // quest is accepted.
            _progressPanel.SetActive(false);
            _rewardPanel.SetActive(false);
            SetQuestInfo(qSettings);

            QuestInfo.Initialize(
                qSettings,
                AcceptClick,
                _ => OnCloseButtonClicked()
            );
        }

        /// <summary>
        /// Fills _questContent with one row per non-null quest and hides the single-quest title,
        /// description and panels.
        /// </summary>
        private void ShowQuestSelection()
        {
            _qProgress = null;
            titleQuest.gameObject.SetActive(false);
            descriptionQuest.gameObject.SetActive(false);
            _progressPanel.SetActive(false);
            _rewardPanel.SetActive(false);

            foreach (var questSetting in _questSettings)
            {
                if (questSetting == null)
                    continue;

                ItemQuestView itemQuestView =
                    UnityProxy.Instantiate(_questItemPrefab, _questContent);
                FitQuestSelectionItemToContent(itemQuestView);

                itemQuestView.name = "Quest_" + questSetting.QuestId;
                itemQuestView.SetData(
                    LocalizationManager.TranslateKey(questSetting.QuestName),
                    GetQuestSelectionDescription(questSetting),
                    string.Empty,
                    0,
                    false,
                    questSetting.QuestIconTexture
                );
                // foreach gives each iteration its own questSetting, so each row's click selects
                // its own quest.
                itemQuestView.Clicked += _ => SelectQuest(questSetting);
                _questSelectionItems.Add(itemQuestView);
            }

            // Forces the layout and canvas to update right away so the new rows are sized and
            // placed in this frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_questContent);
            Canvas.ForceUpdateCanvases();
        }

        /// <summary>
        /// Stretches a row horizontally across its parent, keeping its vertical anchors and
        /// offsets. For example, a parent 400 wide gives a row 360 wide after the 20 inset on each
        /// side.
        /// </summary>
        private static void FitQuestSelectionItemToContent(ItemQuestView itemView)
        {
            if (itemView == null || itemView.transform is not RectTransform rectTransform)
                return;

            rectTransform.anchorMin = new Vector2(0f, rectTransform.anchorMin.y);
            rectTransform.anchorMax = new Vector2(1f, rectTransform.anchorMax.y);
            rectTransform.offsetMin = new Vector2(QuestSelectionHorizontalInset, rectTransform.offsetMin.y);
            rectTransform.offsetMax = new Vector2(-QuestSelectionHorizontalInset, rectTransform.offsetMax.y);
        }

        /// <summary>
        /// Returns the short title of the quest's current step, run through the text parser. A
        /// quest without progress counts as step 0, and an index outside Condition gives an empty
        /// string.
        /// </summary>
        private string GetQuestSelectionDescription(QuestSetting questSetting)
        {
            int currentCondition = QuestProgressService.Get(questSetting.QuestId)?.CurrentCondition ?? 0;
            if (questSetting.Condition == null || currentCondition < 0 || currentCondition >= questSetting.Condition.Count)
                return string.Empty;

            string shortTitle = questSetting.Condition[currentCondition]?.QuestShortTitle;
            if (string.IsNullOrWhiteSpace(shortTitle))
                return string.Empty;

            return _questTextParser.Parse(LocalizationManager.TranslateKey(shortTitle));
        }

        /// <summary>
        /// Narrowing _questSettings to one entry means Reinitialize and OnProgressConfirmed act on
        /// the chosen quest, and a rebuild shows its details instead of the list.
        /// </summary>
        private void SelectQuest(QuestSetting questSetting)
        {
            ClearQuestSelectionItems();
            _questSettings = new List<QuestSetting> { questSetting };
            ShowQuestDetails(questSetting);
        }

        private void ClearQuestSelectionItems()
        {
            foreach (ItemQuestView itemView in _questSelectionItems)
            {
                if (itemView != null)
                    UnityProxy.Destroy(itemView.gameObject);
            }

            _questSelectionItems.Clear();
        }

        /// <summary>
        /// Rebuilds the popup from the stored NPC and quests. It does nothing if no quest view was
        /// ever set up.
        /// </summary>
        private void Reinitialize()
        {
            if (_npc == null || _questSettings == null || _questSettings.Count == 0)
                return;

            Initialized(_npc, _questSettings);
        }

        /// <summary>
        /// True only when the cached progress is complete, the quest is repeatable and the current
        /// NPC is the quest's own NPC.
        /// </summary>
        private bool ShouldShowRepeatQuestStart(QuestSetting questSetting, NpcController npc)
        {
            return _qProgress != null &&
                   _qProgress.IsComplete &&
                   questSetting != null &&
                   questSetting.RepeatQuest &&
                   npc != null &&
                   questSetting.QuestNpcId == npc.Id;
        }

        /// <summary>
        /// Asks the server to advance the quest at this NPC and waits up to 2 seconds of unscaled
        /// time for a quest status event. If the request isn't sent or the wait times out, the
        /// popup is left as it is.
        /// </summary>
        private async UniTask AutoAdvanceAtNpcAsync(QuestSetting questSetting)
        {
            if (_autoAdvanceInFlight || _npc == null || ServerQuestService == null || Events == null)
                return;

            _autoAdvanceInFlight = true;
            bool snapshotReceived = false;

            void OnSnapshot() => snapshotReceived = true;
            // The handler is subscribed before the request is sent, so a snapshot that arrives at
            // once is not missed.
            Events.ChangeQuestStatus += OnSnapshot;

            try
            {
                bool sent = ServerQuestService.AdvanceQuestAtNpc(_npc.Id);
                if (!sent)
                    return;

                // Destroying the popup cancels the wait with OperationCanceledException, which the
                // empty catch below absorbs.
                var token = this.GetCancellationTokenOnDestroy();
                float deadline = Time.unscaledTime + 2f;
                while (!snapshotReceived && Time.unscaledTime < deadline)
                    await UniTask.Yield(PlayerLoopTiming.Update, token);

                if (!snapshotReceived)
                    return;

                // Unity's overloaded equality makes this check true for a destroyed component.
                if (this == null || !gameObject)
                    return;

                _qProgress = QuestProgressService.Get(questSetting.QuestId);

                // If the new step is still a dialogue at this NPC, the popup is rebuilt to show
                // it. Otherwise the popup closes.
                if (IsCurrentDialogueAtCurrentNpc(questSetting))
                {
                    _showCurrentStepWithoutAutoAdvance = true;
                    Reinitialize();
                    return;
                }

                OnCloseButtonClicked();
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                // Always unsubscribes and clears the guard, including after an early return or a
                // cancellation.
                Events.ChangeQuestStatus -= OnSnapshot;
                _autoAdvanceInFlight = false;
            }
        }

        /// <summary>
        /// Follows the same sequence as AutoAdvanceAtNpcAsync, but claims the reward of the step at
        /// conditionIndex. It uses its own guard flag.
        /// </summary>
        private async UniTask ClaimStepRewardAsync(QuestSetting questSetting, int conditionIndex)
        {
            if (_stepRewardClaimInFlight || questSetting == null || conditionIndex < 0 ||
                ServerQuestService == null || Events == null)
                return;

            _stepRewardClaimInFlight = true;
            bool snapshotReceived = false;

            void OnSnapshot() => snapshotReceived = true;
            Events.ChangeQuestStatus += OnSnapshot;

            try
            {
                bool sent = ServerQuestService.ClaimStepReward(questSetting.QuestId, conditionIndex);
                if (!sent)
                    return;

                var token = this.GetCancellationTokenOnDestroy();
                float deadline = Time.unscaledTime + 2f;
                while (!snapshotReceived && Time.unscaledTime < deadline)
                    await UniTask.Yield(PlayerLoopTiming.Update, token);

                if (!snapshotReceived)
                    return;

                if (this == null || !gameObject) return;

                _qProgress = QuestProgressService.Get(questSetting.QuestId);
                if (IsCurrentDialogueAtCurrentNpc(questSetting))
                {
                    _showCurrentStepWithoutAutoAdvance = true;
                    Reinitialize();
                    return;
                }

                OnCloseButtonClicked();
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                Events.ChangeQuestStatus -= OnSnapshot;
                _stepRewardClaimInFlight = false;
            }
        }

        /// <summary>
        /// Sets the title and picks the description key from the progress state.
        /// </summary>
        private void SetQuestInfo(QuestSetting questSetting)
        {
            // The quest name is shown only before the quest starts or on its first step.
            titleQuest.gameObject.SetActive(_qProgress == null || _qProgress.CurrentCondition == 0);
            titleQuest.text = LocalizationManager.TranslateKey(questSetting.QuestName);

            // A quest that hasn't started shows the start text of step 0, so Condition must have
            // at least one entry.
            if (_qProgress == null)
            {
                string startDescription = LocalizationManager.TranslateKey(questSetting.Condition[0].QuestStartDescription);
                descriptionQuest.text = _questTextParser.Parse(startDescription);
                return;
            }

            // After the final reward, the reward description replaces any step text.
            if (_qProgress.IsRewarded)
            {
                string rewardDescription = LocalizationManager.TranslateKey(questSetting.QuestRewardDescription);
                descriptionQuest.text = _questTextParser.Parse(rewardDescription);
                return;
            }

            var currentCondition = questSetting.Condition[_qProgress.CurrentCondition];
            string descriptionKey = currentCondition.QuestStartDescription;

            // When ProgressCondition is set, the waiting text chosen by GetWaitingDescriptionKey
            // replaces the start text of the step.
            if (ShouldShowProgressDescription(currentCondition))
                descriptionKey = GetWaitingDescriptionKey(questSetting);

            string descriptionText = LocalizationManager.TranslateKey(descriptionKey);
            descriptionQuest.text = _questTextParser.Parse(descriptionText);
        }

        /// <summary>
        /// Picks the localization key to show while the player is partway through a step. The NPC
        /// that gave a step is the NcpId of the previous step when that is nonzero, and the quest's
        /// own NPC for step 0. CurrentCondition must be a valid index into Condition.
        /// </summary>
        private string GetWaitingDescriptionKey(QuestSetting questSetting)
        {
            QuestCondition currentCondition = questSetting.Condition[_qProgress.CurrentCondition];

            // Case where the current step is a Find step aimed at this NPC.
            if (currentCondition.conditionType == ConditionType.Find &&
                currentCondition.NcpId == _npc.Id)
            {
                int currentConditionNpcId = questSetting.QuestNpcId;
                if (_qProgress.CurrentCondition > 0)
                {
                    QuestCondition lastCondition = questSetting.Condition[_qProgress.CurrentCondition - 1];
                    if (lastCondition.NcpId != 0)
                        currentConditionNpcId = lastCondition.NcpId;
                }

                // This NPC is the Find target but not the step's giver, so the text of what comes
                // next is shown. For example, with steps Find 5 then Find 7, quest NPC 3, current
                // step 1 and NPC 7: the giver is 5, which isn't 7, and index 2 is past the end, so
                // the reward description is used.
                if (currentConditionNpcId != _npc.Id)
                {
                    int nextConditionIndex = _qProgress.CurrentCondition + 1;
                    string nextConditionDescription = nextConditionIndex < questSetting.Condition.Count
                        ? questSetting.Condition[nextConditionIndex].QuestStartDescription
                        : questSetting.QuestRewardDescription;

                    return string.IsNullOrWhiteSpace(nextConditionDescription)
                        ? _npc.defaultNpcDialog
                        : nextConditionDescription;
                }

                // This NPC both gave the step and is its target, so the step's progress text is
                // shown, falling back to its start text.
                return string.IsNullOrWhiteSpace(currentCondition.QuestProgressDescription)
                    ? currentCondition.QuestStartDescription
                    : currentCondition.QuestProgressDescription;
            }

            // Any other step: walks back from the current step to step 0 and uses the first step
            // given by this NPC that has a progress or start text.
            for (int conditionIndex = _qProgress.CurrentCondition; conditionIndex >= 0; conditionIndex--)
            {
                int conditionNpcId = questSetting.QuestNpcId;
                if (conditionIndex > 0)
                {
                    QuestCondition previousCondition = questSetting.Condition[conditionIndex - 1];
                    if (previousCondition.NcpId != 0)
                        conditionNpcId = previousCondition.NcpId;
                }

                QuestCondition condition = questSetting.Condition[conditionIndex];
                string descriptionKey = condition.QuestProgressDescription;
                if (conditionNpcId == _npc.Id)
                {
                    if (!string.IsNullOrWhiteSpace(descriptionKey))
                        return descriptionKey;

                    if (!string.IsNullOrWhiteSpace(condition.QuestStartDescription))
                        return condition.QuestStartDescription;
                }
            }

            // No step given by this NPC has text, so the NPC's default dialog is used.
            return _npc.defaultNpcDialog;
        }

        /// <summary>
        /// Returns the progress record's ProgressCondition flag. A missing progress record or a
        /// missing condition gives false.
        /// </summary>
        private bool ShouldShowProgressDescription(QuestCondition currentCondition)
        {
            if (_qProgress == null || currentCondition == null)
                return false;

            return _qProgress.ProgressCondition;
        }

        /// <summary>
        /// Decides whether opening the popup, or confirming progress, should ask the server to
        /// finish the current step here. It returns false while a request is in flight, for a quest
        /// that has no progress, is complete or rewarded, or has a step reward waiting, and for a
        /// step index outside Condition.
        /// </summary>
        private bool ShouldAutoAdvanceAtNpc(QuestSetting questSetting)
        {
            if (_autoAdvanceInFlight || _npc == null ||
                _qProgress == null || _qProgress.IsRewarded || _qProgress.IsComplete ||
                _qProgress.PendingStepRewardConditionIndex >= 0 ||
                questSetting?.Condition == null ||
                _qProgress.CurrentCondition < 0 || _qProgress.CurrentCondition >= questSetting.Condition.Count)
                return false;

            var currentCondition = questSetting.Condition[_qProgress.CurrentCondition];
            if (currentCondition == null)
                return false;

            switch (currentCondition.conditionType)
            {
                case ConditionType.Collect:
                    return IsCurrentCollectReadyAtNpc(questSetting, currentCondition);
                case ConditionType.Hunting:
                    // A Hunting step advances only at the quest's own NPC and only once the kill
                    // count reaches EnemyCount.
                    return _qProgress.CurrentEnemyCount >= currentCondition.EnemyCount &&
                           questSetting.QuestNpcId == _npc.Id;
                case ConditionType.Find:
                    // A Find step advances when this NPC is its target. ShowQuestDetails still
                    // skips Find steps, so this case is reached through OnProgressConfirmed.
                    return currentCondition.NcpId == _npc.Id;
                default:
                    return false;
            }
        }

        /// <summary>
        /// A Collect step is handed in at its NcpId, or at the quest's own NPC when NcpId is 0. It
        /// needs a positive ItemCount that has been reached; for example, with ItemCount 3 and 3
        /// items held it returns true, and with ItemCount 0 it returns false.
        /// </summary>
        private bool IsCurrentCollectReadyAtNpc(QuestSetting questSetting, QuestCondition currentCondition)
        {
            int collectNpcId = currentCondition.NcpId != 0 ? currentCondition.NcpId : questSetting.QuestNpcId;
            return collectNpcId == _npc.Id &&
                   currentCondition.ItemCount > 0 &&
                   _qProgress.CurrentItemCount >= currentCondition.ItemCount;
        }

        /// <summary>
        /// Rebuilds the reward row by cloning the hidden _questReward template once per reward.
        /// </summary>
        private void SetRewardView(QuestSetting questSetting)
        {
            var rewards = GetVisibleRewards(questSetting);

            ClearRewardView();
            foreach (var reward in rewards)
            {
                // A reward with IdReward 0 is skipped and produces no row.
                if (reward.IdReward == 0)
                    continue;

                var rewardView = UnityProxy.Instantiate(_questReward, _questReward.transform.parent);
                rewardView.Initialize(new Bag()
                {
                    item_id = reward.IdReward,
                    item_amount = reward.CountReward,
                });
                rewardView.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Fills the progress view and chooses which panel to show.
        /// </summary>
        private void SetProgressView(QuestSetting questActive)
        {
            bool hasPendingStepRewards = HasPendingStepRewards(questActive);
            bool currentConditionIsFind = IsCurrentConditionFind(questActive);
            // True when a progress record exists and its ProgressCondition flag is false.
            bool isFirstFindCondition = _qProgress != null && !_qProgress.ProgressCondition;
            _questProgressInfo.Initialize(
                questActive,
                OnCloseButtonClicked,
                OnProgressConfirmed,
                null,
                hasPendingStepRewards,
                currentConditionIsFind && IsCurrentDialogueAtCurrentNpc(questActive)
            );
            // The progress panel is shown only for an unrewarded step that has no pending step
            // reward, is not a Find step and has ProgressCondition set. The reward panel is shown
            // for the final reward or a pending step reward. _qProgress must be non-null here.
            _progressPanel.SetActive(!_qProgress.IsRewarded && !hasPendingStepRewards && !currentConditionIsFind &&
                                     !isFirstFindCondition);
            _rewardPanel.SetActive(_qProgress.IsRewarded || hasPendingStepRewards);
        }

        /// <summary>
        /// Starts the quest. If its first step is a Find step at this NPC, the popup stays open and
        /// rebuilds on the next quest status event so that step is shown. Otherwise the popup
        /// closes.
        /// </summary>
        void AcceptClick(QuestSetting quest)
        {
            bool showCurrentStepWithoutAutoAdvance = IsFirstStepAtCurrentNpc(quest);
            if (showCurrentStepWithoutAutoAdvance && Events != null)
            {
                // Unsubscribing first prevents a double subscription when the quest is accepted
                // again before an event arrives.
                UnsubscribeRefreshAfterAccept();
                Events.ChangeQuestStatus += RefreshAfterAccept;
            }

            QuestManager.StartQuest(quest.QuestId);

            if (!showCurrentStepWithoutAutoAdvance)
            {
                OnCloseButtonClicked();
                return;
            }

            // Without an event system no refresh can arrive, so the popup is rebuilt immediately.
            if (Events == null)
            {
                _showCurrentStepWithoutAutoAdvance = true;
                Reinitialize();
            }
        }

        /// <summary>
        /// True when the quest's first condition is a Find step whose NcpId matches the current
        /// NPC.
        /// </summary>
        private bool IsFirstStepAtCurrentNpc(QuestSetting quest)
        {
            if (_npc == null || quest?.Condition == null || quest.Condition.Count == 0)
                return false;

            var firstCondition = quest.Condition[0];
            return firstCondition != null &&
                   firstCondition.conditionType == ConditionType.Find &&
                   firstCondition.NcpId == _npc.Id;
        }

        /// <summary>
        /// One-shot handler: it removes itself before rebuilding, so only the first status event
        /// after accepting triggers a refresh.
        /// </summary>
        private void RefreshAfterAccept()
        {
            UnsubscribeRefreshAfterAccept();
            _showCurrentStepWithoutAutoAdvance = true;
            Reinitialize();
        }

        /// <summary>
        /// True when the next thing the player does with this quest happens at the current NPC. A
        /// completed quest gives false and a pending step reward gives true. A rewarded quest
        /// checks its reward NPC, falling back to the quest's own NPC when RewardNpcId is 0.
        /// Otherwise the current step must be a Find step aimed at this NPC.
        /// </summary>
        private bool IsCurrentDialogueAtCurrentNpc(QuestSetting quest)
        {
            if (_npc == null || _qProgress == null || quest == null)
                return false;

            if (_qProgress.IsComplete)
                return false;

            if (_qProgress.PendingStepRewardConditionIndex >= 0)
                return true;

            if (_qProgress.IsRewarded)
            {
                int rewardNpcId = _qProgress.RewardNpcId != 0 ? _qProgress.RewardNpcId : quest.QuestNpcId;
                return rewardNpcId == _npc.Id;
            }

            if (quest.Condition == null ||
                _qProgress.CurrentCondition < 0 || _qProgress.CurrentCondition >= quest.Condition.Count)
                return false;

            var currentCondition = quest.Condition[_qProgress.CurrentCondition];
            return currentCondition != null &&
                   currentCondition.conditionType == ConditionType.Find &&
                   currentCondition.NcpId == _npc.Id;
        }

        private void UnsubscribeRefreshAfterAccept()
        {
            if (Events != null)
                Events.ChangeQuestStatus -= RefreshAfterAccept;
        }

        /// <summary>
        /// Handles the confirm action of the progress view. A pending step reward is claimed first;
        /// otherwise the quest auto-advances if it is allowed to, and if neither applies the popup
        /// closes.
        /// </summary>
        private void OnProgressConfirmed()
        {
            // Uses the first stored quest, which after SelectQuest is the selected quest.
            QuestSetting questSetting = _questSettings is { Count: > 0 } ? _questSettings[0] : null;

            if (_qProgress != null &&
                _qProgress.PendingStepRewardConditionIndex >= 0 &&
                questSetting != null)
            {
                ClaimStepRewardAsync(questSetting, _qProgress.PendingStepRewardConditionIndex).Forget();
                return;
            }

            if (questSetting != null && ShouldAutoAdvanceAtNpc(questSetting))
            {
                AutoAdvanceAtNpcAsync(questSetting).Forget();
                return;
            }

            OnCloseButtonClicked();
        }

        /// <summary>
        /// While a step reward is pending, that step's StepRewards are shown instead of the final
        /// Rewards.
        /// </summary>
        private List<QuestReward> GetVisibleRewards(QuestSetting questSetting)
        {
            if (HasPendingStepRewards(questSetting))
                return questSetting.Condition[_qProgress.PendingStepRewardConditionIndex].StepRewards;

            return questSetting.Rewards;
        }

        /// <summary>
        /// A negative PendingStepRewardConditionIndex means no step reward is pending. An index in
        /// range with an empty or null StepRewards list also counts as none.
        /// </summary>
        private bool HasPendingStepRewards(QuestSetting questSetting)
        {
            if (_qProgress == null || questSetting?.Condition == null)
                return false;

            int conditionIndex = _qProgress.PendingStepRewardConditionIndex;
            if (conditionIndex < 0 || conditionIndex >= questSetting.Condition.Count)
                return false;

            List<QuestReward> stepRewards = questSetting.Condition[conditionIndex]?.StepRewards;
            return stepRewards != null && stepRewards.Count > 0;
        }

        /// <summary>
        /// Reports whether the step at CurrentCondition is a Find step. Missing progress, a missing
        /// condition list or an index out of range gives false.
        /// </summary>
        private bool IsCurrentConditionFind(QuestSetting questSetting)
        {
            if (_qProgress == null || questSetting?.Condition == null)
                return false;

            int conditionIndex = _qProgress.CurrentCondition;
            if (conditionIndex < 0 || conditionIndex >= questSetting.Condition.Count)
                return false;

            return questSetting.Condition[conditionIndex]?.conditionType == ConditionType.Find;
        }

        /// <summary>
        /// Destroys every row sibling of the template and only hides the template itself, so the
        /// template can be cloned again.
        /// </summary>
        private void ClearRewardView()
        {
            if (_questReward == null)
            {
                return;
            }

            Transform container = _questReward.transform.parent;
            for (int i = container.childCount - 1; i >= 0; i--)
            {
                Transform child = container.GetChild(i);
                if (child == _questReward.transform)
                {
                    child.gameObject.SetActive(false);
                    continue;
                }

                UnityProxy.Destroy(child.gameObject);
            }
        }

        /// <summary>
        /// Releases the event subscription, the button listeners and the tween when the popup is
        /// destroyed.
        /// </summary>
        private void OnDestroy()
        {
            UnsubscribeRefreshAfterAccept();
            RemoveHelpInfoButtonListeners();
            KillHelpInfoSequence();
            _customCloseButton.onClick.RemoveAllListeners();
        }

        /// <summary>
        /// Binds the help buttons. Removing before adding keeps one listener each however often
        /// this runs. With resetState set, the panel also snaps to hidden.
        /// </summary>
        private void SetupHelpInfo(bool resetState = false)
        {
            if (helpButton != null)
            {
                helpButton.onClick.RemoveListener(ToggleHelpInfo);
                helpButton.onClick.AddListener(ToggleHelpInfo);
            }

            if (helpInfoCloseButton != null)
            {
                helpInfoCloseButton.onClick.RemoveListener(HideHelpInfo);
                helpInfoCloseButton.onClick.AddListener(HideHelpInfo);
            }

            if (resetState)
                SetHelpInfoStateInstant(false);
        }

        private void RemoveHelpInfoButtonListeners()
        {
            if (helpButton != null)
                helpButton.onClick.RemoveListener(ToggleHelpInfo);

            if (helpInfoCloseButton != null)
                helpInfoCloseButton.onClick.RemoveListener(HideHelpInfo);
        }

        private void ToggleHelpInfo()
        {
            if (_isHelpInfoVisible)
            {
                HideHelpInfo();
                return;
            }

            ShowHelpInfo();
        }

        /// <summary>
        /// Slides the help panel to x 0 while fading it in. A call while it is already visible only
        /// restores interactivity.
        /// </summary>
        private void ShowHelpInfo()
        {
            // Rebinds the help buttons in case OnStartHide removed them.
            SetupHelpInfo();

            if (helpInfoRoot == null || helpInfoCanvasGroup == null)
                return;

            if (_isHelpInfoVisible)
            {
                helpInfoCanvasGroup.interactable = true;
                helpInfoCanvasGroup.blocksRaycasts = true;
                return;
            }

            // Any running hide tween is stopped first; its OnKill callback still runs.
            KillHelpInfoSequence();
            helpInfoCanvasGroup.interactable = true;
            helpInfoCanvasGroup.blocksRaycasts = true;
            _isHelpInfoVisible = true;

            _helpInfoSequence = DOTween.Sequence()
                .Append(helpInfoRoot.DOAnchorPosX(GetHelpInfoAnchoredX(true), HelpInfoAnimationDuration)
                    .SetEase(Ease.OutCubic))
                .Join(helpInfoCanvasGroup.DOFade(1f, HelpInfoAnimationDuration)
                    .SetEase(Ease.OutQuad))
                .OnComplete(() => _helpInfoSequence = null)
                .OnKill(() => _helpInfoSequence = null);
        }

        private void HideHelpInfo()
        {
            HideHelpInfoInternal();
        }

        /// <summary>
        /// Hides the help panel, then runs onComplete. If the panel references are missing or it is
        /// already hidden, the callback runs at once.
        /// </summary>
        private void HideHelpInfoInternal(bool animate = true, TweenCallback onComplete = null)
        {
            if (helpInfoRoot == null || helpInfoCanvasGroup == null)
            {
                onComplete?.Invoke();
                return;
            }

            if (!_isHelpInfoVisible)
            {
                SetHelpInfoStateInstant(false);
                onComplete?.Invoke();
                return;
            }

            KillHelpInfoSequence();
            // Input is blocked at the start of the hide so clicks during the fade don't reach the
            // panel.
            helpInfoCanvasGroup.interactable = false;
            helpInfoCanvasGroup.blocksRaycasts = false;

            if (!animate)
            {
                SetHelpInfoStateInstant(false);
                onComplete?.Invoke();
                return;
            }

            // Visibility is cleared when the animation starts, so a toggle during the fade shows
            // the panel again.
            _isHelpInfoVisible = false;

            _helpInfoSequence = DOTween.Sequence()
                .Append(helpInfoRoot.DOAnchorPosX(GetHelpInfoAnchoredX(false), HelpInfoAnimationDuration)
                    .SetEase(Ease.InCubic))
                .Join(helpInfoCanvasGroup.DOFade(0f, HelpInfoAnimationDuration)
                    .SetEase(Ease.InQuad))
                .OnComplete(() => _helpInfoSequence = null)
                .OnKill(() =>
                {
                    _helpInfoSequence = null;
                    onComplete?.Invoke();
                });
        }

        /// <summary>
        /// Moves the panel to the final position for the given visibility and sets alpha, input and
        /// the visibility flag, with no animation.
        /// </summary>
        private void SetHelpInfoStateInstant(bool isVisible)
        {
            if (helpInfoRoot == null || helpInfoCanvasGroup == null)
                return;

            helpInfoRoot.anchoredPosition =
                new Vector2(GetHelpInfoAnchoredX(isVisible), helpInfoRoot.anchoredPosition.y);
            helpInfoCanvasGroup.alpha = isVisible ? 1f : 0f;
            helpInfoCanvasGroup.interactable = isVisible;
            helpInfoCanvasGroup.blocksRaycasts = isVisible;
            _isHelpInfoVisible = isVisible;
        }

        /// <summary>
        /// The visible position is x 0. The hidden position is offset by the panel's own width, so
        /// a panel 300 wide hides at x 300.
        /// </summary>
        private float GetHelpInfoAnchoredX(bool isVisible)
        {
            if (helpInfoRoot == null)
                return 0f;

            return isVisible ? 0f : helpInfoRoot.rect.width;
        }

        /// <summary>
        /// Kill(false) stops the tween without jumping to its end values, and the reference is
        /// dropped.
        /// </summary>
        private void KillHelpInfoSequence()
        {
            if (_helpInfoSequence == null)
                return;

            _helpInfoSequence.Kill(false);
            _helpInfoSequence = null;
        }

        /// <summary>
        /// When the help panel is open, it finishes its hide animation before the window closes.
        /// </summary>
        protected override void OnCloseButtonClicked()
        {
            if (_isHelpInfoVisible)
            {
                HideHelpInfoInternal(true, () => Close());
                return;
            }

            Close();
        }
    }
}
