/*
 * A static store of screen facts, read once when the class is first used. The static constructor
 * initializes the status-bar wrapper, then records the pixel width and height and the top and
 * bottom insets. Density and the tablet check compute their value on first read and cache it,
 * while the other members return fixed values. The public constructor is empty and is kept from
 * code stripping by the Preserve attribute.
 */
using NorroVel.Wrappers.StatusBar;
using UnityEngine;
using UnityEngine.Scripting;

namespace NorroVel.Screen
{
    public class Screen
    {
        public static float ScreenWidth { get; private set; }
        public static float ScreenHeight { get; private set; }
        public static float TopOffset { get; private set; }
        public static float BottomOffset { get; private set; }

        static float s_density = -1;
        private static float? _density;
        private static bool? _isTablet;

        [Preserve]
        public Screen()
        {
        }
        
        static Screen()
        {
            StatusBarWrapper.Initialize();

            var safeArea = UnityEngine.Screen.safeArea;
            
            Resolution res = new Resolution();
            res.width = UnityEngine.Screen.width;
            res.height = UnityEngine.Screen.height;
            res.refreshRate = UnityEngine.Screen.currentResolution.refreshRate;
        
            ScreenHeight = res.height;
            ScreenWidth = res.width;
            // Unity's safe-area origin is the bottom-left, so yMin is the bottom inset in pixels.
            BottomOffset = safeArea.yMin;
        
            // The status-bar height from the wrapper is used first. Only when it is zero does the
            // top gap come from the safe area; for example, a 2400-pixel screen with safeArea.yMax
            // of 2320 gives 80.
            TopOffset = StatusBarWrapper.BarHeight();
            if (TopOffset == 0)
                TopOffset += ScreenHeight - safeArea.yMax;
        }

        public static float GetHeightBackForSattusBarAndroid()
        {
            return 60;
        }

        private static float GetDensity2()
        {
            return 1;
        }

        /// <summary>
        /// Cached on first read; GetDensity2 returns 1, so the value is 1.
        /// </summary>
        public static float Density
        {
            get
            {
                if (_density != null)
                    return _density.Value;
                
                _density = GetDensity2();
                return _density.Value;
            }
        }

        public static bool IsTablet()
        {
            if (_isTablet != null)
            {
                return _isTablet.Value;
            }

            // Computed once and cached for later reads: a screen squarer than 1.7:1 (4:3, 3:2 and
            // 16:10 tablets, not 16:9 and taller phones) counts as a tablet.
            _isTablet = Mathf.Max(ScreenWidth, ScreenHeight) < 1.7f * Mathf.Min(ScreenWidth, ScreenHeight);
            return _isTablet.Value;
        }

        static bool? m_isIphoneX = null;
        public static bool IsIphoneX
        {
            get
            {
                // The field is set only here, so this property always reads false.
                if (m_isIphoneX == null && m_isIphoneX == null)
                {
                    m_isIphoneX = false;
                }
                return m_isIphoneX.Value;
            }
        }

        public static float ExtraTopPixels => 0;
    }
}
