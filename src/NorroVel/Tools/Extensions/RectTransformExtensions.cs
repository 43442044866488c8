using UnityEngine;

namespace NorroVel.Tools.Extensions
{
    public static class RectTransformExtensions
    {
        /// <summary>
        /// anchoredPosition returns a copy, so it is written back; only Y changes.
        /// </summary>
        public static void SetAnchorPositionY(this RectTransform target, float y)
        {
            Vector2 position = target.anchoredPosition;
            position.y = y;
            target.anchoredPosition = position;
        }
    }
}
