/*
 * Shows a full-screen image chosen at random from the configured sprites. Init also starts a
 * coroutine: after three seconds it fades the image out over 0.1 seconds, then calls the given
 * callback and closes the window. InitPersistent shows the image with no timer, so closing is left
 * to the caller.
 */
using System;
using System.Collections;
using DG.Tweening;
using NorroVel.Windows;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popups
{
    internal class PopupShadow : BaseWindowAnimatedAlpha
    {
        [SerializeField] private Image _backgroundImage;
        [SerializeField] private Sprite[] _heroSplashSprites;

        public void Init(Action close)
        {
            SetBackground();

            StartCoroutine(DestroyPopup(close));
        }

        public void InitPersistent()
        {
            SetBackground();
        }

        private IEnumerator DestroyPopup(Action close)
        {
            // WaitForSeconds uses scaled time, so this delay stretches or stops with
            // Time.timeScale.
            yield return new WaitForSeconds(3f);

            _backgroundImage.DOFade(0f, 0.1f).OnComplete(() =>
            {
                // The callback runs before Close, and a null callback is skipped.
                close?.Invoke();
                Close();
            });
        }

        private void SetBackground()
        {
            // With no sprites, the image is hidden and the window shows no background.
            if (_heroSplashSprites == null || _heroSplashSprites.Length == 0)
            {
                _backgroundImage.enabled = false;
                return;
            }

            _backgroundImage.enabled = true;
            // A zero-duration fade sets the alpha back to fully opaque, undoing any fade-out left
            // by an earlier DestroyPopup run.
            _backgroundImage.DOFade(1f, 0f);
            // The integer Random.Range excludes its upper bound, so with 3 sprites the index is 0,
            // 1 or 2.
            _backgroundImage.sprite = _heroSplashSprites[UnityEngine.Random.Range(0, _heroSplashSprites.Length)];
        }
    }
}
