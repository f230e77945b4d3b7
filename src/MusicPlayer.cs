/*
 * Wraps an AudioSource for one clip and tracks its play state for the IMedia interface. SetUp must
 * run first: it adds the AudioSource, picks the per-frame handler by audio type and sets isInit,
 * which Update waits for. For MP3, that handler ends or loops playback at the given length. For
 * all types, it restores the playback time saved in OnDisable. Update also resumes playback a
 * short delay after an application pause.
 */
using UnityEngine;
using UnityEngine.Audio;
using System;
using Behaviour;
using Newtonsoft.Json.Linq;

public class MusicPlayer : MonoBehaviour, IMedia
{
    public AudioSource musicSource;
    public AudioClip clip;
    public IMedia.Status status { get; set; }
    private bool isInit;//元件是否完成初始化
    private bool isEnable;
    private float musicSourceTime;
    public bool autoPlayWhenEnable = true;
    private Action OnUpdate;
    public double audioLength;
    private float delayTime = 1f;//OnApplicationFocus後延遲多久再播放
    private bool focusPause = false;
    private float time = 0;


    /// <summary>
    /// 初始化
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="audioType"></param>
    /// <param name="audioclip"></param>
    /// <param name="_audioLength"></param>
    /// <param name="volume"></param>
    public void SetUp(GameObject obj, AudioType audioType, AudioClip audioclip, double _audioLength, float volume, bool isLoop)
    {
        clip = audioclip;

        // Only MPEG, OGGVORBIS and WAV assign OnUpdate; MPEG takes the length from the caller, the
        // others from the clip itself.
        switch (audioType)
        {
            case AudioType.MPEG:
                audioLength = _audioLength;
                OnUpdate = MP3Action;
                break;
            case AudioType.OGGVORBIS:
            case AudioType.WAV:
                audioLength = audioclip.length;
                OnUpdate = MusicAction;
                break;
        }

        musicSource = obj.AddComponent<AudioSource>();
        musicSource.clip = audioclip;
        musicSource.loop = isLoop;
        musicSource.volume = volume;
        musicSource.playOnAwake = false;
        // Cleared so that OnEnable after setup does not start playback by itself.
        autoPlayWhenEnable = false;
        status = IMedia.Status.Stop;
        isInit = true;
    }

    public void Play()
    {
        if (musicSource != null && !musicSource.isPlaying)
        {
            musicSource.Play();
        }
        // The status changes even when there is no AudioSource yet, and likewise in Stop and
        // Pause.
        status = IMedia.Status.Play;
    }

    public void Stop()
    {
        if (musicSource != null && musicSource.isPlaying)
        {
            musicSource.Stop();
        }
        status = IMedia.Status.Stop;
    }


    public void Pause()
    {
        if (musicSource != null && musicSource.isPlaying)
        {
            musicSource.Pause();
        }
        status = IMedia.Status.Pause;
    }

    /// <summary>
    /// 播放mp3時的每幀更新
    /// </summary>
    void MP3Action()
    {
        // Looping is done here by rewinding to 0 once the position reaches audioLength; for
        // example, a length of 30 restarts playback when the source time reaches 30 seconds.
        if (musicSource.time >= audioLength)
        {
            if (musicSource.loop)
            {
                Pause();
                musicSource.time = 0;
                Play();
            }
            else
            {
                Stop();
            }
        }
        MusicAction();
    }

    /// <summary>
    /// 播放wav、ogg時的每幀更新
    /// </summary>
    void MusicAction()
    {
        //重啟時 移動游標到指定位置
        if (isEnable && musicSource.isPlaying)
        {
            // Runs once after each enable, on the first frame the source is playing, restoring the
            // position saved in OnDisable.
            musicSource.time = musicSourceTime;
            isEnable = false;
        }
    }

    void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            // Playback that was running starts again delayTime seconds after the pause; the countdown runs in
            // Update.
            time = 0;
            // Stays true if a resume is already pending, so a second pause does not cancel it.
            focusPause = focusPause || status == IMedia.Status.Play;
            Pause();
        }
    }

    void OnDestroy()
    {
        // The clip given to SetUp is destroyed together with this player.
        if (clip)
        {
            Destroy(clip);
        }
    }

    void OnDisable()
    {
        if (musicSource != null)
        {
            musicSourceTime = musicSource.time;
        }
    }

    void OnEnable()
    {
        if (autoPlayWhenEnable)
        {
            Play();
        }
        isEnable = true;
    }

    void Update()
    {
        //初始化完成才開始update
        if (!isInit)
        {
            return;
        }
        OnUpdate.Invoke();
        if (focusPause)
        {
            time += Time.deltaTime;
            if (time >= delayTime)
            {
                time = 0;
                focusPause = false;
                Play();
            }
        }
    }

    public JObject ToJSON()
    {
        JObject jObject = new JObject();
        jObject.Add("volume", musicSource.volume);
        jObject.Add("is_loop", musicSource.loop);
        return jObject;
    }
}
