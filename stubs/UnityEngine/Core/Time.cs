// Stand-in for UnityEngine.Time (game time advanced by the frame loop; scaled, unscaled and fixed).
namespace UnityEngine
{
    public static partial class Time
    {
        internal static double timeD, fixedTimeD, unscaledTimeD;
        internal static bool inFixed;
        static float dt, udt;

        public static float time => (float)(inFixed ? fixedTimeD : timeD);
        public static float deltaTime => inFixed ? fixedDeltaTime : dt;
        public static float fixedTime => (float)fixedTimeD;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static float unscaledTime => (float)unscaledTimeD;
        public static float unscaledDeltaTime => udt;
        /// <summary>
        /// Here this is simply time; Unity counts it from the last scene load.
        /// </summary>
        public static float timeSinceLevelLoad => time;

        internal static void Advance(float unscaled)
        {
            udt = unscaled;
            unscaledTimeD += unscaled;
            dt = unscaled * timeScale;
            timeD += dt;
        }

        internal static void Reset()
        {
            timeD = fixedTimeD = unscaledTimeD = 0;
            dt = udt = 0f;
            inFixed = false;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
        }
    }
}
