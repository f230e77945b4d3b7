using System.IO;
using NLayer;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Networking;
using System.Threading;

/// <summary>
/// Builds AudioClips from files; MPEG data is decoded with NLayer because these paths do not hand
/// it to Unity's loader.
/// </summary>
public class Music : MonoBehaviour
{
    /// <summary>
    /// 在main中調用設定音檔 by路徑
    /// </summary>
    /// <param name="audioType"></param>
    /// <param name="audioClip"></param>
    /// <param name="path"></param>
    public static AudioClip Load(AudioType audioType, AudioClip audioClip, string path)
    {
        //mp3需要使用nLayer處理
        if (audioType == AudioType.MPEG)
        {
            // Decodes the whole file at once; mp3.Length counts bytes of float samples, so memory
            // grows with the length of the track.
            MpegFile mp3 = new MpegFile(path);
            float[] samples = new float[mp3.Length / sizeof(float)];
            mp3.ReadSamples(samples, 0, samples.Length);
            // The clip length is given per channel, as AudioClip.Create takes it.
            AudioClip clip = AudioClip.Create("MPEG", samples.Length / mp3.Channels, mp3.Channels, mp3.SampleRate, false);
            clip.SetData(samples, 0);
            return clip;
        }
        // Clips that are not MPEG are returned as passed in.
        return audioClip;
    }

    /// <summary>
    /// 線程執行設定音檔
    /// </summary>
    /// <param name="audioType"></param>
    /// <param name="audioClip"></param>
    /// <param name="path"></param>
    /// <param name="callback"></param>
    public static void SetUp(AudioType audioType, AudioClip audioClip, string path, AudioSource callback = null)
    {
        // Background thread, so it never keeps the app running on exit and never blocks the frame
        // while decoding.
        Thread newThread = new Thread(() =>
        {
            LoadThread(audioType, audioClip, path, callback);
        })
        {
            IsBackground = true
        };

        newThread.Start();
    }

    /// <summary>
    /// 在外部新開線程會呼叫的方法
    /// </summary>
    /// <param name="audioType"></param>
    /// <param name="audioClip"></param>
    /// <param name="path"></param>
    /// <param name="callback"></param>
    static void LoadThread(AudioType audioType, AudioClip audioClip, string path, AudioSource callback = null)
    {
        //mp3需要使用nLayer處理，並帶回主線程
        if (audioType == AudioType.MPEG)
        {
            MpegFile mp3 = new MpegFile(path);
            float[] samples = new float[mp3.Length / sizeof(float)];
            mp3.ReadSamples(samples, 0, samples.Length);
            // AudioClip.Create and SetData are Unity API calls, so they run from the main-thread
            // queue.
            UnityMainThreadDispatcher.Instance().Enqueue(() =>
            {
                AudioClip clip = AudioClip.Create("MPEG", samples.Length / mp3.Channels, mp3.Channels, mp3.SampleRate, false);
                clip.SetData(samples, 0);
                callback?.Invoke(clip, mp3);
            });
        }
        else
        {
            UnityMainThreadDispatcher.Instance().Enqueue(() =>
            {
                callback?.Invoke(audioClip);
            });
        }
    }

    /// <summary>
    /// Receives the finished clip; mpegFile is set only on the MPEG path.
    /// </summary>
    public delegate void AudioSource(AudioClip audioClip, MpegFile mpegFile = null);
}
