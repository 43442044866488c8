/*
 * Grows the element's height from its recorded size by either the top or the bottom safe-area
 * inset, chosen by isTop; the width is left untouched.
 */
using UnityEngine;

namespace NorroVel.Screen.SafeArea
{
    public class SafeAreaHeight : ASafeArea
    {
        [Tooltip("Если включено — добавляется отступ сверху, иначе снизу.")]
        public bool isTop = true;

        protected override void ApplySafeArea(float left, float bottom, float right, float top)
        {
            var offset = isTop ? top : bottom;
            _rectTransform.sizeDelta = _originSize + new Vector2(0, offset);
        }
    }
}
