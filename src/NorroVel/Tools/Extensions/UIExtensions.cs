/*
 * Changes only the alpha of a Graphic. Color is a struct, so it is copied, edited and assigned
 * back through the property.
 */
using UnityEngine.UI;

namespace NorroVel.Tools.Extensions
{
    public static class UIExtensions
    {
        public static void SetAlpha(this Graphic target, float alpha)
        {
            var color = target.color;
            color.a = alpha;
            target.color = color;
        }
    }
}
