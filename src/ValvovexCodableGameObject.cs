/*
 * Blockly adaptor for moving, rotating and scaling a scene object. In World space the getters
 * report values relative to the root scene transform from BlocklyUtil, not Unity's world. The
 * setters and coroutines change the transform and then invoke FireUpdate so listeners can follow
 * each change. Every timed coroutine advances a fraction t by deltaTime/seconds each frame until
 * it passes 1. A BlocklyExt keeps DisplayName and originVisibily in step with the object's name
 * and active flag.
 */
using System;
using UBlockly;
using UBlockly.Codable;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// GameObject的事件
/// 移動、位置、旋轉、縮放
/// 點選、觸發(進出)
/// 移入、移除
/// 隱藏、顯現
/// </summary>
/// 
public class ValvovexCodableGameObject : CodableGameObject
{
    /// <summary>
    /// Invoked after every transform change in this class, including each coroutine frame and
    /// Reset. It may be null.
    /// </summary>
    public Action FireUpdate;
    private BlocklyExt ext;

    public override void SetUp(GameObject gameObject, string blocklyID)
    {
        ext = new BlocklyExt();
        ext.Setup(gameObject);
        ext.OnNameChanged += (newName) =>
        {
            DisplayName = newName;
        };
        // Keeps the inherited originVisibily field equal to the object's latest active flag.
        ext.OnActiveChanged += (newActived) =>
        {
            originVisibily = newActived;
        };

        base.SetUp(gameObject, blocklyID);
    }

    #region 參數

    public override Vector3 GetPosition(Space space)
    {
        if (space == Space.World)
        {
            // Gives the position in the root scene's local space. Example: root at (10,0,0) with
            // no rotation or scale and the object at world (12,0,0) gives (2,0,0).
            return BlocklyUtil.GetRootScene().InverseTransformPoint(GameObject.transform.position);
        }
        else
        {
            return GameObject.transform.localPosition;
        }
    }

    public override Vector3 GetRotation(Space space)
    {
        if (space == Space.World)
        {
            return (Quaternion.Inverse(BlocklyUtil.GetRootScene().rotation) * GameObject.transform.rotation).eulerAngles;
        }
        else
        {
            return GameObject.transform.localRotation.eulerAngles;
        }
    }

    public override Vector3 GetScale(Space space)
    {
        if (space == Space.World)
        {
            var scene = BlocklyUtil.GetRootScene().lossyScale;
            var world = GameObject.transform.lossyScale;
            // Divides lossy scales per axis. Example: root scale 2 and object lossy scale 4 on x
            // gives 2 on x.
            return new Vector3(world.x / scene.x, world.y / scene.y, world.z / scene.z);
        }
        else
        {
            return GameObject.transform.localScale;
        }
    }

    #endregion

    #region 動作

    public override void SetPosition(Vector3 targetPos)
    {
        base.SetPosition(targetPos);
        FireUpdate?.Invoke();
    }

    public override void SetRotation(Vector3 targetRot)
    {
        base.SetRotation(targetRot);
        FireUpdate?.Invoke();
    }

    public override void SetScale(Vector3 targetScale)
    {
        base.SetScale(targetScale);
        FireUpdate?.Invoke();
    }

    public override System.Collections.IEnumerator DoMoveToTargetInSecond(Vector3 targetPos, float seconds)
    {
        // Vector3.Lerp clamps t, so the last frame lands exactly on targetPos even when t
        // overshoots 1. Example: seconds 2 at 60 fps adds about 0.0083 per frame, about 120
        // frames. FireUpdate here fires after the yield, one frame after the move.
        float t = 0f;
        var currentPos = GetPosition(Space.Self);
        while (t < 1)
        {
            t += Time.deltaTime / seconds;
            GameObject.transform.localPosition = Vector3.Lerp(currentPos, targetPos, t);
            yield return null;
            FireUpdate?.Invoke();
        }
    }

    // 轉幾圈
    public override System.Collections.IEnumerator DoRotateInSecond(ClockDirection dir, float degree, float seconds)
    {
        // Clockwise is a positive turn about local Y. The Euler angles are lerped, not the
        // rotation itself, so degree 720 gives two full turns.
        float d = dir == ClockDirection.Clockwise ? degree : -1 * degree;
        var currentRot = GetRotation(Space.Self);
        Vector3 targetRot = currentRot + new Vector3(0, d, 0);

        float t = 0f;
        while (t < 1)
        {
            t += Time.deltaTime / seconds;
            GameObject.transform.localRotation = Quaternion.Euler(Vector3.Lerp(currentRot, targetRot, t));
            yield return null;
            FireUpdate?.Invoke();
        }
    }

    public override System.Collections.IEnumerator DoScaleInSecond(float scale, float seconds)
    {
        var currentScale = GetScale(Space.Self);
        Vector3 targetScale = currentScale * scale;

        float t = 0f;
        while (t < 1)
        {
            t += Time.deltaTime / seconds;
            GameObject.transform.localScale = Vector3.Lerp(currentScale, targetScale, t);
            FireUpdate?.Invoke();
            yield return null;
        }
    }

