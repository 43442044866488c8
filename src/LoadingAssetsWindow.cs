/*
 * Loading window that shows world-content download progress on a slider and a percentage label, or
 * replaces both with an error message. Progress arrives as raw byte counts and is turned into a
 * clamped fraction; the label reads at most 99% until the fraction reaches exactly 1.
 */
using Game.Content;
using NorroVel.Localizations;
using NorroVel.Windows;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LoadingAssetsWindow : BaseWindow
{
    [SerializeField] private Slider _slider;
    [SerializeField] private TMP_Text _progressLabel;

    /// <summary>
    /// Starts at -1 so the first UpdateProgress call always writes the label, even for 0%.
    /// </summary>
    private int _displayedPercent = -1;

    public void BeginWorldContentDownload()
    {
        UpdateProgress(0f);
        ShowFast();
    }

    public void SetWorldContentProgress(long downloaded, long total)
    {
        // Division is done in double so large byte counts keep precision; a total of zero or less
        // shows 0 instead of dividing by zero.
        float progress = total > 0L ? (float)((double)downloaded / total) : 0f;
        UpdateProgress(progress);
    }

    public void ShowWorldContentError(WorldContentLoader.CatalogLoadException catalogError = null)
    {
        // Reparents the label to the window root and stretches it over the middle of the window
        // (8% to 92% wide, 15% to 85% tall) with auto-sized, wrapping text so a long message fits;
        // these changes stay in place afterwards.
        var labelRectTransform = _progressLabel.rectTransform;
        labelRectTransform.SetParent(transform, false);
        labelRectTransform.anchorMin = new Vector2(0.08f, 0.15f);
        labelRectTransform.anchorMax = new Vector2(0.92f, 0.85f);
        labelRectTransform.offsetMin = Vector2.zero;
        labelRectTransform.offsetMax = Vector2.zero;
        _progressLabel.enableAutoSizing = true;
        _progressLabel.fontSizeMin = 18f;
        _progressLabel.fontSizeMax = 32f;
        _progressLabel.textWrappingMode = TextWrappingModes.Normal;
        _progressLabel.overflowMode = TextOverflowModes.Overflow;
        // Rich text is off so the message is shown literally.
        _progressLabel.richText = false;
        _progressLabel.text = catalogError == null
            ? LockitKey.world_content_download_error.Translate()
            : string.Format(
                LocalizationManager.TranslateKey("world_content_catalog_error"),
                catalogError.Version);
        _slider.gameObject.SetActive(false);
        ShowFast();
    }

    private void UpdateProgress(float progress)
    {
        progress = Mathf.Clamp01(progress);
        _slider.normalizedValue = progress;
        if (_progressLabel == null)
            return;

        // Caps rounding at 99: for 0.996, RoundToInt gives 100, which becomes 99, so 100% appears
        // only when progress is exactly 1.
        int displayedPercent = progress >= 1f
            ? 100
            : Mathf.Min(99, Mathf.RoundToInt(progress * 100f));
        // Skips SetText when the whole percent has not changed since the last call.
        if (displayedPercent == _displayedPercent)
            return;

        _displayedPercent = displayedPercent;
        _progressLabel.SetText("{0:0}%", (float)displayedPercent);
    }
}
