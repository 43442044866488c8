// Stand-in for TMPro.TMP_TextUtilities.FindIntersectingLink (the part that takes a Camera): see
// TMP_Assets.cs; the position and camera are not tested against glyphs.
using UnityEngine;

namespace TMPro
{
    public static partial class TMP_TextUtilities
    {
        // The index in textInfo.linkInfo of the link under the position, or -1.
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera) => HoveredLink(text);
    }
}
