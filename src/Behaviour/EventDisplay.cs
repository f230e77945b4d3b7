/*
 * Shows, hides or toggles one linked GameObject when triggered, and loads its settings from a
 * JObject and writes them back. Assigning group registers the instance with the shared
 * EventGroupHelper. When a Switch-type display fires, it notifies its group, and the other
 * Switch-type displays in that group hide their targets through GroupTrigger. The target comes
 * only from LinkTarget. Serialized stores objID but does not resolve it to an object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Behaviour;
using UniRx;

namespace Behaviour
{
    public class EventDisplay : EventBase
    {
        /// <summary>
        /// Any earlier non-empty key is removed from the helper before the new value is added. The
        /// new value is registered even when it is empty.
        /// </summary>
        public string group
        {
            get => _group;

            set
            {
                if (!string.IsNullOrEmpty(_group))
                {
                    EventGroupHelper.Instance.RemoveGroup(_group, this);
                }

                EventGroupHelper.Instance.AddGroup(value, this);
                _group = value;
            }
        }

        public enum SwitchType
        {
            Switch,
            Show,
            Hide
        }

        public SwitchType switchType;
        public GameObject target;
        public IMedia iMedia;
        public bool reset = true;
        /// <summary>
        /// Writing this field directly skips the helper registration that the group setter
        /// performs.
        /// </summary>
        public string _group = "";
        /// <summary>
        /// EventGroupHelper.TriggerGroup compares this value: group members that share the calling
        /// display's triggerID are skipped.
        /// </summary>
        public string triggerID = "";
        public string objID = "";

        public EventDisplay(string trigger_id)
        {
            triggerID = trigger_id;
        }

        public bool HasTarget()
        {
            return target != null;
        }

        public void Serialized(JObject jObject)
        {
            // TryParse's result is ignored, so an unrecognised switch_type leaves switchType at
            // Switch, the enum's default.
            Enum.TryParse(jObject["switch_type"].ToString(), out switchType);
            objID = jObject["obj_id"].ToString();
            // The value is assigned through the property, not _group, so the loaded group is
            // registered with the helper.
            group = jObject["group"].ToString().UnicodeToString();
            reset = (bool)jObject["reset"];
        }

        public JObject Deserialized(JObject jObject)
        {
            jObject.Add("behav_type", BehavType.Display.ToString());
            jObject.Add("switch_type", switchType.ToString());
            jObject.Add("obj_id", objID);
            jObject.Add("group", group.ToString());
            jObject.Add("reset", reset);

            return jObject;
        }

        /// <summary>
        /// EventGroupHelper calls this on the other members of a group when a Switch display in
        /// that group fires. Only Switch-type displays respond, and they do so by hiding their
        /// target.
        /// </summary>
        public void GroupTrigger()
        {
            if (switchType == SwitchType.Switch)
            {
                target.SetActive(false);
            }
        }

        public void LinkTarget(List<GameObject> _targets)
        {
            // Only the first element is used. The IMedia lookup searches the target and its
            // children, and iMedia may stay null.
            target = _targets[0];
            iMedia = target.GetComponentInChildren<IMedia>();
        }

        public void Trigger()
        {
            switch (switchType)
            {
                default:
                    break;
                case SwitchType.Switch:
                    if (target)
                    {
                        // The display toggles first and then notifies its group. For example, with
                        // displays A and B both Switch-type in group "g", triggering A flips A's
                        // target and calls B.GroupTrigger, which hides B's target.
                        target.SetActive(!target.activeSelf);
                    }

                    if (!string.IsNullOrEmpty(group))
                    {
                        EventGroupHelper.Instance.TriggerGroup(group, this);
                    }

                    break;
                case SwitchType.Show:
                    if (target)
                    {
                        target.SetActive(true);
                    }

                    break;
                case SwitchType.Hide:
                    if (target)
                    {
                        target.SetActive(false);
                    }

                    break;
            }
        }
    }
}
