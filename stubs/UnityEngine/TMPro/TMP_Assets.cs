// Stand-in for TextMeshPro's font asset, sub-mesh and text utilities (TMPro.TMP_FontAsset,
// TMP_SubMesh, TMP_TextUtilities). Plain: a font asset holds its fallback list and is made from a
// Font without reading glyphs; a sub-mesh is a component with a mesh renderer. Link hit tests
// have no glyph geometry to test against: FindIntersectingLink answers the link the host said is
// under the pointer for that text (SetIntersectingLink), else -1.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
        [SerializeField] List<TMP_FontAsset> m_FallbackFontAssetTable = new List<TMP_FontAsset>();

        // Fonts searched for glyphs this one lacks.
        public List<TMP_FontAsset> fallbackFontAssetTable => m_FallbackFontAssetTable ??= new List<TMP_FontAsset>();

        // A dynamic font asset over a font (named after it).
        public static TMP_FontAsset CreateFontAsset(Font font)
        {
            if (font == null) return null;
            var asset = CreateInstance<TMP_FontAsset>();
            asset.name = font.name;
            return asset;
        }
    }

    // Extra mesh of a 3D text for glyphs from another font or sprite asset.
    [RequireComponent(typeof(MeshRenderer))]
    public class TMP_SubMesh : MonoBehaviour
    {
        public Renderer renderer => GetComponent<Renderer>();
    }

    public static partial class TMP_TextUtilities
    {
        static readonly ConditionalWeakTable<TMP_Text, StrongBox<int>> s_Hovered = new ConditionalWeakTable<TMP_Text, StrongBox<int>>();

        static TMP_TextUtilities() => EngineLoop.Resetting += () => s_Hovered.Clear();

        // Stand-in only, for the host: the link (index into textInfo.linkInfo) under the pointer
        // on that text, or -1 for none.
        public static void SetIntersectingLink(TMP_Text text, int linkIndex)
        {
            if (text == null) return;
            s_Hovered.AddOrUpdate(text, new StrongBox<int>(linkIndex));
        }

        internal static int HoveredLink(TMP_Text text)
        {
            if (text == null || !s_Hovered.TryGetValue(text, out var box)) return -1;
            int i = box.Value;
            return i >= 0 && i < text.textInfo.linkCount ? i : -1;
        }
    }
}
