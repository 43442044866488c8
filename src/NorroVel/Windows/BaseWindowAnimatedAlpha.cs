/*
 * Adds a CanvasGroup fade to the base window's show and hide: the fast variants set alpha at once,
 * and the others run 0.3 second eased fades.
 */
using DG.Tweening;
using UnityEngine;

namespace NorroVel.Windows
{
    public abstract class BaseWindowAnimatedAlpha : BaseWindow
    {
        [Header("Animations")]
        [SerializeField] protected CanvasGroup _canvasGroup;
        
        public override void HideFast()
        {
            base.HideFast();
            _canvasGroup.alpha = 0;
        }

        public override void ShowFast()
        {
            base.ShowFast();
            _canvasGroup.alpha = 1;
        }
        
        public override Sequence Hide()
        {
            Sequence sequence = DOTween.Sequence();
            // The fade-out runs first, so the content is gone before the base hide sequence
            // starts.
            sequence.Append(_canvasGroup.DOFade(0, 0.3f).SetEase(Ease.InSine));
            sequence.Append(base.Hide());
            return sequence;
        }

        public override Sequence Show()
        {
            Sequence sequence = DOTween.Sequence();
            // On show the order is reversed: the base show runs before alpha climbs to 1.
            sequence.Append(base.Show());
            sequence.Append(_canvasGroup.DOFade(1f, 0.3f).SetEase(Ease.OutSine));
            return sequence;
        }
    }
}
