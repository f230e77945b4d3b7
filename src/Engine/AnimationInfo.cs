/*
 * Drives a value from a start to a destination whenever elapsed time is written to currentProgress
 * through the IAnimationInfo interface. Each write clamps negative time to zero, divides it by the
 * duration, passes the fraction through the easing function, has the subclass interpolate, and
 * hands the result to the callback. ResetAnimation leaves progress as NaN until the next write.
 */
using System;
using UnityEngine;

namespace Engine
{
    public abstract class AnimationInfo<TValue> : IAnimationInfo
    {
        private TValue m_startValue;
        private TValue m_destinationValue;
        private AnimationCallback<TValue> m_callback;
        private Func<float, float> m_shiftingFunction;
        private float m_duration;

        private float linearProgress;

        float IAnimationInfo.duration { get { return m_duration; } }

        float IAnimationInfo.currentProgress
        {
            get { return linearProgress; }
            set
            {
                linearProgress = value;

                if (linearProgress < 0) linearProgress = 0;

                if (!float.IsNaN(linearProgress))
                {
                    // Once progress reaches the duration, the eased fraction is forced to 1, so
                    // the callback gets exactly the destination. A zero duration always takes this
                    // branch, so nothing is divided by zero. Example: with duration 2 and progress
                    // 0.5, the easing function receives 0.25.
                    bool isEnd = linearProgress >= m_duration;
                    float shiftedProgress = isEnd ? 1 : m_shiftingFunction.Invoke(linearProgress / m_duration);
                    TValue result = Lerp(m_startValue, m_destinationValue, shiftedProgress);
                    m_callback.Invoke(result, linearProgress, isEnd);
                }
            }
        }

        bool IAnimationInfo.inProgress => linearProgress > 0.0f && linearProgress < m_duration;

        protected abstract TValue Lerp(TValue startValue, TValue destinationValue, float progress);

        public AnimationInfo(TValue startValue, TValue destinationValue, float duration, Func<float, float> shiftingFunction, AnimationCallback<TValue> callback)
        {
            if (callback == null) throw new ArgumentNullException("callback");
            if (shiftingFunction == null) throw new ArgumentNullException("shiftingFunction");

            m_destinationValue = destinationValue;
            m_startValue = startValue;
            m_duration = duration;
            m_callback = callback;
            m_shiftingFunction = shiftingFunction;
        }

        public void ResetAnimation()
        {
            // NaN makes inProgress false, because every comparison with NaN is false. The field is
            // set directly here, so no callback fires.
            linearProgress = float.NaN;
        }
    }
}
