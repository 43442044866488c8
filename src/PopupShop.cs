/*
 * Shop window that lists a shop's items in a grid over a backdrop of empty cells, shows the
 * player's money, and has the same sliding help panel as the equipment popup. Initialized is the
 * entry point. It clears both grids, subscribes the money label to the pick-up event and builds
 * the empty cells, then fills the item grid in a coroutine that keeps the layouts disabled until
 * the next frame. Scrolling turns on only for shops with 20 or more items. The help panel is
 * snapped hidden both when the window shows and when it hides.
 */
using System;
using Assets.Script.UI.Popups;
using DG.Tweening;
using Game;
using Helpers;
using Menu;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Windows;
using System.Collections;
using System.Collections.Generic;

internal class PopupShop : BaseWindowAnimatedAlphaMoved
{
    [Header("Shop")] [SerializeField] private TMP_Text gold;
    [SerializeField] private TMP_Text titleShop;
    [SerializeField] private ScrollRect scroll;
    [SerializeField] private GridLayoutGroup grid;
    [SerializeField] private GridLayoutGroup gridEmpty;
    [SerializeField] private GameObject itemPrefab;
    [SerializeField] private GameObject emptyItemPrefab;
    /// <summary>
    /// Disabled by SetView while items are added, and re-enabled one frame later.
    /// </summary>
    [SerializeField] private LayoutElement emptyItemLayoutElement;
    [SerializeField] private LayoutElement itemLayoutElement;

    [Header("Help Info")]
    [SerializeField] private Button helpButton;
    [SerializeField] private RectTransform helpInfoRoot;
    [SerializeField] private CanvasGroup helpInfoCanvasGroup;
    [SerializeField] private Button helpInfoCloseButton;
    private Sequence _helpInfoSequence;
    private bool _isHelpInfoVisible;

