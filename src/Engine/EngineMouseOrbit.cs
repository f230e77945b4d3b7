/*
 * Orbits a camera around a pivot using mouse movement and the scroll wheel, and re-places it after
 * other code changes its angles or distance. Every placement uses the same formula: rotation × (0,
 * 0, −distance) + pivot position. The distance is the shared static EngineStatus.CameraDistance,
 * so any code that changes it moves the camera on the next placement. cameraRotationX and
 * cameraRotationY hold yaw and pitch for AnimationUpdate. Animation callbacks in other classes
 * write these fields before they call it.
 */
using System;
using UnityEngine;

namespace Engine
{
    public class EngineMouseOrbit
    {
        public System.Action<float> OnFovChange;
        public Camera mcamera;
        public Transform cameraPivot;

        /// <summary>
        /// X holds the yaw (Euler y) and Y holds the pitch (Euler x); SyncAngles and
        /// AnimationUpdate both use this crossed mapping.
        /// </summary>
        public float cameraRotationX = 0f;
        public float cameraRotationY = 0f;

        public bool IsInit
        {
            get => isInit;
            private set => isInit = value;
        }

        /// <summary>
        /// The constructor reassigns these readonly speeds to 0.5, so one pixel of mouse movement
        /// turns the camera by half a degree.
        /// </summary>
        private readonly float xSpeed = 1f;
        private readonly float ySpeed = 1f;
        private readonly float distanceMin = 0.5f;
        private readonly float distanceMax = 100f;
        private bool isInit = false;

        /// <summary>
        /// Last sampled screen position. Callers must set it when a drag starts, or the first
        /// Rotate turns by the whole distance from an old value.
        /// </summary>
        public Vector3 mousePosition;

        public EngineMouseOrbit(Camera _mcamera,Transform _cameraPivot)
        {
            mcamera = _mcamera;
            cameraPivot = _cameraPivot;
            xSpeed = 0.5f;
            ySpeed = 0.5f;
            // Seeds the stored angles from the camera's current orientation, so a later
            // AnimationUpdate keeps the existing view instead of snapping to zero.
            SyncAngles();
            isInit = true;
        }

        public void Rotate()
        {
            // Delta since the previous call; for example, 20 px to the right gives 20 × 0.5 = 10
            // degrees about world up.
            float deltaX = Input.mousePosition.x - mousePosition.x;
            float deltaY = Input.mousePosition.y - mousePosition.y;
            mousePosition = Input.mousePosition;

            float deltaRotationX = deltaX;
            float deltaRotationY = deltaY;

            deltaRotationX *= xSpeed;
            deltaRotationY *= ySpeed;

            // RotateAround about the origin also moves the camera, but the line after the two
            // turns overwrites the position, so only the new rotation is kept.
            Vector3 moVec = new Vector3(0f, 0f, -EngineStatus.CameraDistance);

            //rotation around axis x and axis y
            mcamera.transform.RotateAround(Vector3.zero, -mcamera.transform.right, deltaRotationY);
            mcamera.transform.RotateAround(Vector3.zero, Vector3.up, deltaRotationX);

            mcamera.transform.position = mcamera.transform.rotation * moVec + cameraPivot.position;

            // In first person the turned rotation is copied onto cameraObj and handed to its
            // TransformRecorder.
            if (EngineStatus.currentViewAspect == ViewAspect.First)
            {
                EngineObject.cameraObj.transform.rotation = mcamera.transform.rotation;
                EngineObject.cameraObj.gameObject.GetComponent<TransformRecorder>().SetReplaceRotation(
                    EngineObject.cameraObj.transform.rotation.eulerAngles);
            }
        }

        public void Zoom()
        {
            var sc = Input.mouseScrollDelta.y * 0.1f;

            if (EngineStatus.currentViewAspect == ViewAspect.Third)
            {
                // The step scales with distance: at 20, one notch up gives 20 − 0.1 × 20 = 18;
                // below 1 the factor is 1, so 0.8 becomes 0.7. SetCameraDistance then clamps the
                // result to 0.5–100.
                SetCameraDistance(EngineStatus.CameraDistance - (sc * Mathf.Max(1, EngineStatus.CameraDistance)));
            }
            else
            {
                // Outside third person the wheel changes FOV by one degree per unit, clamped to
                // 40–120; for example, 118 + 5 gives 120.
                var fov = EngineObject.cameraObj.GetComponent<DrawCameraPortSystem>().sceneCamera.fieldOfView;
                // 按照手游镜头的视角只允许40 - 120 变化
                fov += (Input.mouseScrollDelta.y);
                //边缘控制
                fov = fov <= 40 ? 40 : fov;
                fov = fov >= 120 ? 120 : fov;
                
                EngineObject.cameraObj.GetComponent<DrawCameraPortSystem>().sceneCamera.fieldOfView = fov;
                // The same FOV goes to the scene camera, the object's "fov" attribute as text, and
                // the main camera, and then OnFovChange is raised.
                EngineObject.cameraObj.GetComponent<ObjTag>().objectData.typeAttr["fov"] = fov.ToString();
                UnityEngine.Camera.main.fieldOfView = fov;
                OnFovChange?.Invoke(UnityEngine.Camera.main.fieldOfView);
            }
        }

        /// <summary>
        /// Keeps the current rotation and re-places the camera, for use after the pivot or the
        /// distance has changed.
        /// </summary>
        public void FocusUpdate()
        {
            var rotation = mcamera.transform.rotation;
            var moVec = new Vector3(0, 0, -EngineStatus.CameraDistance);
            var selfPos = rotation * moVec + cameraPivot.position;
            //update position
            mcamera.transform.position = selfPos;
        }

        public void AnimationUpdate()
        {
            // Rebuilds the rotation from the stored pitch and yaw but keeps the camera's present
            // roll (z).
            var rotation = Quaternion.Euler(cameraRotationY, cameraRotationX, mcamera.transform.rotation.eulerAngles.z);

            mcamera.transform.rotation = rotation;
            var moVec = new Vector3(0, 0, -EngineStatus.CameraDistance);

            //设置正面或者第一视角的缩放
            var selfPos = rotation * moVec + cameraPivot.position;
            //update position
            mcamera.transform.position = selfPos;
        }

        public void SetCameraDistance(float distance)
        {
            // Only third person clamps; every other view forces the distance to 0, which puts the
            // camera on the pivot.
            EngineStatus.CameraDistance = EngineStatus.currentViewAspect == ViewAspect.Third
                ? Mathf.Clamp(distance, distanceMin, distanceMax)
                : 0;

            var moVec = new Vector3(0, 0, -EngineStatus.CameraDistance);
            var selfPos = mcamera.transform.rotation * moVec + cameraPivot.position;
            //update position
            mcamera.transform.position = selfPos;
            // The orthographic size follows the distance, so zoom also works for an orthographic
            // camera.
            mcamera.orthographicSize = EngineStatus.CameraDistance;
        }

        public void Reset()
        {
            // Only writes the distance and angles (pitch 90 faces straight down). The camera does
            // not move until a placement method such as AnimationUpdate runs.
            EngineStatus.CameraDistance = (EngineStatus.currentViewAspect == ViewAspect.Third) ? 5 : 0;
            cameraRotationX = 0;
            cameraRotationY = 90;
        }

        private void SyncAngles()
        {
            var eulerAngles = mcamera.transform.eulerAngles;
            this.cameraRotationX = eulerAngles.y;
            this.cameraRotationY = eulerAngles.x;
        }
    }
}
