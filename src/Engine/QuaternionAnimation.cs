/*
 * Animates a rotation. Quaternion.Lerp clamps progress to the range 0 to 1 and normalises its
 * result, so an easing value that overshoots stops at the end rotation.
 */
using System;
using UnityEngine;

namespace Engine
{
    public class QuaternionAnimation : AnimationInfo<Quaternion>
    {
        public QuaternionAnimation(Quaternion startValue, Quaternion destinationValue, float duration, Func<float, float> shiftingFunction, AnimationCallback<Quaternion> resultCallback)
        : base(startValue, destinationValue, duration, shiftingFunction, resultCallback) { }

        protected override Quaternion Lerp(Quaternion startValue, Quaternion destinationValue, float progress)
        {
            return Quaternion.Lerp(startValue, destinationValue, progress);
        }
    }
}
