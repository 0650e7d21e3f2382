// Stand-in for Unity's Time (UnityEngine): frame clock advanced by the stand-in's player loop (Player.Frame).
using System;

namespace UnityEngine
{
    public static class Time
    {
        static float s_Time, s_DeltaTime, s_UnscaledTime, s_UnscaledDeltaTime, s_FixedTime, s_SmoothDelta = 0.02f;
        static bool s_InFixed;
        static int s_FrameCount;
        static double s_RealtimeD;

        public static float time => s_InFixed ? s_FixedTime : s_Time;
        public static float deltaTime => s_InFixed ? fixedDeltaTime : s_DeltaTime;
        public static float smoothDeltaTime => s_SmoothDelta;
        public static float fixedTime => s_FixedTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount => s_FrameCount;
        static readonly System.Diagnostics.Stopwatch s_Clock = System.Diagnostics.Stopwatch.StartNew();
        // real time since start, but never behind the time the frames have added up (hosts may run frames faster than real time)
        public static float realtimeSinceStartup => (float)realtimeSinceStartupAsDouble;
        public static double realtimeSinceStartupAsDouble => Math.Max(s_RealtimeD, s_Clock.Elapsed.TotalSeconds);

        internal static void Advance(float unscaledDelta)
        {
            if (unscaledDelta < 0f) unscaledDelta = 0f;
            s_FrameCount++;
            s_UnscaledDeltaTime = unscaledDelta;
            s_UnscaledTime += unscaledDelta;
            s_RealtimeD += unscaledDelta;
            float d = Math.Min(unscaledDelta, maximumDeltaTime) * timeScale;
            s_DeltaTime = d;
            s_Time += d;
            s_SmoothDelta = s_SmoothDelta + (d - s_SmoothDelta) * 0.2f;
        }
        internal static void BeginFixed()
        {
            s_FixedTime += fixedDeltaTime;
            s_InFixed = true;
        }
        internal static void EndFixed() => s_InFixed = false;
        internal static void SyncFixed() => s_FixedTime = s_Time;
    }
}
