/*
 * Direction buttons around the gizmo that step the camera to a neighbouring view. SetUp binds the
 * Button's click to one of four handlers. Each handler reads sceneGizmo.gizomAxis and picks a
 * world axis. RotationGizomAxis turns that axis into a look rotation and animates it over 0.5 s.
 * The animation drives the camera, the gizmo's button group and the orbit's stored angles
 * together.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Engine
{
    public class EngineSceneGizmoButtom : MonoBehaviour
    {
        public EngineSceneGizmo sceneGizmo;
        /// <summary>
        /// Kept so that a repeat click cancels the turn still in progress before starting another.
        /// </summary>
        public IAnimationInfo rotateAnimation;

        void RotationGizomAxis(Vector3 selectedAxis)
        {
            if (rotateAnimation != null)
            {
                EngineAnimation.Instance.CancelAnimation(rotateAnimation);
            }

            // The camera looks along the negative of the axis, towards the origin from that side;
            // for example, forward gives a view along −Z and up gives a view straight down.
            Quaternion rotation = Quaternion.LookRotation(-selectedAxis, Vector3.up);
            rotateAnimation = new QuaternionAnimation(sceneGizmo.sceneCamera.transform.rotation, rotation,
                0.5f, ShiftType.EaseOutCubic, (value, currentProgress, isCompleted) =>
                {
                    // The button group gets the same rotation, so the gizmo stays lined up with
                    // the camera.
                    sceneGizmo.buttonGroupObj.transform.rotation = value;
                    sceneGizmo.engineMouseOrbit.cameraRotationX = value.eulerAngles.y;
                    sceneGizmo.engineMouseOrbit.cameraRotationY = value.eulerAngles.x;

                    // The angles are written to the orbit before it is re-placed, because
                    // AnimationUpdate rebuilds the rotation from those fields.
                    sceneGizmo.sceneCamera.transform.rotation =Quaternion.Euler(value.eulerAngles.x,value.eulerAngles.y,value.eulerAngles.z);
                    sceneGizmo.engineMouseOrbit.AnimationUpdate();
                });
            EngineAnimation.Instance.ClearAnimation();
            EngineAnimation.Instance.ApplyAnimation(rotateAnimation);
        }

        /// <summary>
        /// From top the target is forward and from bottom it is back. Every side face goes to up,
        /// which makes a straight-down top view.
        /// </summary>
        void BtnTopEvent()
        {
            switch (sceneGizmo.gizomAxis)
            {
                case EngineSceneGizmo.GizomAxis.top:
                    RotationGizomAxis(Vector3.forward);
                    break;
                case EngineSceneGizmo.GizomAxis.bottom:
                    RotationGizomAxis(Vector3.back);
                    break;
                case EngineSceneGizmo.GizomAxis.front:
                    RotationGizomAxis(Vector3.up);
                    break;
                case EngineSceneGizmo.GizomAxis.left:
                    RotationGizomAxis(Vector3.up);
                    break;
                case EngineSceneGizmo.GizomAxis.back:
                    RotationGizomAxis(Vector3.up);
                    break;
                case EngineSceneGizmo.GizomAxis.right:
                    RotationGizomAxis(Vector3.up);
                    break;
                case EngineSceneGizmo.GizomAxis.none:
                    break;
            }
        }

        /// <summary>
        /// Mirrors the top handler: top and bottom swap targets, and every side face goes to down,
        /// which looks up from below.
        /// </summary>
        void BtnBottomEvent()
        {
            switch (sceneGizmo.gizomAxis)
            {
                case EngineSceneGizmo.GizomAxis.bottom:
                    RotationGizomAxis(Vector3.forward);
                    break;
                case EngineSceneGizmo.GizomAxis.top:
                    RotationGizomAxis(Vector3.back);
                    break;
                case EngineSceneGizmo.GizomAxis.front:
                    RotationGizomAxis(Vector3.down);
                    break;
                case EngineSceneGizmo.GizomAxis.left:
                    RotationGizomAxis(Vector3.down);
                    break;
                case EngineSceneGizmo.GizomAxis.right:
                    RotationGizomAxis(Vector3.down);
                    break;
                case EngineSceneGizmo.GizomAxis.back:
                    RotationGizomAxis(Vector3.down);
                    break;
                case EngineSceneGizmo.GizomAxis.none:
                    break;
            }
        }

        /// <summary>
        /// Picks the next axis by current face; for example, front gives right (a view along −X)
        /// and right gives back.
        /// </summary>
        void BtnRightEvent()
        {
            switch (sceneGizmo.gizomAxis)
            {
                case EngineSceneGizmo.GizomAxis.right:
                    RotationGizomAxis(Vector3.back);
                    break;
                case EngineSceneGizmo.GizomAxis.left:
                    RotationGizomAxis(Vector3.forward);
                    break;
                case EngineSceneGizmo.GizomAxis.back:
                    RotationGizomAxis(Vector3.left);
                    break;
                case EngineSceneGizmo.GizomAxis.front:
                    RotationGizomAxis(Vector3.right);
                    break;
                case EngineSceneGizmo.GizomAxis.top:
                    RotationGizomAxis(Vector3.left);
                    break;
                case EngineSceneGizmo.GizomAxis.bottom:
                    RotationGizomAxis(Vector3.left);
                    break;
                case EngineSceneGizmo.GizomAxis.none:
                    break;
            }
        }

        /// <summary>
        /// Sends each face the opposite way from the right handler; for example, front gives left
        /// and right gives forward.
        /// </summary>
        void BtnLeftEvent()
        {
            switch (sceneGizmo.gizomAxis)
            {
                case EngineSceneGizmo.GizomAxis.right:
                    RotationGizomAxis(Vector3.forward);
                    break;
                case EngineSceneGizmo.GizomAxis.left:
                    RotationGizomAxis(Vector3.back);
                    break;
                case EngineSceneGizmo.GizomAxis.back:
                    RotationGizomAxis(Vector3.right);
                    break;
                case EngineSceneGizmo.GizomAxis.front:
                    RotationGizomAxis(Vector3.left);
                    break;
                case EngineSceneGizmo.GizomAxis.top:
                    RotationGizomAxis(Vector3.right);
                    break;
                case EngineSceneGizmo.GizomAxis.bottom:
                    RotationGizomAxis(Vector3.right);
                    break;
                case EngineSceneGizmo.GizomAxis.none:
                    break;
            }
        }

        /// <summary>
        /// Needs a Button on this object. RemoveAllListeners makes a second SetUp rebind the button
        /// instead of stacking handlers. Front, back and none add no listener.
        /// </summary>
        public void SetUp(EngineSceneGizmo.GizomAxis gizomAxis)
        {
            Button btn = this.gameObject.GetComponent<Button>();
            btn.onClick.RemoveAllListeners();
            switch (gizomAxis)
            {
                case EngineSceneGizmo.GizomAxis.top:
                    btn.onClick.AddListener(BtnTopEvent);
                    break;
                case EngineSceneGizmo.GizomAxis.bottom:
                    btn.onClick.AddListener(BtnBottomEvent);
                    break;
                case EngineSceneGizmo.GizomAxis.right:
                    btn.onClick.AddListener(BtnRightEvent);
                    break;
                case EngineSceneGizmo.GizomAxis.left:
                    btn.onClick.AddListener(BtnLeftEvent);
                    break;
                case EngineSceneGizmo.GizomAxis.none:
                    break;
            }
        }
    }
}
