using UnityEngine;

/// <summary>
/// gif分片数据
/// </summary>
public class GifClipData
{
    /// <summary>
    /// 播放列表ID
    /// </summary>
    public string uid;

    /// <summary>
    /// 分片播放名
    /// </summary>
    public string clipName;

    /// <summary>
    /// 分片起始时间
    /// </summary>
    public int startTime;

    /// <summary>
    /// 分片结束时间
    /// </summary>
    public int endTime;

    /// <summary>
    /// 是否默认播放
    /// </summary>
    public bool isDefault;

    /// <summary>
    /// 是否激活
    /// </summary>
    public bool isActive;

    /// <summary>
    /// 是否播放
    /// </summary>
    public bool isPlaying;

    /// <summary>
    /// The parameter order differs from the field order: uid, isDefault, clipName, isActive,
    /// isPlaying, then the start and end times.
    /// </summary>
    public GifClipData(string uid, bool isDefault, string clipName, bool isActive, bool isPlaying, int startTime, int endTime)
    {
        this.uid = uid;
        this.isDefault = isDefault;
        this.clipName = clipName;
        this.isActive = isActive;
        this.isPlaying = isPlaying;
        this.startTime = startTime;
        this.endTime = endTime;
    }
}
