/*
 * Shows one quest entry as a title, description, optional progress bar and icon, and reports left
 * clicks to subscribers. Awake caches the slider and label under the progress root, and SetData
 * then writes every field in one pass. Each icon becomes a sprite owned by this view; the previous
 * sprite is destroyed on the next SetData and when the view is destroyed.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.Popups
{
    public class ItemQuestView : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private TMP_Text _titleText;
        [SerializeField] private TMP_Text _descriptionText;
        [SerializeField] private Image _iconImage;
        [SerializeField] private RectTransform _progressRoot;

        /// <summary>
        /// Found in Awake, so calling SetData before Awake leaves the bar and its label unchanged.
        /// </summary>
        private Slider _progressSlider;
        private TMP_Text _progressText;
        private Sprite _runtimeSprite;

        public string Title { get; private set; } = string.Empty;

        public string Description { get; private set; } = string.Empty;

        public event Action<ItemQuestView> Clicked;

        private void Awake()
        {
            if (_progressRoot != null)
            {
                _progressSlider = _progressRoot.GetComponent<Slider>();
                // The true flag also searches inactive children, because SetData can deactivate
                // the progress root.
                _progressText = _progressRoot.GetComponentInChildren<TMP_Text>(true);
            }
        }

        public void SetData(string title, string description, string progressText, float progressValue, bool showProgress, Texture2D iconTexture)
        {
            // Null title or description is stored as an empty string, so readers of Title and
            // Description never get null.
            Title = title ?? string.Empty;
            Description = description ?? string.Empty;

            if (_titleText != null)
                _titleText.text = Title;

            if (_descriptionText != null)
                _descriptionText.text = Description;

            if (_progressRoot != null)
                _progressRoot.gameObject.SetActive(showProgress);

            if (_progressSlider != null)
                _progressSlider.value = Mathf.Max(0.1f, Mathf.Clamp01(progressValue));

            if (_progressText != null)
                _progressText.text = showProgress ? progressText : string.Empty;

            SetIcon(iconTexture);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;

            Clicked?.Invoke(this);
        }

        private void SetIcon(Texture2D iconTexture)
        {
            if (_iconImage == null)
                return;

            // Destroying the old sprite first keeps repeated SetData calls from piling up sprites.
            ClearRuntimeSprite();

            if (iconTexture == null)
            {
                _iconImage.enabled = false;
                return;
            }

            // Covers the whole texture, with the pivot at its centre.
            _runtimeSprite = Sprite.Create(iconTexture, new Rect(0f, 0f, iconTexture.width, iconTexture.height), new Vector2(0.5f, 0.5f));
            _iconImage.enabled = true;
            _iconImage.sprite = _runtimeSprite;
            _iconImage.preserveAspect = true;
        }

        private void ClearRuntimeSprite()
        {
            if (_runtimeSprite == null)
                return;

            Destroy(_runtimeSprite);
            _runtimeSprite = null;
        }

        private void OnDestroy()
        {
            ClearRuntimeSprite();
        }
    }
}
