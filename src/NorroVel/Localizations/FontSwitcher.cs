/*
 * On start, sets the sibling TextMeshPro text's font from a static cache keyed by font type,
 * loading "<type> SDF" from Resources the first time a type is needed.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace NorroVel.Localizations
{
    public class FontSwitcher : MonoBehaviour
    {
        [SerializeField] 
        private FontType _fontType;
        
        private TextMeshProUGUI _text;

        private static readonly Dictionary<FontType, TMP_FontAsset> _fontMap = new();
        
        private void Start()
        {
            _text = GetComponent<TextMeshProUGUI>();
            SwitchFont();
        }

        private void SwitchFont()
        {
            if (!_fontMap.ContainsKey(_fontType))
            {
                var font = default(TMP_FontAsset);
                font = Resources.Load<TMP_FontAsset>($"{_fontType} SDF");
                // The cache stores a failed load as null too, so later components reuse that
                // result without loading again.
                _fontMap.Add(_fontType, font);
            }

            _text.font = _fontMap[_fontType];
        }
    }
}
