/*
 * Insets the element's edges from its anchors by the safe-area margins. It writes offsetMin and
 * offsetMax directly instead of using the recorded size, so any edge offsets set in the editor are
 * replaced on each update.
 */
using UnityEngine;

namespace NorroVel.Screen.SafeArea
{
    public class SafeAreaResizer : ASafeArea
    {
        public enum ResizeMode
        {
            Vertical,
            Horizontal
        }

        [Tooltip("Если включено — используется максимальный отступ со всех сторон")]
        public bool useMax;

        [Tooltip("Выберите режим применения отступов: вертикальный или горизонтальный.")]
        public ResizeMode mode;

        protected override void ApplySafeArea(float left, float bottom, float right, float top)
        {
            // With useMax, both axes get one margin, the larger inset on the chosen axis. For
            // example, top 40 and bottom 20 in Vertical mode inset all four edges by 40.
            if (useMax)
            {
                // Глобальный минимальный отступ: берём максимум из всех сторон по выбранной оси
                float maxMargin;
                if (mode == ResizeMode.Vertical)
                    maxMargin = Mathf.Max(top, bottom);
                else
                    maxMargin = Mathf.Max(left, right);

                _rectTransform.offsetMin = new Vector2(maxMargin, maxMargin);
                _rectTransform.offsetMax = new Vector2(-maxMargin, -maxMargin);
                return;
            }

            // При отдельном применении — корректируем только нужную ось,
            // вторую оставляем нулевой (чтобы сохранились фоновые отступы):
            if (mode == ResizeMode.Vertical)
            {
                // offsetMax is measured from the upper-right anchor, so the top inset is negated
                // to pull that edge inward.
                _rectTransform.offsetMin = new Vector2(0,   bottom);
                _rectTransform.offsetMax = new Vector2(0,  -top);
            }
            else // Horizontal
            {
                _rectTransform.offsetMin = new Vector2(left, 0  );
                _rectTransform.offsetMax = new Vector2(-right, 0 );
            }
        }
    }
}
