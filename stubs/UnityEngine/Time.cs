// Stand-in for the Unity engine: Time, the frame clock, advanced by the player loop, with timeScale.
namespace UnityEngine
{
    public static class Time
    {
        static float sTimeScale = 1.0f;
        static float sDeltaTime;
        static float sUnscaledDeltaTime;
        static float sTime;
        static float sRealtime;
        static int sFrameCount;

        public static float timeScale
        {
            get { return sTimeScale; }
            set { sTimeScale = value; }
        }

        public static float deltaTime
        {
            get { return sDeltaTime; }
        }

        public static float unscaledDeltaTime
        {
            get { return sUnscaledDeltaTime; }
        }

        public static float time
        {
            get { return sTime; }
        }

        public static float realtimeSinceStartup
        {
            // Grows only in Advance, unlike Unity, which reads a real clock here.
            get { return sRealtime; }
        }

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static int frameCount
        {
            get { return sFrameCount; }
        }

        internal static void Advance(float unscaledSeconds)
        {
            sUnscaledDeltaTime = unscaledSeconds;
            // deltaTime is never capped here, unlike Unity, which limits it to
            // Time.maximumDeltaTime.
            sDeltaTime = unscaledSeconds * sTimeScale;
            sTime += sDeltaTime;
            sRealtime += unscaledSeconds;
            sFrameCount++;
        }

        internal static void Reset()
        {
            sTimeScale = 1.0f;
            sDeltaTime = 0.0f;
            sUnscaledDeltaTime = 0.0f;
            sTime = 0.0f;
            sRealtime = 0.0f;
            sFrameCount = 0;
        }
    }
}
