// Stand-in for the drag-and-drop of files into the player window (UniversalDragDrop): DragDrop. The OS
// drop is the host's: a driver or test calls DragDrop.Drop(paths).
using System;

namespace UniversalDragDrop
{
    public static class DragDrop
    {
        static readonly object gate = new object();
        static bool isEnabled;
        static Action<string[]> dropHandler;

        /// <summary>Starts taking drops of files onto the window.</summary>
        public static void enabledDragDrop()
        {
            lock (gate)
            {
                isEnabled = true;
            }
        }

        /// <summary>The handler that gets the paths of each drop; it replaces the one before.</summary>
        public static void onDrop(Action<string[]> handler)
        {
            lock (gate)
            {
                dropHandler = handler;
            }
        }

        /// <summary>Stops taking drops and forgets the handler.</summary>
        public static void DisableDragDrop()
        {
            lock (gate)
            {
                isEnabled = false;
                dropHandler = null;
            }
        }

        /// <summary>Not part of the package: drops the files, as the OS does; ignored while disabled.</summary>
        public static void Drop(params string[] paths)
        {
            Action<string[]> handler;
            lock (gate)
            {
                handler = isEnabled ? dropHandler : null;
            }
            handler?.Invoke(paths);
        }
    }
}
