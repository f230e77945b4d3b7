/*
 * Inspector section for the first selected object's video, working in one of two modes. A
 * MoviePlayerItem child gives full controls (play, restart, seek, loop, volume, controller panel),
 * while a web view child gives only the controller panel toggle. GetTargetObj picks the mode and
 * seeds default attributes, InitUI shows the matching control set and reads the current state, and
 * AssignAction wires the controls, writing toggle choices back into the object's typeAttr. Update
 * keeps the progress slider and time label in step with playback unless the user is holding the
 * slider.
 */
using Engine;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UniRx;
using System;
using Newtonsoft.Json.Linq;

public class MovieEditor : CanFoldEditor
{
    public GameObject target;
    public MoviePlayerItem moviePlayerItem;
    public Vuplex.WebView.BaseWebViewPrefab baseWebViewPrefab;
    public SliderPlus progressSlider;
    public Button retrieveBtn;
    public Button playBtn;
    public Sprite playImg, pauseImg;
    public Slider volumeSlider;
    public InputField volumeInputField;
    public Text currentTimeTxt, totleTimeTxt;
    public Toggle repeatVideoToggle;
    public Toggle openPanelToggle;

    /// <summary>
    /// True between pointer down and pointer up on the progress slider; while it is set, Update
    /// leaves the slider alone so the drag is not overwritten.
    /// </summary>
    bool mouseHolding;

