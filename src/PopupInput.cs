/*
 * Single-line text prompt: Initialize sets a localized title, starting text and placeholder and
 * stores a callback. The first OK click resolves a title and passes it to that callback once the
 * window has closed.
 */
using System;
using NorroVel.Localizations;
using NorroVel.Windows;
using Server.Trade;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PopupInput : BaseWindow
{
    [SerializeField] private Button _buttonOk;
    [SerializeField] private TMP_InputField _text;
    [SerializeField] private TMP_Text _title;

    private Action<string> _action;
    private bool _isConfirmed;
    private string _emptyInputResult;

    /// <summary>
    /// Caps input at 32 characters and turns a null initialText or placeholder into empty text. It
    /// resets _isConfirmed, so a reused popup accepts one more OK.
    /// </summary>
    public void Initialize(Action<string> action, LockitKey titleKey, string initialText, string placeholder = null, string emptyInputResult = null)
    {
        _action = action;
        _isConfirmed = false;
        _emptyInputResult = emptyInputResult;
        _title.text = LocalizationManager.TranslateKey(titleKey);
        _text.characterLimit = 32;
        _text.text = initialText ?? string.Empty;
        if (_text.placeholder is TMP_Text placeholderLabel)
        {
            placeholderLabel.text = placeholder ?? string.Empty;
        }

        _buttonOk.onClick.RemoveListener(OnOkClicked);
        _buttonOk.onClick.AddListener(OnOkClicked);
    }


    private void OnOkClicked()
    {
        // Repeat clicks are ignored until the next Initialize.
        if (_isConfirmed)
        {
            return;
        }

        _isConfirmed = true;

        // Captured now, so a later Initialize cannot change which callback receives this title.
        var onClick = _action;
        // Fallback order is typed text, then emptyInputResult, then the placeholder text, each
        // normalized; the result can still be empty.
        var title = PlayerTradeRules.NormalizeTitle(_text.text);
        if (string.IsNullOrEmpty(title))
        {
            title = PlayerTradeRules.NormalizeTitle(_emptyInputResult);
        }

        if (string.IsNullOrEmpty(title) && _text.placeholder is TMP_Text placeholderLabel)
        {
            title = PlayerTradeRules.NormalizeTitle(placeholderLabel.text);
        }
        Close(() => onClick?.Invoke(title));
    }
    private void OnDestroy()
    {
        _buttonOk.onClick.RemoveListener(OnOkClicked);
    }
}
