/*
 * Animates the scene camera into third person, into first person at EngineObject.cameraObj, or
 * back to a home view. Each public call first cancels the three stored animations: rotation, pivot
 * position and distance. It then builds new ones lasting 0.5 s with EaseOutCubic easing and
 * applies them. The rotation callbacks write yaw and pitch into engineMouseOrbit and call
 * AnimationUpdate, which places the camera using the EngineStatus.CameraDistance that the float
 * animation drives. The catch fields keep the third-person view when first person is entered, so
 * switching back restores it. SetUp and engineMouseOrbit must be assigned before any of this runs.
 */
using UnityEngine;

namespace Engine
{
    public class EngineSceneGizmo : MonoBehaviour
    {
        /// <summary>
        /// the pathway to the gizom axis you need to go
        /// </summary>
        public enum GizomAxis
        {
            none = 0,
            back = 1,
            right = 2,
            front = 3,
            left = 4,
            top = 5,
            bottom = 6,
        }

        /// <summary>
        /// Face the gizmo currently treats as facing the viewer. It is not set here;
        /// EngineSceneGizmoButtom reads it to choose its target direction.
        /// </summary>
        public GizomAxis gizomAxis;
        public Camera sceneCamera;
        public Transform pivot;
        public EngineMouseOrbit engineMouseOrbit;
        public GameObject buttonGroupObj;
        /// <summary>
        /// Kept so that the next call can cancel an animation still running before it starts new
        /// ones.
        /// </summary>
        public IAnimationInfo m_RotateAnimation;
        public IAnimationInfo m_PositionAnimation;

        public IAnimationInfo m_FloatAnimationInfo;

        public Vector3 positionHome = Vector3.zero;


        /// <summary>
        /// These defaults (pitch 25°, origin, distance 5) match the home view, so third person
        /// reached before any saved view goes home.
        /// </summary>
        private Quaternion catchRotation = Quaternion.Euler(new Vector3(25, 0, 0));
        private Vector3 catchPosition = Vector3.zero;
        private float catchDistance = 5f;

        public void SetUp(Camera _sceneCamera, Transform _pivot)
        {
            this.sceneCamera = _sceneCamera;
            this.pivot = _pivot;
        }

        public void SwitchCameraViewAspect()
        {
            // Cancelling stops old and new animations from writing the pivot, rotation and
            // distance at the same time.
            if (m_RotateAnimation != null)
            {
                EngineAnimation.Instance.CancelAnimation(m_RotateAnimation);
            }

            if (m_PositionAnimation != null)
            {
                EngineAnimation.Instance.CancelAnimation(m_PositionAnimation);
            }

            if (m_FloatAnimationInfo != null)
            {
                EngineAnimation.Instance.CancelAnimation(m_FloatAnimationInfo);
            }

            // Third restores the saved view. Any other aspect first saves the current rotation,
            // pivot and distance, then heads to first person, so the aspect must already be the
            // target when this runs.
            if (EngineStatus.currentViewAspect == ViewAspect.Third)
            {
                SetCameraThird();
            }
            else
            {
                catchRotation = sceneCamera.transform.rotation;
                catchPosition = pivot.transform.position;
                catchDistance = EngineStatus.CameraDistance;

                SetCameraFirst();
            }

            EngineAnimation.Instance.ApplyAnimation(m_RotateAnimation);
            EngineAnimation.Instance.ApplyAnimation(m_PositionAnimation);
            EngineAnimation.Instance.ApplyAnimation(m_FloatAnimationInfo);
        }

        public void HomePosition()
        {
            if (m_RotateAnimation != null)
            {
                EngineAnimation.Instance.CancelAnimation(m_RotateAnimation);
            }

            if (m_PositionAnimation != null)
            {
                EngineAnimation.Instance.CancelAnimation(m_PositionAnimation);
            }

            if (m_FloatAnimationInfo != null)
            {
                EngineAnimation.Instance.CancelAnimation(m_FloatAnimationInfo);
            }

            //设置主界面镜头的动画
            if (EngineStatus.currentViewAspect == ViewAspect.Third)
            {
                // Overwriting the saved view makes a later return from first person land on home,
                // not on an earlier view.
                catchRotation = Quaternion.Euler(new Vector3(25, 0, 0));
                catchPosition = positionHome;
                catchDistance = 5;

                SetMainAnimationObj();
            }
            else
            {
                SetCameraFirst();
            }

            EngineAnimation.Instance.ApplyAnimation(m_RotateAnimation);
            EngineAnimation.Instance.ApplyAnimation(m_PositionAnimation);
            EngineAnimation.Instance.ApplyAnimation(m_FloatAnimationInfo);
        }

