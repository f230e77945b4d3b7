// Stand-in for the Unity engine (UnityEngine): the synchronization context of the main thread, as
// Unity installs it: code after an await that began on the frame pump's thread goes on there, in a
// later frame.
using System;
using System.Threading;

namespace UnityEngine
{
    internal sealed class PumpSynchronizationContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state)
        {
            FramePump.Post(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (FramePump.IsPumpThread)
            {
                d(state);
                return;
            }
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                FramePump.Post(() =>
                {
                    try
                    {
                        d(state);
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }
    }
}
