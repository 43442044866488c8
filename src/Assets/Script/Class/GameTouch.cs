/*
 * Maps HUD buttons to handlers and toggles popups through WindowsManager. InitUIHandlers builds a
 * command table keyed by each button's GameObject name and stores it in the inherited Commands.
 * Each popup handler first asks IsCanShowPopup, which blocks everything while a shop popup is
 * open, then closes its popup if it is open and opens it otherwise. The zoom handlers step the
 * minimap camera's ZoomLevel, and RefreshZoomButtons keeps both buttons' interactable state
 * matched to the 0 to 4 range; Start and EnableInput call it so the buttons agree with the camera.
 * The menu button sends a client back to the lobby.
 */
using System.Collections.Generic;
using Assets.Scripts.Class;
using Cysharp.Threading.Tasks;
using Game;
using Game.Slot;
using NorroVel.Windows;
using Navigation;
using PurrNet;
using UI.Message;
using UI.Popups;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

namespace Assets.Script.Class
{
    public class GameTouch : ContainerTouch
    {
        [SerializeField]
        protected Button ButtonBag;
        [SerializeField]
        protected Button ButtonEquip;
        [SerializeField]
        protected Button ButtonSettings;
        [SerializeField]
        protected Button ButtonSkill;
        [SerializeField]
        protected Button ButtonStatus;
        [SerializeField]
        private Button _mapButton;
        [SerializeField]
        private MinimapCamera _minimapCamera;
        [SerializeField]
        protected Button ZoomIn;
        [SerializeField]
        protected Button ZoomOut;
        [SerializeField]
        protected Button HeroPenalty;
        [SerializeField]
        protected Button MenuButton;
        [SerializeField]
        protected Button QuestButton;
        [SerializeField]
        protected Button ClearTarget;
        [Inject]
        public NetworkManager NetworkManager { get; set; }
        [Inject]
        public NavigationService NavigationService { get; set; }

        protected override void InitUIHandlers()
        {
            // Every button here except _mapButton must be assigned, because its name is read
            // without a null check, and two buttons sharing a name would make this initializer
            // throw on the duplicate key.
            var commands = new Dictionary<string, ICommandMap>
            {
                { ButtonBag.name, new ActionClick(TouchButtonBag) },
                { ButtonEquip.name, new ActionClick(TouchButtonEquip) },
                { ButtonSettings.name, new ActionClick(TouchButtonSettings) },
                { ButtonSkill.name, new ActionClick(TouchButtonSkill) },
                { ButtonStatus.name, new ActionClick(TouchButtonStatus) },
                { ZoomIn.name, new ActionClick(TouchZoomIn) },
                { ZoomOut.name, new ActionClick(TouchZoomOut) },
                { HeroPenalty.name, new ActionClick(HeroPenaltyButton) },
                { QuestButton.name, new ActionClick(QuestButtonButton) },
                { ClearTarget.name, new ActionClick(ClearTargetButton) },
                { MenuButton.name, new ActionClick(OnMenuButton) }
            };

            Commands = commands;

            // The map button is optional and is added by indexer after the table exists, so a
            // matching name overwrites that entry instead of throwing.
            if (_mapButton != null) Commands[_mapButton.name] = new ActionClick(TouchMap);
        }

        private void QuestButtonButton()
        {
            if (!IsCanShowPopup()) return;

            if (WindowsManager.IsOpened<PopupQuestsInfo>())
            {
                WindowsManager.Close<PopupQuestsInfo>();
            }
            else
            {
                WindowsManager.OpenCustom<PopupQuestsInfo>();
            }
        }

        private void TouchButtonBag()
        {
            // Bag and equip are also blocked while the local player's store is open, on top of the
            // shop check.
            if (global::Server.Trade.PlayerTradeService.IsLocalStoreOpen || !IsCanShowPopup()) return;

            if (WindowsManager.IsOpened<PopupsBag>())
            {
                WindowsManager.Close<PopupsBag>();
            }
            else
            {
                WindowsManager.OpenCustom<PopupsBag>();
            }
        }

