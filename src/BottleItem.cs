/*
 * Shows one consumable Bag entry as an icon with its amount and sends clicks to the action bar.
 * Initialize stores the entry, draws it and attaches the click listener, and OnDestroy removes
 * that listener. A click is rejected if the entry has no id, no amount or a Null bottle type.
 * Otherwise it is passed to ActionBarPanel.I.TryUseEntry as a Consumable, with trace logs at each
 * stage. TryRefreshFromInventory swaps in the current matching entry from GameManager.I.BagItems.
 */
using Game.Bag;
using Game.Slot.Enum;
using TMPro;
using Helpers;
using UnityEngine;
using UnityEngine.UI;

public class BottleItem : Client.VContainer.MonoHelper
{
    private Bag _item;
    [SerializeField] private Button button;
    [SerializeField] private RawImage iconImage;
    [SerializeField] private TextMeshProUGUI labelCount;

    public int ItemId
    {
        // Returns 0 when no entry is set.
        get { return _item?.item_id ?? 0; }
    }

    public void Initialize(Bag item)
    {
        _item = item;
        RefreshView();
        button.onClick.AddListener(OnClickButton);
    }

    private void OnClickButton()
    {
        Debug.Log(
            "[ACTION_BAR_TRACE] side=client stage=ui.click entryType=Consumable " +
            "itemId=" + (_item?.item_id ?? 0) +
            " amount=" + (_item?.item_amount ?? 0) +
            " bottleType=" + (_item != null ? _item.typeBottle : BottleType.Null), this);

        if (_item == null || _item.item_id <= 0 || _item.item_amount <= 0 || _item.typeBottle == BottleType.Null)
        {
            Debug.LogWarning("[ACTION_BAR_TRACE] side=client stage=ui.rejected entryType=Consumable reason=invalid_item", this);
            return;
        }

        ActionBarPanel panel = ActionBarPanel.I;
        // Is false both when no panel exists and when the panel declines the entry.
        bool dispatched = panel != null &&
                          panel.TryUseEntry(SaveData.DataStorage.ActionBarEntryType.Consumable, ItemId);

        Debug.Log(
            "[ACTION_BAR_TRACE] side=client stage=ui.dispatch entryType=Consumable " +
            "itemId=" + ItemId +
            " panelAvailable=" + (panel != null) +
            " dispatched=" + dispatched, this);

        // _item is the same reference as before the dispatch, so this redraws its current amount.
        // If the amount fell to 0, the old view stays as it was.
        if (_item != null && _item.item_id > 0 && _item.item_amount > 0 && _item.typeBottle != BottleType.Null)
        {
            RefreshView();
        }
    }

    public bool TryRefreshFromInventory()
    {
        // Refuses to look up stale or empty entries, leaving the view untouched.
        if (_item == null || _item.item_id <= 0 || _item.item_amount <= 0 || _item.typeBottle == BottleType.Null)
        {
            return false;
        }

        Bag currentItem;
        if (!TryResolveCurrentInventoryItem(_item.item_id, out currentItem))
        {
            return false;
        }

        _item = currentItem;
        RefreshView();
        return true;
    }

    /// <summary>
    /// Returns the first BagItems entry with the same id, a positive amount and a non-Null bottle
    /// type. It returns false with item null when GameManager or its list is missing, or when
    /// nothing matches.
    /// </summary>
    private static bool TryResolveCurrentInventoryItem(int itemId, out Bag item)
    {
        item = null;
        var items = Game.GameManager.I?.BagItems;
        if (items == null)
        {
            return false;
        }

        for (int i = 0; i < items.Count; i++)
        {
            Bag candidate = items[i];
            if (candidate == null)
            {
                continue;
            }

            if (candidate.item_id != itemId || candidate.item_amount <= 0 || candidate.typeBottle == BottleType.Null)
            {
                continue;
            }

            item = candidate;
            return true;
        }

        return false;
    }

    private void RefreshView()
    {
        // Needs a non-null _item, which every call site guarantees except Initialize.
        iconImage.texture = Menu.ItemData.instance.Get_Item(_item.item_id).item_Img;
        labelCount.text = _item.item_amount.ToString();
    }
    
    private void OnDestroy(){
        button.onClick.RemoveListener(OnClickButton);
    }
}
