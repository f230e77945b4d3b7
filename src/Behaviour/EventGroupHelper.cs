/*
 * Keeps one lazily created registry of named groups, each holding EventDisplay and EventMedia
 * members. The display and media classes add and remove themselves through their group setters.
 * When a switch-type trigger fires, they call TriggerGroup, which calls GroupTrigger on the other
 * members of the same kind. A group record is created on the first add and dropped once both of
 * its lists are empty. Keys are compared with ordinal string equality, and an empty string is
 * accepted as a key.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Behaviour
{
    public class EventGroupHelper
    {
        private static EventGroupHelper instance;

        public class GroupInfo
        {
            public string key = "";
            public List<EventDisplay> displays;
            public List<EventMedia> medias;
        }

        List<GroupInfo> groupInfos;

        /// <summary>
        /// The first read creates the instance and its list. The private setter has an empty body,
        /// so assignments through it have no effect.
        /// </summary>
        public static EventGroupHelper Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new EventGroupHelper();
                    instance.Init();
                }

                return instance;
            }

            private set
            {
            }
        }

        /// <summary>
        /// Replaces the list, which discards every registered group. Instance calls this once, when
        /// it creates the helper.
        /// </summary>
        public void Init()
        {
            groupInfos = new List<GroupInfo>();
        }

        public void AddGroup(string _key, EventDisplay ev)
        {
            bool isFind = false;

            // The loop does not stop at a match. Keys stay unique because a record is added only
            // when no match exists, so at most one record is updated. Adding the same member twice
            // stores it twice.
            foreach (var info in groupInfos)
            {
                if (info.key == _key)
                {
                    info.displays.Add(ev);
                    isFind = true;
                }
            }

            if (!isFind)
            {
                // The new record gets an empty list for the other kind, so later Count checks and
                // loops never meet a null list.
                groupInfos.Add(new GroupInfo
                {
                    key = _key,
                    displays = new List<EventDisplay> { ev },
                    medias = new List<EventMedia>()
                });
            }
        }

        /// <summary>
        /// This is the media counterpart of the display overload above and follows the same rules.
        /// </summary>
        public void AddGroup(string _key, EventMedia ev)
        {
            bool isFind = false;

            foreach (var info in groupInfos)
            {
                if (info.key == _key)
                {
                    info.medias.Add(ev);
                    isFind = true;
                }
            }

            if (!isFind)
            {
                groupInfos.Add(new GroupInfo
                {
                    key = _key,
                    displays = new List<EventDisplay>(),
                    medias = new List<EventMedia> { ev }
                });
            }
        }

        public void RemoveGroup(string _key, EventDisplay ev)
        {
            GroupInfo _gInfo = null;
            
            foreach (var info in groupInfos)
            {
                if (info.key == _key)
                {
                    _gInfo = info;
                    // List.Remove drops only the first matching reference, and removing a member
                    // that is not present does nothing.
                    info.displays.Remove(ev);
                }
            }

            if (_gInfo != null)
            {
                // The record is deleted only when neither list has members, so a key shared by
                // both kinds survives while either list is non-empty.
                if (_gInfo.displays.Count == 0 && _gInfo.medias.Count == 0)
                {
                    groupInfos.Remove(_gInfo);
                }
            }
        }

        public void RemoveGroup(string _key, EventMedia ev)
        {
            GroupInfo _gInfo = null;
            
            foreach (var info in groupInfos)
            {
                if (info.key == _key)
                {
                    _gInfo = info;
                    info.medias.Remove(ev);
                }
            }

            if (_gInfo != null)
            {
                if (_gInfo.displays.Count == 0 && _gInfo.medias.Count == 0)
                {
                    groupInfos.Remove(_gInfo);
                }
            }
        }

        public void TriggerGroup(string _key, EventDisplay ev)
        {
            foreach (var info in groupInfos)
            {
                if (info.key == _key)
                {
                    foreach (var display in info.displays)
                    {
                        // Skips the caller itself and any display with the caller's triggerID; for
                        // example, two displays created with the same trigger id do not hide each
                        // other. Only members of the caller's kind are notified.
                        if (display != ev && (display.triggerID != ev.triggerID))
                        {
                            display.GroupTrigger();
                        }
                    }
                }
            }
        }

        public void TriggerGroup(string _key, EventMedia ev)
        {
            foreach (var info in groupInfos)
            {
                if (info.key == _key)
                {
                    foreach (var media in info.medias)
                    {
                        if (media != ev && (media.triggerID != ev.triggerID))
                        {
                            media.GroupTrigger();
                        }
                    }
                }
            }
        }
    }
}
