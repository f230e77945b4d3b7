/*
 * Holds the settings of one animation entry: its clip, group, time range, frame rate, wrap mode
 * and flags. The constructor takes every value except the pause time, which starts at 0, and each
 * setter replaces one field. ToJson writes the entry out under the same snake_case keys that
 * AnimationJsonPhraser.AnimationJSONFix produces, so its output can be read again by SetUp.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

public class AnimationData {
    /// <summary>
    /// The numeric order matters: ToJson stores the member as an int, and SetUp maps 0, 1 and 2
    /// back to Loop, Once and PingPong.
    /// </summary>
    public enum AnimationWrapMode
    {
        Loop,
        Once,
        PingPong
    }

    public string uid { get; private set; }
    public bool isDefault { get; private set; }
    public string clipName { get; private set; }
    public string animationName { get; private set; }
    public int group { get; private set; }
    public float overrideFrameRate { get; private set; }
    public bool isActive { get; private set; }
    public float startTime { get; private set; }
    public float endTime { get; private set; }
    public AnimationWrapMode wrapMode { get; private set; }
    public string nextData { get; private set; }
    public bool likeIt { get; private set; }
    /// <summary>
    /// Starts at 0 in the constructor and is not written by ToJson.
    /// </summary>
    public float tempPauseTime { get; private set; }
    public bool isPlaying { get; private set; }


    public AnimationData(string uid, bool isDefault, string clipName, string animationName, int group, bool isActive, bool isPlaying, float startTime, float endTime,
        float overrideFrameRate, AnimationWrapMode wrapMode, string nextData, bool like)
    {
        this.uid = uid;
        this.isDefault = isDefault;
        this.clipName = clipName;
        this.animationName = animationName;
        this.group = group;
        this.isActive = isActive;
        this.isPlaying = isPlaying;
        this.startTime = startTime;
        this.endTime = endTime;
        this.overrideFrameRate = overrideFrameRate;
        this.wrapMode = wrapMode;
        this.nextData = nextData;
        this.likeIt = like;
        this.tempPauseTime = 0.0f;
    }

    public void SetDefault(bool _isDefault)
    {
        this.isDefault = _isDefault;
    }

    public void SetActive(bool avtive)
    {
        this.isActive = avtive;
    }

    public void SetPlaying(bool playing)
    {
        this.isPlaying = playing;
    }

    public void SetClipName(string name)
    {
        this.clipName = name;
    }

    public void SetWrapMode(AnimationWrapMode wrapMode)
    {
        this.wrapMode = wrapMode;
    }

    public void SetClipDuration(float startTime, float endTime)
    {
        this.startTime = startTime;
        this.endTime = endTime;
    }

    public void SetLikeIt(bool like)
    {
        likeIt = like;
    }

    public void SetTempPauseTime(float time)
    {
        tempPauseTime = time;
    }

    public void SetFrameRate(float frameRate)
    {
        overrideFrameRate = frameRate;
    }

    public JObject ToJson()
    {
        JObject data = new JObject();
        data.Add("uid", uid);
        data.Add("is_default", isDefault);
        // Turns the two-character sequences backslash-n, backslash-t and backslash-r into a real
        // line break, tab and carriage return, so a name typed as A\nB is stored with a line
        // break; clipName and animationName must not be null here.
        data.Add("name", clipName.Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\r", "\r"));
        data.Add("animation_name", animationName.Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\r", "\r"));
        data.Add("group", group);
        data.Add("is_active", isActive);
        data.Add("is_playing", isPlaying);
        data.Add("start_time", startTime);
        data.Add("end_time", endTime);
        data.Add("override_frame_rate", overrideFrameRate);
        // Stored as the member's position in the enum, so PingPong becomes 2.
        data.Add("wrap_mode", (int)wrapMode);
        data.Add("next_data", nextData);
        data.Add("like_it", likeIt);
        return data;
    }
}
