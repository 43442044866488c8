/*
 * Editor status bar implementation: showing and theming have no effect, and the bar height is the
 * top inset of Screen.safeArea.
 */
using UnityEngine;

namespace NorroVel.Wrappers.StatusBar
{
    using Screen = UnityEngine.Screen;
    public class StatusBarEditor : IStatusBar
    {
        public void SetActive(bool active, StatusBarTheme theme)
        {
        }

        public void SetTheme(StatusBarTheme theme)
        {
        }

        public int BarHeight()
        {
            var area = Screen.safeArea;

            // The safe area's origin is at the bottom left, so a screen height of 2400 with safe
            // area y 100 and height 2200 gives 2400 - 2200 - 100 = 100 pixels at the top.
            return (int)(Screen.height - area.height - area.yMin);
        }
    }
}
