/*
 * Shows one craftable item with its name, type, description, required resources and the player's
 * MP against the craft cost, and sends craft requests. Initialize must supply the crafting manager
 * and bag progress before SetView. SetView clears both grids, fills the placeholder and resource
 * cells, and refreshes the MP slider and scroll state. Seven inventory and status events,
 * subscribed in Start and removed in OnDestroy, rerun UpdateItemCount so owned counts and MP stay
 * current. The craft button checks bag space and MP, then awaits one request at a time and logs
 * the outcome.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Game.Bag;
using Game.Core.Interface;
using Game.Craft;
using Game.Slot;
using Menu;
using SaveData;
using DataStorage = SaveData.DataStorage;
using UI.Message;
using UnityEngine;
using UnityEngine.UI;
using NorroVel.Localizations;
using NorroVel.Tools.Extensions;
using TMPro;
using Random = UnityEngine.Random;

public class PopupCraftContainer : Client.VContainer.MonoHelper
{
    private Menu.Item _item;
    [SerializeField] TMP_Text nameText;
    [SerializeField] TMP_Text typeText;
    [SerializeField] TMP_Text descriptionText;

    [SerializeField] ScrollRect scroll;
    //Resources
    [SerializeField] GridLayoutGroup grid;
    [SerializeField] GridLayoutGroup gridEmpty;

    [SerializeField] CraftItem itemPrefab;
    [SerializeField] GameObject emptyItemPrefab;

    [SerializeField] LayoutElement emptyItemLayoutElement;
    [SerializeField] LayoutElement itemLayoutElement;

    [SerializeField] CraftItem craftItem;

    [SerializeField] Slider mpCostSlider;
    [SerializeField] TMP_Text mpCostSliderText;
    [SerializeField] private Button craftButton;

    private const int MaxEmptyCount = 12;

    private DataStorage.BagProgress BagProgress { get; set; }
    private CraftingManager CraftingManager { get; set; }

    /// <summary>
    /// Resource cells built by SetViewResources; stays null until the first SetView, so
    /// UpdateItemCount returns early before then.
    /// </summary>
    List<CraftItem> _currentResourcesItems;
    /// <summary>
    /// Set while a craft request is awaited so further clicks return early; cleared in the finally
    /// block.
    /// </summary>
    private bool _craftRequestPending;

    private void Start()
    {
        E.RemoteEquipItem += UpdateItemCount;
        E.DropItem += UpdateItemCount;
        E.PickUpItem += UpdateItemCount;
        E.SellItem += UpdateItemCount;
        E.PutEquipItem += UpdateItemCount;
        E.UsedItem += UpdateItemCount;
        E.ChangePlayerStatus += UpdateItemCount;

        craftButton.onClick.AddListener(OnClickCraftButton);
    }

    private void OnClickCraftButton()
    {
        // Forget starts the async handler from the void button listener without awaiting it.
        OnClickCraftButtonAsync().Forget();
    }

    private async UniTaskVoid OnClickCraftButtonAsync()
    {
        // Checks first that the bag can hold countCrafted of the result; both early exits here and
        // below leave the button and pending flag untouched.
        if (!global::Game.GameManager.I.DropService.CheckFreeBagItem(_item.item_ID, _item.countCrafted))
        {
            GLog.I.ShowErrorPopup(LocalizationExtensions.Translate(LockitKey.not_enough_space_in_bag_desc),
                LocalizationExtensions.Translate(LockitKey.not_enough_space_in_bag_title));
            return;
        }

        // Compares current MP with the recipe cost locally, e.g. 30 MP against a cost of 40 stops
        // here with an error popup.
        if (global::Game.GameManager.I.PlayerStatus.statusCal.mp < _item.mpCraftCost)
        {
            WindowsManager.Open<Assets.Script.UI.Popups.PopupMessage>()
                .InitPopup(Assets.Script.UI.Popups.PopupMessage.TypeMessage.Error,
                    LocalizationExtensions.Translate(LockitKey.not_enough_mp_craft_desc),
                    LocalizationExtensions.Translate(LockitKey.not_enough_mp_craft_title));
            return;
        }

        // This check comes after the two validations, so clicks during a request can still show
        // those popups.
        if (_craftRequestPending)
        {
            return;
        }

        // The flag and the disabled button together keep one request in flight until finally
        // restores them.
        _craftRequestPending = true;
        craftButton.interactable = false;

        CraftingManager.CraftResult craftResult;
        try
        {
            craftResult = await CraftingManager.TryCraftAsync(_item.ItemId);
        }
        catch (Exception)
        {
            // Any exception from the request is handled as a rejection, so the player gets the
            // not-enough-items popup.
            craftResult = CraftingManager.CraftResult.Rejected;
        }
        finally
        {
            // Unity's bool conversion is false once this component is destroyed, which can happen
            // during the await, so the flag and button are only restored while it still exists.
            if (this)
            {
                _craftRequestPending = false;
                craftButton.interactable = true;
            }
        }

        // Checked again after the await because the component may be gone by now and the code
        // below reads _item.
        if (!this || _item == null)
        {
            return;
        }

        if (craftResult.Accepted)
        {
            // MP is deducted for every accepted request, whether the craft succeeded or failed;
            // ChangePlayerStatus then reruns UpdateItemCount, which refreshes the slider.
            global::Game.GameManager.I.PlayerStatus.statusCal.mp -= _item.mpCraftCost;
            E.OnChangePlayerStatus();
            GLog.I?.AddMessages(GLogMessageType.Craft,
                LocalizationManager.TranslateKey(craftResult.Success ? LockitKey.log_mess_craft_success : LockitKey.log_mess_craft_failed),
                new List<object>
                {
                    _item.countCrafted,
                    _item.item_Name
                }, craftResult.Success ? Color.green : Color.yellow);
        }
        else
        {
            // A rejected request costs no MP; it is both logged and shown as an error popup.
            GLog.I?.AddMessages(GLogMessageType.Validation,
                LocalizationManager.TranslateKey(LockitKey.log_mess_craft_rejected), new List<object> { _item.item_Name }, Color.yellow);
            GLog.I.ShowErrorPopup(LocalizationExtensions.Translate(LockitKey.not_enough_items_for_craft_desc),
                LocalizationExtensions.Translate(LockitKey.not_enough_items_for_craft_title));
        }
    }

    public void Initialize(CraftingManager craftingManager, DataStorage.BagProgress bagProgress)
    {
        CraftingManager = craftingManager;
        BagProgress = bagProgress;
    }

    public void SetView(Menu.Item item)
    {
        _item = item;
        ClearViewResources();

        nameText.text = _item.item_Name;
        typeText.text = item.item_Type.Translate();
        descriptionText.text = item.GetDescriptionWithParameters();

        // The result cell opens the item hint on click, the same as each resource cell.
        craftItem.Initialized(_item, OnCraftItemClicked);

        craftItem.SetCount(_item.countCrafted);
        SetViewEmpty();
        SetViewResources();

        ChangeSliderValue();
        SetScroll();
    }

    private void OnCraftItemClicked(Menu.Item item)
    {
        if (Assets.Script.UI.Popups.CursorHintTrigger.UsesCursor)
        {
            return;
        }

        WindowsManager.Open<Assets.Script.UI.Popups.PopupHint>().Initialized(item);
    }

    /// <summary>
    /// Empty placeholders: the required count rounded down to a multiple of 4, but never fewer than
    /// 12. For example, 18 needs gives 16 and 5 needs gives 12. gridEmpty is cleared beforehand by
    /// ClearViewResources.
    /// </summary>
    private void SetViewEmpty()
    {
        if (_item == null) return;
        for (int i = 0; i < Mathf.Max((_item.requiredItems.Count / 4) * 4, MaxEmptyCount); i++)
        {
            var go = PurrNet.UnityProxy.Instantiate(emptyItemPrefab, gridEmpty.transform, true);
            go.name = i.ToString();
            // Forces local scale to one so a cell keeps its prefab size inside the grid.
            go.transform.localScale = Vector3.one;
        }
    }

    private void SetViewResources()
    {
        if (_item == null) return;
        // Enabled only above 16 resources here; SetScroll, called later in SetView, sets it again
        // with its own threshold.
        scroll.enabled = _item.requiredItems.Count > 4 * 4;

        _currentResourcesItems = new List<CraftItem>();
        foreach (var index in _item.requiredItems)
        {
            // Each requirement pairs an itemID with the amount needed; the owned amount comes from
            // BagProgress, so Initialize must have run first.
            var item = Menu.ItemData.instance.Get_Item(index.itemID);
            var go = PurrNet.UnityProxy.Instantiate(itemPrefab, grid.transform);
            go.name = item.item_Name;
            go.Initialized(item, OnCraftItemClicked);
            var bagItem = BagProgress.GetBag(item.item_ID);
            // A missing bag entry counts as zero owned, and the owned amount is clamped into int
            // range before display.
            go.SetCount(index.amount, BagInventoryHelper.ClampToInt(bagItem?.item_amount ?? 0));
            _currentResourcesItems.Add(go);
        }
    }

    private void UpdateItemCount()
    {
        // Events can fire before any SetView or after destruction; both cases return here.
        if (!this || _item == null || _currentResourcesItems == null)
        {
            return;
        }

        ChangeSliderValue();
        foreach (var item in _currentResourcesItems)
        {
            // Skips cells that are destroyed or hold no item; only owned counts are refreshed, and
            // the required amounts stay as set.
            if (item == null || item.Item == null)
            {
                continue;
            }

            var bagItem = BagProgress.GetBag(item.Item.item_ID);
            item.UpdateCount(BagInventoryHelper.ClampToInt(bagItem?.item_amount ?? 0));
        }
    }

    private void ChangeSliderValue()
    {
        if (mpCostSlider == null || mpCostSliderText == null || _item == null)
        {
            return;
        }

        if (global::Game.GameManager.I && global::Game.GameManager.I.PlayerStatus)
        {
            // Shows MP as a fraction of mpMax, e.g. 30 of 120 gives 0.25; the cast keeps the
            // fraction from being truncated when both values are integers.
            mpCostSlider.value = (float)global::Game.GameManager.I.PlayerStatus.statusCal.mp / global::Game.GameManager.I.PlayerStatus.mpMax;
            // Red when the cost exceeds current MP, e.g. cost 40 with 30 MP shows 40/30 in red;
            // equal values stay white.
            mpCostSliderText.color = _item.mpCraftCost > global::Game.GameManager.I.PlayerStatus.statusCal.mp ? Color.red : Color.white;
            mpCostSliderText.text = $"{_item.mpCraftCost}/{(global::Game.GameManager.I.PlayerStatus.statusCal.mp)}";
        }
    }

    /// <summary>
    /// The resource grid and the empty grid are cleared; Destroy is deferred, so old children stay
    /// until the frame ends.
    /// </summary>
    private void ClearViewResources()
    {
        foreach (Transform child in grid.transform)
            PurrNet.UnityProxy.Destroy(child.gameObject);
        foreach (Transform child in gridEmpty.transform)
            PurrNet.UnityProxy.Destroy(child.gameObject);
    }

    void SetScroll()
    {
        // Scrolling and the scrollbar turn on from 12 resource cells up; this reads
        // _currentResourcesItems, so it must run after SetViewResources.
        bool state = _currentResourcesItems.Count >= 12;
        scroll.enabled = state;
        scroll.verticalScrollbar.gameObject.SetActive(state);
    }

    private void OnDestroy()
    {
        // Removes the same seven handlers added in Start, so the events no longer call into this
        // destroyed component.
        E.RemoteEquipItem -= UpdateItemCount;
        E.DropItem -= UpdateItemCount;
        E.PickUpItem -= UpdateItemCount;
        E.SellItem -= UpdateItemCount;
        E.PutEquipItem -= UpdateItemCount;
        E.UsedItem -= UpdateItemCount;
        E.ChangePlayerStatus -= UpdateItemCount;

        craftButton.onClick.RemoveListener(OnClickCraftButton);
    }
}
