// Stand-in for Unity's UnityEngine.Time. The clock advances only through the host's EngineHost.Step, so that a run
// (or a test) is the same whatever the speed of the machine; realtimeSinceStartup is the host's unscaled clock.
namespace UnityEngine
{
    public static class Time
    {
        internal static double s_Time;
        internal static double s_UnscaledTime;
        internal static float s_DeltaTime;
        internal static float s_UnscaledDeltaTime;
        internal static float s_SmoothDeltaTime;
        internal static int s_FrameCount;
        private static float s_TimeScale = 1f;
        private static float s_FixedDeltaTime = 0.02f;

        /// <summary>
        /// Unity returns Time.fixedTime when this is read inside FixedUpdate, but this stub has no
        /// fixed clock, so every fixed step of a frame reads that frame's time.
        /// </summary>
        public static float time { get { return (float)s_Time; } }

        public static float deltaTime { get { return s_DeltaTime; } }

        public static float smoothDeltaTime { get { return s_SmoothDeltaTime; } }

        public static float unscaledDeltaTime { get { return s_UnscaledDeltaTime; } }

        public static float realtimeSinceStartup { get { return (float)s_UnscaledTime; } }

        public static int frameCount { get { return s_FrameCount; } }

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = value < 0f ? 0f : value; }
        }

        public static float fixedDeltaTime
        {
            get { return s_FixedDeltaTime; }
            set { s_FixedDeltaTime = value > 0.0001f ? value : 0.0001f; }
        }

        internal static void Advance(float unscaledDelta)
        {
            if (unscaledDelta < 0f) unscaledDelta = 0f;
            s_FrameCount++;
            s_UnscaledDeltaTime = unscaledDelta;
            s_UnscaledTime += unscaledDelta;
            s_DeltaTime = unscaledDelta * s_TimeScale;
            s_Time += s_DeltaTime;
            s_SmoothDeltaTime = s_FrameCount <= 1 ? s_DeltaTime : s_SmoothDeltaTime + (s_DeltaTime - s_SmoothDeltaTime) * 0.2f;
        }

        internal static void Reset()
        {
            s_Time = s_UnscaledTime = 0;
            s_DeltaTime = s_UnscaledDeltaTime = s_SmoothDeltaTime = 0f;
            s_FrameCount = 0;
            s_TimeScale = 1f;
            s_FixedDeltaTime = 0.02f;
        }
    }
}
