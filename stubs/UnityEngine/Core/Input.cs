// Stand-in for the Unity engine (UnityEngine): Input, Touch and TouchPhase. The state is set by a
// driver (a test or the host) through the Set* methods below, which are not a Unity API; the Unity
// members read it. Presses made between frames show as "Down"/"Up" during the next frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public struct Touch
    {
        public int fingerId { get; set; }

        public Vector2 position { get; set; }

        public Vector2 deltaPosition { get; set; }

        public TouchPhase phase { get; set; }

        public int tapCount { get; set; }
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> pendingDown = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> pendingUp = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> downThisFrame = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> upThisFrame = new HashSet<KeyCode>();
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        private static Vector2 pendingScroll;
        private static string pendingString = "";
        private static Vector3 lastFrameMouse;
        private static Vector3 frameMouseDelta;
        private static Touch[] touchList = new Touch[0];

        public static Vector3 mousePosition { get; private set; }

        public static Vector2 mouseScrollDelta { get; private set; }

        public static string inputString { get; private set; } = "";

        public static bool mousePresent
        {
            get { return true; }
        }

        public static bool touchSupported
        {
            get { return false; }
        }

        public static bool multiTouchEnabled { get; set; }

        public static string compositionString { get; private set; } = "";

        public static IMECompositionMode imeCompositionMode { get; set; }

        public static Vector2 compositionCursorPos { get; set; }

        public static bool anyKey
        {
            get { return held.Count > 0; }
        }

        public static bool anyKeyDown
        {
            get { return downThisFrame.Count > 0; }
        }

        public static int touchCount
        {
            get { return touchList.Length; }
        }

        public static Touch[] touches
        {
            get { return (Touch[])touchList.Clone(); }
        }

        public static Touch GetTouch(int index)
        {
            return touchList[index];
        }

        public static bool GetKey(KeyCode key)
        {
            return held.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return downThisFrame.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return upThisFrame.Contains(key);
        }

        public static bool GetMouseButton(int button)
        {
            return GetKey(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return GetKeyDown(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonUp(int button)
        {
            return GetKeyUp(KeyCode.Mouse0 + button);
        }

        public static float GetAxis(string axisName)
        {
            float value;
            if (axes.TryGetValue(axisName, out value))
            {
                return value;
            }
            switch (axisName)
            {
                case "Horizontal":
                    return KeyAxis(KeyCode.RightArrow, KeyCode.D) - KeyAxis(KeyCode.LeftArrow, KeyCode.A);
                case "Vertical":
                    return KeyAxis(KeyCode.UpArrow, KeyCode.W) - KeyAxis(KeyCode.DownArrow, KeyCode.S);
                case "Mouse X":
                    return frameMouseDelta.x;
                case "Mouse Y":
                    return frameMouseDelta.y;
                case "Mouse ScrollWheel":
                    return mouseScrollDelta.y;
                default:
                    return 0f;
            }
        }

        public static float GetAxisRaw(string axisName)
        {
            return GetAxis(axisName);
        }

        private static float KeyAxis(KeyCode a, KeyCode b)
        {
            return held.Contains(a) || held.Contains(b) ? 1f : 0f;
        }

        // Driver API (not Unity): presses or releases a key or mouse button.
        public static void SetKey(KeyCode key, bool down)
        {
            if (down && held.Add(key))
            {
                pendingDown.Add(key);
            }
            else if (!down && held.Remove(key))
            {
                pendingUp.Add(key);
            }
        }

        // Driver API (not Unity): presses or releases mouse button 0, 1 or 2.
        public static void SetMouseButton(int button, bool down)
        {
            SetKey(KeyCode.Mouse0 + button, down);
        }

        // Driver API (not Unity): moves the mouse (screen pixels, origin bottom left).
        public static void SetMousePosition(Vector3 position)
        {
            mousePosition = position;
        }

        // Driver API (not Unity): scroll wheel movement seen during the next frame.
        public static void SetMouseScrollDelta(Vector2 delta)
        {
            pendingScroll += delta;
        }

        // Driver API (not Unity): a fixed value for GetAxis(axisName); NaN removes it.
        public static void SetAxis(string axisName, float value)
        {
            if (float.IsNaN(value))
            {
                axes.Remove(axisName);
            }
            else
            {
                axes[axisName] = value;
            }
        }

        // Driver API (not Unity): typed text seen in inputString during the next frame.
        public static void AddInputString(string text)
        {
            pendingString += text;
        }

        // Driver API (not Unity): the current touches.
        public static void SetTouches(params Touch[] current)
        {
            touchList = current ?? new Touch[0];
        }

        // Driver API (not Unity): releases every key and button and clears axes and touches.
        public static void ResetState()
        {
            held.Clear();
            pendingDown.Clear();
            pendingUp.Clear();
            downThisFrame.Clear();
            upThisFrame.Clear();
            axes.Clear();
            pendingScroll = Vector2.zero;
            pendingString = "";
            touchList = new Touch[0];
        }

        internal static void BeginFrame()
        {
            downThisFrame.UnionWith(pendingDown);
            upThisFrame.UnionWith(pendingUp);
            pendingDown.Clear();
            pendingUp.Clear();
            mouseScrollDelta = pendingScroll;
            pendingScroll = Vector2.zero;
            inputString = pendingString;
            pendingString = "";
            frameMouseDelta = mousePosition - lastFrameMouse;
            lastFrameMouse = mousePosition;
        }

        internal static void EndFrame()
        {
            downThisFrame.Clear();
            upThisFrame.Clear();
            mouseScrollDelta = Vector2.zero;
            inputString = "";
        }
    }

    public enum IMECompositionMode
    {
        Auto = 0,
        On = 1,
        Off = 2
    }
}
