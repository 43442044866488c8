/*
 * Lets the player move items between their bag and a warehouse, staging every change in two local
 * lists before anything is sent. Start copies the unequipped, non-empty entries of GameManager's
 * bag and warehouse into those lists. Each drag event then moves items between the lists, either
 * one unit at once or through a PopupEdit count prompt, and afterwards redraws both grids and
 * recomputes the rent. On submit, the staged warehouse is compared with
 * GameManager.I.WarehouseItems and the differences are issued as requests. A sliding help panel
 * runs alongside, sharing _isHelpInfoVisible and _helpInfoSequence between its show, hide and
 * instant-reset paths.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DG.Tweening;
using Game;
using Game.Bag;
using Game.Core;
using Game.Core.Interface;
using Game.Slot.Enum;
using Helpers;
using Menu;
using PurrNet;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VContainer;
using Windows;

namespace UI.Popups
{
    public class PopupWarehouse : BaseWindowAnimatedAlphaMoved
    {
        [Header("SellersShop")]
        [SerializeField] private ScrollRect bagScroll;
        /// <summary>
        /// Holds the placeholder cells behind the bag grid; its GameObject name is also matched
        /// against the drop target name to recognise a drop onto the bag side.
        /// </summary>
        [SerializeField] private LayoutElement emptyGridBag;

        /// <summary>
        /// Its GameObject name is compared with the drop target name in OnChangeSaleGrid, so
        /// renaming it in the scene changes the drop direction.
        /// </summary>
        [SerializeField] private GridLayoutGroup gridBag;

        /// <summary>
        /// The "sale" grids show the staged warehouse contents, not items being sold.
        /// </summary>
        [SerializeField] private LayoutElement emptyGridSale;
        [SerializeField] private GridLayoutGroup gridSale;

        [SerializeField] private GameObject emptyItemPrefab;

        [SerializeField] private Button cancelButton;
        [SerializeField] private TMP_Text goldLabel;
        [SerializeField] private TMP_Text percentLabel;

        [SerializeField] private ScrollRect saleScroll;

        [SerializeField] private Button sellButton;
        /// <summary>
        /// Prefab instantiated once per staged entry that has a positive amount, in both grids.
        /// </summary>
        [SerializeField] private BagItem _bagItem;

        [Header("SellersShop")] [SerializeField]
        private TMP_Text size_bag;

        [SerializeField] private TMP_Text size_warehouse;
        [Header("Help Info")]
        [SerializeField] private Button helpButton;
        [SerializeField] private RectTransform helpInfoRoot;
        [SerializeField] private CanvasGroup helpInfoCanvasGroup;
        [SerializeField] private Button helpInfoCloseButton;

        [Inject] public ItemData ItemsData { get; set; }
        [Inject] public TransactionManager TransactionManager { get; set; }

        /// <summary>
        /// Initialize must run before Start for the shop's percent to reach the label; while this
        /// is null, a rent rate of 0.5 is used everywhere.
        /// </summary>
        private CustomerShop _shopSetting;
        /// <summary>
        /// Carries the dragged item from the drop event to the count callbacks, which read its
        /// item_id and then clear it.
        /// </summary>
        private Bag _dropItem;
        /// <summary>
        /// Rent owed for the staged additions, rebuilt from zero on every change and checked with
        /// ValidateMoney on submit.
        /// </summary>
        private int _totalCost = 0;
        /// <summary>
        /// Staged warehouse contents; the count callbacks merge stackable amounts into an existing
        /// entry with the same id, while each equipment piece they add becomes its own entry.
        /// </summary>
        private List<WarehouseItem> _warehouseDictionary;
        private List<WarehouseItem> _bagDictionary;
        /// <summary>
        /// Blocks a second submit; it is not cleared in this class because the popup closes after
        /// submitting.
        /// </summary>
        private bool _isSubmitting;
        /// <summary>
        /// Minimum number of placeholder cells created for each grid.
        /// </summary>
        private const int MaxEmptyCount = 12;
        private const float HelpInfoAnimationDuration = 0.25f;
        private Sequence _helpInfoSequence;
        private bool _isHelpInfoVisible;

        /// <summary>
        /// Registers the help buttons and hides the panel instantly, so it starts off-screen and
        /// transparent.
        /// </summary>
        private void Awake()
        {
            SetupHelpInfo(true);
        }

        public void Initialize(CustomerShop shopSetting)
        {
            _shopSetting = shopSetting;
        }

        /// <summary>
        /// Listeners are added again here because OnStartHide removes them.
        /// </summary>
        public override void OnStartShow()
        {
            base.OnStartShow();
            SetupHelpInfo(true);
        }

        public void Start()
        {
            // Must be removed in OnDestroy, because the event outlives this popup.
            E.ChangeSaleItem += OnChangeSaleGrid;
            sellButton.onClick.AddListener(OnChangeItemInWarehouse);
            cancelButton.onClick.AddListener(OnCancelButton);
            _warehouseDictionary = new List<WarehouseItem>();
            _bagDictionary = new List<WarehouseItem>();
            // Equipped and empty entries are never staged, so the submit logic cannot move or
            // count them.
            foreach (var bag in GameManager.I.BagItems.Where(bag => bag.item_id > 0 && bag.item_amount > 0))
            {
                if (!bag.isEquip)
                {
                    _bagDictionary.Add(new WarehouseItem(bag));
                }
            }

            foreach (var bag in GameManager.I.WarehouseItems.Where(bag => bag.item_id > 0 && bag.item_amount > 0))
            {
                if (!bag.isEquip)
                {
                    _warehouseDictionary.Add(new WarehouseItem(bag));
                }
            }

            // With ShopPersent 0.5 this reads "Rents: 50%"; the invariant culture keeps the
            // decimal point fixed.
            percentLabel.text = "Rents: " +
                                (100f * (_shopSetting?.ShopPersent ?? 0.5f)).ToString(CultureInfo.InvariantCulture) + "%";
            // Runs after both lists are filled, because the number of placeholder cells depends on
            // their sizes.
            SetViewEmpty();
            StartCoroutine(SetViewBagsGrid());
            StartCoroutine(SetViewSellGrid());
            SetViewSizeBugAndWarehouse();
        }

        /// <summary>
        /// Applies the staged warehouse: stackable amounts first, then equipment piece by piece; if
        /// the player cannot afford the rent, the popup closes and nothing is applied.
        /// </summary>
        private void OnChangeItemInWarehouse()
        {
            if (_isSubmitting)
                return;

            if (!TransactionManager.ValidateMoney(_totalCost))
            {
                Close();
                return;
            }

            _isSubmitting = true;
            sellButton.interactable = false;

            // Both maps are keyed by item id and sum the amounts of stackable entries only.
            var desiredStacks = BuildDesiredStackWarehouseAmounts();
            var actualStacks = BuildActualStackWarehouseAmounts();

            // Every id already stored is set to its staged amount, which is 0 when the player
            // staged none, so it is emptied. Its key is then dropped from desired, which leaves
            // only new ids for the next loop. Example: actual {5:10}, desired {5:4, 7:3} gives
            // set(5,4) here and set(7,3) below.
            foreach (var actualStack in actualStacks)
            {
                var desiredAmount = desiredStacks.TryGetValue(actualStack.Key, out var amount) ? amount : 0;
                if (desiredAmount != actualStack.Value)
                {
                    GameManager.I.RequestSetWarehouseStackAmount(actualStack.Key, desiredAmount);
                }

                desiredStacks.Remove(actualStack.Key);
            }

            foreach (var desiredStack in desiredStacks)
            {
                if (desiredStack.Value > 0)
                {
                    GameManager.I.RequestSetWarehouseStackAmount(desiredStack.Key, desiredStack.Value);
                }
            }

            // Equipment is counted per id and moved one request per piece. Example: 3 staged
            // swords with 1 stored gives a difference of 2, so two RequestMoveToWarehouse(id, 1)
            // calls are made.
            var pendingNonStackableToAdd =
                _warehouseDictionary.Where(item => item != null && item.EquipmentType != EquipmentType.Null)
                    .GroupBy(item => item.ItemId);
            foreach (var group in pendingNonStackableToAdd)
            {
                var itemId = group.Key;
                var desiredCount = group.Count();
                var actualCount = GameManager.I.WarehouseItems.Count(x =>
                    x.item_id == itemId && x.equipmentType != EquipmentType.Null);
                var difference = desiredCount - actualCount;

                if (difference > 0)
                {
                    for (var i = 0; i < difference; i++)
                    {
                        var add = group.First().Clone() as WarehouseItem;
                        GameManager.I.RequestMoveToWarehouse(add.ItemId, 1);
                    }
                }
                else if (difference < 0)
                {
                    for (var i = 0; i < -difference; i++)
                    {
                        var remove = group.First().Clone() as WarehouseItem;
                        GameManager.I.RequestTakeFromWarehouse(remove.ItemId, 1);
                    }
                }
            }

            // Catches ids that are stored but have no staged entry at all; the grouping above
            // starts from the staged list and never sees them, so every stored piece of such an id
            // is taken out.
            var pendingNonStackableToRemove = GameManager.I.WarehouseItems.Where(item =>
                    item != null && item.item_id > 0 && item.equipmentType != EquipmentType.Null)
                .GroupBy(item => item.item_id);
            foreach (var group in pendingNonStackableToRemove)
            {
                if (!_warehouseDictionary.Any(item => item != null && item.ItemId == group.Key))
                {
                    var pendingRetrieve = group.ToList();
                    foreach (var retrieve in pendingRetrieve)
                    {
                       GameManager.I.RequestTakeFromWarehouse(retrieve.item_id, 1);
                    }
                }
            }

            // Destroys only the item cells; the placeholder grids are left as they are.
            ClearGrids();
            Close();
        }

        private void OnCancelButton()
        {
            OnCloseButtonClicked();
        }

        /// <summary>
        /// Skips null, non-positive and equipment entries, so only stackable staged amounts are
        /// summed per id.
        /// </summary>
        private Dictionary<int, int> BuildDesiredStackWarehouseAmounts()
        {
            var result = new Dictionary<int, int>();
            foreach (var staged in _warehouseDictionary)
            {
                if (staged == null || staged.ItemId <= 0 || staged.ItemAmount <= 0 ||
                    staged.EquipmentType != EquipmentType.Null)
                {
                    continue;
                }

                AddStackAmount(result, staged.ItemId, staged.ItemAmount);
            }

            return result;
        }

        /// <summary>
        /// Mirrors BuildDesiredStackWarehouseAmounts over the stored warehouse, so both maps use
        /// the same filter and can be compared key by key.
        /// </summary>
        private Dictionary<int, int> BuildActualStackWarehouseAmounts()
        {
            var result = new Dictionary<int, int>();
            foreach (var warehouseItem in GameManager.I.WarehouseItems)
            {
                if (warehouseItem == null || warehouseItem.item_id <= 0 || warehouseItem.item_amount <= 0 ||
                    warehouseItem.equipmentType != EquipmentType.Null)
                {
                    continue;
                }

                AddStackAmount(result, warehouseItem.item_id, warehouseItem.item_amount);
            }

            return result;
        }

        /// <summary>
        /// TryGetValue leaves currentAmount at 0 for a new id; the long sum is clamped to int by
        /// BagInventoryHelper.ClampToInt instead of wrapping.
        /// </summary>
        private static void AddStackAmount(Dictionary<int, int> amounts, int itemId, long amount)
        {
            amounts.TryGetValue(itemId, out var currentAmount);
            amounts[itemId] = BagInventoryHelper.ClampToInt(currentAmount + amount);
        }

        /// <summary>
        /// Charges rent only for what would be added to the warehouse. Example for a stackable:
        /// Price 100, staged 10, stored 4, rate 0.5 gives a delta of 6 and a charge of 300. A
        /// reduction clamps to 0 and costs nothing.
        /// </summary>
        private void OnChangeCostSaleItem()
        {
            _totalCost = 0;
            var shopPersent = _shopSetting?.ShopPersent ?? 0.5f;
            foreach (var item in _warehouseDictionary.Where(i => i.EquipmentType == EquipmentType.Null))
            {
                // Each staged stackable entry is compared with the first stored stackable entry of
                // its id; with no stored entry, the whole staged amount counts as new.
                var saved = GameManager.I.WarehouseItems.FirstOrDefault(x =>
                    x.item_id == item.ItemId && x.equipmentType == EquipmentType.Null);
                var delta = saved != null
                    ? BagInventoryHelper.ClampToInt(System.Math.Max(item.ItemAmount - saved.item_amount, 0L))
                    : item.ItemAmount;
                // The cast truncates, so a fractional charge such as 2.5 becomes 2.
                _totalCost += (int)(item.Price * delta * shopPersent);
            }

            var pendingNonStackableToAdd =
                _warehouseDictionary.Where(i => i.EquipmentType != EquipmentType.Null).GroupBy(i => i.ItemId);
            foreach (var group in pendingNonStackableToAdd)
            {
                var itemId = group.Key;
                var desiredCount = group.Count();
                var actualCount = GameManager.I.WarehouseItems.Count(x =>
                    x.item_id == itemId && x.equipmentType != EquipmentType.Null);
                // Removed pieces clamp to zero and are not refunded.
                var difference = System.Math.Max(desiredCount - actualCount, 0);

                if (difference > 0)
                {
                    var price = group.First().Price;
                    // Each id that gains pieces costs at least 1: with Price 1, one piece and rate
                    // 0.5, the charge is (int)0.5 = 0, raised to 1.
                    _totalCost += System.Math.Max((int)(price * difference * shopPersent), 1);
                }
            }

            AdenaFormatter.SetText(goldLabel, _totalCost, true);
            SetViewSizeBugAndWarehouse();
        }

        /// <summary>
        /// Counts staged entries, not units, so a stack of 50 counts as 1 slot and each equipment
        /// piece as 1; the result reads like "12/80".
        /// </summary>
        private void SetViewSizeBugAndWarehouse()
        {
            size_bag.text = _bagDictionary.Count(b => b.ItemId > 0).ToString(CultureInfo.InvariantCulture) + "/" +
                            GameManager.I.MaxBagSize;
            size_warehouse.text = _warehouseDictionary.Count(b => b.ItemId > 0).ToString(CultureInfo.InvariantCulture) +
                                  "/" + GameManager.I.MaxWarehouseSize;
        }

        /// <summary>
        /// Unsubscribing from the static event stops later drops from reaching this destroyed
        /// popup's grids.
        /// </summary>
        public void OnDestroy()
        {
            RemoveHelpInfoButtonListeners();
            KillHelpInfoSequence();
            base.OnStartHide();
            E.ChangeSaleItem -= OnChangeSaleGrid;
        }

        /// <summary>
        /// gridName is the drop target. The bag grid or its placeholder grid means the item goes
        /// back to the bag; any other name means it goes to the warehouse. Equipped items are not
        /// moved, but the cost is still refreshed.
        /// </summary>
        private void OnChangeSaleGrid(Bag dropItem, string gridName)
        {
            _dropItem = dropItem;
            if (!_dropItem.isEquip)
            {
                SetCountToSale(gridBag.name.Equals(gridName) || emptyGridBag.name.Equals(gridName));
            }

            OnChangeCostSaleItem();
        }

        /// <summary>
        /// Searches the list the item leaves, so isBack reads the warehouse list. Only the first
        /// entry with a matching id is used, because both branches return. A single-unit drop moves
        /// at once; otherwise PopupEdit asks for a count and calls back later.
        /// </summary>
        private void SetCountToSale(bool isBack = true)
        {
            if (_dropItem == null) return;
            foreach (var item in (isBack ? _warehouseDictionary : _bagDictionary)
                     .Where(item => _dropItem.item_id == item.ItemId))
            {
                if (_dropItem.item_amount == 1)
                {
                    if (isBack)
                    {
                        CallBackSelectCountForBag(1, item);
                    }
                    else
                    {
                        CallBackSelectCountForSale(1, item);
                    }

                    // The count callback has already cleared this; it is set to null again here
                    // before returning.
                    _dropItem = null;
                    return;
                }

                _windowsManager.Open<PopupEdit>().Initialize(
                    isBack ? CallBackSelectCountForBag : CallBackSelectCountForSale, item);
                return;
            }
        }

        /// <summary>
        /// Moves count units from the bag list into the warehouse list after
        /// TransactionManager.BagValidatorCount adjusts the number. A stackable amount is merged
        /// into the first entry with the same id, and anything else becomes a new entry. The source
        /// is then reduced, and it is dropped from the list once it reaches zero or below.
        /// </summary>
        private void CallBackSelectCountForSale(int count, IPurchasable item)
        {
            count = TransactionManager.BagValidatorCount(count, item);
            var itemWarehouse = _warehouseDictionary.FirstOrDefault(a => a.ItemId == item.ItemId);
            if (itemWarehouse != null)
            {
                if (itemWarehouse.EquipmentType == EquipmentType.Null)
                {
                    itemWarehouse.ItemAmount += count;
                }
                else
                {
                    _warehouseDictionary.Add(
                        new WarehouseItem(new Bag
                            { item_id = item.ItemId, item_amount = count, equipmentType = item.EquipmentType }));
                }
            }
            else
            {
                _warehouseDictionary.Add(new WarehouseItem(new Bag
                    { item_id = item.ItemId, item_amount = count, equipmentType = item.EquipmentType }));
            }

            // The source entry is found through _dropItem, so _dropItem must still be set until
            // this lookup; it is cleared only at the end.
            var itemBag = _bagDictionary.FirstOrDefault(a => a.ItemId == _dropItem.item_id);
            if (itemBag != null)
            {
                itemBag.ItemAmount -= count;
                if (itemBag.ItemAmount <= 0)
                {
                    _bagDictionary.Remove(itemBag);
                }
            }

            StartCoroutine(SetViewBagsGrid());
            StartCoroutine(SetViewSellGrid());
            OnChangeCostSaleItem();
            _dropItem = null;
        }

        /// <summary>
        /// Mirror of CallBackSelectCountForSale in the other direction: the count goes through
        /// WarehouseValidatorCount, is added to the bag list, and is subtracted from the warehouse
        /// entry matching _dropItem.
        /// </summary>
        private void CallBackSelectCountForBag(int count, IPurchasable item)
        {
            count = TransactionManager.WarehouseValidatorCount(count, item);
            var itemBag = _bagDictionary.FirstOrDefault(a => a.ItemId == item.ItemId);
            if (itemBag != null)
            {
                // Merging here is chosen by the incoming item's type, whereas the warehouse
                // callback checks the existing entry's type.
                if (item.EquipmentType == EquipmentType.Null)
                {
                    itemBag.ItemAmount += count;
                }
                else
                {
                    _bagDictionary.Add(
                        new WarehouseItem(new Bag
                            { item_id = item.ItemId, item_amount = count, equipmentType = item.EquipmentType }));
                }
            }
            else
            {
                _bagDictionary.Add(new WarehouseItem(new Bag
                    { item_id = item.ItemId, item_amount = count, equipmentType = item.EquipmentType }));
            }

            var itemWarehouse = _warehouseDictionary.FirstOrDefault(a => a.ItemId == _dropItem.item_id);
            if (itemWarehouse != null)
            {
                itemWarehouse.ItemAmount -= count;
                if (itemWarehouse.ItemAmount <= 0)
                {
                    _warehouseDictionary.Remove(itemWarehouse);
                }
            }

            StartCoroutine(SetViewBagsGrid());
            StartCoroutine(SetViewSellGrid());
            OnChangeCostSaleItem();
            _dropItem = null;
        }

        /// <summary>
        /// Rebuilds the bag grid from the list. Destroy takes effect only at the end of the frame,
        /// so the layout groups stay disabled for one frame and are re-enabled after the old cells
        /// are gone.
        /// </summary>
        private IEnumerator SetViewBagsGrid()
        {
            foreach (Transform item in gridBag.transform)
            {
                GameObject.Destroy(item.gameObject);
            }

            emptyGridBag.enabled = false;
            gridBag.enabled = false;

            foreach (var itemBag in _bagDictionary)
            {
                if (itemBag.ItemAmount > 0)
                {
                    // The displayed Bag carries only id and amount; equipment type is not passed
                    // to the cell.
                    GameObject.Instantiate(_bagItem, gridBag.transform, false)
                        .GetComponent<BagItem>()
                        .Initialize(new Bag { item_id = itemBag.ItemId, item_amount = itemBag.ItemAmount });
                }
            }

            yield return null;
            emptyGridBag.enabled = true;
            gridBag.enabled = true;
        }

        /// <summary>
        /// Creates placeholder cells only once, from Start, rounding up to the next multiple of
        /// four and keeping at least 12. Example: 13 entries give (3+1)*4 = 16, 8 entries give 12,
        /// and exactly 12 give 16.
        /// </summary>
        private void SetViewEmpty()
        {
            var count = Mathf.Max((_bagDictionary.Count / 4 + 1) * 4, MaxEmptyCount);
            for (int i = 0; i < count; i++)
            {
                var item = GameObject.Instantiate(emptyItemPrefab, emptyGridBag.transform, true);
                // Each cell is named after its index.
                item.name = i.ToString();

                // The cell is scaled back to one, because instantiating with worldPositionStays
                // true can leave it scaled to fit its parent.
                item.transform.localScale = Vector3.one;
            }


            count = Mathf.Max((_warehouseDictionary.Count / 4 + 1) * 4, MaxEmptyCount);
            for (int i = 0; i < count; i++)
            {
                var item = GameObject.Instantiate(emptyItemPrefab, emptyGridSale.transform, true);
                item.name = i.ToString();

                item.transform.localScale = Vector3.one;
            }
        }

        /// <summary>
        /// Same deferred rebuild as SetViewBagsGrid, applied to the staged warehouse list.
        /// </summary>
        private IEnumerator SetViewSellGrid()
        {
            foreach (Transform item in gridSale.transform)
            {
                GameObject.Destroy(item.gameObject);
            }

            emptyGridSale.enabled = false;
            gridSale.enabled = false;

            foreach (var itemWarehouse in _warehouseDictionary)
            {
                if (itemWarehouse.ItemAmount > 0)
                {
                    GameObject.Instantiate(_bagItem, gridSale.transform, false)
                        .GetComponent<BagItem>()
                        .Initialize(new Bag { item_id = itemWarehouse.ItemId, item_amount = itemWarehouse.ItemAmount });
                }
            }
            
            yield return null;
            emptyGridSale.enabled = true;
            gridSale.enabled = true;
        }

        /// <summary>
        /// Listeners are removed and the panel snaps hidden, so the next show starts from a closed
        /// panel without duplicate handlers.
        /// </summary>
        public override void OnStartHide()
        {
            RemoveHelpInfoButtonListeners();
            KillHelpInfoSequence();
            SetHelpInfoStateInstant(false);
            base.OnStartHide();
        }

        /// <summary>
        /// Removing before adding keeps one handler per button, even though this runs from Awake,
        /// OnStartShow and every ShowHelpInfo.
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

        /// <summary>
        /// If the panel is already visible, this only restores interactivity. Otherwise it kills
        /// any running tween and slides the panel to x = 0 while fading it to full alpha over 0.25
        /// seconds.
        /// </summary>
        private void ShowHelpInfo()
        {
            SetupHelpInfo();

            if (helpInfoRoot == null || helpInfoCanvasGroup == null)
                return;

            if (_isHelpInfoVisible)
            {
                helpInfoCanvasGroup.interactable = true;
                helpInfoCanvasGroup.blocksRaycasts = true;
                return;
            }

            KillHelpInfoSequence();
            helpInfoCanvasGroup.interactable = true;
            helpInfoCanvasGroup.blocksRaycasts = true;
            // The flag is set before the tween runs, so a toggle during the slide-in hides the
            // panel again.
            _isHelpInfoVisible = true;

            _helpInfoSequence = DOTween.Sequence()
                .Append(helpInfoRoot.DOAnchorPosX(GetHelpInfoAnchoredX(true), HelpInfoAnimationDuration)
                    .SetEase(Ease.OutCubic))
                .Join(helpInfoCanvasGroup.DOFade(1f, HelpInfoAnimationDuration).SetEase(Ease.OutQuad))
                .OnComplete(() => _helpInfoSequence = null)
                .OnKill(() => _helpInfoSequence = null);
        }

        private void HideHelpInfo()
        {
            HideHelpInfoInternal(true);
        }

        /// <summary>
        /// onComplete runs when references are missing, when the panel is already hidden, on an
        /// instant hide, or when the tween completes. A sequence killed before finishing triggers
        /// only OnKill, so onComplete is skipped in that case.
        /// </summary>
        private void HideHelpInfoInternal(bool animate, TweenCallback onComplete = null)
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
            // Input is blocked at once, while the panel is still fading out.
            helpInfoCanvasGroup.interactable = false;
            helpInfoCanvasGroup.blocksRaycasts = false;

            if (!animate)
            {
                SetHelpInfoStateInstant(false);
                onComplete?.Invoke();
                return;
            }

            // Cleared before the tween, so toggling mid-slide starts a fresh show.
            _isHelpInfoVisible = false;

            _helpInfoSequence = DOTween.Sequence()
                .Append(helpInfoRoot.DOAnchorPosX(GetHelpInfoAnchoredX(false), HelpInfoAnimationDuration)
                    .SetEase(Ease.InCubic))
                .Join(helpInfoCanvasGroup.DOFade(0f, HelpInfoAnimationDuration).SetEase(Ease.InQuad))
                .OnComplete(() =>
                {
                    _helpInfoSequence = null;
                    onComplete?.Invoke();
                })
                .OnKill(() => _helpInfoSequence = null);
        }

        /// <summary>
        /// Snaps position, alpha, interactivity and the flag together, with no tween; the y
        /// position is kept.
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
        /// The visible panel sits at anchored x 0; the hidden one is offset by its own width.
        /// </summary>
        private float GetHelpInfoAnchoredX(bool isVisible)
        {
            if (helpInfoRoot == null)
            {
                return 0f;
            }

            return isVisible ? 0f : helpInfoRoot.rect.width;
        }

        /// <summary>
        /// Kill fires the OnKill callback, which also nulls the field; this line clears it in any
        /// case.
        /// </summary>
        private void KillHelpInfoSequence()
        {
            if (_helpInfoSequence == null)
                return;

            _helpInfoSequence.Kill();
            _helpInfoSequence = null;
        }

        /// <summary>
        /// When the help panel is open, it slides out first and Close runs from its completion
        /// callback.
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
        /// Destroys only the item cells of both grids.
        /// </summary>
        private void ClearGrids()
        {
            foreach (Transform item in gridBag.transform)
                GameObject.Destroy(item.gameObject);
            foreach (Transform item in gridSale.transform)
                GameObject.Destroy(item.gameObject);
        }
    }
}
