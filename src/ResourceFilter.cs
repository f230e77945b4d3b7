/*
 * Runs a drop-down filter panel for a resource list. The root button opens and closes the panel.
 * Each type button closes it, passes a main type and an optional list of file extensions to the
 * type callback, shows that button's icon on the root button, and stores the choice. Text typed in
 * the search field goes to the phrase callback and is stored with the current type. Setup must run
 * before any click or typing, because it stores both callbacks and connects every listener.
 */
using Garmetor.Data;
using System;
using UnityEngine;
using UnityEngine.UI;

public class ResourceFilter : MonoBehaviour
{
    /// <summary>
    /// Gets the chosen main type and its extension list. The all, model, audio and spherical image
    /// buttons pass null as the list.
    /// </summary>
    Action<MainType, string[]> TypeCallback;
    Action<string> PharseCallback;

    public Button filterItemBtn;
    public Button allBtn;
    public Button imageBtn;
    public Button gifBtn;
    public Button videoBtn;
    public Button youtubeBtn;
    public Button modelBtn;
    public Button audioBtn;
    public Button sphericalImageBtn;
    public Button sphericalVideoBtn;
    public Button sphericalYoutubeBtn;
    public Image filterItemImage;
    public Sprite allSprite;
    public GameObject filterUI;
    public InputFieldPlus inputFieldPlus;
    public Button clearBtn;



    /// <summary>
    /// Holds the extensions of the current choice, or null when that choice has none. SearchName
    /// sends this value back in with each edit.
    /// </summary>
    public string[] filterSubType;

    public MainType filterMainType = MainType.all;
    public string filterName = "";

    /// <summary>
    /// Listeners are added, not replaced, so each further call adds another full set of handlers.
    /// </summary>
    public void Setup(Action<MainType, string[]> _TypeCallback, Action<string> _PharseCallback)
    {
        filterSubType = null;
        TypeCallback = _TypeCallback;
        PharseCallback = _PharseCallback;
        filterItemBtn.onClick.AddListener(OnRootItemBtnClick);
        allBtn.onClick.AddListener(OnAllBtnClick);
        imageBtn.onClick.AddListener(OnImageBtnClick);
        gifBtn.onClick.AddListener(OnGIFBtnClick);
        videoBtn.onClick.AddListener(OnVideoBtnClick);
        youtubeBtn.onClick.AddListener(OnYoutubeBtnClick);
        modelBtn.onClick.AddListener(OnModelBtnClick);
        audioBtn.onClick.AddListener(OnAudioBtnClick);
        sphericalImageBtn.onClick.AddListener(OnSphericalImageBtnClick);
        sphericalVideoBtn.onClick.AddListener(OnSphericalVideoBtnClick);
        sphericalYoutubeBtn.onClick.AddListener(OnSphericalYoutubeBtnClick);
        inputFieldPlus.onValueChanged.AddListener(SearchName);
        clearBtn.onClick.AddListener(() => { inputFieldPlus.text = ""; });
    }
    /// <summary>
    /// Every type handler calls this to close the panel. The panel is open whenever its buttons can
    /// be clicked, so the toggle acts as a close there.
    /// </summary>
    private void OnRootItemBtnClick() => filterUI.SetActive(!filterUI.activeSelf);
    private void OnAllBtnClick()
    {
        OnRootItemBtnClick();
        TypeCallback.Invoke(MainType.all, null);
        filterItemImage.sprite = allSprite;
        // Passing the stored filterName keeps the current search text when the type changes.
        UpdateCurrentCondiction(MainType.all, null, filterName);

    }
    private void OnImageBtnClick()
    {
        string[] types = new string[] { "png", "jpg", "bmp" };
        OnRootItemBtnClick();
        TypeCallback.Invoke(MainType.image, types);
        // The icon is the sprite of the button's first child, so that child must carry an Image
        // component.
        filterItemImage.sprite = imageBtn.gameObject.transform.GetChild(0).GetComponent<Image>().sprite;
        UpdateCurrentCondiction(MainType.image, types, filterName);
    }
    private void OnGIFBtnClick()
    {
        string[] types = new string[] { "gif"};
        OnRootItemBtnClick();
        // GIF reports the same main type as the image button. Only the one-item extension list
        // tells the two apart.
        TypeCallback.Invoke(MainType.image, types);
        filterItemImage.sprite = gifBtn.gameObject.transform.GetChild(0).GetComponent<Image>().sprite;
        UpdateCurrentCondiction(MainType.image, types,filterName);
    }
    private void OnVideoBtnClick()
    {
        string[] types = new string[] { "mp4"};
        OnRootItemBtnClick();
        TypeCallback.Invoke(MainType.video, types);
        filterItemImage.sprite = videoBtn.gameObject.transform.GetChild(0).GetComponent<Image>().sprite;
        UpdateCurrentCondiction(MainType.video,types, filterName);
    }
    private void OnYoutubeBtnClick()
    {
        string[] types = new string[] { "youtube"  };
        OnRootItemBtnClick();
        // YouTube shares MainType.video with the mp4 button and differs only by its "youtube"
        // subtype.
        TypeCallback.Invoke(MainType.video, types);
        filterItemImage.sprite = youtubeBtn.gameObject.transform.GetChild(0).GetComponent<Image>().sprite;
        UpdateCurrentCondiction(MainType.video, types, filterName);
    }
    private void OnModelBtnClick()
    {
        OnRootItemBtnClick();
        TypeCallback.Invoke(MainType.model, null);
        filterItemImage.sprite = modelBtn.gameObject.transform.GetChild(0).GetComponent<Image>().sprite;
        UpdateCurrentCondiction(MainType.model, null, filterName);
    }
    private void OnAudioBtnClick()
    {
        OnRootItemBtnClick();
        TypeCallback.Invoke(MainType.audio, null);
        filterItemImage.sprite = audioBtn.gameObject.transform.GetChild(0).GetComponent<Image>().sprite;
        UpdateCurrentCondiction(MainType.audio, null, filterName);
    }
    private void OnSphericalImageBtnClick()
    {
        OnRootItemBtnClick();
        TypeCallback.Invoke(MainType.spherical_image, null);
        filterItemImage.sprite = sphericalImageBtn.gameObject.transform.GetChild(0).GetComponent<Image>().sprite;
        UpdateCurrentCondiction(MainType.spherical_image, null, filterName);
    }
    private void OnSphericalVideoBtnClick()
    {
        string[] types = new string[] { "mp4"};
        OnRootItemBtnClick();
        // Like the plain video and YouTube pair, both spherical video buttons report
        // spherical_video and differ only in their subtype list.
        TypeCallback.Invoke(MainType.spherical_video, types);
        filterItemImage.sprite = sphericalVideoBtn.gameObject.transform.GetChild(0).GetComponent<Image>().sprite;
        UpdateCurrentCondiction(MainType.spherical_video, types, filterName);
    }
    private void OnSphericalYoutubeBtnClick()
    {
        string[] types = new string[] { "youtube" };
        OnRootItemBtnClick();
        TypeCallback.Invoke(MainType.spherical_video, types);
        filterItemImage.sprite = sphericalYoutubeBtn.gameObject.transform.GetChild(0).GetComponent<Image>().sprite;
        UpdateCurrentCondiction(MainType.spherical_video, types, filterName);
    }

