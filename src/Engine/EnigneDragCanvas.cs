/*
 * Pans the orbit pivot by mouse drag. Each call projects the current and previous mouse positions
 * onto a plane through the pivot that faces the camera. It then moves the pivot back by their
 * difference, so the scene follows the cursor. DragInit must run when a drag starts to seed the
 * previous position.
 */
using UnityEngine;

namespace Engine
{
    public class EnigneDragCanvas
    {
        private EngineMouseOrbit mouseOrbit;
        private Vector3 lastMousePosition;
        /// <summary>
        /// Rebuilt on every DragCanvas call because the camera may have turned; GetPointOnDragPlane
        /// uses whichever plane was built last.
        /// </summary>
        private Plane dragPlane;

        public EnigneDragCanvas(EngineMouseOrbit _mouseOrbit)
        {
            this.mouseOrbit = _mouseOrbit;
            this.lastMousePosition = Vector3.zero;
        }

        public void DragInit()
        {
            lastMousePosition = Input.mousePosition;
        }

        /// <summary>
        /// 拖拽物体
        /// </summary>
        public void DragCanvas()
        {
            //根据相机的朝向每帧获取当前面的法线
            dragPlane = new Plane(-mouseOrbit.mcamera.transform.forward, mouseOrbit.cameraPivot.position);


            Vector3 dragAimPoint, dragStartPoint;
            //如果获取到直线和平面的交点
            if (GetPointOnDragPlane(Input.mousePosition, out dragAimPoint)
                && GetPointOnDragPlane(lastMousePosition, out dragStartPoint))
            {
                //根据本帧鼠标手指的位置-鼠标之前的位置来获取坐标轴x,z轴的变化
                Vector3 deltaOffsetVector = dragAimPoint - dragStartPoint;
                // The previous position only advances when both rays hit the plane; after a missed
                // frame the next delta covers both frames.
                lastMousePosition = Input.mousePosition;
                mouseOrbit.cameraPivot.position -= deltaOffsetVector;
            }
        }

        /// <summary>
        /// 得到直线和平面的交点，并返回交点
        /// </summary>
        /// <param name="mouse"></param>
        /// <returns></returns>
        public bool GetPointOnDragPlane(Vector3 mouse, out Vector3 point)
        {
            //射线的起点是鼠标的位置
            Ray ray = mouseOrbit.mcamera.ScreenPointToRay(mouse);
            float dis;
            // Raycast fails when the ray is parallel to the plane or the plane is behind it; the
            // output is then zero.
            if (this.dragPlane.Raycast(ray, out dis))
            {
                point = ray.GetPoint(dis);
                return true;
            }

            point = Vector3.zero;
            return false;
        }
    }
}
