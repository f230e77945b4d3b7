/*
 * Keeps a list of clips (named frame ranges) for one GIF player looked up through PGif by id, and
 * drives that player's start, end and current frame from whichever clip is current. Review or
 * SetUp must run first. Each one registers a loading callback that runs once, when progress
 * reaches 1. It fills the list, either from JSON or with one full-length default clip, picks the
 * current clip, and applies that clip's range and play state. Later edits change the current clip
 * and push the same values to the player, and Bake writes the list back out as JSON.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GifManager : MonoBehaviour
{
    /// <summary>
    /// Several methods fall back to the entry at index 0 when the current clip is removed or
    /// missing, so list order decides the fallback clip.
    /// </summary>
    public List<GifClipData> gifClipDatas = new List<GifClipData>();
    public ProGifPlayerComponent proGifPlayerComponent;
    /// <summary>
    /// Null until a loading callback has run; its startTime and endTime are mirrored into the
    /// player's StartShift and EndShift by every method that changes the current clip.
    /// </summary>
    public GifClipData currentData;

    /// <summary>
    /// Key into PGif for this manager's player; set by Review or SetUp and used again by OnDestroy.
    /// </summary>
    private string id = "";
    public bool isDecodeDown; // 標記解碼(加載)結束

    private void OnDestroy()
    {
        // Releases the PGif player registered under the id given to Review or SetUp.
        PGif.iClearPlayer(id);
    }

    public void Review(string gifId, JArray jsonList)
    {
        id = gifId;
        // Taken before loading finishes, so the callback below can read totalFrame from the same
        // component.
        proGifPlayerComponent = PGif.iGetPlayer(id).playerComponent;
        // A null list is treated as empty, which leads to a single default clip once loading ends.
        if (jsonList == null)
        {
            jsonList = new JArray();
        }

        PGif.iGetPlayer(id).SetLoadingCallback(
            (loadingProgress) =>
            {
                if (loadingProgress >= 1f) // 已加載完成
                {
                    // The callback unregisters itself, so the list is filled only once; a later
                    // progress report of 1 would otherwise append every clip again.
                    PGif.iGetPlayer(id).SetLoadingCallback(null);

                    if (jsonList.Count == 0)
                    {
                        // With no saved clips, one default clip spans frames 0 to totalFrame and
                        // is active and playing.
                        gifClipDatas.Add(new GifClipData(Guid.NewGuid().ToString(), true, "Default", true, true, 0, proGifPlayerComponent.totalFrame));
                        currentData = gifClipDatas[0];
                    }

                    for (int i = 0; i < jsonList.Count; i++)
                    {
                        // Reads back each key Bake writes, in the same order; the name goes
                        // through UnicodeToString before it is stored.
                        GifClipData clipData = new GifClipData(jsonList[i]["uid"].ToString(), (bool)jsonList[i]["is_default"], jsonList[i]["name"].ToString().UnicodeToString(), (bool)jsonList[i]["is_active"], (bool)jsonList[i]["is_playing"], (int)jsonList[i]["start_shift"], (int)jsonList[i]["end_shift"]);
                        gifClipDatas.Add(clipData);

                        // If several entries are marked active, the last one read becomes current.
                        if ((bool)jsonList[i]["is_active"])
                        {
                            currentData = clipData;
                        }
                    }

                    // When no entry is active, the first clip in the list becomes current.
                    if (currentData == null)
                    {
                        currentData = gifClipDatas[0];
                    }

                    proGifPlayerComponent.StartShift = currentData.startTime;
                    proGifPlayerComponent.EndShift = currentData.endTime;
                    // Playback position starts at the clip's first frame.
                    proGifPlayerComponent.spriteIndex = currentData.startTime;

                    if (!currentData.isPlaying)
                    {
                        proGifPlayerComponent.Pause();
                        return;
                    }

                    proGifPlayerComponent.Resume();
                }
            });
    }

    /// <summary>
    /// Writes clips under the keys Review reads.
    /// </summary>
    public JArray Bake()
    {
        JArray gifList = new JArray();
        foreach (var i in gifClipDatas)
        {
            // One object per clip in list order, so the first entry is still the fallback clip
            // after a round trip through Review.
            JObject mdata = new JObject
            {
                { "uid", i.uid },
                { "is_default", i.isDefault },
                { "name", i.clipName },
                { "is_active", i.isActive },
                { "is_playing", i.isPlaying },
                { "start_shift", i.startTime },
                { "end_shift", i.endTime }
            };

            gifList.Add(mdata);
        }
        return gifList;
    }

    public void SetUp(string gifId)
    {
        id = gifId;
        isDecodeDown = false;
        PGif.iGetPlayer(id).SetLoadingCallback(
            (loadingProgress) =>
            {
                if (loadingProgress >= 1f) // 已加載完成
                {
                    PGif.iGetPlayer(id).SetLoadingCallback(null);
                    proGifPlayerComponent = PGif.iGetPlayer(id).playerComponent;
                    // SetUp always appends a fresh default clip, so calling it on a list that
                    // already has clips adds one more entry.
                    currentData = new GifClipData(Guid.NewGuid().ToString(), true, "Default", true, true, 0, proGifPlayerComponent.totalFrame);
                    gifClipDatas.Add(currentData);
                    proGifPlayerComponent.StartShift = currentData.startTime;
                    // Uses totalFrame directly; it is the same value just stored as
                    // currentData.endTime.
                    proGifPlayerComponent.EndShift = proGifPlayerComponent.totalFrame;
                    proGifPlayerComponent.spriteIndex = currentData.startTime;
                    if (!currentData.isPlaying)
                    {
                        proGifPlayerComponent.Pause();
                        return;
                    }
                    proGifPlayerComponent.Resume();
                }
            });
    }

    public void CopyData()
    {
        // The copy gets a new uid and isDefault false and becomes current, while the old clip is
        // deactivated. The range is unchanged, so the player needs no update.
        GifClipData clipData = new GifClipData(Guid.NewGuid().ToString(), false, currentData.clipName, currentData.isActive, currentData.isPlaying, currentData.startTime, currentData.endTime);
        gifClipDatas.Add(clipData);

        currentData.isActive = false;
        currentData = clipData;
    }

    public void RemoveData(GifClipData preData = null)
    {
        // Removes the current clip, then makes preData (or the first remaining clip) current and
        // reapplies its range to the player.
        gifClipDatas.Remove(currentData);

        if (preData != null)
        {
            currentData = preData;
        }
        else
        {
            currentData = gifClipDatas[0];
        }

        currentData.isActive = true;
        // Start is set before end. If SetEndFrame finds the index past the new end, it then
        // rewinds to the new StartShift rather than the old one.
        SetStartFrame(currentData.startTime);
        SetEndFrame(currentData.endTime);
    }

    public string GetLoadPath()
    {
        // Unity's object check is false both for an unassigned component and for a destroyed one.
        if(proGifPlayerComponent)
        {
            return proGifPlayerComponent.loadPath;
        }
        return "";
    }

    public int GetTotalFrame()
    {
        if (proGifPlayerComponent)
        {
            return proGifPlayerComponent.totalFrame;
        }
        return 0;
    }

    public void SetCurrentFrame(int frame)
    {
        if (proGifPlayerComponent)
        {
            // The frame number counts from 1: SetCurrentFrame(5) shows sprite index 4. A stopped
            // player is resumed and paused again one frame later, through YieldForUIRefresh.
            proGifPlayerComponent.spriteIndex = frame - 1;
            if(proGifPlayerComponent.State == ProGifPlayerComponent.PlayerState.stop)
            {
                proGifPlayerComponent.Resume();
                StartCoroutine(YieldForUIRefresh(()=> {
                    proGifPlayerComponent.Pause();
                }));
            }
        }
    }

    /// <summary>
    /// Waits one frame (yield null) and then runs the callback.
    /// </summary>
    private IEnumerator YieldForUIRefresh(Action callback)
    {
        yield return null;
        callback();
    }

    public int GetCurrentFrame()
    {
        if (proGifPlayerComponent)
        {
            // Returns the 0-based sprite index, so after SetCurrentFrame(5) this reads 4 until the
            // player advances.
            return proGifPlayerComponent.spriteIndex;
        }
        return 0;
    }

    public int GetStartFrame()
    {
        if (currentData != null)
        {
            return currentData.startTime;
        }
        return 0;
    }

    public void SetStartFrame(int frame)
    {
        // Unlike the getters, this has no null check, so currentData and the player component must
        // already be set. An index before the new start is moved up to it: start 10 with index 3
        // gives index 10.
        currentData.startTime = frame;
        proGifPlayerComponent.StartShift = frame;

        if (proGifPlayerComponent.spriteIndex < frame)
        {
            proGifPlayerComponent.spriteIndex = frame;
        }
    }

    public int GetEndFrame()
    {
        if (currentData != null)
        {
            return currentData.endTime;
        }
        return 0;
    }

    public void SetEndFrame(int frame)
    {
        currentData.endTime = frame;
        proGifPlayerComponent.EndShift = frame;

        // An index past the new end jumps back to StartShift, not to the end: end 20 with index 25
        // gives StartShift.
        if (proGifPlayerComponent.spriteIndex > frame)
        {
            proGifPlayerComponent.spriteIndex = proGifPlayerComponent.StartShift;
        }
    }

    public ProGifPlayerComponent.PlayerState GetCurrentState()
    {
        if (proGifPlayerComponent)
        {
            return proGifPlayerComponent.State;
        }
        return ProGifPlayerComponent.PlayerState.none;
    }

    public void SetCurrentData(GifClipData data)
    {
        // The previous clip is deactivated and the given clip activated, so only one stays active;
        // its start and position go to the player along with its end.
        currentData.isActive = false;
        currentData = data;

        currentData.isActive = true;
        proGifPlayerComponent.spriteIndex = currentData.startTime;
        proGifPlayerComponent.StartShift = currentData.startTime;
        proGifPlayerComponent.EndShift = currentData.endTime;
    }

    public void DeleteData(GifClipData data)
    {
        // When the current clip is deleted, the first entry becomes current and active before the
        // removal takes place.
        if (data == currentData)
        {
            currentData = gifClipDatas[0];
            currentData.isActive = true;
        }
        gifClipDatas.Remove(data);

    }

    public void Pause()
    {
        // Pause and Resume do nothing when no player component is set.
        if (proGifPlayerComponent)
        {
            proGifPlayerComponent.Pause();
        }
    }

    public void Resume()
    {
        if (proGifPlayerComponent)
        {
            proGifPlayerComponent.Resume();
        }
    }
}
