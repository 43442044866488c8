using System;
using Game.Bag;
using Game.Core.Interface;
using Game.Slot;
using Game.Slot.Enum;
using Helpers;
using SaveData;
using DataStorage = SaveData.DataStorage;
using UI.Popups;
using UnityEngine;
using UnityEngine.UI;
using VContainer;
#if UNITY_EDITOR
using UnityEditor;
#endif
using NorroVel.Localizations;
using TMPro;

public class BagItem : Client.VContainer.MonoHelper, IPurchasable, IHint, Helpers.IActionBarEntrySource
{
    [Inject]
    public Menu.ItemData ItemsData { get; set; }

    public int ItemId => _itemData?.item_ID ?? -1;
    public int Price => _itemData?.Price ?? -1;
    public string ItemName => _itemData?.ItemName ?? string.Empty;
    public DataStorage.ActionBarEntryType EntryType => DataStorage.ActionBarEntryType.Consumable;
    public int EntryId => item?.item_id ?? 0;
    public int TradeEntryKey { get; private set; }

    [SerializeField] RawImage iconItem;
    [SerializeField] TMP_Text countItem;
    [SerializeField] Material unavailableItemMaterial;
    private Menu.Item _itemData;
    [HideInInspector]
    public global::Game.Bag.Bag item;
    private bool _wasDragging;
    private Action<int> _getCountAction;
    private Color _defaultCountColor;
    private bool _countColorCached;
    private Action<BagItem> _clickAction;
    private long _displayUnitPrice;
    private bool _showUnitPriceOnly;
    private Material _defaultIconMaterial;
    private string _quantityProgress;
    public EquipmentType EquipmentType => _itemData.equipment_Type;

    private Assets.Script.UI.Popups.CursorHintTrigger _cursorHint;

    public void Initialize(global::Game.Bag.Bag bagItem)
    {
        Initialize(bagItem, null);
    }

    public void Initialize(global::Game.Bag.Bag bagItem, Action<BagItem> clickAction, long displayUnitPrice = 0, bool showUnitPriceOnly = false, int tradeEntryKey = 0, bool isUnavailable = false, string quantityProgress = null)
    {
        if (bagItem == null)
        {
            return;
        }

        _clickAction = clickAction;
        _displayUnitPrice = displayUnitPrice;
        _showUnitPriceOnly = showUnitPriceOnly;
        TradeEntryKey = tradeEntryKey;
        _quantityProgress = quantityProgress;
        if (iconItem != null && _defaultIconMaterial == null)
        {
            _defaultIconMaterial = iconItem.material;
        }
        if (!_countColorCached && countItem != null)
        {
            _defaultCountColor = countItem.color;
            _countColorCached = true;
        }

        item = bagItem;
        SetContentView(isUnavailable);
        BindCursorHint();
    }

    private void SetContentView(bool isUnavailable)
    {
        if (item is { item_id: > 0 })
        {
            _itemData = Menu.ItemData.instance?.Get_Item(item.item_id);
            if (_itemData == null)
            {
                return;
            }

            if (iconItem != null)
            {
                iconItem.texture = _itemData.item_Img;
                iconItem.enabled = true;
                iconItem.material = isUnavailable && unavailableItemMaterial != null
                    ? unavailableItemMaterial
                    : _defaultIconMaterial;
            }
        }

        if (countItem != null)
        {
            if (item.isEquip)
            {
                countItem.text = string.Empty;
                countItem.color = _defaultCountColor;
            }
            else if (_itemData != null && _itemData.gold)
            {
                countItem.text = string.Empty;
                countItem.color = _defaultCountColor;
            }
            else if (_displayUnitPrice > 0 && item.item_amount > 0)
            {
                var amount = _displayUnitPrice > long.MaxValue / item.item_amount
                    ? long.MaxValue
                    : _displayUnitPrice * item.item_amount;
                if (_showUnitPriceOnly)
                {
                    if (string.IsNullOrEmpty(_quantityProgress))
                    {
                        AdenaFormatter.SetText(countItem, _displayUnitPrice, true);
                    }
                    else
                    {
                        countItem.text = _quantityProgress + "\n" + AdenaFormatter.FormatAdena(_displayUnitPrice);
                        countItem.color = AdenaFormatter.GetAmountColor(_displayUnitPrice);
                    }
                    return;
                }

                AdenaFormatter.SetText(countItem, amount, true);
            }
            else
            {
                countItem.text = item.item_amount.ToString();
                countItem.color = _defaultCountColor;
            }
        }
    }

    public void OnDropItem()
    {
        if (_wasDragging || item == null) return;
        _wasDragging = true;

        if (item.item_amount > 1)
        {
            WindowsManager
                .Open<PopupEdit>()
                .Initialize((count, purchasable) =>
                {
                    if (count > 0 && count <= item.item_amount)
                    {
                        global::Game.GameManager.I?.DropService.Drop_Item(item,
                            transform.position + (Vector3.up * 1.5f), count);
                    }
                    else
                        E.OnDropItem();
                }, this, isDrop: true, onCancel: () =>
                {
                    _wasDragging = false;
                });
        }
        else
        {
            global::Game.GameManager.I?.DropService.Drop_Item(item,
                transform.position + (Vector3.up * 1.5f),
                BagInventoryHelper.ClampToInt(item.item_amount));
        }


    }

    public void HintClick()
    {
        if (_clickAction != null)
        {
            _clickAction(this);
            return;
        }

        if (Assets.Script.UI.Popups.CursorHintTrigger.UsesCursor)
        {
            return;
        }

        var hint = WindowsManager.Open<Assets.Script.UI.Popups.PopupHint>();
        var itemFullData = item != null ? ItemsData?.Get_Item(item.item_id) : null;
        if (hint != null && itemFullData != null)
        {
            hint.Initialized(itemFullData);
        }
    }

    public bool AddItemToBottleHotBar(Transform transformParent)
    {
        return ActionBarPanel.I != null && ActionBarPanel.I.TryPlace(this, transformParent);
    }

    private void BindCursorHint()
    {
        if (_cursorHint == null)
        {
            _cursorHint = gameObject.AddComponent<Assets.Script.UI.Popups.CursorHintTrigger>();
        }

        _cursorHint.Bind(WindowsManager, InitializeCursorHint);
    }

    private void InitializeCursorHint(Assets.Script.UI.Popups.PopupHint window)
    {
        window.Initialized(_itemData);
    }
}
