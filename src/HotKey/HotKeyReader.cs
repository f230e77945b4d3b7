/*
 * Polls the current HotKeyTable once per frame and turns held inputs into start, repeat and end
 * callbacks. An entry counts as active only while all of its keys and mouse buttons are held and
 * each listed axis reads nonzero. Checks stop at the first failure. hasbeenTrigger on each
 * InputMethod records the previous frame's result, so start fires on the first active frame,
 * triggering on each later one, and end once when an input drops. SetUp must run first, since
 * LateUpdate does nothing while table is null.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HotKey
{
    public class HotKeyReader : MonoBehaviour
    {
        public static HotKeyReader Instance;
        public bool allowHotKey = true;
        public bool usingQuiz = false;

        private bool trigger = true;
        private HotKeyTable table;

        void Awake()
        {
            // The last reader to wake replaces Instance, and both flags are reset here whatever
            // the inspector held.
            Instance = this;
            allowHotKey = true;
            usingQuiz = false;
        }

        public void SetUp()
        {
            table= HotKeyHelper.LoadEditViewTable();
        }

        public HotKeyTable GetTable()
        {
            return table;
        }

        public void RemoveTable()
        {
            table = null;
        }

        void LateUpdate()
        {
            if (table == null)
                return;

            // These early returns skip every entry. An entry that was active keeps hasbeenTrigger
            // set and gets no end callback until a later frame evaluates it and finds an input
            // released.
            if (!allowHotKey)
            {
                return;
            }

            // Ignores hot keys while an InputField is selected, so typing text does not fire them.
            if (EventSystem.current.currentSelectedGameObject != null &&
                EventSystem.current.currentSelectedGameObject.GetComponent<InputField>() != null)
            {
                return;
            }

            foreach (var input in table.GetInputMethod())
            {
                // Each entry starts as active and is cleared by the first failing key, button or
                // axis. Example: for keys LeftControl and S, holding both fires start on the first
                // frame and triggering on the frames after. Releasing S fires end once. An entry
                // whose three arrays are all empty stays active every frame.
                trigger = true;
                foreach (var key in input.keyBoard)
                {
                    if (!Input.GetKey(key.keyCode))
                    {
                        trigger = false;
                        
                        if (input.hasbeenTrigger)
                        {
                            input.hasbeenTrigger = false;
                            input.endCallBack?.Invoke();
                        }

                        break;
                    }
                }
                if (trigger)
                {
                    foreach (var button in input.mouse)
                    {
                        if (!Input.GetMouseButton((int)button.mouseButton))
                        {
                            trigger = false;

                            if (input.hasbeenTrigger)
                            {
                                input.hasbeenTrigger = false;
                                input.endCallBack?.Invoke();
                            }

                            break;
                        }
                    }
                }
                if (trigger)
                {
                    foreach (var axis in input.axis)
                    {
                        // An axis value outside the three handled states falls to default and
                        // always passes.
                        bool state = true;
                        switch (axis.axisState)
                        {
                            case AxisState.Vertical:
                                if (Input.GetAxis("Vertical") == 0)
                                    state = false;
                                break;
                            case AxisState.Horizontal:
                                if (Input.GetAxis("Horizontal") == 0)
                                    state = false;
                                break;
                            case AxisState.MouseScrollWheel:
                                if (Input.GetAxis("Mouse ScrollWheel") == 0)
                                    state = false;
                                break;
                            default: break;
                        }

                        if (!state)
                        {
                            trigger = false;

                            if (input.hasbeenTrigger)
                            {
                                input.hasbeenTrigger = false;
                                input.endCallBack?.Invoke();
                            }

                            break;
                        }
                    }
                }

                // hasbeenTrigger decides between a first activation and a continuing one.
                if (trigger)
                {
                    if (!input.hasbeenTrigger)
                    {
                        input.hasbeenTrigger = true;
                        input.startCallBack?.Invoke();
                    }
                    else
                    {
                        input.triggeringCallBack?.Invoke();
                    }

                }

            }
            
        }
    }
}
