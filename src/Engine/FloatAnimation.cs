/*
 * Animates a float by linear interpolation: start 10, destination 20 and progress 0.25 give 12.5.
 * Progress is not clamped, so an easing value above 1 overshoots the destination.
 */
using System;

namespace Engine
{
    public class FloatAnimation : AnimationInfo<float>
    {
        public FloatAnimation(float startValue, float destinationValue, float duration, Func<float, float> shiftingFunction, AnimationCallback<float> resultCallback)
        : base(startValue, destinationValue, duration, shiftingFunction, resultCallback)
        {
        }

        protected override float Lerp(float startValue, float destinationValue, float progress)
        {
            return destinationValue * progress + startValue * (1 - progress);
        }
    }
}
