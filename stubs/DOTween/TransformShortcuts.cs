// Stands in for DOTween's Transform shortcut extensions (DOScale, DOLocalMoveY, DOLocalRotate) and the value tweeners they share.
using System;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>Builds shortcut tweens on engine objects; each is killed when its target is destroyed.</summary>
    internal static class Shortcut
    {
        public static Tweener Float(UnityEngine.Object target, Func<float> getter, Action<float> setter, float endValue, float duration, bool snapping = false)
        {
            Action<float> set = snapping ? value => setter(MathF.Round(value)) : setter;
            var tweener = new ValueTweener<float>(getter, set, endValue, duration,
                (a, b, t) => a + (b - a) * t, (a, b) => a + b, (a, b) => a - b);
            return Register(tweener, target);
        }

        public static Tweener Vector2(UnityEngine.Object target, Func<Vector2> getter, Action<Vector2> setter, Vector2 endValue, float duration, bool snapping = false)
        {
            Action<Vector2> set = snapping ? value => setter(new Vector2(MathF.Round(value.x), MathF.Round(value.y))) : setter;
            var tweener = new ValueTweener<Vector2>(getter, set, endValue, duration,
                (a, b, t) => a + (b - a) * t, (a, b) => a + b, (a, b) => a - b);
            return Register(tweener, target);
        }

        public static Tweener Vector3(UnityEngine.Object target, Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue, float duration)
        {
            var tweener = new ValueTweener<Vector3>(getter, setter, endValue, duration,
                (a, b, t) => a + (b - a) * t, (a, b) => a + b, (a, b) => a - b);
            return Register(tweener, target);
        }

        public static Tweener Register(Tweener tweener, UnityEngine.Object target)
        {
            // Unity's == null: true once the target is destroyed.
            if (!ReferenceEquals(target, null)) tweener.TargetGone = () => target == null;
            DOTween.Register(tweener);
            return tweener;
        }
    }

    /// <summary>Turns a transform's local rotation.</summary>
    internal sealed class LocalRotationTweener : Tweener
    {
        private readonly Transform _target;
        private readonly Vector3 _endValue;
        private readonly RotateMode _mode;
        private Quaternion _from;
        private Quaternion _to;

        public LocalRotationTweener(Transform target, Vector3 endValue, float duration, RotateMode mode)
        {
            _target = target;
            _endValue = endValue;
            _mode = mode;
            Duration = Math.Max(0f, duration);
        }

        internal override void Begin()
        {
            _from = _target.localRotation;
            _to = _mode == RotateMode.Fast && !IsRelative ? Quaternion.Euler(_endValue) : _from * Quaternion.Euler(_endValue);
        }

        internal override void Apply(float progress, int incrementalLoops)
        {
            if (_mode == RotateMode.LocalAxisAdd)
            {
                // The added angles grow with the progress, so a turn of more than 180 degrees
                // (or many incremental loops) keeps turning the same way.
                _target.localRotation = _from * Quaternion.Euler(_endValue * (incrementalLoops + progress));
            }
            else
            {
                _target.localRotation = Quaternion.Slerp(_from, _to, progress);
            }
        }
    }

    public static class TransformShortcuts
    {
        /// <summary>Scales to the same value on every axis.</summary>
        public static Tweener DOScale(this Transform target, float endValue, float duration) =>
            DOScale(target, new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            Shortcut.Vector3(target, () => target.localScale, value => target.localScale = value, endValue, duration);

        /// <summary>Moves the local position's y.</summary>
        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false) =>
            Shortcut.Float(target, () => target.localPosition.y, value =>
            {
                var position = target.localPosition;
                position.y = value;
                target.localPosition = position;
            }, endValue, duration, snapping);

        /// <summary>Turns the local rotation: to the given Euler angles (Fast), or by them (LocalAxisAdd).</summary>
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            Shortcut.Register(new LocalRotationTweener(target, endValue, duration, mode), target);
    }
}
