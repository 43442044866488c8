/*
 * Spins the object forever with DOTween. Each cycle adds _rotationVector to the local rotation
 * over _time seconds. With the defaults that is a steady -15 degrees per second around Z.
 */
using DG.Tweening;
using UnityEngine;

namespace NorroVel.Tools
{
    public class TweenInfiniteRotate : MonoBehaviour
    {
        [SerializeField]
        private Vector3 _rotationVector = new Vector3(0, 0, -15f);

        [SerializeField]
        private float _time = 1f;
        private Tween _rotateTween;

        private void OnEnable()
        {
            // The old tween is killed without completing before a new one starts, so re-enabling
            // never stacks rotations. Disable and destroy kill it the same way through Dispose.
            _rotateTween?.Kill(false);
            _rotateTween = transform.DOLocalRotate(_rotationVector, _time, RotateMode.LocalAxisAdd).SetEase(Ease.Linear)
                .SetLoops(-1, LoopType.Incremental);
        }

        private void Dispose()
        {
            _rotateTween?.Kill(false);
        }

        private void OnDisable()
        {
            Dispose();
        }

        private void OnDestroy()
        {
            Dispose();
        }
    }
}
