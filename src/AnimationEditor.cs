/*
 * Drives an editor panel for the Animation found under the first selected object. On Start it
 * attaches or reuses an AnimationManager on that object, builds one list item and one dropdown
 * option per AnimationData, loads the controls from the active entry, then wires the UI events.
 * Times are stored on AnimationData in seconds and shown in the fields as seconds times the
 * current entry's overrideFrameRate, so a rate of 1 shows seconds and other rates show whole
 * frames. Edits go through the current AnimationData, refresh the list item and trim handles, then
 * call SaveJSON. A paused pose is kept by playing the clip, seeking, and stopping one frame later
 * in a coroutine, with the position held in tempPauseTime.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.EventSystems;

/// <summary>
/// Calls the CanFoldEditor versions of Start and OnDestroy before its own work; itemList, the
/// animationName options and AnimationManager.animationList are kept in the same order, because
/// several handlers use an index found in one to reach the others.
/// </summary>
public class AnimationEditor : CanFoldEditor
{
    public GameObject target;
    public GameObject animationListRoot;
    public AnimationItem animationItem;
    public GameObject addAnimationObj;
    public GameObject animationListObj;
    public Dropdown animationName;
    public Dropdown animationFrameRate;
    public Dropdown animationLoop;
    public InputFieldPlus newAnimationName;
    public Image newAnimationOutline;
    public InputFieldPlus startTimeInputField;
    public InputFieldPlus endTimeInputField;
    public InputFieldPlus currentTimeInputField;
    public Button likeBtn;
    public Image likeImg;
    public Button playBtn;
    public Button stopBtn;
    public Button refreshBtn;
    public Button detialBtn;
    public Button addBtn;
    public Button delBtn;
    public Button nextFrameBtn;
    public Button lastFrameBtn;
    public Image progressBarContenter;
    public Image progressBar;
    public AnimationProgressItem minProgressBarItem;
    public AnimationProgressItem maxProgressBarItem;
    public Image minProgressBarImage;
    public Image maxProgressBarImage;
    public Sprite playImg;
    public Sprite pauseImg;
    /// <summary>
    /// First Animation in target or its children; every handler reads the current entry's
    /// AnimationState from it through current.animationName.
    /// </summary>
    Animation targetAnimation;
    /// <summary>
    /// The field shares its type's name, which is why ChangeAnimation and DelClip write
    /// global::AnimationManager to reach the SwitchMode enum.
    /// </summary>
    AnimationManager AnimationManager;
    /// <summary>
    /// Reassigned from AnimationManager.current after each SwitchCurrent; RelativeFrameRate reads
    /// it, so it must be set before any seconds-to-display conversion.
    /// </summary>
    public AnimationData current;
    public List<AnimationItem> itemList = new List<AnimationItem>();
    /// <summary>
    /// If nothing is selected, the panel is left unwired, and Update returns early because
    /// targetAnimation and current stay null; the trim handles are placed one frame later by
    /// YieldForUIRefresh, after the layout has had a frame to size the bar.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        GetTargetObj();
        if (target != null)
        {
            AttachAnimationManager();
            InitUI();
            AssignAction();
            StartCoroutine(YieldForUIRefresh());
        }
    }

    private void GetTargetObj()
    {
        // Only the first selected object is used; targetAnimation stays null when target is null.
        target = Engine.EngineSelection.Objects[0];

        if (target)
        {
            targetAnimation = target.GetComponentInChildren<Animation>();
        }
    }
    //Start Editor
    private void AttachAnimationManager()
    {
        // On the first visit every clip state is registered as an entry named after the state,
        // spanning 0 to its full length at the clip's own frame rate; later visits reuse the
        // entries the manager already holds.
        if (target.GetComponent<AnimationManager>() == null)
        {
            AnimationManager = target.AddComponent<AnimationManager>();
            List<AnimationState> animationStateList = new List<AnimationState>();
            foreach (AnimationState state in targetAnimation)
            {
                animationStateList.Add(state);
                state.blendMode = AnimationBlendMode.Blend;
                AnimationManager.AddData(state.name, state.name, 0f, state.length, state.clip.frameRate);
            }
            AnimationManager.Setup();
            current = AnimationManager.current;
            foreach (AnimationData data in AnimationManager.animationList)
            {
                // The item numbers here use the frame rate of the current entry's clip for every
                // entry, e.g. a 30 fps current clip and an entry spanning 0.5 to 2 s gives items
                // 15 to 60.
                AddAnimationItem(data.uid, data.clipName, (int)(targetAnimation[current.animationName].clip.frameRate * data.startTime), (int)(targetAnimation[current.animationName].clip.frameRate * data.endTime));
            }
        }
        else
        {
            AnimationManager = target.GetComponent<AnimationManager>();
            current = AnimationManager.current;
            foreach (AnimationData data in AnimationManager.animationList)
            {
                // Each entry's own overrideFrameRate is used and truncated to int, so at rate 1 an
                // entry spanning 0.5 to 2.5 s shows 0 to 2.
                AddAnimationItem(data.uid, data.clipName, (int)(data.overrideFrameRate * data.startTime), (int)(data.overrideFrameRate * data.endTime));
            }
        }
    }
    private void InitUI()
    {
        // Options are added in animationList order, so option index equals entry index; the active
        // entry selects its option and fills the start and end fields.
        for (int i = 0; i < AnimationManager.animationList.Count; i++)
        {
            Dropdown.OptionData option = new Dropdown.OptionData { text = AnimationManager.animationList[i].clipName };
            animationName.options.Add(option);
            if (AnimationManager.animationList[i].isActive)
            {
                animationName.value = i;
                // Non-1 rates show truncated frame counts, e.g. 24 fps and a start of 0.53 s gives
                // "12"; rate 1 shows the seconds as they are.
                if (AnimationManager.animationList[i].overrideFrameRate != 1)
                {
                    startTimeInputField.text = ((int)(RelativeFrameRate() * AnimationManager.animationList[i].startTime)).ToString();
                    endTimeInputField.text = ((int)(RelativeFrameRate() * AnimationManager.animationList[i].endTime)).ToString();
                }
                else
                {
                    startTimeInputField.text = (RelativeFrameRate() * AnimationManager.animationList[i].startTime).ToString();
                    endTimeInputField.text = (RelativeFrameRate() * AnimationManager.animationList[i].endTime).ToString();
                }
            }
        }
        // Index 0 means Loop and 1 means any other mode; it is read from the Animation's default
        // clip, not from the current state.
        if (targetAnimation.clip.wrapMode == WrapMode.Loop)
        {
            animationLoop.value = 0;
        }
        else
        {
            animationLoop.value = 1;
        }
        // With fewer than two entries delete is disabled, so an entry always remains to switch to;
        // AddClip enables it again.
        if (AnimationManager.animationList.Count < 2)
        {
            delBtn.interactable = false;
        }
        likeImg.gameObject.SetActive(current.likeIt);
        // Fraction of the trimmed range already played, e.g. time 1.5 s in a 1 to 3 s range gives
        // 0.25.
        progressBar.fillAmount = (targetAnimation[current.animationName].time - current.startTime) / (current.endTime - current.startTime);
        UpdateCurrentTime(RelativeFrameRate() * current.tempPauseTime);
        // Rates map to dropdown indexes in the order of the FrameRate enum; any other rate leaves
        // the dropdown as it is.
        float rate = current.overrideFrameRate;
        if (rate == 1)
        {
            animationFrameRate.value = 0;
        }
        else if (rate == 24)
        {
            animationFrameRate.value = 1;
        }
        else if (rate == 25)
        {
            animationFrameRate.value = 2;
        }
        else if (rate == 30)
        {
            animationFrameRate.value = 3;
        }
        else if (rate == 60)
        {
            animationFrameRate.value = 4;
        }
        // The button shows the action it would take: play while stopped, pause while playing.
        if (!targetAnimation.isPlaying) { playBtn.image.sprite = playImg; }
        else { playBtn.image.sprite = pauseImg; }
    }
    private void AssignAction()
    {
        animationName.onValueChanged.AddListener(ChangeAnimation);
        animationFrameRate.onValueChanged.AddListener(ChangeFrameRate);
        startTimeInputField.onEndEdit.AddListener(SetStartTime);
        endTimeInputField.onEndEdit.AddListener(SetEndTime);
        animationLoop.onValueChanged.AddListener(SetLoop);
        currentTimeInputField.onEndEdit.AddListener(SetCurrentTime);
        refreshBtn.onClick.AddListener(RefreshTimeline);
        playBtn.onClick.AddListener(PauseAnimation);
        stopBtn.onClick.AddListener(StopAnimation);
        addBtn.onClick.AddListener(AddClip);
        delBtn.onClick.AddListener(DelClip);
        nextFrameBtn.onClick.AddListener(MoveToNextFrame);
        lastFrameBtn.onClick.AddListener(MoveToLastFrame);
        likeBtn.onClick.AddListener(LikeAnimation);
        detialBtn.onClick.AddListener(ShowDetail);
        // The drag value is the handle's pixel offset, turned into a fraction of the track width,
        // then seconds of the state's length, then display units; e.g. width 400, value 100,
        // length 4 s at 24 fps gives 24. SetStartTime then clamps it.
        minProgressBarItem.OnDrag += (value) =>
        {
            float time = value / progressBarContenter.rectTransform.rect.width * targetAnimation[current.animationName].length * RelativeFrameRate();
            if (current.overrideFrameRate != 1)
            {
                startTimeInputField.text = ((int)time).ToString();
                SetStartTime(((int)time).ToString());
            }
            else
            {
                startTimeInputField.text = ((float)time).ToString();
                SetStartTime(((float)time).ToString());
            }
        };
        maxProgressBarItem.OnDrag += (value) =>
        {
            // The right handle's value is measured from the right edge; e.g. width 400, handle
            // width 20, value -40, length 4 s at 24 fps gives 360 / 380 * 96, about 90.9, written
            // as 90.
            float time = (progressBarContenter.rectTransform.rect.width + value) / (progressBarContenter.rectTransform.rect.width - minProgressBarImage.rectTransform.sizeDelta.x) * targetAnimation[current.animationName].length * RelativeFrameRate();
            if (current.overrideFrameRate != 1)
            {
                endTimeInputField.text = ((int)time).ToString();
                SetEndTime(((int)time).ToString());
            }
            else
            {
                endTimeInputField.text = ((float)time).ToString();
                SetEndTime(((float)time).ToString());
            }
        };
    }
    private void ChangeAnimation(int value)
    {
        // The old pause time is kept so the position can carry over if it falls inside the new
        // entry's range.
        float tempTime = current.tempPauseTime;
        // These listeners are detached while the fields and the name dropdown are rewritten, and
        // reattached below; the frame-rate dropdown keeps its listener, so setting it to a
        // different index also runs ChangeFrameRate.
        startTimeInputField.onEndEdit.RemoveListener(SetStartTime);
        endTimeInputField.onEndEdit.RemoveListener(SetEndTime);
        animationName.onValueChanged.RemoveListener(ChangeAnimation);
        // value is an index into animationList, matching the option order built in InitUI and
        // AddClip.
        AnimationManager.SwitchCurrent(value, global::AnimationManager.SwitchMode.Immediate);
        current = AnimationManager.current;
        if (current.overrideFrameRate == 1)
        {
            animationFrameRate.value = 0;
        }
        else if (current.overrideFrameRate == 24)
        {
            animationFrameRate.value = 1;
        }
        else if (current.overrideFrameRate == 25)
        {
            animationFrameRate.value = 2;
        }
        else if (current.overrideFrameRate == 30)
        {
            animationFrameRate.value = 3;
        }
        else if (current.overrideFrameRate == 60)
        {
            animationFrameRate.value = 4;
        }
        if (current.overrideFrameRate != 1)
        {
            startTimeInputField.text = ((int)(RelativeFrameRate() * current.startTime)).ToString();
            endTimeInputField.text = ((int)(RelativeFrameRate() * current.endTime)).ToString();
        }
        else
        {
            startTimeInputField.text = (RelativeFrameRate() * current.startTime).ToString();
            endTimeInputField.text = (RelativeFrameRate() * current.endTime).ToString();
        }

        startTimeInputField.onEndEdit.AddListener(SetStartTime);
        endTimeInputField.onEndEdit.AddListener(SetEndTime);
        animationName.onValueChanged.AddListener(ChangeAnimation);
        likeImg.gameObject.SetActive(current.likeIt);
        // While paused, the new clip is played at the carried-over time, or at its start if that
        // time is outside the range, then paused next frame; e.g. range 1 to 3 s with an old time
        // of 4 s starts at 1 s.
        if (!targetAnimation.isPlaying)
        {
            targetAnimation.Play(current.animationName);
            float startTime = current.startTime;
            float endTime = current.endTime;
            if (tempTime >= startTime && tempTime <= endTime)
            {
                current.SetTempPauseTime(tempTime);
            }
            else { current.SetTempPauseTime(startTime); }
            float newTime = current.tempPauseTime;

            progressBar.fillAmount = (newTime - startTime) / (endTime - startTime);
            UpdateCurrentTime(RelativeFrameRate() * newTime);
            StartCoroutine(DelayToPause());
        }
        // Handles are moved whether or not the clip is playing, since the trim range changed with
        // the entry.
        UpdateProgressBarItem();
    }
    private void ChangeFrameRate(int value)
    {
        // Indexes follow the FrameRate enum: 0 is seconds (rate 1), then 24, 25, 30 and 60 fps;
        // other indexes leave the rate unchanged.
        if (value == 0)
        {
            current.SetFrameRate(1);
        }
        else if (value == 1)
        {
            current.SetFrameRate(24);
        }
        else if (value == 2)
        {
            current.SetFrameRate(25);
        }
        else if (value == 3)
        {
            current.SetFrameRate(30);
        }
        else if (value == 4)
        {
            current.SetFrameRate(60);
        }
        if (current.overrideFrameRate != 1)
        {
            startTimeInputField.text = ((int)(RelativeFrameRate() * current.startTime)).ToString();
            endTimeInputField.text = ((int)(RelativeFrameRate() * current.endTime)).ToString();
            // RelativeFrameRate already returns the new rate here; each item is redrawn at it and
            // each entry then takes the same rate, so every entry ends up sharing one rate.
            foreach (AnimationData data in AnimationManager.animationList)
            {
                UpdateAnimationItem(data.uid, data.clipName, (int)(data.startTime * RelativeFrameRate()), (int)(data.endTime * RelativeFrameRate()));
                data.SetFrameRate(current.overrideFrameRate);
            }
        }
        else
        {
            startTimeInputField.text = (RelativeFrameRate() * current.startTime).ToString();
            endTimeInputField.text = (RelativeFrameRate() * current.endTime).ToString();
            foreach (AnimationData data in AnimationManager.animationList)
            {
                UpdateAnimationItem(data.uid, data.clipName, data.startTime * RelativeFrameRate(), data.endTime * RelativeFrameRate());
                data.SetFrameRate(current.overrideFrameRate);
            }
        }
        AnimationManager.SaveJSON();
    }
    /// <summary>
    /// value is in display units; it is clamped to the range 0 to the end field and stored in
    /// seconds, e.g. "30" at 24 fps with an end field of "48" stores 1.25 to 2 s. Input that does
    /// not parse restores the field and returns without saving.
    /// </summary>
    private void SetStartTime(string value)
    {
        float time = 0;
        if (float.TryParse(value, out time))
        {
            if (time < 0)
            {
                time = 0;
                startTimeInputField.text = 0.ToString();
            }
            else if (time > float.Parse(endTimeInputField.text))
            {
                time = float.Parse(endTimeInputField.text);
                startTimeInputField.text = endTimeInputField.text;
            }

            current.SetClipDuration(time / RelativeFrameRate(), float.Parse(endTimeInputField.text) / RelativeFrameRate());
        }
        else
        {
            time = RelativeFrameRate() * current.startTime;

            startTimeInputField.text = (RelativeFrameRate() * current.startTime).ToString();
            return;
        }
        // While paused, the pause position is pulled back into the new range and the bar and time
        // field are redrawn; while playing, Update redraws them every frame.
        if (!targetAnimation.isPlaying)
        {
            float tempTime = current.tempPauseTime;
            float startTime = current.startTime;
            float endTime = current.endTime;
            // if temp time is out of range, force to play from the start time
            if (tempTime < startTime || tempTime > endTime)
            {
                current.SetTempPauseTime(startTime);
            }

            float newTime = current.tempPauseTime;
            progressBar.fillAmount = (newTime - startTime) / (endTime - startTime);
            UpdateCurrentTime(RelativeFrameRate() * newTime);
        }
        // The item shows the clamped start in display units and the stored end converted back from
        // seconds.
        UpdateAnimationItem(current.uid, current.clipName, time, current.endTime* RelativeFrameRate());
        UpdateProgressBarItem();
        AnimationManager.SaveJSON();
    }
    /// <summary>
    /// The upper bound is the length of the Animation's default clip, not of the current state,
    /// e.g. a 3 s clip at 24 fps caps input at 72; the lower bound is the start field.
    /// </summary>
    private void SetEndTime(string value)
    {
        float time = 0;
        if (float.TryParse(value, out time))
        {
            if (time > RelativeFrameRate() * targetAnimation.clip.length)
            {
                time = RelativeFrameRate() * targetAnimation.clip.length;
                endTimeInputField.text = time.ToString();
            }
            else if(time < float.Parse(startTimeInputField.text))
            {
                time = float.Parse(startTimeInputField.text);
                endTimeInputField.text = startTimeInputField.text;
            }
            // The start is read back from the start field, so that field must hold a number when
            // this runs.
            current.SetClipDuration(float.Parse(startTimeInputField.text) / RelativeFrameRate(), time / RelativeFrameRate());
        }
        else
        {
            time = RelativeFrameRate() * current.endTime;
            endTimeInputField.text = (RelativeFrameRate() * current.endTime).ToString();
            return;
        }
        if (!targetAnimation.isPlaying)
        {
            float tempTime = current.tempPauseTime;
            float startTime = current.startTime;
            float endTime = current.endTime;
            // if temp time is out of range, force to play from the start time
            if (tempTime < startTime || tempTime > endTime)
            {
                current.SetTempPauseTime(startTime);
            }

            float newTime = current.tempPauseTime;
            progressBar.fillAmount = (newTime - startTime) / (endTime - startTime);
            UpdateCurrentTime(RelativeFrameRate() * newTime);
        }
        UpdateAnimationItem(current.uid, current.clipName, current.startTime * RelativeFrameRate(), time);
        UpdateProgressBarItem();
        AnimationManager.SaveJSON();
    }
    /// <summary>
    /// Input is accepted only inside the trimmed range in display units, e.g. 24 to 72 for 1 to 3 s
    /// at 24 fps. When paused, the clip is played, seeked, and paused next frame, where
    /// DelayToPause stores the new position. Out-of-range input shows the state's time again, and
    /// unparsable input shows tempPauseTime.
    /// </summary>
    private void SetCurrentTime(string value)
    {
        float time = 0;
        if (float.TryParse(value, out time))
        {
            if (time >= RelativeFrameRate() * current.startTime && time <= RelativeFrameRate() * current.endTime)
            {
                float newTime = 0;
                newTime = time / RelativeFrameRate();
                if (targetAnimation.isPlaying)
                {
                    currentTimeInputField.text = value;
                    targetAnimation[current.animationName].time = newTime;
                }
                else
                {
                    targetAnimation.Play(current.animationName);
                    targetAnimation[current.animationName].time = newTime;
                    UpdateCurrentTime(time);
                    StartCoroutine(DelayToPause());
                }
            }
            else
            {
                UpdateCurrentTime(RelativeFrameRate() * targetAnimation[current.animationName].time);
            }
        }
        else
        {
            UpdateCurrentTime(RelativeFrameRate() * current.tempPauseTime);
        }
        AnimationManager.SaveJSON();
    }
    /// <summary>
    /// Index 0 sets Loop and any other index sets Once, both on the live state and on the stored
    /// entry.
    /// </summary>
    private void SetLoop(int value)
    {
        if (value == 0)
        {
            targetAnimation[current.animationName].wrapMode = WrapMode.Loop;
            current.SetWrapMode(AnimationData.AnimationWrapMode.Loop);
        }
        else
        {
            targetAnimation[current.animationName].wrapMode = WrapMode.Once;
            current.SetWrapMode(AnimationData.AnimationWrapMode.Once);
        }
        AnimationManager.SaveJSON();
    }
    /// <summary>
    /// Resets the trim to the full length of the current state. The end field is written before
    /// SetStartTime runs because SetStartTime clamps against that field's text, and the listeners
    /// are detached so these writes do not run the setters a second time.
    /// </summary>
    private void RefreshTimeline()
    {
        startTimeInputField.onEndEdit.RemoveListener(SetStartTime);
        endTimeInputField.onEndEdit.RemoveListener(SetEndTime);
        startTimeInputField.text = 0.ToString();
        if (current.overrideFrameRate != 1)
        {
            endTimeInputField.text = ((int)(RelativeFrameRate() * targetAnimation[current.animationName].length)).ToString();
            SetStartTime("0.0");
            SetEndTime(((int)(RelativeFrameRate() * targetAnimation[current.animationName].length)).ToString());
        }
        else
        {
            endTimeInputField.text = (RelativeFrameRate() * targetAnimation[current.animationName].length).ToString();
            SetStartTime("0.0");
            SetEndTime((RelativeFrameRate() * targetAnimation[current.animationName].length).ToString());
        }
        startTimeInputField.onEndEdit.AddListener(SetStartTime);
        endTimeInputField.onEndEdit.AddListener(SetEndTime);
    }
    /// <summary>
    /// Pausing stores the state's time and stops; resuming seeks to the stored time, clears it to 0
    /// and plays again from there.
    /// </summary>
    private void PauseAnimation()
    {
        if (targetAnimation.isPlaying)
        {
            current.SetTempPauseTime(targetAnimation[current.animationName].time);
            current.SetPlaying(false);
            SetStop();
        }
        else
        {
            targetAnimation[current.animationName].time = current.tempPauseTime;
            current.SetTempPauseTime(0.0f);
            current.SetPlaying(true);
            SetPlay();
        }
    }
    /// <summary>
    /// Seeks to the trim start now, and DelayToStop writes the same time again after one frame, so
    /// the clip stays at the start of its range.
    /// </summary>
    private void StopAnimation()
    {
        targetAnimation.Play(current.animationName);
        targetAnimation[current.animationName].time = float.Parse(startTimeInputField.text) / RelativeFrameRate();
        StartCoroutine(DelayToStop());
        current.SetPlaying(false);
    }
    /// <summary>
    /// Steps one display unit forward, which is one frame or one second at rate 1, capped at the
    /// end; e.g. 24 fps and 1.0 s moves to 25 / 24, about 1.042 s. While playing, the cap is
    /// checked against the truncated end frame count.
    /// </summary>
    private void MoveToNextFrame()
    {
        bool autoPause = false;
        float tempTime = current.tempPauseTime;
        float endTime = current.endTime;
        if (!targetAnimation.isPlaying)
        {
            autoPause = true;
            targetAnimation.Play(current.animationName);
            if (tempTime * RelativeFrameRate() + 1 < endTime * RelativeFrameRate())
            {
                tempTime = (tempTime * RelativeFrameRate() + 1) / RelativeFrameRate();
                targetAnimation[current.animationName].time = tempTime;
                current.SetTempPauseTime(tempTime);
            }
            else
            {
                tempTime = endTime;
                targetAnimation[current.animationName].time = endTime;
                current.SetTempPauseTime(tempTime);
            }
        }
        else
        {
            if(targetAnimation[current.animationName].time * RelativeFrameRate() + 1 < (int)(endTime * RelativeFrameRate()))
            {
                targetAnimation[current.animationName].time = (targetAnimation[current.animationName].time * RelativeFrameRate() + 1) / RelativeFrameRate();
            }
            else
            {
                targetAnimation[current.animationName].time = endTime;
            }
        }
        if (autoPause)
        {
            // Only when the step began paused; the one-frame delay lets the clip reach the new
            // time before it is stopped and stored.
            StartCoroutine(DelayToPause());
        }
    }
    /// <summary>
    /// Mirrors MoveToNextFrame: steps one display unit back and does not go below the trim start,
    /// e.g. 24 fps and 1.0 s moves to 23 / 24 s.
    /// </summary>
    private void MoveToLastFrame()
    {
        bool autoPause = false;
        float tempTime = current.tempPauseTime;
        float startTime = current.startTime;
        if (!targetAnimation.isPlaying)
        {
            autoPause = true;
            targetAnimation.Play(current.animationName);
            if (tempTime * RelativeFrameRate() - 1 >= startTime * RelativeFrameRate())
            {
                tempTime = (tempTime * RelativeFrameRate() - 1) / RelativeFrameRate();
                targetAnimation[current.animationName].time = tempTime;
                current.SetTempPauseTime(tempTime);
            }
            else
            {
                tempTime = startTime;
                targetAnimation[current.animationName].time = startTime;
                current.SetTempPauseTime(tempTime);
            }
        }
        else
        {
            if (targetAnimation[current.animationName].time * RelativeFrameRate() - 1 >= (int)(startTime * RelativeFrameRate()))
            {
                targetAnimation[current.animationName].time = (targetAnimation[current.animationName].time * RelativeFrameRate() - 1) / RelativeFrameRate();
            }
            else
            {
                targetAnimation[current.animationName].time = startTime;
            }
        }
        if (autoPause)
        {
            StartCoroutine(DelayToPause());
        }
    }
    /// <summary>
    /// Waits one frame after a Play and seek, then reads the state's time back into the field and
    /// tempPauseTime and stops; the field is truncated to whole units even at rate 1.
    /// </summary>
    IEnumerator DelayToPause()
    {
        yield return null;
        UpdateCurrentTime((int)(RelativeFrameRate() * targetAnimation[current.animationName].time));
        current.SetTempPauseTime(targetAnimation[current.animationName].time);
        SetStop();
    }
    /// <summary>
    /// Runs one frame after StopAnimation's Play; rewrites the start time to both the state and
    /// tempPauseTime before stopping.
    /// </summary>
    IEnumerator DelayToStop()
    {
        yield return null;
        targetAnimation[current.animationName].time = float.Parse(startTimeInputField.text) / RelativeFrameRate();
        current.SetTempPauseTime(float.Parse(startTimeInputField.text) / RelativeFrameRate());
        SetStop();
        UpdateCurrentTime((int)(RelativeFrameRate() * targetAnimation[current.animationName].time));
    }
    private void SetPlay()
    {
        playBtn.image.sprite = pauseImg;
        targetAnimation.Play(current.animationName);
    }
    private void SetStop()
    {
        // Animation.Stop with no argument stops every state on the component, not only the current
        // one.
        targetAnimation.Stop();
        playBtn.image.sprite = playImg;
    }
    /// <summary>
    /// Toggles the heart image and stores its new visibility as the entry's like flag.
    /// </summary>
    private void LikeAnimation()
    {
        if (likeImg.IsActive())
        { likeImg.gameObject.SetActive(false); }
        else if (!likeImg.IsActive())
        { likeImg.gameObject.SetActive(true); }
        current.SetLikeIt(likeImg.IsActive());
        AnimationManager.SaveJSON();
    }
    private void ShowDetail()
    {
        // Each panel is flipped on its own, so two panels that start in the same state stay in the
        // same state.
        addAnimationObj.SetActive(addAnimationObj.activeSelf ? false : true);
        animationListObj.SetActive(animationListObj.activeSelf ? false : true);
    }
    /// <summary>
    /// The new entry plays the current state's animation over the range in the fields, converted to
    /// seconds at the current rate; the fields are then rewritten from the current entry.
    /// UpdateAnimation and SaveJSON run even when the name is empty.
    /// </summary>
    private void AddClip()
    {
        if (!string.IsNullOrEmpty(newAnimationName.text))
        {
            string newUID = AnimationManager.AddData(newAnimationName.text, current.animationName, float.Parse(startTimeInputField.text) / RelativeFrameRate(), float.Parse(endTimeInputField.text) / RelativeFrameRate(), RelativeFrameRate());
            AddAnimationItem(newUID, newAnimationName.text, float.Parse(startTimeInputField.text), float.Parse(endTimeInputField.text));
            // The option is added for the last entry, which keeps option order matching
            // animationList.
            Dropdown.OptionData option = new Dropdown.OptionData { text = AnimationManager.animationList[AnimationManager.animationList.Count - 1].clipName };
            animationName.options.Add(option);
            startTimeInputField.text = current.overrideFrameRate != 1 ? ((int)(current.startTime * RelativeFrameRate())).ToString() : (current.startTime * RelativeFrameRate()).ToString();
            endTimeInputField.text = current.overrideFrameRate != 1 ? ((int)(current.endTime * RelativeFrameRate())).ToString() : (current.endTime * RelativeFrameRate()).ToString();
            newAnimationName.text = "";
            if (AnimationManager.animationList.Count > 1)
            {
                delBtn.interactable = true;
            }
        }
        else
        {
            // An empty name recolours the outline to flag the missing name; no entry is added.
            Color tempColor = Color.red;
            ColorUtility.TryParseHtmlString("#F03D3D", out tempColor);
            newAnimationOutline.color = tempColor; 
        }
        AnimationManager.UpdateAnimation();
        AnimationManager.SaveJSON();
    }
    private void DelClip()
    {
        // The removed option is the selected one, which is the current entry's; the editor then
        // moves to entry 0. If the removed option was not at index 0, setting value to 0 also runs
        // ChangeAnimation through its still-attached listener.
        startTimeInputField.onEndEdit.RemoveListener(SetStartTime);
        endTimeInputField.onEndEdit.RemoveListener(SetEndTime);
        RemoveAnimationItem(current.uid);
        AnimationManager.animationList.Remove(current);
        animationName.options.Remove(animationName.options[animationName.value]);
        AnimationManager.SwitchCurrent(0, global::AnimationManager.SwitchMode.Immediate);
        current = AnimationManager.current;
        animationName.value = 0;
        animationName.RefreshShownValue();
        if (AnimationManager.animationList.Count < 2) { delBtn.interactable = false; }
        if (current.overrideFrameRate != 1)
        {
            startTimeInputField.text = ((int)(current.startTime * RelativeFrameRate())).ToString();
            endTimeInputField.text = ((int)(current.endTime * RelativeFrameRate())).ToString();
        }
        else
        {
            startTimeInputField.text = (current.startTime * RelativeFrameRate()).ToString();
            endTimeInputField.text = (current.endTime * RelativeFrameRate()).ToString();
        }
        startTimeInputField.onEndEdit.AddListener(SetStartTime);
        endTimeInputField.onEndEdit.AddListener(SetEndTime);
        AnimationManager.UpdateAnimation();
        AnimationManager.SaveJSON();
    }
    private void AddAnimationItem(string uid, string name, float startTime, float endTime)
    {
        // Clones the template item under animationListRoot and activates the copy; Setup is given
        // this editor, so the item can call SwitchAnimationByItem and SwitchAnimationClipName.
        AnimationItem tempItem = Instantiate(animationItem, animationItem.transform.position, animationItem.transform.rotation, animationListRoot.transform);
        tempItem.gameObject.SetActive(true);
        tempItem.Setup(uid, name, startTime, endTime, this);
        itemList.Add(tempItem);
    }
    private void UpdateAnimationItem(string uid, string name, float startTime, float endTime)
    {
        // Only the first item with the uid is updated; an unknown uid does nothing.
        for (int i = 0; i < itemList.Count; i++)
        {
            if (itemList[i].uid == uid)
            {
                itemList[i].Setup(uid, name, startTime, endTime, this);
                return;
            }
        }
    }
    private void RemoveAnimationItem(string uid)
    {
        for (int i = 0; i < itemList.Count; i++)
        {
            if (itemList[i].uid == uid)
            {
                Destroy(itemList[i].gameObject);
                itemList.Remove(itemList[i]);
            }
        }
    }
    /// <summary>
    /// The item's position in itemList is used as the dropdown index, so setting a different value
    /// runs ChangeAnimation for the matching entry.
    /// </summary>
    public void SwitchAnimationByItem(string uid)
    {
        for(int i = 0; i < itemList.Count; i++)
        {
            if(itemList[i].uid == uid)
            {
                animationName.value = i;
                return;
            }
        }
    }
    /// <summary>
    /// The same index renames the dropdown option and the entry in animationList, relying on all
    /// three lists sharing one order.
    /// </summary>
    public void SwitchAnimationClipName(string uid, string name)
    {
        for (int i = 0; i < itemList.Count; i++)
        {
            if (itemList[i].uid == uid)
            {
                animationName.options[i].text = name;
                animationName.RefreshShownValue();
                AnimationManager.animationList[i].SetClipName(name);
                break;
            }
        }
        AnimationManager.UpdateAnimation();
        AnimationManager.SaveJSON();
    }
    /// <summary>
    /// Member order matches the dropdown indexes handled by ChangeFrameRate and InitUI.
    /// </summary>
    public enum FrameRate
    {
        second,
        fps24,
        fps25,
        fps30,
        fps60
    }
    /// <summary>
    /// Redraws the bar and time field only while playing; when paused they keep what the handlers
    /// last wrote.
    /// </summary>
    private void Update()
    {
        if (targetAnimation == null || current == null) { return; }
        if (targetAnimation.isPlaying)
        {
            progressBar.fillAmount = (targetAnimation[current.animationName].time - current.startTime) / (current.endTime - current.startTime);
            if (current.overrideFrameRate != 1)
            {
                UpdateCurrentTime((int)(RelativeFrameRate() * targetAnimation[current.animationName].time));
            }
            else
            {
                UpdateCurrentTime(RelativeFrameRate() * targetAnimation[current.animationName].time);
            }
        }
    }
    IEnumerator YieldForUIRefresh()
    {
        yield return null;
        UpdateProgressBarItem();
    }
    private void UpdateProgressBarItem()
    {
        // Positions are pixels across the track width minus one handle width; e.g. length 4 s,
        // range 1 to 3 s, width 420 and handle 20 give 100 from the left and 100 from the right
        // for both the handles and the bar's edges.
        float minXPosition = current.startTime / targetAnimation[current.animationName].length * (progressBarContenter.rectTransform.rect.width - minProgressBarImage.rectTransform.sizeDelta.x);
        float maxXPosition = (targetAnimation[current.animationName].length - current.endTime) / targetAnimation[current.animationName].length * (progressBarContenter.rectTransform.rect.width - minProgressBarImage.rectTransform.sizeDelta.x);
        minProgressBarImage.rectTransform.anchoredPosition = new Vector2(minXPosition, 0);
        maxProgressBarImage.rectTransform.anchoredPosition = new Vector2(-maxXPosition, 0);
        progressBar.rectTransform.offsetMin = new Vector2(minXPosition, 0);
        progressBar.rectTransform.offsetMax = new Vector2(-maxXPosition, 0);
    }

    private void UpdateCurrentTime(float time)
    {
        // Shown as given; callers pass display units, truncated or not.
        currentTimeInputField.text = time.ToString();
    }

    private float RelativeFrameRate()
    {
        // 1 means the fields show seconds; any other value is frames per second. current must not
        // be null.
        return current.overrideFrameRate;
    }
    private void OnDestroy()
    {
        // Detaches the listeners added in AssignAction after the base cleanup.
        base.OnDestroy();
        startTimeInputField.onEndEdit.RemoveListener(SetStartTime);
        endTimeInputField.onEndEdit.RemoveListener(SetEndTime);
        currentTimeInputField.onEndEdit.RemoveListener(SetCurrentTime);
        animationName.onValueChanged.RemoveListener(ChangeAnimation);
        animationFrameRate.onValueChanged.RemoveListener(ChangeFrameRate);
        animationLoop.onValueChanged.RemoveListener(SetLoop);
        refreshBtn.onClick.RemoveListener(RefreshTimeline);
        playBtn.onClick.RemoveListener(PauseAnimation);
        stopBtn.onClick.RemoveListener(StopAnimation);
        nextFrameBtn.onClick.RemoveListener(MoveToNextFrame);
        lastFrameBtn.onClick.RemoveListener(MoveToLastFrame);
        likeBtn.onClick.RemoveListener(LikeAnimation);
        detialBtn.onClick.RemoveListener(ShowDetail);
    }
}
