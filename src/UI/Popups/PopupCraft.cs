/*
 * Runs a crafting popup that lists craftable items in a grid laid over a grid of empty placeholder
 * slots, switches to a detail view when an item is clicked, and slides a help panel in and out.
 * Initialize fills the list from a CraftItemList: it clears both grids, spawns placeholders,
 * starts a coroutine that spawns item cells, and turns scrolling on for long lists. The help panel
 * is driven by _isHelpInfoVisible and a single DOTween sequence, and every animated show or hide
 * kills the running sequence first. Help button listeners are added on Awake and on show, and
 * removed on hide and on destroy.
 */
using System.Collections;
using NorroVel.Tools.Extensions;
using SaveData.DataStorage;
using Windows;
using Game.Craft;
using Menu;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using VContainer;
using Object = UnityEngine.Object;

namespace UI.Popups
{
    using Item = Menu.Item;
    public class PopupCraft : BaseWindowAnimatedAlphaMoved
    {
        [SerializeField] private TMPro.TMP_Text gold;
        [SerializeField] private TMPro.TMP_Text titleCraftShop;
        [SerializeField] private PopupCraftContainer popupCraftContainer;
        [SerializeField] private GameObject craftContainer;
        [SerializeField] private GameObject listContainer;
        [SerializeField] private Button backButton;
        [SerializeField] private Button helpButton;
        [Header("Help Info")]
        [SerializeField] private RectTransform helpInfoRoot;
        [SerializeField] private CanvasGroup helpInfoCanvasGroup;
        [SerializeField] private Button helpInfoCloseButton;
        [SerializeField] private ScrollRect scroll;
        [SerializeField] private GridLayoutGroup grid;
        [SerializeField] private GridLayoutGroup gridEmpty;
        [SerializeField] private CraftItem itemPrefab;
        [SerializeField] private GameObject emptyItemPrefab;
        [SerializeField] private LayoutElement emptyItemLayoutElement;
        [SerializeField] private LayoutElement itemLayoutElement;

        private CraftItemList _craftItemList;
        private Sequence _helpInfoSequence;
        /// <summary>
        /// True from the moment a show starts until a hide starts, so a toggle during an animation
        /// goes the opposite way.
        /// </summary>
        private bool _isHelpInfoVisible;
        /// <summary>
        /// Minimum number of placeholder slots, and also the item count from which the list
        /// scrolls.
        /// </summary>
        private const int MaxEmptyCount = 20;
        private const float HelpInfoAnimationDuration = 0.25f;

        [Inject] public CraftingManager CraftingManager { get; set; }
        [Inject] public BagProgress BagProgress { get; set; }
        
        private void Awake()
        {
            SetupHelpInfo(true);
        }

        public override void OnStartShow()
        {
            base.OnStartShow();
            SetupHelpInfo(true);
        }

        public override void OnStartHide()
        {
            RemoveHelpInfoButtonListeners();
            KillHelpInfoSequence();
            base.OnStartHide();
        }
        
        public void Initialize(CraftItemList craftItemList)
        {
            base.OnShowed();
            _craftItemList = craftItemList;
            craftContainer.SetActive(false);
            listContainer.SetActive(true);
            titleCraftShop.fontSize = 44;
            titleCraftShop.text = _craftItemList.CraftName.Translate();
            backButton.gameObject.SetActive(false);
            helpButton.gameObject.SetActive(true);
            popupCraftContainer.Initialize(CraftingManager, BagProgress);
            // This listener is removed before it is added, so calling Initialize more than once
            // keeps a single one.
            backButton.onClick.RemoveListener(OnBackClick);
            backButton.onClick.AddListener(OnBackClick);
            // Clearing first keeps a repeated Initialize from stacking cells from the previous
            // list.
            ClearView();
            SetViewEmpty(_craftItemList);
            StartCoroutine(SetView(_craftItemList));
            SetScroll(_craftItemList);
        }

        private void SetViewEmpty(CraftItemList craftItemList)
        {
            // Rounds the item count up past the next multiple of four and keeps at least 20: 3
            // items give (0+1)*4 = 4, raised to 20; 25 items give (6+1)*4 = 28; 8 items give 12.
            var maxEmpty = Mathf.Max((craftItemList.itemID.Count / 4 + 1) * 4, MaxEmptyCount);
            for (int i = 0; i < maxEmpty; i++)
            {
                // worldPositionStays is true, so the copy keeps its world scale; the line after
                // resets its local scale to one.
                var item = Instantiate(emptyItemPrefab,gridEmpty.transform, true);
                item.name = i.ToString();
                item.transform.localScale = Vector3.one;
            }
        }

        private IEnumerator SetView(CraftItemList craftItemList)
        {
            // Both layout elements stay off while cells are spawned and come back one frame later,
            // after the yield.
            emptyItemLayoutElement.enabled = false;
            itemLayoutElement.enabled = false;
            
            // Sorting a copy orders cells by id without reordering the list passed in.
            var craft = new System.Collections.Generic.List<int>(craftItemList.itemID);
            craft.Sort();
            foreach (var id in craft)
            {
                var itemCraft = ItemData.instance.Get_Item(id);
                // Ids with no item data are skipped, so the grid can hold fewer cells than itemID
                // has entries.
                if(itemCraft == null) continue;
                var item = Instantiate(itemPrefab,grid.transform);
                item.gameObject.name = itemCraft.item_Name;
                item.Initialized(itemCraft, OnClickCraftItem);
            }

            yield return null;
            emptyItemLayoutElement.enabled = true;
            itemLayoutElement.enabled = true;
        }
        
