/*
 * Shows the player's active quests as a scrollable list of ItemQuestView rows, with two side
 * panels that slide in and out. A quest-context panel opens when a row is clicked, shows the
 * current condition's description and can start cancelling the quest; a help panel is toggled by a
 * button. RebuildView is the central refresh: it destroys every row, re-creates the rows from
 * QuestProgressService.GetAllActive and QuestCatalog, and re-fills the context panel if it is
 * open. It runs on show and on each subscribed event. Each panel keeps a target-state flag and a
 * DOTween sequence that is killed before any new animation, and closing the popup waits for any
 * open panel to finish sliding out.
 */
using System;
using System.Collections.Generic;
using Assets.Script.UI.Popups;
using DG.Tweening;
using NorroVel.Localizations;
using Game.Quest;
using PurrNet;
using SaveData.DataStorage;
using Server;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

namespace UI.Popups
{
    /// <summary>
    /// Close, OnCloseButtonClicked, _windowsManager and E are not declared in this class, so they
    /// come from the base window; the override below makes both panels slide out before the window
    /// closes.
    /// </summary>
    public class PopupQuestsInfo : Windows.BaseWindowAnimatedAlphaMoved
    {
        [Header("Popup Quests Info")]
        [SerializeField] private RectTransform _content;
        [SerializeField] private ScrollRect _scrollRect;
        /// <summary>
        /// Shown only when no rows were spawned, see UpdateEmptyListInfo.
        /// </summary>
        [SerializeField] private GameObject _emptyListInfo;
        [SerializeField] private ItemQuestView _itemQuestPrefab;

        [Header("Quest Context")]
        [SerializeField] private RectTransform _questContextRoot;
        [SerializeField] private CanvasGroup _questContextCanvasGroup;
        [SerializeField] private TMP_Text _questContextTitleText;
        [SerializeField] private TMP_Text _questContextDescriptionText;
        [SerializeField] private ScrollRect _questContextScrollRect;
        [SerializeField] private Button _popupCloseButton;
        [SerializeField] private Button _popupOkButton;
        [SerializeField] private Button _questContextCancelButton;
        [SerializeField] private Button _questContextCloseButton;

        [Header("Help Info")]
        [SerializeField] private Button _helpButton;
        /// <summary>
        /// Slides along X the opposite way from the context panel: its hidden position is plus its
        /// own width.
        /// </summary>
        [SerializeField] private RectTransform _helpInfoRoot;
        [SerializeField] private CanvasGroup _helpInfoCanvasGroup;
        [SerializeField] private Button _helpInfoCloseButton;

        [Inject] public QuestCatalog QuestCatalog { get; set; }
        [Inject] public QuestProgressService QuestProgressService { get; set; }
        [Inject] public ServerQuestService ServerQuestService { get; set; }

        /// <summary>
        /// Row GameObjects created by CreateQuestItem; ClearItems destroys all of them at the start
        /// of every rebuild.
        /// </summary>
        private readonly List<GameObject> _spawnedItems = new();
        /// <summary>
        /// Created on the first show; until then GetQuestDescription and GetQuestContextDescription
        /// return empty and ParseQuestText returns its input unchanged.
        /// </summary>
        private QuestTextParser _questTextParser;
        /// <summary>
        /// Running slide/fade tween for the context panel, or null; its own OnKill and OnComplete
        /// reset it to null.
        /// </summary>
        private Sequence _questContextSequence;
        private Sequence _helpInfoSequence;
        /// <summary>
        /// Quest shown in the context panel; -1 means none, and cancelling and refreshing the panel
        /// both require a non-negative id.
        /// </summary>
        private int _selectedQuestId = -1;
        /// <summary>
        /// Set true when a show animation starts and false when a hide animation starts, so it
        /// holds the target state rather than what is on screen.
        /// </summary>
        private bool _isQuestContextVisible;
        private bool _isHelpInfoVisible;
        private const float QuestContextAnimationDuration = 0.25f;
        private const float HelpInfoAnimationDuration = 0.25f;

        /// <summary>
        /// Prepares the content layout and snaps both panels hidden. The Remove-then-Add pattern in
        /// the setup methods keeps the second setup call from OnStartShow from attaching handlers
        /// twice.
        /// </summary>
        private void Awake()
        {
            SetupContent();
            SetupQuestContext(true);
            SetupHelpInfo(true);
        }

