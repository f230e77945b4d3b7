// Stand-in for the Unity engine (UnityEngine): Time, advanced by the frame pump with real time.
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static double lastFrameRealtime;
        private static bool anyFrame;

        public static float time { get; private set; }

        public static float deltaTime { get; private set; }

        public static float unscaledTime { get; private set; }

        public static float unscaledDeltaTime { get; private set; }

        /// <summary>
        /// This stub never resets this on a scene load, unlike Unity, so it always equals time.
        /// </summary>
        public static float timeSinceLevelLoad
        {
            get { return time; }
        }

        /// <summary>
        /// This stub applies no smoothing: it gives the last frame's deltaTime as is.
        /// </summary>
        public static float smoothDeltaTime
        {
            get { return deltaTime; }
        }

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float fixedTime { get; private set; }

        // True (and one fixed step taken) while the fixed clock is behind the frame clock.
        internal static bool NextFixedStep()
        {
            if (fixedDeltaTime <= 0f || fixedTime + fixedDeltaTime > time)
            {
                return false;
            }
            fixedTime += fixedDeltaTime;
            if (time - fixedTime > maximumDeltaTime)
            {
                fixedTime = time - fixedDeltaTime;
            }
            return true;
        }

        public static float maximumDeltaTime { get; set; } = 0.3333333f;

        public static float timeScale { get; set; } = 1f;

        public static int frameCount { get; private set; }

        public static float realtimeSinceStartup
        {
            get { return (float)clock.Elapsed.TotalSeconds; }
        }

        public static double realtimeSinceStartupAsDouble
        {
            get { return clock.Elapsed.TotalSeconds; }
        }

        internal static void BeginFrame()
        {
            double now = clock.Elapsed.TotalSeconds;
            frameCount++;
            if (!anyFrame)
            {
                // The first frame starts the clocks at 0 with a nominal delta, as Unity's does.
                anyFrame = true;
                lastFrameRealtime = now;
                unscaledDeltaTime = 0.02f;
                deltaTime = 0.02f * timeScale;
                return;
            }
            float unscaled = (float)(now - lastFrameRealtime);
            lastFrameRealtime = now;
            if (unscaled > maximumDeltaTime)
            {
                unscaled = maximumDeltaTime;
            }
            unscaledDeltaTime = unscaled;
            unscaledTime += unscaled;
            deltaTime = unscaled * timeScale;
            time += deltaTime;
        }
    }
}
