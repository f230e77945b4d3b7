/*
 * Captures one still frame from a video file and writes it to disk as a JPEG. MakeSnapshot stores
 * the output path and callback, adds a VideoPlayer to this GameObject and prepares it. When
 * preparation completes, VideoPrepared seeks to the middle frame, lets it render into a
 * RenderTexture, reads the pixels back, resizes them by the current settings and writes the file.
 * Both the success path and the error path call the callback once and then destroy the whole
 * GameObject, so this component belongs on an object made for a single snapshot.
 */
using Garmetor.Data;
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Video;

public class MakeVideoSnapshot : MonoBehaviour
{
    public string outputPath;
    private VideoPlayer videoPlayer;
    public Action<string> callback;

    public void MakeSnapshot(string filePath , string _outputPath , Action<string> _callback)
    {
        this.outputPath = _outputPath;
        this.callback = _callback;
        StartMakeSnapshot(filePath);
    }

    private void StartMakeSnapshot(string filePath)
    {
        videoPlayer = gameObject.AddComponent<VideoPlayer>();
        videoPlayer.errorReceived += OnErrorReceived;
        videoPlayer.prepareCompleted += VideoPrepared;
        // APIOnly keeps frames off any camera or renderer; they only reach the RenderTexture
        // assigned in VideoPrepared.
        videoPlayer.renderMode = VideoRenderMode.APIOnly;
        videoPlayer.audioOutputMode = VideoAudioOutputMode.None;
        videoPlayer.playOnAwake = false;
        videoPlayer.waitForFirstFrame = true;
        videoPlayer.url = filePath;
        videoPlayer.Prepare();
    }

    private async void VideoPrepared(VideoPlayer source)
    {
        videoPlayer.Play();
        RenderTexture rt = new RenderTexture(videoPlayer.texture.width, videoPlayer.texture.height, 0);
        videoPlayer.targetTexture = rt;
        // Integer halving of the frame count picks the middle frame, e.g. 301 frames gives frame
        // 150.
        videoPlayer.frame = (long)(videoPlayer.frameCount / 2);

        await Task.Delay(1000);
        videoPlayer.Pause();
        await Task.Delay(1000);

        Texture2D texture2D = ImageFactory.OverflowSizeTo(GetRTPixels(rt), CurrentSettingData.resource_snapshot_video_size_value, Color.white, false);
        FileTools.WriteFile(texture2D.EncodeToJPG(), outputPath);
        DestroyImmediate(texture2D);
        videoPlayer.targetTexture = null;
        rt.Release();
        Destroy(rt);

        callback( outputPath);
        Destroy(gameObject);
    }

    private void OnErrorReceived(VideoPlayer source, string message)
    {
        // An empty string tells the caller that no snapshot was written.
        callback("");
        Destroy(gameObject);
    }

    private Texture2D GetRTPixels(RenderTexture rt)
    {
        RenderTexture currentActiveRT = RenderTexture.active;
        // ReadPixels copies from whichever RenderTexture is active, so rt is made active for the
        // read and the previous one is restored afterwards.
        RenderTexture.active = rt;
        Texture2D tex = new Texture2D(rt.width, rt.height);
        tex.ReadPixels(new Rect(0, 0, tex.width, tex.height), 0, 0);
        RenderTexture.active = currentActiveRT;
        //Apply所有SetPixel的更改  
        tex.Apply();
        return tex;
    }

    private SettingData CurrentSettingData
    {
        get
        {
            return DataStorage.Instance.SettingData.GetAllData()[0] as SettingData;
        }
    }
}