        public override void OnStartShow()
        {
            base.OnStartShow();

            // Built once and reused on later shows; the parser gets GetQuestConditionValue as its
            // value source and the same hex value that the cancel prompt uses in its color tag.
            if (_questTextParser == null)
                _questTextParser = new QuestTextParser(GetQuestConditionValue, null, "FFD392");

            // Setup runs again because OnStartHide removed the context and help listeners;
            // resetState snaps both panels hidden.
            SetupQuestContext(true);
            SetupHelpInfo(true);
            // Subscribing before RebuildView means updates that arrive after the first build are
            // not missed.
            SubscribeEvents();
            RebuildView();
        }

        public override void OnStartHide()
        {
            // Only the context close and cancel listeners are removed here; the popup close and OK
            // listeners stay, and SetupQuestContext adds all of them again on the next show.
            RemoveQuestContextButtonListener();
            RemoveHelpInfoButtonListeners();
            KillQuestContextSequence();
            KillHelpInfoSequence();
            // Snaps both panels hidden without animation so the next show starts clean;
            // _selectedQuestId is left unchanged.
            SetQuestContextStateInstant(false);
            SetHelpInfoStateInstant(false);
            UnsubscribeEvents();
            base.OnStartHide();
        }

        private void OnDestroy()
        {
            RemoveQuestContextButtonListener();
            RemoveHelpInfoButtonListeners();
            KillQuestContextSequence();
            KillHelpInfoSequence();
            UnsubscribeEvents();
            // Rows are destroyed only here and in RebuildView; hiding the popup keeps them.
            ClearItems();
        }

        private void SetupContent()
        {
            if (_content == null)
                return;

            // Top-stretch anchors with a top pivot let the ContentSizeFitter grow the list
            // downward from the top, which fits RefreshLayout scrolling to
            // verticalNormalizedPosition 1.
            _content.anchorMin = new Vector2(0f, 1f);
            _content.anchorMax = new Vector2(1f, 1f);
            _content.pivot = new Vector2(0.5f, 1f);
            _content.anchoredPosition = Vector2.zero;

            // Adds a fitter if the object lacks one; only the vertical size is driven, by the
            // preferred size of the children.
            var fitter = _content.GetComponent<ContentSizeFitter>();
            if (fitter == null)
                fitter = _content.gameObject.AddComponent<ContentSizeFitter>();

            fitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        }

        private void SetupQuestContext(bool resetState = false)
        {
            // All five context references must be assigned, or no listeners are wired at all,
            // including those of the popup close and OK buttons.
            if (!_questContextRoot || !_questContextCanvasGroup || !_questContextTitleText ||
                !_questContextDescriptionText || !_questContextScrollRect)
                return;

            if (_questContextCloseButton)
            {
                // Removing before adding keeps repeated setup calls from stacking handlers;
                // UnityEvent would otherwise call the handler once for each AddListener.
                _questContextCloseButton.onClick.RemoveListener(HideQuestContext);
                _questContextCloseButton.onClick.AddListener(HideQuestContext);
            }

            if (_questContextCancelButton)
            {
                _questContextCancelButton.onClick.RemoveListener(OnQuestContextCancelButtonClicked);
                _questContextCancelButton.onClick.AddListener(OnQuestContextCancelButtonClicked);
            }

            if (_popupCloseButton)
            {
                _popupCloseButton.onClick.RemoveListener(OnCloseButtonClicked);
                _popupCloseButton.onClick.AddListener(OnCloseButtonClicked);
            }

            if (_popupOkButton)
            {
                // OK and close share one handler, so both make open panels slide out before the
                // popup closes.
                _popupOkButton.onClick.RemoveListener(OnCloseButtonClicked);
                _popupOkButton.onClick.AddListener(OnCloseButtonClicked);
            }

            if (resetState)
                SetQuestContextStateInstant(false);
        }

        private void RemoveQuestContextButtonListener()
        {
            if (_questContextCloseButton)
                _questContextCloseButton.onClick.RemoveListener(HideQuestContext);

            if (_questContextCancelButton)
                _questContextCancelButton.onClick.RemoveListener(OnQuestContextCancelButtonClicked);
        }

