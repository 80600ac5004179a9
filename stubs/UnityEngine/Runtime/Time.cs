// Plain stand-in for Unity's engine: UnityEngine.Time (a fixed 0.02 s frame clock driven by Engine.Step).
namespace UnityEngine
{
    public static class Time
    {
        internal static double _time, _realTime;

        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float deltaTime => Engine.FrameSeconds * timeScale;
        public static float unscaledDeltaTime => Engine.FrameSeconds;
        public static float time => (float)_time;
        public static float realtimeSinceStartup => (float)_realTime;
        public static int frameCount { get; internal set; }
    }
}
