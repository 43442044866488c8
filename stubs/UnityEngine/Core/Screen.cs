// Stand-in for UnityEngine's Screen and Resolution: a fixed virtual screen (1920x1080, 96 dpi,
// the whole screen safe) that the host may change; nothing is drawn.
namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
    }

    public static class Screen
    {
        static Rect? s_SafeArea;

        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static float dpi { get; set; } = 96f;

        // The whole screen unless set.
        public static Rect safeArea
        {
            get => s_SafeArea ?? new Rect(0f, 0f, width, height);
            set => s_SafeArea = value;
        }

        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
    }
}