        /// <summary>
        /// Jumps to the end state of a show or hide without tweening and also sets the visibility
        /// flag; it does not stop a running sequence by itself.
        /// </summary>
        private void SetQuestContextStateInstant(bool isVisible)
        {
            if (_questContextRoot == null || _questContextCanvasGroup == null)
                return;

            _questContextRoot.anchoredPosition = new Vector2(GetQuestContextAnchoredX(isVisible), _questContextRoot.anchoredPosition.y);
            _questContextCanvasGroup.alpha = isVisible ? 1f : 0f;
            _questContextCanvasGroup.interactable = isVisible;
            _questContextCanvasGroup.blocksRaycasts = isVisible;
            _isQuestContextVisible = isVisible;
        }

        private float GetQuestContextAnchoredX(bool isVisible)
        {
            if (_questContextRoot == null)
                return 0f;

            // Example: a panel 400 wide is hidden at x = -400 and shown at x = 0.
            return isVisible ? 0f : -_questContextRoot.rect.width;
        }

        private void ShowQuestContext(string title, string description)
        {
            // Wires the listeners again without resetting state; Remove-then-Add keeps this from
            // adding duplicates.
            SetupQuestContext();

            if (_questContextRoot == null || _questContextCanvasGroup == null)
                return;

            if (_questContextTitleText != null)
                _questContextTitleText.text = title ?? string.Empty;

            if (_questContextDescriptionText != null)
                _questContextDescriptionText.text = description ?? string.Empty;

            // Forces a layout pass so the size of the new text is known before the description
            // scroll is reset to the top.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_questContextRoot);

            if (_questContextScrollRect != null)
                _questContextScrollRect.verticalNormalizedPosition = 1f;

            // If the panel is already shown or sliding in, only the text is swapped and input
            // enabled, with no second animation. During a hide the flag is already false, so that
            // hide is killed below and the panel slides back in from where it stopped.
            if (_isQuestContextVisible)
            {
                _questContextCanvasGroup.interactable = true;
                _questContextCanvasGroup.blocksRaycasts = true;
                return;
            }

            KillQuestContextSequence();
            _questContextCanvasGroup.interactable = true;
            _questContextCanvasGroup.blocksRaycasts = true;
            _isQuestContextVisible = true;

            // Slide and fade run together for 0.25 s, starting from the panel's current position
            // and alpha.
            _questContextSequence = DOTween.Sequence()
                .Append(_questContextRoot
                    .DOAnchorPosX(GetQuestContextAnchoredX(true), QuestContextAnimationDuration)
                    .SetEase(Ease.OutCubic))
                .Join(_questContextCanvasGroup
                    .DOFade(1f, QuestContextAnimationDuration)
                    .SetEase(Ease.OutQuad))
                .OnKill(() => _questContextSequence = null)
                .OnComplete(() => _questContextSequence = null);
        }

        private void HideQuestContext()
        {
            HideQuestContextInternal(true);
        }

        private void OnQuestContextCancelButtonClicked()
        {
            // Needs a selected quest, the progress service and a window manager to open the
            // confirmation; without them the click does nothing.
            if (_selectedQuestId < 0 || QuestProgressService == null || _windowsManager == null)
                return;

            // The title on screen is already parsed; it is wrapped in a color tag and fills
            // placeholder {0} of the localized warning text.
            string questTitle = _questContextTitleText != null ? _questContextTitleText.text : string.Empty;
            string description = string.Format(
                LocalizationManager.TranslateKey("cancel_quest_info_descr"),
                $"<color=#FFD392>{questTitle}</color>");
            // Only asks for confirmation; the quest is removed in ConfirmCancelSelectedQuest,
            // which the popup gets as its callback.
            _windowsManager.OpenCustom<PopupMessage>(false, popup => popup.InitPopup(
                PopupMessage.TypeMessage.Warning,
                description,
                LocalizationManager.TranslateKey("cancel_quest_info_title"),
                ConfirmCancelSelectedQuest));
        }

