// Stand-in for the Unity engine (UnityEngine): Time (a fixed 1/30 s frame, scaled game time, fixed steps). Not the real engine.
namespace UnityEngine
{
    public static class Time
    {
        // Real seconds per frame: every frame is the same length, so runs repeat exactly.
        internal const double FrameSeconds = 1.0 / 30.0;

        internal static double s_time;
        internal static double s_fixedTime;
        internal static double s_realtime;
        internal static int s_frameCount;
        internal static bool s_inFixedStep;
        static float s_timeScale = 1f;
        static float s_fixedDeltaTime = 0.02f;

        internal static void BeginFrame()
        {
            s_frameCount++;
            s_realtime += FrameSeconds;
            s_time += (float)(FrameSeconds * s_timeScale);
        }

        internal static void Reset()
        {
            s_time = 0;
            s_fixedTime = 0;
            s_realtime = 0;
            s_frameCount = 0;
            s_inFixedStep = false;
            s_timeScale = 1f;
            s_fixedDeltaTime = 0.02f;
        }

        // Game time; inside FixedUpdate the time of the fixed step, as the engine does.
        public static float time { get { return (float)(s_inFixedStep ? s_fixedTime : s_time); } }
        public static float realtimeSinceStartup { get { return (float)s_realtime; } }
        public static int frameCount { get { return s_frameCount; } }

        public static float fixedDeltaTime
        {
            get { return s_fixedDeltaTime; }
            set { s_fixedDeltaTime = value > 0.0001f ? value : 0.0001f; }
        }

        public static float timeScale
        {
            get { return s_timeScale; }
            set { s_timeScale = value > 0f ? value : 0f; }
        }
    }
}
