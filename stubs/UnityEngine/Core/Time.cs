// Stand-in for the engine's Time: simulated clock advanced by EngineLoop.Step.
using System.Diagnostics;

namespace UnityEngine
{
    public static partial class Time
    {
        private static readonly Stopwatch s_realtime = Stopwatch.StartNew();
        private static float s_time;
        private static float s_deltaTime;
        private static float s_unscaledTime;
        private static float s_unscaledDeltaTime;
        internal static float s_fixedTime;
        internal static bool s_inFixedStep;
        private static int s_frameCount;
        private static float s_timeSinceLevelLoad;

        public static float time
        {
            get { return s_inFixedStep ? s_fixedTime : s_time; }
        }

        public static float deltaTime
        {
            get { return s_inFixedStep ? fixedDeltaTime : s_deltaTime; }
        }

        public static float unscaledTime
        {
            get { return s_unscaledTime; }
        }

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float timeScale { get; set; } = 1f;

        public static int frameCount
        {
            get { return s_frameCount; }
        }

        public static float realtimeSinceStartup
        {
            get { return (float)s_realtime.Elapsed.TotalSeconds; }
        }

        internal static void BeginFrame(float unscaledDelta)
        {
            if (unscaledDelta < 0f)
            {
                unscaledDelta = 0f;
            }
            s_unscaledDeltaTime = unscaledDelta;
            s_unscaledTime += unscaledDelta;
            // The scaled delta has no upper bound here, unlike Unity, where deltaTime is capped by
            // Time.maximumDeltaTime after a long frame.
            s_deltaTime = unscaledDelta * timeScale;
            s_time += s_deltaTime;
            s_timeSinceLevelLoad += s_deltaTime;
            s_frameCount++;
        }

        internal static void ResetClock()
        {
            s_time = 0f;
            s_deltaTime = 0f;
            s_unscaledTime = 0f;
            s_unscaledDeltaTime = 0f;
            s_fixedTime = 0f;
            s_inFixedStep = false;
            s_frameCount = 0;
            s_timeSinceLevelLoad = 0f;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }
}
