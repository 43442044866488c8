/*
 * Modal message popup. InitPopup sets the text, a per-type localized title unless one is passed,
 * an icon and the close button's visibility. The OK button runs the optional action and then
 * closes the window.
 */
using Client.VContainer;
using NorroVel.Localizations;
using NorroVel.Windows;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Script.UI.Popups
{
    public class PopupMessage : BaseWindow
    {
        /// <summary>
        /// Set anew by every InitPopup, so a later call replaces the earlier action.
        /// </summary>
        private Action _action;
        
        [SerializeField] private Button _buttonOk;
        
        [SerializeField] private TMP_Text _labelTitle;
        [SerializeField] private TMP_Text _message;
        [SerializeField] private GameObject _InfoIcon;
        [SerializeField] private GameObject _WarningIcon;
        [SerializeField] private GameObject _ErrorIcon;

        
        public enum TypeMessage { Warning, Error, Info }
        
        void Start()
        {
            _buttonOk.onClick.AddListener(OnButtonAgree);
        }

        public void InitPopup(TypeMessage type, string mess, string title = null, Action action = null)
        {
            _action = action;
            _message.text = mess;
            switch (type)
            {
                // Only Warning shows the close button; Error and Info hide it, which leaves OK as
                // the shown way to close.
                case TypeMessage.Warning:
                    if (title == null)
                    {
                        _labelTitle.text = LockitKey.popup_message_warning.Translate();
                    }

                    _WarningIcon.SetActive(true);
                    _closeButton.gameObject.SetActive(true);
                    break;
                case TypeMessage.Error:
                    if (title == null)
                    {
                        _labelTitle.text = LockitKey.popup_message_error.Translate();
                    }

                    _ErrorIcon.SetActive(true);
                    _closeButton.gameObject.SetActive(false);
                    break;
                case TypeMessage.Info:
                    if (title == null)
                    {
                        _labelTitle.text = LockitKey.popup_message_info.Translate();
                    }

                    _InfoIcon.SetActive(true);
                    _closeButton.gameObject.SetActive(false);
                    break;
                default:
                    // Reached only by a cast integer outside the enum.
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }

            // A non-empty title overrides the translated default set above.
            if (!string.IsNullOrEmpty(title))
            {
                _labelTitle.text = title;
            }
        }

        private void OnButtonAgree()
        {
            // The action runs before Close, so it executes while the popup is still open.
            _action?.Invoke();
            Close();
        }

        private void OnDestroy()
        {
            _buttonOk.onClick.RemoveListener(OnButtonAgree);
        }
    }
}
