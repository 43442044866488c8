/*
 * Switches a reticle texture between a lock-target texture and an attack texture, following the
 * player's combat regen-block flag. Start waits asynchronously until the game manager and its
 * player status exist, subscribes to the change event, and then applies the current state once.
 * OnDestroy unsubscribes. After the first write, ApplyState ignores calls that would set the same
 * state again.
 */
using Cysharp.Threading.Tasks;
using Game;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// Shows a lock-based reticle in idle state and an attack reticle while combat-state is active.
    /// </summary>
    public sealed class CursorStateIcon : MonoBehaviour
    {
        [SerializeField] private RawImage _icon;
        [SerializeField] private Texture2D _lockTargetTexture;
        [SerializeField] private Texture2D _attackTexture;

        private PlayerStatus _playerStatus;
        /// <summary>
        /// True while the attack reticle is shown.
        /// </summary>
        private bool _isCombatIconVisible;
        /// <summary>
        /// Makes the first ApplyState call write the texture, even when the requested state equals
        /// the default false of _isCombatIconVisible.
        /// </summary>
        private bool _hasAppliedState;

        private async void Start()
        {
            try
            {
                await UniTask.WaitUntil(
                    () => GameManager.I != null && GameManager.I.PlayerStatus != null,
                    cancellationToken: this.GetCancellationTokenOnDestroy());

                _playerStatus = GameManager.I.PlayerStatus;
                _playerStatus.CombatRegenBlockedChanged += OnCombatRegenBlockedChanged;
                // Applies the current flag right away, so the icon is correct without waiting for
                // a change event.
                ApplyState(_playerStatus.IsRegenBlockedByCombat());
            }
            catch (System.OperationCanceledException)
            {
                // Object destroyed before GameManager became available.
            }
        }

        private void OnDestroy()
        {
            // _playerStatus stays null if the object was destroyed before Start finished waiting,
            // so in that case there is nothing to unsubscribe.
            if (_playerStatus != null)
            {
                _playerStatus.CombatRegenBlockedChanged -= OnCombatRegenBlockedChanged;
            }
        }

        private void OnCombatRegenBlockedChanged(bool isBlocked)
        {
            ApplyState(isBlocked);
        }

        private void ApplyState(bool isCombatState)
        {
            if (_hasAppliedState && _isCombatIconVisible == isCombatState)
            {
                return;
            }

            _isCombatIconVisible = isCombatState;
            _hasAppliedState = true;

            if (_icon != null)
            {
                _icon.texture = isCombatState ? _attackTexture : _lockTargetTexture;
            }
        }
    }
}
