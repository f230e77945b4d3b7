/*
 * Shows a pointer prefab where the mouse ray meets the ground plane y = 0, snapped to whole units
 * on x and z, and reports that point to EngineCamera while active. Setup must run first, because
 * it creates the plane and the pointer object that Active and Update use. OnDestroy removes the
 * pointer, since it is created as a separate root object.
 */
using UnityEngine;

public class PlanProjector : MonoBehaviour
{
    Camera projectorCam;
    GameObject prefabSource;
    Sprite imageSource;

    GameObject projectorObj;

    Plane projectPlan;

    bool isActive;

    Vector3 adjPoint = Vector3.zero;

    public void Setup(Camera _projectorCam)
    {
        projectorCam = _projectorCam;
        CreatPlan();
        CreatObj();
    }

    public void Active(bool _isActive)
    {
        isActive = _isActive;
        projectorObj.gameObject.SetActive( isActive);
        Engine.EngineCamera.Instance.ActiveSpecialPositionDraw(isActive);
    }

    void Update()
    {
        if (isActive)
        {
            Ray ray = projectorCam.ScreenPointToRay(Input.mousePosition);
            float dist;

            // When the ray is parallel to the ground or points away from it, Raycast fails and the
            // pointer keeps its last position.
            if (projectPlan.Raycast(ray, out dist))
            {
                Vector3 point = ray.GetPoint(dist);
                // Rounding snaps to the unit grid: a hit at (2.6, 0, -1.4) becomes (3, 0, -1).
                adjPoint = new Vector3(Mathf.Round(point.x), point.y, Mathf.Round(point.z));
                projectorObj.transform.position = new Vector3(adjPoint.x, 0, adjPoint.z);
                projectorObj.transform.LookAt(Camera.main.transform);
                Engine.EngineCamera.Instance.SpecialPositionAssign(adjPoint);
            }
        }

        if(projectorObj != null)
        {
            // In third-person view the pointer scales with camera distance, so distance 20 gives
            // scale 2; otherwise it stays at 0.3.
            projectorObj.transform.localScale = Engine.EngineStatus.currentViewAspect == Engine.ViewAspect.Third ? Vector3.one * Engine.EngineStatus.CameraDistance * 0.1f  : Vector3.one * 0.3f;
        }
    }



    void CreatPlan()
    {
        projectPlan = new Plane(Vector3.up, Vector3.zero);
    }

    void CreatObj()
    {
        projectorObj = new GameObject("Projector");
        prefabSource = Instantiate(Resources.Load<GameObject>("Prefabs/PositionPointer/positionPointer"));
        prefabSource.transform.parent = projectorObj.transform;
    }
    public Vector3 GetProjectPoint()
    {
        return adjPoint;
    }

    private void OnDestroy()
    {
        if(projectorObj != null)
            Destroy(projectorObj.gameObject);
    }
}
