/*
 * Death popup whose reborn button runs the callback given to Init and then closes the window.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using NorroVel.Windows;


namespace Assets.Script.UI.Popups
{
    class PopupDeadWindow : BaseWindow
    {
        [SerializeField] private Button _buttonReborn;

        private Action _onClose;
        private bool _isRebornRequested;

        private void Start()
        {
            _buttonReborn.onClick.AddListener(OnReborn);
        }

        public void Init(Action onClose)
        {
            _onClose = onClose;
        }

        private void OnReborn()
        {
            // The flag and the disabled button make repeated clicks run the callback only once.
            if (_isRebornRequested)
            {
                return;
            }

            _isRebornRequested = true;
            _buttonReborn.interactable = false;
            _onClose?.Invoke();
            Close();
        }

        private void OnDestroy()
        {
            _buttonReborn.onClick.RemoveListener(OnReborn);
        }
    }
}
