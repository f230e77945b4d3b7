/*
 * Runs events when the device orientation, measured against a reference set by ResetIdentity,
 * falls inside a range between two Euler-angle vectors. OnGyro converts each reading to angles
 * relative to that reference and checks every registered range. Each GyroEvent fires once when the
 * orientation enters its range and can fire again only after the orientation has left it.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Behaviour
{
    public class TriggerGyro
    {
        public class GyroEvent
        {
            public bool isTriggered;
            public Vector3 startVec;
            public Vector3 endVec;
            public EventBase ev;
        }

        public List<GyroEvent> gyroEvents = new List<GyroEvent>();
        Quaternion initQua = Quaternion.identity;

        public void ResetIdentity(Quaternion quaternion)
        {
            // The reading's y and z are negated, and OnGyro applies the same sign flip, so
            // readings and the reference are compared in one frame.
            initQua = new Quaternion(quaternion.x, -quaternion.y, -quaternion.z, quaternion.w);
        }

        public GyroEvent AddEvent(Vector3 _startVec, Vector3 _endVec, EventBase _ev)
        {
            // Yaw is wrapped into [0, 360) to match eulerAngles output; for example, -90 becomes
            // 270 and 450 becomes 90. The x and z angles are left as given.
            _startVec.y = _startVec.y % 360;
            _endVec.y = _endVec.y % 360;

            if (_startVec.y < 0)
            {
                _startVec.y += 360;
            }

            if (_endVec.y < 0)
            {
                _endVec.y += 360;
            }

            var gyroEvent = new GyroEvent
            {
                startVec = _startVec,
                endVec = _endVec,
                ev = _ev
            };
            
            gyroEvents.Add(gyroEvent);

            return gyroEvent;
        }

        public void RemoveEvent(EventBase _ev)
        {
            GyroEvent _gyroEvent = null;
            
            foreach (var gyroEvent in gyroEvents)
            {
                if (gyroEvent.ev == _ev)
                {
                    _gyroEvent = gyroEvent;
                }
            }

            if (_gyroEvent != null)
            {
                gyroEvents.Remove(_gyroEvent);
            }
        }

        public void OnGyro(Quaternion quaternion)
        {
            // eulerAngles returns each component in [0, 360), relative to the reference
            // orientation.
            Vector3 xyz = (Quaternion.Inverse(initQua) * new Quaternion(quaternion.x, -quaternion.y, -quaternion.z, quaternion.w)).eulerAngles;

            foreach (var gyroEvent in gyroEvents)
            {
                if (isInside(gyroEvent.startVec, gyroEvent.endVec, xyz))
                {
                    // The event is edge-triggered: it runs only on the reading that enters the
                    // range, and leaving the range clears the flag.
                    if (!gyroEvent.isTriggered)
                    {
                        gyroEvent.isTriggered = true;
                        gyroEvent.ev.Trigger();
                    }
                }
                else
                {
                    gyroEvent.isTriggered = false;
                }
            }
        }

        bool isInside(Vector3 startVec, Vector3 endVec, Vector3 inputVec)
        {
            if (startVec != endVec)
            {
                // Both dot products are positive only when the input's projection onto the
                // start-to-end line falls strictly between start and end.
                bool isDirectInside = Vector3.Dot((endVec - startVec).normalized, (inputVec - startVec).normalized) > 0 && Vector3.Dot((endVec - startVec).normalized, (endVec - inputVec).normalized) > 0;

                // When the start yaw is not below the end yaw, the range is taken to wrap through
                // 0, so the test is inverted. For example, start 300 and end 60 match inputs
                // outside the segment between those two points.
                if (startVec.y < endVec.y)
                    return isDirectInside;
                else
                    return !isDirectInside;
            }
            else
            {
                // When start equals end, the direction normalises to the zero vector, so both dot
                // products are 0 and every input counts as inside.
                return (Vector3.Dot((endVec - startVec).normalized, (inputVec - startVec).normalized) == 0 &&
                Vector3.Dot((endVec - startVec).normalized, (endVec - inputVec).normalized) == 0);
            }
        }
    }
}
