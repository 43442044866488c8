/*
 * iOS status bar implementation: SetActive applies only the given theme through SetTheme, and the
 * bar height is the top inset of Screen.safeArea, measured from its bottom-left origin.
 */
using UnityEngine;

namespace NorroVel.Wrappers.StatusBar
{
    using Screen = UnityEngine.Screen;
    public class StatusBarIOS : IStatusBar
    {
        public void SetActive(bool active, StatusBarTheme theme)
        {
            SetTheme(theme);
        }

        public void SetTheme(StatusBarTheme theme)
        {
            switch (theme)
            {
            }
        }

        public int BarHeight()
        {
            var area = Screen.safeArea;
            return (int)(Screen.height - area.height - area.yMin);
        }
    }
}
