/*
 * Keeps the editor's shared transform-tool state in static fields: the active tool, pivot mode,
 * pivot rotation and locked axes. Each property setter stores the new value and raises its
 * matching event only when the value differs from the current one. Reset returns the state to
 * defaults and drops all listeners. IsPointerOverGameObject reports whether the pointer is over an
 * EventSystem object.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Engine
{
    public class EngineTools
    {
        private static EnginePivotMode pivotMode = EnginePivotMode.pivot;
        private static EnginePivotRotation pivotRotation = EnginePivotRotation.global;
        private static EngineTool current;
        /// <summary>
        /// Exposed both as this public field and as the LockAxes property. Writing the field
        /// directly skips OnLockAxesChanged.
        /// </summary>
        public static EngineLockObject lockAxes;
        public static event System.Action OnToolChanged;
        public static event System.Action OnPivotRotationChanged;
        public static event System.Action OnPivotModeChanged;
        public static event System.Action OnLockAxesChanged;

        public static EngineLockObject LockAxes
        {
            get
            {
                return lockAxes;
            }
            set
            {
                if (lockAxes != value)
                {
                    lockAxes = value;
                    if (OnLockAxesChanged != null)
                    {
                        OnLockAxesChanged.Invoke();
                    }
                }
            }
        }

        public static EngineTool Current
        {
            get
            {
                return current;
            }
            set
            {
                if (current != value)
                {
                    current = value;
                    if (OnToolChanged != null)
                    {
                        OnToolChanged.Invoke();
                    }
                }
            }
        }

        public static EnginePivotRotation PivotRotation
        {
            get
            {
                return pivotRotation;
            }
            set
            {
                if (pivotRotation != value)
                {
                    pivotRotation = value;
                    if (OnPivotRotationChanged != null)
                    {
                        OnPivotRotationChanged.Invoke();
                    }
                }
            }
        }

        public static EnginePivotMode PivotMode
        {
            get
            {
                return pivotMode;
            }
            set
            {
                if (pivotMode != value)
                {
                    pivotMode = value;
                    if (OnPivotModeChanged != null)
                    {
                        OnPivotModeChanged.Invoke();
                    }
                }
            }
        }

        /// <summary>
        /// Current is set through its property first, so OnToolChanged still reaches existing
        /// listeners if the tool was not none. The events are cleared after that, and the remaining
        /// fields are set directly, raising nothing.
        /// </summary>
        public static void Reset()
        {
            Current = EngineTool.none;
            OnToolChanged = null;
            OnPivotRotationChanged = null;
            OnPivotModeChanged = null;
            OnLockAxesChanged = null;
            lockAxes = null;
            pivotMode = EnginePivotMode.pivot;
            pivotRotation = EnginePivotRotation.local;
        }

        /// <summary>
        /// Returns false rather than failing when no EventSystem exists.
        /// </summary>
        public static bool IsPointerOverGameObject()
        {
            if (EventSystem.current != null)
                return EventSystem.current.IsPointerOverGameObject();
            else
                return false;
        }
    }
}
