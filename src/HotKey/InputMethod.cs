/*
 * Describes one hot key: the keys, mouse buttons and axes that must all be active together, its
 * three callbacks, and hasbeenTrigger, which HotKeyReader sets and clears between frames.
 */
using System;
using UnityEngine;

namespace HotKey
{
    public class InputMethod
    {
        public string id;
        public bool hasbeenTrigger = false;
        public bool isLock = false;
        /// <summary>
        /// The three arrays start null. Deserialize always fills them, but entries built by hand
        /// must set them, because the reader and Serialize iterate them without checks.
        /// </summary>
        public KeyboardAction[] keyBoard;
        public MouseAction[] mouse;
        public AxisAction[] axis;

        public Action startCallBack;
        public Action triggeringCallBack;
        public Action endCallBack;
    }

    public class KeyboardAction
    {
        public KeyCode keyCode;
        public KeyboardAction(KeyCode code)
        {
            keyCode = code;
        }
    }

    public class MouseAction
    {
        public MouseButton mouseButton;
        public MouseAction(MouseButton code)
        {
            mouseButton = code;
        }
    }

    public class AxisAction
    {
        public AxisState axisState;
        public AxisAction(AxisState state)
        {
            axisState = state;
        }
    }
}