        private void ConfirmCancelSelectedQuest()
        {
            if (_selectedQuestId < 0 || QuestProgressService == null)
                return;

            // A connected client cancels through ServerQuestService, and a false result returns
            // early, leaving the panel and the list unchanged. Otherwise the progress is removed
            // locally and OnChangeQuestStatus is called on E.
            if (NetworkManager.main != null && NetworkManager.main.isClient)
            {
                if (ServerQuestService == null || !ServerQuestService.CancelQuest(_selectedQuestId))
                {
                    return;
                }
            }
            else
            {
                QuestProgressService.Remove(_selectedQuestId);
                E?.OnChangeQuestStatus();
            }

            // Snapping the panel hidden first clears the visible flag, so the following
            // RebuildView does not try to refresh the panel for the quest just cancelled.
            HideQuestContextInternal(false);
            RebuildView();
        }

        /// <summary>
        /// onComplete runs at once on the paths that do not animate, or from OnComplete when the
        /// slide-out finishes; a sequence killed before finishing does not call it.
        /// </summary>
        private void HideQuestContextInternal(bool animate, TweenCallback onComplete = null)
        {
            if (_questContextRoot == null || _questContextCanvasGroup == null)
            {
                onComplete?.Invoke();
                return;
            }

            // With the flag already false, the panel is snapped to the hidden state and the
            // callback runs at once.
            if (!_isQuestContextVisible)
            {
                SetQuestContextStateInstant(false);
                onComplete?.Invoke();
                return;
            }

            KillQuestContextSequence();
            // Input is turned off before the tween starts, so the panel cannot be clicked while it
            // slides out.
            _questContextCanvasGroup.interactable = false;
            _questContextCanvasGroup.blocksRaycasts = false;

            if (!animate)
            {
                SetQuestContextStateInstant(false);
                onComplete?.Invoke();
                return;
            }

            // The flag is cleared when the animation starts, so a ShowQuestContext call during the
            // slide-out kills this tween and shows the panel again.
            _isQuestContextVisible = false;
            _questContextSequence = DOTween.Sequence()
                .Append(_questContextRoot
                    .DOAnchorPosX(GetQuestContextAnchoredX(false), QuestContextAnimationDuration)
                    .SetEase(Ease.InCubic))
                .Join(_questContextCanvasGroup
                    .DOFade(0f, QuestContextAnimationDuration)
                    .SetEase(Ease.InQuad))
                .OnKill(() => _questContextSequence = null)
                .OnComplete(() =>
                {
                    _questContextSequence = null;
                    onComplete?.Invoke();
                });
        }

        private void KillQuestContextSequence()
        {
            if (_questContextSequence == null)
                return;

            // Kill fires the OnKill callback, which already sets the field to null; the explicit
            // null keeps the field cleared in any case.
            _questContextSequence.Kill();
            _questContextSequence = null;
        }

        private void SetupHelpInfo(bool resetState = false)
        {
            if (_helpButton != null)
            {
                _helpButton.onClick.RemoveListener(ToggleHelpInfo);
                _helpButton.onClick.AddListener(ToggleHelpInfo);
            }

            if (_helpInfoCloseButton != null)
            {
                _helpInfoCloseButton.onClick.RemoveListener(HideHelpInfo);
                _helpInfoCloseButton.onClick.AddListener(HideHelpInfo);
            }

            if (resetState)
                SetHelpInfoStateInstant(false);
        }

        private void RemoveHelpInfoButtonListeners()
        {
            if (_helpButton != null)
                _helpButton.onClick.RemoveListener(ToggleHelpInfo);

            if (_helpInfoCloseButton != null)
                _helpInfoCloseButton.onClick.RemoveListener(HideHelpInfo);
        }

        /// <summary>
        /// Works from the target-state flag, so a press during the slide-in hides the panel and a
        /// press during the slide-out shows it again.
        /// </summary>
        private void ToggleHelpInfo()
        {
            if (_isHelpInfoVisible)
                HideHelpInfo();
            else
                ShowHelpInfo();
        }

