/*
 * Holds merged per-axis lock flags for position, rotation and scale, as built by
 * EngineLockAxes.Eval.
 */
using UnityEngine;

namespace Engine
{
    public class EngineLockObject
    {
        public bool positionX;
        public bool positionY;
        public bool positionZ;

        /// <summary>
        /// True only when all three position axes are locked; one free axis makes it false.
        /// </summary>
        public bool IsPositionLocked => positionX && positionY && positionZ;

        public bool rotationX;
        public bool rotationY;
        public bool rotationZ;
        public bool rotationScreen;

        /// <summary>
        /// Rotation also needs rotationScreen set to count as fully locked.
        /// </summary>
        public bool IsRotationLocked => rotationX && rotationY && rotationZ && rotationScreen;

        public bool scaleX;
        public bool scaleY;
        public bool scaleZ;

        public bool IsScaleLocked => scaleX && scaleY && scaleZ;
    }
}
