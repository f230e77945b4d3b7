/*
 * Keeps a rotation and a scale for each tagged object, separate from its Transform, and pushes
 * changes down the hierarchy. Setting a value stores the ancestors' values plus the given relative
 * value, then broadcasts the difference through TransformManager under the object's id. Each
 * direct child recorder adds that delta to its own value and rebroadcasts with its own id, so the
 * change cascades to all descendants. The static propagatingScale flag tells the shared OnRotate
 * handlers whether a broadcast is a rotation or a scale. Dispose, subscribed to the ObjTag's
 * OnDispose, removes the handlers.
 */
using System;
using UnityEngine;

public class TransformRecorder : MonoBehaviour
{
    /// <summary>
    /// Stored values include every ancestor's contribution; both rotation and scale start at zero.
    /// </summary>
    TransformData objTransform;
    static bool propagatingScale;

    public void Setup()
    {
        gameObject.name = gameObject.name;
        TransformManager.Instance.OnRotate += AdjustRotation;
        // Both handlers listen on OnRotate; propagatingScale selects whether a Call applies its
        // delta to the rotation or the scale of the direct children.
        TransformManager.Instance.OnRotate += AdjustScale;
        TransformManager.Instance.OnResolutionUpdate += ResolutionUpdate;
        gameObject.GetComponent<ObjTag>().OnDispose += (obj) => { Dispose(); };
    }

    public Vector3 GetReplaceRotation()
    {
        TransformRecorder[] parents = gameObject.GetComponentsInParent<TransformRecorder>();
        Vector3 shift = new Vector3(0, 0, 0);
        // GetComponentsInParent includes this component, hence the Equals check. With grandparent
        // stored g, parent stored p and this object stored c, the shift is g + (p − g) = p. So the
        // result c − p is relative to the nearest recorder above.
        foreach (TransformRecorder item in parents)
        {
            if (!item.Equals(this))
            {
                shift += item.GetReplaceRotation();
            }
        }
        return objTransform.GetRotation() - shift;
    }

    public void SetReplaceRotation(Vector3 v)
    {
        TransformRecorder[] parents = gameObject.GetComponentsInParent<TransformRecorder>();
        Vector3 shift = new Vector3(0, 0, 0);
        foreach (TransformRecorder item in parents)
        {
            if (!item.Equals(this))
            {
                shift += item.GetReplaceRotation();
            }
        }
        // Example: shift (0,30,0), current (0,40,0) and v (0,20,0) store (0,50,0) and broadcast a
        // childShift of (0,10,0).
        Vector3 childShift = (v + shift) - objTransform.GetRotation();
        objTransform.SetRotation(v + shift);
        TransformManager.Instance.Call(gameObject.GetComponent<ObjTag>().obj_id, childShift);
    }

    public Vector3 GetReplaceScale()
    {
        TransformRecorder[] parents = gameObject.GetComponentsInParent<TransformRecorder>();
        Vector3 shift = new Vector3(0, 0, 0);
        foreach (TransformRecorder item in parents)
        {
            if (!item.Equals(this))
            {
                shift += item.GetReplaceScale();
            }
        }
        return objTransform.GetScale() - shift;
    }

    public void SetReplaceScale(Vector3 v)
    {
        TransformRecorder[] parents = gameObject.GetComponentsInParent<TransformRecorder>();
        Vector3 shift = new Vector3(0, 0, 0);
        foreach (TransformRecorder item in parents)
        {
            if (!item.Equals(this))
            {
                shift += item.GetReplaceScale();
            }
        }
        Vector3 childShift = (v + shift) - objTransform.GetScale();
        objTransform.SetScale(v + shift);
        // Reset in finally so that a throwing handler cannot leave later rotation broadcasts
        // treated as scale.
        propagatingScale = true;
        try
        {
            TransformManager.Instance.Call(gameObject.GetComponent<ObjTag>().obj_id, childShift);
        }
        finally
        {
            propagatingScale = false;
        }
    }