        private void ShowHelpInfo()
        {
            SetupHelpInfo();

            if (_helpInfoRoot == null || _helpInfoCanvasGroup == null)
                return;

            if (_isHelpInfoVisible)
            {
                _helpInfoCanvasGroup.interactable = true;
                _helpInfoCanvasGroup.blocksRaycasts = true;
                return;
            }

            KillHelpInfoSequence();
            _helpInfoCanvasGroup.interactable = true;
            _helpInfoCanvasGroup.blocksRaycasts = true;
            _isHelpInfoVisible = true;

            _helpInfoSequence = DOTween.Sequence()
                .Append(_helpInfoRoot
                    .DOAnchorPosX(GetHelpInfoAnchoredX(true), HelpInfoAnimationDuration)
                    .SetEase(Ease.OutCubic))
                .Join(_helpInfoCanvasGroup
                    .DOFade(1f, HelpInfoAnimationDuration)
                    .SetEase(Ease.OutQuad))
                .OnKill(() => _helpInfoSequence = null)
                .OnComplete(() => _helpInfoSequence = null);
        }

        private void HideHelpInfo()
        {
            HideHelpInfoInternal(true);
        }

        private void HideHelpInfoInternal(bool animate, TweenCallback onComplete = null)
        {
            if (_helpInfoRoot == null || _helpInfoCanvasGroup == null)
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
            _helpInfoCanvasGroup.interactable = false;
            _helpInfoCanvasGroup.blocksRaycasts = false;

            if (!animate)
            {
                SetHelpInfoStateInstant(false);
                onComplete?.Invoke();
                return;
            }

            _isHelpInfoVisible = false;
            _helpInfoSequence = DOTween.Sequence()
                .Append(_helpInfoRoot
                    .DOAnchorPosX(GetHelpInfoAnchoredX(false), HelpInfoAnimationDuration)
                    .SetEase(Ease.InCubic))
                .Join(_helpInfoCanvasGroup
                    .DOFade(0f, HelpInfoAnimationDuration)
                    .SetEase(Ease.InQuad))
                .OnKill(() => _helpInfoSequence = null)
                .OnComplete(() =>
                {
                    _helpInfoSequence = null;
                    onComplete?.Invoke();
                });
        }

        private void SetHelpInfoStateInstant(bool isVisible)
        {
            if (_helpInfoRoot == null || _helpInfoCanvasGroup == null)
                return;

            _helpInfoRoot.anchoredPosition = new Vector2(GetHelpInfoAnchoredX(isVisible), _helpInfoRoot.anchoredPosition.y);
            _helpInfoCanvasGroup.alpha = isVisible ? 1f : 0f;
            _helpInfoCanvasGroup.interactable = isVisible;
            _helpInfoCanvasGroup.blocksRaycasts = isVisible;
            _isHelpInfoVisible = isVisible;
        }

        private float GetHelpInfoAnchoredX(bool isVisible)
        {
            if (_helpInfoRoot == null)
                return 0f;

            // Example: a help panel 300 wide is hidden at x = 300, the opposite side from the
            // context panel, and shown at x = 0.
            return isVisible ? 0f : _helpInfoRoot.rect.width;
        }

        private void KillHelpInfoSequence()
        {
            if (_helpInfoSequence == null)
                return;

            _helpInfoSequence.Kill();
            _helpInfoSequence = null;
        }

        protected override void OnCloseButtonClicked()
        {
            HideOpenedPanelsAndClose();
        }

        /// <summary>
        /// Slides out each open panel and calls Close only after all of them finish; with no panel
        /// open, Close runs at once.
        /// </summary>
        private void HideOpenedPanelsAndClose()
        {
            bool hasHelpInfoPanel = _isHelpInfoVisible && _helpInfoRoot != null && _helpInfoCanvasGroup != null;
            bool hasQuestContextPanel = _isQuestContextVisible && _questContextRoot != null && _questContextCanvasGroup != null;

            if (!hasHelpInfoPanel && !hasQuestContextPanel)
            {
                SetHelpInfoStateInstant(false);
                SetQuestContextStateInstant(false);
                Close();
                return;
            }

            // Number of hides to wait for, 1 or 2.
            int pendingPanels = 0;
            if (hasHelpInfoPanel)
                pendingPanels++;

            if (hasQuestContextPanel)
                pendingPanels++;

            // The local function shares pendingPanels with this method, so both callbacks count
            // down the same variable. Example: with both panels open it starts at 2, the first
            // finished hide leaves 1, and the second reaches 0 and calls Close.
            void HandlePanelHidden()
            {
                pendingPanels--;
                if (pendingPanels <= 0)
                    Close();
            }

            if (hasHelpInfoPanel)
                HideHelpInfoInternal(true, HandlePanelHidden);
            else
                SetHelpInfoStateInstant(false);

            if (hasQuestContextPanel)
                HideQuestContextInternal(true, HandlePanelHidden);
            else
                SetQuestContextStateInstant(false);
        }

