// Stand-in for TMPro.TMP_InputField's keyboard handling: while the field is focused, the
// characters typed in a frame (Input.inputString, which the host feeds) are its keystrokes.
// Backspace deletes the last character; Enter or Return ends the edit (onEndEdit, the selection
// is released) and raises onSubmit; any other character that IsValidChar accepts goes to Append.
using UnityEngine;
using UnityEngine.EventSystems;

namespace TMPro
{
    public partial class TMP_InputField
    {
        void LateUpdate()
        {
            if (!m_Focused || !IsActive() || !IsInteractable()) return;
            var typed = Input.inputString;
            if (string.IsNullOrEmpty(typed)) return;
            foreach (char c in typed)
            {
                if (!m_Focused) break;
                switch (c)
                {
                    case '\b':
                        if (m_Text.Length > 0)
                        {
                            m_Text = m_Text.Substring(0, m_Text.Length - 1);
                            onValueChanged.Invoke(m_Text);
                        }
                        break;
                    case '\n':
                    case '\r':
                        Submit();
                        break;
                    default:
                        if (IsValidChar(c)) Append(c);
                        break;
                }
            }
        }

        // Ends the edit first, so a submit listener may focus the field again.
        void Submit()
        {
            m_Focused = false;
            var es = EventSystem.current;
            if (es != null && es.currentSelectedGameObject == gameObject) es.SetSelectedGameObject(null);
            onEndEdit.Invoke(m_Text);
            onSubmit.Invoke(m_Text);
        }
    }
}