    #region Self
    public override System.Collections.IEnumerator DoRotateWithRadiusInSecond(ClockDirection dir, float degree, float radius,
        float seconds)
    {
        // The pivot is radius units ahead along the object's forward, stored in parent space so it
        // stays fixed relative to the parent. The object must have a parent. RotateAround is
        // relative, so each frame applies only the new angle minus lastAngle. Example: degree 90
        // with t at 0.25 and then 0.5 applies 22.5 each frame, and the clamped Lerp makes the
        // total exactly 90.
        var localCenter = GetPosition(Space.Self) +
           GameObject.transform.parent.InverseTransformVector(GameObject.transform.forward * radius);
        var axis = dir == ClockDirection.Clockwise ? GameObject.transform.up : GameObject.transform.up * -1;
        float t = 0f;
        float lastAngle = 0f;
        while (t < 1)
        {
            t += Time.deltaTime / seconds;
            var angle = Mathf.Lerp(0, degree, t);
            var rot = angle - lastAngle;
            GameObject.transform.RotateAround(GameObject.transform.parent.TransformPoint(localCenter),
                axis, rot);
            lastAngle = angle;
            FireUpdate?.Invoke();
            yield return null;
        }
    }

    // 設半徑；持續旋轉
    public override System.Collections.IEnumerator DoRotateWithRadiusInSecondForever(ClockDirection dir, float radius, float seconds)
    {
        var localCenter = GetPosition(Space.Self) +
           GameObject.transform.parent.InverseTransformVector(GameObject.transform.forward * radius);
        var axis = dir == ClockDirection.Clockwise ? GameObject.transform.up : GameObject.transform.up * -1;
        float t = 0f;
        float lastAngle = 0f;
        // One full 360 turn takes each `seconds`. When t passes 1 the clamped angle has already
        // completed the turn, so t and lastAngle restart from 0 and the overshoot is dropped. The
        // loop never ends on its own and the caller has to stop the coroutine.
        float degree = 360;
        while (true)
        {
            t += Time.deltaTime / seconds;
            var angle = Mathf.Lerp(0, degree, t);
            var rot = angle - lastAngle;
            GameObject.transform.RotateAround(GameObject.transform.parent.TransformPoint(localCenter),
                axis, rot);
            lastAngle = angle;
            if (t > 1)
            {
                t = 0f;
                lastAngle = 0f;
            }

            FireUpdate?.Invoke();
            yield return null;
        }
    }

    public override System.Collections.IEnumerator DoRotateWithAxisInSecond(ClockDirection dir, float degree, Vector3 axis,
        float seconds)
    {
        // Counterclockwise is applied by negating degree, and Rotate works about the given axis in
        // the object's local space.
        degree = dir == ClockDirection.Clockwise ? degree * 1 : degree * -1;
        float t = 0f;
        float lastAngle = 0f;
        while (t < 1)
        {
            t += Time.deltaTime / seconds;
            var angle = Mathf.Lerp(0, degree, t);
            var rot = angle - lastAngle;

            GameObject.transform.Rotate(axis, rot, Space.Self);

            lastAngle = angle;
            FireUpdate?.Invoke();

            yield return null;
        }
    }
    #endregion

    #region World
    public override System.Collections.IEnumerator DoRotateFromOriginWithAxisInSecond(ClockDirection dir, Vector3 originPoint, Space originSpace,
        Vector3 axis, Space axisSpace, float degree, float seconds)
    {
        // A World origin is converted from root-scene space to Unity world space. A Self origin is
        // treated as a point local to this object.
        originPoint = originSpace == Space.World ?
            BlocklyUtil.ToUnityWorldSpace(originPoint) :
            GameObject.transform.TransformPoint(originPoint);
        // A World axis is turned by the root rotation. A Self axis is turned by the local rotation
        // and then mapped through the parent, which must exist. Counterclockwise is applied by
        // flipping the axis instead of the angle.
        axis = axisSpace == Space.World ?
            BlocklyUtil.GetRootScene().rotation * axis :
            GameObject.transform.parent.TransformDirection(GameObject.transform.localRotation * axis);
        axis = dir == ClockDirection.Clockwise ? axis : axis * -1;

        float t = 0f;
        float lastAngle = 0f;
        while (t < 1)
        {
            t += Time.deltaTime / seconds;
            var angle = Mathf.Lerp(0, degree, t);
            var rot = angle - lastAngle;

            GameObject.transform.RotateAround(originPoint, axis, rot);

            lastAngle = angle;
            FireUpdate?.Invoke();

            yield return null;
        }
    }

    #endregion

    public override void DoLookAt(Vector3 target)
    {
        // The target is given in root-scene space and is converted before the base look-at runs.
        var targetPointInWorld = BlocklyUtil.ToUnityWorldSpace(target);
        base.DoLookAt(targetPointInWorld);
        FireUpdate?.Invoke();
    }

    /// <summary>
    /// 會記錄父GO為何，離開時返回
    /// </summary>
    /// <param name="parent"></param>
    public override void AttachTo(ICodableGameObject parent)
    {
        base.AttachTo(parent);
        FireUpdate?.Invoke();
    }

    public override void DetachFromParent()
    {
        base.DetachFromParent();
        FireUpdate?.Invoke();
    }

    #endregion

    public override void Reset()
    {
        base.Reset();
        // Fires after the base restores state, so listeners see the reset transform.
        FireUpdate?.Invoke();
    }

    public override void Dispose()
    {
        base.Dispose();
        ext?.Dispose();
    }
}
