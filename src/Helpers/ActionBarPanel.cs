/*
 * Binds a row of grid cells to the slots of the active page held in ActionBarProgress, and
 * rebuilds each cell's view through the handler that ActionBarEntryHandlerRegistry returns for the
 * slot's entry type. Placing, removing, using and paging all edit the shared progress object, then
 * call RebuildViews and schedule a debounced local save through ActionBarStorage. Game events, the
 * up/down buttons and keyboard or on-screen Ctrl input drive these paths. Awake must run injection
 * before anything reads the injected properties, and OnDestroy writes any pending change
 * synchronously before it unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Client.VContainer;
using Cysharp.Threading.Tasks;
using SaveData;
using SaveData.DataStorage;
using VContainer;
using UnityEngine;
using UnityEngine.UI;

namespace Helpers
{
    /// <summary>
    /// Координирует лаунчеры действий, используя независимые обработчики сущностей.
    /// </summary>
    public sealed class ActionBarPanel : MonoHelper, NorroVel.Tools.IAutoInjectable
    {
#pragma warning disable 0649
        /// <summary>
        /// Each cell holds the view for one slot, and a cell's index is also its slot index on the
        /// active page, so slot lookups rely on the page having at least grid.Count slots.
        /// </summary>
        [SerializeField] List<GridLayoutGroup> grid = new();
        /// <summary>
        /// Maps entry types to view prefabs; TryGetViewPrefab takes the first binding whose type
        /// matches and whose prefab is set.
        /// </summary>
        [SerializeField] List<ActionBarViewBinding> viewBindings = new();
        [SerializeField] Button ctrlButton = default;
        [SerializeField] UIEventRaiser ctrlButtonEvents = default;
        [SerializeField] Button upButton = default;
        [SerializeField] Button downButton = default;
        /// <summary>
        /// Each child stands for one page, and RebuildViews shows only the child whose index equals
        /// activePageIndex.
        /// </summary>
        [SerializeField] RectTransform activePanel = default;
#pragma warning restore 0649

        /// <summary>
        /// Runs parallel to grid and holds the view created for each cell, or null when a cell is
        /// empty or could not build one; TryUseEntry and TryActivateFromInput pass these views to
        /// handlers.
        /// </summary>
        private GameObject[] _views;
        /// <summary>
        /// Cancels the pending delayed save; each Persist call replaces it, so rapid changes end in
        /// one write.
        /// </summary>
        private CancellationTokenSource _saveCancellation;
        /// <summary>
        /// Set by Persist and cleared only after a delayed save finishes, so OnDestroy can tell
        /// whether a write is still owed.
        /// </summary>
        private bool _hasUnsavedChanges;
        /// <summary>
        /// Ctrl mode is on while either this flag or _isKeyboardCtrlPressed is true.
        /// </summary>
        private bool _isCtrlButtonPressed;
        private bool _isKeyboardCtrlPressed;
        
        [Inject]
        public ActionBarProgress ActionBarProgress { get; set; }

        [Inject]
        public ActionBarStorage ActionBarStorage { get; set; }

        [Inject]
        public ActionBarEntryHandlerRegistry HandlerRegistry { get; set; }

        [Inject]
        public KeyboardSkillInputService KeyboardSkillInputService { get; set; }

        public static ActionBarPanel I { get; private set; }
        public IReadOnlyList<GridLayoutGroup> Grid => grid;

        protected override void Awake()
        {
            // Injection must come first, because the Bind call, Refresh and the handlers below
            // read the injected properties.
            NorroVel.Tools.InstantiateManager.Inject(this);
            I = this;
            // Allocated before Refresh, because RebuildViews writes into it by cell index.
            _views = new GameObject[grid.Count];
            KeyboardSkillInputService?.Bind(this);
            SubscribeCtrlButton();
            // Starts with Ctrl mode off, so the hero and the button color begin in a known state.
            ApplyCtrlMode(false);

            if (upButton != null)
            {
                upButton.onClick.AddListener(OnUpButtonClicked);
            }

            if (downButton != null)
            {
                downButton.onClick.AddListener(OnDownButtonClicked);
            }

            E.SkillPlayerLoaded += Refresh;
            E.SkillHotBarChanged += Refresh;
            E.PickUpItem += Refresh;
            E.DropItem += Refresh;
            E.SellItem += Refresh;
            E.QuestComplete += Refresh;
            E.UsedItem += Refresh;

            // Builds the views once at startup; later rebuilds come from the events subscribed
            // above.
            Refresh();
        }

        public bool IsActionBarGrid(GridLayoutGroup targetGrid) => targetGrid != null && grid.Contains(targetGrid);

        /// <summary>
        /// Searches every page, not just the active one, and skips null pages or slots; ids of zero
        /// or less never match and return false.
        /// </summary>
        public bool ContainsEntry(ActionBarEntryType type, int id)
        {
            if (ActionBarProgress?.pages == null || id <= 0)
            {
                return false;
            }

            for (int pageIndex = 0; pageIndex < ActionBarProgress.pages.Count; pageIndex++)
            {
                var slots = ActionBarProgress.pages[pageIndex]?.slots;
                if (slots == null)
                {
                    continue;
                }

                for (int slotIndex = 0; slotIndex < slots.Count; slotIndex++)
                {
                    var slot = slots[slotIndex];
                    if (slot != null && slot.entryType == type && slot.entryId == id)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Активирует слот с указанной сущностью на текущей странице.
        /// </summary>
        public bool TryUseEntry(ActionBarEntryType type, int id)
        {
            if (ActionBarProgress == null)
            {
                return false;
            }

            var slots = ActionBarProgress.pages[ActionBarProgress.activePageIndex].slots;
            for (int i = 0; i < slots.Count; i++)
            {
                if (slots[i].entryType == type && slots[i].entryId == id &&
                    HandlerRegistry.TryGet(type, out var handler))
                {
                    return handler.TryUse(slots[i], _views[i]);
                }
            }

            return false;
        }

        /// <summary>
        /// Активирует слот на текущей странице по индексу грида.
        /// </summary>
        public bool TryActivateFromInput(int slotIndex)
        {
            if (ActionBarProgress == null || slotIndex < 0 || slotIndex >= grid.Count)
            {
                return false;
            }

            var slot = ActionBarProgress.pages[ActionBarProgress.activePageIndex].slots[slotIndex];
            return !slot.IsEmpty && HandlerRegistry.TryGet(slot.entryType, out var handler) &&
                   handler.TryUse(slot, _views[slotIndex]);
        }

        /// <summary>
        /// If the key state has not changed, ctrl mode is refreshed only when the hero's state has
        /// drifted from the combined button and key state, for example after the hero was replaced;
        /// otherwise the new state is stored and applied.
        /// </summary>
        public void SetKeyboardCtrlPressed(bool pressed)
        {
            if (_isKeyboardCtrlPressed == pressed)
            {
                var hero = Game.GameManager.I?.HeroController;
                if (hero != null && hero.IsCtrlModeEnabled != (_isCtrlButtonPressed || pressed))
                {
                    RefreshCtrlMode();
                }

                return;
            }

            _isKeyboardCtrlPressed = pressed;
            RefreshCtrlMode();
        }

        /// <summary>
        /// Очищает конкретную сущность на текущей странице.
        /// </summary>
        public void RemoveEntry(ActionBarEntryType type, int id)
        {
            if (ActionBarProgress == null || id <= 0)
            {
                return;
            }

            var slots = ActionBarProgress.pages[ActionBarProgress.activePageIndex].slots;
            for (int i = 0; i < slots.Count; i++)
            {
                if (slots[i].entryType == type && slots[i].entryId == id)
                {
                    slots[i].Clear();
                    PersistAndRefresh();
                    NotifySkillEntriesChanged(type);
                    return;
                }
            }
        }

        /// <summary>
        /// Calls EnsureStructure before the bounds check, so the page list is sized when the index
        /// is tested; an out-of-range index leaves the current page unchanged.
        /// </summary>
        public void ShowPage(int pageIndex)
        {
            if (ActionBarProgress == null) return;
            ActionBarProgress.EnsureStructure(3, grid.Count);
            if (pageIndex < 0 || pageIndex >= ActionBarProgress.pages.Count)
            {
                return;
            }

            ActionBarProgress.activePageIndex = pageIndex;
            RebuildViews();
        }

        /// <summary>
        /// Назначает сущность из источника в слот текущей страницы.
        /// </summary>
        public bool TryPlace(IActionBarEntrySource source, Transform target)
        {
            if (source == null)
            {
                return false;
            }

            var type = source.EntryType;
            var id = source.EntryId;
            if (id <= 0 ||
                !HandlerRegistry.TryGet(type, out var handler) || !handler.CanPlace(source)) return false;

            ActionBarProgress.EnsureStructure(3, grid.Count);
            int slotIndex = target != null ? grid.FindIndex(cell => cell != null && cell.transform == target) : FindEmptySlot();

            if (slotIndex < 0) return false;

            // Removes the entry from every page before it is written, so a placed entry sits in
            // only one slot, and moving it within the same page empties its old slot; whatever the
            // target slot held before is overwritten.
            ClearDuplicateEntries(type, id);
            var slot = ActionBarProgress.pages[ActionBarProgress.activePageIndex].slots[slotIndex];
            slot.entryType = type;
            slot.entryId = id;

            PersistAndRefresh();
            return true;
        }

        private static void NotifySkillEntriesChanged(ActionBarEntryType type)
        {
            if (type == ActionBarEntryType.Skill)
            {
                Game.GameManager.I?.E?.OnSkillHotBarChanged();
            }
        }

        private int FindEmptySlot()
        {
            var slots = ActionBarProgress.pages[ActionBarProgress.activePageIndex].slots;
            for (int i = 0; i < slots.Count; i++)
            {
                if (slots[i].IsEmpty) return i;
            }

            return -1;
        }

        /// <summary>
        /// Re-applies the stored active page, so the views match the progress data after inventory,
        /// skill or quest events.
        /// </summary>
        private void Refresh()
        {
            if (ActionBarProgress == null) return;

            ActionBarProgress.EnsureStructure(3, grid.Count);
            ShowPage(ActionBarProgress.activePageIndex);
        }

        /// <summary>
        /// Each cell's old children are destroyed and its view reset before the new view is built,
        /// so a cell whose slot has become invalid ends up empty rather than stale.
        /// </summary>
        private void RebuildViews()
        {
            var slots = ActionBarProgress.pages[ActionBarProgress.activePageIndex].slots;
            for (int i = 0; i < grid.Count; i++)
            {
                var content = grid[i]?.transform;
                if (content == null) continue;
                
                _views[i] = null;
                for (var child = content.childCount - 1; child >= 0; child--)
                {
                    Destroy(content.GetChild(child).gameObject);
                }

                var slot = slots[i];
                if (slot.IsEmpty || !HandlerRegistry.TryGet(slot.entryType, out var handler) || !handler.IsValid(slot) ||
                    !TryGetViewPrefab(slot.entryType, out var prefab)) continue;

                // The callback captures the slot object itself, so OnEntryUsed reports the slot
                // that was bound when the view was built.
                handler.TryCreateView(slot, prefab, content, () => OnEntryUsed(slot), out _views[i]);
            }

            if (activePanel == null)
            {
                return;
            }

            for (int i = 0; i < activePanel.childCount; i++)
            {
                var page = activePanel.GetChild(i);
                // A page that has children toggles only its first child and stays active itself; a
                // page with no children is toggled directly.
                if (page.childCount > 0)
                {
                    page.GetChild(0).gameObject.SetActive(i == ActionBarProgress.activePageIndex);
                }
                else
                {
                    page.gameObject.SetActive(i == ActionBarProgress.activePageIndex);
                }
            }
        }

        private void OnEntryUsed(ActionBarSlot slot)
        {
            if (slot == null || !HandlerRegistry.TryGet(slot.entryType, out var handler))
            {
                return;
            }

            // RecordUse reports whether the progress data changed; only then is a save scheduled,
            // with a longer delay than layout edits.
            if (handler.RecordUse(slot, ActionBarProgress))
            {
                Persist(TimeSpan.FromMilliseconds(500));
            }
        }

        private bool TryGetViewPrefab(ActionBarEntryType entryType, out GameObject prefab)
        {
            if (viewBindings == null)
            {
                prefab = null;
                return false;
            }

            for (int i = 0; i < viewBindings.Count; i++)
            {
                var binding = viewBindings[i];
                if (binding != null && binding.EntryType == entryType && binding.Prefab != null)
                {
                    prefab = binding.Prefab;
                    return true;
                }
            }

            prefab = null;
            return false;
        }

        private void ClearDuplicateEntries(ActionBarEntryType type, int id)
        {
            for (int pageIndex = 0; pageIndex < ActionBarProgress.pages.Count; pageIndex++)
            {
                var slots = ActionBarProgress.pages[pageIndex].slots;
                for (int slotIndex = 0; slotIndex < slots.Count; slotIndex++)
                {
                    var slot = slots[slotIndex];
                    if (slot.entryType == type && slot.entryId == id)
                    {
                        slot.Clear();
                    }
                }
            }
        }

        private void SubscribeCtrlButton()
        {
            if (ctrlButtonEvents == null)
            {
                return;
            }

            ctrlButtonEvents.PointerDown += OnCtrlButtonPointerDown;
            ctrlButtonEvents.PointerUp += OnCtrlButtonPointerUp;
        }

        private void OnCtrlButtonPointerDown(object sender, UIEventArgs args)
        {
            _isCtrlButtonPressed = true;
            RefreshCtrlMode();
        }

        private void OnCtrlButtonPointerUp(object sender, UIEventArgs args)
        {
            _isCtrlButtonPressed = false;
            RefreshCtrlMode();
        }

        private void RefreshCtrlMode()
        {
            ApplyCtrlMode(_isCtrlButtonPressed || _isKeyboardCtrlPressed);
        }

        /// <summary>
        /// The pressed color is a warm yellow tint, and white is used when Ctrl mode is off.
        /// </summary>
        private void ApplyCtrlMode(bool enabled)
        {
            Game.GameManager.I?.HeroController?.SetCtrlMode(enabled);

            if (ctrlButton?.targetGraphic != null)
            {
                ctrlButton.targetGraphic.color = enabled ? new Color(1f, 0.88f, 0.5f, 1f) : Color.white;
            }
        }

        private void PersistAndRefresh()
        {
            // The revision counter rises on every layout edit, but a use recorded in OnEntryUsed
            // does not raise it.
            ActionBarProgress.revision++;
            Persist(TimeSpan.FromMilliseconds(250));
            RebuildViews();
        }

        private void Persist(TimeSpan delay)
        {
            _hasUnsavedChanges = true;
            ActionBarStorage?.MarkLocalLayoutChanged();
            _saveCancellation?.Cancel();
            _saveCancellation?.Dispose();
            // Linked to destroyCancellationToken, so destroying the component also cancels a
            // pending save; OnDestroy then saves directly if needed.
            _saveCancellation = CancellationTokenSource.CreateLinkedTokenSource(destroyCancellationToken);
            PersistAfterDelayAsync(delay, _saveCancellation.Token).Forget();
        }

        private async UniTaskVoid PersistAfterDelayAsync(TimeSpan delay, CancellationToken cancellationToken)
        {
            try
            {
                // Cancellation lands in the empty catch below, which leaves _hasUnsavedChanges set
                // for the next Persist call or OnDestroy.
                await UniTask.Delay(delay, cancellationToken: cancellationToken);
                ActionBarStorage?.SaveLocal();
                _hasUnsavedChanges = false;
            }
            catch (OperationCanceledException)
            {
            }
        }

        private void OnUpButtonClicked()
        {
            SwitchRelativePage(1);
        }

        private void OnDownButtonClicked()
        {
            SwitchRelativePage(-1);
        }

        private void SwitchRelativePage(int direction)
        {
            if (ActionBarProgress == null || ActionBarProgress.pages.Count <= 1)
            {
                return;
            }

            // Adding the page count keeps the sum non-negative before the modulo, so paging wraps
            // both ways; with 3 pages, down from page 0 gives (0 - 1 + 3) % 3 = 2.
            int pageIndex = (ActionBarProgress.activePageIndex + direction + ActionBarProgress.pages.Count) %
                            ActionBarProgress.pages.Count;
            ShowPage(pageIndex);
            Persist(TimeSpan.FromMilliseconds(500));
        }

        private void OnDestroy()
        {
            // Saves at once, because cancelling the token below drops any delayed save that has
            // not run yet.
            if (_hasUnsavedChanges)
            {
                ActionBarStorage?.SaveLocal();
            }

            _saveCancellation?.Cancel();
            _saveCancellation?.Dispose();
            _saveCancellation = null;

            E.SkillPlayerLoaded -= Refresh;
            E.SkillHotBarChanged -= Refresh;
            E.PickUpItem -= Refresh;
            E.DropItem -= Refresh;
            E.SellItem -= Refresh;
            E.QuestComplete -= Refresh;
            E.UsedItem -= Refresh;

            if (ctrlButtonEvents != null)
            {
                ctrlButtonEvents.PointerDown -= OnCtrlButtonPointerDown;
                ctrlButtonEvents.PointerUp -= OnCtrlButtonPointerUp;
            }

            KeyboardSkillInputService?.Unbind(this);
            // Both flags are reset and Ctrl mode is turned off, so the hero does not stay in Ctrl
            // mode after the panel is gone.
            _isCtrlButtonPressed = false;
            _isKeyboardCtrlPressed = false;
            ApplyCtrlMode(false);

            if (upButton != null)
            {
                upButton.onClick.RemoveListener(OnUpButtonClicked);
            }

            if (downButton != null)
            {
                downButton.onClick.RemoveListener(OnDownButtonClicked);
            }

            // Clears the static instance only if it still points here, so a newer panel that has
            // already set it keeps its reference.
            if (I == this)
            {
                I = null;
            }
        }
    }
}
