// Stand-in for UnityEngine.Texture, Texture2D and Sprite: plain image assets that know their size
// (and a sprite its texture, rect and pivot); no pixels are drawn.
using System;

namespace UnityEngine
{
    public class Texture : Object
    {
        int m_Width;
        int m_Height;

        protected Texture() { }

        internal Texture(int width, int height)
        {
            m_Width = width;
            m_Height = height;
        }

        public virtual int width => m_Width;

        public virtual int height => m_Height;
    }

    public class Texture2D : Texture
    {
        Texture2D() { }

        public Texture2D(int width, int height) : base(width, height)
        {
            if (width < 0 || height < 0) throw new ArgumentException("Texture size can not be negative.");
            name = string.Empty;
        }
    }

    public class Sprite : Object
    {
        Texture2D m_Texture;
        Rect m_Rect;
        Vector2 m_Pivot;
        float m_PixelsPerUnit = 100f;

        Sprite() { }

        public Texture2D texture => m_Texture;

        public Rect rect => m_Rect;

        // The pivot in pixels from the rect's corner.
        public Vector2 pivot => m_Pivot;

        public float pixelsPerUnit => m_PixelsPerUnit;

        // A sprite over part of a texture; pivot is given relative to the rect (0..1).
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            if (texture is null) throw new ArgumentNullException(nameof(texture));
            return new Sprite
            {
                m_Texture = texture,
                m_Rect = rect,
                m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                m_PixelsPerUnit = pixelsPerUnit,
                name = string.Empty,
            };
        }
    }
}
