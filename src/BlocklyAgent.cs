/*
 * Holds the game's codable objects in public per-kind lists that outside code fills, and turns
 * block commands keyed by UUID into calls on the matching object. Each action looks up its target
 * by UUID in the list for its kind, clamps negative distances, scales and durations to zero, and
 * forwards the call. A missing target turns a command into a no-op and a query into a default such
 * as zero, white or null. The lifecycle methods walk the lists kind by kind, and Dispose also
 * empties them so they can be filled again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UBlockly;
using UBlockly.Codable;
using UniRx;
using UnityEngine;

/// <summary>
/// Blockly 真正实作的地方
/// </summary>
public class BlocklyAgent
{
    /// <summary>
    /// Created lazily by Instance and never replaced, so Dispose empties the lists but keeps this
    /// object.
    /// </summary>
    private static BlocklyAgent mInstance;

    // Game Instances
    public List<ICodable> Codables = new List<ICodable>();
    /// <summary>
    /// Serves every transform, visibility, hierarchy, distance, click and collision call; Models,
    /// Texts, Animations, Lights, Sounds and Videos serve only their own kind's calls.
    /// </summary>
    public List<ICodableGameObject> General = new List<ICodableGameObject>();
    public List<ICodableModel> Models = new List<ICodableModel>();
    public List<ICodableAnimation> Animations = new List<ICodableAnimation>();
    public List<ICodableTextItem> Texts = new List<ICodableTextItem>();
    public List<ICodableSound> Sounds = new List<ICodableSound>();
    public List<ICodableLight> Lights = new List<ICodableLight>();
    public List<ICodableVideo> Videos = new List<ICodableVideo>();

    /// <summary>
    /// Builds the single agent on first read and runs SetUp before returning it; there is no
    /// locking, and the setter is empty, so assignments to it are ignored.
    /// </summary>
    public static BlocklyAgent Instance
    {
        get
        {
            if (mInstance == null)
            {
                mInstance = new BlocklyAgent();
                mInstance.SetUp();
            }

            return mInstance;
        }
        private set { }
    }

    /// <summary>
    /// Replaces every list with a fresh empty one, discarding the lists from the field
    /// initializers; derived classes may override it, and it runs inside Instance.
    /// </summary>
    protected virtual void SetUp()
    {
        this.Codables = new List<ICodable>();
        this.General = new List<ICodableGameObject>();
        this.Models = new List<ICodableModel>();
        this.Animations = new List<ICodableAnimation>();
        this.Texts = new List<ICodableTextItem>();
        this.Sounds = new List<ICodableSound>();
        this.Lights = new List<ICodableLight>();
        this.Videos = new List<ICodableVideo>();
    }

    /// <summary>
    /// Calls Init on every object in all seven kind lists, Lights included; Codables itself is not
    /// walked.
    /// </summary>
    public void InitialBlocks()
    {
        General.ForEach(item =>
        {
            item.Init();
        });

        Models.ForEach(item =>
        {
            item.Init();
        });

        Animations.ForEach(item =>
        {
            item.Init();
        });

        Texts.ForEach(item =>
        {
            item.Init();
        });

        Sounds.ForEach(item =>
        {
            item.Init();
        });

        Lights.ForEach(item =>
        {
            item.Init();
        });

        Videos.ForEach(item =>
        {
            item.Init();
        });
    }

    #region Codable

    /// <summary>
    /// SingleOrDefault returns null when nothing matches and throws InvalidOperationException if
    /// two entries share the UUID, so UUIDs must be unique within each list; every Get...ById below
    /// works the same way.
    /// </summary>
    public ICodable GetCodableById(string uuid)
    {
        return Codables.SingleOrDefault<ICodable>(item => item.UUID == uuid);
    }

    public ICodableSound GetSoundById(string uuid)
    {
        return Sounds.SingleOrDefault<ICodableSound>(item => item.UUID == uuid);
    }

    public ICodableGameObject GetGameObjectById(string uuid)
    {
        return General.SingleOrDefault<ICodableGameObject>(item => item.UUID == uuid);
    }

    public ICodableModel GetModelById(string uuid)
    {
        return Models.SingleOrDefault<ICodableModel>(item => item.UUID == uuid);
    }

    public ICodableLight GetLightById(string uuid)
    {
        return Lights.SingleOrDefault<ICodableLight>(item => item.UUID == uuid);
    }

    public ICodableAnimation GetAnimationModelById(string uuid)
    {
        return Animations.SingleOrDefault<ICodableAnimation>(item => item.UUID == uuid);
    }

    public ICodableTextItem GetTextItemById(string uuid)
    {
        return Texts.SingleOrDefault<ICodableTextItem>(item => item.UUID == uuid);
    }

    public ICodableVideo GetVideoById(string uuid)
    {
        return Videos.SingleOrDefault<ICodableVideo>(item => item.UUID == uuid);
    }

    /// <summary>
    /// 处理SetPosition的核心功能
    /// </summary>
    /// <param name="uuid"></param>
    /// <param name="targetPos"></param>
    public void SetPosition(string uuid, Vector3 targetPos)
    {
        this.GetGameObjectById(uuid)?.SetPosition(targetPos);
    }

    public void SetRotation(string uuid, Vector3 targetRot)
    {
        this.GetGameObjectById(uuid)?.SetRotation(targetRot);
    }

    /// <summary>
    /// 等比放大
    /// </summary>
    /// <param name="uuid"></param>
    /// <param name="targetScale"></param>
    public void SetScale(string uuid, float targetScale)
    {
        var go = this.GetGameObjectById(uuid);
        // Negative factors clamp to 0, so -2 gives (0,0,0) and 1.5 gives (1.5,1.5,1.5).
        targetScale = Mathf.Max(0, targetScale);

        Vector3 scale = new Vector3(targetScale, targetScale, targetScale);

        go?.SetScale(scale);
    }

    public void SetScaleByAxis(string uuid, Vector3 targetScale)
    {
        var go = GetGameObjectById(uuid);
        // Each axis clamps on its own: (2,-1,0.5) becomes (2,0,0.5).
        var x = Mathf.Max(0, targetScale.x);
        var y = Mathf.Max(0, targetScale.y);
        var z = Mathf.Max(0, targetScale.z);
        Vector3 scale = new Vector3(x, y, z);

        go?.SetScale(scale);
    }

    public ArrayList GetPosition(string uuid, Space space)
    {
        // A missing object reports (0,0,0); the vector is boxed into a three-element ArrayList in
        // x, y, z order.
        Vector3 pos = this.GetGameObjectById(uuid)?.GetPosition(space) ?? Vector3.zero;
        ArrayList res = new ArrayList()
        {
            pos.x, pos.y, pos.z
        };

        return res;
    }

    public float GetScale(string uuid, Space space)
    {
        // Only the x component is returned, so a non-uniform scale of (2,3,4) reads as 2; a
        // missing object reads 0.
        float scale = this.GetGameObjectById(uuid)?.GetScale(space).x ?? 0f;
        return scale;
    }

    public ArrayList GetScaleAxis(string uuid, Space space)
    {
        Vector3 scale = this.GetGameObjectById(uuid)?.GetScale(space) ?? Vector3.zero;
        ArrayList res = new ArrayList()
        {
            scale.x, scale.y, scale.z
        };

        return res;
    }

    public ArrayList GetRotation(string uuid, Space space)
    {
        Vector3 rot = this.GetGameObjectById(uuid)?.GetRotation(space) ?? Vector3.zero;
        ArrayList res = new ArrayList()
        {
            rot.x, rot.y, rot.z
        };
        return res;
    }

    public string GetColor(string uuid, string materialName)
    {
        var color = this.GetModelById(uuid)?.GetColor(materialName) ?? Color.white;
        // A missing model falls back to white, giving "#FFFFFF"; the RGB form drops the alpha
        // channel.
        return $"#{ColorUtility.ToHtmlStringRGB(color)}";
    }

    public float GetDistance(string uuid1, string uuid2)
    {
        // Missing objects count as the world origin, so the distance from an object at (3,4,0) to
        // an unknown UUID is 5.
        var pos1 = this.GetGameObjectById(uuid1)?.GetPosition(Space.World) ?? Vector3.zero;
        var pos2 = this.GetGameObjectById(uuid2)?.GetPosition(Space.World) ?? Vector3.zero;
        return Vector3.Distance(pos1, pos2);
    }

    public IEnumerator DoMoveInSecond(string uuid, Direction dir, float distance, float seconds)
    {
        var go = this.GetGameObjectById(uuid);
        distance = Mathf.Max(0, distance);
        seconds = Mathf.Max(0, seconds);

        // When the object is missing, null is yielded instead of its enumerator, so the step ends
        // after one empty yield; the other Do...InSecond wrappers below follow the same pattern.
        yield return go?.DoMoveInSecond(dir, distance, seconds);
    }

    public IEnumerator DoMoveToTargetInSecond(string uuid, Vector3 targetPos, float seconds)
    {
        var go = this.GetGameObjectById(uuid);
        seconds = Mathf.Max(0, seconds);

        yield return go?.DoMoveToTargetInSecond(targetPos, seconds);
    }

    public IEnumerator DoRotateInSecond(string uuid, ClockDirection dir, float degree, float seconds)
    {
        var go = this.GetGameObjectById(uuid);
        seconds = Mathf.Max(0, seconds);

        // Only the duration is clamped; degree goes through as given, negative values included.
        yield return go?.DoRotateInSecond(dir, degree, seconds);
    }

    public IEnumerator DoScaleInSecond(string uuid, float scale, float seconds)
    {
        var go = this.GetGameObjectById(uuid);
        scale = Mathf.Max(0, scale);
        seconds = Mathf.Max(0, seconds);

        yield return go?.DoScaleInSecond(scale, seconds);
    }

    public IEnumerator DoRotateWithRadiusInSecond(string uuid, ClockDirection dir, float degree, float radius, float seconds)
    {
        var go = this.GetGameObjectById(uuid);
        radius = Mathf.Max(0, radius);
        seconds = Mathf.Max(0, seconds);

        yield return go?.DoRotateWithRadiusInSecond(dir, degree, radius, seconds);
    }

    /// <summary>
    /// 繞圈圈，一直轉
    /// </summary>
    /// <param name="uuid"></param>
    /// <param name="dir"></param>
    /// <param name="radius"></param>
    /// <param name="seconds"></param>
    public IEnumerator DoRotateWithRadiusInSecondForever(string uuid, ClockDirection dir, float radius, float seconds)
    {
        var go = this.GetGameObjectById(uuid);
        radius = Mathf.Max(0, radius);
        seconds = Mathf.Max(0, seconds);

        yield return go?.DoRotateWithRadiusInSecondForever(dir, radius, seconds);
    }

    public IEnumerator DoRotateWithAxisInSecond(string uuid, ClockDirection dir, float degree, Vector3 axis, float seconds)
    {
        var go = this.GetGameObjectById(uuid);
        seconds = Mathf.Max(0, seconds);

        yield return go?.DoRotateWithAxisInSecond(dir, degree, axis, seconds);
    }

    public void DoLookAt(string uuid1, string uuid2)
    {
        var go = this.GetGameObjectById(uuid1);
        // An unknown target UUID makes the object face the world origin rather than leaving it
        // unchanged.
        var targetPos = this.GetGameObjectById(uuid2)?.GetPosition(Space.World) ?? Vector3.zero;

        go?.DoLookAt(targetPos);
    }

    public void DoLookAt(string uuid, Vector3 target)
    {
        this.GetGameObjectById(uuid)?.DoLookAt(target);
    }

    public IEnumerator DoRotateFromOriginWithAxisInSecond(string uuid, ClockDirection dir, Vector3 originPoint, Space originSpace, Vector3 axis, Space axisSpace, float degree, float seconds)
    {
        var go = this.GetGameObjectById(uuid);
        seconds = Mathf.Max(0, seconds);

        yield return go?.DoRotateFromOriginWithAxisInSecond(dir, originPoint, originSpace, axis, axisSpace, degree, seconds);
    }

    #endregion Codable

    public void SetColor(string uuid, string materialName, string hexColor)
    {
        var model = this.GetModelById(uuid);
        ColorUtility.TryParseHtmlString(hexColor, out Color color);

        model?.SetColor(materialName, color);
    }

    public void SetVisibility(string uuid, bool visible)
    {
        this.GetGameObjectById(uuid)?.SetVisibility(visible);
    }

    public void SetOpacity(string uuid, string materialName, float percent)
    {
        this.GetModelById(uuid)?.SetOpacity(materialName, percent);
    }

    // 动画
    public void SetAnimationByName(string uuid, string animationName)
    {
        this.GetAnimationModelById(uuid)?.SetAnimationByName(animationName);
    }

    public void SetAnimationById(string uuid, string animationId, bool isLoop)
    {
        this.GetAnimationModelById(uuid)?.SetAnimationById(animationId, isLoop);
    }

    // 文字
    public void SetText(string uuid, string str)
    {
        this.GetTextItemById(uuid)?.SetText(str);
    }

    public void SetColorText(string uuid, string hexColor)
    {
        var textItem = this.GetTextItemById(uuid);
        ColorUtility.TryParseHtmlString(hexColor, out Color textColor);

        textItem?.SetTextColor(textColor);
    }

    public void SetColorBackgroundText(string uuid, string hexColor)
    {
        var textItem = this.GetTextItemById(uuid);
        ColorUtility.TryParseHtmlString(hexColor, out Color textColor);

        textItem?.SetTextBackgroundColor(textColor);
    }

    public void AttachTo(string uuidChild, string uuidParent)
    {
        var child = GetGameObjectById(uuidChild);
        var parent = GetGameObjectById(uuidParent);
        // Does nothing when either object is missing or when both UUIDs are the same, so an object
        // is never attached to itself.
        if (child == null || parent == null || uuidChild == uuidParent) return;

        child.AttachTo(parent);
    }

    public void DetachFromParent(string uuid)
    {
        this.GetGameObjectById(uuid)?.DetachFromParent();
    }

    public int GetChildrenCount(string uuid)
    {
        // A missing object reports 0 children.
        var childrenCount = this.GetGameObjectById(uuid)?.GetChildrenCount() ?? 0;
        return childrenCount;
    }

    public ICodableGameObject GetChildGameObjectByIndex(string uuid, int index)
    {
        // Returns null for a missing parent; the index is passed on unchecked.
        return this.GetGameObjectById(uuid)?.GetChildGameObjectByIndex(index);
    }

    // 影片
    public IEnumerator PlayVideo(string uuid, bool waiting)
    {
        var video = GetVideoById(uuid);

        yield return video?.Play(waiting);
    }

    public void StopVideo(string uuid)
    {
        var video = GetVideoById(uuid);
        video?.Stop();
    }

    public bool IsVideoPlaying(string uuid)
    {
        var video = GetVideoById(uuid);
        // A missing video gives a null bool, which collapses to false.
        var isPlaying = video?.IsPlaying();
        return isPlaying ?? false;
    }

    public void PauseVideo(string uuid)
    {
        var video = GetVideoById(uuid);
        video?.Pause();
    }

    // 音效
    public IEnumerator PlaySound(string uuid, bool waiting)
    {
        var sound = GetSoundById(uuid);

        yield return sound?.Play(waiting);
    }

    public void StopSound(string uuid)
    {
        var sound = GetSoundById(uuid);
        sound?.Stop();
    }

    #region 别的ExternalClass用内容

    public ICodableGameObject GetGameObjectByName(string name)
    {
        // Compares DisplayName with the trimmed argument using exact, case-sensitive equality; a
        // null name throws, and two objects with the same display name make SingleOrDefault throw.
        return this.General.SingleOrDefault(item => item.DisplayName.Equals(name.Trim()));
    }

    public IEnumerator OnClickHandler(string uuid)
    {
        var go = this.GetGameObjectById(uuid);

        while (go == null)
            yield return null;

        yield return go.OnClick();
    }

    public IEnumerator OnCollideEnter(string uuid, BehaviorSubject<string> VO)
    {
        // Returns the object's enumerator directly rather than wrapping it, so a missing object
        // gives the caller a null IEnumerator; VO is passed on unchanged.
        return this.GetGameObjectById(uuid)?.OnCollideEnter(VO);
    }

    #region Light

    /// <summary>
    /// 光线颜色
    /// </summary>
    /// <param name="uuid"></param>
    /// <param name="hexColor"></param>
    public void SetLightColor(string uuid, string hexColor)
    {
        var light = this.GetLightById(uuid);
        ColorUtility.TryParseHtmlString(hexColor, out Color color);

        light?.SetColor(color);
    }

    /// <summary>
    /// 设置light强度
    /// </summary>
    /// <param name="uuid"></param>
    /// <param name="intensity"></param>
    public void SetLightIntensity(string uuid, float intensity)
    {
        // Writes the UUID to the Unity console on every call.
        Debug.Log(uuid);
        this.GetLightById(uuid)?.SetIntensity(intensity);
    }

    #endregion Light

    #endregion 别的ExternalClass用内容

    /// <summary>
    /// Same as InitialBlocks, except that the Lights list is skipped.
    /// </summary>
    public void InitCodables()
    {
        this.General.ForEach(item =>
        {
            item.Init();
        });

        this.Models.ForEach(item =>
        {
            item.Init();
        });

        this.Animations.ForEach(item =>
        {
            item.Init();
        });

        this.Texts.ForEach(item =>
        {
            item.Init();
        });

        this.Sounds.ForEach(item =>
        {
            item.Init();
        });

        this.Videos.ForEach(item =>
        {
            item.Init();
        });
    }

    /// <summary>
    /// Resets each kind list, with General last after the kind-specific lists; Codables entries get
    /// no Reset call.
    /// </summary>
    public void ResetCodables()
    {
        this.Models.ForEach(item =>
        {
            item.Reset();
        });

        this.Animations.ForEach(item =>
        {
            item.Reset();
        });

        this.Texts.ForEach(item =>
        {
            item.Reset();
        });

        this.Sounds.ForEach(item =>
        {
            item.Reset();
        });

        this.Lights.ForEach(item =>
        {
            item.Reset();
        });

        this.Videos.ForEach(item =>
        {
            item.Reset();
        });

        this.General.ForEach(item =>
        {
            item.Reset();
        });
    }

    /// <summary>
    /// Disposes objects in the same order as ResetCodables, then clears all eight lists, Codables
    /// included, although Codables entries get no Dispose call.
    /// </summary>
    public void Dispose()
    {
        this.Models.ForEach(item =>
        {
            item.Dispose();
        });

        this.Animations.ForEach(item =>
        {
            item.Dispose();
        });

        this.Texts.ForEach(item =>
        {
            item.Dispose();
        });

        this.Sounds.ForEach(item =>
        {
            item.Dispose();
        });

        this.Lights.ForEach(item =>
        {
            item.Dispose();
        });

        this.Videos.ForEach(item =>
        {
            item.Dispose();
        });

        this.General.ForEach(item =>
        {
            item.Dispose();
        });

        this.General.Clear();
        this.Models.Clear();
        this.Animations.Clear();
        this.Texts.Clear();
        this.Sounds.Clear();
        this.Lights.Clear();
        this.Videos.Clear();
        this.Codables.Clear();
    }
}
