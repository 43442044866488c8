/*
 * Shows a damage number that fades out over 2s while rising to local y 3 and growing uniformly by
 * 0.5 over 2.5s, then destroys its object. OnDestroy kills the sequence so its tweens stop on
 * destruction.
 */
using DG.Tweening;
using PurrNet;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Misc
{
	public class TextDamage : MonoBehaviour
	{
		[SerializeField] private TMP_Text _text;
		[SerializeField] private Transform _textTransform;

		private Sequence _sequence;

		public void SetDamage(string damage, Color colorText)
		{
			_sequence = DOTween.Sequence();

			_text.faceColor = colorText;
			_text.text = damage;

			_sequence.Append(_text.DOFade(0f, 2f));
			_sequence.Join(_textTransform.DOLocalMoveY(3f, 2.5f));
			_sequence.Join(_textTransform.DOScale(_textTransform.localScale.x + 0.5f, 2.5f));
			_sequence.OnComplete(() => UnityProxy.Destroy(gameObject));
		}

		private void OnDestroy()
		{
			_sequence?.Kill();
			_sequence = null;
		}
	}
}
