// Stands in for DOTween's Unity UI shortcut extensions: DOFade on CanvasGroup and Graphic, DOAnchorPos/X/Y on RectTransform.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class UiShortcuts
    {
        /// <summary>Fades the group's alpha.</summary>
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) =>
            Shortcut.Float(target, () => target.alpha, value => target.alpha = value, endValue, duration);

        /// <summary>Fades the graphic's colour alpha.</summary>
        public static Tweener DOFade(this Graphic target, float endValue, float duration) =>
            Shortcut.Float(target, () => target.color.a, value =>
            {
                var color = target.color;
                color.a = value;
                target.color = color;
            }, endValue, duration);

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
            Shortcut.Vector2(target, () => target.anchoredPosition, value => target.anchoredPosition = value, endValue, duration, snapping);

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false) =>
            Shortcut.Float(target, () => target.anchoredPosition.x, value =>
            {
                var position = target.anchoredPosition;
                position.x = value;
                target.anchoredPosition = position;
            }, endValue, duration, snapping);

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false) =>
            Shortcut.Float(target, () => target.anchoredPosition.y, value =>
            {
                var position = target.anchoredPosition;
                position.y = value;
                target.anchoredPosition = position;
            }, endValue, duration, snapping);
    }
}
