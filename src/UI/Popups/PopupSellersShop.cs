/*
 * Runs a two-grid trade window in one of three setups: selling bag items to a merchant at a
 * fraction of their price, building the player's own buy or sell store, or filling a cart against
 * another player's listing. The Initialize methods only record the setup. They configure it at
 * once if Start has already created the dictionaries; otherwise Start does it, checking for a
 * listing first, then store setup, then the merchant. Each drop moves amounts between
 * _bagDictionary and _sellDictionary, or into _playerTradeCart for a listing, and is followed by
 * RefreshGrids and OnChangeCostSaleItem. A slide-in help panel is animated with DOTween.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DG.Tweening;
using Game;
using Game.Bag;
using Game.Core;
using Game.Core.Interface;
using NorroVel.Localizations;
using NorroVel.Tools.Extensions;
using Helpers;
using Menu;
using Server.Trade;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

namespace UI.Popups
{
    /// <summary>
    /// Close, IsShowing, _windowsManager and the OnStartShow, OnStartHide and OnCloseButtonClicked
    /// hooks used below come from this base window.
    /// </summary>
    internal class PopupSellersShop : Windows.BaseWindowAnimatedAlphaMoved
    {
        [Header("SellersShop")]
        [SerializeField] private ScrollRect bagScroll;
        [SerializeField] private GridLayoutGroup emptyGridBag;
        [SerializeField] private GridLayoutGroup gridBag;
        [SerializeField] private GridLayoutGroup emptyGridSale;
        [SerializeField] private GridLayoutGroup gridSale;
        [SerializeField] private LayoutElement emptyGridBagLayoutElement;
        [SerializeField] private LayoutElement bagGridLayoutElement;
        [SerializeField] private LayoutElement emptyGridSaleLayoutElement;
        [SerializeField] private LayoutElement saleGridLayoutElement;
        [SerializeField] private Button cancelButton;
        [SerializeField] private TMPro.TMP_Text goldLabel;
        [SerializeField] private TMPro.TMP_Text percentLabel;
        [SerializeField] private ScrollRect saleScroll;
        [SerializeField] private Button sellButton;
        [SerializeField] private LocalizationText titleLocalization;
        [SerializeField] private TMPro.TMP_Text titleLabel;

        /// <summary>
        /// Prefab cloned for every tile in both grids; each clone is set up through its BagItem
        /// component.
        /// </summary>
        [SerializeField] private BagItem _bagItem;
        [SerializeField] private GameObject emptyItemPrefab;

        [Header("Help Info")]
        [SerializeField] private Button helpButton;
        [SerializeField] private RectTransform helpInfoRoot;
        [SerializeField] private CanvasGroup helpInfoCanvasGroup;
        [SerializeField] private Button helpInfoCloseButton;

        /// <summary>
        /// Running tween of the help panel; its OnKill and OnComplete callbacks reset this field to
        /// null, so a non-null value means an animation is in progress.
        /// </summary>
        private Sequence _helpInfoSequence;
        /// <summary>
        /// Logical visibility of the help panel; a hide clears it when the animation starts rather
        /// than when it ends, so a second toggle during the slide-out shows the panel again.
        /// </summary>
        private bool _isHelpInfoVisible;

        [Inject] public ItemData ItemsData { get; set; }
        [Inject] public TransactionManager TransactionManager { get; set; }

        /// <summary>
        /// Merchant settings; null in every player-trade setup, and merchant code then uses 0.5 as
        /// the sell fraction.
        /// </summary>
        private CustomerShop _shopSetting;
        /// <summary>
        /// Item being dragged, kept from HandleDroppedItem until the count callback ends, because
        /// the callbacks read its equipmentType when they create a new entry.
        /// </summary>
        private Game.Bag.Bag _dropItem;
        /// <summary>
        /// Entry key of the dragged tile; 0 means "use the item id", which GetDropItemKey resolves.
        /// </summary>
        private int _dropItemKey;
        /// <summary>
        /// Minimum number of placeholder slots drawn behind each grid.
        /// </summary>
        private const int MaxEmptyCount = 12;
        private const float HelpInfoAnimationDuration = 0.25f;

        /// <summary>
        /// Items on the sale side (merchant sale or store being built), keyed by entry key: the
        /// item id for stackable items, or a negative key per bag slot for non-stackable items in
        /// sell setup.
        /// </summary>
        private Dictionary<int, SaleItem> _sellDictionary;
        /// <summary>
        /// Items still on the bag side, keyed the same way as _sellDictionary, so one key
        /// identifies an item as it moves between them.
        /// </summary>
        private Dictionary<int, SaleItem> _bagDictionary;
        /// <summary>
        /// Unit price per entry key of the store being built; removed together with the matching
        /// sell entry.
        /// </summary>
        private readonly Dictionary<int, long> _playerTradePrices = new Dictionary<int, long>();
        /// <summary>
        /// Amount chosen per entry index of the viewed listing; written only after a positive
        /// count, so every value is above zero.
        /// </summary>
        private readonly Dictionary<ushort, int> _playerTradeCart = new Dictionary<ushort, int>();
        private PlayerTradeMode _playerTradeMode;
        /// <summary>
        /// Another player's listing being viewed; when set, it takes priority over every other
        /// setup in the handlers.
        /// </summary>
        private PlayerTradeListing? _playerListing;
        /// <summary>
        /// Listing whose entries fill the next store setup; ConfigurePlayerTradeSetup applies it
        /// once and then clears it.
        /// </summary>
        private PlayerTradeListing? _playerTradeEditListing;
        /// <summary>
        /// True while the player is building their own store.
        /// </summary>
        private bool _isPlayerTradeSetup;
        /// <summary>
        /// Store title offered as the default in the title prompt.
        /// </summary>
        private string _playerTradeTitle;

        /// <summary>
        /// Registers the help buttons and snaps the panel hidden before the window is first shown.
        /// </summary>
        private void Awake()
        {
            SetupHelpInfo(true);
        }

        /// <summary>
        /// Switches to merchant mode and clears any player-trade state; before Start has run,
        /// _sellDictionary is null and configuration waits for Start.
        /// </summary>
        public void Initialize(CustomerShop shopSetting)
        {
            _isPlayerTradeSetup = false;
            _playerListing = null;
            _playerTradeEditListing = null;
            _playerTradeCart.Clear();
            _shopSetting = shopSetting;
            if (_sellDictionary != null)
            {
                ConfigureMerchantSale();
            }
        }

        /// <summary>
        /// Starts building a new store in the given mode, with the player's default store title.
        /// </summary>
        public void InitializePlayerTrade(PlayerTradeMode mode)
        {
            // If the same mode is already set up and showing, the call returns so that entries
            // already added are kept.
            if (_isPlayerTradeSetup && _playerTradeMode == mode && _sellDictionary != null && IsShowing)
            {
                return;
            }

            _isPlayerTradeSetup = true;
            _playerListing = null;
            _playerTradeEditListing = null;
            _playerTradeCart.Clear();
            _playerTradeMode = mode;
            _playerTradeTitle = GetDefaultPlayerTradeTitle();
            _shopSetting = null;
            if (_sellDictionary != null)
            {
                ConfigurePlayerTradeSetup();
            }
        }

        /// <summary>
        /// Switches to viewing another player's listing; the listing's mode byte is cast to
        /// PlayerTradeMode.
        /// </summary>
        public void InitializePlayerListing(PlayerTradeListing listing)
        {
            _isPlayerTradeSetup = false;
            _playerListing = listing;
            _playerTradeEditListing = null;
            _playerTradeCart.Clear();
            _playerTradeMode = (PlayerTradeMode)listing.Mode;
            _shopSetting = null;
            if (_sellDictionary != null)
            {
                ConfigurePlayerListing();
            }
        }

        /// <summary>
        /// Starts store setup prefilled from an existing listing; ConfigurePlayerTradeSetup reads
        /// _playerTradeEditListing and then clears it.
        /// </summary>
        public void InitializePlayerTradeEdit(PlayerTradeListing listing)
        {
            _isPlayerTradeSetup = true;
            _playerListing = null;
            _playerTradeEditListing = listing;
            _playerTradeCart.Clear();
            _playerTradeMode = (PlayerTradeMode)listing.Mode;
            // Keeps the listing's custom title, or rebuilds the default title from its owner.
            _playerTradeTitle = ResolvePlayerTradeTitle(listing);
            _shopSetting = null;
            if (_sellDictionary != null)
            {
                ConfigurePlayerTradeSetup();
            }
        }

        /// <summary>
        /// Creates the dictionaries, which the Initialize methods check to decide whether they can
        /// configure at once, then runs the configuration they recorded.
        /// </summary>
        private void Start()
        {
            sellButton.onClick.AddListener(OnSellButton);
            cancelButton.onClick.AddListener(OnCancelButton);

            _sellDictionary = new Dictionary<int, SaleItem>();
            _bagDictionary = new Dictionary<int, SaleItem>();

            // A listing comes first, then store setup, and merchant sale is the fallback, in the
            // same priority the handlers use.
            if (_playerListing.HasValue)
            {
                ConfigurePlayerListing();
                return;
            }

            if (_isPlayerTradeSetup)
            {
                ConfigurePlayerTradeSetup();
                return;
            }

            ConfigureMerchantSale();
        }

        /// <summary>
        /// Fills the bag side with every unequipped bag item, merging stacks by item id, and leaves
        /// the sale side empty.
        /// </summary>
        private void ConfigureMerchantSale()
        {
            _sellDictionary.Clear();
            _bagDictionary.Clear();
            _playerTradePrices.Clear();

            var bagItems = GameManager.I.BagItems.Where(bag => bag.item_id > 0 && bag.item_amount > 0);
            foreach (var bag in bagItems)
            {
                if (bag.isEquip)
                {
                    continue;
                }

                // Stacks of one item add together; ClampToInt caps the sum, for example two stacks
                // of 1,500,000,000 instead of overflowing.
                if (_bagDictionary.TryGetValue(bag.item_id, out var saleItem))
                {
                    saleItem.ItemAmount = BagInventoryHelper.ClampToInt(saleItem.ItemAmount + bag.item_amount);
                }
                else
                {
                    // Second argument is the SaleItem price.
                    _bagDictionary.Add(bag.item_id, new SaleItem(bag, 0));
                }
            }

            // Shows the merchant fraction as a percentage, for example 0.5 becomes "50%".
            percentLabel.text = (100 * (_shopSetting?.ShopPersent ?? 0.5f)).ToString(CultureInfo.InvariantCulture) + "%";
            SetViewEmpty();
            RefreshGrids();
            OnChangeCostSaleItem();
        }

        /// <summary>
        /// Commits the current setup: sends the cart for a listing, opens the title prompt for a
        /// store, or sells each sale entry to the merchant.
        /// </summary>
        private void OnSellButton()
        {
            if (_playerListing.HasValue)
            {
                if (_playerTradeCart.Count == 0)
                {
                    return;
                }

                var listing = _playerListing.Value;
                // Converts the cart into request entries of listing entry index and amount.
                var entries = new PlayerTradeRequestEntry[_playerTradeCart.Count];
                var index = 0;
                foreach (var item in _playerTradeCart)
                {
                    entries[index++] = new PlayerTradeRequestEntry
                    {
                        EntryIndex = item.Key,
                        Amount = item.Value
                    };
                }

                // With no current PlayerTradeService the request counts as refused; the window
                // stays open and the cart is kept unless the request is accepted.
                var tradeAccepted = PlayerTradeService.Current?
                    .RequestTradeBatch(listing.Owner, listing.Revision, entries) ?? false;
                if (tradeAccepted)
                {
                    _playerTradeCart.Clear();
                    ClearGrids();
                    Close();
                }

                return;
            }

            if (_isPlayerTradeSetup)
            {
                OpenPlayerStore();
                return;
            }

            // Same fallback fraction as the percent label and the gold total.
            var percentSell = _shopSetting?.ShopPersent ?? 0.5f;

            foreach (var saleItem in _sellDictionary.Where(item => item.Value != null))
            {
                // Each entry is passed to the merchant as a clone; a clone that is not a SaleItem
                // is skipped.
                var purchasable = saleItem.Value.Clone() as SaleItem;
                if (purchasable != null)
                {
                    GameManager.I.ToSellItemInShop(purchasable, percentSell);
                }
            }

            ClearGrids();
            Close();
        }

        private void OnCancelButton()
        {
            OnCloseButtonClicked();
        }

        /// <summary>
        /// Recomputes the gold label: the cart total for a listing, the sum of unit price times
        /// amount for a store being built, or the merchant payout.
        /// </summary>
        private void OnChangeCostSaleItem()
        {
            if (_isPlayerTradeSetup || _playerListing.HasValue)
            {
                var total = 0L;
                if (_playerListing.HasValue)
                {
                    var selectedListing = _playerListing.Value;
                    foreach (var selected in _playerTradeCart)
                    {
                        var listingEntry = selectedListing.Entries[selected.Key];
                        // Saturating product: a unit price of 2^62 with 4 units would overflow, so
                        // the entry counts as long.MaxValue instead.
                        var entryTotal = listingEntry.UnitPrice > long.MaxValue / selected.Value
                            ? long.MaxValue
                            : listingEntry.UnitPrice * selected.Value;
                        // Saturating sum that stops at long.MaxValue instead of wrapping negative.
                        total = total > long.MaxValue - entryTotal ? long.MaxValue : total + entryTotal;
                    }

                    Helpers.AdenaFormatter.SetText(goldLabel, total, true);
                    return;
                }

                foreach (var saleItemPair in _sellDictionary)
                {
                    // The price recorded for the key wins; otherwise the SaleItem's own price is
                    // used.
                    var unitPrice = _playerTradePrices.TryGetValue(saleItemPair.Key, out var price)
                        ? price
                        : saleItemPair.Value.Price;
                    // Mathf.Max(1, …) keeps the division from hitting zero when an amount is 0.
                    var entryTotal = unitPrice > long.MaxValue / Mathf.Max(1, saleItemPair.Value.ItemAmount)
                        ? long.MaxValue
                        : unitPrice * saleItemPair.Value.ItemAmount;
                    total = total > long.MaxValue - entryTotal ? long.MaxValue : total + entryTotal;
                }

                Helpers.AdenaFormatter.SetText(goldLabel, total, true);
                return;
            }

            var percentSell = _shopSetting?.ShopPersent ?? 0.5f;
            // Merchant payout is price × amount × fraction, summed as floats and truncated; for
            // example price 100, amount 3 at 0.5 gives 150.
            var cost = (int)_sellDictionary.Sum(child => child.Value.Price * child.Value.ItemAmount * percentSell);

            Helpers.AdenaFormatter.SetText(goldLabel, cost, true);
        }

        /// <summary>
        /// Detaches the help buttons and snaps the panel hidden without animation before the base
        /// hide runs.
        /// </summary>
        public override void OnStartHide()
        {
            RemoveHelpInfoButtonListeners();
            KillHelpInfoSequence();
            SetHelpInfoStateInstant(false);
            base.OnStartHide();
        }

        /// <summary>
        /// Entry point for a drop onto either grid; tradeEntryKey is the key of the dragged tile,
        /// with 0 meaning the item id.
        /// </summary>
        public void HandleDroppedItem(Game.Bag.Bag dropItem, GridLayoutGroup targetGrid, int tradeEntryKey = 0)
        {
            if (dropItem == null || targetGrid == null)
            {
                return;
            }

            if (_playerListing.HasValue)
            {
                var listing = _playerListing.Value;
                // For a listing where the owner buys, the viewer drags their own items onto the
                // listing grid (gridBag); for one where the owner sells, entries are dragged onto
                // gridSale.
                var completionGrid = listing.Mode == (byte)PlayerTradeMode.Buy ? gridBag : gridSale;
                if (targetGrid != completionGrid)
                {
                    return;
                }

                // Picks the first entry with the dropped item id that still has unselected amount;
                // a drop with no such entry does nothing.
                for (var index = 0; index < listing.Entries.Length; index++)
                {
                    if (listing.Entries[index].ItemId == dropItem.item_id &&
                        (!_playerTradeCart.TryGetValue((ushort)index, out var picked) || picked < listing.Entries[index].Amount))
                    {
                        PromptPlayerTradeExecution((ushort)index);
                        return;
                    }
                }

                return;
            }

            _dropItem = dropItem;
            _dropItemKey = tradeEntryKey;
            // Equipped items are never moved, but the total is still refreshed.
            if (!_dropItem.isEquip)
            {
                // Dropping on gridBag moves from sale to bag; any other grid moves from bag to
                // sale.
                SetCountToSale(targetGrid == gridBag);
            }

            OnChangeCostSaleItem();
        }

        /// <summary>
        /// Moves the dragged item toward the bag (isBack) or the sale side, either directly for one
        /// unit or through a count popup.
        /// </summary>
        private void SetCountToSale(bool isBack = true)
        {
            if (_dropItem == null) return;

            // Source dictionary: the sale side when moving back, the bag side otherwise.
            var items = isBack ? _sellDictionary : _bagDictionary;
            var dropItemId = GetDropItemKey();

            // An unknown key ends the drag and redraws, returning the dragged tile to its place.
            if (!items.TryGetValue(dropItemId, out var purchasable))
            {
                RefreshGrids();
                _dropItem = null;
                return;
            }

            // In store setup, moving to the sale side opens the price-and-count editor instead of
            // a plain count.
            if (!isBack && _isPlayerTradeSetup)
            {
                RefreshGrids();
                OpenPlayerTradeEntryEditor(purchasable, dropItemId);
                _dropItem = null;
                return;
            }

            // A single unit moves without a popup.
            if (purchasable.ItemAmount <= 1)
            {
                if (isBack)
                {
                    CallBackSelectCountForBag(1, purchasable);
                }
                else
                {
                    CallBackSelectCountForSale(1, purchasable);
                }

                _dropItem = null;
                return;
            }

            RefreshGrids();

            // _dropItem stays set here, because the chosen callback needs it when the popup
            // returns and clears it afterwards.
            _windowsManager
                .Open<PopupEdit>()
                .Initialize(
                    isBack ? CallBackSelectCountForBag : CallBackSelectCountForSale,
                    purchasable);
        }

        /// <summary>
        /// Entry key of the current drag: the tile's own key when non-zero, otherwise the item id.
        /// </summary>
        private int GetDropItemKey()
        {
            if (_dropItemKey != 0)
            {
                return _dropItemKey;
            }

            return _dropItem.item_id;
        }

        /// <summary>
        /// Negative key for a non-stackable bag slot: index 0 gives -1 and index 5 gives -6, so it
        /// can never equal a positive item id or 0.
        /// </summary>
        private static int GetNonStackableEntryKey(int bagIndex)
        {
            return -bagIndex - 1;
        }

        /// <summary>
        /// Items with a non-Null equipment type are listed per bag slot; unknown ids count as
        /// stackable.
        /// </summary>
        private bool IsNonStackableItem(int itemId)
        {
            var item = ItemsData.Get_Item(itemId);
            return item != null && item.equipment_Type != Game.Slot.Enum.EquipmentType.Null;
        }

        /// <summary>
        /// Returns the first bag-side key that holds the item with a positive amount, or 0 if none,
        /// for matching a listed non-stackable item back to a bag slot.
        /// </summary>
        private int FindAvailableBagEntryKey(int itemId)
        {
            foreach (var pair in _bagDictionary)
            {
                if (pair.Value.ItemId == itemId && pair.Value.ItemAmount > 0)
                {
                    return pair.Key;
                }
            }

            return 0;
        }

        /// <summary>
        /// Finds the first listing entry with the item id; returns false and a default entry if
        /// there is none.
        /// </summary>
        private static bool TryGetListingEntry(PlayerTradeListing listing, int itemId, out PlayerTradeEntry entry)
        {
            for (var index = 0; index < listing.Entries.Length; index++)
            {
                if (listing.Entries[index].ItemId == itemId)
                {
                    entry = listing.Entries[index];
                    return true;
                }
            }

            entry = default;
            return false;
        }

        /// <summary>
        /// True when any unequipped bag stack holds the item; used to grey out listing entries the
        /// viewer cannot supply.
        /// </summary>
        private bool HasTradableLocalItem(int itemId)
        {
            foreach (var bag in GameManager.I.BagItems)
            {
                if (bag.item_id == itemId && bag.item_amount > 0 && !bag.isEquip)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Popup callback that moves count units from bag to sale under the current drag key.
        /// </summary>
        private void CallBackSelectCountForSale(int count, IPurchasable item)
        {
            // TransactionManager may adjust the requested count before it is applied.
            count = TransactionManager.BagValidatorCount(count, item);

            var key = GetDropItemKey();

            if (_sellDictionary.ContainsKey(key))
                _sellDictionary[key].ItemAmount += count;
            else
            {
                _sellDictionary[key] = new SaleItem(new Game.Bag.Bag
                {
                    item_id = item.ItemId,
                    item_amount = count,
                    equipmentType = _dropItem.equipmentType
                });
            }

            // Assumes the key exists on the bag side, which SetCountToSale checked before calling;
            // an entry that reaches zero is removed.
            _bagDictionary[key].ItemAmount -= count;
            if (_bagDictionary[key].ItemAmount <= 0)
                _bagDictionary.Remove(key);

            RefreshGrids();
            OnChangeCostSaleItem();
            _dropItem = null;
            _dropItemKey = 0;
        }

        /// <summary>
        /// Popup callback that moves count units from sale back to bag; it returns early if the
        /// sale entry has disappeared.
        /// </summary>
        private void CallBackSelectCountForBag(int count, IPurchasable item)
        {
            var key = GetDropItemKey();

            if (!_sellDictionary.ContainsKey(key))
            {
                return;
            }

            count = TransactionManager.BagValidatorCount(_sellDictionary, count, item);
            // A Buy-mode store entry always returns whole, with the same 1000000000 amount that
            // setup gives Buy-mode bag entries, so the sale entry drops to zero or below and is
            // removed.
            if (_isPlayerTradeSetup && _playerTradeMode == PlayerTradeMode.Buy)
            {
                count = 1000000000;
            }

            if (_bagDictionary.ContainsKey(key))
                _bagDictionary[key].ItemAmount += count;
            else
            {
                _bagDictionary[key] = new SaleItem(new Game.Bag.Bag
                {
                    item_id = item.ItemId,
                    item_amount = count,
                    equipmentType = _dropItem.equipmentType
                });
            }

            _sellDictionary[key].ItemAmount -= count;
            if (_sellDictionary[key].ItemAmount <= 0)
            {
                _sellDictionary.Remove(key);
                // Removing the price with the entry keeps _playerTradePrices in step with
                // _sellDictionary.
                _playerTradePrices.Remove(key);
            }

            RefreshGrids();
            OnChangeCostSaleItem();
            _dropItem = null;
            _dropItemKey = 0;
        }

        /// <summary>
        /// Rebuilds both grids' tiles from the current state in two coroutines.
        /// </summary>
        private void RefreshGrids()
        {
            StartCoroutine(SetViewBagsGrid());
            StartCoroutine(SetViewSellGrid());
        }

        /// <summary>
        /// Destroys and redraws the bag-side tiles, turning off both layout elements while it does
        /// so and turning them back on one frame later.
        /// </summary>
        private IEnumerator SetViewBagsGrid()
        {
            emptyGridBagLayoutElement.enabled = false;
            bagGridLayoutElement.enabled = false;

            foreach (Transform child in gridBag.transform)
            {
                PurrNet.UnityProxy.Destroy(child.gameObject);
            }

            if (_playerListing.HasValue)
            {
                var listing = _playerListing.Value;
                for (var index = 0; index < listing.Entries.Length; index++)
                {
                    var entry = listing.Entries[index];
                    // Remaining = listed amount minus amount already in the cart.
                    var selected = _playerTradeCart.TryGetValue((ushort)index, out var selectedAmount)
                        ? selectedAmount
                        : 0;
                    var remaining = entry.Amount - selected;
                    // A listing where the owner buys shows every entry with "selected/total"
                    // progress; one where the owner sells hides entries whose amount is all in the
                    // cart.
                    var isSaleListing = listing.Mode == (byte)PlayerTradeMode.Buy;
                    if (remaining <= 0 && !isSaleListing)
                    {
                        continue;
                    }

                    var displayItem = PurrNet.UnityProxy.Instantiate(_bagItem, gridBag.transform, false);
                    displayItem.GetComponent<BagItem>().Initialize(
                        new Game.Bag.Bag
                        {
                            item_id = entry.ItemId,
                            item_amount = isSaleListing ? entry.Amount : remaining
                        }, null,
                        displayUnitPrice: entry.UnitPrice,
                        showUnitPriceOnly: true,
                        isUnavailable: isSaleListing && !HasTradableLocalItem(entry.ItemId),
                        quantityProgress: isSaleListing ? $"{selected}/{entry.Amount}" : null);
                }
            }
            else
            {
                // Merges bag-side entries by item id, so several non-stackable slots of one item
                // show as one tile carrying the summed amount.
                var grouped = new Dictionary<int, SaleItem>();
                var firstSources = new Dictionary<int, int>();
                foreach (var pair in _bagDictionary)
                {
                    var purchasable = pair.Value;
                    if (purchasable.ItemAmount <= 0)
                    {
                        continue;
                    }

                    if (grouped.TryGetValue(purchasable.ItemId, out var existing))
                    {
                        existing.ItemAmount = BagInventoryHelper.ClampToInt((long)existing.ItemAmount + purchasable.ItemAmount);
                    }
                    else
                    {
                        grouped.Add(purchasable.ItemId, new SaleItem(new Game.Bag.Bag
                        {
                            item_id = purchasable.ItemId,
                            item_amount = purchasable.ItemAmount,
                            equipmentType = purchasable.EquipmentType
                        }));
                        // The tile keeps the key of the first entry met for its item, which
                        // GetDropItemKey later returns for that drag.
                        firstSources.Add(purchasable.ItemId, pair.Key);
                    }
                }

                foreach (var pair in grouped)
                {
                    var purchasable = pair.Value;
                    // In Buy setup the tile shows 1 instead of the 1000000000 stored amount.
                    var displayAmount = _isPlayerTradeSetup && _playerTradeMode == PlayerTradeMode.Buy
                        ? 1
                        : purchasable.ItemAmount;
                    var displayItem = PurrNet.UnityProxy.Instantiate(_bagItem, gridBag.transform, false);
                    displayItem.GetComponent<BagItem>().Initialize(new Game.Bag.Bag
                    {
                        item_id = purchasable.ItemId,
                        item_amount = displayAmount,
                        equipmentType = purchasable.EquipmentType
                    }, null, tradeEntryKey: firstSources[purchasable.ItemId]);
                }
            }

            // Waits one frame before turning the layout elements back on, after the new tiles have
            // been created.
            yield return null;
            emptyGridBagLayoutElement.enabled = true;
            bagGridLayoutElement.enabled = true;
        }

        /// <summary>
        /// Destroys and redraws the sale-side tiles, turning layout off for one frame in the same
        /// way as the bag grid.
        /// </summary>
        private IEnumerator SetViewSellGrid()
        {
            emptyGridSaleLayoutElement.enabled = false;
            saleGridLayoutElement.enabled = false;

            foreach (Transform child in gridSale.transform)
            {
                PurrNet.UnityProxy.Destroy(child.gameObject);
            }

            if (_playerListing.HasValue)
            {
                var listing = _playerListing.Value;
                if (listing.Mode == (byte)PlayerTradeMode.Buy)
                {
                    // For an owner-buys listing, the sale grid shows the viewer's matching bag
                    // stacks minus what is already in the cart, one tile per item id.
                    var selectedForTable = new Dictionary<int, int>();
                    var completionItems = new Dictionary<int, Game.Bag.Bag>();
                    foreach (var selected in _playerTradeCart)
                    {
                        var listingEntry = listing.Entries[selected.Key];
                        // If two entries share an item id, the later cart amount replaces the
                        // earlier one in this table.
                        selectedForTable[listingEntry.ItemId] = selected.Value;
                    }

                    foreach (var bag in GameManager.I.BagItems)
                    {
                        if (bag.item_id <= 0 || bag.item_amount <= 0 || bag.isEquip ||
                            !TryGetListingEntry(listing, bag.item_id, out _))
                        {
                            continue;
                        }

                        // The reserved amount is used up stack by stack: with 5 in the cart and
                        // stacks of 3 and 4, the first stack is fully reserved and leaves 2, and
                        // the second shows 4 − 2 = 2.
                        var reserved = selectedForTable.TryGetValue(bag.item_id, out var source) ? source : 0;
                        if (reserved >= bag.item_amount)
                        {
                            selectedForTable[bag.item_id] = reserved - BagInventoryHelper.ClampToInt(bag.item_amount);
                            continue;
                        }

                        var remainder = bag.item_amount - reserved;
                        selectedForTable[bag.item_id] = 0;
                        if (completionItems.TryGetValue(bag.item_id, out var existing))
                        {
                            existing.item_amount += remainder;
                        }
                        else
                        {
                            completionItems.Add(bag.item_id, new Game.Bag.Bag
                            {
                                item_id = bag.item_id,
                                item_amount = remainder,
                                equipmentType = bag.equipmentType
                            });
                        }
                    }

                    foreach (var item in completionItems.Values)
                    {
                        var saleItem = PurrNet.UnityProxy.Instantiate(_bagItem, gridSale.transform, false);
                        saleItem.GetComponent<BagItem>().Initialize(item);
                    }
                }
                else
                {
                    // For an owner-sells listing, the sale grid shows each cart selection with its
                    // listed unit price.
                    foreach (var selected in _playerTradeCart)
                    {
                        var entry = listing.Entries[selected.Key];
                        var saleItem = PurrNet.UnityProxy.Instantiate(_bagItem, gridSale.transform, false);
                        saleItem.GetComponent<BagItem>().Initialize(new Game.Bag.Bag
                        {
                            item_id = entry.ItemId,
                            item_amount = selected.Value
                        }, null, displayUnitPrice: entry.UnitPrice);
                    }
                }
            }
            else
            {
                foreach (var pair in _sellDictionary)
                {
                    var purchasable = pair.Value;
                    if (purchasable.ItemAmount <= 0)
                    {
                        continue;
                    }

                    var saleItem = PurrNet.UnityProxy.Instantiate(_bagItem, gridSale.transform, false);
                    // Tiles show the recorded store price, or 0 where none exists, as in merchant
                    // mode.
                    var unitPrice = _playerTradePrices.TryGetValue(pair.Key, out var playerTradePrice)
                        ? playerTradePrice
                        : 0L;
                    saleItem.GetComponent<BagItem>().Initialize(new Game.Bag.Bag
                    {
                        item_id = purchasable.ItemId,
                        item_amount = purchasable.ItemAmount,
                        equipmentType = purchasable.EquipmentType
                    }, null, tradeEntryKey: pair.Key, displayUnitPrice: unitPrice);
                }
            }

            yield return null;
            emptyGridSaleLayoutElement.enabled = true;
            saleGridLayoutElement.enabled = true;
        }

        /// <summary>
        /// Draws placeholder slots behind both grids, sized from the listing's entry count and cart
        /// size, or from the two dictionaries.
        /// </summary>
        private void SetViewEmpty()
        {
            SetViewEmptyGrid(
                emptyGridBag,
                _playerListing.HasValue ? _playerListing.Value.Entries.Length : _bagDictionary.Count);
            SetViewEmptyGrid(
                emptyGridSale,
                _playerListing.HasValue ? _playerTradeCart.Count : _sellDictionary.Count);
        }

        /// <summary>
        /// Adds a block of placeholder slots under emptyGrid; missing references skip the work.
        /// </summary>
        private void SetViewEmptyGrid(GridLayoutGroup emptyGrid, int itemCount)
        {
            if (emptyGrid == null || emptyItemPrefab == null)
            {
                return;
            }

            // Rounds up to the next multiple of 4 above the count, with a minimum of 12: 0 items
            // give 12, 13 items give 16.
            var targetVisibleSlots = Mathf.Max((itemCount / 4 + 1) * 4, MaxEmptyCount);

            for (var i = 0; i < targetVisibleSlots; i++)
            {
                var item = PurrNet.UnityProxy.Instantiate(emptyItemPrefab, emptyGrid.transform, true);
                item.name = i.ToString();
                item.transform.localScale = Vector3.one;
            }
        }

        /// <summary>
        /// Destroys every tile in both grids before the window closes after a commit.
        /// </summary>
        private void ClearGrids()
        {
            foreach (Transform child in gridBag.transform)
            {
                PurrNet.UnityProxy.Destroy(child.gameObject);
            }

            foreach (Transform child in gridSale.transform)
            {
                PurrNet.UnityProxy.Destroy(child.gameObject);
            }
        }

        /// <summary>
        /// Builds the store-setup state: tradable, unequipped, non-currency bag items on the bag
        /// side, then the edit listing's entries (if any) on the sale side.
        /// </summary>
        private void ConfigurePlayerTradeSetup()
        {
            _sellDictionary.Clear();
            _bagDictionary.Clear();
            _playerTradePrices.Clear();

            if (_playerTradeMode == PlayerTradeMode.Sell)
            {
                // Sell mode follows the bag by index, because non-stackable items are keyed by
                // their slot index.
                for (var index = 0; index < GameManager.I.BagItems.Count; index++)
                {
                    var bag = GameManager.I.BagItems[index];
                    var item = ItemsData.Get_Item(bag.item_id);
                    if (bag.item_id <= 0 || bag.item_amount <= 0 || bag.isEquip || bag.item_id == BagInventoryHelper.CurrencyItemId ||
                        item == null || item.tradeRestriction != ItemTradeRestriction.Tradable)
                    {
                        continue;
                    }

                    // Each non-stackable slot gets its own entry; stackable items are merged by id
                    // with ClampToInt.
                    if (item.equipment_Type != Game.Slot.Enum.EquipmentType.Null)
                    {
                        _bagDictionary[GetNonStackableEntryKey(index)] = new SaleItem(bag);
                    }
                    else if (_bagDictionary.TryGetValue(bag.item_id, out var inventoryItem))
                    {
                        inventoryItem.ItemAmount = BagInventoryHelper.ClampToInt(inventoryItem.ItemAmount + bag.item_amount);
                    }
                    else
                    {
                        _bagDictionary.Add(bag.item_id, new SaleItem(bag));
                    }
                }
            }
            else
            {
                // Buy mode lists each qualifying item id once, with a fixed amount of 1000000000
                // instead of the bag amount.
                foreach (var bag in GameManager.I.BagItems)
                {
                    var item = ItemsData.Get_Item(bag.item_id);
                    if (bag.item_id <= 0 || bag.item_amount <= 0 || bag.isEquip || bag.item_id == BagInventoryHelper.CurrencyItemId ||
                        item == null || item.tradeRestriction != ItemTradeRestriction.Tradable ||
                        _bagDictionary.ContainsKey(bag.item_id))
                    {
                        continue;
                    }

                    _bagDictionary.Add(bag.item_id, new SaleItem(new Game.Bag.Bag
                    {
                        item_id = bag.item_id,
                        item_amount = 1000000000L
                    }));
                }
            }

            if (_playerTradeEditListing.HasValue)
            {
                var listing = _playerTradeEditListing.Value;
                for (var index = 0; index < listing.Entries.Length; index++)
                {
                    var entry = listing.Entries[index];
                    // A listed non-stackable item is matched to the first bag slot still holding
                    // it; with no such slot the key is 0 and the entry is skipped.
                    var key = IsNonStackableItem(entry.ItemId) ? FindAvailableBagEntryKey(entry.ItemId) : entry.ItemId;
                    if (key == 0)
                    {
                        continue;
                    }

                    var item = ItemsData.Get_Item(entry.ItemId);
                    _sellDictionary[key] = new SaleItem(new Game.Bag.Bag
                    {
                        item_id = entry.ItemId,
                        item_amount = entry.Amount,
                        equipmentType = item.equipment_Type
                    }, entry.UnitPrice);
                    _playerTradePrices[key] = entry.UnitPrice;

                    // In Sell mode the listed amount is taken from the bag-side entry; in Buy
                    // mode, or when there is no source, the key is removed from the bag side.
                    if (_playerTradeMode == PlayerTradeMode.Sell &&
                        _bagDictionary.TryGetValue(key, out var source))
                    {
                        source.ItemAmount -= entry.Amount;
                        if (source.ItemAmount <= 0)
                        {
                            _bagDictionary.Remove(key);
                        }
                    }
                    else
                    {
                        _bagDictionary.Remove(key);
                    }
                }

                // Cleared so that a later reconfiguration does not add these entries a second
                // time.
                _playerTradeEditListing = null;
            }

            // Explains the store being built from the owner's side; ConfigurePlayerListing shows
            // the opposite text for a viewer.
            percentLabel.text = _playerTradeMode == PlayerTradeMode.Sell
                ? "private_store_sell_info".Translate()
                : "private_store_buy_info".Translate();
            SetPlayerTradeTitle();
            SetViewEmpty();
            RefreshGrids();
            OnChangeCostSaleItem();
        }

        /// <summary>
        /// Builds the state for viewing a listing; the grids draw from the listing itself, while
        /// the dictionaries keep one copy per item id, with later entries of the same id replacing
        /// earlier ones.
        /// </summary>
        private void ConfigurePlayerListing()
        {
            _sellDictionary.Clear();
            _bagDictionary.Clear();
            _playerTradePrices.Clear();
            _playerTradeCart.Clear();

            var listing = _playerListing.Value;
            for (var index = 0; index < listing.Entries.Length; index++)
            {
                var entry = listing.Entries[index];
                _bagDictionary[entry.ItemId] = new SaleItem(new Game.Bag.Bag
                {
                    item_id = entry.ItemId,
                    item_amount = entry.Amount
                }, entry.UnitPrice);
                _playerTradePrices[entry.ItemId] = entry.UnitPrice;
            }

            // A viewer of a Sell listing is buying, so the text is swapped relative to store
            // setup.
            percentLabel.text = _playerTradeMode == PlayerTradeMode.Sell
                ? "private_store_buy_info".Translate()
                : "private_store_sell_info".Translate();
            SetPlayerTradeTitle();
            SetViewEmpty();
            RefreshGrids();
            OnChangeCostSaleItem();
        }

        /// <summary>
        /// Opens the price-and-count editor for an item moved to the sale side during store setup;
        /// the result goes to AddPlayerTradeEntry under the source key.
        /// </summary>
        private void OpenPlayerTradeEntryEditor(SaleItem purchasable, int sourceEntryKey)
        {
            var item = ItemsData.Get_Item(purchasable.ItemId);
            if (item == null)
            {
                return;
            }

            // Sell mode is capped at the amount held on the bag side (at least 1); Buy mode at the
            // per-entry rule limit.
            var maxCount = _playerTradeMode == PlayerTradeMode.Sell
                ? Mathf.Max(1, purchasable.ItemAmount)
                : PlayerTradeRules.MAX_ENTRY_AMOUNT;
            // The starting price is the item's base price, or an earlier price for this key capped
            // to int, so 3,000,000,000 becomes int.MaxValue.
            var initialPrice = Mathf.Max(1, item.price);
            if (_playerTradePrices.TryGetValue(sourceEntryKey, out var existingPrice))
            {
                initialPrice = existingPrice > int.MaxValue
                    ? int.MaxValue
                    : Mathf.Max(1, (int)existingPrice);
            }

            _windowsManager.Open<PopupEditShop>().Initialize(
                (count, price) => AddPlayerTradeEntry(item, count, price, sourceEntryKey),
                item,
                maxCount,
                initialPrice,
                GetDefaultPlayerTradeTitle(),
                _playerTradeMode == PlayerTradeMode.Buy ? GetRemainingPlayerTradeCurrency() : long.MaxValue);
        }

        /// <summary>
        /// Player money minus the cost of every Buy entry already added; for example 1000 money
        /// with entries costing 300 and 500 leaves 200.
        /// </summary>
        private long GetRemainingPlayerTradeCurrency()
        {
            var remaining = GameManager.I == null ? 0L : Math.Max(0L, GameManager.I.Money);
            foreach (var reserved in _sellDictionary)
            {
                var unitPrice = _playerTradePrices.TryGetValue(reserved.Key, out var price)
                    ? price
                    : reserved.Value.Price;
                // A failed cost calculation, or entries costing more than the money, gives 0
                // instead of a negative value.
                if (!PlayerTradeRules.TryCalculateTotal(unitPrice, reserved.Value.ItemAmount, out var cost) || cost > remaining)
                {
                    return 0L;
                }

                remaining -= cost;
            }

            return remaining;
        }

        /// <summary>
        /// Adds or enlarges a store entry with the chosen count and price, and removes that amount
        /// from the bag side.
        /// </summary>
        private void AddPlayerTradeEntry(Menu.Item item, int count, int price, int sourceEntryKey)
        {
            if (item == null || count <= 0 || price <= 0)
            {
                return;
            }

            var itemId = item.item_ID;
            // The drag key is reused so that a non-stackable slot keeps its own negative key.
            var key = sourceEntryKey != 0 ? sourceEntryKey : itemId;
            var hasExistingEntry = _sellDictionary.TryGetValue(key, out var existing);
            // New entries stop at the MAX_ENTRIES rule; existing entries can still grow.
            if (!hasExistingEntry && _sellDictionary.Count >= PlayerTradeRules.MAX_ENTRIES)
            {
                return;
            }

            SaleItem source = null;
            // Sell counts cannot exceed what the bag side holds; Buy counts are clamped to 1 up to
            // the per-entry maximum.
            if (_playerTradeMode == PlayerTradeMode.Sell)
            {
                if (!_bagDictionary.TryGetValue(key, out source))
                {
                    return;
                }
                count = Mathf.Min(count, source.ItemAmount);
            }
            else
            {
                count = Mathf.Clamp(count, 1, PlayerTradeRules.MAX_ENTRY_AMOUNT);
            }

            // Growth stops at the per-entry maximum: with 40 already listed, at most
            // MAX_ENTRY_AMOUNT − 40 more are added, and no room means no change.
            if (hasExistingEntry)
            {
                count = Mathf.Min(count, PlayerTradeRules.MAX_ENTRY_AMOUNT - existing.ItemAmount);
                if (count <= 0)
                {
                    return;
                }

                existing.ItemAmount += count;
            }
            else
            {
                _sellDictionary[key] = new SaleItem(new Game.Bag.Bag
                {
                    item_id = itemId,
                    item_amount = count,
                    equipmentType = item.equipment_Type
                }, price);
            }

            // The new price applies to the whole entry, including units added earlier.
            _playerTradePrices[key] = price;
            if (source != null)
            {
                source.ItemAmount -= count;
                if (source.ItemAmount <= 0)
                {
                    _bagDictionary.Remove(key);
                }
            }
            else
            {
                _bagDictionary.Remove(key);
            }

            RefreshGrids();
            OnChangeCostSaleItem();
        }

        /// <summary>
        /// Requests a store title before opening; with no entries nothing happens.
        /// </summary>
        private void OpenPlayerStore()
        {
            if (_sellDictionary.Count == 0)
            {
                return;
            }

            // The current title is the prompt's preset, and the fixed default-title marker is
            // passed as well.
            _windowsManager.Open<PopupInput>().Initialize(
                CreatePlayerStore,
                LockitKey.popup_input_shop,
                string.Empty,
                _playerTradeTitle,
                "__DEFAULT_STORE_TITLE__");
        }

        /// <summary>
        /// Sends the built entries and title as a store-open request and closes the window if it is
        /// accepted.
        /// </summary>
        private void CreatePlayerStore(string title)
        {
            if (_sellDictionary.Count == 0 || PlayerTradeService.Current == null)
            {
                return;
            }

            var entries = new PlayerTradeEntry[_sellDictionary.Count];
            var index = 0;
            foreach (var pair in _sellDictionary)
            {
                // The price lookup needs a price for every sale key, which AddPlayerTradeEntry and
                // the edit-listing prefill both record.
                entries[index++] = new PlayerTradeEntry
                {
                    ItemId = pair.Value.ItemId,
                    Amount = pair.Value.ItemAmount,
                    UnitPrice = _playerTradePrices[pair.Key]
                };
            }

            // An empty title becomes the default marker, which ResolvePlayerTradeTitle later turns
            // into "<owner>'s store" text.
            var normalizedTitle = string.IsNullOrEmpty(title)
                ? "__DEFAULT_STORE_TITLE__"
                : title;
            if (PlayerTradeService.Current.RequestOpenStore(
                    _playerTradeMode,
                    normalizedTitle,
                    entries))
            {
                ClearGrids();
                Close();
            }
        }

        /// <summary>
        /// Asks how many units of one listing entry to add to the cart, limited to what is not yet
        /// selected.
        /// </summary>
        private void PromptPlayerTradeExecution(ushort entryIndex)
        {
            if (!_playerListing.HasValue)
            {
                return;
            }

            var listing = _playerListing.Value;
            if (entryIndex >= listing.Entries.Length)
            {
                return;
            }

            var entry = listing.Entries[entryIndex];
            var selectedAmount = _playerTradeCart.TryGetValue(entryIndex, out var selected)
                ? selected
                : 0;
            // For example, a listed 10 with 4 already in the cart allows 6.
            var availableAmount = entry.Amount - selectedAmount;
            if (availableAmount <= 0)
            {
                return;
            }

            var purchasable = new SaleItem(new Game.Bag.Bag
            {
                item_id = entry.ItemId,
                item_amount = availableAmount
            }, entry.UnitPrice);

            // The listing owner's Sell means the viewer buys, so the prompt asks for a quantity to
            // buy.
            var actionLabel = listing.Mode == (byte)PlayerTradeMode.Sell
                ? "Quantity to buy"
                : "Quantity to sell";
            _windowsManager
                .Open<PopupEdit>()
                .Initialize(
                    (count, _) =>
                    {
                        // The cart value is set from the amount captured when the prompt opened
                        // plus the new count, capped at what was available then.
                        if (count > 0)
                        {
                            var amount = Mathf.Min(count, availableAmount);
                            _playerTradeCart[entryIndex] = selectedAmount + amount;
                            RefreshGrids();
                            OnChangeCostSaleItem();
                        }
                    },
                    purchasable,
                    descriptionOverride: actionLabel);
        }

        /// <summary>
        /// Shows the listing's title as plain text when viewing a listing; otherwise lets the
        /// localization component show the store sell or buy heading.
        /// </summary>
        private void SetPlayerTradeTitle()
        {
            if (_playerListing.HasValue && titleLabel != null)
            {
                if (titleLocalization != null)
                {
                    // The localization binding is removed and disabled so it cannot overwrite the
                    // raw title.
                    LocalizationText.Remove(titleLocalization);
                    titleLocalization.enabled = false;
                }

                titleLabel.text = ResolvePlayerTradeTitle(_playerListing.Value);
                return;
            }

            if (titleLocalization == null)
            {
                return;
            }

            titleLocalization.enabled = true;
            var key = _playerTradeMode == PlayerTradeMode.Sell
                ? LockitKey.private_store_sell
                : LockitKey.private_store_buy;
            titleLocalization.rule = Rule.Create(key);
            LocalizationText.Add(titleLocalization, titleLocalization.rule);
        }

        /// <summary>
        /// Builds the default store title from the player's name, falling back to the hero
        /// controller's name when the status name is blank.
        /// </summary>
        private string GetDefaultPlayerTradeTitle()
        {
            var playerName = GameManager.I?.PlayerStatus?.HeroIdentity?.PlayerName;
            if (string.IsNullOrWhiteSpace(playerName))
            {
                playerName = GameManager.I?.HeroController?.Name;
            }

            return FormatDefaultPlayerTradeTitle(playerName);
        }

        /// <summary>
        /// A custom title is returned as is; the default marker becomes the default title for the
        /// listing owner, with an empty name if the owner is not found.
        /// </summary>
        private static string ResolvePlayerTradeTitle(PlayerTradeListing listing)
        {
            if (listing.Title != "__DEFAULT_STORE_TITLE__")
            {
                return listing.Title;
            }

            var owner = PurrNet.PlayerIdentity<Server.HeroIdentity>.TryGetPlayer(listing.Owner, out var identity)
                ? identity
                : null;
            return FormatDefaultPlayerTradeTitle(owner != null ? owner.PlayerName : string.Empty);
        }

        /// <summary>
        /// Puts the name into the localized default store-name template; null becomes an empty
        /// string.
        /// </summary>
        private static string FormatDefaultPlayerTradeTitle(string playerName)
        {
            return string.Format(
                LocalizationManager.TranslateKey(LockitKey.private_store_name_deffault),
                playerName ?? string.Empty);
        }

        /// <summary>
        /// Maps a screen point to the grid under it, checking the sale viewport before the bag
        /// viewport, and returns null when outside both.
        /// </summary>
        public GridLayoutGroup ResolveDropGrid(Vector2 screenPoint)
        {
            // A scroll view without a viewport uses its own rect.
            var saleViewport = saleScroll.viewport != null ? saleScroll.viewport : saleScroll.transform as RectTransform;
            if (saleViewport != null &&
                RectTransformUtility.RectangleContainsScreenPoint(saleViewport, screenPoint))
            {
                return gridSale;
            }

            var bagViewport = bagScroll.viewport != null ? bagScroll.viewport : bagScroll.transform as RectTransform;
            if (bagViewport != null &&
                RectTransformUtility.RectangleContainsScreenPoint(bagViewport, screenPoint))
            {
                return gridBag;
            }

            return null;
        }

        public override void OnStartShow()
        {
            base.OnStartShow();
            // Re-registers the help buttons that OnStartHide removed, and starts with the panel
            // hidden.
            SetupHelpInfo(true);
        }
        /// <summary>
        /// Registers the help listeners, removing each one first so that repeated calls never add
        /// duplicates.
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

        /// <summary>
        /// Uses the logical flag, so a toggle during a hide animation shows the panel again.
        /// </summary>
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
        /// Slides the help panel to x = 0 while fading it in, after making it clickable.
        /// </summary>
        private void ShowHelpInfo()
        {
            // Ensures the buttons are registered even if the panel is opened before OnStartShow.
            SetupHelpInfo(false);

            if (helpInfoRoot == null || helpInfoCanvasGroup == null)
            {
                return;
            }

            // Already visible (or showing): only input is restored.
            if (_isHelpInfoVisible)
            {
                helpInfoCanvasGroup.interactable = true;
                helpInfoCanvasGroup.blocksRaycasts = true;
                return;
            }

            // Any running hide tween is stopped first so two tweens never move the panel at once.
            KillHelpInfoSequence();

            helpInfoCanvasGroup.interactable = true;
            helpInfoCanvasGroup.blocksRaycasts = true;

            _isHelpInfoVisible = true;
            _helpInfoSequence = DOTween.Sequence()
                .Append(helpInfoRoot.DOAnchorPosX(GetHelpInfoAnchoredX(true), HelpInfoAnimationDuration).SetEase(Ease.OutCubic))
                .Join(helpInfoCanvasGroup.DOFade(1f, HelpInfoAnimationDuration).SetEase(Ease.OutQuad))
                .OnKill(() => _helpInfoSequence = null)
                .OnComplete(() => _helpInfoSequence = null);
        }

        private void HideHelpInfo()
        {
            HideHelpInfoInternal(true);
        }

        /// <summary>
        /// Hides the help panel, animated or instantly; onComplete runs once the panel is hidden,
        /// or at once when there is nothing to animate.
        /// </summary>
        private void HideHelpInfoInternal(bool animate, DG.Tweening.TweenCallback onComplete = null)
        {
            if (helpInfoRoot == null || helpInfoCanvasGroup == null)
            {
                onComplete?.Invoke();
                return;
            }

            // An already hidden panel is snapped to its hidden state in case a tween left it
            // part-way.
            if (!_isHelpInfoVisible)
            {
                SetHelpInfoStateInstant(false);
                onComplete?.Invoke();
                return;
            }

            KillHelpInfoSequence();

            // Input is blocked as soon as hiding starts, before the fade ends.
            helpInfoCanvasGroup.interactable = false;
            helpInfoCanvasGroup.blocksRaycasts = false;

            if (!animate)
            {
                SetHelpInfoStateInstant(false);
                onComplete?.Invoke();
                return;
            }

            // The flag changes before the animation, so ToggleHelpInfo treats the panel as hidden
            // while it slides out.
            _isHelpInfoVisible = false;
            _helpInfoSequence = DOTween.Sequence()
                .Append(helpInfoRoot.DOAnchorPosX(GetHelpInfoAnchoredX(false), HelpInfoAnimationDuration).SetEase(Ease.InCubic))
                .Join(helpInfoCanvasGroup.DOFade(0f, HelpInfoAnimationDuration).SetEase(Ease.InQuad))
                .OnKill(() => _helpInfoSequence = null)
                .OnComplete(() =>
                {
                    _helpInfoSequence = null;
                    onComplete?.Invoke();
                });
        }

        /// <summary>
        /// Puts the panel straight into its final position, alpha, input state and flag, without a
        /// tween.
        /// </summary>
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

        /// <summary>
        /// Visible at x = 0; hidden is offset by the panel's own width, for example 300 for a
        /// 300-wide panel, which moves it out of view to the right.
        /// </summary>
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

        /// <summary>
        /// Stops the current help tween; the explicit null also covers the case where OnKill has
        /// not cleared it.
        /// </summary>
        private void KillHelpInfoSequence()
        {
            if (_helpInfoSequence != null)
            {
                _helpInfoSequence.Kill();
                _helpInfoSequence = null;
            }
        }

        /// <summary>
        /// Closes the window, but first lets an open help panel finish sliding out.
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
        /// Detaches the help listeners and stops any running tween when the object is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            RemoveHelpInfoButtonListeners();
            KillHelpInfoSequence();
        }
    }
}
