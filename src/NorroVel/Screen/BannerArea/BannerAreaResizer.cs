/*
 * Raises the rect's bottom edge by the given inset and sets its left offset to zero.
 */
using UnityEngine;

namespace NorroVel.Screen.BannerArea
{
    public class BannerAreaResizer : ABannerArea
    {
        protected override void ApplyBannerArea(float bottom)
        {
            _rectTransform.offsetMin = new Vector2(0, bottom);
        }
    }
}