    /// <summary>
    /// tag[0] is this object's own ObjTag and tag[1] is the nearest tagged ancestor, so only direct
    /// children of the sender react. This holds only if the object has its own ObjTag.
    /// </summary>
    public void AdjustRotation(string id, Vector3 v)
    {
        //root 
        var tag = gameObject.GetComponentsInParent<ObjTag>();
        //is child && child.id == caller
        if (!propagatingScale && tag.Length > 1 && tag[1].obj_id == id)
        {
            SetChildrenRotationShift(v);
        }
    }

    void SetChildrenRotationShift(Vector3 v)
    {
        // Adding the same delta the parent gained keeps this object's relative value unchanged.
        objTransform.SetRotation(objTransform.GetRotation() + v);
        TransformManager.Instance.Call(gameObject.GetComponent<ObjTag>().obj_id, v);
    }

    public void AdjustScale(string id, Vector3 v)
    {
        //root 
        var tag = gameObject.GetComponentsInParent<ObjTag>();
        //is child && child.id == caller
        if (propagatingScale && tag.Length > 1 && tag[1].obj_id == id)
        {
            SetChildrenScaleShift(v);
        }
    }

    void SetChildrenScaleShift(Vector3 v)
    {
        objTransform.SetScale(objTransform.GetScale() + v);
        TransformManager.Instance.Call(gameObject.GetComponent<ObjTag>().obj_id, v);
    }

    public void ResolutionUpdate(Vector2 resolutionRatio)
    {
        // Only "2d" objects move. The local x and y and the size scale by the ratio, then each
        // non-zero coordinate is pushed outward by half the scaled size times localScale, and z
        // becomes 1. Example: x 100, ratio 2, width 50 and scale 1 give 200 + 50 = 250. A
        // coordinate of exactly 0 stays 0.
        if (gameObject.GetComponent<ObjTag>().obj_type == "2d")
        {
            Vector2 dot = new Vector2(gameObject.transform.localPosition.x, gameObject.transform.localPosition.y);
            dot.x *= resolutionRatio.x;
            dot.y *= resolutionRatio.y;
            Vector2 size = new Vector2(gameObject.GetComponent<RectTransform>().sizeDelta.x, gameObject.GetComponent<RectTransform>().sizeDelta.y);
            size.x *= resolutionRatio.x;
            size.y *= resolutionRatio.y;
            if (dot.x != 0)
            {
                dot.x += dot.x > 0 ? size.x / 2 * gameObject.transform.localScale.x : -size.x / 2 * gameObject.transform.localScale.x;
            }
            if (dot.y != 0)
            {
                dot.y += dot.y > 0 ? size.y / 2 * gameObject.transform.localScale.y : -size.y / 2 * gameObject.transform.localScale.y;
            }
            gameObject.transform.localPosition = new Vector3(dot.x, dot.y, 1);
        }
    }

    public void OnResolutionUpdate(Garmetor.Data.ProjectData currentProjectData, Garmetor.Data.ProjectData.Orientation orientation)
    {
        var rect_tf = gameObject.transform as RectTransform;
        // An orientation missing from the project's list gives index −1, and indexing
        // rect_transform with it throws.
        int index = currentProjectData.orientation.FindIndex((item) => { return item == orientation; });
        rect_tf.anchoredPosition3D = gameObject.GetComponent<ObjTag>().objectData.transformAttr.rect_transform[index].position.AsVec3();
        rect_tf.localRotation = gameObject.GetComponent<ObjTag>().objectData.transformAttr.rect_transform[index].rotation.AsQuat();
        rect_tf.localScale = gameObject.GetComponent<ObjTag>().objectData.transformAttr.rect_transform[index].scale.AsVec3();
        rect_tf.sizeDelta = gameObject.GetComponent<ObjTag>().objectData.transformAttr.rect_transform[index].size_delta.AsVec2();
    }

    public void Dispose()
    {
        TransformManager.Instance.OnRotate -= AdjustRotation;
        TransformManager.Instance.OnRotate -= AdjustScale;
        TransformManager.Instance.OnResolutionUpdate -= ResolutionUpdate;
    }
}
