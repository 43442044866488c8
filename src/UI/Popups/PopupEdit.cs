/*
 * Runs a quantity-entry popup for an item: either a sale/drop dialog that shows the item's details
 * and a running total price, or a plain number-entry dialog with no price. An Initialize variant
 * must be called first; it wires the OK button, the on-screen keyboard and the input field's
 * change listener to the handlers below. Every path that changes the count goes through
 * OnChangeInputFiled, which keeps the text at a whole number of at least 1 and refreshes the price
 * line. OK hands the chosen count to the stored callback through Close. Hiding without a confirmed
 * OK runs the optional cancel callback instead.
 */
using System;
using NorroVel.Windows;
using Menu;
using TMPro;
using UI.UIControll;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popups {
using Item = Menu.Item;
public class PopupEdit : BaseWindow
{
    [SerializeField] private Button buttonOk;
    [SerializeField] private TMP_InputField countLabel;
    [SerializeField] private UiKeyBoard _keyBoard;

    [SerializeField] private TMP_Text _nameLabel;
    [SerializeField] private TMP_Text _descLabel;
    [SerializeField] private TMP_Text _priceLabel;
    [SerializeField] private TMP_Text _gradeLabel;
    [SerializeField] private RawImage _image;

    private Action<int> _action;
    private Action<int, Game.Core.Interface.IPurchasable> _actionSale;


    private Game.Core.Interface.IPurchasable _item;
    
    /// <summary>
    /// Set once OK is accepted, so repeat clicks are ignored and OnStartHide knows the popup was
    /// confirmed rather than cancelled.
    /// </summary>
    private bool _isClick;

    private Action _onCancel;
    
    private Menu.Item _itemData;

    private bool _isClear;
    private bool _isDrop;
    private Color _defaultPriceColor;
    private bool _priceColorCached;
    private Action<int> _numberAction;
    private bool _isNumberEntry;

    public void Initialize(Action<int, Game.Core.Interface.IPurchasable> action, Game.Core.Interface.IPurchasable item, bool isClear = true, bool isDrop = false, string descriptionOverride = null, Action onCancel = null)
    {
        // The label's starting colour is saved here so drop mode can restore it. InitializeNumber
        // never calls this, because it does not recolour the label.
        CacheDefaultPriceColor();
        _actionSale = action;
        _onCancel = onCancel;
        _item = item;
        _isClear = isClear;
        _isDrop = isDrop;
        buttonOk.onClick.AddListener(OkClickSale);
        _keyBoard.Initialize(OnClickKeyboardNumber, OnClickKeyboardAll, _isClear);
            
        // The item row is looked up by id and may be null, so every field read from it uses
        // null-conditional access.
        _itemData = ItemData.instance?.Get_Item(item.ItemId);
        _image.texture = _itemData?.item_Img;
        _nameLabel.text = _itemData?.ItemName;
        _descLabel.text = descriptionOverride ?? _itemData?.GetDescriptionWithParameters();
        if (_gradeLabel != null)
        {
            _gradeLabel.text = GetGradeLabelText(_itemData);
        }
        // The unit price comes from the purchasable first, then the item row, then 0. The quantity
        // starts at 1, so this value is also the total.
        if (_isDrop is false)
            Helpers.AdenaFormatter.SetText(_priceLabel,_item?.Price ?? _itemData?.price ?? 0);
        else
        {
            _priceLabel.color = _defaultPriceColor;
            _priceLabel.text = $"Drop {1} items";;
        }
        
        countLabel.text = "1";
        countLabel.onValueChanged.AddListener(OnChangeInputFiled);
    }

    public void InitializeNumber(Action<int> action, Item item, string description, int initialValue = 1)
    {
        // This flag makes OnChangeInputFiled skip the price update, since this mode only collects
        // a number.
        _isNumberEntry = true;
        _numberAction = action;
        _itemData = item;
        _isClear = true;

        buttonOk.onClick.AddListener(OkClickNumber);
        _keyBoard.Initialize(OnClickKeyboardNumber, OnClickKeyboardAll, true);

        _image.texture = item?.item_Img;
        _nameLabel.text = item?.ItemName;
        _descLabel.text = description ?? string.Empty;
        _gradeLabel.text = GetGradeLabelText(item);
        _priceLabel.text = string.Empty;

        countLabel.text = Mathf.Max(1, initialValue).ToString();
        countLabel.onValueChanged.AddListener(OnChangeInputFiled);
    }

    private void OkClickNumber()
    {
        // Non-numeric, zero and negative entries are rejected here rather than clamped, so the
        // popup stays open.
        if (_isClick || !int.TryParse(countLabel.text, out int count) || count <= 0)
            return;

        _isClick = true;
        // The callback is copied into a local before it is handed to Close as the completion
        // action.
        var numberAction = _numberAction;
        Close(() => { numberAction?.Invoke(count); });
    }

   

    private void OkClickSale()
    {
        if (_isClick) return;
        
        if (int.TryParse(countLabel.text, out var count) is false)
        {
            return;
        }
        
        // Values below 1 are raised to 1 and written back, so the field shows what is actually
        // sent.
        count = Mathf.Max(count, 1);
        countLabel.text = count.ToString();
            
        _isClick = true;
        var saleAction = _actionSale;
        var item = _item;

       
        Close(() =>
        {
            saleAction?.Invoke(count, item);
        });
      
    }

    #region KeyBoard

    /// <summary>
    /// The first digit typed replaces the preset "1" instead of being appended to it.
    /// </summary>
    private bool _isFirstInput = true;
    
    private void OnClickKeyboardNumber(int number)
    {
        // A leading 0 is appended rather than replacing the text. Pressing 0 on a fresh "1" gives
        // "10", while pressing 5 gives "5" and then pressing 3 gives "53".
        if (!_isFirstInput || number == 0)
        {
            countLabel.text += number.ToString();
        }else
        {
            countLabel.text = number.ToString();
        }
        
        _isFirstInput = false;
        OnChangeInputFiled(countLabel.text);
    }

    private void OnChangeInputFiled(string number)
    {
        // Text that does not parse is left unchanged and the price is not refreshed.
        if (int.TryParse(number, out var count) is false)
        {
            return;
        }
        
        // The text is rewritten in normalised form, so "0" becomes "1" and "007" becomes "7".
        count = Mathf.Max(count, 1);
        countLabel.text = count.ToString();

        if (_isNumberEntry)
            return;

        // The total is computed in long to avoid int overflow. For example, a count of 3 at a unit
        // price of 250 shows 750. Drop mode shows "Drop 3 items" instead.
        if( _isDrop is false)
            Helpers.AdenaFormatter.SetText(_priceLabel, (long)count * (long)(_item?.Price ?? _itemData?.price ??  0));
        else
        {
            _priceLabel.color = _defaultPriceColor;
            _priceLabel.text = $"Drop {count} items";;
        }
    }

    private void CacheDefaultPriceColor()
    {
        if (_priceColorCached || _priceLabel == null)
            return;

        _defaultPriceColor = _priceLabel.color;
        _priceColorCached = true;
    }

    private void OnClickKeyboardAll()
    {
        // In clear mode this key resets the count to 1. Otherwise it fills in the full stack size
        // of a SaleItem or WarehouseItem, or 1 for any other purchasable.
        if (_isClear)
        {
            OnChangeInputFiled("1");
            return;
        }

        var count = _item switch
        {
            SaleItem saleItem => saleItem.ItemAmount,
            WarehouseItem warehouseItem => warehouseItem.ItemAmount,
            _ => 1
        };

        OnChangeInputFiled(count.ToString());
    }

    private static string GetGradeLabelText(Item item)
    {
        var gradeSpriteTag = GetGradeSpriteTag(item);
        return string.IsNullOrEmpty(gradeSpriteTag) ? string.Empty : $"Grade\n{gradeSpriteTag}";
    }

    private static string GetGradeSpriteTag(Item item)
    {
        // A null item, or one whose equipment type is Null, gets no grade text.
        if (item == null || item.equipment_Type == Game.Slot.Enum.EquipmentType.Null)
            return string.Empty;

        // Each grade maps to a sprite index in the text asset. For example, CGrade gives
        // "Grade\n<sprite=2>", and any unlisted grade gives an empty label.
        return item.grade switch
        {
            Game.Slot.Enum.ItemGrade.NoGrade => "<sprite=0>",
            Game.Slot.Enum.ItemGrade.DGrade => "<sprite=1>",
            Game.Slot.Enum.ItemGrade.CGrade => "<sprite=2>",
            Game.Slot.Enum.ItemGrade.BGrade => "<sprite=3>",
            Game.Slot.Enum.ItemGrade.AGrade => "<sprite=4>",
            _ => string.Empty
        };
    }

    #endregion

    public override void OnStartHide()
    {
        base.OnStartHide();
        // The callback is cleared before it is invoked, so it runs at most once. It is skipped
        // when an OK handler has already set _isClick.
        var cancel = _onCancel;
        _onCancel = null;
        if (_isClick is false)
            cancel?.Invoke();
    }

    private void OnDestroy()
    {
        countLabel.onValueChanged.RemoveAllListeners();
        buttonOk.onClick.RemoveAllListeners();
    }
}
}
