/*
 * Starts an endless DOTween yoyo that scales the object up to _scale over _duration seconds and
 * back again, with in-out sine easing.
 */
using DG.Tweening;
using UnityEngine;

namespace UI.Animations
{
    public class PulseTween : MonoBehaviour
    {
        [SerializeField] float _scale = 1.1f;
        [SerializeField] float _duration = 0.5f;

        private void Start()
        {
            transform.DOScale(_scale, _duration)
                .SetEase(Ease.InOutSine)
                .SetLoops(-1, LoopType.Yoyo);
        }
    }
}
