/*
 * Exposes an object's AnimationManager clips to Blockly blocks and restores playback on Reset.
 * SetUp binds the manager, or builds one from the object's legacy Animation, and snapshots clip
 * names and (uid, name) pairs. These are rebuilt whenever the manager raises OnUpdateAnimation.
 * Init records the current clip index, the playing flag, the playback time and the bone pose, and
 * Reset puts all of them back. SetAnimationById with isLoop false subscribes once to
 * OnReachLoopPoint so the recorded clip comes back after one pass.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UBlockly.Codable;
using UnityEngine;

public class ValvovexCodableAnimation : CodableAnimation
{
    public override string[] AnimClipNames
    {
        get { return animClipNames; }
    }
    public override Tuple<string, string>[] AnimClips
    {
        get { return animClips; }
    }

    /// <summary>
    /// Both arrays start empty, so the getters return empty arrays rather than null before SetUp
    /// has run.
    /// </summary>
    protected string[] animClipNames = new string[]{};
    protected Tuple<string,string>[] animClips = new Tuple<string, string>[] { };

    AnimationManager animationManager;
    int currentIdx;
    bool isPlaying;
    float playTime;
    BlocklyExt ext;

    public override void SetUp(GameObject gameObject, string blocklyID)
    {
        if (gameObject.GetComponent<AnimationManager>() != null)
        {
            animationManager = gameObject.GetComponent<AnimationManager>();
        }
        else
        {
            animationManager = AttachAnimationManager(gameObject);
        }
        animClipNames = animationManager.animationList.Select(item => item.clipName).ToArray();
        // Item1 of each pair is the clip uid and Item2 is the clip name. This is the form
        // SetAnimationById expects when matching.
        animClips = animationManager.animationList.Select(item => Tuple.Create(item.uid, item.clipName)).ToArray();
        animationManager.OnUpdateAnimation += UpdateAnimationsClip;
        ext = new BlocklyExt();
        ext.Setup(gameObject);
        ext.OnNameChanged += (newName) =>
        {
            DisplayName = newName;
        };

        base.SetUp(gameObject, blocklyID);
    }

    public override void Init()
    {
        currentIdx = animationManager.animationList.LastIndexOf(animationManager.current);
        isPlaying = animationManager.isPlaying();
        playTime = animationManager.GetCurrentTime();
        animationManager.RecordBone();
        base.Init();
    }

    public override string[] GetAnimationClipNames()
    {
        return AnimClipNames;
    }

    public override Tuple<string, string>[] GetAnimationClips()
    {
        return AnimClips;
    }

    /// <summary>
    /// The method does nothing on an inactive object. "none" is matched in any letter case and
    /// stops playback, so "None" also stops. Other names must match exactly, the first matching
    /// clip is switched to by its uid, and an unknown name does nothing.
    /// </summary>
    public override void SetAnimationByName(string animation)
    {
        if (!IsGameObjectActive())
        {
            return;
        }
        if (animation.ToLower() == "none")
        {
            animationManager.StopCurrent();
            return;
        }

        foreach (var item in animationManager.animationList)
        {
            if (animation == item.clipName)
            {
                animationManager.SwitchCurrent(item.uid, AnimationManager.SwitchMode.Immediate);
                return;
            }
        }
    }

    public override void SetAnimationById(string animationId, bool isLoop)
    {
        if (!IsGameObjectActive())
        {
            return;
        }
        // A pending loop-point handler from an earlier call is always removed first, so calling
        // this twice without looping leaves exactly one subscription. Removing a handler that was
        // never subscribed is harmless.
        ClearListener();
        if (animationId.ToLower() == "none")
        {
            animationManager.StopCurrent();
            return;
        }

        foreach (var item in animationManager.animationList)
        {
            if (animationId == item.uid)
            {
                animationManager.SwitchCurrent(animationId, AnimationManager.SwitchMode.Immediate);
                // With isLoop false, the clip plays until its loop point. OnReachLoopPoint then
                // switches back to the clip recorded at Init and unsubscribes.
                if (!isLoop)
                {
                    animationManager.OnReachLoopPoint += OnReachLoopPoint;
                }
                return;
            }
        }
    }

    private void OnReachLoopPoint()
    {
        ResetAnimationClip();
        ClearListener();
    }

    private void ClearListener()
    {
        animationManager.OnReachLoopPoint -= OnReachLoopPoint;
    }

    void ResetAnimationClip()
    {
        // Switches by the index Init recorded, not by uid.
        animationManager.SwitchCurrent(currentIdx, AnimationManager.SwitchMode.Immediate);
    }

    /// <summary>
    /// 如果原本是停止渲染則不做評價
    /// 如果原本是渲染中則黏回原本的clip
    /// </summary>
    public override void Reset()
    {
        if (IsGameObjectActive())
        {
            ResetAnimationClip();

            // If the object was stopped at Init, playback stops. If it was playing but is now
            // stopped, it resumes. If it is still playing, it keeps playing on the restored clip.
            if (!isPlaying)
            {
                animationManager.StopCurrent();
            }
            else if(!animationManager.isPlaying())
            {
                animationManager.PlayCurrent();
            }
        }

        // Time and bone pose are restored even when the object is inactive. The clip switch and
        // the play or stop step above only happen when it is active.
        animationManager.SetCurrentTime(playTime);
        animationManager.RecoverBone();
        ClearListener();

        base.Reset();
    }

    protected bool IsGameObjectActive()
    {
        // activeSelf reads only this object's own flag, so an object under an inactive parent
        // still counts as active here.
        return gameObject.activeSelf;
    }

    public void UpdateAnimationsClip()
    {
        animClipNames = animationManager.animationList.Select(item => item.clipName).ToArray();
        animClips = animationManager.animationList.Select(item => Tuple.Create(item.uid, item.clipName)).ToArray();
    }

    /// <summary>
    /// Builds a manager from the first legacy Animation found on the object or its children. Each
    /// state is switched to Blend and registered with its name passed for both name arguments, a
    /// start of 0, its length and its clip frame rate. Setup runs only after every state has been
    /// added.
    /// </summary>
    AnimationManager AttachAnimationManager(GameObject gameObject)
    {
        var animationManager = gameObject.AddComponent<AnimationManager>();
        UnityEngine.Animation mcode = gameObject.GetComponentInChildren<UnityEngine.Animation>();
        List<AnimationState> animationStates = new List<AnimationState>();
        foreach (AnimationState state in mcode)
        {
            animationStates.Add(state);
            state.blendMode = AnimationBlendMode.Blend;
            animationManager.AddData(state.name, state.name, 0, state.length, state.clip.frameRate);
        }
        animationManager.Setup();
        return animationManager;
    }

    /// <summary>
    /// ClearListener is guarded because animationManager is only set once SetUp has run. The
    /// null-conditional on ext covers the same case.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
        if(animationManager != null)
        {
            ClearListener();
        }
        ext?.Dispose();
    }
}
