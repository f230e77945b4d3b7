/*
 * TransformData holds a rotation and a scale as six floats, all zero by default, so a new value
 * reports scale (0,0,0). TransformManager is one lazily created instance that relays object-id
 * deltas and resolution ratios to whoever has subscribed.
 */
using System;
using UnityEngine;

public struct TransformData
{
    //rotate
    float rotateX;
    float rotateY;
    float rotateZ;
    //scale
    float scaleX;
    float scaleY;
    float scaleZ;

    public Vector3 GetRotation()
    {
        return new Vector3(rotateX, rotateY, rotateZ);
    }

    public void SetRotation(Vector3 v)
    {
        rotateX = v.x;
        rotateY = v.y;
        rotateZ = v.z;
    }

    public Vector3 GetScale()
    {
        return new Vector3(scaleX, scaleY, scaleZ);
    }

    public void SetScale(Vector3 v)
    {
        scaleX = v.x;
        scaleY = v.y;
        scaleZ = v.z;
    }
}

public class TransformManager
{
    TransformManager() { }
    static TransformManager instance;
    public static TransformManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new TransformManager();
            }
            return instance;
        }
    }

    /// <summary>
    /// Carries the sender's obj_id and a delta. Rotation and scale propagation share this one
    /// event.
    /// </summary>
    public Action<string, Vector3> OnRotate;
    public Action<Vector2> OnResolutionUpdate;

    public void ResolutionUpdate(Vector2 resolution)
    {
        // Does nothing when no recorder is subscribed.
        OnResolutionUpdate?.Invoke(resolution);
    }
    
    public void Call(string id, Vector3 v)
    {
        OnRotate?.Invoke(id, v);
    }

    /// <summary>
    /// Drops every subscriber at once, including recorders that never called Dispose.
    /// </summary>
    public void Clear()
    {
        OnRotate = null;
        OnResolutionUpdate = null;
    }
}
