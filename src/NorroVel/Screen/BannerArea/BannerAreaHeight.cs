/*
 * Grows the element's height by the banner height, added to the size recorded in Awake; the width
 * stays as it was.
 */
using NorroVel.Ads;
using UnityEngine;

namespace NorroVel.Screen.BannerArea
{
    public class BannerAreaHeight : ABannerArea
    {
        protected override void ApplyBannerArea(float bottom)
        {
            _rectTransform.sizeDelta = _originSize + new Vector2(0, bottom);
        }
    }
}
