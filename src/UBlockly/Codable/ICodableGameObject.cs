/*
 * Contract for a scriptable scene object. Getters take a Space, while setters write local values.
 * The Do… members return coroutines that act over seconds. Hierarchy members attach, detach and
 * count codable descendants, and the trigger members let clicks and trigger contacts release a
 * waiting script.
 */
using System.Collections;
using UBlockly;
using UnityEngine;
using UBlockly.Codable;
using Behaviour;
using Garmetor.Module;
using Garmetor.Data;

namespace UBlockly.Codable
{
    /// <summary>
    /// 可编程化的对象接口
    /// </summary>
    public interface ICodableGameObject : ICodable
    {
        #region Transform

        Vector3 GetPosition(Space space);
        Vector3 GetRotation(Space space);
        Vector3 GetScale(Space space);

        void SetPosition(Vector3 targetPos);
        void SetRotation(Vector3 targetRot);
        void SetScale(Vector3 targetScale);
        void SetVisibility(bool isVisible);
        
        /// <summary>
        /// These do nothing until a coroutine runner steps them.
        /// </summary>
        IEnumerator DoMoveInSecond(Direction dir, float distance, float seconds);
        IEnumerator DoMoveToTargetInSecond(Vector3 targetPos, float seconds);
        
        IEnumerator DoRotateInSecond(ClockDirection dir, float degree, float seconds);
        IEnumerator DoRotateWithRadiusInSecond(ClockDirection dir,float degree, float radius, float seconds);
        IEnumerator DoRotateWithRadiusInSecondForever(ClockDirection dir, float radius, float seconds);
        

        IEnumerator DoRotateWithAxisInSecond(ClockDirection dir, float degree, Vector3 axis, float seconds);
        IEnumerator DoRotateFromOriginWithAxisInSecond(ClockDirection dir, Vector3 originPoint, Space originSpace, Vector3 axis, Space axisSpace, float degree, float seconds);

        IEnumerator DoScaleInSecond(float scale, float seconds);
        
        void DoLookAt(Vector3 target);
        
        #endregion
        
        #region Hierachy
        
        void AttachTo(ICodableGameObject parent);
        
        void DetachFromParent();
        
        int GetChildrenCount();
        
        ICodableGameObject GetChildGameObjectByIndex(int index);
        
        #endregion
        
        #region Trigger
        
        /// <summary>
        /// AddClickEnqueueCount decides how many OnClick waits a single TriggerClick can release.
        /// </summary>
        void AddClickEnqueueCount();

        void TriggerClick(ICodable target);
        
        IEnumerator OnClick();
        
        void TriggerTriggerEnter(ICodable target);
        
        /// <summary>
        /// The contacted object's UUID is delivered through VO.
        /// </summary>
        IEnumerator OnCollideEnter(UniRx.BehaviorSubject<string> VO);
        
        #endregion
    }
}