        private void SubscribeEvents()
        {
            if (E == null)
                return;

            // Unsubscribing first means a repeated show never adds a second handler to the same
            // event.
            UnsubscribeEvents();
            E.LoadDataComplete += RebuildView;
            E.QuestPlayerLoaded += RebuildView;
            E.ChangeQuestStatus += RebuildView;
            E.DropItem += RebuildView;
            E.PickUpItem += RebuildView;
            // KillEnemy passes an EnemyStatus, so it goes through OnKillEnemy, which drops the
            // argument and rebuilds.
            E.KillEnemy += OnKillEnemy;
        }

        private void UnsubscribeEvents()
        {
            if (E == null)
                return;

            E.LoadDataComplete -= RebuildView;
            E.QuestPlayerLoaded -= RebuildView;
            E.ChangeQuestStatus -= RebuildView;
            E.DropItem -= RebuildView;
            E.PickUpItem -= RebuildView;
            E.KillEnemy -= OnKillEnemy;
        }

        private void OnKillEnemy(EnemyStatus _)
        {
            RebuildView();
        }

        /// <summary>
        /// Full rebuild with no incremental update: every row is destroyed and created again from
        /// the current progress, and an open context panel is filled again.
        /// </summary>
        private void RebuildView()
        {
            // Decided before anything changes: only a panel that was visible with a selected quest
            // is filled again after the rows are rebuilt.
            bool shouldRefreshSelectedQuest = _isQuestContextVisible && _selectedQuestId >= 0;
            ClearItems();

            // With content or services missing, the selection is cleared and the empty notice
            // shown, without a layout pass.
            if (_content == null || QuestCatalog == null || QuestProgressService == null)
            {
                ResetQuestContextSelection();
                UpdateEmptyListInfo();
                return;
            }

            IReadOnlyList<QuestProgressData> activeQuests = QuestProgressService.GetAllActive();
            if (activeQuests == null || activeQuests.Count == 0)
            {
                ResetQuestContextSelection();
                UpdateEmptyListInfo();
                RefreshLayout();
                return;
            }

            // Entries with null data, or with an id the catalog does not know, are skipped, so the
            // list can be shorter than the active set.
            foreach (QuestProgressData progressData in activeQuests)
            {
                if (progressData == null)
                    continue;

                QuestSetting questSetting = QuestCatalog.GetById(progressData.QuestId);
                if (questSetting == null)
                    continue;

                CreateQuestItem(questSetting, progressData);
            }

            // TryRefreshSelectedQuestContext goes through ShowQuestContext, which for a visible
            // panel only swaps the text. If the quest is no longer active or known, the panel is
            // snapped closed and the selection dropped.
            if (shouldRefreshSelectedQuest && !TryRefreshSelectedQuestContext())
            {
                ResetQuestContextSelection();
            }

            UpdateEmptyListInfo();
            RefreshLayout();
        }

        private void UpdateEmptyListInfo()
        {
            if (_emptyListInfo == null)
                return;

            // Based on the rows actually spawned, so skipped entries or a missing prefab also show
            // the empty notice.
            _emptyListInfo.SetActive(_spawnedItems.Count == 0);
        }

        private bool TryRefreshSelectedQuestContext()
        {
            if (_selectedQuestId < 0 || !_isQuestContextVisible || QuestCatalog == null || QuestProgressService == null)
                return false;

            QuestProgressData progressData = QuestProgressService.Get(_selectedQuestId);
            if (progressData == null)
                return false;

            QuestSetting questSetting = QuestCatalog.GetById(_selectedQuestId);
            if (questSetting == null)
                return false;

            // The panel title is parsed here, while CreateQuestItem passes the row its plain
            // translated name.
            string title = ParseQuestText(LocalizationManager.TranslateKey(questSetting.QuestName));
            string description = GetQuestContextDescription(questSetting, progressData);
            ShowQuestContext(title, description);
            return true;
        }

        private void ResetQuestContextSelection()
        {
            KillQuestContextSequence();
            _selectedQuestId = -1;
            SetQuestContextStateInstant(false);
        }

