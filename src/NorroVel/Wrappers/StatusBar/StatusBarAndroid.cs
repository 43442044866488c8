/*
 * Android status bar control that forwards each call to static methods of a Java plugin class,
 * registering the current activity with it once in the constructor.
 */
using UnityEngine;

namespace NorroVel.Wrappers.StatusBar
{
    public class StatusBarAndroid : IStatusBar
    {
        private readonly AndroidJavaClass _class;

        public StatusBarAndroid()
        {
            _class = new AndroidJavaClass("com.renlelio.modules.statusbar.StatusBar");
            _class.CallStatic("InitializeActivity", AndroidTools.Activity);
        }

        public void SetActive(bool active, StatusBarTheme theme)
        {
            // The theme crosses to Java as its int value, so the enum's numbers must match what
            // the Java side expects.
            _class.CallStatic("SetActive", active, (int)theme);
        }

        public void SetTheme(StatusBarTheme theme)
        {
            _class.CallStatic("SetThemeStatusBar", (int)theme);
        }

        public int BarHeight()
        {
            return _class.CallStatic<int>("GetHeight");
        }
    }
}
