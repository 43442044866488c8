/*
 * Button bar for a quest info panel with two modes. Initialize keeps the quest and shows only the
 * accept button, wired to report that quest. InitializeCloseOnly drops the quest and shows only
 * the cancel button, wired to a plain close callback.
 */
using Game.Quest;
using Client.VContainer;
using NorroVel.Tools;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Script.UI.Popups
{
    public class QuestInfo : MonoHelper, IAutoInjectable
    {
        [SerializeField] private Button btnCancel;
        [SerializeField] private Button btnAccept;
        private QuestSetting _quest;
        private Action<QuestSetting> _acceptClick;
        private Action<QuestSetting> _cancelClick;
        private Action _closeOnlyClick;

        public void Initialize(QuestSetting quest, Action<QuestSetting> acceptClick ,Action<QuestSetting> cancelClick)
        {
            // Clearing the other mode's fields keeps stale callbacks from firing after a mode
            // switch.
            _closeOnlyClick = null;
            _cancelClick = cancelClick;
            _acceptClick = acceptClick;
            _quest = quest;

            SetViewBtn();
        }

        public void InitializeCloseOnly(Action closeClick)
        {
            _quest = null;
            _acceptClick = null;
            _cancelClick = null;
            _closeOnlyClick = closeClick;

            SetViewBtnCloseOnly();
        }
        
        private void SetViewBtn()
        {
            // Removing all listeners first means repeated initialization replaces the handlers
            // rather than stacking them.
            btnCancel.onClick.RemoveAllListeners();
            btnAccept.onClick.RemoveAllListeners();
            btnCancel.onClick.AddListener(OnCancelClick);
            btnAccept.onClick.AddListener(OnAcceptClick);
            btnAccept.gameObject.SetActive(true);
            btnCancel.gameObject.SetActive(false);
        }

        private void SetViewBtnCloseOnly()
        {
            btnCancel.onClick.RemoveAllListeners();
            btnAccept.onClick.RemoveAllListeners();
            // In close-only mode the cancel button is the visible one, and it calls the close
            // callback.
            btnCancel.onClick.AddListener(OnCloseOnlyClick);
            btnAccept.gameObject.SetActive(false);
            btnCancel.gameObject.SetActive(true);
        }

        /// <summary>
        /// Callbacks receive the quest stored by Initialize; the null checks cover a mode in which
        /// that callback was not given.
        /// </summary>
        private void OnAcceptClick()
        {
            _acceptClick?.Invoke(_quest);
        }

        private void OnCloseOnlyClick()
        {
            _closeOnlyClick?.Invoke();
        }

        private void OnCancelClick()
        {
            _cancelClick?.Invoke(_quest);
        }

        private void OnDestroy()
        {
            btnCancel.onClick.RemoveListener(OnCancelClick);
            btnAccept.onClick.RemoveListener(OnAcceptClick);
            btnAccept.onClick.RemoveListener(OnCloseOnlyClick);
        }
    }
}
