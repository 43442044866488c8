// Stands in for DOTween's TextMeshPro shortcut extension: DOFade on TMP_Text.
using TMPro;

namespace DG.Tweening
{
    public static class TextMeshProShortcuts
    {
        /// <summary>Fades the text's colour alpha.</summary>
        public static Tweener DOFade(this TMP_Text target, float endValue, float duration) =>
            Shortcut.Float(target, () => target.color.a, value =>
            {
                var color = target.color;
                color.a = value;
                target.color = color;
            }, endValue, duration);
    }
}
