/*
 * Plays a panoramic video as the skybox by driving two VideoPlayer components on the same object.
 * One renders the picture into a RenderTexture with sound off; the other plays the separate audio
 * stream directly. Setup creates the players and the VideoDownloader, shows the loading texture
 * and starts the downloader, and PlayUrl only proceeds once that setup callback has set isSetup.
 * PlayUrl resolves the address and starts both players. VideoPrepared pauses each player as it
 * becomes ready and, once both are, puts the RenderTexture on the skybox. FixedUpdate pulls the
 * picture back to the audio frame when it runs ahead and rewinds both players to startPlayTime
 * near the end.
 */
using System;
using UnityEngine;
using UnityEngine.Video;

public class VideoSkybox : MonoBehaviour
{
    public enum SkyboxType
    {
        Default,
        Loading,
        Error,
        Panoramic,
    }

    public enum VideoStatus
    {
        Unload,
        Playing,
        Pause,
        Stop
    }


    /// <summary>
    /// Guards the texture setters: each changes the shader only when the recorded type differs, so
    /// repeating a call leaves the material alone.
    /// </summary>
    public SkyboxType skyboxType;

    //影像狀態
    public VideoStatus videoStatus;

    //音訊狀態
    public VideoStatus audioStatus;


    //原始url
    private string originUrl;

    //影像   
    private VideoPlayer videoPlayer;

    //音訊Player
    private VideoPlayer audioPlayer;

    //天空盒子
    public Material skyboxMat;

    //shader名稱
    public string shaderName;


    //Loading Texture
    private Texture2D loadingTex;

    //Error Texture
    private Texture2D errorTex;

    //RenderTexture
    private RenderTexture renderTexture;


    //下載關閉事件
    public Action downloadCompleteEvent;

    //Video Downloader完成事件
    public Action OnSetUpComplete;

    //紀錄影片時長
    private float videoDuration;

    //store video start play time
    private float startPlayTime;

    //影像每秒幾幀
    private float frameRate;

    /// <summary>
    /// Set when FixedUpdate rewinds near the end so the rewind fires once; cleared once playback is
    /// back within the first second after startPlayTime.
    /// </summary>
    private bool isPauseForReplay;

    //設定Downloader之狀態
    private bool isSetup;

    //影像下載器
    private VideoDownloader videoDownloader;

    //初始化
    public void Setup(Material mat, string shadName)
    {
        skyboxMat = mat;
        shaderName = shadName;

        // Becomes true in the downloader's setup callback, which runs synchronously within
        // SetUpDownloader at the end of this method.
        isSetup = false;
        
        //初始化影像下載器
        videoDownloader = new VideoDownloader(VideoDownloader.UrlVideoQuality.FULLHD , true);

        videoStatus = VideoStatus.Unload;
        audioStatus = VideoStatus.Unload;

        //取得Loading Texture
        loadingTex = Resources.Load("Image/VideoSkyboxLoading/Loading1") as Texture2D;

        //取得Error Texture
        errorTex = Resources.Load("Image/VideoSkyboxLoading/Error") as Texture2D;

        // The parameterless call creates both players, then the loading texture is shown. The
        // overloads remove each handler before adding it, so each player still has one
        // subscription per event. SetUpDownloader goes last because its callback reports
        // completion.
        SetUpVideoPlayer();
        SetLoadingSkybox();
        SetUpVideoPlayer(videoPlayer);
        SetUpVideoPlayer(audioPlayer);
        SetUpDownloader();
    }

