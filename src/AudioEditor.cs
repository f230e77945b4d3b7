/*
 * Foldable panel that plays, pauses, rewinds, loops, sets the volume of and seeks the audio of the
 * first selected object. Start looks up the object and its MusicPlayer and only when both exist
 * fills the UI and wires the controls. Update keeps the play sprite and progress bar in step with
 * the AudioSource each frame. The isDrag flag, set between pointer down and up on the progress
 * slider, stops Update from overwriting the user's seek.
 */
using I2.Loc;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR;

/// <summary>
/// 音频简易编辑器
/// 修改整个场景中的音频
/// </summary>
public class AudioEditor : CanFoldEditor
{
    public GameObject target;//目标物体
    public MusicPlayer targetAudio; //目标物体的音频
    public SliderPlus progressSlider;//进度条
    public Button playBtn;//播放按钮
    public Button retrieveBtn;//重播按钮
    public Toggle loopBtn;//循环播放
    public Slider volumeSlider;//音量滑块
    public Sprite playImg;//播放图片
    public Sprite pauseImg;//暂停图片

    /// <summary>
    /// True between pointer down and pointer up on the progress slider.
    /// </summary>
    private bool isDrag;

    protected override void Start()
    {
        base.Start();
        GetTargetObj();
        // Without a target or a MusicPlayer, no control gets a listener and the UI keeps its
        // defaults.
        if (target != null && targetAudio != null)
        {
            InitUI();
            AssignAction();
        }
    }

    private void GetTargetObj()
    {
        // Takes the first object of the engine selection; the MusicPlayer may sit on it or on any
        // child.
        target = Engine.EngineSelection.Objects[0];        
        if (target)
        {
            targetAudio = target.GetComponentInChildren<MusicPlayer>();            
        }       
    }

    /// <summary>
    /// 初始化UI
    /// </summary>
    private void InitUI()
    {
        // Progress is a 0–1 fraction of playback time over audioLength; e.g. 30 seconds into a
        // 120-second clip gives 0.25.
        progressSlider.value = (float) (targetAudio.musicSource.time/ targetAudio.audioLength);//进度条
        volumeSlider.value = targetAudio.musicSource.volume;//音量滑块
        //音频是否被点击事件触发
        int count = TriggerBroker.Instance.clickTrigger.clickEvents.Where(item => item.objID == target.GetComponent<ObjTag>().objectData.generalAttr.obj_id).Count();
        // When any click event is attached to this object, looping is switched off and the loop
        // toggle is locked.
        if (count > 0)
        {            
            if (targetAudio.musicSource.loop)
            {
                targetAudio.musicSource.loop = false;                
            }
            loopBtn.interactable = false;            
        }       
        // Set after the possible forced change, so the toggle shows the loop state actually in
        // effect.
        loopBtn.isOn = targetAudio.musicSource.loop;//循环播放
    }

    private void AssignAction()
    {
        
        // Toggles on isPlaying; the button shows the play image while paused and the pause image
        // while playing.
        playBtn.onClick.AddListener(()=> {
            if (targetAudio.musicSource.isPlaying)
            {                
                targetAudio.musicSource.Pause();
                playBtn.image.sprite = playImg;
            }
            else
            {                
                targetAudio.musicSource.Play();
                playBtn.image.sprite = pauseImg;
            }
        });

        retrieveBtn.onClick.AddListener(()=> {
            //重置时间和进度条并暂停
            targetAudio.musicSource.time = 0;
            // Rewinds and pauses at once; Update then sees playback stopped and swaps in the play
            // image.
            progressSlider.value = 0;            
            targetAudio.musicSource.Pause();            
        });

        loopBtn.onValueChanged.AddListener((bool value)=> {
            targetAudio.musicSource.loop = value;
        });

        volumeSlider.onValueChanged.AddListener((float value)=> {
            targetAudio.musicSource.volume = value;            
        });

        //进度条开始拖动事件
        progressSlider.OnPointDown += OnProgressBtnPressed;
        //进度条拖动结束事件
        progressSlider.OnPointUp += OnProgressBtnRelease;
    }


    /// <summary>
    /// 音频播放UI刷新
    /// </summary>
    private void Update()
    {
        // Skipped entirely while dragging, so the slider keeps the value the user is moving it to.
        if (targetAudio != null && !isDrag)
        {
            if (targetAudio.musicSource.isPlaying)
            {
                if (playBtn.image.sprite != pauseImg)
                {
                    playBtn.image.sprite = pauseImg;
                }
                // Only while playing is progress updated; a paused clip leaves the slider where it
                // is.
                progressSlider.value = (float)(targetAudio.musicSource.time / targetAudio.audioLength);
            }
            else if (playBtn.image.sprite != playImg)
            {
                playBtn.image.sprite = playImg;
            }                            
        }
    }

    /// <summary>
    /// 拖动开始
    /// </summary>
    private void OnProgressBtnPressed()
    { 
        isDrag = true;
    }

    /// <summary>
    /// 拖动结束根据拖动的值设置进度
    /// </summary>
    private void OnProgressBtnRelease()
    {        
        isDrag = false;
        // Seeks to the fraction chosen on the slider; e.g. value 0.5 on a 120-second clip sets
        // time to 60.
        targetAudio.musicSource.time = (float)(targetAudio.audioLength * progressSlider.value);  
    }    
}
