/*
 * Attaches a created object to a root transform and makes it the current engine selection;
 * SetupEnviroment and DisposeTouch have empty bodies, so only OnAddObj has an effect.
 */
using System.Collections.Generic;
using UnityEngine;
using Engine;
using Garmetor.Data;
using System;

public class IOTExt
{
    public void Setup(IOT iot)
    {
        SetupEnviroment(iot);
    }

    public void OnAddObj(Transform root, GameObject obj, ObjectData data, Action<GameObject> callback)
    {
        AddEngineTag(root, obj, data, callback);
    }

    public void DisposeTouch()
    {

    }

    void SetupEnviroment(IOT iot)
    {

    }

    void AddEngineTag(Transform root, GameObject obj, ObjectData data, Action<GameObject> callback)
    {
        EngineObject.AddEngineTag(obj, data, ObjectType.Type3D);

        obj.transform.SetParent(root);
        obj.transform.localPosition = Vector3.zero;
        // Requires a DynamicMesh on obj or one of its children, otherwise this line throws.
        obj.GetComponentInChildren<DynamicMesh>().originObj = root.gameObject;
        List<GameObject> objArray = new List<GameObject>();
        objArray.Add(obj);

        EngineSelection.Objects = objArray;

        // Runs after the selection is set, lifting the object half a unit above the root's origin.
        obj.transform.localPosition += Vector3.up * 0.5f;
        obj.transform.localScale = Vector3.one;
        if (callback != null)
        {
            callback(obj);
        }
    }
}
