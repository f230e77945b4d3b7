/*
 * Drives the add-resource pop-out menu: Setup wires each button to a handler, and most handlers
 * start an upload of one resource type into the folder held in path, then hide the menu. Uploads
 * report back through a callback that takes an error string. There, "cancel" clears the loading
 * overlay, other non-empty text is shown and logged, and empty text fetches payment data again and
 * redraws the storage label; the spherical YouTube path refreshes on every outcome. YouTube
 * entries first collect a name and URL through a prefab shown on its own overlay canvas. Update
 * closes the menu when the user clicks outside it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Garmetor.Data;

public class AddResource : MonoBehaviour
{
    /// <summary>
    /// Folder path handed to every upload, so new resources are filed under whichever folder this
    /// field holds at the moment the button is clicked.
    /// </summary>
    public string path = "";
    /// <summary>
    /// Cached external-resource popup, filled on first use by OnAddOnlineMaterialBtnClick from
    /// either an existing view under the UI root or a newly created one.
    /// </summary>
    public ExternalResourcePopup externalResourcePopup;
    /// <summary>
    /// Both folder handlers invoke this without a null check, so it must be assigned before those
    /// buttons are clicked or a NullReferenceException is thrown.
    /// </summary>
    public Action OnAddFolder;
    public GameObject AddResourcePanelRoot;
    /// <summary>
    /// Sub-menus under the main panel. OnAddBtn and CloseAddPanel hide them together with the root,
    /// so a reopened menu starts with only the root visible; Update hides only the root.
    /// </summary>
    public GameObject videoContent;
    public GameObject modelContent;
    public GameObject sphericalMaterialContent;

    #region public property

    public Button addBtn;
    public Button addFolderBtn;
    public Button addImageBtn;
    public Button addVideoBtn;
    public Button addVoideYoutbueBtn;
    public Button addModelBtn;
    public Button addTextToModelBtn;
    public Button addAudioBtn;
    public Button addOnlineMaterialBtn;
    public Button addTargetBtn;
    public Button addSphericalImageBtn;
    public Button addSphericalVideoBtn;
    public Button addSphericalYoutubeBtn;

    /// <summary>
    /// Must carry AddYoutubeUrl and RectTransform components; CreateViewGameObject instantiates a
    /// fresh copy for each YouTube entry.
    /// </summary>
    public GameObject YoutubePrefab;

    #endregion

    public Text storageSizeText;

    /// <summary>
    /// Adds listeners without removing earlier ones, so it should run once; a second call would
    /// make each click fire its handler twice. Every button field must be assigned before this
    /// runs.
    /// </summary>
    public void Setup()
    {
        addBtn.onClick.AddListener(OnAddBtn);
        addFolderBtn.onClick.AddListener(OnAddFolderBtnClick);
        addImageBtn.onClick.AddListener(OnAddImageBtnClick);
        addVideoBtn.onClick.AddListener(OnAddVideoBtnClick);
        addVoideYoutbueBtn.onClick.AddListener(OnAddVoideYoutbueClick);
        addModelBtn.onClick.AddListener(OnAddModelbueClick);
        addTextToModelBtn.onClick.AddListener(OnAddTextToModelClick);
        addAudioBtn.onClick.AddListener(OnAddAudioBtnClick);
        addSphericalImageBtn.onClick.AddListener(OnAddSphericalImageBtnClick);
        addSphericalVideoBtn.onClick.AddListener(OnAddSphericalVideoBtnClick);
        addSphericalYoutubeBtn.onClick.AddListener(OnAddSphericalYoutubeBtnClick);
        addOnlineMaterialBtn.onClick.AddListener(OnAddOnlineMaterialBtnClick);
        addTargetBtn.onClick.AddListener(OnAddTargetBtnClick);
    }

    /// <summary>
    /// Runs inside upload callbacks that can finish after this component is destroyed; Unity's
    /// overloaded equality makes a destroyed object compare equal to null, so the check returns
    /// early instead of writing to a dead Text.
    /// </summary>
    private void UpdatePayment()
    {
        //確認物件不為NULL
        if (this == null)
        {
            return;
        }

        // Both strings come from sizes User recomputes from the payment data that was just
        // fetched, formatted with two decimals.
        var used = User.Instance.GetUsedStorageSizeUnit();
        var max = User.Instance.GetMaxStorageSizeUnit();
        storageSizeText.text = $"{used} / {max}";
    }

    /// <summary>
    /// Toggles the menu. The label is refreshed on both open and close, and closing also hides the
    /// three sub-menus so they don't reappear the next time the root is shown.
    /// </summary>
    void OnAddBtn()
    {
        SetStorageUsageLabel();

        if (AddResourcePanelRoot.activeSelf)
        {
            AddResourcePanelRoot.SetActive(false);
            videoContent.SetActive(false);
            modelContent.SetActive(false);
            sphericalMaterialContent.SetActive(false);
        }
        else
            AddResourcePanelRoot.SetActive(true);
    }

    /// <summary>
    /// Hides the root and all sub-menus; handlers call it after starting their action, whether or
    /// not that action has finished.
    /// </summary>
    private void CloseAddPanel()
    {
        AddResourcePanelRoot.SetActive(false);
        videoContent.SetActive(false);
        modelContent.SetActive(false);
        sphericalMaterialContent.SetActive(false);
    }

    /// <summary>
    /// Redraws the storage label from User's current figures without fetching anything from the
    /// server, unlike the upload callbacks.
    /// </summary>
    private void SetStorageUsageLabel()
    {
        long Used = User.Instance.GetUsedStorageSize();
        long Max = User.Instance.GetMaxStorageSize();

        string[] temp = null;

        // A zero maximum, which User returns while no payment data is loaded, skips the division.
        // Otherwise the percentage is formatted with the invariant culture so '.' is the separator
        // and temp[0] holds the whole part, e.g. Used 512 and Max 2048 give 25 and temp[0] "25".
        if (Max != 0)
        {
            //空間用量百分比
            temp = ((float)Used / (float)Max * 100).ToString(System.Globalization.CultureInfo.InvariantCulture).Split('.');
        }
        else
        {
            temp = new[] { "0" };
        }

        long.Parse(temp[0]);

        ///空間大小
        string usedUnit = User.Instance.GetUsedStorageSizeUnit();
        string maxStorageUnit = User.Instance.GetMaxStorageSizeUnit();

        storageSizeText.text = $"{usedUnit} / {maxStorageUnit}";
    }

    /// <summary>
    /// Wired to the menu's own folder button, so the panel is closed afterwards;
    /// OnRightBtnAddFolderBtnClick below is the public variant that leaves the panel as it is.
    /// </summary>
    private void OnAddFolderBtnClick()
    {
        OnAddFolder();
        CloseAddPanel();
    }

    public void OnRightBtnAddFolderBtnClick()
    {
        OnAddFolder();
    }

    private void OnAddImageBtnClick()
    {
        // Callback contract shared by the upload handlers: "cancel" means the user backed out and
        // only the loading overlay is removed; any other non-empty text is an error shown in a
        // popup and written to the log; null or empty means success, so this user's payment data
        // is fetched and awaited before UpdatePayment redraws the label from it.
        new UserReosurce().Upload(MainType.image, this.path, async delegate (string errorMsg)
         {
             if (errorMsg == "cancel")
             {
                 Loading.Instance.Remove();
             }
             else if (!string.IsNullOrEmpty(errorMsg))
             {
                 PopupView.ShowSimpleAlarmPopup(errorMsg);
                 LogFile.Instance.WriteLog(errorMsg, true);
             }
             else
             {
                 await DataHelper.Instance.SetupPaymentData(User.Instance.ID);
                 UpdatePayment();
             }
         });
        // Runs right after Upload is called and does not depend on the callback's outcome.
        CloseAddPanel();
    }

    private void OnAddVideoBtnClick()
    {
        // Same callback handling as the image upload, for video files.
        new UserReosurce().Upload(MainType.video, this.path, async delegate (string errorMsg)
         {
             if (errorMsg == "cancel")
             {
                 Loading.Instance.Remove();
             }
             else if (!string.IsNullOrEmpty(errorMsg))
             {
                 PopupView.ShowSimpleAlarmPopup(errorMsg);
                 LogFile.Instance.WriteLog(errorMsg, true);
             }
             else
             {
                 await DataHelper.Instance.SetupPaymentData(User.Instance.ID);
                 UpdatePayment();
             }
         });
        CloseAddPanel();
    }

    private void OnAddVoideYoutbueClick()
    {
        // Opens the name and URL dialog; the upload only starts once that dialog calls back with
        // both values, while the menu is closed straight away below.
        CreateViewGameObject((name, url) =>
        {
            // The video type is passed here, so the link is stored as an ordinary video resource.
            new UserReosurce().UploadYoutube(name, this.path, MainType.video, url, async delegate (string errorMsg)
            {
                if (errorMsg == "cancel")
                {
                    Loading.Instance.Remove();
                }
                else if (!string.IsNullOrEmpty(errorMsg))
                {
                    PopupView.ShowSimpleAlarmPopup(errorMsg);
                    LogFile.Instance.WriteLog(errorMsg, true);
                }
                else
                {
                    await DataHelper.Instance.SetupPaymentData(User.Instance.ID);
                    UpdatePayment();
                }
            });
        });
        CloseAddPanel();
    }

    private void OnAddModelbueClick()
    {
        // Same callback handling as the image upload, for model files.
        new UserReosurce().Upload(MainType.model, this.path, async delegate (string errorMsg)
        {
            if (errorMsg == "cancel")
            {
                Loading.Instance.Remove();
            }
            else if (!string.IsNullOrEmpty(errorMsg))
            {
                PopupView.ShowSimpleAlarmPopup(errorMsg);
                LogFile.Instance.WriteLog(errorMsg, true);
            }
            else
            {
                await DataHelper.Instance.SetupPaymentData(User.Instance.ID);
                UpdatePayment();
            }
        });
        CloseAddPanel();
    }

    private void OnAddTextToModelClick()
    {
        // Nothing is uploaded here; the text-to-model popup is created on the popup layer and
        // takes over once Setup has run.
        var textToModelPopup = UICreator.Instance.CreateView("Popup/TextToModelPopup", ViewLayer.PopupLayer, true) as TextToModelPopup;
        textToModelPopup.Setup();
        CloseAddPanel();
    }

    private void OnAddAudioBtnClick()
    {
        // Same callback handling as the image upload, for audio files.
        new UserReosurce().Upload(MainType.audio, this.path, async delegate (string errorMsg)
        {
            if (errorMsg == "cancel")
            {
                Loading.Instance.Remove();
            }
            else if (!string.IsNullOrEmpty(errorMsg))
            {
                PopupView.ShowSimpleAlarmPopup(errorMsg);
                LogFile.Instance.WriteLog(errorMsg, true);
            }
            else
            {
                await DataHelper.Instance.SetupPaymentData(User.Instance.ID);
                UpdatePayment();
            }
        });
        CloseAddPanel();
    }

    private void OnAddSphericalImageBtnClick()
    {
        // Same callback handling as the image upload, for spherical images.
        new UserReosurce().Upload(MainType.spherical_image, this.path, async delegate (string errorMsg)
        {
            if (errorMsg == "cancel")
            {
                Loading.Instance.Remove();
            }
            else if (!string.IsNullOrEmpty(errorMsg))
            {
                PopupView.ShowSimpleAlarmPopup(errorMsg);
                LogFile.Instance.WriteLog(errorMsg, true);
            }
            else
            {
                await DataHelper.Instance.SetupPaymentData(User.Instance.ID);
                UpdatePayment();
            }
        });
        CloseAddPanel();
    }

    private void OnAddSphericalVideoBtnClick()
    {
        // Same callback handling as the image upload, for spherical videos.
        new UserReosurce().Upload(MainType.spherical_video, this.path, async delegate (string errorMsg)
        {
            if (errorMsg == "cancel")
            {
                Loading.Instance.Remove();
            }
            else if (!string.IsNullOrEmpty(errorMsg))
            {
                PopupView.ShowSimpleAlarmPopup(errorMsg);
                LogFile.Instance.WriteLog(errorMsg, true);
            }
            else
            {
                await DataHelper.Instance.SetupPaymentData(User.Instance.ID);
                UpdatePayment();
            }
        });
        CloseAddPanel();
    }

    private void OnAddSphericalYoutubeBtnClick()
    {
        // Shows a YouTube warning first unless the editor config holds show_youtube set to true; a
        // missing entry and a false entry both count as not yet acknowledged.
        if (User.Instance.userData.editor_config["show_youtube"] == null || !(bool)User.Instance.userData.editor_config["show_youtube"])
        {
            PopupView.ShowSimpleAlarmPopupWithCheckbox("Resource/YoutubeWarming",
                                                       "Generic/TitleNormal",
                                                       async () =>
                                                       {
                                                           // Ticking the checkbox records the acknowledgement:
                                                           // a null entry is added, an existing one is
                                                           // overwritten, and the user data is sent to the
                                                           // server and awaited before the URL dialog opens.
                                                           // Without the tick the dialog still opens, but the
                                                           // warning comes back on the next click.
                                                           if (PopupView.IsCheck())
                                                           {
                                                               if (User.Instance.userData.editor_config["show_youtube"] == null)
                                                               {
                                                                   User.Instance.userData.editor_config.Add("show_youtube", true);
                                                               }
                                                               else
                                                               {
                                                                   User.Instance.userData.editor_config["show_youtube"] = true;
                                                               }
                                                               await APISender.Instance.UpdateUserData();
                                                           }
                                                           CreateViewGameObject((name, url) =>
                                                           {
                                                               new UserReosurce().UploadYoutube(name, this.path, MainType.spherical_video, url, async delegate (string errorMsg)
                                                               {
                                                                   // Unlike the other upload callbacks, payment data is
                                                                   // refreshed and the label redrawn for every outcome,
                                                                   // including cancel and error, before the result is
                                                                   // handled.
                                                                   await DataHelper.Instance.SetupPaymentData(User.Instance.ID);
                                                                   UpdatePayment();
                                                                   if (errorMsg == "cancel")
                                                                   {
                                                                       Loading.Instance.Remove();
                                                                   }
                                                                   else if (!string.IsNullOrEmpty(errorMsg))
                                                                   {
                                                                       PopupView.ShowSimpleAlarmPopup(errorMsg);
                                                                       LogFile.Instance.WriteLog(errorMsg, true);
                                                                   }
                                                               });
                                                           });
                                                       },
                                                       "Generic/ButtonOk");
        }
        else
        {
            CreateViewGameObject((name, url) =>
            {
                // Same upload as in the warning branch; the YouTube link is stored with the
                // spherical video type.
                new UserReosurce().UploadYoutube(name, this.path, MainType.spherical_video, url, async delegate (string errorMsg)
                {
                    await DataHelper.Instance.SetupPaymentData(User.Instance.ID);
                    UpdatePayment();
                    if (errorMsg == "cancel")
                    {
                        Loading.Instance.Remove();
                    }
                    else if (!string.IsNullOrEmpty(errorMsg))
                    {
                        PopupView.ShowSimpleAlarmPopup(errorMsg);
                        LogFile.Instance.WriteLog(errorMsg, true);
                    }
                });
            });
        }
        // Runs immediately, so the menu is already gone while the warning popup or URL dialog is
        // still open.
        CloseAddPanel();
    }

    private void OnAddTargetBtnClick()
    {
        // Same callback handling as the image upload, for the target type; unlike the other upload
        // handlers this one leaves the menu open.
        new UserReosurce().Upload(MainType.target, this.path, async delegate (string errorMsg)
        {
            if (errorMsg == "cancel")
            {
                Loading.Instance.Remove();
            }
            else if (!string.IsNullOrEmpty(errorMsg))
            {
                PopupView.ShowSimpleAlarmPopup(errorMsg);
                LogFile.Instance.WriteLog(errorMsg, true);
            }
            else
            {
                await DataHelper.Instance.SetupPaymentData(User.Instance.ID);
                UpdatePayment();
            }
        });
    }

    private void OnAddOnlineMaterialBtnClick()
    {
        // Reuses one popup instance. It checks the cached field first, then an existing view under
        // the UI root's Popup path, and only if neither exists creates a new view on the top
        // layer, which is the only case where Setup is called.
        if (externalResourcePopup == null)
        {
            var popupTransform = UICreator.Instance.uiRoot.Find("Popup/ExternalResourcePopup");
            if (popupTransform == null)
            {
                externalResourcePopup = UICreator.Instance.CreateView("Popup/ExternalResourcePopup", ViewLayer.TopLayer, true) as ExternalResourcePopup;
                // SetAsLastSibling moves the popup to the end of its parent's children, and Unity
                // UI draws later siblings on top, so the popup covers the views beside it.
                externalResourcePopup.transform.SetAsLastSibling();
                externalResourcePopup.Setup();
            }
            else
            {
                externalResourcePopup = popupTransform.gameObject.GetComponent<ExternalResourcePopup>();
                externalResourcePopup.transform.SetAsLastSibling();
                externalResourcePopup.gameObject.SetActive(true);
            }
        }
        else
        {
            externalResourcePopup.gameObject.SetActive(true);
            externalResourcePopup.transform.SetAsLastSibling();
        }

        CloseAddPanel();
    }

    /// <summary>
    /// Builds a standalone overlay canvas for the YouTube URL dialog outside the shared UI layers.
    /// The GraphicRaycaster lets the dialog's buttons receive clicks, and sortingOrder 7 draws it
    /// above overlay canvases with a lower order. The callback receives the entered name and URL.
    /// </summary>
    private void CreateViewGameObject(Action<string, string> callback)
    {
        var container = new GameObject("AddYoutubeUrl");
        var uiCanvas = container.AddComponent<Canvas>();
        uiCanvas.sortingOrder = 7;
        uiCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
        uiCanvas.pixelPerfect = true;
        uiCanvas.gameObject.AddComponent<CanvasScaler>();
        uiCanvas.gameObject.AddComponent<GraphicRaycaster>();

        var popup = Instantiate(YoutubePrefab);
        var script = popup.GetComponent<AddYoutubeUrl>();
        // The prefab is always set up with the video type; callers pick the resource type
        // themselves when they upload.
        script.Setup(MainType.video, callback);
        popup.transform.SetParent(container.transform);
        var rectTransform = popup.GetComponent<RectTransform>();
        // A zero sizeDelta makes the rect the same size as its anchor area, and a zero
        // anchoredPosition puts its pivot on the anchor reference point, so placement inside the
        // new canvas follows the prefab's anchors.
        rectTransform.sizeDelta = Vector2.zero;
        rectTransform.anchoredPosition = Vector3.zero;

        script.OnDispose += () =>
        {
        };
    }

    /// <summary>
    /// Runs every frame but acts only on a left-button press.
    /// </summary>
    void Update()
    {
        //當AddResource按鈕開起時點擊其它地方則關閉
        if (Input.GetMouseButtonDown(0))
        {
            //當滑鼠游標在 實際目標 或 加號按鈕 或 視訊按鈕 或 模型按鈕 或 360按鈕 上時不反應
            if (!RectTransformUtility.RectangleContainsScreenPoint(AddResourcePanelRoot.GetComponent<RectTransform>(), Input.mousePosition)
               && !RectTransformUtility.RectangleContainsScreenPoint(addBtn.GetComponent<RectTransform>(), Input.mousePosition)
               && !RectTransformUtility.RectangleContainsScreenPoint(videoContent.GetComponent<RectTransform>(), Input.mousePosition)
               && !RectTransformUtility.RectangleContainsScreenPoint(modelContent.GetComponent<RectTransform>(), Input.mousePosition)
               && !RectTransformUtility.RectangleContainsScreenPoint(sphericalMaterialContent.GetComponent<RectTransform>(), Input.mousePosition)
               )
            {
                // Only the root is hidden here; the sub-menus keep their active state and the
                // storage label is not refreshed.
                AddResourcePanelRoot.gameObject.SetActive(false);
            }
        }
    }
}
