/*
 * Maps object ids to events that run when that object is clicked. Each registration is either
 * immediate or delayed by one second. A delayed registration can be cancelled with OnCancel before
 * the second passes. Cancellation works by replacing the registration's taskID, so when the
 * pending wait ends it finds a mismatch and does nothing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Behaviour;

namespace Behaviour
{
    public class TriggerClick
    {
        public class ClickEvent
        {
            public bool delay;
            public string objID;
            /// <summary>
            /// This is the token of the latest delayed trigger. A new click or OnCancel overwrites
            /// it, which voids any wait still pending.
            /// </summary>
            public string taskID;
            public EventBase ev;
        }

        public List<ClickEvent> clickEvents = new List<ClickEvent>();

        public ClickEvent AddEvent(string _objID, bool _delay, EventBase _ev)
        {
            var clickEvent = new ClickEvent
            {
                objID = _objID,
                delay = _delay,
                ev = _ev
            };

            clickEvents.Add(clickEvent);

            return clickEvent;
        }

        public void RemoveEvent(EventBase _ev)
        {
            ClickEvent _cEvent = null;
            
            // The whole list is scanned, so if the same event was added more than once, only the
            // last matching registration is removed.
            foreach (var clickEvent in clickEvents)
            {
                if (clickEvent.ev == _ev)
                {
                    _cEvent = clickEvent;
                }
            }

            if (_cEvent != null)
            {
                clickEvents.Remove(_cEvent);
            }
        }

        public void OnClick(string objID)
        {
            // Every registration for the id fires, in the order it was added.
            foreach (var clickEvent in clickEvents)
            {
                if (clickEvent.objID == objID)
                {
                    if (clickEvent.delay)
                    {
                        DelayTrigger(clickEvent);
                    }
                    else
                    {
                        clickEvent.ev.Trigger();
                    }
                }
            }
        }

        public void OnCancel(string objID)
        {
            foreach (var clickEvent in clickEvents)
            {
                if (clickEvent.objID == objID && clickEvent.delay)
                {
                    clickEvent.taskID = Guid.NewGuid().ToString();
                }
            }
        }

        async void DelayTrigger(ClickEvent _ev)
        {
            string taskID = Guid.NewGuid().ToString();
            _ev.taskID = taskID;
            // For example, a click at 0 s stores token A, and a cancel at 0.5 s replaces it, so
            // the check at 1 s fails and nothing runs. If a second click at 0.5 s stores token B
            // instead, the first wait finds B and skips, and only the second wait fires, at 1.5 s.
            await Task.Delay(1000);
            if (_ev.taskID == taskID)
            {
                _ev.ev.Trigger();
            }
        }
    }
}
