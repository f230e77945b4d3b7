/*
 * Plays, stops, pauses or toggles an IMedia component found under the linked object, and loads its
 * settings from a JObject and writes them back. As with EventDisplay, assigning group registers
 * the instance with EventGroupHelper. The two toggle types notify the group after acting, and each
 * other member then stops or pauses its own media in GroupTrigger. Play and Stop act only on this
 * instance's media.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Behaviour;
using System;

namespace Behaviour
{
    public class EventMedia : EventBase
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
            SwitchStop,
            SwitchPause,
            Play,
            Stop
        }

        public SwitchType switchType;
        public string _group = "";
        /// <summary>
        /// EventGroupHelper.TriggerGroup uses this value to skip group members that have the same
        /// trigger id as the caller.
        /// </summary>
        public string triggerID = "";
        public string objID = "";
        public IMedia iMedia;
        public bool reset = true;

        public EventMedia(string trigger_id)
        {
            triggerID = trigger_id;
        }

        public bool HasTarget()
        {
            return iMedia != null;
        }

        public void Serialized(JObject jObject)
        {
            // TryParse's result is ignored, so an unrecognised switch_type leaves SwitchStop, the
            // enum's default.
            Enum.TryParse(jObject["switch_type"].ToString(), out switchType);
            objID = jObject["obj_id"].ToString();
            // The value is set through the property, so the loaded group is registered with the
            // helper.
            group = jObject["group"].ToString().UnicodeToString();
        }

        public JObject Deserialized(JObject jObject)
        {
            jObject.Add("behav_type", BehavType.Media.ToString());
            jObject.Add("switch_type", switchType.ToString());
            jObject.Add("obj_id", objID);
            jObject.Add("group", group.ToString());

            return jObject;
        }

        /// <summary>
        /// This is how a group member reacts to another member's toggle. SwitchStop members stop if
        /// playing or paused, SwitchPause members pause if playing or stopped, and Play and Stop
        /// members do nothing.
        /// </summary>
        public void GroupTrigger()
        {
            if (iMedia == null)
            {
                return;
            }

            if (switchType == SwitchType.SwitchStop)
            {
                // iMedia is null-checked above, as in Trigger.
                if (iMedia.status == IMedia.Status.Play || iMedia.status == IMedia.Status.Pause)
                {
                    iMedia.Stop();
                }
            }
            else if (switchType == SwitchType.SwitchPause)
            {
                // Pause is called on stopped media as well as on playing media.
                if (iMedia.status == IMedia.Status.Play || iMedia.status == IMedia.Status.Stop)
                {
                    iMedia.Pause();
                }
            }
        }

        public void LinkTarget(List<GameObject> _targets)
        {
            // Searches the first target and its children for an IMedia. If none is found, iMedia
            // stays null, and every media call in this class checks for null first.
            iMedia = _targets[0].GetComponentInChildren<IMedia>();
        }

        public void Trigger()
        {
            switch (switchType)
            {
                default:
                    break;
                case SwitchType.SwitchStop:
                    if (iMedia != null)
                    {
                        // This is a toggle: Play leads to Stop, while Stop or Pause leads to Play.
                        // Any other status leaves the media alone.
                        if (iMedia.status == IMedia.Status.Play)
                        {
                            iMedia.Stop();
                        }
                        else if (iMedia.status == IMedia.Status.Stop || iMedia.status == IMedia.Status.Pause)
                        {
                            iMedia.Play();
                        }
                    }

                    // The group is notified even when iMedia is null. For example, a SwitchStop
                    // trigger in group "g" stops every other SwitchStop member of "g" whose media
                    // is playing or paused.
                    if (!string.IsNullOrEmpty(group))
                    {
                        EventGroupHelper.Instance.TriggerGroup(group, this);
                    }

                    break;
                case SwitchType.SwitchPause:
                    if (iMedia != null)
                    {
                        // This is the same toggle as SwitchStop, except that playing media is
                        // paused rather than stopped.
                        if (iMedia.status == IMedia.Status.Play)
                        {
                            iMedia.Pause();
                        }
                        else if (iMedia.status == IMedia.Status.Stop || iMedia.status == IMedia.Status.Pause)
                        {
                            iMedia.Play();
                        }
                    }

                    if (!string.IsNullOrEmpty(group))
                    {
                        EventGroupHelper.Instance.TriggerGroup(group, this);
                    }

                    break;
                // Play and Stop act on this instance's media only and never notify the group.
                case SwitchType.Play:
                    if (iMedia != null)
                    {
                        iMedia.Play();
                    }

                    break;
                case SwitchType.Stop:
                    if (iMedia != null)
                    {
                        iMedia.Stop();
                    }

                    break;
            }
        }
    }
}
