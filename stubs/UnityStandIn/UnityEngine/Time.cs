// Stand-in of Unity's UnityEngine.Time: a frame clock the Engine advances.
using System.Diagnostics;

namespace UnityEngine
{
    public static partial class Time
    {
        static readonly Stopwatch s_real = Stopwatch.StartNew();
        static float s_time, s_deltaTime, s_unscaledTime, s_unscaledDeltaTime;
        internal static float s_fixedTime;
        internal static bool s_inFixed;

        public static float time => s_inFixed ? s_fixedTime : s_time;
        public static float deltaTime => s_inFixed ? fixedDeltaTime : s_deltaTime;
        public static float unscaledTime => s_unscaledTime;
        public static float unscaledDeltaTime => s_unscaledDeltaTime;
        public static float fixedTime => s_fixedTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedUnscaledDeltaTime => fixedDeltaTime;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static float timeSinceLevelLoad => s_time;
        /// <summary>
        /// smoothDeltaTime is just the last deltaTime in this stub, with no smoothing across frames
        /// as in Unity.
        /// </summary>
        public static float smoothDeltaTime => s_deltaTime;
        public static double timeAsDouble => s_time;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float realtimeSinceStartup => (float)s_real.Elapsed.TotalSeconds;
        public static double realtimeSinceStartupAsDouble => s_real.Elapsed.TotalSeconds;

        internal static void BeginFrame(float dt)
        {
            frameCount++;
            s_unscaledDeltaTime = dt;
            s_unscaledTime += dt;
            // maximumDeltaTime is never applied here, so a long frame passes its whole dt into
            // deltaTime, while Unity caps deltaTime at that value.
            s_deltaTime = dt * timeScale;
            s_time += s_deltaTime;
        }

        internal static void ResetClock()
        {
            s_time = s_deltaTime = s_unscaledTime = s_unscaledDeltaTime = s_fixedTime = 0f;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            s_inFixed = false;
        }
    }
}
