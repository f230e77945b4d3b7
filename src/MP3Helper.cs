/*
 * Converts audio files to WAV on a background thread and loads the results as AudioClips, through
 * one lazily created MonoBehaviour. EncodeTOWAV starts the converter for a path not yet in
 * decodeDic and records a null placeholder for it. When the converter finishes, it hops to the
 * main thread, loads the WAV through DownloadAudio and stores the WAV path. A repeat call for the
 * same path instead runs ApplyAudio, which waits each frame until the placeholder is replaced.
 * decodeDic is the state these paths share, and OnDestroy deletes the files its values name.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class MP3Helper : MonoBehaviour
{
    /// <summary>
    /// Keyed by the source path given to EncodeTOWAV: null while decoding, "error" after a failure,
    /// otherwise the path of the converted WAV.
    /// </summary>
    public Dictionary<string, string> decodeDic = new Dictionary<string, string>();

    private static MP3Helper instance;
    public static MP3Helper Instance
    {
        get
        {
            if (instance == null)
            {
                // AddComponent runs Awake at once, which already assigns instance and calls Setup;
                // the lines after it repeat both, leaving an empty dictionary either way.
                instance = new GameObject("MP3Helper").AddComponent<MP3Helper>();
                instance.transform.SetParent(MainMono.scriptRoot);
                instance.Setup();
            }
            return instance;
        }
    }

    void Awake()
    {
        instance = this;
        instance.Setup();
    }

    public void Setup()
    {
        decodeDic = new Dictionary<string, string>();
    }

    /// <summary>
    /// Destroys only this component, not its GameObject; OnDestroy then removes the converted
    /// files.
    /// </summary>
    public void Dispose()
    {
        Destroy(this);
    }

    public void DownloadAudioClip(string path, AudioType audioType, System.Action<AudioClip> audioClipAction)
    {
        StartCoroutine(DownloadAudio(path, audioType, audioClipAction));
    }

    /// <summary>
    /// 把mp3轉成wav
    /// </summary>
    /// <param name="path"></param>
    /// <param name="callback"></param>
    public void EncodeTOWAV(string path, System.Action<AudioClip> callback)
    {
        // The null entry is added before the thread starts, so a second call for the same path
        // takes the else branch and waits in ApplyAudio instead of decoding again.
        if (!decodeDic.ContainsKey(path))
        {
            decodeDic.Add(path, null);
            string OutputFileDir = FileTools.GetGeneralUploadDirectory();

            // 開啟執行緒執行解碼
            string tempPath = System.IO.Path.Combine(OutputFileDir, System.Guid.NewGuid().ToString() + System.IO.Path.GetExtension(path));
            System.IO.File.Copy(path, tempPath);
            System.Threading.Thread newThread = new System.Threading.Thread(() =>
            {
                path = "file://" + path;
                FFMPEGConverter.WAVEncoder(Application.streamingAssetsPath, path, OutputFileDir,
                    (bool result, string log) => //解碼回過來的結果
                    {
                        System.IO.File.Delete(tempPath);
                        // The converter reports back on its own thread; the rest runs through the
                        // dispatcher because starting a coroutine and loading a clip need the main
                        // thread.
                        UnityMainThreadDispatcher.Instance().Enqueue(() =>
                        {
                            if (!result) //解碼失敗
                            {
                                decodeDic[path.Replace("file://", "")] = "error"; //常數字串 error 表示解碼失敗
                                callback(null);
                            }
                            else //成功完成
                            {
                                if (log != "error")
                                {
                                    string wavPath = log;
                                    wavPath = "file://" + log;
                                    // Unity compares a destroyed component as equal to null, so no
                                    // download starts once this helper is gone.
                                    if (this != null)
                                    {
                                        //回main thread,因為有使用到unity API的部分
                                        DownloadAudioClip(wavPath, AudioType.WAV, (AudioClip audioClip) =>
                                        {
                                            path = path.Replace("file://", "");
                                            System.IO.File.Delete(path);
                                            decodeDic[path] = log; //記錄在dic
                                            callback(audioClip); //回傳
                                        });
                                    }
                                    //音檔解碼結束 分enqueue做是為了不阻礙音檔解碼的主線程
                                }
                                else
                                {
                                    decodeDic[path] = "error";
                                    callback(null);
                                }
                            }
                        });
                    }
                );
            })
            {
                IsBackground = true
            };
            newThread.Start();
        }
        else
        {
            // Enqueued so the coroutine starts on the main thread even when this method is called
            // from another thread.
            UnityMainThreadDispatcher.Instance().Enqueue(() =>
            {
                StartCoroutine(ApplyAudio(path, AudioType.WAV, callback));
            });
        }
    }

    //mp3的路徑
    IEnumerator DownloadAudio(string path, AudioType audioType, System.Action<AudioClip> audioClipAction)
    {
        UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip(path, audioType);
        www.SendWebRequest();

        // Polls once per frame rather than yielding the request, then hands a null clip to the
        // callback on any failure; the callback itself may be null.
        while (!www.isDone)
        {
            yield return null;
        }

        if (www.result != UnityWebRequest.Result.Success)
        {
            if (www.error == "Request timeout")
            {
                Debug.Log("下載時間過長");
            }
            else
            {
                Debug.Log(www.error);
            }
            audioClipAction?.Invoke(null);
        }
        else
        {
            AudioClip clip = DownloadHandlerAudioClip.GetContent(www);
            audioClipAction?.Invoke(clip);
        }
    }

    //取得音檔並套用
    IEnumerator ApplyAudio(string path, AudioType audioType, System.Action<AudioClip> callback)
    {
        // Indexing throws if EncodeTOWAV never registered the path; an entry that is still null
        // means decoding is in progress.
        while (string.IsNullOrEmpty(decodeDic[path]))
        {
            yield return null;
        }

        if (decodeDic[path] == "error")
        {
            callback(null);
            yield break;
        }

        string wavPath = decodeDic[path];
        wavPath = "file://" + decodeDic[path];
        DownloadAudioClip(wavPath, audioType, (AudioClip audioClip) =>
        {
            callback(audioClip);
        });
    }

    private void OnDestroy()
    {
        //刪除暫存檔案
        foreach (KeyValuePair<string, string> val in decodeDic)
        {
            // The existence check skips "error" entries and files that are already gone.
            if (val.Value != null && FileTools.IsFileExist(val.Value))
            {
                System.IO.File.Delete(val.Value);
            }
        }
    }

}
