/*
 * Wraps a scene object so block scripts can read and change its transform, visibility and
 * parenting, and can wait for clicks or trigger contacts. SetUp must run first, because it stores
 * the GameObject that every other member works through. Init then captures the local pose and
 * active state that Reset restores. The Do… coroutines advance once per frame by Time.deltaTime /
 * seconds, and the rotating ones apply only each frame's change in angle so that the parts add up
 * to the requested degree. Two queues carry clicks and contacts between the Trigger… methods and
 * the waits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UBlockly;
using UBlockly.Codable;
using Garmetor.Module;
using UnityEngine;

namespace UBlockly.Codable
{
    [DisallowMultipleComponent]
    public abstract class CodableGameObject : MonoBehaviour, ICodableGameObject
    {
        public string UUID
        {
            get { return uuid; }
        }
        
        /// <summary>
        /// Set by SetUp; it need not be the object this component is attached to.
        /// </summary>
        public GameObject GameObject { get; set; }

        public string DisplayName { get; set; }
    
        /// <summary>
        /// Filled by Init and written back by Reset. originVisibily records activeSelf.
        /// </summary>
        protected Vector3 originPos;
        protected Vector3 originRot;
        protected Vector3 originScale;
        protected bool originVisibily;
        
        [SerializeField] protected string uuid;
        
        public virtual void SetUp(GameObject mGameObject,string blocklyID)
        {
            uuid = blocklyID;
            GameObject = mGameObject;
            DisplayName = mGameObject.name;
        }
    
        public virtual void Init()
        {
            originPos = GameObject.transform.localPosition;
            originRot = GameObject.transform.localEulerAngles;
            originScale = GameObject.transform.localScale;
            originVisibily = GameObject.activeSelf;
        }

        /// <summary>
        /// Space.Self gives coordinates relative to the parent, and any other value gives world
        /// coordinates. The setters below always write local values.
        /// </summary>
        public virtual Vector3 GetPosition(Space space){
            if (space == Space.Self)
                return GameObject.transform.localPosition;
            else
                return GameObject.transform.position;
        }
        
        /// <summary>
        /// Euler angles come back in the range 0 to 360, so a rotation set to -90 reads back as
        /// 270.
        /// </summary>
        public virtual Vector3 GetRotation(Space space){
            if (space == Space.Self)
                return GameObject.transform.localRotation.eulerAngles;
            else
                return GameObject.transform.rotation.eulerAngles;
        }

        public virtual Vector3 GetScale(Space space){
            if (space == Space.Self)
                return GameObject.transform.localScale;
            else
                return GameObject.transform.lossyScale;
        }

        public virtual void SetPosition(Vector3 targetPos){
            GameObject.transform.localPosition = targetPos;
        }

        public virtual void SetRotation(Vector3 targetRot){
            GameObject.transform.localEulerAngles = targetRot;
        }

        public virtual void SetScale(Vector3 targetScale){
            GameObject.transform.localScale = targetScale;
        }

        public void SetVisibility(bool isVisible){
            GameObject.gameObject.SetActive(isVisible);
        }

        /// <summary>
        /// Rotates the offset by the local rotation, so Front means the object's own facing within
        /// its parent. Example: turned 90° about Y, Front with distance 2 gives (2,0,0), which is
        /// added to the local position. A dir outside the cases leaves the offset zero. The target
        /// is fixed when this is called, because the method itself has no yield.
        /// </summary>
        public IEnumerator DoMoveInSecond(Direction dir, float distance, float seconds)
         {
            Vector3 paraDir = Vector3.zero;
            switch (dir) {
                case Direction.Front:
                    paraDir = Vector3.forward * distance;
                    break;
                case Direction.Back:
                    paraDir = Vector3.back * distance;
                    break;
                case Direction.Right:
                    paraDir = Vector3.right * distance;
                    break;
                case Direction.Left:
                    paraDir = Vector3.left * distance;
                    break;
                case Direction.Up:
                    paraDir = Vector3.up * distance;
                    break;
                case Direction.Down:
                    paraDir = Vector3.down * distance;
                    break;
            }
            Vector3 targetPos = GetPosition(Space.Self) + GameObject.transform.localRotation * paraDir;
            return DoMoveToTargetInSecond(targetPos, seconds);
        }
        
        /// <summary>
        /// With seconds = 2 at 60 frames per second, t grows by about 0.0083 a frame, so the move
        /// takes about 120 frames. Vector3.Lerp clamps t at 1, so the last step lands exactly on
        /// targetPos even when t overshoots.
        /// </summary>
        public virtual IEnumerator DoMoveToTargetInSecond(Vector3 targetPos , float seconds)
         {
             float t = 0.0f;
             Vector3 currentPos = GetPosition(Space.Self);

            while (t < 1.0f)
            {
                t += Time.deltaTime / seconds;
                GameObject.transform.localPosition = Vector3.Lerp(currentPos, targetPos, t);
                yield return null;
            }
        }

        /// <summary>
        /// Any dir other than Clockwise makes the angle negative. Interpolating Euler vectors lets
        /// a 360° request turn the object a full circle. Example: from (0,350,0), clockwise 20 runs
        /// to (0,370,0).
        /// </summary>
        public virtual IEnumerator DoRotateInSecond(ClockDirection dir, float degree, float seconds)
        {
            float paraDeg = dir == ClockDirection.Clockwise ? degree : -1f * degree;
            Vector3 currentRot = GetRotation(Space.Self);
            Vector3 targetRot = currentRot + new Vector3(0, paraDeg, 0);
            float t = 0.0f;
            
            while (t < 1.0f)
            {
                t += Time.deltaTime / seconds;
                GameObject.transform.localRotation = Quaternion.Euler(Vector3.Lerp(currentRot, targetRot, t));
                yield return null;
            }
        }

        /// <summary>
        /// Every local axis is multiplied by the same factor: (1,2,1) with scale 0.5 ends at
        /// (0.5,1,0.5).
        /// </summary>
        public virtual IEnumerator DoScaleInSecond(float scale, float seconds)
        {
            Vector3 currentScale = GetScale(Space.Self);

            Vector3 targetScale = currentScale * scale;
            float t = 0.0f;
            
            while (t < 1.0f)
            {
                t += Time.deltaTime / seconds;
                GameObject.transform.localScale = Vector3.Lerp(currentScale, targetScale, t);
                yield return null;
            }
        }

        /// <summary>
        /// The pivot lies radius units ahead along the object's forward and is stored in the
        /// parent's coordinates, so it follows a moving parent. The axis is the object's up at the
        /// start. Lerp clamps at degree, so the per-frame differences add up to exactly degree. A
        /// parent is required.
        /// </summary>
        public virtual IEnumerator DoRotateWithRadiusInSecond(ClockDirection dir, float degree, float radius, float seconds)
        {
            Vector3 localCenter = GetPosition(Space.Self) + GameObject.transform.parent.InverseTransformVector(GameObject.transform.forward * radius);
            Vector3 axis = dir == ClockDirection.Clockwise ? GameObject.transform.up : GameObject.transform.up * -1;
            
            float t = 0;
            float lastAngle = 0;
            while (t < 1.0f)
            {
                t += Time.deltaTime / seconds;
                float angle = Mathf.Lerp(0, degree, t);
                float diff = angle - lastAngle;
                GameObject.transform.RotateAround(GameObject.transform.parent.TransformPoint(localCenter), axis, diff);
                lastAngle = angle;
                yield return null;
            }            
        }

        /// <summary>
        /// Turns 360° every seconds and never ends, so the caller must stop it. When t passes 1,
        /// that frame finishes the circle and t restarts at zero; the overshoot is dropped.
        /// </summary>
        public virtual IEnumerator DoRotateWithRadiusInSecondForever(ClockDirection dir, float radius, float seconds)
        {
            Vector3 localCenter = GetPosition(Space.Self) + GameObject.transform.parent.InverseTransformVector(GameObject.transform.forward * radius);
            Vector3 axis = dir == ClockDirection.Clockwise ? GameObject.transform.up : GameObject.transform.up * -1;
            
            float t = 0;
            float lastAngle = 0;
            float degree = 360f;
            
            while (true)
            {
                t += Time.deltaTime / seconds;
                float angle = Mathf.Lerp(0, degree, t);
                float diff = angle - lastAngle;
                GameObject.transform.RotateAround(GameObject.transform.parent.TransformPoint(localCenter), axis, diff);
                lastAngle = angle;

                if (t > 1f)
                {
                    t = 0f; 
                    lastAngle = 0;
                }

                yield return null;
            }            
        }
        
        /// <summary>
        /// Rotate with Space.Self reads the axis in the object's local coordinates.
        /// Counterclockwise negates the degree.
        /// </summary>
        public virtual IEnumerator DoRotateWithAxisInSecond(ClockDirection dir, float degree, Vector3 axis, float seconds)
        {
            degree = dir == ClockDirection.Clockwise ? degree : degree * -1;
            
            float t = 0;
            float lastAngle = 0;
            while (t < 1.0f)
            {
                t += Time.deltaTime / seconds;
                float angle = Mathf.Lerp(0, degree, t);
                float diff = angle - lastAngle;
                GameObject.transform.Rotate(axis, diff, Space.Self);
                lastAngle = angle;
                yield return null;
            }            
        }

        /// <summary>
        /// The pivot and axis are turned into world values once, so they do not follow a moving
        /// parent. Space.World reads both in the parent's coordinates. Space.Self reads the point
        /// in the object's own coordinates, scale included, and turns the axis by the local
        /// rotation. A parent is required.
        /// </summary>
        public virtual IEnumerator DoRotateFromOriginWithAxisInSecond(ClockDirection dir, Vector3 originPoint, Space originSpace, Vector3 axis, Space axisSpace, float degree, float seconds)
        {
            originPoint = originSpace == Space.World ? GameObject.transform.parent.TransformPoint(originPoint) : GameObject.transform.TransformPoint(originPoint);
            axis = axisSpace == Space.World ? GameObject.transform.parent.rotation * axis : GameObject.transform.parent.TransformDirection(GameObject.transform.localRotation * axis);
            axis = dir == ClockDirection.Clockwise ? axis : axis * -1f;
            
            float t = 0;
            float lastAngle = 0;
            while (t < 1.0f)
            {
                t += Time.deltaTime / seconds;
                float angle = Mathf.Lerp(0, degree, t);
                float diff = angle - lastAngle;
                GameObject.transform.RotateAround(originPoint, axis, diff);
                lastAngle = angle;
                yield return null;
            }
        }

        public virtual void DoLookAt(Vector3 target)
        {
            Quaternion targetRotation = Quaternion.LookRotation(target - GetPosition(Space.World), GameObject.transform.up);
            GameObject.transform.rotation = targetRotation;
        }

        /// <summary>
        /// SetParent keeps the world pose, so the local values change, and Reset later applies the
        /// old local values under the new parent.
        /// </summary>
        public virtual void AttachTo(ICodableGameObject parent)
        {
            GameObject.transform.SetParent(parent.GameObject.transform);
        }
        
        /// <summary>
        /// When the parent sits at the scene root there is no grandparent, and the object stays
        /// where it is.
        /// </summary>
        public virtual void DetachFromParent()
        {
            var grandparent = GameObject.transform.parent.parent;
            if (grandparent != null)
            {
                GameObject.transform.SetParent(grandparent);
            }
        }
        
        /// <summary>
        /// The results start with GameObject's own component when it has one, followed by
        /// descendants at every depth, inactive ones included. The minus one drops that first
        /// entry. Example: two codable children and one codable grandchild give 4 − 1 = 3.
        /// </summary>
        public int GetChildrenCount()
        {
            return GameObject.gameObject.GetComponentsInChildren<ICodableGameObject>(true).Count() - 1;
        }

        /// <summary>
        /// index 0 is the first descendant in that same order. An index outside the range returns
        /// null.
        /// </summary>
        public ICodableGameObject GetChildGameObjectByIndex(int index)
        {
            var childs = GameObject.gameObject.GetComponentsInChildren<ICodableGameObject>(true).ToList();
            childs.RemoveAt(0);
            
            if ((index >= 0) && (index < childs.Count))
            {
                return childs[index];
            }
            return null;
        }

        #region Event
        
        #region Click
        
        private Queue<bool> clickTriggerQueue = new Queue<bool>();
        /// <summary>
        /// How many tokens each matching click adds.
        /// </summary>
        private int clickEnqueueCount = 0;
        
        public void AddClickEnqueueCount()
        {
            clickEnqueueCount++;
        }
        
        /// <summary>
        /// Only a target with this object's UUID counts. Example: after three AddClickEnqueueCount
        /// calls, one click enqueues three tokens and so releases three waiting OnClick coroutines.
        /// With a count of zero nothing is enqueued.
        /// </summary>
        public void TriggerClick(ICodable target)
        {
            if (target.UUID == UUID)
            {
                for(int i=0; i<clickEnqueueCount; i++)
                {
                    this.clickTriggerQueue.Enqueue(true);
                }
                
            }
        }
        
        /// <summary>
        /// Clearing on entry means only clicks made after the wait starts count.
        /// </summary>
        public IEnumerator OnClick()
        {
            clickTriggerQueue.Clear();
            
            while (clickTriggerQueue.Count == 0)
            {
                yield return null;
            }

            clickTriggerQueue.Dequeue();
        }
        
        #endregion
        
        private Queue<string> collideEnterTriggerQueue = new Queue<string>();
        
        #region Collision
        
        public void TriggerTriggerEnter(ICodable target)
        {
            this.collideEnterTriggerQueue.Enqueue(target.UUID);
        }
        
        /// <summary>
        /// Peek leaves the UUID in the queue, and the next call clears the queue on entry.
        /// </summary>
        public IEnumerator OnCollideEnter(UniRx.BehaviorSubject<string> VO)
        {   
            collideEnterTriggerQueue.Clear();
            
            while (collideEnterTriggerQueue.Count == 0)
            {
                yield return null;
            }

            string uuid = "";

            if (collideEnterTriggerQueue.Count != 0)
                uuid = collideEnterTriggerQueue.Peek();
            
            VO.OnNext(uuid);
        }
        #endregion
        
        #endregion
        
        /// <summary>
        /// The queues are cleared while the collider is switched off. The checks only test whether
        /// a collider exists, so an existing collider always ends up enabled. Listeners must call
        /// AddClickEnqueueCount again after this.
        /// </summary>
        public virtual void Reset()
        {
            SetVisibility(originVisibily);
            GameObject.transform.localPosition = originPos;
            GameObject.transform.localEulerAngles = originRot;
            GameObject.transform.localScale = originScale;
            
            var collider = this.GameObject.GetComponent<Collider>();
            if ( collider )
            {
                collider.enabled = false;
            }

            this.clickTriggerQueue.Clear();
            this.collideEnterTriggerQueue.Clear();
            
            if ( collider )
            {
                this.GameObject.GetComponent<Collider>().enabled = true;
            }
            
            clickEnqueueCount = 0;
        }
        
        public virtual void Dispose(){}
    }
}
