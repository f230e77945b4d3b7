// Stand-in for the Unity engine (UnityEngine): RectTransformUtility, as arithmetic. A screen point
// is taken onto the plane of the rectangle: straight along the z axis when no camera is given (a
// screen-space overlay canvas, where world units are pixels), else along the camera's ray.
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Ray ray = cam == null
                ? new Ray(new Vector3(screenPoint.x, screenPoint.y, 0f), Vector3.forward)
                : cam.ScreenPointToRay(screenPoint);
            Vector3 normal = rect.rotation * Vector3.forward;
            float facing = Vector3.Dot(normal, ray.direction);
            if (Mathf.Abs(facing) < 1e-6f)
            {
                localPoint = Vector2.zero;
                return false;
            }
            float distance = Vector3.Dot(normal, rect.position - ray.origin) / facing;
            if (cam != null && distance < 0f)
            {
                localPoint = Vector2.zero;
                return false;
            }
            Vector3 local = rect.InverseTransformPoint(ray.origin + ray.direction * distance);
            localPoint = new Vector2(local.x, local.y);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            return RectangleContainsScreenPoint(rect, screenPoint, null);
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Vector2 local;
            return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out local) && rect.rect.Contains(local);
        }
    }
}
