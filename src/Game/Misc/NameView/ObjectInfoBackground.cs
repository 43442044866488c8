/*
 * Keeps a world-space backing sprite in step with one overhead text. The renderer is enabled only
 * when the text has non-whitespace content, and the sprite's alpha follows the text's alpha. When
 * enabled, the sprite's height and local Y are switched between one-line and two-line values.
 * Awake caps the text at 40 visible characters and 2 lines and forces every check once; LateUpdate
 * then repeats them, skipping work when nothing changed.
 */
using TMPro;
using UnityEngine;

namespace Game.Misc.NameView
{
    /// <summary>
    /// Keeps the shared world-space backing sprite visible only when its
    /// associated overhead text contains content.
    /// </summary>
    public sealed class ObjectInfoBackground : MonoBehaviour
    {
        private const int MaxVisibleCharacters = 40;
        private const int MaxVisibleLines = 2;
        private const float AlphaEpsilon = 0.01f;

        [SerializeField] private TMP_Text _text;
        [SerializeField] private Renderer _backgroundRenderer;
        /// <summary>
        /// When off, the sprite's size and position are never touched.
        /// </summary>
        [SerializeField] private bool _resizeToVisibleLineCount;
        [SerializeField] private float _oneLineHeight = 10f;
        [SerializeField] private float _twoLineHeight = 20f;
        [SerializeField] private float _oneLineLocalY;
        [SerializeField] private float _twoLineLocalY = 10f;

        private bool _hasText;
        private SpriteRenderer _backgroundSpriteRenderer;
        private Transform _backgroundTransform;
        private string _lastText;
        private int _visibleLineCount;

        /// <summary>
        /// Passing force applies the initial visibility and size even though the cached values
        /// already look current.
        /// </summary>
        private void Awake()
        {
            if (_text != null)
            {
                _text.maxVisibleCharacters = MaxVisibleCharacters;
                _text.maxVisibleLines = MaxVisibleLines;
            }

            _backgroundSpriteRenderer = _backgroundRenderer as SpriteRenderer;
            _backgroundTransform = _backgroundRenderer != null ? _backgroundRenderer.transform : null;
            UpdateVisibility(true);
            UpdateBackgroundSize(true);
        }

        private void LateUpdate()
        {
            UpdateVisibility();
            UpdateBackgroundSize();
            UpdateBackgroundAlpha();
        }

        private void UpdateBackgroundAlpha()
        {
            if (_text != null)
                SetAlpha(_text.color.a);
        }

        /// <summary>
        /// Also called by the name view with the fade alpha. Changes of 0.01 or less are skipped,
        /// and a non-sprite renderer is never faded.
        /// </summary>
        public void SetAlpha(float alpha)
        {
            if (_backgroundSpriteRenderer == null) return;

            Color color = _backgroundSpriteRenderer.color;
            if (Mathf.Abs(color.a - alpha) <= AlphaEpsilon) return;

            color.a = alpha;
            _backgroundSpriteRenderer.color = color;
        }

        private void UpdateBackgroundSize(bool force = false)
        {
            if (!_resizeToVisibleLineCount || _text == null || _backgroundSpriteRenderer == null)
                return;

            string currentText = _text.text;
            // The text is compared by reference, so layout is rebuilt only when a different string
            // instance has been assigned.
            if (!force && ReferenceEquals(currentText, _lastText))
                return;

            _lastText = currentText;
            // Blank text keeps the previous size; the renderer is hidden by UpdateVisibility
            // instead.
            if (string.IsNullOrWhiteSpace(currentText)) return;

            _text.ForceMeshUpdate(false, false);
            // The layout is rebuilt before reading the line count, which is clamped to 1..2: empty
            // layouts count as one line and three wrapped lines count as two.
            int lineCount = Mathf.Clamp(_text.textInfo.lineCount, 1, MaxVisibleLines);
            if (!force && lineCount == _visibleLineCount) return;

            _visibleLineCount = lineCount;
            bool showsTwoLines = lineCount == 2;

            Vector2 size = _backgroundSpriteRenderer.size;
            size.y = showsTwoLines ? _twoLineHeight : _oneLineHeight;
            _backgroundSpriteRenderer.size = size;

            if (_backgroundTransform == null) return;
            Vector3 localPosition = _backgroundTransform.localPosition;
            localPosition.y = showsTwoLines ? _twoLineLocalY : _oneLineLocalY;
            _backgroundTransform.localPosition = localPosition;
        }

        /// <summary>
        /// Toggles the renderer only when the blank/non-blank state flips, unless forced.
        /// </summary>
        private void UpdateVisibility(bool force = false)
        {
            bool hasText = _text != null && !string.IsNullOrWhiteSpace(_text.text);
            if (!force && hasText == _hasText) return;

            _hasText = hasText;
            if (_backgroundRenderer != null)
                _backgroundRenderer.enabled = hasText;
        }
    }
}
