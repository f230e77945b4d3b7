/*
 * Adds an ObjTag filled from the object data and marks it missing when there is no resource id or
 * the subtype is an asset bundle in any letter case. It then names the object "Missing" or its
 * decoded object name.
 */
using Garmetor.Data;

using UnityEngine;

using System.Threading.Tasks;
using System;

public class GeneralAttribute : IObjAttribute
{
    public async Task ModifyAttr(GameObject gameObject, ObjectData objectData)
    {
        var objTag = gameObject.AddComponent<ObjTag>();
        objTag.SetUp(objectData);
        objTag.isMissing = string.IsNullOrEmpty(objectData.resourceData.res_id) || objectData.resourceData.sub_type.ToLower() == "assetbundle";
        gameObject.name = objTag.isMissing ? "Missing" : objectData.generalAttr.obj_name.UnicodeToString();
        await Task.Yield();
    }
}
