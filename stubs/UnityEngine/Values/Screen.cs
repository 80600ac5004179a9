// Plain stand-in for UnityEngine.Screen; the host sets the device's values.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static float dpi { get; set; } = 480f;
        public static Rect safeArea { get; set; } = new Rect(0f, 0f, 1080f, 1920f);

        /// <summary>Host: back to the default device (1080 x 1920 at 480 dpi, no insets).</summary>
        public static void ResetHost()
        {
            width = 1080;
            height = 1920;
            dpi = 480f;
            safeArea = new Rect(0f, 0f, 1080f, 1920f);
        }
    }
}
