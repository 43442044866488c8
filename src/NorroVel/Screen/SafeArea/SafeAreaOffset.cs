/*
 * Moves the element from its recorded anchored position by one safe-area inset, chosen first by
 * mode and then by isTop or isLeft; the size is never changed.
 */
using UnityEngine;

namespace NorroVel.Screen.SafeArea
{
    public class SafeAreaOffset : ASafeArea
    {
        public enum OffsetMode
        {
            Vertical,
            Horizontal
        }

        [Tooltip("Выберите, какие стороны учитывать: вертикальные или горизонтальные.")]
        public OffsetMode mode;

        [Tooltip("Если Vertical — применяем отступ сверху, иначе снизу.")]
        public bool isTop = true;

        [Tooltip("Если Horizontal — применяем отступ слева, иначе справа.")]
        public bool isLeft = true;

        protected override void ApplySafeArea(float left, float bottom, float right, float top)
        {
            // Each update starts from the position captured in Awake, so repeated updates replace
            // the shift instead of adding up, and the axis not chosen keeps its original value.
            // For example, an origin y of -10 with a 44-unit top inset gives -54.
            var anchored = _originAnchoredPosition;

            if (mode == OffsetMode.Vertical)
            {
                // Для верхней панели сдвигаем вниз, для нижней — вверх
                if (isTop)
                    anchored.y -= top;
                else
                    anchored.y += bottom;
            }
            else // Horizontal
            {
                // В ландшафте отступ нужен с левой или правой стороны
                if (isLeft)
                    anchored.x += left;
                else
                    anchored.x -= right;
            }

            _rectTransform.anchoredPosition = anchored;
        }
    }
}