    //初始化Video Player
    private void SetUpVideoPlayer()
    {
        //設定Video Player
        videoPlayer = this.gameObject.AddComponent<VideoPlayer>();
        videoPlayer.source = VideoSource.Url;
        videoPlayer.isLooping = false;
        videoPlayer.waitForFirstFrame = true;
        videoPlayer.skipOnDrop = true;
        // The picture goes to a RenderTexture with sound off; on first setup renderTexture is
        // still null here and is assigned in SetUpTexture once the video size is known.
        videoPlayer.renderMode = VideoRenderMode.RenderTexture;
        videoPlayer.aspectRatio = VideoAspectRatio.FitInside;
        videoPlayer.audioOutputMode = VideoAudioOutputMode.None;
        videoPlayer.errorReceived += VideoErrorReceived;
        videoPlayer.prepareCompleted += VideoPrepared;

        //設定Video Player Target
        videoPlayer.targetTexture = renderTexture;

        //設定Audio Player
        audioPlayer = this.gameObject.AddComponent<VideoPlayer>();
        audioPlayer.source = VideoSource.Url;
        audioPlayer.isLooping = false;
        audioPlayer.waitForFirstFrame = true;
        audioPlayer.skipOnDrop = true;
        audioPlayer.renderMode = VideoRenderMode.RenderTexture;
        audioPlayer.aspectRatio = VideoAspectRatio.NoScaling;
        // This player supplies only sound, through direct output track 0, which SetVolume and
        // GetVolume use.
        audioPlayer.audioOutputMode = VideoAudioOutputMode.Direct;
        audioPlayer.errorReceived += VideoErrorReceived;
        audioPlayer.prepareCompleted += VideoPrepared;
    }

    //設定天空盒子Loading
    private void SetLoadingSkybox()
    {
        // Switches to Skybox/Panoramic with the loading texture, only when the skybox is not
        // already showing loading.
        if (skyboxType != SkyboxType.Loading)
        {
            this.skyboxMat.shader = Shader.Find("Skybox/Panoramic");
            if (skyboxMat.HasProperty("_MainTex"))
            {
                skyboxMat.SetTexture("_MainTex", loadingTex);
            }
            skyboxType = SkyboxType.Loading;
        }
    }

    //設定天空盒子Error
    private void SetErrorSkybox()
    {
        if(skyboxType != SkyboxType.Error)
        {
            skyboxMat.shader = Shader.Find("Skybox/Panoramic");
            if (skyboxMat.HasProperty("_MainTex"))
            {
                skyboxMat.SetTexture("_MainTex", errorTex);
            }
            skyboxType = SkyboxType.Error;
        }
    }

    //設定全景天空盒子
    private void SetPanoramicSkybox()
    {
        // Uses the shader named by shaderName and binds the RenderTexture to _MainTex, or to _Tex
        // if the shader lacks _MainTex; without a RenderTexture it only logs.
        if (renderTexture != null)
        {
            if (skyboxType != SkyboxType.Panoramic)
            {
                this.skyboxMat.shader = Shader.Find(shaderName);
                if (skyboxMat.HasProperty("_MainTex"))
                {
                    skyboxMat.SetTexture("_MainTex", renderTexture);
                }
                else if (skyboxMat.HasProperty("_Tex"))
                {
                    skyboxMat.SetTexture("_Tex", renderTexture);
                }

                skyboxType = SkyboxType.Panoramic;
            }
        }
        else
        {
            LogFile.Instance.WriteLog("RenderTexture 尚未初始化", true);
        }
    }

    //設定Texture
    private void SetUpTexture()
    {
        // Sized from the first prepared video texture, with a 16-bit depth buffer; later urls keep
        // this texture whatever their size.
        if (renderTexture == null)
        {
            renderTexture = new RenderTexture(videoPlayer.texture.width,
                videoPlayer.texture.height, 16, RenderTextureFormat.ARGB32);
        }

        videoPlayer.targetTexture = renderTexture;
    }

    //設定Video Player
    private void SetUpVideoPlayer(VideoPlayer mVideoPlayer)
    {
        mVideoPlayer.source = VideoSource.Url;
        mVideoPlayer.skipOnDrop = true;
        mVideoPlayer.errorReceived -= VideoErrorReceived;
        mVideoPlayer.errorReceived += VideoErrorReceived;
        mVideoPlayer.prepareCompleted -= VideoPrepared;
        mVideoPlayer.prepareCompleted += VideoPrepared;
    }

