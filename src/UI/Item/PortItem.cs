/*
 * Presents one teleport destination from an NPC list with its name, currency icon and price, and
 * on click charges the player and moves them. OnClickItem refuses players with karma above zero.
 * It then pays either from the money balance or from the first bag stack that alone covers the
 * price. After payment it logs the use and calls TeleportPlayer, which opens a shadow popup and
 * asks the current GameScene to change location or to move within the current one.
 */
using System;
using Client.VContainer;
using Game;
using Game.Bag;
using Game.Locations;
using Game.Slot.Enum;
using Menu;
using Navigation;
using Navigation.Scenes.Game;
using Npc;
using TMPro;
using UI.Message;
using UnityEngine;
using UnityEngine.UI;
using VContainer;
using GLog = UI.Message.GLog;

namespace UI.Item
{
    public class PortItem : MonoHelper
    {
        [Inject] public NavigationService NavigationService { get; set; }
        /// <summary>
        /// Passed to the shadow popup when teleporting.
        /// </summary>
        private System.Action _closeAction;
        [SerializeField] private RawImage iconImage;
        [SerializeField] private Button PortButton;
        [SerializeField] private TextMeshProUGUI PortNane;
        [SerializeField] private TextMeshProUGUI Price;
        private NpcController.TeleportBoxSetting _teleport;
        
        public void Initialize(NpcController.TeleportBoxSetting teleport , System.Action closeAction)
        {
            _closeAction = closeAction;
            _teleport = teleport;
            PortButton.onClick.AddListener(OnClickItem);

            PortNane.text = TeleportManager.TeleportName(teleport.Type);
            // The price icon is the currency item's image, looked up by IdCurrency.
            iconImage.texture= ItemData.instance.Get_Item(teleport.IdCurrency).item_Img;
            Helpers.AdenaFormatter.SetText(Price, teleport.Price, true);
        }

        private void OnClickItem()
        {
            if (GameManager.I.PlayerStatus.HeroIdentity?.Karma > 0)
            {
                GLog.I?.AddPersonalMessages(
                    GameManager.I.PlayerStatus.HeroIdentity,
                    GLogMessageType.Validation,
                    NorroVel.Localizations.LocalizationManager.TranslateKey(LockitKey.log_mess_teleport_karma_rejected),
                    Color.yellow);
                return;
            }

            // This currency id means the price is taken from the money balance, not from bag
            // items.
            if (_teleport.IdCurrency == BagInventoryHelper.CurrencyItemId)
            {
                if (GameManager.I.Money >= this._teleport.Price)
                {
                    // Charged first, then logged, then teleported.
                    GameManager.I.Money -= this._teleport.Price;
                    LogTeleportUsed();
                    TeleportPlayer();
                }
                else
                {
                    ErrorTeleport();
                }
                return;
            }
            
            foreach (var item in GameManager.I.BagItems)
            {
                
                // Only a single stack that covers the whole price is used and stacks are not
                // combined, so two stacks of 3 against a price of 5 end in ErrorTeleport.
                if (item.item_id != _teleport.IdCurrency ||
                    item.item_amount < this._teleport.Price) continue;
                
                // Paying the exact amount empties the slot (id 0, amount 0, no equipment type); a
                // price of 5 against a stack of 8 leaves 3.
                if (item.item_amount == _teleport.Price)
                {
                    item.item_id = 0;
                    item.item_amount = 0;
                    item.equipmentType = EquipmentType.Null;
                }
                else
                {
                    item.item_amount -= this._teleport.Price;
                }
                LogTeleportUsed();
                TeleportPlayer();
                return; 
            }
            ErrorTeleport();
        }

        private void ErrorTeleport()
        {
            GLog.I.ShowInfoPopup(ConstantsMess.MessNotEnoughMoney);
        }

        private void TeleportPlayer()
        {
            var playerStatus = GameManager.I.PlayerStatus;
            
            WindowsManager.Open<UI.Popups.PopupShadow>()
                .Init(_closeAction);
            
            var newLoc = TeleportManager.GetCurrentLocationType(_teleport.Type);
            // A different location loads through ChangeLocation, while the same location only
            // moves the player inside it. Either way nothing moves unless the current scene is a
            // GameScene.
            if (!newLoc.Equals(playerStatus.PlayerStatusProgress.currentLocation))
            {
                var currentScene = NavigationService.GetCurrentScene();
                if (currentScene is GameScene gameScene)
                    gameScene.ChangeLocation(newLoc, _teleport.Type);
            }
            else
            {
                var currentScene = NavigationService.GetCurrentScene();
                if (currentScene is GameScene gameScene)
                    gameScene.TeleportWithinCurrentLocation(_teleport.Type);
            }
        }

        private void LogTeleportUsed()
        {
            Menu.Item costItem = ItemData.instance != null ? ItemData.instance.Get_Item(_teleport.IdCurrency) : null;
            // Falls back to the currency id as text when the item or its name is missing.
            string costName = string.IsNullOrWhiteSpace(costItem?.item_Name)
                ? _teleport.IdCurrency.ToString()
                : costItem.item_Name;

            GLog.I?.AddMessages(
                GLogMessageType.Validation,
                NorroVel.Localizations.LocalizationManager.TranslateKey(LockitKey.log_mess_teleport_used),
                new System.Collections.Generic.List<object>
                {
                    TeleportManager.TeleportName(_teleport.Type),
                    _teleport.Price,
                    costName
                },
                Color.cyan);
        }

        private void OnDestroy()
        {
            PortButton.onClick.RemoveListener(OnClickItem);            
        }
    }
}