    /// <summary>
    /// Each edit replaces only the stored phrase. The stored type and subtype are written back
    /// unchanged.
    /// </summary>
    private void SearchName(string msg)
    {
        PharseCallback.Invoke(msg);
        UpdateCurrentCondiction(filterMainType, filterSubType, msg);
    }



    /// <summary>
    /// All stored filter state is written here, so the three fields always change together.
    /// </summary>
    void UpdateCurrentCondiction(MainType mainType, string[] subtype, string pharse)
    {
        filterMainType = mainType;
        filterSubType = subtype;
        filterName = pharse;
    }

    private void Update()
    {
        // フィルターが表示中でクリックされたら
        if (Input.GetMouseButtonDown(0) && filterUI.activeInHierarchy)
        {
            // Closes only when the press lands outside both the panel and the root button. A press
            // on the root button is left to the button's own click, which toggles the panel once.
            // Closing here as well would have that click open the panel again.
            if (!RectTransformUtility.RectangleContainsScreenPoint(filterUI.GetComponent<RectTransform>(), Input.mousePosition)
                && !RectTransformUtility.RectangleContainsScreenPoint(filterItemBtn.GetComponent<RectTransform>(), Input.mousePosition))
                OnRootItemBtnClick();
        }
    }

    public void Reset()
    {
        filterMainType = MainType.all;
        filterSubType = null;
        filterName = "";
        // The listener is removed while the field is cleared, so the reset does not call the
        // phrase callback. It is added back afterwards so later typing still reaches SearchName.
        inputFieldPlus.onValueChanged.RemoveListener(SearchName);
        filterItemImage.sprite = allSprite;
        inputFieldPlus.text = "";
        inputFieldPlus.onValueChanged.AddListener(SearchName);
    }
}