        private void SetMainAnimationObj()
        {
            m_RotateAnimation = new QuaternionAnimation(sceneCamera.transform.rotation,
                Quaternion.Euler(new Vector3(25, 0, 0)),
                0.5f, ShiftType.EaseOutCubic, (value, currentProgress, isCompleted) =>
                {
                    // Rotation is set before AnimationUpdate because that method takes its roll
                    // from the current rotation. It then rebuilds the rotation from these angles
                    // and places the camera at the animated distance.
                    engineMouseOrbit.cameraRotationX = value.eulerAngles.y;
                    engineMouseOrbit.cameraRotationY = value.eulerAngles.x;
                    sceneCamera.transform.rotation = value;
                    engineMouseOrbit.AnimationUpdate();
                });

            m_PositionAnimation = new Vector3Animation(pivot.transform.position, positionHome, 0.5f,
                ShiftType.EaseOutCubic, (value, currentProgress, isCompleted) =>
                {
                    
                    pivot.transform.position = value;
                });


            // Distance eases from its current value to 5 over the same 0.5 s as the rotation and
            // pivot.
            m_FloatAnimationInfo = new FloatAnimation(EngineStatus.CameraDistance, 5, 0.5f,
                ShiftType.EaseOutCubic, (value, currentProgress, isCompleted) =>
                {
                    EngineStatus.CameraDistance = value;
                });
        }

        /// <summary>
        /// Moves back to the rotation, pivot and distance saved on the last switch away from third
        /// person, or to the defaults.
        /// </summary>
        private void SetCameraThird()
        {
            m_RotateAnimation = new QuaternionAnimation(sceneCamera.transform.rotation, catchRotation,
                0.5f, ShiftType.EaseOutCubic, (value, currentProgress, isCompleted) =>
                {
                    engineMouseOrbit.cameraRotationX = value.eulerAngles.y;
                    engineMouseOrbit.cameraRotationY = value.eulerAngles.x;
                    sceneCamera.transform.rotation = value;
                    engineMouseOrbit.AnimationUpdate();
                });

            m_PositionAnimation = new Vector3Animation(pivot.transform.position, catchPosition, 0.5f,
                ShiftType.EaseOutCubic, (value, currentProgress, isCompleted) =>
                {
                    pivot.transform.position = value;
                });


            m_FloatAnimationInfo = new FloatAnimation(EngineStatus.CameraDistance, catchDistance, 0.5f,
                ShiftType.EaseOutCubic, (value, currentProgress, isCompleted) =>
                {
                    EngineStatus.CameraDistance = value;
                });
        }

        private void SetCameraFirst()
        {
            // Targets cameraObj's rotation and position with distance 0, so the camera ends
            // exactly at cameraObj and looks the same way.
            m_RotateAnimation = new QuaternionAnimation(sceneCamera.transform.rotation,
                EngineObject.cameraObj.transform.rotation,
                0.5f, ShiftType.EaseOutCubic, (value, currentProgress, isCompleted) =>
                {
                    engineMouseOrbit.cameraRotationX = value.eulerAngles.y;
                    engineMouseOrbit.cameraRotationY = value.eulerAngles.x;
                    sceneCamera.transform.rotation = value;
                    engineMouseOrbit.AnimationUpdate();
                });


            m_PositionAnimation = new Vector3Animation(pivot.transform.position,
                EngineObject.cameraObj.transform.position, 0.5f,
                ShiftType.EaseOutCubic, (value, currentProgress, isCompleted) =>
                {
                    pivot.transform.position = value;
                });

            m_FloatAnimationInfo = new FloatAnimation(EngineStatus.CameraDistance, 0, 0.5f,
                ShiftType.EaseOutCubic, (value, currentProgress, isCompleted) =>
                {
                    EngineStatus.CameraDistance = value;
                });
        }
    }
}
