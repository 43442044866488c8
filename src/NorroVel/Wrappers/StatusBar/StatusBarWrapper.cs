/*
 * Static front for the status bar. The static constructor creates a persistent GameObject carrying
 * this component on first use, Initialize picks the platform implementation once, and the other
 * calls forward to it. Before Initialize there is no implementation: SetActive only records its
 * arguments, SetTheme does nothing, and BarHeight returns 0.
 */
using UnityEngine;

namespace NorroVel.Wrappers.StatusBar
{
    public class StatusBarWrapper : MonoBehaviour
    {
        private static StatusBarWrapper _instance;
        private static IStatusBar _statusBar;
        private static bool _isInitialized;

        private static bool _active;
        private static StatusBarTheme _theme;

        static StatusBarWrapper()
        {
            _isInitialized = false;
            _active = true;
            _theme = StatusBarTheme.Light;
            
            // This runs on the first access to any static member, so that first access must happen
            // on Unity's main thread.
            _instance = new GameObject("StatusBarWrapper").AddComponent<StatusBarWrapper>();
            UnityEngine.Object.DontDestroyOnLoad(_instance.gameObject);
        }

        public static void Initialize()
        {
            // Repeat calls keep the first implementation.
            if (_isInitialized)
            {
                return;
            }

            _statusBar = new StatusBarEditor();
            
            _isInitialized = true;
        }

        public static void SetActive(bool active, StatusBarTheme theme = StatusBarTheme.Light)
        {
            _active = active;
            _theme = theme;
            
            _statusBar?.SetActive(active, theme);
        }

        public static void SetTheme(StatusBarTheme theme)
        {
            _statusBar?.SetTheme(theme);
        }

        public static int BarHeight()
        {
            return _statusBar?.BarHeight() ?? 0;
        }
    }
}
