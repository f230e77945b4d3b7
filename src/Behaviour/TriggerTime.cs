/*
 * Fires each registered event once when a time value enters its window. AddEvent registers an
 * event with a start and end time in seconds. OnTime is called with each new time and triggers
 * every event whose window contains it and that has not fired yet. When the time leaves the
 * window, the event is re-armed. RemoveEvent drops a registration by its event reference.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Behaviour
{
    public class TriggerTime
    {
        public List<TimeEvent> timeEvents = new List<TimeEvent>();

        /// <summary>
        /// 添加事件，时间的单位为秒
        /// </summary>
        /// <param name="_startTime"></param>
        /// <param name="_endTime"></param>
        /// <param name="_ev"></param>
        /// <returns></returns>
        public TimeEvent AddEvent(int _startTime, int _endTime, EventBase _ev)
        {
            TimeEvent timeEvent = new TimeEvent()
            {
                startTime = _startTime,
                endTime = _endTime,
                ev = _ev
            };
            timeEvents.Add(timeEvent);
            return timeEvent;
        }

        /// <summary>
        /// 删除事件
        /// </summary>
        /// <param name="_ev"></param>
        public void RemoveEvent(EventBase _ev)
        {
            // Only the last entry whose event matches is removed, so with duplicate registrations
            // each call removes one.
            TimeEvent timeRemoveEvent = null;
            foreach (TimeEvent timeEvent in timeEvents)
            {
                if (timeEvent.ev == _ev)
                {
                    timeRemoveEvent = timeEvent;
                }
            }

            if (timeRemoveEvent != null)
            {
                timeEvents.Remove(timeRemoveEvent);
            }
        }

        /// <summary>
        /// 时间发生变化时的回调
        /// </summary>
        /// <param name="time"></param>
        public void OnTime(int time)
        {
            // Trigger runs while this list is being enumerated, so a callback must not add or
            // remove events at this point.
            foreach (TimeEvent timeEvent in timeEvents)
            {
                bool isInside = this.isInside(timeEvent.startTime, timeEvent.endTime, time);
                if (isInside)
                {
                    if (!timeEvent.isTriggered)
                    {
                        timeEvent.isTriggered = true;
                        timeEvent.ev.Trigger();
                    }
                }
                else
                {
                    // Clearing the flag re-arms the event, so it fires again the next time the
                    // time re-enters its window.
                    timeEvent.isTriggered = false;
                }
            }
        }

        /// <summary>
        /// Windows are half-open: the start is included and the end is excluded. When start is
        /// greater than end the window wraps, so start 22 and end 2 contains 23 and 1 but not 5.
        /// Equal start and end contains no time, so that event never fires.
        /// </summary>
        private bool isInside(int startTime, int endTime, int time)
        {
            if (startTime <= endTime)
            {
                return time >= startTime && time < endTime;
            }
            else
            {
                return time >= startTime || time < endTime;
            }
        }

        public class TimeEvent
        {
            public bool isTriggered;
            public int startTime;
            public int endTime;
            public EventBase ev;
        }
    }
}
