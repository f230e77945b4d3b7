/*
 * Animates a Vector3 by interpolating each component. Vector3.Lerp clamps progress to the range 0
 * to 1, so easing values outside that range stop at the start or destination.
 */
using System;
using UnityEngine;

namespace Engine
{
    public class Vector3Animation : AnimationInfo<Vector3>
    {
        public Vector3Animation(Vector3 startValue, Vector3 destinationValue, float duration, Func<float, float> shiftingFunction, AnimationCallback<Vector3> resultCallback)
        : base(startValue, destinationValue, duration, shiftingFunction, resultCallback) { }

        protected override Vector3 Lerp(Vector3 startValue, Vector3 destinationValue, float progress)
        {
            return Vector3.Lerp(startValue, destinationValue, progress);
        }
    }
}
