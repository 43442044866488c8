// Stand-in for TMPro.TMP_InputField: an editable text. Real: text (with the character limit and
// the content type's validation) raising onValueChanged when it changes; focus by a left click,
// by ActivateInputField or by EventSystem.SetSelectedGameObject, which raises onSelect; losing
// the selection ends the edit and raises onEndEdit. Typed characters go through IsValidChar and
// Append (both overridable), as keystrokes do in TextMeshPro. The host types by focusing the
// field and then either setting text or feeding characters (see the typing part).
using System;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public partial class TMP_InputField : Selectable, IPointerClickHandler
    {
        public enum ContentType
        {
            Standard = 0,
            IntegerNumber = 2,
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SelectionEvent : UnityEvent<string>
        {
        }

        [SerializeField] string m_Text = string.Empty;
        [SerializeField] int m_CharacterLimit;
        [SerializeField] ContentType m_ContentType = ContentType.Standard;
        [SerializeField] Graphic m_Placeholder;
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] SubmitEvent m_OnSubmit = new SubmitEvent();
        [SerializeField] SelectionEvent m_OnSelect = new SelectionEvent();

        [NonSerialized] bool m_Focused;

        public OnChangeEvent onValueChanged => m_OnValueChanged ??= new OnChangeEvent();
        public SubmitEvent onEndEdit => m_OnEndEdit ??= new SubmitEvent();
        public SubmitEvent onSubmit => m_OnSubmit ??= new SubmitEvent();
        public SelectionEvent onSelect => m_OnSelect ??= new SelectionEvent();

        // Setting it validates it for the content type, cuts it to the character limit and raises
        // onValueChanged when it changed.
        public string text
        {
            get => m_Text;
            set => SetText(value, true);
        }

        // At most this many characters (0 = no limit).
        public int characterLimit
        {
            get => m_CharacterLimit;
            set => m_CharacterLimit = Math.Max(0, value);
        }

        public ContentType contentType
        {
            get => m_ContentType;
            set => m_ContentType = value;
        }

        // The graphic shown while the text is empty.
        public Graphic placeholder
        {
            get => m_Placeholder;
            set => m_Placeholder = value;
        }

        // Focuses the field for typing (and selects it in the event system).
        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable()) return;
            var es = EventSystem.current;
            if (es != null)
            {
                if (es.currentSelectedGameObject != gameObject) es.SetSelectedGameObject(gameObject);
                else m_Focused = true;
            }
            else if (!m_Focused)
            {
                OnSelected();
            }
        }

        // A left click focuses the field.
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
            ActivateInputField();
        }

        internal override void OnSelected()
        {
            onSelect.Invoke(m_Text);
            if (IsActive() && IsInteractable()) m_Focused = true;
        }

        internal override void OnDeselected()
        {
            if (!m_Focused) return;
            m_Focused = false;
            onEndEdit.Invoke(m_Text);
        }

        internal override void OnComponentDisable()
        {
            var es = EventSystem.current;
            if (es != null && es.currentSelectedGameObject == gameObject) es.SetSelectedGameObject(null);
            m_Focused = false;
        }

        // Whether a typed character can go into the text at all (control characters other than
        // tab and newline cannot).
        protected virtual bool IsValidChar(char c)
        {
            if (c == '\0' || c == (char)127) return false;
            if (c == '\t' || c == '\n') return true;
            return !char.IsControl(c);
        }

        // Adds a typed character at the end: checked against the content type and the character
        // limit, then onValueChanged.
        protected virtual void Append(char input)
        {
            if (!IsInteractable()) return;
            input = Validate(m_Text, m_Text.Length, input);
            if (input == '\0') return;
            if (m_CharacterLimit > 0 && m_Text.Length >= m_CharacterLimit) return;
            m_Text += input;
            onValueChanged.Invoke(m_Text);
        }

        // The character as the content type accepts it at that position, or '\0'.
        char Validate(string current, int position, char c)
        {
            switch (m_ContentType)
            {
                case ContentType.IntegerNumber:
                    if (c >= '0' && c <= '9') return c;
                    if (c == '-' && position == 0 && current.IndexOf('-') < 0) return c;
                    return '\0';
                default:
                    return c;
            }
        }

        void SetText(string value, bool sendCallback)
        {
            value ??= string.Empty;
            if (m_Text == value) return;
            string result = value;
            if (m_ContentType != ContentType.Standard)
            {
                var sb = new StringBuilder(value.Length);
                foreach (var ch in value)
                {
                    var v = Validate(sb.ToString(), sb.Length, ch);
                    if (v != '\0') sb.Append(v);
                }
                result = sb.ToString();
            }
            if (m_CharacterLimit > 0 && result.Length > m_CharacterLimit)
                result = result.Substring(0, m_CharacterLimit);
            if (m_Text == result) return;
            m_Text = result;
            if (sendCallback) onValueChanged.Invoke(m_Text);
        }
    }
}
