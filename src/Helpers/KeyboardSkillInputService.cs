/*
 * Turns keyboard input into action-bar activity for whichever ActionBarPanel is currently bound.
 * It is ticked every frame through VContainer's ITickable. Each tick pushes the current Ctrl or
 * Command modifier state to the panel, then maps digit characters typed that frame to skill slots.
 * Hotkeys are ignored while an edit popup is open or a text input field has focus. Bind, Unbind
 * and Dispose each reset the modifier state on the panel, so no panel is left showing Ctrl as
 * held.
 */
using System;
using NorroVel.Windows;
using TMPro;
using UI.Popups;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VContainer.Unity;

namespace Helpers
{
    public sealed class KeyboardSkillInputService : ITickable, IDisposable
    {
        private ActionBarPanel _actionBarPanel;
        private bool _isCtrlPressed;

        public void Bind(ActionBarPanel actionBarPanel)
        {
            _actionBarPanel = actionBarPanel;
            _isCtrlPressed = false;
            _actionBarPanel?.SetKeyboardCtrlPressed(false);
        }

        /// <summary>
        /// Ignored unless the given panel is the one currently bound, so a stale panel cannot
        /// unbind its replacement.
        /// </summary>
        public void Unbind(ActionBarPanel actionBarPanel)
        {
            if (_actionBarPanel != actionBarPanel)
                return;

            _actionBarPanel.SetKeyboardCtrlPressed(false);
            _actionBarPanel = null;
            _isCtrlPressed = false;
        }

        /// <summary>
        /// Does nothing until a panel is bound. The modifier state is updated before hotkeys are
        /// processed.
        /// </summary>
        public void Tick()
        {
            if (_actionBarPanel == null)
                return;

            UpdateCtrlState();
            ProcessSkillHotkeys();
        }

        public void Dispose()
        {
            if (_actionBarPanel != null)
            {
                _actionBarPanel.SetKeyboardCtrlPressed(false);
                _actionBarPanel = null;
            }

            _isCtrlPressed = false;
        }

        private void UpdateCtrlState()
        {
            // Command keys count as Ctrl as well, so macOS keyboards share the same modifier path.
            bool ctrlPressed = Input.GetKey(KeyCode.LeftControl) ||
                               Input.GetKey(KeyCode.RightControl) ||
                               Input.GetKey(KeyCode.LeftCommand) ||
                               Input.GetKey(KeyCode.RightCommand);

            _isCtrlPressed = ctrlPressed;
            _actionBarPanel.SetKeyboardCtrlPressed(_isCtrlPressed);
        }

        private void ProcessSkillHotkeys()
        {
            // Holds the characters typed during this frame, which may be several.
            string inputString = Input.inputString;
            if (string.IsNullOrEmpty(inputString))
                return;

            WindowsManager windowsManager = _actionBarPanel.WindowsManager;
            if (windowsManager != null && (windowsManager.IsOpened<PopupEditShop>() || windowsManager.IsOpened<PopupEdit>()))
                return;

            GameObject selectedGameObject = EventSystem.current?.currentSelectedGameObject;
            // Skips digits that are being typed into a TextMeshPro or legacy uGUI input field.
            if (selectedGameObject != null && (selectedGameObject.TryGetComponent<TMP_InputField>(out _) || selectedGameObject.TryGetComponent<InputField>(out _)))
                return;

            for (int i = 0; i < inputString.Length; i++)
            {
                char inputChar = inputString[i];
                // char.IsDigit also accepts digits from other scripts. Those produce values far
                // above 10 when '0' is subtracted, and the range check below rejects them.
                if (!char.IsDigit(inputChar))
                    continue;

                // Follows keyboard order: '1'..'9' map to slots 0..8 and '0' maps to slot 9. Slots
                // at or beyond MaxSkillOnPanel are ignored.
                int digit = inputChar - '0';
                if (digit == 0)
                    digit = 10;

                int skillIndex = digit - 1;
                if (skillIndex < 0 || skillIndex >= ClientSettings.Instance.MaxSkillOnPanel)
                    continue;

                // Stops at the first successful activation. A failed activation lets later digits
                // from the same frame be tried.
                if (_actionBarPanel.TryActivateFromInput(skillIndex))
                    return;
            }
        }
    }
}