        private void RefreshLayout()
        {
            if (_content == null)
                return;

            // Rebuilding the layout and updating the canvases lets the ContentSizeFitter size the
            // content before the scroll is reset to the top, where 1 is the top.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_content);
            Canvas.ForceUpdateCanvases();

            if (_scrollRect != null)
                _scrollRect.verticalNormalizedPosition = 1f;
        }

        private void ClearItems()
        {
            // The null check skips rows whose objects were already destroyed elsewhere.
            foreach (GameObject spawnedItem in _spawnedItems)
            {
                if (spawnedItem != null)
                    Destroy(spawnedItem);
            }

            _spawnedItems.Clear();
        }

        private void CreateQuestItem(QuestSetting questSetting, QuestProgressData progressData)
        {
            if (_itemQuestPrefab == null)
                return;

            string progressText = BuildProgressText(questSetting, progressData, out float progressValue, out bool showProgressBar);
            string description = GetQuestDescription(questSetting, progressData);
            string title = LocalizationManager.TranslateKey(questSetting.QuestName);

            // Instantiated under _content so the layout places it; the object name carries the
            // quest id, for example Quest_12.
            ItemQuestView itemQuestView = Instantiate(_itemQuestPrefab, _content);
            itemQuestView.name = $"Quest_{questSetting.QuestId}";
            itemQuestView.SetData(title, description, progressText, progressValue, showProgressBar, GetQuestTexture(questSetting, progressData));
            // The handler keeps the progress data from this rebuild, so a click shows data as of
            // the last rebuild.
            itemQuestView.Clicked += _ => OnQuestItemClicked(questSetting, progressData);
            _spawnedItems.Add(itemQuestView.gameObject);
        }

        private void OnQuestItemClicked(QuestSetting questSetting, QuestProgressData progressData)
        {
            if (questSetting == null)
                return;

            _selectedQuestId = questSetting.QuestId;

            string title = ParseQuestText(LocalizationManager.TranslateKey(questSetting.QuestName));
            string description = GetQuestContextDescription(questSetting, progressData);
            ShowQuestContext(title, description);
        }

        /// <summary>
        /// Returns the label and fills the bar fraction and visibility. A rewarded quest shows a
        /// full bar with the localized complete text; a hunting or collect condition with a target
        /// above 1 shows a counter; any other case shows the share of conditions reached. With no
        /// data or no current condition the bar stays hidden.
        /// </summary>
        private string BuildProgressText(QuestSetting questSetting, QuestProgressData progressData, out float progressValue, out bool showProgressBar)
        {
            progressValue = 0f;
            showProgressBar = false;

            if (progressData == null)
                return string.Empty;

            if (progressData.IsRewarded)
            {
                progressValue = 1f;
                showProgressBar = true;
                return LocalizationManager.TranslateKey(LockitKey.complete);
            }

            QuestCondition currentCondition = QuestCatalog.GetCurrentCondition(progressData);
            if (currentCondition == null)
                return string.Empty;

            showProgressBar = true;

            // A target of 1 or less falls through to the percent text, so a single kill shows
            // condition progress instead of 0/1.
            if (currentCondition.conditionType == ConditionType.Hunting && currentCondition.EnemyCount > 1)
                return FormatCounter(progressData.CurrentEnemyCount, currentCondition.EnemyCount, out progressValue);

            if (currentCondition.conditionType == ConditionType.Collect && currentCondition.ItemCount > 1)
                return FormatCounter(progressData.CurrentItemCount, currentCondition.ItemCount, out progressValue);

            // Example: the third of four conditions, CurrentCondition 2, gives 3 / 4 = 75%.
            return FormatPercentProgress(questSetting, progressData, out progressValue);
        }

