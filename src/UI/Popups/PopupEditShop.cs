/*
 * Runs a shop listing popup that collects a quantity and a unit price in two integer fields,
 * sharing one on-screen keyboard. Initialize must be called first to wire the fields, button and
 * keyboard. The keyboard types into whichever field was last selected, and the first key after a
 * selection or clear replaces the field's text. Every text change recalculates the displayed
 * total. OK clamps the quantity against both a maximum count and a maximum total price, then
 * closes the popup and passes the count and price to the callback.
 */
using System;
using NorroVel.Windows;
using Menu;
using TMPro;
using UI.UIControll;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popups
{
    using Item = Menu.Item;
    public sealed class PopupEditShop : BaseWindow
    {
        [SerializeField] private Button buttonOk;
        [SerializeField] private TMP_InputField countInput;
        [SerializeField] private TMP_InputField priceInput;
        [SerializeField] private UiKeyBoard keyBoard;
        [SerializeField] private TMP_Text windowTitleLabel;
        [SerializeField] private TMP_Text descriptionLabel;
        [SerializeField] private TMP_Text gradeLabel;
        [SerializeField] private RawImage itemImage;
        [SerializeField] private TMP_Text countMoney;

        private Action<int, int> _action;
        /// <summary>
        /// This is the field that keyboard presses write into. It starts as the count field and
        /// switches when either field is selected.
        /// </summary>
        private TMP_InputField _activeNumberInput;
        private int _maxCount;
        private long _maxTotalPrice;
        private bool _isClick;
        /// <summary>
        /// When true, the next digit overwrites the active field instead of being appended to it.
        /// </summary>
        private bool _replaceNumberOnNextKey;

        public void Initialize(
            Action<int, int> action,
            Item item,
            int maxCount,
            int initialPrice,
            string windowTitle,
            long maxTotalPrice = long.MaxValue)
        {
            _action = action;
            // The limits are normalised so that maxCount is at least 1 and maxTotalPrice is never
            // negative. A maxTotalPrice of 0 makes every OK press end with a count of 0, which is
            // rejected.
            _maxCount = Mathf.Max(1, maxCount);
            _maxTotalPrice = Math.Max(0L, maxTotalPrice);
            _activeNumberInput = countInput;
            _replaceNumberOnNextKey = true;

            buttonOk.onClick.AddListener(OnOkClicked);
            countInput.onSelect.AddListener(OnCountSelected);
            priceInput.onSelect.AddListener(OnPriceSelected);
            countInput.onValueChanged.AddListener(OnNumberValueChanged);
            priceInput.onValueChanged.AddListener(OnNumberValueChanged);
            keyBoard.Initialize(OnNumberClicked, ClearActiveNumber, true);

            countInput.contentType = TMP_InputField.ContentType.IntegerNumber;
            priceInput.contentType = TMP_InputField.ContentType.IntegerNumber;
            countInput.text = "1";
            // The price field starts at the given price, raised to 1 if it is lower, so the first
            // total shown is price × 1.
            priceInput.text = Mathf.Max(1, initialPrice).ToString();

            windowTitleLabel.text = windowTitle ?? string.Empty;
            itemImage.texture = item?.item_Img;
            descriptionLabel.text = item?.GetDescriptionWithParameters() ?? string.Empty;
            gradeLabel.text = GetGradeLabelText(item);
            RefreshTotalMoney();
        }

        private void OnOkClicked()
        {
            if (_isClick
                || !TryReadPositiveNumber(countInput, out int count)
                || !TryReadPositiveNumber(priceInput, out int price))
            {
                return;
            }

            count = Mathf.Min(count, _maxCount);
            // The count is capped by how many units the budget allows. For example, with a
            // maxCount of 50, a maxTotalPrice of 1000, a price of 30 and an entered count of 40,
            // the result is min(40, 50) = 40, then min(40, 1000 / 30 = 33) = 33.
            count = (int)Math.Min(count, _maxTotalPrice / price);

            // A price above maxTotalPrice makes the division 0, so the popup stays open.
            if (count <= 0)
                return;

            // The clamped count is written back so the field matches what is submitted.
            countInput.text = count.ToString();
            _isClick = true;
            var action = _action;
            Close(() => { action?.Invoke(count, price); });
        }

        private void OnCountSelected(string _)
        {
            SelectNumberInput(countInput);
        }

        private void OnPriceSelected(string _)
        {
            SelectNumberInput(priceInput);
        }

        private void OnNumberValueChanged(string _)
        {
            RefreshTotalMoney();
        }

        private void SelectNumberInput(TMP_InputField input)
        {
            _activeNumberInput = input;
            _replaceNumberOnNextKey = true;
        }

        private void OnNumberClicked(int number)
        {
            if (_activeNumberInput == null)
                return;

            if (_replaceNumberOnNextKey)
            {
                _activeNumberInput.text = number.ToString();
                _replaceNumberOnNextKey = false;
                return;
            }

            // Appending stops at 10 characters. A 10-digit value above int.MaxValue fails to
            // parse, so the total shows 0 and OK is ignored.
            if (_activeNumberInput.text.Length < 10)
                _activeNumberInput.text += number;
        }

        private void ClearActiveNumber()
        {
            if (_activeNumberInput == null)
                return;

            // Clearing resets the field to "1", and the next key press replaces that value.
            _activeNumberInput.text = "1";
            _replaceNumberOnNextKey = true;
        }

        private static bool TryReadPositiveNumber(TMP_InputField input, out int value)
        {
            // A parse failure and a non-positive value are treated the same way.
            return int.TryParse(input.text, out value) && value > 0;
        }

        private void RefreshTotalMoney()
        {
            if (!TryReadPositiveNumber(countInput, out int count)
                || !TryReadPositiveNumber(priceInput, out int price))
            {
                // Either field being invalid shows a total of 0 rather than leaving a stale value.
                Helpers.AdenaFormatter.SetText(countMoney, 0);
                return;
            }

            // The count is widened to long before multiplying, so large counts and prices do not
            // overflow int.
            Helpers.AdenaFormatter.SetText(countMoney, (long)count * price);
        }

        private static string GetGradeLabelText(Item item)
        {
            // A null item or a non-equipment item gets no grade text. Otherwise the grade maps to
            // a sprite index, so BGrade gives "Grade\n<sprite=3>".
            if (item == null || item.equipment_Type == Game.Slot.Enum.EquipmentType.Null)
                return string.Empty;

            var gradeSpriteTag = item.grade switch
            {
                Game.Slot.Enum.ItemGrade.NoGrade => "<sprite=0>",
                Game.Slot.Enum.ItemGrade.DGrade => "<sprite=1>",
                Game.Slot.Enum.ItemGrade.CGrade => "<sprite=2>",
                Game.Slot.Enum.ItemGrade.BGrade => "<sprite=3>",
                Game.Slot.Enum.ItemGrade.AGrade => "<sprite=4>",
                _ => string.Empty
            };

            return string.IsNullOrEmpty(gradeSpriteTag) ? string.Empty : $"Grade\n{gradeSpriteTag}";
        }

        private void OnDestroy()
        {
            // Only the handlers this class registered are removed, leaving any other listeners on
            // the same events in place.
            buttonOk.onClick.RemoveListener(OnOkClicked);
            countInput.onSelect.RemoveListener(OnCountSelected);
            priceInput.onSelect.RemoveListener(OnPriceSelected);
            countInput.onValueChanged.RemoveListener(OnNumberValueChanged);
            priceInput.onValueChanged.RemoveListener(OnNumberValueChanged);
        }
    }
}
