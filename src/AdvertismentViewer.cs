/*
 * Runs a looping, auto-advancing ad carousel. SetUp records the layout, wires the buttons and
 * starts a sequential image download that builds one sprite and one indicator toggle per ad before
 * paging is enabled. Paging requests from the buttons, the toggles or a five-second idle timer in
 * Update change idx first. Update then slides a neighbour button into the centre, and on arrival
 * changeIdx refreshes all three sprites and snaps the buttons back to their recorded positions.
 * The shared flags isInit and moving gate paging, and moving also blocks toggle selection during a
 * slide.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AdvertismentViewer : MonoBehaviour, IHomeSubView
{
    private List<AdvertiseData> advertiseDatas;

    private List<Toggle> toggles;

    public Transform toggleRoot;

    public Toggle toggleSample;

    public Button preBtn;
    public Button currentBtn;
    public Button aftBtn;
    private Vector3 prePos;
    private Vector3 currentPos;
    private Vector3 aftPos;

    public Button lastBtn;
    public Button nextBtn;

    public Sprite missingSprite;
    public void SetUp(List<AdvertiseData> _advertiseDatas)
    {
        this.advertiseDatas = _advertiseDatas;
        // Rest positions are captured so each slide can be undone by snapping back; SetUp must run
        // before any slide.
        prePos = preBtn.transform.localPosition;
        currentPos = currentBtn.transform.localPosition;
        aftPos = aftBtn.transform.localPosition;
        // The width scales the slide step in Update.
        width = currentBtn.GetComponent<RectTransform>().sizeDelta.x;
        currentBtn.onClick.AddListener(() => {
            // During a slide idx already names the incoming ad, so a click opens that one.
            if (advertiseDatas.Count > idx)
            {
                Application.OpenURL(advertiseDatas[idx].url);
            }    
        });
        lastBtn.onClick.AddListener(LastPage);
        nextBtn.onClick.AddListener(NextPage);

        toggles = new List<Toggle>();
        idx = 0;

        DownloadImgs();
    }

    public void RemoveAdvertismentItems()
    {
        for (int i = toggles.Count - 1; i >= 0; i--)
        {
            Destroy(toggles[i].gameObject);
        }
        toggles = new List<Toggle>();
        // With isInit false, paging and auto-advance do nothing until a new download loop
        // finishes; only the pre and current button positions are restored here.
        isInit = false;
        moving = false;
        preBtn.transform.localPosition = prePos;
        currentBtn.transform.localPosition = currentPos;
    }

    /// <summary>
    /// Images download one after another, and a failure for one ad only gives it missingSprite.
    /// isInit turns true only after the loop, so paging waits for every image.
    /// </summary>
    async void DownloadImgs()
    {
        foreach (var advertiseData in advertiseDatas)
        {
            try
            {
                string cachePath = Downloader.GetCacheFilesLocation() + Downloader.UrlToCacheFileName(advertiseData.img);
                await Downloader.Instance.DownloadFileAsync(advertiseData.img, cachePath, false);
                byte[] bytes = await FileTools.ReadFile(cachePath);
                // Unity's overloaded equality makes this true once the component has been
                // destroyed during the awaits, which stops further work.
                if (this == null)
                {
                    return;
                }
                // LoadImage resizes the 2x2 placeholder to the decoded image's size.
                Texture2D t = new Texture2D(2, 2);
                if (t.LoadImage(bytes))
                {
                    advertiseData.sprite = Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f));
                }
                else
                {
                    advertiseData.sprite = missingSprite;
                }
            }
            catch
            {
                advertiseData.sprite = missingSprite;
            }       

            var toggle = Instantiate(toggleSample, toggleRoot);
            toggle.onValueChanged.AddListener((value) =>
            {
                if (value)
                {
                    // The index is looked up at click time from the captured item; with duplicate
                    // entries IndexOf returns the first match.
                    ToggleClick(advertiseDatas.IndexOf(advertiseData));
                }
            });
            toggle.gameObject.SetActive(true);
            toggles.Add(toggle);
        }
        UpdateSprite();
        isInit = true;
    }

    void ToggleClick(int _idx)
    {
        if (moving == false)
        {
            idx = _idx;
            UpdateSprite();
        }
    }

    private bool moving;
    private bool dir;
    private float width;
    private int idx;
    private void Update()
    {
        if (moving)
        {
            if (dir)
            {
                // The step per second is speed times width, so speed 3 and width 400 move 1200
                // units per second.
                preBtn.transform.localPosition = Vector3.MoveTowards(preBtn.transform.localPosition, currentPos, Time.deltaTime * speed * width);
                currentBtn.transform.localPosition = Vector3.MoveTowards(currentBtn.transform.localPosition, aftPos, Time.deltaTime * speed * width);
                if (Vector3.Distance(preBtn.transform.localPosition, currentPos) < 0.01f)
                {
                    changeIdx();
                }
            }
            else
            {
                aftBtn.transform.localPosition = Vector3.MoveTowards(aftBtn.transform.localPosition, currentPos, Time.deltaTime * speed * width);
                currentBtn.transform.localPosition = Vector3.MoveTowards(currentBtn.transform.localPosition, prePos, Time.deltaTime * speed * width);
                if (Vector3.Distance(aftBtn.transform.localPosition, currentPos) < 0.01f)
                {
                    changeIdx();
                }
            }
        }
        else
        {
            // The timer grows only while no slide runs; every 5 idle seconds it resets and calls
            // NextPage, which does nothing before isInit.
            timer += Time.deltaTime;
            if (timer >= 5)
            {
                timer = 0;
                NextPage();
            }
        }
    }
    private bool isInit;

    public float speed = 3;
    private float timer;
    public void LastPage()
    {
        if (isInit)
        {
            moving = true;
            dir = false;
            // Wraps backwards: idx 0 becomes Count - 1.
            idx--;
            if (idx < 0)
            {
                idx = advertiseDatas.Count - 1;
            }
        }
    }

    public void NextPage()
    {
        if (isInit)
        {
            moving = true;
            dir = true;
            idx++;
            // Wraps forwards: with Count 3, idx 2 becomes 0.
            if (idx >= advertiseDatas.Count)
            {
                idx = 0;
            }
        }
    }
    void changeIdx()
    {
        
        // Sprites refresh before the snap-back, so the button returned to the centre already shows
        // the new current ad.
        UpdateSprite();
        moving = false;
        if (dir)
        {
            preBtn.transform.localPosition = prePos;
            currentBtn.transform.localPosition = currentPos;
        }
        else
        {
            aftBtn.transform.localPosition = aftPos;
            currentBtn.transform.localPosition = currentPos;
        }
    }

    void UpdateSprite()
    {
        if (advertiseDatas.Count == 0)
        {
            return;
        }
        // aftBtn shows the previous ad and preBtn the next, both wrapping; with Count 3 and idx 0
        // they show 2, 0 and 1.
        aftBtn.image.sprite = advertiseDatas[idx - 1 < 0 ? advertiseDatas.Count - 1 : idx - 1].sprite;
        currentBtn.image.sprite = advertiseDatas[idx].sprite;
        preBtn.image.sprite = advertiseDatas[idx + 1 >= advertiseDatas.Count ? 0 : idx + 1].sprite;

        // This needs a toggle for every ad, which DownloadImgs creates before its first call here.
        toggles[idx].isOn = true;
    }
    public void Open()
    {
    }
}
