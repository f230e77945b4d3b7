/*
 * Builds an iframe embed snippet for a project and shows a scaled preview of its cover. Setup
 * fills the domain field, wires the buttons, size fields and autoplay toggle, writes the first
 * snippet and starts the cover load. Each size or autoplay change rebuilds the snippet and layout
 * box through UpdateCodeInputField, then fits the cover with ResizeScreen, which depends on the
 * layout box just computed. Copy places the same snippet on the system clipboard and closes the
 * popup.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Garmetor.Data;
using System;
using UnityEngine.EventSystems;
using UnityToolbox;

public class WebXRPopup : BasicUI
{

    public Button cancelBtn;
    public Button copyBtn;

    public InputField widthInputField;
    public InputField heightInputField;
    public InputField domainInputField;
    public InputField codeInputField;

    public Button embedIntroBtn;
    public Button privacyBtn;

    public TogglePlus autoPlayToggle;

    /// <summary>
    /// Snippet size in pixels; the input handlers keep both values at 1 or more.
    /// </summary>
    public int width = 1920;
    public int height = 640;
    /// <summary>
    /// Starts off, and Setup shows this value on the toggle before attaching its listener.
    /// </summary>
    private bool autoplay = false;

    public Garmetor.Data.ProjectData projectData;
    public LayoutElement layoutElement;
    public RectTransform projectCoverSize;
    public RawImage projectCoverImage;
    public Texture2D coverTex;
    public List<Texture2D> defautTexs;

    public void Setup(Garmetor.Data.ProjectData _projectData)
    {
        projectData = _projectData;
        // Takes the first web_domain entry from the user's editor config.
        domainInputField.text = User.Instance.userData.editor_config["web_domain"][0].ToString();

        cancelBtn.onClick.AddListener(Cancel);
        copyBtn.onClick.AddListener(OnOkBtnClicked);

        widthInputField.onValueChanged.AddListener(WidthInput);
        heightInputField.onValueChanged.AddListener(HeightInput);

        privacyBtn.onClick.AddListener(() =>
        {
            Application.OpenURL("https://www.arstudio.example/user-agreement.php");
        });

        autoPlayToggle.isOn = autoplay;
        autoPlayToggle.onValueChanged.AddListener(AutoPlayToggle);

        UpdateCodeInputField();

        DownloadProjectCover();
    }

    async void DownloadProjectCover()
    {
        // With a cover URL, the image is downloaded to a cache file named from the URL, read back
        // and decoded. Otherwise a bundled texture is picked by project type.
        if (projectData.proj_cover_urls.Count > 0)
        {
            // 取得 url 
            string url = projectData.proj_cover_urls[0];

            string downloadPath = Downloader.GetCacheFilesLocation() + Downloader.UrlToCacheFileName(url);

            // Download user new image        
            await Downloader.Instance.DownloadFileAsync(url, downloadPath, false);

            // Load file
            byte[] data = await FileTools.ReadFile(downloadPath);
            // The 2x2 size is a placeholder, since LoadImage resizes the texture to the image.
            // When LoadImage returns false, the preview is left unchanged.
            coverTex = new Texture2D(2, 2);
            if (coverTex.LoadImage(data))
            {
                projectCoverImage.texture = coverTex;
                // Downloaded covers are dimmed more than the defaults, 0.4 grey against 0.8.
                projectCoverImage.color = new Color(0.4f, 0.4f, 0.4f);
                ResizeScreen();
            }
        }
        else
        {
            // defautTexs must hold five textures in the order ar, ar_slam, vr, hand, mix. An
            // unlisted type keeps the current coverTex.
            switch (projectData.proj_type)
            {
                case "ar":
                    coverTex = defautTexs[0];
                    break;
                case "ar_slam":
                    coverTex = defautTexs[1];
                    break;
                case "vr":
                    coverTex = defautTexs[2];
                    break;
                case "hand":
                    coverTex = defautTexs[3];
                    break;
                case "mix":
                    coverTex = defautTexs[4];
                    break;
                default:
                    break;
            }
            projectCoverImage.texture = coverTex;
            projectCoverImage.color = new Color(0.8f, 0.8f, 0.8f);
            ResizeScreen();
        }
    }

    public void WidthInput(string value)
    {
        // onValueChanged fires on each keystroke, so text that is empty, non-numeric or below 1 is
        // replaced at once by the last accepted width. For example, clearing "1920" puts "1920"
        // back.
        if (int.TryParse(value, out int result))
        {
            if (result >= 1)
            {
                width = result;
                UpdateCodeInputField();
                ResizeScreen();
            }
            else
            {
                widthInputField.text = width.ToString();
            }
        }
        else
        {
            widthInputField.text = width.ToString();
        }
    }

    public void HeightInput(string value)
    {
        // Height follows the same rules as WidthInput.
        if (int.TryParse(value, out int result))
        {
            if (result >= 1)
            {
                height = result;
                UpdateCodeInputField();
                ResizeScreen();
            }
            else
            {
                heightInputField.text = height.ToString();
            }
        }
        else
        {
            heightInputField.text = height.ToString();
        }
    }

    public void AutoPlayToggle(bool value)
    {
        autoplay = value;
        UpdateCodeInputField();
        ResizeScreen();
    }

    private void UpdateCodeInputField()
    {
        // width / height is integer division, so 1920 by 640 gives 3 and the else branch sets
        // minHeight to 672 * 640 / 1920 = 224 and minWidth to 672. 800 by 600 gives 1, so
        // minHeight is 222 and minWidth 296.
        if(3f > width / height)
        {
            layoutElement.minHeight = 222;
            layoutElement.minWidth = 222 * width / height;
        }
        else
        {
            layoutElement.minHeight = 672 * height / width;
            layoutElement.minWidth = 672;
        }

        var settingData = DataStorage.Instance.SettingData.GetAllData()[0] as Garmetor.Data.SettingData;
        // Autoplay only appends ?autoplay=1 to the src; the rest of the snippet is the same.
        if (autoplay)
        {

            // This displayed text allows camera for the webxr origin; the copied text in
            // OnOkBtnClicked does too, so the two are identical.
            codeInputField.text = $"<iframe width=\"{width}\" height=\"{height}\" src=\"{settingData.webar_url}/embed/{User.Instance.ID}/{projectData.proj_id}?autoplay=1\" title=\"VALVOVEX player\" frameborder=\"0\" allow=\"camera https://webxr.arstudio.example; accelerometer; autoplay; clipboard-write; encrypted-media; gyroscope; picture-in-picture; web-share\" allowfullscreen></iframe>";
        }
        else
        {
            codeInputField.text = $"<iframe width=\"{width}\" height=\"{height}\" src=\"{settingData.webar_url}/embed/{User.Instance.ID}/{projectData.proj_id}\" title=\"VALVOVEX player\" frameborder=\"0\" allow=\"camera https://webxr.arstudio.example; accelerometer; autoplay; clipboard-write; encrypted-media; gyroscope; picture-in-picture; web-share\" allowfullscreen></iframe>";
        }
    }

    private void ResizeScreen()
    {
        // Scales the cover so it fills the whole layout box. For example, a 672x224 box is wider
        // than a 1024x768 cover, so the image gets width 672 and height 504. It reads coverTex, so
        // a texture must be assigned first.
        if(layoutElement.minWidth / layoutElement.minHeight > (float)coverTex.width/(float)coverTex.height)
        {
            projectCoverImage.rectTransform.sizeDelta = new Vector2(layoutElement.minWidth, layoutElement.minWidth * ((float)coverTex.height/(float)coverTex.width));
        }else if(layoutElement.minWidth / layoutElement.minHeight < (float)coverTex.width / (float)coverTex.height)
        {
            projectCoverImage.rectTransform.sizeDelta = new Vector2(layoutElement.minHeight * ((float)coverTex.width / (float)coverTex.height), layoutElement.minHeight);
        }
        else
        {
            projectCoverImage.rectTransform.sizeDelta = new Vector2(layoutElement.minWidth, layoutElement.minHeight);
        }
    }

    private void Update()
    {
        // Tab moves selection to the selectable found downward from the current one.
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            if (EventSystem.current.currentSelectedGameObject != null)
            {
                Selectable next = EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnDown();

                if (next != null)
                {

                    InputField inputfield = next.GetComponent<InputField>();
                    if (inputfield != null)
                        inputfield.OnPointerClick(new PointerEventData(EventSystem.current));  //if it's an input field, also set the text caret

                    EventSystem.current.SetSelectedGameObject(next.gameObject, new BaseEventData(EventSystem.current));
                }
            }
        }
    }

    public void Cancel()
    {
        base.Dispose();
    }

    private void OnOkBtnClicked()
    {
        // Rebuilds the snippet from width, height and autoplay rather than reading codeInputField,
        // so text edited by hand in that field is not what gets copied.
        var settingData = DataStorage.Instance.SettingData.GetAllData()[0] as Garmetor.Data.SettingData;
        if (autoplay)
        {
            GUIUtility.systemCopyBuffer = $"<iframe width=\"{width}\" height=\"{height}\" src=\"{settingData.webar_url}/embed/{User.Instance.ID}/{projectData.proj_id}?autoplay=1\" title=\"VALVOVEX player\" frameborder=\"0\" allow=\"camera https://webxr.arstudio.example; accelerometer; autoplay; clipboard-write; encrypted-media; gyroscope; picture-in-picture; web-share\" allowfullscreen></iframe>";
        }
        else
        {
            GUIUtility.systemCopyBuffer = $"<iframe width=\"{width}\" height=\"{height}\" src=\"{settingData.webar_url}/embed/{User.Instance.ID}/{projectData.proj_id}\" title=\"VALVOVEX player\" frameborder=\"0\" allow=\"camera https://webxr.arstudio.example; accelerometer; autoplay; clipboard-write; encrypted-media; gyroscope; picture-in-picture; web-share\" allowfullscreen></iframe>";
        }
        
        Dispose();
    }

}
