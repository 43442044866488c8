/*
 * Shows one possible drop as an item icon plus either its maximum count or its drop chance as a
 * percentage, and opens the item hint on click or through a cursor hint trigger. Both initializers
 * capture the label's original color first, so SetContentView can restore it.
 */
using Assets.Script.UI.Popups;
using Client.VContainer;
using Menu;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

namespace UI.Item
{
    public class DropItemInfo: MonoHelper
    {
        [Inject] public ItemData ItemsData { get; set; }
        
        private Menu.Item _item;
        [SerializeField] private TextMeshProUGUI countItem;
        [SerializeField] private Button hintButton;
        [SerializeField] private RawImage iconItem;
        private Color _defaultCountColor;
        private bool _countColorCached;
        private CursorHintTrigger _cursorHint;

        public void Initialized(Menu.Item item, int minCount, int maxCount)
        {
            CacheDefaultCountColor();
            _item = item;
            SetContentImg();
            // Only maxCount is displayed, formatted by AdenaFormatter.
            Helpers.AdenaFormatter.SetText(countItem, maxCount, true);
            hintButton.onClick.AddListener(HintClick);
            BindCursorHint();
        }

        public void Initialized(Menu.Item item, float percent)
        {
            CacheDefaultCountColor();
            _item = item;
            SetContentImg();
            SetContentView(percent);
            hintButton.onClick.AddListener(HintClick);
            BindCursorHint();
        }

        private void SetContentImg()
        {
            // An item id of 0 or below leaves the icon with whatever texture it already has.
            if (_item==null || _item.item_ID <= 0 || iconItem == null)
            {
                return;
            }
            iconItem.texture = _item.item_Img;
        }
        
        private void SetContentView(float percent)
        {
            if (_item == null || _item.item_ID <= 0 || countItem == null)
            {
                return;
            }

            countItem.color = _defaultCountColor;
            // Larger chances get fewer decimals: 12.345 shows "12.3", 0.5 shows "0.50", 0.05 shows
            // "0.050", and anything at or below 0.00999, such as 0.005, shows "0.005".
            if (percent >= 10)
            {
                countItem.text = $"{percent:0.0}";
            }
            else if(percent > 0.0999)
            {
                countItem.text = $"{percent:0.00}";
            }
            else if(percent > 0.00999)
            {
                countItem.text = $"{percent:0.000}";
            }
            else
            {
                countItem.text = $"{percent:0.000}";
            }
        }

        private void CacheDefaultCountColor()
        {
            // Runs once per object, so the first color seen stays the default even if the label is
            // recolored later.
            if (_countColorCached || countItem == null)
            {
                return;
            }

            _defaultCountColor = countItem.color;
            _countColorCached = true;
        }

        private void OnDestroy()
        {
            hintButton.onClick.RemoveListener(HintClick);
        }
        
        void HintClick()
        {
            if (CursorHintTrigger.UsesCursor)
            {
                return;
            }

            // The popup gets a fresh lookup by id from ItemsData rather than the stored item.
            WindowsManager.Open<PopupHint>().Initialized(ItemsData.Get_Item(_item.item_ID));
        }

        void BindCursorHint()
        {
            if (_cursorHint == null)
            {
                // Added once and reused on later initializations.
                _cursorHint = hintButton.gameObject.AddComponent<CursorHintTrigger>();
            }

            _cursorHint.Bind(WindowsManager, InitializeCursorHint);
        }

        void InitializeCursorHint(PopupHint window)
        {
            window.Initialized(ItemsData.Get_Item(_item.item_ID));
        }
    }
}
