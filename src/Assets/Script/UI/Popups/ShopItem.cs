/*
 * One shop cell: Initialized shows the item's icon and price and wires its button, which opens a
 * PopupEdit quantity dialog and notifies the optional click callback. The dialog's confirm
 * callback checks count, bag space and money in that order. It shows an error popup and stops at
 * the first failure, and only after all checks pass does it ask the GameManager to buy.
 */
using Client.VContainer;
using Game.Core;
using NorroVel.Localizations;
using NorroVel.Windows;
using Menu;
using UI.Message;
using UI.Popups;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using VContainer;

namespace Assets.Script.UI.Popups
{
    public class ShopItem : MonoHelper
    {
        /// <summary>
        /// Filled by VContainer injection, and must be set before a purchase is confirmed.
        /// </summary>
        [Inject] public TransactionManager _transactionManager;
        [SerializeField] private Button hintButton;
        [SerializeField] protected RawImage texture;
        [SerializeField] private TMP_Text priceText;
        protected Menu.Item _item;
        protected System.Action<Menu.Item> _onClick;
        
        public Menu.Item Item => _item;
        
        public void Initialized(Menu.Item item, System.Action<Menu.Item> onClick = null)
        {
            _item = item;
            _onClick = onClick;
            // A null item leaves the previous view in place and wires no button.
            if (_item == null) return;
            
            SetView();

            hintButton.onClick.AddListener(OnClickShopItem);
        }

        private void SetView()
        {
            texture.enabled = true;
            texture.texture = ItemData.instance.Get_Item(_item.item_ID).item_Img;
            texture.uvRect = new Rect(Vector2.zero, Vector2.one);
            
            if (priceText)
            {
                Helpers.AdenaFormatter.SetText(priceText, _item.price);
            }
        }

        private void OnDestroy()
        {
            hintButton.onClick.RemoveListener(OnClickShopItem);
        }

        protected virtual void OnClickShopItem()
        {
            // PopupEdit calls OnItemTryToBuy back with the chosen count.
            WindowsManager.Open<PopupEdit>().Initialize(OnItemTryToBuy, _item);
            _onClick?.Invoke(_item);
        }

        private void OnItemTryToBuy(int count, global::Game.Core.Interface.IPurchasable item)
        {
            if (count <= 0)
            {
                GLog.I.ShowErrorPopup(ConstantsMess.MessErrorCountItem);
                return;
            }
            
            if(!global::Game.GameManager.I.DropService.CheckFreeBagItem(_item.item_ID, count))
            {
                GLog.I.ShowErrorPopup(LockitKey.not_enough_space_in_bag_desc.Translate(), LockitKey.not_enough_space_in_bag_title.Translate());
                return;
            }

            // The cost uses the price from the dialog's purchasable, not _item.price; price 150
            // and count 3 validate 450.
            if (!_transactionManager.ValidateMoney(item.Price * count))
            {
                GLog.I.ShowErrorPopup(ConstantsMess.MessNotEnoughMoney);
                return;
            }
            global::Game.GameManager.I.RequestBuyItem(_item.item_ID, count);
        }
    }
}
