using System;

namespace Engine
{
    /// <summary>
    /// Easing curves for AnimationInfo. Each maps linear progress t in 0..1 to eased progress, with
    /// 0 at the start and 1 at the end.
    /// </summary>
    public static class ShiftType
    {
        /// <summary>
        /// Quarter circle: fast start, long soft landing. t = 0.5 gives about 0.866.
        /// </summary>
        public static float EaseOutCirc(float t)
        {
            t -= 1f;
            return (float)Math.Sqrt(1f - t * t);
        }

        /// <summary>
        /// Cubic ease out: 1 - (1 - t)^3, so t = 0.5 gives 0.875.
        /// </summary>
        public static float EaseOutCubic(float t)
        {
            t -= 1f;
            return t * t * t + 1f;
        }
    }
}
