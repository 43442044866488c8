/*
 * Shifts the rect up by the given bottom inset from its stored original anchored position.
 */
using UnityEngine;

namespace NorroVel.Screen.BannerArea
{
    public class BannerAreaOffset : ABannerArea
    {
        protected override void ApplyBannerArea(float bottom)
        {
            _rectTransform.anchoredPosition = _originAnchoredPosition + new Vector2(0, bottom);
        }
    }
}
