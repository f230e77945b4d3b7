/*
 * Drives a legacy Animation component through a list of AnimationData entries. Each entry names a
 * clip state plus a start and end time, and Update keeps playback looping inside that window.
 * Setup must run after the entries are added: it finds the Animation in the children, snapshots
 * the skeleton's local pose into dicTrans and plays the first active entry. Switching methods
 * point current at another entry and run the SwitchAnimation coroutine, which returns bones toward
 * the snapshot in one of three SwitchMode ways before playing the new clip from its start time.
 * Play and Reset add one-shot behaviour through the OnReachLoopPoint callback, which Update raises
 * at each end-time wrap.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Behaviour;
using Newtonsoft.Json.Linq;


public class AnimationManager : MonoBehaviour, IAnime
{
    /// <summary>
    /// Entries in insertion order; the int SwitchCurrent overload indexes into this list, and Setup
    /// plays the first one whose isActive flag is set.
    /// </summary>
    public List<AnimationData> animationList = new List<AnimationData>();
    #region Animation
    private Animation targetAnimation;
    /// <summary>
    /// The selected entry, whose startTime and endTime bound playback in Update. During a switch it
    /// can already point at the new entry before currentAnimationName catches up.
    /// </summary>
    public AnimationData current;
    public System.Action OnUpdateAnimation = null;
    /// <summary>
    /// Raised from Update each time playback wraps from endTime back to startTime; Play replaces
    /// any handler here with its one-shot handler.
    /// </summary>
    public System.Action OnReachLoopPoint = null;
    /// <summary>
    /// Rebuilt by SaveJSON with one JSON object per entry in animationList, in the same order.
    /// </summary>
    public List<JObject> materialsJSON;

    /// <summary>
    /// Name of the clip state actually being driven; Update, OnEnable and OnDisable index the
    /// Animation by it. SwitchAnimation copies it from current only after its bone handling has
    /// finished.
    /// </summary>
    private string currentAnimationName = "";
    #endregion

    /// <summary>
    /// Each bone Transform mapped to the local pose recorded by RecordBone; RecoverBone,
    /// RecoverBoneSmooth and SwitchAnimation read it to put bones back.
    /// </summary>
    private Dictionary<Transform, BoneTransData> dicTrans = new Dictionary<Transform, BoneTransData>();

    /// <summary>
    /// 新增動畫資訊
    /// </summary>
    public void AddData(string id, bool defaultAnimation, string clipName, string animationName, int group, bool isActive, bool isPlaying, float startTime, float endTime, float overrideFrameRate, AnimationData.AnimationWrapMode wrapMode, string next, bool like)
    {
        AnimationData animation = new AnimationData(id, defaultAnimation, clipName, animationName, group, isActive, isPlaying, startTime, endTime, overrideFrameRate, wrapMode, next, like);
        animationList.Add(animation);
    }

    /// <summary>
    /// 新增編輯過的動畫data
    /// </summary>
    /// <param name="clipName"></param>
    /// <param name="animationName"></param>
    /// <param name="startTime"></param>
    /// <param name="endTime"></param>
    /// <param name="overrideFrameRate"></param>
    /// <returns></returns>
    public string AddData(string clipName, string animationName, float startTime, float endTime, float overrideFrameRate)
    {
        // Format "N" gives 32 hex digits without hyphens; callers keep the returned id to select
        // this entry later with SwitchCurrent, RestartAnimation or Play.
        string id = System.Guid.NewGuid().ToString("N");
        bool isActive = false;
        // Only the first entry added is made active, so Setup has one to play by default.
        if (animationList.Count == 0)
        {
            isActive = true;
        }

        // Edited entries are not defaults, use group 0, start out playing and looping, and take
        // "-1" as their next value.
        AnimationData animation = new AnimationData(id, false, clipName, animationName, 0, isActive, true, startTime, endTime, overrideFrameRate, AnimationData.AnimationWrapMode.Loop, "-1", false);

        animationList.Add(animation);
        return id;
    }

    /// <summary>
    /// Needs at least one entry and an Animation somewhere in the children; without either, the
    /// component removes itself immediately.
    /// </summary>
    public void Setup()
    {
        if (animationList.Count > 0)
        {
            targetAnimation = GetComponentInChildren<Animation>();

            if (targetAnimation == null)
            {
                Debug.Log("找不到動畫");
                DestroyImmediate(this);
                return;
            }


            // The bone snapshot is taken before any entry starts playing, so it holds the pose the
            // model had when Setup ran, which the switch modes later return to.
            RecordBone();

            foreach (var anim in animationList)
            {
                if (anim.isActive)
                {
                    // The Animation's default clip state is rewound and weighted to zero before
                    // stopping, so it does not mix with the entry about to play.
                    targetAnimation[targetAnimation.clip.name].time = 0f;
                    targetAnimation[targetAnimation.clip.name].weight = 0f;
                    targetAnimation.Stop();
                    current = anim;
                    currentAnimationName = current.animationName;
                    // Full weight and the entry's start time make the first Update check begin
                    // inside the startTime to endTime window.
                    targetAnimation[currentAnimationName].weight = 1f;
                    targetAnimation[currentAnimationName].time = current.startTime;
                    targetAnimation.Play(currentAnimationName);
                    // Only the first active entry is played; any later entries flagged active are
                    // ignored here.
                    break;
                }
            }
        }
        else
        {
            DestroyImmediate(this);
        }
    }

    /// <summary>
    /// 切換動畫模式
    /// </summary>
    /// <param name="index"></param>
    /// <param name="mode"></param>
    public void SwitchCurrent(int index, SwitchMode mode)
    {
        // The outgoing entry is flagged inactive before current changes, and the new one is
        // flagged after the switch starts, so the flags follow current even when no coroutine
        // runs.
        current.SetActive(false);
        current = animationList[index];
        // Choosing an entry that uses the clip already playing changes only current, so its new
        // start and end times take effect through Update without a restart. On an inactive object
        // no coroutine starts and the driven clip name stays as it was.
        if (current.animationName != currentAnimationName && gameObject.activeInHierarchy)
        {
            StartCoroutine(SwitchAnimation(mode));
        }
        current.SetActive(true);
    }

    public void StopCurrent()
    {
        // Coroutines can only be started on an active GameObject, so when inactive the stop is
        // done directly.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(StopAnimation());
        }
        else
        {
            targetAnimation.Stop();
        }
    }

    public void PlayCurrent()
    {
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(PlayAnimation());
        }
        else
        {
            targetAnimation.Play(currentAnimationName);
        }
    }

    /// <summary>
    /// Unlike the index overload, this switches even when the clip name matches, so the entry
    /// restarts from its startTime. An id that matches nothing leaves current unchanged; with
    /// duplicate ids each match starts a switch and the last one stays in current.
    /// </summary>
    public void SwitchCurrent(string id, SwitchMode mode)
    {
        current.SetActive(false);
        foreach (var anim in animationList)
        {
            if (anim.uid == id)
            {
                current = anim;
                if (gameObject.activeInHierarchy)
                {
                    StartCoroutine(SwitchAnimation(mode));
                }
            }
        }

        current.SetActive(true);
    }
    public void UpdateAnimation()
    {
        OnUpdateAnimation?.Invoke();
    }

    /// <summary>
    /// Works like the string SwitchCurrent but leaves the isActive flags alone and skips the switch
    /// when the matched entry uses the clip already playing.
    /// </summary>
    public void RestartAnimation(string uid, SwitchMode mode)
    {
        foreach (var anim in animationList)
        {
            if (anim.uid == uid)
            {
                current = anim;
                if (current.animationName != currentAnimationName && gameObject.activeInHierarchy)
                {
                    StartCoroutine(SwitchAnimation(mode));
                }
            }
        }
    }

    private void OnEnable()
    {
        // Re-enabling resumes the driven clip; before Setup has found an Animation nothing
        // happens.
        if (targetAnimation != null)
        {
            targetAnimation.Play(currentAnimationName);
        }
    }

    private void OnDisable()
    {
        if (targetAnimation != null)
        {
            // Disabling rewinds to time 0, not to startTime; on the next Update the lower-bound
            // branch moves playback back into the window.
            targetAnimation[currentAnimationName].time = 0f;
        }
    }

    private void Update()
    {
        if (targetAnimation != null && current != null)
        {
            // The check looks one frame ahead. With startTime 1, endTime 3 and a 0.02 s frame, a
            // time of 2.99 gives 3.01, which reaches 3, so time is set to 0.98, this frame's
            // advance carries it to about 1, and OnReachLoopPoint fires.
            if (targetAnimation[currentAnimationName].time + Time.deltaTime >= current.endTime)
            {
                targetAnimation[currentAnimationName].time = current.startTime - Time.deltaTime;
                OnReachLoopPoint?.Invoke();
            }
            else if (targetAnimation[currentAnimationName].time + Time.deltaTime <= current.startTime)
            {
                // A time at or before startTime, such as 0 after OnDisable, is moved to startTime
                // minus one frame in the same way, so playback below the window jumps to its
                // start.
                targetAnimation[currentAnimationName].time = current.startTime - Time.deltaTime;
            }
        }
    }

    /// <summary>
    /// Stops the old clip first, then handles bones by mode. Yield eases them toward the snapshot
    /// for half a second while nothing plays. Muti runs that easing in a separate coroutine and
    /// plays the new clip at once, so both act together. Immediate snaps the bones back.
    /// </summary>
    private IEnumerator SwitchAnimation(SwitchMode mode)
    {
        targetAnimation.Stop();

        if (mode == SwitchMode.Yield)
        {
            float time = 0f;
            while (time < 0.5f)
            {
                foreach (var trans in dicTrans)
                {
                    // Lerp with factor deltaTime times 10 closes that share of the remaining gap
                    // each frame: at 60 fps about a sixth per frame. The bones end close to, not
                    // exactly at, the snapshot.
                    trans.Key.localPosition = Vector3.Lerp(trans.Key.localPosition, trans.Value.pos, Time.deltaTime * 10);
                    trans.Key.localRotation = Quaternion.Lerp(trans.Key.localRotation, trans.Value.rot, Time.deltaTime * 10);
                    trans.Key.localScale = Vector3.Lerp(trans.Key.localScale, trans.Value.sacle, Time.deltaTime * 10);
                }
                time += Time.deltaTime;
                yield return null;
            }
        }
        else if(mode == SwitchMode.Muti && this.gameObject.activeInHierarchy)
        {
            StartCoroutine(RecoverBoneSmooth());
        }

        if(mode == SwitchMode.Immediate)
        {
            RecoverBone();
        }

        currentAnimationName = current.animationName;
        targetAnimation.Play(currentAnimationName);
        // Time is set after Play so the new clip starts at the entry's startTime rather than at 0.
        targetAnimation[currentAnimationName].time = current.startTime;

        yield return null;
    }

    private IEnumerator RecoverBoneSmooth()
    {
        float time = 0f;
        while (time < 0.5f)
        {
            foreach (var trans in dicTrans)
            {
                trans.Key.localPosition = Vector3.Lerp(trans.Key.localPosition, trans.Value.pos, Time.deltaTime * 10);
                trans.Key.localRotation = Quaternion.Lerp(trans.Key.localRotation, trans.Value.rot, Time.deltaTime * 10);
                trans.Key.localScale = Vector3.Lerp(trans.Key.localScale, trans.Value.sacle, Time.deltaTime * 10);
            }
            time += Time.deltaTime;
            yield return null;
        }
    }

    private IEnumerator StopAnimation()
    {
        targetAnimation.Stop();
        yield return null;
    }

    private IEnumerator PlayAnimation()
    {
        // Waits one frame, so the Play happens on the next frame instead of during the caller's
        // frame.
        yield return null;
        targetAnimation.Play(currentAnimationName);
        yield return null;
    }

    /// <summary>
    /// Restarts the driven clip at current's startTime without touching bones or flags; does
    /// nothing before an entry is selected.
    /// </summary>
    public void RestartAnimation()
    {
        if (current != null)
        {
            targetAnimation.Play(currentAnimationName);
            targetAnimation[currentAnimationName].time = current.startTime;
        }
    }

    public bool isPlaying()
    {
        return targetAnimation.isPlaying;
    }

    public float GetCurrentTime()
    {
        // Reads the state of current's clip, which during a Yield switch can differ from the clip
        // still named in currentAnimationName.
        return targetAnimation[current.animationName].time;
    }

    public void SetCurrentTime(float time)
    {
        targetAnimation[current.animationName].time = time;
    }

    /// <summary>
    /// 紀錄骨架
    /// </summary>
    public void RecordBone()
    {
        // Every skinned mesh under this object contributes its root bone and all transforms below
        // it, the root included. Transforms already recorded are skipped, so repeated calls keep
        // the first pose seen for each bone.
        foreach (var mesh in transform.GetComponentsInChildren<SkinnedMeshRenderer>())
        {
            var rootBone = mesh.rootBone;
            if (rootBone != null)
            {
                var transData = rootBone.GetComponentsInChildren<Transform>();
                foreach(var data in transData)
                {
                    if(!dicTrans.ContainsKey(data))
                    {
                        // The pose values are copied into a new object, so later movement of the
                        // bone does not change the snapshot.
                        BoneTransData boneTransData = new BoneTransData()
                        {
                            pos = new Vector3(data.localPosition.x, data.localPosition.y, data.localPosition.z),
                            rot = new Quaternion(data.localRotation.x, data.localRotation.y, data.localRotation.z, data.localRotation.w),
                            sacle = new Vector3(data.localScale.x, data.localScale.y, data.localScale.z)
                        };

                        dicTrans.Add(data, boneTransData);
                    }
                }
            }
        }
    }


    /// <summary>
    /// 還原骨架
    /// </summary>
    public void RecoverBone()
    {
        // Snaps each recorded bone back to its snapshot in one step; bones never recorded are left
        // as they are.
        foreach (var trans in dicTrans)
        {
            trans.Key.localPosition = trans.Value.pos;
            trans.Key.localRotation = trans.Value.rot;
            trans.Key.localScale = trans.Value.sacle;
        }
    }



    public void SaveJSON()
    {
        materialsJSON = new List<JObject>();
        foreach (var anim in animationList)
            materialsJSON.Add(anim.ToJson());
    }

    /// <summary>
    /// Local position, rotation and scale of one bone as recorded by RecordBone.
    /// </summary>
    public class BoneTransData
    {
        public Vector3 pos;
        public Quaternion rot;
        public Vector3 sacle;
    }

    /// <summary>
    /// Chooses how SwitchAnimation treats bones before the new clip plays.
    /// </summary>
    public enum SwitchMode
    {
        Immediate,
        Yield,
        Muti

    }


    /// <summary>
    /// 還原骨骼bind pose 修正鬆綁
    /// </summary>
    public void RestoreBindPose()
    {
        // 獲取角色所有SkinnedMeshRenderer
        var meshs = transform.parent.GetComponentsInChildren<SkinnedMeshRenderer>();
        // 創建骨骼字典記錄正確的bind pose
        Dictionary<Transform, Matrix4x4> correctBindPose = new Dictionary<Transform, Matrix4x4>();

        // 從所有SkinnedMeshRenderer收集正確的骨骼bind pose
        foreach (var mesh in meshs)
        {
            // bindposes is indexed in step with bones. A bone shared by several meshes takes its
            // bind pose from the first mesh that lists it.
            for (int i = 0; i < mesh.bones.Length; i++)
            {
                if (!correctBindPose.ContainsKey(mesh.bones[i]))
                {
                    correctBindPose.Add(mesh.bones[i], mesh.sharedMesh.bindposes[i]);
                }
            }
        }

        // 重置骨骼位置和旋轉到其bind pose
        foreach (var boneEntry in correctBindPose)
        {
            Transform bone = boneEntry.Key;
            Matrix4x4 bindPose = boneEntry.Value;

            // 將bind pose反向應用到骨骼上，以得到骨骼的正確位置和旋轉
            Matrix4x4 boneMatrix = bindPose.inverse;
            // 如果骨骼有父骨骼，則需要考慮父骨骼的變換
            if (correctBindPose.ContainsKey(bone.parent))
            {
                // A bind pose is the inverse of the bone's mesh-space matrix at bind time, so the
                // inverse of this product equals the parent's bind pose times this bone's
                // mesh-space matrix, which is the bone's matrix relative to its parent. Each local
                // pose comes only from bind poses, so the loop order does not matter.
                boneMatrix = (bindPose * correctBindPose[bone.parent].inverse).inverse;
            }

            // 設置骨骼的位置和旋轉
            bone.localPosition = boneMatrix.MultiplyPoint(Vector3.zero);
            // Column 2 of the matrix gives the forward axis and column 1 the up axis, and the
            // lengths of columns 0 to 2 give the scale on each axis.
            bone.localRotation = Quaternion.LookRotation(boneMatrix.GetColumn(2), boneMatrix.GetColumn(1));
            bone.localScale = new Vector3(
                boneMatrix.GetColumn(0).magnitude,
                boneMatrix.GetColumn(1).magnitude,
                boneMatrix.GetColumn(2).magnitude
            );
        }
    }



    #region Behavior
    /// <summary>
    /// The entry to return to after a one-shot; empty until Play first runs, which Reset checks.
    /// </summary>
    private string defaultUID;
    /// <summary>
    /// True while a non-looping Play has not yet reached its end time.
    /// </summary>
    private bool oneShotPending = false;
    public void Play(string uid, bool loop, bool reset)
    {
        // Stores the entry that was playing before, so Reset and the one-shot callback can go back
        // to it; while a one-shot is still pending, the earlier stored entry is kept.
        if (!oneShotPending)
        {
            defaultUID = current.uid;
        }
        oneShotPending = !loop;
        // Clearing the callback first drops any handler left by an earlier one-shot, so a looping
        // Play leaves no end-time handler at all.
        OnReachLoopPoint = null;

        if (loop == false)
        {
            OnReachLoopPoint += () =>
            {
                oneShotPending = false;
                // With reset, the stored entry resumes when the one-shot wraps; otherwise the
                // animation stops at that point.
                if (reset == true)
                {
                    SwitchCurrent(defaultUID, SwitchMode.Immediate);
                }
                else
                {
                    StopCurrent();
                }
            };
        }

        SwitchCurrent(uid, SwitchMode.Immediate);
    }

    public void Reset()
    {
        // Returns to the stored entry and cancels any pending one-shot; before any Play, nothing
        // happens.
        if (!string.IsNullOrEmpty(defaultUID))
        {
            OnReachLoopPoint = null;
            oneShotPending = false;
            SwitchCurrent(defaultUID, SwitchMode.Immediate);
        }
    }
    #endregion
}