    //判斷Video是否有錯誤
    private void VideoErrorReceived(VideoPlayer mVideoPlayer, string message)
    {
        // Every player error stops playback first. A "cannot play url" message shows the error
        // texture and logs. Any other error shows loading and asks the downloader to repeat the
        // lookup for originUrl, which counts toward its retry limit.
        StopVideo();
        if (message.Contains("VideoPlayer cannot play url"))
        {
            SetErrorSkybox();
            LogFile.Instance.WriteLog("Error(5) : " + message, true);
        }
        else
        {
            SetLoadingSkybox();
            videoDownloader.RetryDownloadYoutubeVideo(originUrl);
        }
    }

    //Video可以播放
    private void VideoPrepared(VideoPlayer mVideoPlayer)
    {
        // Fires once per player, so it runs at least twice per url. The texture swap and
        // downloadCompleteEvent happen on any call where both players report prepared.
        if (audioPlayer.isPrepared)
        {
            audioPlayer.Pause();
        }

        if (videoPlayer.isPrepared)
        {
            // Local files take their length from the player; for online links the length came from
            // the stream url, or from the player when the url carries none.
            if (!originUrl.Contains("http") || videoDuration == 0)
            {
                videoDuration = (float)videoPlayer.length;
            }
            // Floored so that the frame arithmetic in FixedUpdate and StopVideo uses a whole rate;
            // 29.97 becomes 29.
            frameRate = Mathf.Floor(videoPlayer.frameRate);
            videoPlayer.Pause();
        }

        if (audioPlayer.isPrepared && videoPlayer.isPrepared)
        {
            SetUpTexture();
            SetPanoramicSkybox();
            downloadCompleteEvent?.Invoke();
        }
    }

    //設定影像下載器
    private void SetUpDownloader()
    {
        // Runs synchronously inside videoDownloader.Setup, then notifies OnSetUpComplete.
        videoDownloader.Setup(() => {

            isSetup = true;
            OnSetUpComplete.Invoke();
            
        });
    }


    //播放影像網址
    public void PlayUrl(string url, string shadName)
    {
        //設定shader
        shaderName = shadName;
        // SetShader binds renderTexture, which is null before the first prepare; names other than
        // Panoramic and Fourpiece leave the shader as it is.
        SetShader(shaderName);

        originUrl = url;
        // originUrl is stored even when setup is unfinished, but then this call returns without
        // starting playback.
        if (!isSetup)
        {
            return;
        }
        SetLoadingSkybox();
        if (originUrl.Contains("http"))
        {
            // startPlayTime comes from the original address and videoDuration from the resolved
            // stream's dur value; when that is 0, VideoPrepared takes the player's length instead.
            videoDownloader.SetUpOnlineVideoUrl(originUrl, (videoUrl, audioUrl, duartion) =>
            {
                //影片開始時間
                startPlayTime = videoDownloader.GetstartPlayTime(originUrl);
                frameRate = 0;

                //影片時長
                videoDuration = videoDownloader.GetVideoDuration(videoUrl);


                videoPlayer.url = videoUrl;
                audioPlayer.url = audioUrl;
                PlayVideo();
            }, () =>
            {
                SetErrorSkybox();
            });
        }
        else
        {
            videoDownloader.SetUpLoaclVideoUrl(originUrl, (videoUrl, audioUrl, duartion) =>
            {
                // A local file always starts from 0 and takes its length from the player in
                // VideoPrepared.
                startPlayTime = 0;
                frameRate = 0;
                videoPlayer.url = videoUrl;
                audioPlayer.url = audioUrl;
                PlayVideo();
            }, () =>
            {
                SetErrorSkybox();
            });
        }
    }


