/*
 * Adds a system font as a TextMeshPro fallback for a chosen language. SetLanguage picks the
 * font-name list for that language, or _defaultFonts when _isLoadAllFonts is set and the language
 * has no entry. GenerateFontAsset takes the first OS font path that contains a listed name and
 * builds a font asset from it. It then appends that asset to the fallback table of every
 * configured TMP font asset and sets IsReady.
 */
using System;
using System.Collections.Generic;
using NorroVel.Localizations;
using TMPro;
using UnityEngine;

namespace NorroVel.Tools
{
    [CreateAssetMenu(fileName = "FontsSystemConfig", menuName = "3rdNorroVel/Modules/FontsSystem")]
    public class FontsSystem : ScriptableObject
    {
        [SerializeField] private List<string> _defaultFonts;
        [SerializeField] private bool _isLoadAllFonts;
        [SerializeField] private TMP_FontAsset[] _fontAssets;
        
        /// <summary>
        /// Names are listed in priority order, and each name is matched as a substring of the OS
        /// font paths.
        /// </summary>
        [SerializeField] private FontsByLanguage _fontsForLanguagesNew = new FontsByLanguage
        {
            { LocalizationLanguage.LangCn, new FontsList { Fonts = new List<string> { "PingFang", "NotoSansCJK", "DroidSansFallback" } } },
            { LocalizationLanguage.LangCnSimplified, new FontsList { Fonts = new List<string> { "PingFang", "NotoSansCJK", "DroidSansFallback" } } },
            { LocalizationLanguage.LangCnTraditional, new FontsList { Fonts = new List<string> { "PingFang", "NotoSansCJK", "DroidSansFallback" } } },
            { LocalizationLanguage.LangJp, new FontsList { Fonts = new List<string> { "HiraginoSans", "PingFang", "NotoSansCJK", "DroidSansFallback" } } },
            { LocalizationLanguage.LangKr, new FontsList { Fonts = new List<string> { "AppleSDGothicNeo", "PingFang", "NotoSansCJK", "DroidSansFallback" } } },
        };
        public bool IsReady { get; private set; }
        
        /// <summary>
        /// Holds the paths already turned into font assets, in memory only, so the same file is not
        /// added twice.
        /// </summary>
        [NonSerialized] private readonly List<string> _generatedOSFonts = new List<string>();
        

        public void Initialize(LocalizationLanguage currentLanguage)
        {

            SetLanguage(currentLanguage);
        }

        public void SetLanguage(LocalizationLanguage currentLanguage)
        {
            // A language with no entry needs no fallback while _isLoadAllFonts is off, so the
            // system is ready at once.
            if (!_fontsForLanguagesNew.ContainsKey(currentLanguage) && !_isLoadAllFonts)
            {
                IsReady = true;
                return;
            }

            List<string> fontsList;
            fontsList = _fontsForLanguagesNew.TryGetValue(currentLanguage, out var value) ? value.Fonts : _defaultFonts;
            GenerateFontAsset(fontsList);
        }

        private void GenerateFontAsset(List<string> fontNames)
        {
            var osFonts = Font.GetPathsToOSFonts();
            TMP_FontAsset fontAsset = null; string fontPath = null;
            // Example for LangJp: every OS path is checked for "HiraginoSans" first, and
            // "PingFang" is tried only if no path contains it.
            for (int i = 0; i < fontNames.Count; i++)
            {
                for (int j = 0; j < osFonts.Length; j++)
                {
                    if (osFonts[j].Contains(fontNames[i]))
                    {
                        // If the matched path was already used, the method returns without a new
                        // asset and leaves IsReady as it was.
                        if (_generatedOSFonts.Contains(osFonts[j]))
                            return;
                        fontPath = osFonts[j];
                        fontAsset = TMP_FontAsset.CreateFontAsset(new Font(osFonts[j]));
                        break;
                    }
                }

                if(fontAsset != null) break;
            }

            // When no listed name matches any OS path, nothing is added and IsReady is left
            // unchanged.
            if (fontAsset == null)
                return;
            
            _generatedOSFonts.Add(fontPath);
            foreach (var fontAssetField in _fontAssets)
            {
                fontAssetField.fallbackFontAssetTable.Add(fontAsset);
            }

            IsReady = true;
        }

        [Serializable]
        public class FontsByLanguage : global::Tools.ClientSerializableDictionary<LocalizationLanguage, FontsList>
        {
        }

        [Serializable]
        public class FontsList
        {
            public List<string> Fonts;
        }
    }
}
