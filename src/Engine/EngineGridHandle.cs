/*
 * Draws a ground grid through the GL renderer. The constructor registers the handle, and each Draw
 * call sets the camera's far plane and then draws the grid at gridOffset. The fade height comes
 * from the current camera's height or from a fixed camOffset. The special-position setters only
 * store their values.
 */
using UnityEngine;

namespace Engine
{
    /// <summary>
    /// GL绘制类
    /// </summary>
    public class EngineGridHandle : IGL
    {
        private Camera mcamera;
        public float camOffset;
        public Vector3 gridOffset;
        public bool autoCamOffset = true;
        /// <summary>
        /// Static, so one switch shows or hides the grid for every instance.
        /// </summary>
        public static bool activeGrid = true;
        private Vector3 drawPostion = Vector3.zero;
        private bool isSpecialPositionDraw;
        private System.Action<Vector3> spectialDrawAction;

        public EngineGridHandle(Camera _mcamera)
        {
            mcamera = _mcamera;
            // Registration happens only if the renderer exists at construction, so a handle built
            // earlier is never added.
            if (EngineGLRenderer.Instance != null)
                EngineGLRenderer.Instance.Add(this);
        }

        void IGL.Draw(int cullingMask)
        {
            // This runs on every draw, even when activeGrid is false.
            mcamera.farClipPlane = EngineHandles.GetGridFarPlane(); ;//为了显示平面更远处的线
            if (activeGrid)
            {
                if (autoCamOffset)
                {
                    // This reads Camera.current rather than mcamera, so the fade follows whichever
                    // camera is rendering.
                    EngineHandles.DrawGrid(gridOffset, Camera.current.transform.position.y); //如果使用中不希望渲染在摄像头平面上，自行修改此参数，这个参数影响平面的渐隐
                }
                else
                {
                    EngineHandles.DrawGrid(gridOffset, camOffset); //如果使用中不希望渲染在摄像头平面上，自行修改此参数，这个参数影响平面的渐隐
                }
            }
        }

        public void ActiveSpecialPositionDraw(bool active)
        {
            isSpecialPositionDraw = active;
        }

        public void SpecialPositionAssign(Vector3 position)
        {
            drawPostion = position;
        }

        public void DrawMethodAssign(System.Action<Vector3> callback)
        {
            // Uses += so callbacks accumulate, and assigning the same one twice adds it twice.
            spectialDrawAction += callback;
        }
    }
}