    //定時更新
    private void FixedUpdate()
    {
        // Skipped entirely while stopped, which covers the time after StopVideo or a player error.
        if (videoStatus == VideoStatus.Stop)
        {
            return;
        }

        if (videoPlayer.isPlaying)
        {
            // If the picture runs ahead of the audio by more than a quarter of the frame rate
            // (more than 7 frames at 29 fps, since 29 / 4 = 7.25), it jumps back to the audio
            // frame; a picture that lags is not moved.
            if (videoPlayer.frame - audioPlayer.frame > (frameRate / 4))
            {
                videoPlayer.frame = audioPlayer.frame;
            }
        }

        // Within 10 frames of videoDuration × frameRate, both players seek to startPlayTime and
        // play again; 60 s at 30 fps gives 1800, so the rewind fires past frame 1790.
        if (videoPlayer.frame > 0 && videoPlayer.frame > (videoDuration * frameRate) - 10 && !isPauseForReplay)
        {
            isPauseForReplay = true;
            audioPlayer.time = startPlayTime;
            videoPlayer.time = startPlayTime;
            PlayVideo();
        }

        // The limit truncates the rate and startPlayTime + 1 to whole numbers; at 30 fps with a
        // 5.5 s start, it is 30 × 6 = 180.
        if (videoPlayer.frame < ((long)frameRate) * (long)(startPlayTime + 1) 
            && isPauseForReplay && videoPlayer.isPlaying)
        {
            isPauseForReplay = false;
        }
    }


    //設定影片顯示方法
    public void SetShader(string shaderName)
    {
        // Panoramic and Fourpiece each bind renderTexture to the property that their shader reads.
        switch (shaderName)
        {
            case "Panoramic":
                skyboxMat.shader = Shader.Find("Skybox/Panoramic");
                skyboxMat.SetTexture("_MainTex", renderTexture);
                break;
            case "Fourpiece":
                skyboxMat.shader = Shader.Find("Skybox/Equi-Angular Cubemap Panorama");
                skyboxMat.SetTexture("_Tex", renderTexture);
                break;
        }
    }

    //取得現在影片顯示方法
    public string GetShaderName()
    {
        return skyboxMat.shader.name;
    }

    //設定音量
    public void SetVolume(float value)
    {
        if (audioPlayer != null)
        {
            // Track 0 is the direct audio output enabled on the audio player in SetUpVideoPlayer.
            audioPlayer.SetDirectAudioVolume(0, value);
        }
    }

    //取得音量
    public float GetVolume()
    {
        return audioPlayer.GetDirectAudioVolume(0);
    }

    //設定進度
    public void SetProgress(float value)
    {
        if (videoPlayer != null)
        {
            // value is a fraction of the length, and the length is frameCount / frameRate rounded
            // to whole seconds. 1800 frames at 29.97 fps gives 60.06, rounded to 60, so 0.5 seeks
            // to 30 s.
            videoPlayer.time = Mathf.RoundToInt(videoPlayer.frameCount / (float)videoPlayer.frameRate) * value;
        }

        if (audioPlayer != null)
        {
            audioPlayer.time = Mathf.RoundToInt(audioPlayer.frameCount / (float)audioPlayer.frameRate) * value;
        }
    }

    //回傳進度
    public float GetProgress()
    {
        // Reverses SetProgress using the audio player's time and the same rounded length.
        return (float)audioPlayer.time / Mathf.RoundToInt(audioPlayer.frameCount / (float)audioPlayer.frameRate);
    }

    //播放影片
    public void PlayVideo()
    {
        videoPlayer.Play();
        videoStatus = VideoStatus.Playing;
        audioPlayer.Play();
        audioStatus = VideoStatus.Playing;
    }

    //暫停影片
    public void PauseVideo()
    {
        videoPlayer.Pause();
        videoStatus = VideoStatus.Pause;
        audioPlayer.Pause();
        audioStatus = VideoStatus.Pause;
    }

    //停止影片
    public void StopVideo()
    {
        // Both players go to the frame of startPlayTime, with the rate and time truncated: 29 fps
        // and 5.5 s give frame 145. The Stop status makes FixedUpdate idle.
        videoPlayer.frame = ((long)frameRate) * (long)(startPlayTime);
        videoPlayer.Pause();
        videoStatus = VideoStatus.Stop;
        audioPlayer.Pause();
        audioPlayer.frame = ((long)frameRate) * (long)(startPlayTime);
        audioStatus = VideoStatus.Stop;
    }
}
