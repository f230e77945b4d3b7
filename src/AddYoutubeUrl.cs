/*
 * A dialog that collects a YouTube link and a display name, filling the name from the video title
 * when it is left blank. Setup wires the buttons and input events, stores the resource type and
 * the result callback, and turns hotkeys off; OnDestroy removes the button listeners and turns
 * hotkeys back on. TryGetFileName turns the URL into a normalized form, downloads it, and hands
 * the response to the parser, which writes the title into the name field and runs a continuation.
 * OK passes the name and URL to the callback, then destroys the parent object, waiting for the
 * title lookup first when the name is empty. Close and back fire OnDispose without submitting.
 */
using UnityEngine;
using UnityEngine.UI;
using HotKey;
using System;
using YoutubeLight;
using Garmetor.Data;
using Garmetor;
using UnityEngine.Networking;

public class AddYoutubeUrl : MonoBehaviour
{ 
    public Button closeBtn;
    public Button okBtn;

    public Button refreshBtn;
    public Button backBtn;

    public InputField fileName;
    public InputField youtubeUrl;

    /// <summary>
    /// Created in Setup, so the input listeners and OK only work after Setup has run.
    /// </summary>
    private YoutubeUrlPhraser urlPhraser;

    Action<string, string> callback;

    public Action OnDispose;

    MainType maintype;

    /// <summary>
    /// Passed to SearchTargetUrl; no shown code changes it from false.
    /// </summary>
    bool is360 = false;

    /// <summary>
    /// Set by OnOkBtnClick while a title lookup is pending; the failure paths clear it so the user
    /// can try again.
    /// </summary>
    bool isSubmitting = false;

    #region UI Setting
    public void Setup(Garmetor.Data.MainType resType, Action<string, string> _callback)
    {
        okBtn.onClick.AddListener(OnOkBtnClick);
        closeBtn.onClick.AddListener(OnDestroySelf);
        backBtn.onClick.AddListener(OnDestroySelf);

        maintype = resType;
        callback = _callback;

        SetUpYoutubeUrlPhraser();

        // The refresh button is visible only while the URL box holds text.
        youtubeUrl.onValueChanged.AddListener((value) =>
        {
            refreshBtn.gameObject.SetActive(!string.IsNullOrEmpty(value));
        });

        // When the URL box loses focus, forceUpdate is false, so the name is filled only if it is
        // still empty and a typed name is kept.
        youtubeUrl.onEndEdit.AddListener((value) =>
        {
            TryGetFileName(value, false, () =>
            {

            });
        });

        // Refresh forces a new lookup even when a name is already filled in.
        refreshBtn.onClick.AddListener(() =>
        {
            TryGetFileName(youtubeUrl.text, true, () =>
            {

            });
        });

        HotKeyReader.Instance.allowHotKey = false;

    }

    private void OnDestroy()
    {
        okBtn.onClick.RemoveListener(OnOkBtnClick);
        closeBtn.onClick.RemoveListener(OnDestroySelf);
        backBtn.onClick.RemoveListener(OnDestroySelf);

        HotKeyReader.Instance.allowHotKey = true;
    }

    #endregion

    

    private void SetUpYoutubeUrlPhraser()
    {

        this.urlPhraser = new YoutubeUrlPhraser();

    }

    private void TryGetFileName(string value, bool forceUpdate, Action callback)
    {
        // The lookup is skipped when the URL is empty, or when a name exists and forceUpdate is
        // false. For example, URL "x" with name "clip" and no force does nothing, and the callback
        // never runs.
        if (!string.IsNullOrEmpty(value) && (string.IsNullOrEmpty(fileName.text) || forceUpdate))
        {
            string testUrl = urlPhraser.GetStanderYoutubeUrl(value);

            // testUrl is reused as the out target. If normalizing fails, no download starts and
            // the continuation never runs.
            if (urlPhraser.TryNormalizeYoutubeUrl(testUrl, out testUrl))
            {
                DownloadManager.Instance.Download(testUrl, DownloadHandler.DownloadType.File, null, (errorMsg) =>
                {
                    Debug.LogError(errorMsg);
                    isSubmitting = false;
                }, (obj, cacheFilePath) =>
                {
                    // The downloaded object is cast to UnityWebRequest, and its response code and
                    // body text become the parser input.
                    UnityWebRequest request = obj as UnityWebRequest;
                    VideoDownloader.DownloadUrlResponse response = new VideoDownloader.DownloadUrlResponse
                    {
                        httpCode = request.responseCode,
                        isValid = true,
                        data = request.downloadHandler.text
                    };

                    // On success the title replaces the name and the continuation runs. On failure
                    // only isSubmitting is cleared.
                    urlPhraser.SearchTargetUrl(response, VideoQuallity.LOW, is360, (videoUrl, audioUrl) =>
                   {
                       fileName.text = urlPhraser.GetVideoTitle();
                       callback();
                   }, () =>
                   {
                       isSubmitting = false;
                   });
                }, false);
            }
            else
            {
                isSubmitting = false;
            }
        }
    }

    private void OnOkBtnClick()
    {
        if (isSubmitting)
        {
            return;
        }
        if (!string.IsNullOrEmpty(youtubeUrl.text))
        {
            // With an empty name, submitting and destroying wait for the title lookup. The return
            // stops the destroy below from closing the dialog early.
            if (string.IsNullOrEmpty(fileName.text))
            {
                isSubmitting = true;
                TryGetFileName(youtubeUrl.text, true, () =>
                {
                    callback(fileName.text, youtubeUrl.text);
                    Destroy(gameObject.transform.parent.gameObject);
                });
                return;
            }
            else
            {
                callback(fileName.text, youtubeUrl.text);
            }
        }
        // Reached with an empty URL, which closes the dialog without calling back, or after an
        // immediate submit.
        Destroy(gameObject.transform.parent.gameObject);
    }

    void Update()
    {
        // GetKey stays true on every frame while Return is held, so isSubmitting is what stops
        // repeated lookups while one is pending.
        if (Input.GetKey(KeyCode.Return) && !string.IsNullOrEmpty(youtubeUrl.text))
        {
            OnOkBtnClick();
        }
    }

    private void OnDestroySelf()
    {
        OnDispose?.Invoke(); Destroy(gameObject.transform.parent.gameObject);
    }
}
