/*
 * Merges several lock components into one EngineLockObject by ORing each flag, so an axis is
 * locked if any component locks it.
 */
using System.Linq;
using UnityEngine;

namespace Engine
{
    public class EngineLockAxes : MonoBehaviour
    {
        public bool positionX;
        public bool positionY;
        public bool positionZ;

        public bool rotationX;
        public bool rotationY;
        public bool rotationZ;
        public bool rotationScreen;

        public bool scaleX;
        public bool scaleY;
        public bool scaleZ;

        public static EngineLockObject Eval(EngineLockAxes[] lockAxes)
        {
            EngineLockObject lockObject = new EngineLockObject();
            // A null array, like an empty one, leaves every flag false, so nothing is locked.
            if (lockAxes != null)
            {
                // Example: if one component sets positionX and another sets positionY, the result
                // locks X and Y but leaves Z free.
                lockObject.positionX = lockAxes.Any(la => la.positionX);
                lockObject.positionY = lockAxes.Any(la => la.positionY);
                lockObject.positionZ = lockAxes.Any(la => la.positionZ);

                lockObject.rotationX = lockAxes.Any(la => la.rotationX);
                lockObject.rotationY = lockAxes.Any(la => la.rotationY);
                lockObject.rotationZ = lockAxes.Any(la => la.rotationZ);
                lockObject.rotationScreen = lockAxes.Any(la => la.rotationScreen);


                lockObject.scaleX = lockAxes.Any(la => la.scaleX);
                lockObject.scaleY = lockAxes.Any(la => la.scaleY);
                lockObject.scaleZ = lockAxes.Any(la => la.scaleZ);
            }

            return lockObject;
        }
    }
}