        /// <summary>
        /// Row text: the first condition's start description when there is no progress, the reward
        /// text once the quest is rewarded, and otherwise the current condition's short title; an
        /// index outside the condition list or a blank short title yields empty.
        /// </summary>
        private string GetQuestDescription(QuestSetting questSetting, QuestProgressData progressData)
        {
            if (questSetting?.Condition == null || questSetting.Condition.Count == 0 || _questTextParser == null)
                return string.Empty;

            if (progressData == null)
            {
                string startText = LocalizationManager.TranslateKey(questSetting.Condition[0].QuestStartDescription);
                return _questTextParser.Parse(startText);
            }

            if (progressData.IsRewarded)
            {
                string rewardText = LocalizationManager.TranslateKey(questSetting.QuestRewardDescription);
                return _questTextParser.Parse(rewardText);
            }

            if (progressData.CurrentCondition < 0 || progressData.CurrentCondition >= questSetting.Condition.Count)
                return string.Empty;

            string shortTitle = questSetting.Condition[progressData.CurrentCondition].QuestShortTitle;
            return string.IsNullOrWhiteSpace(shortTitle)
                ? string.Empty
                : _questTextParser.Parse(LocalizationManager.TranslateKey(shortTitle));
        }

        /// <summary>
        /// Unlike the row text, the panel uses the current condition's full start description and
        /// has no rewarded branch.
        /// </summary>
        private string GetQuestContextDescription(QuestSetting questSetting, QuestProgressData progressData)
        {
            if (questSetting?.Condition == null || questSetting.Condition.Count == 0 || _questTextParser == null)
                return string.Empty;

            if (progressData == null)
            {
                string startText = LocalizationManager.TranslateKey(questSetting.Condition[0].QuestStartDescription);
                return _questTextParser.Parse(startText);
            }

            if (progressData.CurrentCondition < 0 || progressData.CurrentCondition >= questSetting.Condition.Count)
                return string.Empty;

            QuestCondition currentCondition = questSetting.Condition[progressData.CurrentCondition];
            string text = LocalizationManager.TranslateKey(currentCondition.QuestStartDescription);
            return _questTextParser.Parse(text);
        }

        private string ParseQuestText(string text)
        {
            return _questTextParser == null || string.IsNullOrEmpty(text)
                ? text ?? string.Empty
                : _questTextParser.Parse(text);
        }

        /// <summary>
        /// Value source for the parser: the target count of the given quest's current condition, or
        /// 0 when the quest or condition is unknown or the condition is neither Hunting nor
        /// Collect.
        /// </summary>
        private int GetQuestConditionValue(int questId)
        {
            if (QuestProgressService == null || QuestCatalog == null)
                return 0;

            QuestProgressData progressData = QuestProgressService.Get(questId);
            if (progressData == null)
                return 0;

            QuestCondition currentCondition = QuestCatalog.GetCurrentCondition(progressData);
            if (currentCondition == null)
                return 0;

            return currentCondition.conditionType switch
            {
                ConditionType.Hunting => currentCondition.EnemyCount,
                ConditionType.Collect => currentCondition.ItemCount,
                _ => 0
            };
        }

        /// <summary>
        /// Example: current 7 with max 5 gives 5/5 and 1.0; a max of 0 is treated as 1, so current
        /// 0 gives 0/1 and 0.
        /// </summary>
        private static string FormatCounter(int currentValue, int maxValue, out float progressValue)
        {
            int safeMaxValue = Mathf.Max(maxValue, 1);
            int clampedValue = Mathf.Clamp(currentValue, 0, safeMaxValue);
            progressValue = Mathf.Clamp01((float) clampedValue / safeMaxValue);
            return $"{clampedValue}/{safeMaxValue}";
        }

        private static string FormatPercentProgress(QuestSetting questSetting, QuestProgressData progressData, out float progressValue)
        {
            int totalConditions = questSetting?.Condition?.Count ?? 0;
            if (totalConditions <= 0)
            {
                progressValue = 0f;
                return "0%";
            }

            // CurrentCondition is zero-based, so adding 1 counts the current condition as reached;
            // the first of two conditions already shows 50%. BuildProgressText calls this only
            // with non-null progress data.
            float completedConditions = progressData.CurrentCondition + 1f;
            progressValue = Mathf.Clamp01(completedConditions / totalConditions);
            return $"{Mathf.Clamp(Mathf.RoundToInt(progressValue * 100f), 0, 100)}%";
        }

        /// <summary>
        /// progressData is not used; the icon comes only from the quest setting.
        /// </summary>
        private Texture2D GetQuestTexture(QuestSetting questSetting, QuestProgressData progressData)
        {
            if (questSetting == null)
                return null;

            return questSetting.QuestIconTexture;
        }
    }
}
