/*
 * World-space fill bar: the fill transform's X scale equals the progress from 0 to 1. Showing and
 * hiding toggles a visual root. Renderer colors are the stored base colors with their alpha
 * multiplied by an external fade alpha.
 */
using UnityEngine;

namespace Game.Misc.NameView
{
    /// <summary>
    /// Reusable world-space bar whose visual lifetime is fully owned by the
    /// consumer that enables and disables it.
    /// </summary>
    public sealed class NameViewProgressBar : MonoBehaviour
    {
        [SerializeField] private GameObject _visualRoot;
        [SerializeField] private Transform _fill;
        [SerializeField] private SpriteRenderer _backgroundRenderer;
        [SerializeField] private SpriteRenderer _fillRenderer;
        [SerializeField] private Color _backgroundColor = new(0.04f, 0.06f, 0.09f, 0.9f);
        [SerializeField] private Color _fillColor = new(0.25f, 0.8f, 1f, 1f);

        private float _alpha = 1f;

        public float Progress { get; private set; }

        public bool IsVisible => _visualRoot != null && _visualRoot.activeSelf;

        /// <summary>
        /// Starts hidden, at zero progress, with fully opaque base colors applied.
        /// </summary>
        private void Awake()
        {
            SetAlpha(1f);
            HideProgress();
        }

        public void ShowProgress(float normalizedProgress)
        {
            SetProgress(normalizedProgress);
            if (_visualRoot != null) _visualRoot.SetActive(true);
        }

        /// <summary>
        /// NaN and infinite input become 0 and other values are clamped to 0..1; for example, 0.4
        /// sets the fill's X scale to 0.4 and 1.7 sets it to 1.
        /// </summary>
        public void SetProgress(float normalizedProgress)
        {
            Progress = float.IsNaN(normalizedProgress) || float.IsInfinity(normalizedProgress)
                ? 0f
                : Mathf.Clamp01(normalizedProgress);

            if (_fill == null) return;
            Vector3 scale = _fill.localScale;
            scale.x = Progress;
            _fill.localScale = scale;
        }

        public void HideProgress()
        {
            if (_visualRoot != null) _visualRoot.SetActive(false);
            SetProgress(0f);
        }

        /// <summary>
        /// Stores the unfaded color so later SetAlpha calls reapply the fade to it.
        /// </summary>
        public void SetColor(Color color)
        {
            _fillColor = color;
            if (_fillRenderer != null)
            {
                color.a *= _alpha;
                _fillRenderer.color = color;
            }
        }

        /// <summary>
        /// Base alphas are multiplied by the clamped fade: the default background alpha 0.9 at a
        /// fade of 0.5 gives 0.45.
        /// </summary>
        public void SetAlpha(float alpha)
        {
            _alpha = Mathf.Clamp01(alpha);
            Color background = _backgroundColor;
            background.a *= _alpha;
            if (_backgroundRenderer != null) _backgroundRenderer.color = background;

            Color fill = _fillColor;
            fill.a *= _alpha;
            if (_fillRenderer != null) _fillRenderer.color = fill;
        }
    }
}
