/*
 * Attaches an ObjectData to a GameObject and exposes read-only shortcuts to its general and
 * resource fields, which read through the data on every access. SetUp replaces the data reference.
 * Dispose only raises OnDispose with this GameObject, so any teardown is left to subscribers.
 */
using System;
using UnityEngine;

public class ObjTag : MonoBehaviour
{
    [SerializeField]
    public Garmetor.Data.ObjectData objectData;

    public bool isMissing = false;
    public System.Action<GameObject> OnDispose;

    public string obj_id { get { return objectData.generalAttr.obj_id; } private set { } }
    public string obj_type { get { return objectData.generalAttr.obj_type; } private set { } }
    public string obj_parent_id { get { return objectData.generalAttr.obj_parent_id; } private set { } }
    public bool active { get { return objectData.generalAttr.active; } private set { } }
    public string mainType { get { return objectData.resourceData.main_type; } private set { } }
    public string subType { get { return objectData.resourceData.sub_type; } private set { } }

    public void SetUp(Garmetor.Data.ObjectData _objectData)
    {
        objectData = _objectData;
    }

    public void Dispose()
    {
        OnDispose?.Invoke(gameObject);
    }
}