        private void TouchButtonEquip()
        {
            if (global::Server.Trade.PlayerTradeService.IsLocalStoreOpen || !IsCanShowPopup()) return;

            if (WindowsManager.IsOpened<PopupEquip>())
            {
                WindowsManager.Close<PopupEquip>();
            }
            else
            {
                WindowsManager.OpenCustom<PopupEquip>();
            }
        }

        private void TouchButtonSkill()
        {
            if (!IsCanShowPopup()) return;

            if (WindowsManager.IsOpened<PopupSkills>())
            {
                WindowsManager.Close<PopupSkills>();
            }
            else
            {
                WindowsManager.OpenCustom<PopupSkills>();
            }
        }

        private void TouchButtonStatus()
        {
            if (!IsCanShowPopup()) return;

            if (WindowsManager.IsOpened<PopupStatus>())
            {
                WindowsManager.Close<PopupStatus>();
            }
            else
            {
                WindowsManager.OpenCustom<PopupStatus>();
            }
        }

        private void TouchButtonSettings()
        {
            if (!IsCanShowPopup()) return;

            if (WindowsManager.IsOpened<PopupSettings>())
            {
                WindowsManager.Close<PopupSettings>();
            }
            else
            {
                WindowsManager.OpenCustom<PopupSettings>();
            }
        }

        private void TouchMap()
        {
            if (!IsCanShowPopup()) return;

            if (WindowsManager.IsOpened<PopupMap>())
            {
                WindowsManager.Close<PopupMap>();
            }
            else
            {
                // Unlike the other toggles, the map popup receives the minimap camera through the
                // init callback as it opens.
                WindowsManager.OpenCustom<PopupMap>(false, popup => popup.Init(_minimapCamera));
            }
        }

        protected override void Start()
        {
            base.Start();
            // Runs after base setup so the zoom buttons start out matching the camera's current
            // level.
            RefreshZoomButtons();
        }

        public override void EnableInput()
        {
            base.EnableInput();
            // Refreshed again so the zoom buttons reflect the camera's level whenever input comes
            // back on.
            RefreshZoomButtons();
        }

        private void TouchZoomIn()
        {
            // The interactable check keeps clicks inside the bounds RefreshZoomButtons sets: at
            // level 4 ZoomIn is disabled, so this path never reaches 5.
            if (_minimapCamera == null || !ZoomIn.IsInteractable()) return;

            _minimapCamera.ZoomLevel++;
            RefreshZoomButtons();
        }

        private void TouchZoomOut()
        {
            if (_minimapCamera == null || !ZoomOut.IsInteractable()) return;

            _minimapCamera.ZoomLevel--;
            RefreshZoomButtons();
        }

        private void RefreshZoomButtons()
        {
            // With no camera both buttons are off; at level 4 only ZoomOut works and at 0 only
            // ZoomIn.
            ZoomIn.interactable = _minimapCamera != null && _minimapCamera.ZoomLevel < 4;
            ZoomOut.interactable = _minimapCamera != null && _minimapCamera.ZoomLevel > 0;
        }

        private bool IsCanShowPopup()
        {
            // While either shop popup is open, every toggle that checks this neither opens nor
            // closes its popup.
            if (WindowsManager.IsOpened<PopupShop>()) return false;

            if (WindowsManager.IsOpened<PopupSellersShop>()) return false;

            return true;
        }

        private void HelpGameButton()
        {
        }

        private void OnMenuButton()
        {
            // Does nothing without an injected NetworkManager or when running as server; the
            // player status passed on is null when GameManager.I is null.
            if (NetworkManager == null || NetworkManager.isServer) return;

            NavigationService.ExitClientToLobby(GameManager.I?.PlayerStatus);
        }

        private void HeroPenaltyButton()
        {
            // Shows a fixed info popup whose message and title both come from ConstantsMess.
            GLog.I.ShowInfoPopup(ConstantsMess.MessPenalty, ConstantsMess.MessPenaltyTitle);
        }

        private void ClearTargetButton()
        {
            // The null-conditional chain makes this do nothing when there is no GameManager
            // instance or no hero controller.
            GameManager.I?.HeroController?.ClearTarget();
        }
    }
}
