// Stand-in for the UnityToolbox utility library (UnityToolbox): TweenRotateAdd, which keeps turning its
// Transform while running, and TweenRectTransformMoveTo, which moves its RectTransform to a target,
// over and over, until paused.
using UnityEngine;

namespace UnityToolbox
{
    public class TweenRotateAdd : MonoBehaviour
    {
        /// <summary>Degrees added per second on each axis.</summary>
        public Vector3 angularSpeed = new Vector3(0f, 0f, -360f);

        public bool IsRunning { get; private set; }

        public void Run()
        {
            IsRunning = true;
        }

        public void Stop()
        {
            IsRunning = false;
        }

        void Update()
        {
            if (IsRunning)
            {
                transform.localEulerAngles += angularSpeed * Time.deltaTime;
            }
        }
    }

    public class TweenRectTransformMoveTo : MonoBehaviour
    {
        public Vector2 from;
        public Vector2 to;
        /// <summary>Seconds from `from` to `to`; then it starts again from `from`.</summary>
        public float duration = 1f;

        float elapsed;

        public bool IsPaused { get; private set; } = true;

        public void Pause()
        {
            IsPaused = true;
        }

        public void Resume()
        {
            IsPaused = false;
        }

        void Update()
        {
            if (IsPaused)
            {
                return;
            }
            elapsed += Time.deltaTime;
            if (duration <= 0f || elapsed >= duration)
            {
                elapsed = 0f;
            }
            var t = duration <= 0f ? 1f : elapsed / duration;
            ((RectTransform)transform).anchoredPosition = Vector2.Lerp(from, to, t);
        }
    }
}
