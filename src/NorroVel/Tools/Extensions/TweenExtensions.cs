/*
 * Builds a DOTween sequence that swaps a TextMeshPro label's text with a roll-down effect. The old
 * text slides down and fades out, the new text comes in from above and fades in, and the label
 * ends at full alpha on the given Y position.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace NorroVel.Tools.Extensions
{
    public static class TweenExtensions
    {
        public static Sequence DOChangeTextVertical(this TextMeshProUGUI thiz, string text, float distance, float time, float resetYPosition = 0)
        {
            // Each of the two moves takes half the total time. For example, distance 20, time 0.6
            // and reset 0 moves from 0 to -20 in 0.3 s, jumps to +20 with the new text, then moves
            // back to 0 in 0.3 s.
            time /= 2;
            
            var sequence = DOTween.Sequence();
            sequence.AppendCallback(() =>
            {
                thiz.alpha = 1;
                thiz.rectTransform.SetAnchorPositionY(resetYPosition);
            });
            sequence.Append(thiz.rectTransform.DOAnchorPosY(-distance, time).SetRelative().SetEase(Ease.InQuart));
            sequence.Join(thiz.DOFade(0, time).SetEase(Ease.InQuart));
            
            sequence.AppendCallback(() =>
            {
                thiz.text = text;
                thiz.rectTransform.anchoredPosition += new Vector2(0, distance * 2);
            });
            sequence.Append(thiz.rectTransform.DOAnchorPosY(-distance, time).SetRelative().SetEase(Ease.OutQuart));
            sequence.Join(thiz.DOFade(1, time).SetEase(Ease.OutQuart));
            // Pins the final state to resetYPosition and full alpha, whatever position the
            // relative moves ended on.
            sequence.AppendCallback(() =>
            {
                thiz.alpha = 1;
                thiz.rectTransform.SetAnchorPositionY(resetYPosition);
            });
            
            return sequence;
        }
    }
}
