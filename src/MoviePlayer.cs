/*
 * Plays a video from a URL with two VideoPlayer instances: one renders into a RenderTexture shown
 * by a RawImage, the other is used for audio. State is reported through Action callbacks. Start
 * builds placeholder textures, wires the player events and sets up the downloader. PlayURL refuses
 * to run until the downloader's setup callback has set isSetup. YouTube-style URLs are resolved by
 * the downloader into separate video and audio URLs, while other URLs go to both players directly.
 * Once both players are prepared, the first frame is shown and the status becomes Pause. Play,
 * Pause, Stop and SetProgress then move status between states, and FixedUpdate handles the end of
 * the clip.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;

public class MoviePlayer : MonoBehaviour, Behaviour.IMedia
{
    public enum VideoType
    {
        Unload,
        Loading,
        Error,
        UserVideo,
        Youtube
    }

    /// <summary>
    /// Stays Prepare until both players have prepared; IsPrepared simply tests for any other value.
    /// </summary>
    public Behaviour.IMedia.Status status { get; set; }

    /// <summary>
    /// Raised both from the video player's loopPointReached event and from FixedUpdate when
    /// playback comes within five frames of the end.
    /// </summary>
    public Action OnReachLoopEndPoint;
    public Action OnSetUp;
    public Action OnVideoInit;
    /// <summary>
    /// Carries the video texture's width and height once preparation has finished.
    /// </summary>
    public Action<Vector2> OnPrepare;
    public Action<Behaviour.IMedia.Status> OnVideoStatusChange;
    public Action<VideoType> OnVideoTypeChange;

    public Action<VideoType, float> OnVideoVolumeChange;

    public string originUrl;
    public VideoPlayer videoPlayer;
    /// <summary>
    /// For user videos it loads the same URL as videoPlayer; for YouTube it loads the separate
    /// audio URL. Volume is applied through this player only.
    /// </summary>
    public VideoPlayer audioPlayer;
    public RawImage rawImage;
    public GameObject loadingObj;
    /// <summary>
    /// Duration in seconds, -1 until known. The downloader supplies it for YouTube, and
    /// videoPlayer.length supplies it for user videos.
    /// </summary>
    public float duartion = -1;

    /// <summary>
    /// Doubles as display state: Unload, Loading and Error select a placeholder texture, while
    /// UserVideo and Youtube mean a source URL has been assigned.
    /// </summary>
    VideoType videoType;

    Texture2D defaultTexture;
    Texture2D loadingTexture;
    Texture2D errorTexture;
    RenderTexture renderTexture;

    VideoDownloader videoDownloader;
    bool isSetup;
   
    /// <summary>
    /// Applied to the audio player once both players are prepared.
    /// </summary>
    float volume = 1;
    /// <summary>
    /// False while a seek is pending. Meanwhile GetCurrentProgress returns seekTime instead of
    /// computing from the player time, and FixedUpdate skips its end check.
    /// </summary>
    bool isSeekCompleted;
    /// <summary>
    /// Set when a non-looping video pauses at its end. If playback resumes while still at the end,
    /// FixedUpdate then rewinds to frame 0 instead of pausing again.
    /// </summary>
    bool isReplay;
    bool isLoop;
    /// <summary>
    /// Position in seconds that Stop seeks to; the long cast drops the fraction, so 2.7 seeks to 2.
    /// </summary>
    float startPlayTime;
    /// <summary>
    /// Last progress (0 to 1) requested through SetProgress, or 0 after a loop rewind.
    /// </summary>
    [SerializeField] float seekTime;
    VideoDownloader.UrlVideoQuality videoQuality;
    private void Start()
    {
        videoDownloader = new VideoDownloader(videoQuality, false);
        status = Behaviour.IMedia.Status.Prepare;
        isSetup = false;

        SetUpTexture();
        SetDefaultTexture();
        SetUpVideoPlayer();
        // The downloader is set up last. Its callback sets isSetup and raises OnSetUp, and only
        // from then on does PlayURL start loading.
        SetUpDownloader();
    }

    /// <summary>
    /// The settings are stored and the loop flags pushed to both players before the isSetup check,
    /// so they are kept even when the call is refused.
    /// </summary>
    public void PlayURL(string _originUrl, float _volume = 1, bool _isLoop = true, float _startPlayTime = 0)
    {
        duartion = -1;
        startPlayTime = _startPlayTime;
        isLoop = _isLoop;
        originUrl = _originUrl;
        volume = _volume;
        videoPlayer.isLooping = isLoop;
        audioPlayer.isLooping = isLoop;

        if (!isSetup)
        {
            Debug.LogError("需要先初始化後才能撥放影片");
            return;
        }

        SetLoadingTexture();
        SetUpUrl();
    }


    #region ==================== Texture ====================

    void SetUpTexture()
    {
        videoType = VideoType.Unload;

        if (defaultTexture == null)
        {
            // Placeholders are 1x1 textures: default and error are opaque black, loading is fully
            // transparent.
            defaultTexture = new Texture2D(1, 1);
            defaultTexture.SetPixel(0, 0, Color.black);
            defaultTexture.Apply();
        }

        if (loadingTexture == null)
        {
            loadingTexture = new Texture2D(1, 1);
            loadingTexture.SetPixel(0, 0, new Color(0, 0, 0, 0));
            loadingTexture.Apply();
        }

        if (errorTexture == null)
        {
            errorTexture = new Texture2D(1, 1);
            errorTexture.SetPixel(0, 0, Color.black);
            errorTexture.Apply();
        }
    }

    void SetDefaultTexture()
    {
        // Each placeholder setter acts, and raises OnVideoTypeChange, only when videoType actually
        // changes.
        if (videoType != VideoType.Unload)
        {
            rawImage.texture = defaultTexture;
            videoType = VideoType.Unload;

            loadingObj.SetActive(false);
            rawImage.gameObject.SetActive(true);

            OnVideoTypeChange?.Invoke(videoType);
        }
    }

    void SetLoadingTexture()
    {
        if (videoType != VideoType.Loading)
        {
            rawImage.texture = loadingTexture;
            videoType = VideoType.Loading;
            // While loading, the loading object is shown and the RawImage is hidden.
            loadingObj.SetActive(true);
            rawImage.gameObject.SetActive(false);

            OnVideoTypeChange?.Invoke(videoType);
        }
    }

    void SetErrorTexture()
    {
        if (videoType != VideoType.Error)
        {
            rawImage.texture = errorTexture;
            videoType = VideoType.Error;

            loadingObj.SetActive(false);
            rawImage.gameObject.SetActive(true);

            OnVideoTypeChange?.Invoke(videoType);
        }
    }

    /// <summary>
    /// Has no change guard: every call, including each Play, raises OnVideoTypeChange with the
    /// current videoType.
    /// </summary>
    void SetRenderTexture()
    {
        rawImage.texture = renderTexture;

        loadingObj.SetActive(false);
        rawImage.gameObject.SetActive(true);

        OnVideoTypeChange?.Invoke(videoType);
    }

    #endregion

    #region ==================== Url ====================

    void SetUpDownloader()
    {
        videoDownloader.Setup(() =>
        {
            isSetup = true;
            OnSetUp?.Invoke();
        });
    }

    void SetUpUrl()
    {
        SetLoadingTexture();

        // The URL is classified by substring: any of these three fragments routes it through the
        // downloader, and any other string is played directly.
        if (originUrl.Contains("youtu.be/") || originUrl.Contains("www.youtube") || originUrl.Contains("youtube.com/embed/"))
        {
            // The success callback supplies separate video and audio URLs plus the duration, and
            // failure shows the error texture. Until it runs, videoType stays Loading.
            videoDownloader.SetUpOnlineVideoUrl(originUrl, (videoUrl, audioUrl, _duartion) =>
            {
                duartion = _duartion;
                videoType = VideoType.Youtube;
                videoPlayer.url = videoUrl;
                 audioPlayer.url = audioUrl;
                videoPlayer.Play();
                audioPlayer.Play();

            }, SetErrorTexture);
        }
        else
        {
            // The duration for this path is filled in later from videoPlayer.length in
            // VideoPrepared.
            videoType = VideoType.UserVideo;
            videoPlayer.url = originUrl;
            audioPlayer.url = originUrl;
            videoPlayer.Play();
            audioPlayer.Play();
        }
    }
    #endregion

    #region ==================== VideoPlayer ====================

    void SetUpVideoPlayer()
    {
        // Both players share the error and prepare handlers; only the video player reports loop
        // and seek events. renderTexture is still null here, and VideoPrepared creates it at the
        // video's size.
        videoPlayer.source = VideoSource.Url;
        videoPlayer.errorReceived += VideoErrorReceived;
        videoPlayer.loopPointReached += (VideoPlayer videoPlayer) =>
        {
            OnReachLoopEndPoint?.Invoke();
        };
        videoPlayer.prepareCompleted += VideoPrepared;
        videoPlayer.seekCompleted += SeekCompleted;
        videoPlayer.targetTexture = renderTexture;

        audioPlayer.source = VideoSource.Url;
        audioPlayer.errorReceived += VideoErrorReceived;
        audioPlayer.prepareCompleted += VideoPrepared;
    }

    /// <summary>
    /// An error from either player stops both and returns status to Prepare. A message containing
    /// the cannot-play text shows the error texture and is logged. Any other message shows the
    /// loading state and asks the downloader to retry originUrl, whatever the videoType.
    /// </summary>
    void VideoErrorReceived(VideoPlayer mVideoPlayer, string message)
    {
        if (videoPlayer.isPlaying)
        {
            videoPlayer.Stop();
        }


        if (audioPlayer.isPlaying)
            {
                audioPlayer.Stop();
            }

        status = Behaviour.IMedia.Status.Prepare;
        OnVideoStatusChange?.Invoke(status);


        if (message.Contains("VideoPlayer cannot play url"))
        {
            SetErrorTexture();

            LogFile.Instance.WriteLog("Error(4) : " + message, true);
        }
        else
        {
            SetLoadingTexture();
            videoDownloader.RetryDownloadYoutubeVideo(originUrl);
        }
    }

    /// <summary>
    /// Called once per player. Each player is paused as soon as it is prepared, and the final block
    /// runs only when both are.
    /// </summary>
    void VideoPrepared(VideoPlayer mVideoPlayer)
    {
        if (audioPlayer.isPrepared) 
        {
            audioPlayer.Pause();
        }

        if (videoPlayer.isPrepared)
        {
            // A previous texture is detached, released and destroyed before a new one is made at
            // the video's size with a 24-bit depth buffer.
            if (renderTexture != null)
            {
                videoPlayer.targetTexture = null;
                renderTexture.Release();
                Destroy(renderTexture);
            }
            renderTexture = new RenderTexture(videoPlayer.texture.width, videoPlayer.texture.height, 24);
            rawImage.texture = renderTexture;
            videoPlayer.targetTexture = renderTexture;

            videoPlayer.Pause();

            if(videoType == VideoType.UserVideo)
            {
                duartion = (float)videoPlayer.length;
            }
        }

        // Status is still Prepare at this point, so Play only shows the render texture and
        // re-reports Prepare while the players stay paused. Seeking both to 0.1 s brings up a
        // frame. One frame later, status becomes Pause, OnPrepare reports the size, and
        // isSeekCompleted is set.
        if (audioPlayer.isPrepared &&
            videoPlayer.isPrepared)
        {
            SetVolume(volume);
            Play();
            SetRenderTexture();
            OnVideoInit?.Invoke();
            videoPlayer.time = 0.1f;
            audioPlayer.time = 0.1f;
            StartCoroutine(WaitForUIUpdate(() =>
            {
                Pause();
                status = Behaviour.IMedia.Status.Pause;
                OnVideoStatusChange?.Invoke(status);
                OnPrepare?.Invoke(new Vector2(videoPlayer.texture.width, videoPlayer.texture.height));
                isSeekCompleted = true;
            }));
        }
    }

    /// <summary>
    /// Waits two frames after the seek event before marking the seek as complete.
    /// </summary>
    void SeekCompleted(VideoPlayer mVideoPlayer)
    {
        StartCoroutine(WaitForUIUpdate(() =>
        {
            StartCoroutine(WaitForUIUpdate(() =>
            {
                isSeekCompleted = true;
            }));
        }));
    }

    /// <summary>
    /// True once a source URL has been assigned, which happens before preparation finishes.
    /// </summary>
    public bool VideoValiable()
    {
        return videoType == VideoType.UserVideo || videoType == VideoType.Youtube;
    }

    public bool IsPlaying()
    {
        return status == Behaviour.IMedia.Status.Play;
    }

    public bool IsPrepared()
    {
        return status != Behaviour.IMedia.Status.Prepare;
    }

    public bool IsSeekCompleted()
    {
        return isSeekCompleted;
    }

    /// <summary>
    /// True within the last five frames: with frameCount 300, frame 296 gives 4 (true) and frame
    /// 295 gives 5 (false). Any other videoType returns false.
    /// </summary>
    public bool IsReachLoopEndPoint()
    {
        if (videoType == VideoType.UserVideo)
        {
            return (videoPlayer.frameCount - (ulong)videoPlayer.frame) < 5 &&
                (ulong)videoPlayer.frame <= videoPlayer.frameCount;
        }
        else if (videoType == VideoType.Youtube)
        {
            return (videoPlayer.frameCount - (ulong)videoPlayer.frame) < 5 &&
            (ulong)videoPlayer.frame <= videoPlayer.frameCount;
        }

        return false;
    }

    /// <summary>
    /// From Pause or Stop, both players start and status becomes Play. In Play nothing changes
    /// apart from SetRenderTexture. In Prepare it only logs and re-reports the status.
    /// </summary>
    public void Play()
    {
        if (videoType == VideoType.Unload ||
            videoType == VideoType.Error)
        {
            Debug.Log("影片載入異常或尚未載入，無法呼叫開始撥放方法");
            return;
        }
        SetRenderTexture();

        if (status == Behaviour.IMedia.Status.Pause ||
            status == Behaviour.IMedia.Status.Stop)
        {
            videoPlayer.Play();
            audioPlayer.Play();
            status = Behaviour.IMedia.Status.Play;
            OnVideoStatusChange?.Invoke(status);
        }
        else if (status == Behaviour.IMedia.Status.Prepare)
        {
            Debug.Log("影片載入異常或尚未載入，無法呼叫開始撥放方法");
            OnVideoStatusChange?.Invoke(status);
        }
    }

    public void Pause()
    {
        if (videoType == VideoType.Unload ||
            videoType == VideoType.Error)
        {
            Debug.Log("影片載入異常或尚未載入，無法呼叫暫停撥放方法");
            return;
        }

        if (status == Behaviour.IMedia.Status.Play)
        {
            videoPlayer.Pause();
            audioPlayer.Pause();
            status = Behaviour.IMedia.Status.Pause;

            OnVideoStatusChange?.Invoke(status);
        }
        else if (status == Behaviour.IMedia.Status.Prepare)
        {
            Debug.Log("影片載入異常或尚未載入，無法呼叫暫停撥放方法");
            OnVideoStatusChange?.Invoke(status);
        }
    }

    /// <summary>
    /// From Pause or Stop, both players seek to startPlayTime, play for one frame so that frame is
    /// shown, then pause with status Stop. From Play they seek and pause at once.
    /// </summary>
    public void Stop()
    {
        if (videoType == VideoType.Unload ||
            videoType == VideoType.Error)
        {
            Debug.Log("影片載入異常或尚未載入，無法呼叫停止撥放方法");
            OnVideoStatusChange?.Invoke(status);
            return;
        }

        if (status == Behaviour.IMedia.Status.Pause ||
            status == Behaviour.IMedia.Status.Stop)
        {
            videoPlayer.time = (long)startPlayTime;
            audioPlayer.time = (long)startPlayTime;

            videoPlayer.Play();
            audioPlayer.Play();

            StartCoroutine(WaitForUIUpdate(() =>
            {
                videoPlayer.Pause();
                audioPlayer.Pause();
                status = Behaviour.IMedia.Status.Stop;
                OnVideoStatusChange?.Invoke(status);
            }));

        }
        else if (status == Behaviour.IMedia.Status.Play)
        {
            videoPlayer.time = (long)startPlayTime;
            audioPlayer.time = (long)startPlayTime;
            videoPlayer.Pause();
            audioPlayer.Pause();

            status = Behaviour.IMedia.Status.Stop;
            OnVideoStatusChange?.Invoke(status);
        }
        else if (status == Behaviour.IMedia.Status.Prepare)
        {
            Debug.Log("影片載入異常或尚未載入，無法呼叫停止撥放方法");
            OnVideoStatusChange?.Invoke(status);
        }
    }

    public void SetVolume(float _volume)
    {
        volume = _volume;
        // Sets audio track 0 of the audio player only; the video player's audio is not changed
        // here.
        audioPlayer.SetDirectAudioVolume(0, volume);
        OnVideoVolumeChange?.Invoke(videoType, volume);
    }

    public float GetVolume()
    {
        // Reads the level back from the audio player rather than from the stored field.
        return audioPlayer.GetDirectAudioVolume(0);
    }

    /// <summary>
    /// Returns -1 without a ready source, and seekTime while a seek is pending. Otherwise it
    /// returns time divided by duration: 30 s of 120 s gives 0.25, and a duration of 0 gives 0.
    /// </summary>
    public float GetCurrentProgress()
    {
        if (videoType == VideoType.Unload ||
            videoType == VideoType.Error ||
            videoType == VideoType.Loading)
        {
            Debug.Log("試圖於錯誤狀態詢問影片資訊，當前狀態 : " + videoType);
            return -1;
        }

        if (isSeekCompleted)
        {
            if(duartion == 0)
            {
                return 0;
            }
            return (float)(videoPlayer.time / duartion);
        }
        else
        {
            return seekTime;
        }
    }
    // Progress 0~1
    public void SetProgress(float progress)
    {
        // The pending-seek flag and seekTime are set before the state checks below.
        isSeekCompleted = false;
        seekTime = progress;

        if (videoType == VideoType.Unload ||
            videoType == VideoType.Error)
        {
            Debug.Log("影片載入異常或尚未載入，無法呼叫設定進度方法");
            return;
        }

        if (status == Behaviour.IMedia.Status.Pause ||
            status == Behaviour.IMedia.Status.Stop)
        {
            // The target time is progress times duration cut to whole seconds: 0.5 of 125 s seeks
            // to 62 s. The players play for one frame and then pause, so a call made from Stop
            // ends in Pause.
            videoPlayer.time = (long)( progress * duartion);
            audioPlayer.time = (long)( progress * duartion);

            Play();
            StartCoroutine(WaitForUIUpdate(() =>
            {
                Pause();

            }));
        }
        else if (status == Behaviour.IMedia.Status.Play)
        {
            videoPlayer.time = (long)(progress  * duartion);
            audioPlayer.time = (long)(progress * duartion);
        }
        else if (status == Behaviour.IMedia.Status.Prepare)
        {
            Debug.Log("影片載入異常或尚未載入，無法呼叫設定進度方法");
        }
    }

    public void SetLoop(bool _isLoop)
    {
        isLoop = _isLoop;
        videoPlayer.isLooping = isLoop;
        audioPlayer.isLooping = isLoop;
    }

    IEnumerator WaitForUIUpdate(Action callback)
    {
        yield return null;
        callback();
    }

    #endregion

    /// <summary>
    /// Runs only while playing, with frames known and no seek pending. When looping, both players
    /// rewind to frame 0 and OnReachLoopEndPoint is raised. When not looping, the first arrival at
    /// the end pauses and sets isReplay. Reaching the end again while isReplay is still set rewinds
    /// to frame 0.
    /// </summary>
    private void FixedUpdate()
    {
        if (status == Behaviour.IMedia.Status.Play &&
            videoPlayer.frameCount > 0 &&
            isSeekCompleted)
        {
            if (IsReachLoopEndPoint())
            {
                if (isLoop)
                {
                    isSeekCompleted = false;
                    seekTime = 0;
                    // Setting the frame seeks, and the seekCompleted handler sets isSeekCompleted
                    // back to true two frames later.
                    videoPlayer.frame = 0;
                    audioPlayer.frame = 0;
                    OnReachLoopEndPoint?.Invoke();
                }
                else
                {
                    if (isReplay)
                    {
                        isReplay = false;
                        isSeekCompleted = false;
                        seekTime = 0;
                        videoPlayer.frame = 0;
                        audioPlayer.frame = 0;
                    }
                    else
                    {
                        isReplay = true;
                        Pause();
                        OnReachLoopEndPoint?.Invoke();
                    }
                }
            }
            else
            {
                isReplay = false;
            }
        }
    }
}
