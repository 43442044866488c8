// Stand-in for UnityEngine.UI.Graphic, MaskableGraphic, Image, RawImage and Text, with the text
// layout enums (TextAnchor, HorizontalWrapMode, VerticalWrapMode). Plain: they hold colour,
// sprite, texture, material and text and draw nothing; raycastTarget is honoured by
// GraphicRaycaster.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft = 0,
        MiddleLeft = 3,
        MiddleCenter = 4,
    }

    public enum HorizontalWrapMode
    {
        Wrap = 0,
    }

    public enum VerticalWrapMode
    {
        Truncate = 0,
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        static Material s_DefaultMaterial;

        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;
        [SerializeField] Material m_Material;

        /// <summary>
        /// In Unity, setting color or the other drawing properties in this file (material, sprite,
        /// preserveAspect, texture, uvRect, text and the font settings) marks the graphic dirty so
        /// it is rebuilt; in this stub every setter only stores the value.
        /// </summary>
        public virtual Color color
        {
            get => m_Color;
            set => m_Color = value;
        }

        // Whether the graphic takes pointer raycasts.
        public virtual bool raycastTarget
        {
            get => m_RaycastTarget;
            set => m_RaycastTarget = value;
        }

        public RectTransform rectTransform => transform as RectTransform;

        // The material set on the graphic, else the shared default UI material.
        public virtual Material material
        {
            // Unity takes the fallback from the canvas default material. This stub builds its own
            // from Shader.Find("UI/Default") on first use, then shares it through the static
            // field.
            get
            {
                if (m_Material != null) return m_Material;
                if (s_DefaultMaterial == null)
                    s_DefaultMaterial = new Material(Shader.Find("UI/Default")) { name = "Default UI Material" };
                return s_DefaultMaterial;
            }
            set => m_Material = value;
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] bool m_PreserveAspect;

        public Sprite sprite
        {
            get => m_Sprite;
            set => m_Sprite = value;
        }

        public bool preserveAspect
        {
            get => m_PreserveAspect;
            set => m_PreserveAspect = value;
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;
        [SerializeField] Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        public Texture texture
        {
            get => m_Texture;
            set => m_Texture = value;
        }

        // The part of the texture shown, in 0..1 texture coordinates.
        public Rect uvRect
        {
            get => m_UVRect;
            set => m_UVRect = value;
        }
    }

    // The legacy UI text.
    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = string.Empty;
        [SerializeField] Font m_Font;
        [SerializeField] int m_FontSize = 14;
        [SerializeField] TextAnchor m_Alignment = TextAnchor.UpperLeft;
        [SerializeField] HorizontalWrapMode m_HorizontalOverflow = HorizontalWrapMode.Wrap;
        [SerializeField] VerticalWrapMode m_VerticalOverflow = VerticalWrapMode.Truncate;

        public virtual string text
        {
            get => m_Text;
            set => m_Text = value ?? string.Empty;
        }

        public Font font
        {
            get => m_Font;
            set => m_Font = value;
        }

        public int fontSize
        {
            get => m_FontSize;
            set => m_FontSize = value;
        }

        public TextAnchor alignment
        {
            get => m_Alignment;
            set => m_Alignment = value;
        }

        public HorizontalWrapMode horizontalOverflow
        {
            get => m_HorizontalOverflow;
            set => m_HorizontalOverflow = value;
        }

        public VerticalWrapMode verticalOverflow
        {
            get => m_VerticalOverflow;
            set => m_VerticalOverflow = value;
        }
    }
}
