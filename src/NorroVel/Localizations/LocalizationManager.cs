/*
 * A static store of translated strings. Initialize picks a language, loads that language's
 * protobuf table and the default language's table from StreamingAssets, then refreshes the
 * registered texts and, a frame later, the images. SetLanguage makes the same switch at runtime,
 * loading a table when needed and raising events before and after. TranslateKey tries the optional
 * world-content tables first, then the lockit tables, and falls back to the key itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cysharp.Threading.Tasks;
using NorroVel.DataManager;
using NorroVel.Tools;
using NorroVel.Tools.Extensions;
using UnityEngine;

namespace NorroVel.Localizations
{
    public static class LocalizationManager
    {
        /// <summary>
        /// The slot takes the key from GetLanguageKey, e.g. French gives
        /// Localizations/lockit_fr.bin.
        /// </summary>
        private const string PATH_TEMPLATE = "Localizations/lockit_{0}.bin";
        private const string FONTS_SYSTEM_PATH = "FontsSystemConfig";
        
        public static LocalizationLanguage CurrentLanguage { get; private set; } = LocalizationLanguage.English;
        public static bool IsLoaded { get; private set; }
        public static RuntimeLocalizationTool RuntimeLocalizationTool => _runtimeLocalizationTool;

        public static event Action OnPreChangeLanguageEvent;
        public static event Action OnChangeLanguageEvent;
        
        public static readonly LocalizationLanguage DefaultLanguage = LocalizationLanguage.English;
        
        private static RuntimeLocalizationTool _runtimeLocalizationTool;
        
        /// <summary>
        /// Per-language tables keyed by the language's integer value. They are created by
        /// Initialize, which SetLanguage needs to have run first.
        /// </summary>
        private static LockitContainer _lockit;
        private static FontsSystem _fontsSystem;
        /// <summary>
        /// Set from outside. While the English table is null, world-content lookup is off; of all
        /// the languages, only Russian and English use these tables.
        /// </summary>
        private static IReadOnlyDictionary<string, string> _contentEnglish;
        private static IReadOnlyDictionary<string, string> _contentRussian;

        public static async UniTask<bool> Initialize(LocalizationLanguage language = LocalizationLanguage.Unknown,
            bool loadDefault = true)
        {
            _lockit = new LockitContainer();
            // Unknown means detect the device language, which GetDeviceLanguage resolves to
            // English.
            CurrentLanguage = language == LocalizationLanguage.Unknown ? GetSystemLanguageNative() : language;
            // This is not awaited, so loading goes on while the fonts config is fetched. When the
            // config arrives and is not ready for the language, CurrentLanguage is reset to the
            // default.
            LoadFontsSystem().Forget();
            // Example: German with loadDefault gives [German, English]; English gives just
            // [English].
            var loadLanguages = GetLanguagesToLoad(loadDefault);
            foreach (var langToLoad in loadLanguages)
            {
                await LoadLanguageProtoAsync(langToLoad);
            }

            LocalizationText.TranslateAll();
            await UniTask.NextFrame();
            LocalizationImage.TranslateAll();
            
            IsLoaded = true;
            return true;
        }

        private static async UniTaskVoid LoadFontsSystem()
        {
            _fontsSystem = await DM.Resources.LoadUnityObjectAsync<FontsSystem>(FONTS_SYSTEM_PATH);
            if (_fontsSystem != null)
            {
                _fontsSystem.Initialize(CurrentLanguage);
                if (_fontsSystem.IsReady)
                {
                    return;
                }
                CurrentLanguage = DefaultLanguage;
            }
        }

        private static LocalizationLanguage[] GetLanguagesToLoad(bool loadDefault)
        {
            if (CurrentLanguage != DefaultLanguage && loadDefault)
            {
                return new[] { CurrentLanguage, DefaultLanguage };
            }
            return new[] { CurrentLanguage };
        }

        public static async UniTask<bool> SetLanguage(LocalizationLanguage language)
        {
            return await SetLanguageAsync(language);
        }

        private static async UniTask<bool> SetLanguageAsync(LocalizationLanguage language)
        {
            // The pre-change event fires even if the switch then fails for lack of a table.
            OnPreChangeLanguageEvent?.Invoke();
            var languageId = (int)language;
            if (!_lockit.Container.ContainsKey(languageId))
            {
                await LoadLanguageProtoAsync(language);
            }

            // Still missing means the file gave no table; CurrentLanguage then stays unchanged.
            if (!_lockit.Container.ContainsKey(languageId))
            {
                return false;
            }

            CurrentLanguage = language;
            _fontsSystem?.SetLanguage(CurrentLanguage);
            LocalizationText.TranslateAll();
            await UniTask.NextFrame();
            LocalizationImage.TranslateAll();
            OnChangeLanguageEvent?.Invoke();

            return true;
        }
        
        private static async UniTask<bool> LoadLanguageProtoAsync(LocalizationLanguage language)
        {
            // Languages with the same key read the same file, e.g. Belarusian and Ukrainian both
            // read lockit_ru.bin, but each table is stored under its own enum value.
            var fullPath = Path.Combine(Application.streamingAssetsPath,
                string.Format(PATH_TEMPLATE, GetLanguageKey(language)));

            var loaded = await DM.Streaming.LoadProtobufAsync(LockitLangContainer.Parser, fullPath);
            if (loaded != null)
            {
                _lockit.Container.Add((int)language, loaded);
            }
            return true;
        }

        /// <summary>
        /// Gives the two-letter key used in file names and lockit JSON; anything unlisted,
        /// including English and Unknown, gives "en".
        /// </summary>
        public static string GetLanguageKey(LocalizationLanguage language)
        {
            switch (language)
            {
                case LocalizationLanguage.Belarusian:
                case LocalizationLanguage.Russian:
                case LocalizationLanguage.Ukrainian:
                    return "ru";
                case LocalizationLanguage.French:
                    return "fr";
                case LocalizationLanguage.Turkish:
                    return "tr";
                case LocalizationLanguage.German:
                    return "de";
                case LocalizationLanguage.Italian:
                    return "it";
                case LocalizationLanguage.Japanese:
                    return "ja";
                case LocalizationLanguage.Korean:
                    return "ko";
                case LocalizationLanguage.Portuguese:
                    return "pt";
                case LocalizationLanguage.Spanish:
                    return "es";
                case LocalizationLanguage.Chinese:
                case LocalizationLanguage.ChineseSimplified:
                case LocalizationLanguage.ChineseTraditional:
                    return "zh";
                case LocalizationLanguage.Hindi:
                    return "hi";
                case LocalizationLanguage.Malay:
                    return "ms";
                default:
                    return "en";
            }
        }

        /// <summary>
        /// Reverses GetLanguageKey but cannot restore grouped languages: "ru" gives Russian and
        /// "zh" gives Chinese, so Belarusian or ChineseTraditional do not round-trip. Unknown keys
        /// give English.
        /// </summary>
        public static LocalizationLanguage GetLocalizationLanguage(string key)
        {
            return key switch
            {
                "hi" => LocalizationLanguage.Hindi,
                "ru" => LocalizationLanguage.Russian,
                "fr" => LocalizationLanguage.French,
                "tr" => LocalizationLanguage.Turkish,
                "de" => LocalizationLanguage.German,
                "it" => LocalizationLanguage.Italian,
                "ja" => LocalizationLanguage.Japanese,
                "ko" => LocalizationLanguage.Korean,
                "pt" => LocalizationLanguage.Portuguese,
                "es" => LocalizationLanguage.Spanish,
                "zh" => LocalizationLanguage.Chinese,
                "ms" => LocalizationLanguage.Malay,
                _ => LocalizationLanguage.English,
            };
        }

        public static LocalizationLanguage GetSystemLanguageNative()
        {
            return GetLocalizationLanguage(GetDeviceLanguage());
        }
        
        /// <summary>
        /// Returns "en" on every call, so GetSystemLanguageNative yields English.
        /// </summary>
        public static string GetDeviceLanguage()
        {
            return GetLanguageKey(LocalizationLanguage.English);
        }

        public static void SetWorldContentTranslations(
            IReadOnlyDictionary<string, string> english,
            IReadOnlyDictionary<string, string> russian)
        {
            _contentEnglish = english;
            _contentRussian = russian;
        }

        /// <summary>
        /// Returns null rather than empty on a miss, so callers move on to the next source. Only
        /// languages keyed "ru" or "en" use world content; French, for example, gives null.
        /// </summary>
        private static string TranslateWorldContent(string key)
        {
            if (_contentEnglish == null || string.IsNullOrEmpty(key))
            {
                return null;
            }

            var selected = GetLanguageKey(CurrentLanguage) switch
            {
                "ru" => _contentRussian,
                "en" => _contentEnglish,
                _ => null
            };

            return selected != null && selected.TryGetValue(key, out var value) ? value : null;
        }

        /// <summary>
        /// The raw key is tried in world content first. Next come the lockit tables, if the key
        /// parses to a LockitKey. Last, world content and English content are tried under the key's
        /// identifier form, e.g. "daily-reward" with no enum match is looked up as "daily_reward".
        /// A miss gives an empty string, and a null key gives an empty string as well.
        /// </summary>
        public static string TranslateKey(string key, bool emptyIfNotFound = false)
        {
            var worldValue = TranslateWorldContent(key);
            if (worldValue != null)
            {
                return worldValue;
            }

            var lockitKey = key.ToLockitKey();
            if (lockitKey != LockitKey.none)
            {
                return TranslateKey(lockitKey, emptyIfNotFound);
            }

            if (_contentEnglish == null || string.IsNullOrEmpty(key))
                return string.Empty;

            var enumKey = key.ToLockitEnumName();
            var worldEnumValue = TranslateWorldContent(enumKey);
            if (worldEnumValue != null)
            {
                return worldEnumValue;
            }

            return _contentEnglish.TryGetValue(enumKey, out var contentValue) ? contentValue : string.Empty;
        }

        /// <summary>
        /// Sources in order: world content under the enum name, the current language's table,
        /// English world content, the default language's table, then the name itself. With
        /// emptyIfNotFound the name fallback becomes empty, and so does a translation that equals
        /// the name.
        /// </summary>
        public static string TranslateKey(LockitKey key, bool emptyIfNotFound = false)
        {
            string TranslateForLanguage(LocalizationLanguage language)
            {
                int keyNumber = (int)key;
                int langNumber = (int)language;
                if (!_lockit.Container.TryGetValue(langNumber, out var langContainer) ||
                    langContainer?.LangContainer == null ||
                    !langContainer.LangContainer.ContainsKey(keyNumber))
                {
                    return null;
                }

                return langContainer.LangContainer[keyNumber];
            }

            if (key == LockitKey.none)
            {
                return string.Empty;
            }

            var enumKey = key.ToString();
            var worldValue = TranslateWorldContent(enumKey);
            if (worldValue != null)
            {
                return worldValue;
            }

            if (_lockit?.Container == null)
            {
                return emptyIfNotFound ? string.Empty : enumKey;
            }

            var result = TranslateForLanguage(CurrentLanguage);
            // Empty strings count as missing, so an empty entry falls through to the next source.
            if (string.IsNullOrEmpty(result) && _contentEnglish != null)
            {
                _contentEnglish.TryGetValue(enumKey, out result);
            }

            if (string.IsNullOrEmpty(result))
            {
                result = TranslateForLanguage(DefaultLanguage);
            }
            if (string.IsNullOrEmpty(result))
                result = enumKey;

            return result == enumKey && emptyIfNotFound ? string.Empty : result;
        }

        /// <summary>
        /// Tries the current language first. If the result is empty or equals defaultVal's text, it
        /// tries the default language; e.g. a key missing for French gives defaultVal's text, so
        /// English is tried next.
        /// </summary>
        public static string TranslateKey<T2>(Dictionary<LocalizationLanguage, Dictionary<T2, string>> localization, T2 key, T2 defaultVal)
        {
            var result = TranslateKey(localization, CurrentLanguage, key, defaultVal);
            if (!string.IsNullOrEmpty(result) && result != defaultVal.ToString())
            {
                return result;
            }

            result = TranslateKey(localization, DefaultLanguage, key, defaultVal);
            return result;
        }

        /// <summary>
        /// Gives defaultVal.ToString() when the language or key is absent.
        /// </summary>
        public static string TranslateKey<T1, T2>(Dictionary<T1, Dictionary<T2, string>> localization, T1 language, T2 key, T2 defaultVal)
        {
            return TryGetTranslateFromDict(localization, language, key, out var resultValue)
                ? resultValue : defaultVal.ToString();
        }

        private static bool TryGetTranslateFromDict<T1, T2>(
            Dictionary<T1, Dictionary<T2, string>> localization,
            T1 language, T2 key, out string result)
        {
            if (localization.ContainsKey(language))
            {
                var translateByKeyDictionary = localization[language];
                if (translateByKeyDictionary.ContainsKey(key))
                {
                    result = translateByKeyDictionary[key];
                    return true;
                }
            }

            result = null;
            return false;
        }

        /// <summary>
        /// A randomCount above 1 appends a variant suffix from _1 to _randomCount, since
        /// Random.Range's integer maximum is exclusive. For example "daily" with 3 can give
        /// "daily_2", read as "daily_2_title" and "daily_2_body". At 1 or below, including the -1
        /// used by GetNotification(key), the key is left unchanged.
        /// </summary>
        public static NotificationLocalize GetNotificationNative(string key, int randomCount)
        {
            if (randomCount > 1)
            {
                key += $"_{UnityEngine.Random.Range(1, randomCount + 1)}";
            }

            return new NotificationLocalize
            {
                Title = TranslateKey($"{key}_title"),
                Body = TranslateKey($"{key}_body"),
                Key = key
            };
        }

        public static NotificationLocalize GetNotification(string key, int randomCount)
        {
            return GetNotificationNative(key, randomCount);
        }

        public static NotificationLocalize GetNotification(string key)
        {
            return GetNotificationNative(key, -1);
        }
    }
}
