/*
 * Edits the sound, music, sensitivity and language values stored on the injected AppData.
 * OnStartShow copies the stored values into the sliders and labels. It then subscribes handlers
 * that write each change back to AppData and refresh the matching label. OnStartHide removes those
 * subscriptions, so each show starts with exactly one set. The language slider has two
 * whole-number positions, and the support button opens the support window and closes this popup.
 */
using System.Globalization;
using Cysharp.Threading.Tasks;
using Data;
using NorroVel.Localizations;
using TMPro;
using VContainer;
using Windows;
using UnityEngine;
using UnityEngine.UI;
using Authentication;

namespace UI.Popups
{
    public class PopupSettings : BaseWindowAnimatedAlphaMoved
    {
        /// <summary>
        /// These are the slider positions for the two languages; with wholeNumbers on, the slider
        /// can only rest at 0 or 1.
        /// </summary>
        private const float EnglishSliderValue = 0f;
        private const float RussianSliderValue = 1f;

        [Header("Settings sound control")] [SerializeField]
        private Slider soundSlider;

        [SerializeField] private TMP_Text soundText;

        [Header("Settings music control")] [SerializeField]
        private Slider musicSlider;

        [SerializeField] private TMP_Text musicText;

        [Header("Settings sensitivity control")] [SerializeField]
        private Slider sensitivitySlider;

        [SerializeField] private TMP_Text sensitivityText;
        [SerializeField] private GameObject _shadowBlocker;

        [Header("Settings language control")] [SerializeField]
        private Slider langSlider;

        [SerializeField] private TMP_Text langText;
        [SerializeField] private TMP_Text langShortText;

        [Header("Support")] [SerializeField]
        private Button supportBtn;

        [Inject]
        public AppData AppData { get; set; }

        [Inject]
        private SupportTicketService SupportTicketService { get; set; }

        public void SetShadow()
        {
            _shadowBlocker.SetActive(true);
        }

        /// <summary>
        /// If the windows manager has no support window, this returns and leaves this popup open;
        /// otherwise it hands that window the injected service before opening it.
        /// </summary>
        private void OpenSupport()
        {
            var supportWindow = _windowsManager.GetWindow<SupportTicketWindow>();
            if (supportWindow == null)
                return;

            supportWindow.Configure(SupportTicketService);
            _windowsManager.OpenCustom(supportWindow);
            Close();
        }

        public override void OnStartShow()
        {
            base.OnStartShow();

            // These values are assigned before this method adds its listeners, so the assignments
            // do not reach the handlers below.
            sensitivitySlider.value = AppData.SensitivitySlider;
            soundSlider.value = AppData.SoundSlider;
            musicSlider.value = AppData.MusicSlider;

            langSlider.minValue = EnglishSliderValue;
            langSlider.maxValue = RussianSliderValue;
            langSlider.wholeNumbers = true;
            // SetValueWithoutNotify places the slider without raising onValueChanged, so showing
            // the popup never triggers a language change.
            langSlider.SetValueWithoutNotify(GetSliderValue(AppData.CurrentLanguage));

            // Labels use the invariant culture, so a value of 0.5 prints as "0.5" whatever the
            // device locale.
            sensitivityText.text =
                sensitivitySlider.value.ToString(CultureInfo.InvariantCulture);
            soundText.text = soundSlider.value.ToString(CultureInfo.InvariantCulture);
            musicText.text = musicSlider.value.ToString(CultureInfo.InvariantCulture);
            SetLanguageText(AppData.CurrentLanguage);

            // Each subscription here is matched by RemoveAllListeners in OnStartHide; without
            // that, reopening the popup would stack duplicate handlers and write every change
            // several times.
            sensitivitySlider.onValueChanged.AddListener(OnSensitivitySliderValueChanged);
            soundSlider.onValueChanged.AddListener(OnSoundSliderValueChanged);
            musicSlider.onValueChanged.AddListener(OnMusicSliderValueChanged);
            langSlider.onValueChanged.AddListener(OnLanguageSliderValueChanged);
            supportBtn.onClick.AddListener(OpenSupport);
        }

        private void OnMusicSliderValueChanged(float value)
        {
            // AppData is updated on every change the slider reports, not only when the popup
            // closes.
            AppData.MusicSlider = value;
            musicText.text = musicSlider.value.ToString(CultureInfo.InvariantCulture);
        }

        private void OnSoundSliderValueChanged(float value)
        {
            AppData.SoundSlider = value;
            soundText.text = soundSlider.value.ToString(CultureInfo.InvariantCulture);
        }

        private void OnSensitivitySliderValueChanged(float value)
        {
            AppData.SensitivitySlider = value;
            sensitivityText.text = sensitivitySlider.value.ToString(CultureInfo.InvariantCulture);
        }

        private void OnLanguageSliderValueChanged(float value)
        {
            // Any value at or above 1 maps to Russian and anything lower maps to English; for
            // example, 1 gives Russian and 0 gives English.
            var language = value >= RussianSliderValue
                ? LocalizationLanguage.Russian
                : LocalizationLanguage.English;
            // Snaps the slider to the chosen position without notifying, which keeps this handler
            // from running again for the same change.
            langSlider.SetValueWithoutNotify(GetSliderValue(language));
            // Forget starts the update without awaiting it, so this handler returns before AppData
            // has finished switching.
            SetCurrentLanguage(language).Forget();
        }

        private async UniTask SetCurrentLanguage(LocalizationLanguage language)
        {
            await AppData.SetCurrentLanguage(language);
            // The label reads the language back from AppData after the await rather than using the
            // argument, so it shows whatever AppData ended up storing.
            SetLanguageText(AppData.CurrentLanguage);
        }

        private static float GetSliderValue(LocalizationLanguage language)
        {
            return language == LocalizationLanguage.Russian
                ? RussianSliderValue
                : EnglishSliderValue;
        }

        /// <summary>
        /// Only Russian gets its own label; every other language value shows the English label.
        /// </summary>
        private void SetLanguageText(LocalizationLanguage language)
        {
            if (language == LocalizationLanguage.Russian)
            {
                langText.text = "Русский";
            }
            else
            {
                langText.text = "English";
            }
        }

        /// <summary>
        /// Clears every runtime listener on these controls, including any added elsewhere, so the
        /// next OnStartShow begins with none.
        /// </summary>
        public override void OnStartHide()
        {
            base.OnStartHide();
            sensitivitySlider.onValueChanged.RemoveAllListeners();
            soundSlider.onValueChanged.RemoveAllListeners();
            musicSlider.onValueChanged.RemoveAllListeners();
            langSlider.onValueChanged.RemoveAllListeners();
            supportBtn.onClick.RemoveAllListeners();
        }
    }
}
