// Stand-in for the Unity engine (UnityEngine): the IMGUI Event and its queue. A driver queues
// events with Event.QueueEvent (the host's handle, not a Unity API); PopEvent hands them out.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum EventType
    {
        KeyDown = 4,
        ValidateCommand = 13,
        ExecuteCommand = 14
    }

    public class Event
    {
        private static readonly Queue<Event> queue = new Queue<Event>();

        public Event()
        {
        }

        public Event(Event other)
        {
            CopyFrom(other);
        }

        public EventType type { get; set; }

        public EventType rawType
        {
            get { return type; }
        }

        public KeyCode keyCode { get; set; }

        public char character { get; set; }

        public bool shift { get; set; }

        public string commandName { get; set; } = "";

        private void CopyFrom(Event other)
        {
            type = other.type;
            keyCode = other.keyCode;
            character = other.character;
            shift = other.shift;
            commandName = other.commandName;
        }

        // The host's handle (not a Unity API): queues an event for PopEvent.
        public static void QueueEvent(Event e)
        {
            queue.Enqueue(new Event(e));
        }

        public static int GetEventCount()
        {
            return queue.Count;
        }

        // Copies the next queued event into outEvent; false when none is left.
        public static bool PopEvent(Event outEvent)
        {
            if (queue.Count == 0)
            {
                return false;
            }
            outEvent.CopyFrom(queue.Dequeue());
            return true;
        }
    }
}