        private void SetScroll(CraftItemList craftItemList)
        {
            // Scrolling and its bar appear only at 20 or more items, the same count as the
            // placeholder minimum.
            var value = craftItemList.itemID.Count >= MaxEmptyCount;
            scroll.enabled = value;
            scroll.verticalScrollbar.gameObject.SetActive(value);
        }
        
        private void OnClickCraftItem(Item item)
        {
            titleCraftShop.fontSize = 32;
            // Snaps the help panel shut without animation before the detail view replaces the
            // list.
            HideHelpInfoInternal(false);
            popupCraftContainer.SetView(item);
            craftContainer.SetActive(true);
            listContainer.SetActive(false);
            backButton.gameObject.SetActive(true);
            helpButton.gameObject.SetActive(false);
        }

        private void OnBackClick()
        {
            // Restores the list's font size and translated title for the return from the detail
            // view.
            titleCraftShop.fontSize = 44;
            titleCraftShop.text = _craftItemList.CraftName.Translate();
            craftContainer.SetActive(false);
            listContainer.SetActive(true);
            backButton.gameObject.SetActive(false);
            helpButton.gameObject.SetActive(true);
        }

        private void ClearView()
        {
            foreach (Transform child in grid.transform)
            {
                Destroy(child.gameObject);
            }
            foreach (Transform child in gridEmpty.transform)
            {
                Destroy(child.gameObject);
            }
        }

        private void SetupHelpInfo(bool resetState = false)
        {
            if (helpButton != null)
            {
                // Removing before adding keeps exactly one listener however often this runs;
                // ShowHelpInfo calls it on every show.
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

        private void ShowHelpInfo()
        {
            SetupHelpInfo();

            if (helpInfoRoot == null || helpInfoCanvasGroup == null)
                return;

            // Already marked visible: only make sure the panel takes input, without restarting the
            // animation.
            if (_isHelpInfoVisible)
            {
                helpInfoCanvasGroup.interactable = true;
                helpInfoCanvasGroup.blocksRaycasts = true;
                return;
            }

            KillHelpInfoSequence();
            helpInfoCanvasGroup.interactable = true;
            helpInfoCanvasGroup.blocksRaycasts = true;
            _isHelpInfoVisible = true;
            // Slides to x 0 and fades in together; both callbacks clear the field, so
            // KillHelpInfoSequence does not touch a finished sequence.
            _helpInfoSequence = DOTween.Sequence()
                .Append(helpInfoRoot.DOAnchorPosX(GetHelpInfoAnchoredX(true), HelpInfoAnimationDuration)
                    .SetEase(Ease.OutCubic))
                .Join(helpInfoCanvasGroup.DOFade(1f, HelpInfoAnimationDuration)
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
            if (helpInfoRoot == null || helpInfoCanvasGroup == null)
            {
                onComplete?.Invoke();
                return;
            }

            // Not marked visible: snap to the hidden pose so position and alpha are final, then
            // report completion at once.
            if (!_isHelpInfoVisible)
            {
                SetHelpInfoStateInstant(false);
                onComplete?.Invoke();
                return;
            }

            KillHelpInfoSequence();
            // Input is cut off before the fade, so the panel cannot be clicked while it fades.
            helpInfoCanvasGroup.interactable = false;
            helpInfoCanvasGroup.blocksRaycasts = false;

            if (!animate)
            {
                SetHelpInfoStateInstant(false);
                onComplete?.Invoke();
                return;
            }

            // onComplete runs only when the fade finishes; if the sequence is killed first, as
            // OnStartHide does, the callback is dropped.
            _isHelpInfoVisible = false;
            _helpInfoSequence = DOTween.Sequence()
                .Append(helpInfoRoot.DOAnchorPosX(GetHelpInfoAnchoredX(false), HelpInfoAnimationDuration)
                    .SetEase(Ease.InCubic))
                .Join(helpInfoCanvasGroup.DOFade(0f, HelpInfoAnimationDuration)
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
            if (helpInfoRoot == null || helpInfoCanvasGroup == null)
                return;

            helpInfoRoot.anchoredPosition = new Vector2(GetHelpInfoAnchoredX(isVisible), helpInfoRoot.anchoredPosition.y);
            helpInfoCanvasGroup.alpha = isVisible ? 1f : 0f;
            helpInfoCanvasGroup.interactable = isVisible;
            helpInfoCanvasGroup.blocksRaycasts = isVisible;
            _isHelpInfoVisible = isVisible;
        }

        private float GetHelpInfoAnchoredX(bool isVisible)
        {
            if (helpInfoRoot == null)
                return 0f;

            // Hidden means shifted right by the panel's own width, so a panel 400 wide rests at x
            // 400 when hidden and at 0 when shown.
            return isVisible ? 0f : helpInfoRoot.rect.width;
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
            // With help open, the popup closes only after the panel has faded out.
            if (_isHelpInfoVisible)
            {
                HideHelpInfoInternal(true, Close);
                return;
            }

            Close();
        }

        private void OnDestroy()
        {
            RemoveHelpInfoButtonListeners();
            KillHelpInfoSequence();
        }
    }
}
