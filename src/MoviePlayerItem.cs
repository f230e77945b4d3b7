/*
 * Wraps a MoviePlayer with UI controls. Setup stores the options, starts playback once the player
 * reports setup is done, and wires the play button, audio toggle and progress slider. Each
 * FixedUpdate the slider follows GetCurrentProgress, except while the pointer is held down on it;
 * releasing the pointer seeks to the slider's value. When preparation finishes, 3D items are
 * resized to fit a 100-unit box, while 2D items only show or hide the slider.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class MoviePlayerItem : MonoBehaviour
{
    public bool is_loop = true;
    public bool showController = true;

    public string url;

    public SimpleGlfDisplayer simpleGlfDisplayer;
    public MoviePlayer moviePlayer;
        public RawImage rawImage;
    public BoxCollider viewCollider;
    public Button playBtn;
    public Toggle audioToggle;
    public GameObject sliderObj;
    public Slider ProgressSlider;
    public Texture[] loadings;
    /// <summary>
    /// Set on PointerDown and cleared on PointerUp over the slider.
    /// </summary>
    bool mouseHolding;

    /// <summary>
    /// Events are added with += and AddListener, so each call to Setup adds another set of
    /// handlers.
    /// </summary>
    public void Setup(string _url, float volume, bool _is_loop, bool _show_controller, bool is3D)
    {
        url = _url;
        is_loop = _is_loop;
        showController = _show_controller;
        simpleGlfDisplayer.Setup(simpleGlfDisplayer.gameObject.GetComponent<RawImage>(), loadings);

        // Playback waits for OnSetUp because MoviePlayer refuses PlayURL before setup. The lambda
        // reads the url and is_loop fields when the event fires, not when Setup runs.
        moviePlayer.OnSetUp += () => { moviePlayer.PlayURL(url, volume, is_loop); };

        moviePlayer.OnPrepare += (Vector2 size) =>
        {
            if (is3D)
            {
                Resize(size);
            }
            else
            {
                sliderObj.SetActive(showController);
            }
        };

        playBtn.onClick.AddListener(() =>
        {
            if (moviePlayer.VideoValiable())
            {
                if (moviePlayer.IsPlaying())
                {
                    moviePlayer.Pause();
                }
                else
                {
                    moviePlayer.Play();
                }
            }
        });

        audioToggle.onValueChanged.AddListener((bool value) =>
        {
            if (moviePlayer.VideoValiable())
            {
                if (value)
                {
                    // The toggle maps to full volume (1) when on and to mute (0) when off.
                    moviePlayer.SetVolume(1);
                }
                else
                {
                    moviePlayer.SetVolume(0);
                }
            }
        });

        // The slider's GameObject needs an EventTrigger component to receive the press and release
        // entries.
        EventTrigger eventTrigger = ProgressSlider.GetComponent<EventTrigger>();

        EventTrigger.Entry entry = new EventTrigger.Entry
        {
            eventID = EventTriggerType.PointerDown
        };
        entry.callback.AddListener((data) =>
        {
            mouseHolding = true;
        });

        EventTrigger.Entry entry2 = new EventTrigger.Entry
        {
            eventID = EventTriggerType.PointerUp
        };
        entry2.callback.AddListener((data) =>
        {
            mouseHolding = false;
            // Seeks only on release, passing the slider value as progress from 0 to 1.
            moviePlayer.SetProgress(ProgressSlider.value);
        });

        eventTrigger.triggers.Add(entry);
        eventTrigger.triggers.Add(entry2);
    }

    private void FixedUpdate()
    {
        if (!mouseHolding &&
            moviePlayer.VideoValiable())
        {
            // VideoValiable excludes the Unload, Loading and Error types, so the -1 result of
            // GetCurrentProgress is not reached here.
            ProgressSlider.value = moviePlayer.GetCurrentProgress();
        }
    }

    /// <summary>
    /// The longer side is scaled to 100 and the aspect ratio kept: 1920x1080 gives 100x56.25, and
    /// 1080x1920 gives 56.25x100. The collider gets a depth of 1.
    /// </summary>
    public void Resize(Vector2 size)
    {
        sliderObj.SetActive(showController);

        if (size.x >= size.y)
        {
            size = new Vector2(100, size.y * (100 / size.x));
        }
        else
        {
            size = new Vector2(size.x * (100 / size.y), 100);
        }

        rawImage.rectTransform.sizeDelta = size;
        GetComponent<RectTransform>().sizeDelta = size;
        viewCollider.size = new Vector3(size.x, size.y, 1);
    }

    /// <summary>
    /// Only divides by 10, with no aspect fitting: 1920x1080 becomes 192x108.
    /// </summary>
    public void Resize2D(Vector2 size)
    {
        size /= 10;
        rawImage.GetComponent<RectTransform>().sizeDelta = size;
        GetComponent<RectTransform>().sizeDelta = size;
        viewCollider.size = new Vector3(size.x, size.y, 1);
    }

    public void UpdateShowController(bool _showController)
    {
        showController = _showController;
        sliderObj.SetActive(showController);
    }

    public void SetLoop(bool _is_loop)
    {
        is_loop = _is_loop;
        moviePlayer.SetLoop(is_loop);
    }

    /// <summary>
    /// The volume is read back from the player's audio track, so it reflects the last SetVolume
    /// call, including the audio toggle.
    /// </summary>
    public JObject Review()
    {
        JObject jObject = new JObject
        {
            { "volume", moviePlayer.GetVolume() },
            { "is_loop", is_loop },
            { "show_controller", showController }
        };

        return jObject;
    }
}