    /// <summary>
    /// The shop currently shown. Initialized sets it, and the view, empty-cell and scroll builders
    /// read it.
    /// </summary>
    private ShopItemlist _itemShop;
    /// <summary>
    /// Minimum number of empty cells, and also the item count at which scrolling turns on.
    /// </summary>
    private const int MaxEmptyCount = 20;
    private const float HelpInfoAnimationDuration = 0.25f;
    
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
        // Snaps the panel off-screen, so the next show starts from the hidden state.
        SetHelpInfoStateInstant(false);
        base.OnStartHide();
    }

    public void Initialized(ShopItemlist itemShop)
    {
        OnShowed();
        ClearViewResources();
        // Keeps the gold label current whenever the pick-up event fires.
        E.PickUpItem += UpdateMoney;
        _itemShop = itemShop;
        titleShop.text = itemShop.ShopName;
        SetViewEmpty();
        UpdateMoney();
        // Item views are built in a coroutine, while SetScroll runs at once since it reads only
        // the item count.
        StartCoroutine(SetView());
        SetScroll();
    }

    private void SetViewEmpty()
    {
        // Rounds the item count up to the next multiple of 4, adding a full row when it already is
        // one, with at least 20 cells. For example, 8 items gives 12, raised to 20; 22 gives 24;
        // 20 gives 24.
        var total = Mathf.Max((_itemShop.itemID.Count / 4 + 1) * 4, MaxEmptyCount);
        for (var i = 0; i < total; i++)
        {
            // worldPositionStays true keeps the prefab's world transform, so the scale is reset to
            // one afterwards.
            var obj = PurrNet.UnityProxy.Instantiate(emptyItemPrefab, gridEmpty.transform, true);
            obj.name = i.ToString();
            obj.transform.localScale = Vector3.one;
        }
    }

    private IEnumerator SetView()
    {
        emptyItemLayoutElement.enabled = false;
        itemLayoutElement.enabled = false;
        // Sorting a copy orders views by ascending item id and leaves the shop's own list as it
        // was.
        var shop = new List<int>(_itemShop.itemID);
        shop.Sort();
        foreach (var t in shop)
        {
            var getItem = ItemData.instance.Get_Item(t);
            // Ids with no item record are skipped, so there can be fewer views than ids.
            if (getItem != null)
            {
                var obj = PurrNet.UnityProxy.Instantiate(itemPrefab, grid.transform);
                obj.name = getItem.item_Name;
                obj.GetComponent<ShopItem>().Initialized(getItem);
            }
        }

        // Layout elements and the grid stay off until the next frame; ClearViewResources disabled
        // the grid.
        yield return null;
        emptyItemLayoutElement.enabled = true;
        itemLayoutElement.enabled = true;
        grid.enabled = true;
    }

    private void SetScroll()
    {
        // For example, 19 items leave scrolling and the scrollbar off, and 20 turn both on.
        var isScroll = _itemShop.itemID.Count >= MaxEmptyCount;
        scroll.enabled = isScroll;
        scroll.verticalScrollbar.gameObject.SetActive(isScroll);
    }

    private void UpdateMoney()
    {
        AdenaFormatter.SetText(gold, GameManager.I.Money);
    }

    private void ClearViewResources()
    {
        // Both grids are emptied and the item grid is disabled until SetView turns it back on.
        foreach (Transform child in grid.transform)
            PurrNet.UnityProxy.Destroy(child.gameObject);
        foreach (Transform child in gridEmpty.transform)
            PurrNet.UnityProxy.Destroy(child.gameObject);

        grid.enabled = false;
    }

    /// <summary>
    /// Removing before adding keeps a single listener per button across repeated calls; resetState
    /// also snaps the panel hidden.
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
        {
            SetHelpInfoStateInstant(false);
        }
    }

    private void RemoveHelpInfoButtonListeners()
    {
        if (helpButton != null)
        {
            helpButton.onClick.RemoveListener(ToggleHelpInfo);
        }

        if (helpInfoCloseButton != null)
        {
            helpInfoCloseButton.onClick.RemoveListener(HideHelpInfo);
        }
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
        {
            return;
        }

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

        _helpInfoSequence = DG.Tweening.DOTween.Sequence()
            .Append(helpInfoRoot
                .DOAnchorPosX(GetHelpInfoAnchoredX(true), HelpInfoAnimationDuration)
                .SetEase(DG.Tweening.Ease.OutCubic))
            .Join(helpInfoCanvasGroup
                .DOFade(1f, HelpInfoAnimationDuration)
                .SetEase(DG.Tweening.Ease.OutQuad))
            .OnKill(() => _helpInfoSequence = null)
            .OnComplete(() => _helpInfoSequence = null);
    }

    private void HideHelpInfo()
    {
        HideHelpInfoInternal(true);
    }

    /// <summary>
    /// onComplete runs at once when a reference is missing, when the panel is already hidden, or
    /// when animate is false; otherwise it runs only when the hide tween completes, and not if the
    /// tween is killed.
    /// </summary>
    private void HideHelpInfoInternal(bool animate, DG.Tweening.TweenCallback onComplete = null)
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

        helpInfoCanvasGroup.interactable = false;
        helpInfoCanvasGroup.blocksRaycasts = false;

        if (!animate)
        {
            SetHelpInfoStateInstant(false);
            onComplete?.Invoke();
            return;
        }

        _isHelpInfoVisible = false;

        _helpInfoSequence = DG.Tweening.DOTween.Sequence()
            .Append(helpInfoRoot
                .DOAnchorPosX(GetHelpInfoAnchoredX(false), HelpInfoAnimationDuration)
                .SetEase(DG.Tweening.Ease.InCubic))
            .Join(helpInfoCanvasGroup
                .DOFade(0f, HelpInfoAnimationDuration)
                .SetEase(DG.Tweening.Ease.InQuad))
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
        {
            return;
        }

        helpInfoRoot.anchoredPosition = new Vector2(GetHelpInfoAnchoredX(isVisible), helpInfoRoot.anchoredPosition.y);
        helpInfoCanvasGroup.alpha = isVisible ? 1f : 0f;
        helpInfoCanvasGroup.interactable = isVisible;
        helpInfoCanvasGroup.blocksRaycasts = isVisible;
        _isHelpInfoVisible = isVisible;
    }

    private float GetHelpInfoAnchoredX(bool isVisible)
    {
        if (helpInfoRoot == null)
        {
            return 0f;
        }

        if (isVisible)
        {
            return 0f;
        }

        return helpInfoRoot.rect.width;
    }

    private void KillHelpInfoSequence()
    {
        if (_helpInfoSequence == null)
        {
            return;
        }

        _helpInfoSequence.Kill();
        _helpInfoSequence = null;
    }

    /// <summary>
    /// With the help panel visible, the window closes only after the hide tween completes.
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

    /// <summary>
    /// Removes the listeners and the pick-up subscription and stops any running panel tween.
    /// </summary>
    private void OnDestroy()
    {
        RemoveHelpInfoButtonListeners();
        KillHelpInfoSequence();
        E.PickUpItem -= UpdateMoney;
    }
}