    public GameObject[] youtubeControllerList, movieControllerList;
    protected override void Start()
    {
        base.Start();

        GetTargetObj();

        if (target != null && moviePlayerItem != null)
        {
            // InitUI is also subscribed to OnVideoInit, so the panel refreshes once the video
            // reports its data; OnDestroy removes it.
            moviePlayerItem.moviePlayer.OnVideoInit += InitUI;

            InitUI();
            AssignAction();
        }
        else if (target != null && baseWebViewPrefab != null)
        {
            InitUI();
            AssignAction();
        }
    }
    private void GetTargetObj()
    {
        target = EngineSelection.Objects[0];
        if (target != null)
        {
            moviePlayerItem = target.GetComponentInChildren<MoviePlayerItem>();
            if (moviePlayerItem != null)
            {
                // A missing key reads as null from the JObject indexer. In that case the whole
                // typeAttr is replaced with the defaults volume 1, looping on and controller
                // shown, discarding any other keys it held.
                if (target.GetComponent<ObjTag>().objectData.typeAttr["volume"] == null)
                {
                    target.GetComponent<ObjTag>().objectData.typeAttr = new JObject()
                    {
                        { "volume", 1f },
                        { "is_loop", true },
                        { "show_controller", true}
                    };
                }
            }
            else
            {
                // Reached only when no MoviePlayerItem exists; a web view child then selects the
                // second mode.
                baseWebViewPrefab = target.GetComponentInChildren<Vuplex.WebView.BaseWebViewPrefab>();
                if (baseWebViewPrefab != null)
                {
                    // The web-view case checks "show_controller", so typeAttr is replaced with
                    // show_controller=true only when that key is missing.
                    if (target.GetComponent<ObjTag>().objectData.typeAttr["show_controller"] == null)
                    {
                        target.GetComponent<ObjTag>().objectData.typeAttr = new JObject()
                        {
                            { "show_controller", true}
                        };
                    }
                }
            }


        }
    }
    private void InitUI()
    {
        if (moviePlayerItem != null)
        {
            // The toggles are set here before AssignAction adds its listeners, so the first fill
            // does not write back to typeAttr. Later OnVideoInit refreshes run after the listeners
            // exist.
            openPanelToggle.isOn = moviePlayerItem.showController;
            repeatVideoToggle.isOn = moviePlayerItem.is_loop;
            volumeSlider.value = moviePlayerItem.moviePlayer.GetVolume();
            volumeInputField.text = moviePlayerItem.moviePlayer.GetVolume().ToString();
            playBtn.image.sprite = moviePlayerItem.moviePlayer.IsPlaying() ? pauseImg : playImg;
            // Times are shown as hours:minutes:seconds without zero padding. For example, 3725
            // seconds gives 3725/3600 = 1, 3725/60 % 60 = 2 and 3725 % 60 = 5, so 1:2:5.
            totleTimeTxt.text = ((int)(moviePlayerItem.moviePlayer.duartion / 3600)).ToString() + ":" + ((int)(moviePlayerItem.moviePlayer.duartion / 60 % 60)).ToString() + ":" + ((int)(moviePlayerItem.moviePlayer.duartion % 60)).ToString();
            currentTimeTxt.text = ((int)(moviePlayerItem.moviePlayer.videoPlayer.time / 3600)).ToString() + ":" + ((int)(moviePlayerItem.moviePlayer.videoPlayer.time / 60 % 60)).ToString() + ":" + ((int)(moviePlayerItem.moviePlayer.videoPlayer.time % 60)).ToString();


            // Only the control group of the active mode stays visible.
            foreach(GameObject item in youtubeControllerList)
            {
                item.SetActive(false);
            }
            foreach(GameObject item in movieControllerList)
            {
                item.SetActive(true);
            }
        }
        else if(baseWebViewPrefab != null)
        {
            openPanelToggle.isOn = baseWebViewPrefab.showController;
            foreach (GameObject item in youtubeControllerList)
            {
                item.SetActive(true);
            }
            foreach (GameObject item in movieControllerList)
            {
                item.SetActive(false);
            }
        }

    }
    private void AssignAction()
    {
        if (moviePlayerItem != null)
        {
            openPanelToggle.onValueChanged.AddListener((bool isOn) =>
            {
                if (moviePlayerItem != null)
                {
                    // The player applies the change and typeAttr keeps it, so the choice is stored
                    // with the object data.
                    moviePlayerItem.UpdateShowController(isOn);
                    target.GetComponent<ObjTag>().objectData.typeAttr["show_controller"] = isOn;
                }
            }
            );
            repeatVideoToggle.onValueChanged.AddListener((bool isOn) =>
            {
                if (moviePlayerItem != null)
                {
                    moviePlayerItem.SetLoop(isOn);
                    target.GetComponent<ObjTag>().objectData.typeAttr["is_loop"] = isOn;
                }
            }
            );
            retrieveBtn.onClick.AddListener(() =>
            {
                if (moviePlayerItem != null)
                {
                    // Restart seeks to progress 0 only when the player reports a usable video.
                    if (moviePlayerItem.moviePlayer.VideoValiable())
                        moviePlayerItem.moviePlayer.SetProgress(0f);
                }
            });
            playBtn.onClick.AddListener(() =>
            {
                if (moviePlayerItem != null)
                {
                    if (moviePlayerItem.moviePlayer.VideoValiable())
                    {
                        // The button toggles playback, showing the pause icon while playing and
                        // the play icon while paused.
                        if (moviePlayerItem.moviePlayer.IsPlaying())
                        {
                            if (playBtn.image.sprite != playImg)
                                playBtn.image.sprite = playImg;
                            moviePlayerItem.moviePlayer.Pause();
                        }
                        else
                        {
                            if (playBtn.image.sprite != pauseImg)
                                playBtn.image.sprite = pauseImg;
                            moviePlayerItem.moviePlayer.Play();
                        }
                    }
                }
            });
            volumeInputField.onValueChanged.AddListener((string arg0) =>
            {
                float value = 0f;
                // Text that does not parse is ignored. Values above 1 or below 0 rewrite the field
                // to the bound and return; setting the text raises this handler again with the
                // bound, which then applies it.
                if (float.TryParse(arg0, out value))
                {
                    if (value > 1)
                    {
                        volumeInputField.text = "1";
                        value = 1;
                        return;
                    }
                    else if (value < 0)
                    {
                        volumeInputField.text = "0";
                        value = 0;
                        return;
                    }
                    moviePlayerItem.moviePlayer.SetVolume(value);
                    // The inequality checks in this handler and in the slider handler stop the two
                    // from updating each other endlessly.
                    if (volumeSlider.value != value)
                        volumeSlider.value = value;
                }
            });
            volumeSlider.onValueChanged.AddListener((float value) =>
            {
                moviePlayerItem.moviePlayer.SetVolume(value);
                if (volumeInputField.text != value.ToString())
                    volumeInputField.text = value.ToString();
            });

            // PointerDown and PointerUp entries are appended to the slider's EventTrigger; the
            // seek happens only on release, using the slider value as the progress.
            EventTrigger eventTrigger = progressSlider.GetComponent<EventTrigger>();
            var holdSlider = new EventTrigger.Entry();
            holdSlider.eventID = EventTriggerType.PointerDown;
            holdSlider.callback.AddListener((BaseEventData data) => { mouseHolding = true; });
            var releaseSlider = new EventTrigger.Entry();
            releaseSlider.eventID = EventTriggerType.PointerUp;
            releaseSlider.callback.AddListener((BaseEventData data) =>
            {
                mouseHolding = false;
                moviePlayerItem.moviePlayer.SetProgress(progressSlider.value);
                // The two nested coroutines each wait one frame, so the time label reads
                // videoPlayer.time two frames after the seek.
                StartCoroutine(WaitForUIUpdate(() =>
                {
                    StartCoroutine(WaitForUIUpdate(() =>
                    {
                        currentTimeTxt.text = ((int)(moviePlayerItem.moviePlayer.videoPlayer.time / 3600)).ToString() + ":" + ((int)(moviePlayerItem.moviePlayer.videoPlayer.time / 60 % 60)).ToString() + ":" + ((int)(moviePlayerItem.moviePlayer.videoPlayer.time % 60)).ToString();
                    }));
                }));
            });
            eventTrigger.triggers.Add(holdSlider);
            eventTrigger.triggers.Add(releaseSlider);

        }
        else if (baseWebViewPrefab != null)
        {
            // In web view mode the toggle both sets and applies the controller state before
            // storing it in typeAttr.
            openPanelToggle.onValueChanged.AddListener((bool isOn) =>
            {
                if (baseWebViewPrefab != null)
                {
                    baseWebViewPrefab.SetControllerActive(isOn);
                    baseWebViewPrefab.UpdateControllerActive();
                    target.GetComponent<ObjTag>().objectData.typeAttr["show_controller"] = isOn;
                }
            });
        }

    }
    private void Update()
    {
        if (!mouseHolding)
        {
            if (moviePlayerItem != null)
            {
                // The slider and time label are refreshed only while a usable video is playing.
                if (moviePlayerItem.moviePlayer.VideoValiable() && moviePlayerItem.moviePlayer.IsPlaying())
                {
                    progressSlider.value = moviePlayerItem.moviePlayer.GetCurrentProgress();
                    currentTimeTxt.text = ((int)(moviePlayerItem.moviePlayer.videoPlayer.time / 3600)).ToString() + ":" + ((int)(moviePlayerItem.moviePlayer.videoPlayer.time / 60 % 60)).ToString() + ":" + ((int)(moviePlayerItem.moviePlayer.videoPlayer.time % 60)).ToString();
                }
            }
        }
    }
    /// <summary>
    /// Waits one frame and then runs the callback.
    /// </summary>
    IEnumerator WaitForUIUpdate(Action callback)
    {
        yield return null;

        callback();
    }

    private void OnDestroy()
    {
        base.OnDestroy();
        // Only the native-video mode subscribed to OnVideoInit, so only that mode is unsubscribed.
        if (target != null)
        {
            if (moviePlayerItem != null)
            {
                moviePlayerItem.moviePlayer.OnVideoInit -= InitUI;
            }
        }
    }
}
