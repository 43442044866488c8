// Stand-in for TextMeshPro's text components (TMPro.TMP_Text, TextMeshProUGUI, TextMeshPro) and
// their text info (TMP_TextInfo, TMP_CharacterInfo, TMP_MeshInfo, TMP_LinkInfo). Real: the text,
// SetText formatting, and the parsed text info: rich-text tags are stripped when counting
// characters, and <link="id">...</link> tags become TMP_LinkInfo entries (GetLinkID /
// GetLinkText). Plain: no font is read and no glyph mesh is built, so every character counts as
// not visible and the bounds are empty; colours, sizes and modes are only held.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextOverflowModes
    {
        Overflow = 0,
    }

    public enum TextWrappingModes
    {
        Normal = 1,
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] string m_text = string.Empty;
        [SerializeField] TMP_FontAsset m_fontAsset;
        [SerializeField] float m_fontSize = 36f;
        [SerializeField] float m_fontSizeMin = 18f;
        [SerializeField] float m_fontSizeMax = 72f;
        [SerializeField] bool m_enableAutoSizing;
        [SerializeField] Color32 m_faceColor = new Color32(255, 255, 255, 255);
        [SerializeField] Color32 m_outlineColor = new Color32(0, 0, 0, 255);
        [SerializeField] TextOverflowModes m_overflowMode = TextOverflowModes.Overflow;
        [SerializeField] TextWrappingModes m_TextWrappingMode = TextWrappingModes.Normal;
        [SerializeField] bool m_isRichText = true;
        [SerializeField] int m_maxVisibleCharacters = 99999;
        [SerializeField] int m_maxVisibleLines = 99999;

        [NonSerialized] TMP_TextInfo m_textInfo;
        [NonSerialized] bool m_parsed;

        // Raised when the text's mesh is (re)built, i.e. by ForceMeshUpdate.
        public event Action<TMP_TextInfo> OnPreRenderText;

        public virtual string text
        {
            get => m_text;
            set
            {
                value ??= string.Empty;
                if (m_text == value) return;
                m_text = value;
                TextChanged();
            }
        }

        public void SetText(string sourceText) => text = sourceText;

        public void SetText(StringBuilder sourceText) => text = sourceText?.ToString();

        // The format takes .NET composite formatting ("{0:00}", "{0:0}%"), with the invariant culture.
        public void SetText(string sourceText, float arg0) => text = Format(sourceText, arg0);

        public void SetText(string sourceText, float arg0, float arg1) => text = Format(sourceText, arg0, arg1);

        static string Format(string format, params object[] args)
            => format == null ? string.Empty : string.Format(CultureInfo.InvariantCulture, format, args);

        public TMP_FontAsset font
        {
            get => m_fontAsset;
            set
            {
                m_fontAsset = value;
                havePropertiesChanged = true;
            }
        }

        public float fontSize
        {
            get => m_fontSize;
            set
            {
                m_fontSize = value;
                havePropertiesChanged = true;
            }
        }

        public float fontSizeMin
        {
            get => m_fontSizeMin;
            set => m_fontSizeMin = value;
        }

        public float fontSizeMax
        {
            get => m_fontSizeMax;
            set => m_fontSizeMax = value;
        }

        public bool enableAutoSizing
        {
            get => m_enableAutoSizing;
            set => m_enableAutoSizing = value;
        }

        // The colour's alpha.
        public float alpha
        {
            get => color.a;
            set
            {
                var c = color;
                c.a = value;
                color = c;
            }
        }

        public Color32 faceColor
        {
            get => m_faceColor;
            set => m_faceColor = value;
        }

        public Color32 outlineColor
        {
            get => m_outlineColor;
            set => m_outlineColor = value;
        }

        public TextOverflowModes overflowMode
        {
            get => m_overflowMode;
            set => m_overflowMode = value;
        }

        public TextWrappingModes textWrappingMode
        {
            get => m_TextWrappingMode;
            set => m_TextWrappingMode = value;
        }

        // Whether tags in the text are parsed (and hidden) rather than shown.
        public bool richText
        {
            get => m_isRichText;
            set
            {
                if (m_isRichText == value) return;
                m_isRichText = value;
                TextChanged();
            }
        }

        public int maxVisibleCharacters
        {
            get => m_maxVisibleCharacters;
            set => m_maxVisibleCharacters = value;
        }

        public int maxVisibleLines
        {
            get => m_maxVisibleLines;
            set => m_maxVisibleLines = value;
        }

        // Set when something changed since the mesh was last built.
        public bool havePropertiesChanged { get; set; }

        // The parsed text: characters and links.
        public TMP_TextInfo textInfo
        {
            get
            {
                if (!m_parsed) Parse();
                return m_textInfo;
            }
        }

        // The mesh's bounds in local space; no glyphs are laid out, so they are empty.
        public Bounds bounds => new Bounds(Vector3.zero, Vector3.zero);

        // Rebuilds the text info now and raises OnPreRenderText. Does nothing on an inactive
        // object unless ignoreActiveState.
        public virtual void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            if (!ignoreActiveState && !isActiveAndEnabled) return;
            if (forceTextReparsing || !m_parsed) Parse();
            havePropertiesChanged = false;
            OnPreRenderText?.Invoke(m_textInfo);
        }

        // Would upload edited vertices to the mesh; there is no mesh here.
        public virtual void UpdateVertexData()
        {
        }

        void TextChanged()
        {
            m_parsed = false;
            havePropertiesChanged = true;
        }

        void Parse()
        {
            m_textInfo ??= new TMP_TextInfo();
            m_textInfo.Fill(m_text ?? string.Empty, m_isRichText, this);
            m_parsed = true;
        }
    }

    // The text component of the UI (under a Canvas).
    public class TextMeshProUGUI : TMP_Text
    {
    }

    // The text component drawn in the world by a mesh renderer.
    public class TextMeshPro : TMP_Text
    {
    }

    // What the text holds after parsing.
    public class TMP_TextInfo
    {
        // Characters of the text with the tags removed.
        public int characterCount;
        public TMP_CharacterInfo[] characterInfo = Array.Empty<TMP_CharacterInfo>();
        public TMP_MeshInfo[] meshInfo = { new TMP_MeshInfo { vertices = Array.Empty<Vector3>() } };
        // Lines of the text: only its explicit line breaks count, as nothing is wrapped here.
        public int lineCount;
        public int linkCount;
        public TMP_LinkInfo[] linkInfo = Array.Empty<TMP_LinkInfo>();

        internal void Fill(string source, bool richText, TMP_Text owner)
        {
            var visible = new StringBuilder(source.Length);
            var links = new List<TMP_LinkInfo>();
            int openLink = -1;
            int i = 0;
            while (i < source.Length)
            {
                char c = source[i];
                if (richText && c == '<' && TryReadTag(source, i, out int end, out string name, out string value, out bool closing))
                {
                    if (name == "link")
                    {
                        if (openLink >= 0) links[openLink] = links[openLink].Closed(visible);
                        openLink = -1;
                        if (!closing)
                        {
                            links.Add(new TMP_LinkInfo(owner, value ?? string.Empty, visible.Length));
                            openLink = links.Count - 1;
                        }
                    }
                    else if (name == "br" && !closing)
                    {
                        visible.Append('\n');
                    }
                    i = end + 1;
                    continue;
                }
                visible.Append(c);
                i++;
            }
            if (openLink >= 0) links[openLink] = links[openLink].Closed(visible);

            characterCount = visible.Length;
            lineCount = 0;
            if (characterCount > 0)
            {
                lineCount = 1;
                for (int k = 0; k < visible.Length; k++)
                    if (visible[k] == '\n') lineCount++;
            }
            if (characterInfo.Length < characterCount)
                characterInfo = new TMP_CharacterInfo[characterCount];
            for (int k = 0; k < characterInfo.Length; k++)
                characterInfo[k] = default;
            linkInfo = links.ToArray();
            linkCount = linkInfo.Length;
        }

        // A tag at source[start] == '<': "<name>", "<name=value>", "<name="value">", "</name>".
        // Anything else (no closing '>', a name not starting with a letter or '#') is text.
        static bool TryReadTag(string source, int start, out int end, out string name, out string value, out bool closing)
        {
            name = null;
            value = null;
            closing = false;
            end = source.IndexOf('>', start + 1);
            if (end < 0) return false;
            var body = source.Substring(start + 1, end - start - 1);
            if (body.IndexOf('<') >= 0 || body.Length == 0) return false;
            if (body[0] == '/')
            {
                closing = true;
                body = body.Substring(1);
                if (body.Length == 0) return false;
            }
            if (!char.IsLetter(body[0]) && body[0] != '#') return false;
            int eq = body.IndexOf('=');
            int space = body.IndexOf(' ');
            int nameEnd = eq >= 0 ? eq : space >= 0 ? space : body.Length;
            if (space >= 0 && space < nameEnd) nameEnd = space;
            name = body.Substring(0, nameEnd).Trim().ToLowerInvariant();
            if (eq >= 0)
            {
                value = body.Substring(eq + 1).Trim();
                if (value.Length >= 2 && (value[0] == '"' || value[0] == '\'') && value[value.Length - 1] == value[0])
                    value = value.Substring(1, value.Length - 2);
            }
            return true;
        }
    }

    public struct TMP_CharacterInfo
    {
        // Whether a glyph quad was built for the character (never, here).
        public bool isVisible;
        public int vertexIndex;
        public int materialReferenceIndex;
        public float baseLine;
    }

    public struct TMP_MeshInfo
    {
        public Vector3[] vertices;
    }

    // A <link> of the text: its id and the characters it wraps.
    public struct TMP_LinkInfo
    {
        TMP_Text textComponent;
        int linkTextfirstCharacterIndex;
        int linkTextLength;
        string m_Id;
        string m_Text;

        internal TMP_LinkInfo(TMP_Text owner, string id, int firstCharacter)
        {
            textComponent = owner;
            linkTextfirstCharacterIndex = firstCharacter;
            linkTextLength = 0;
            m_Id = id;
            m_Text = string.Empty;
        }

        internal TMP_LinkInfo Closed(StringBuilder visible)
        {
            var copy = this;
            copy.linkTextLength = visible.Length - linkTextfirstCharacterIndex;
            copy.m_Text = visible.ToString(linkTextfirstCharacterIndex, copy.linkTextLength);
            return copy;
        }

        public string GetLinkID() => m_Id ?? string.Empty;

        public string GetLinkText() => m_Text ?? string.Empty;
    }
}
