/*
 * Shows the signed-in user's target images in a scroll list and lets the user select them by plain
 * click, Ctrl/Command toggle or Shift range, then delete or download the selection or upload a new
 * target. Setup first confirms the session, then wires the buttons and subscribes to target
 * storage updates, so the list is rebuilt whenever stored targets change. The popup keeps one
 * TargetItemData per stored target, in storage order. Rows look items up by index and redraw their
 * highlight whenever UpdateTargetUI fires. Drag events from rows move a floating, semi-transparent
 * preview image that this popup owns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Networking;
using UnityEngine.EventSystems;

using Garmetor.Data;
using System.IO;
using ImaginationOverflow.UniversalDeepLinking;

public class TargetPopup : BasicUI
{
    /// <summary>
    /// Raised after a selection change, so each row can refresh its highlight from its item's
    /// isSelect flag.
    /// </summary>
    public Action UpdateTargetUI;

    public Button closeBtn = null;

    public InfinityScroll infinityScrollTarget = null;

    public Scrollbar targetSlider = null;
    /// <summary>
    /// Set only inside the scroll list's Init callback; until then UpdateUserTargets fills the data
    /// but builds no rows.
    /// </summary>
    bool isTargetInit = false;

    public Button tarDelBtn = null;
    public Button tarDownloadBtn = null;

    public Button addTargetBtn = null;

    /// <summary>
    /// Rebuilt from storage on every update; a row's index into this list is the id it is shown
    /// with.
    /// </summary>
    List<TargetItemData> targetItemDatas = new List<TargetItemData>();

    /// <summary>
    /// Pairs a stored target with per-row view state, such as selection and the cached thumbnail,
    /// that lasts only until the list is rebuilt.
    /// </summary>
    public class TargetItemData
    {
        public TargetData res;
        public SortData sort;
    }



    /// <summary>
    /// Left clicks outside this rect clear the whole selection in Update.
    /// </summary>
    public RectTransform selectArea = null;

    /// <summary>
    /// Both flags are rewritten every frame from the held modifier keys in Update.
    /// </summary>
    public bool mutiSelect = false;
    public bool rangeSelect = false;



    public Texture2D missingTexture;

    /// <summary>
    /// The single drag preview; creating a new one destroys the previous one first.
    /// </summary>
    private Image previewImage;


    public void Setup()
    {

        // All wiring waits for the session check, so if the user exits from the failure popup, no
        // button is hooked up.
        CheckLogin(() =>
        {
            // Hot keys stay off while the popup is open; OnDestroy turns them back on.
            HotKey.HotKeyReader.Instance.allowHotKey = false;

            InitTarget();

            addTargetBtn.onClick.AddListener(OnAddTargetBtnClick);
            tarDelBtn.onClick.AddListener(DelectSelectTar);
            tarDownloadBtn.onClick.AddListener(DownloadSelectTar);
            closeBtn.onClick.AddListener(() =>
            {
                Dispose();
            });

            // Removed again in OnDestroy.
            DataStorage.Instance.TargetData.OnUpdate += UpdateUserTargets;
        });

    }

    async void CheckLogin(Action success)
    {
        // Guest sessions skip the server check and succeed at once.
        if (User.Instance.ID != "guest" && User.Instance.SESSION != "ghost")
        {
            // Sends the session key of the first stored login record; the response's data.result
            // flag decides validity.
            JObject dataObj = await APISender.Instance.IsSessionValid(User.Instance.ID, (DataStorage.Instance.LoginData.GetAllData()[0] as LoginData).session_key);
            bool isValid = (bool)dataObj["data"]["result"];
            if (isValid)
            {
                success();
            }
            else
            {
                PopupView.ShowAlarmPopup("Msg/SessionFaild", "Generic/TitleWarning", () =>
                {
                    // Retry reruns the whole check with the same callback, so success runs only
                    // after a valid answer.
                    CheckLogin(success);
                }, "Generic/ButtonRetry", () =>
                {
                    MainMono.Instance.ChangeToLoginPage();
                    Dispose();
                }, "Generic/ButtonExit");
            }
        }
        else
        {
            success();
        }
    }
    public void InitTarget()
    {
        // Runs only while the scroll list is active and not yet set up; the Init callback marks
        // the list ready and fills it for the first time.
        if (infinityScrollTarget.gameObject.activeInHierarchy && !isTargetInit)
        {
            this.infinityScrollTarget.Init(() =>
            {
                isTargetInit = true;
                UpdateUserTargets();
            });
        }
    }
    void OnAddTargetBtnClick()
    {

        new UserReosurce().Upload(MainType.target, "", async (errorMsg) =>
        {
            // "cancel" means the user dismissed the upload, so only the loading indicator is
            // removed. Any other non-empty message is shown and logged. An empty message counts as
            // success, and the user's payment data is then refreshed.
            if (errorMsg == "cancel")
            {
                Loading.Instance.Remove();
                return;
            }
            else if (!string.IsNullOrEmpty(errorMsg))
            {
                PopupView.ShowSimpleAlarmPopup(errorMsg);
                LogFile.Instance.WriteLog(errorMsg);
                return;
            }

            await DataHelper.Instance.SetupPaymentData(User.Instance.ID);
        });
    }

    void UpdateUserTargets()
    {
        // The slider value is saved before the rows are rebuilt and restored afterwards, so a
        // refresh keeps the scroll position.
        float sliderValue = targetSlider.value;
        targetItemDatas = new List<TargetItemData>();
        // Each entry gets a fresh SortData, so selections and cached thumbnails are dropped on
        // every refresh.
        DataStorage.Instance.TargetData.GetAllData().ForEach(item => targetItemDatas.Add(new TargetItemData { res = item as TargetData, sort = new SortData() }));


        // Must run before rows are added, so rows read the current isUse values.
        UpdateUsedStatus();

        if (isTargetInit)
        {
            infinityScrollTarget.RemoveAllItem();
            List<int> ids = new List<int>();
            foreach (var data in targetItemDatas)
            {
                // The ids are simply 0 to n-1; three targets give 0, 1 and 2, which rows pass back
                // to GetTargetItemData.
                ids.Add(ids.Count);
            }
            infinityScrollTarget.AddItemWithIndex(ids);
            targetSlider.value = sliderValue;
        }
    }
    void UpdateUsedStatus()
    {
        // Collects the distinct target ids that any project refers to; a target counts as in use
        // if at least one project lists it.
        List<String> target_ids = new List<String>();


        DataStorage.Instance.ProjectData.GetAllData().ForEach(item =>
        {
            foreach (var id in (item as ProjectData).target_ids)
            {
                if (!target_ids.Contains(id))
                {
                    target_ids.Add(id);
                }
            }
        });


        // Writes isUse onto the stored TargetData objects themselves, which the entries in
        // targetItemDatas reference.
        DataStorage.Instance.TargetData.GetAllData().ForEach(item =>
        {
            (item as TargetData).isUse = target_ids.Contains((item as TargetData).target_id);
        });
    }

    public TargetItemData GetTargetItemData(int id)
    {
        // An id past the end returns null, and the row then shows a placeholder name.
        if (id < targetItemDatas.Count)
            return targetItemDatas[id];
        return null;
    }

    public void CreatePreviewImage(TargetItemData data)
    {
        // Only one preview exists at a time, so any earlier one is destroyed first.
        if (previewImage != null)
            GameObject.Destroy(previewImage.gameObject);
        GameObject copy = new GameObject();
        copy.name = "DraggableItemPreviewImage";

        //Preview object canvas will overrite drag target and to top
        var copylayoutElement = copy.AddComponent<UnityEngine.UI.LayoutElement>();
        copylayoutElement.ignoreLayout = true;
        //Add preview image to top canvas to prevent drag target to override it
        copy.transform.SetParent(gameObject.GetComponentInParent<Canvas>().transform);

        var copyImage = copy.AddComponent<Image>();


        Texture2D tex;
        if (data.sort.tex != null)
        {
            tex = data.sort.tex;
        }
        else
        {
            tex = missingTexture;
        }
        // Uses the row's cached thumbnail, or missingTexture if it has not loaded yet; the sprite
        // pivot is at the bottom-left corner.
        Sprite sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.zero);
        copyImage.sprite = sprite;
        copyImage.color = new Color(1, 1, 1, 0.7f);

        //Prevent copy object raycast interrupt drag target event
        copyImage.raycastTarget = false;

        var thisImageRect = this.GetComponent<RectTransform>();
        var copyImageRect = copyImage.GetComponent<RectTransform>();
        copyImageRect.anchorMax = thisImageRect.anchorMax;
        copyImageRect.anchorMin = thisImageRect.anchorMax;
        copyImageRect.anchoredPosition = thisImageRect.anchorMax;
        // A fixed 64 by 64 size; the real position is set on each drag frame by SetPosToMouse.
        copyImageRect.sizeDelta = new Vector2(64, 64);
        previewImage = copyImage;
    }

    public void SetPosToMouse()
    {
        if (previewImage != null)
        {
            previewImage.rectTransform.position = Input.mousePosition;
        }
    }

    public void DeletePreviewObj(TargetItemData data)
    {
        if (previewImage != null)
        {
            if (!data.sort.isFolder)
            {
                // For non-folder items, the sprite built in CreatePreviewImage is destroyed along
                // with the object; the texture it wraps stays cached on the item.
                DestroyImmediate(previewImage.sprite);
            }
            Destroy(previewImage.gameObject);
            previewImage = null;
        }
    }

    public void SelectItem(TargetItemData data)
    {

        // Shift range anchor: rangeEndIndex ends up as the last selected item before the clicked
        // one or, if there is none, the first selected item after it. Example with items 0 to 5,
        // where 1 and 3 are selected, and a click on 5: end becomes 1, then 3, start becomes 5,
        // and items 3 to 5 end up selected.
        int rangeStartIndex = -1;
        int rangeEndIndex = -1;
        foreach (var item in targetItemDatas)
        {
            // A plain click selects only the clicked item and clears all others.
            if (!mutiSelect && !rangeSelect)
            {
                item.sort.isSelect = item == data;
            }
            else if (mutiSelect)
            {
                // Ctrl/Command only adds the clicked item and never clears others.
                if (item == data)
                {
                    item.sort.isSelect = true;
                }
            }
            else if (rangeSelect)
            {

                if (item == data)
                {
                    rangeStartIndex = targetItemDatas.IndexOf(data);
                    item.sort.isSelect = true;
                }
                else if (rangeStartIndex == -1 || rangeEndIndex == -1)
                {
                    if (item.sort.isSelect)
                    {
                        rangeEndIndex = targetItemDatas.IndexOf(item);
                    }
                }

                if (rangeStartIndex != -1 && rangeEndIndex != -1)
                {
                    break;
                }
            }
        }

        // GetRange excludes endIndex, but that end item is either the clicked item or the anchor,
        // and both are already selected. For start 3 and end 5, GetRange(3, 2) marks items 3 and
        // 4.
        if (rangeSelect && rangeStartIndex != -1 && rangeEndIndex != -1)
        {
            int startIndex = rangeStartIndex < rangeEndIndex ? rangeStartIndex : rangeEndIndex;
            int endIndex = rangeEndIndex < rangeStartIndex ? rangeStartIndex : rangeEndIndex;
            foreach (var item in targetItemDatas.GetRange(startIndex, endIndex - startIndex))
            {
                item.sort.isSelect = true;
            }
        }

        // Delete is enabled only if some selected target is not in use; download is enabled if any
        // target is selected.
        tarDelBtn.interactable = targetItemDatas.Where(item => item.sort.isSelect && !item.res.isUse).ToList().Count > 0;
        tarDownloadBtn.interactable = targetItemDatas.Where(item => item.sort.isSelect).ToList().Count > 0;
        UpdateTargetUI?.Invoke();
    }

    /// <summary>
    /// Only recomputes the button states from the current flags; it changes no selection itself.
    /// </summary>
    public void DeselectItem(TargetItemData data)
    {
        tarDelBtn.interactable = targetItemDatas.Where(item => item.sort.isSelect && !item.res.isUse).ToList().Count > 0;
        tarDownloadBtn.interactable = targetItemDatas.Where(item => item.sort.isSelect).ToList().Count > 0;
    }

    void DelectSelectTar()
    {
        var deleteList = new List<UnitData>();
        // If any selected target is in use by a project, nothing at all is deleted.
        if (targetItemDatas.Find(item => item.res.isUse && item.sort.isSelect) != null)
        {
            PopupView.ShowSimpleAlarmPopup("Msg/TargetDataisInUse");
            return;
        }
        foreach (var item in targetItemDatas)
        {
            if (item.sort.isSelect)
            {
                new UserReosurce().DeleteTarget(item.res);
                deleteList.Add(item.res);
            }
        }

        DataStorage.Instance.TargetData.RemoveDatas(deleteList);

        // The local payment record's target count drops by the number of targets removed.
        User.Instance.GetPaymentData().total_targets -= deleteList.Count;

        tarDelBtn.interactable = false;
        tarDownloadBtn.interactable = false;
    }

    void DownloadSelectTar()
    {
        // Downloads the selected targets one after another into the first chosen folder, naming
        // each file after the target with a .jpg extension. Each download is registered with the
        // download manager first and marked complete once it finishes.
        new FileBrowser(null, false, "選擇存放位置").OpenFolderPanel(async (paths) =>
        {
            foreach (var item in targetItemDatas)
            {
                if (item.sort.isSelect)
                {
                    int uid = DownloadManagerController.Instance.AddDownLoadItem(DownloadManagerController.Type.Download, item.res.target_name.UnicodeToString(), "target", "jpg");
                    await Downloader.Instance.DownloadFileAsync(item.res.image_url, Path.Combine(paths[0], item.res.target_name.UnicodeToString() + ".jpg"));
                    DownloadManagerController.Instance.UpdateItemProgress(uid, 1, "down");
                }
            }
            // After all downloads, the selection is cleared and the rows are redrawn.
            foreach (var item in targetItemDatas)
            {
                item.sort.isSelect = false;
            }

            tarDelBtn.interactable = false;
            tarDownloadBtn.interactable = false;

            UpdateTargetUI?.Invoke();
        }, (errorMsg) =>
         {
             PopupView.ShowSimpleAlarmPopup("選擇路徑錯誤");
         }, () =>
         {

         });
    }


    void Update()
    {

        // A left click outside selectArea clears the selection, but only while hot keys are
        // allowed and the list is ready.
        if (Input.GetMouseButtonDown(0) && HotKey.HotKeyReader.Instance.allowHotKey)
        {
            if (!RectTransformUtility.RectangleContainsScreenPoint(selectArea, Input.mousePosition))
            {
                if (isTargetInit)
                {
                    foreach (var item in targetItemDatas)
                    {
                        item.sort.isSelect = false;
                    }


                    tarDelBtn.interactable = false;
                    tarDownloadBtn.interactable = false;

                    UpdateTargetUI?.Invoke();
                }

            }
        }


        // Control/Command takes priority over Shift when both are held.
        if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) ||
            Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand))
        {
            mutiSelect = true;
            rangeSelect = false;
        }
        else if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
        {
            mutiSelect = false;
            rangeSelect = true;
        }
        else
        {
            rangeSelect = false;
            mutiSelect = false;
        }


    }


    /// <summary>
    /// Undoes Setup's storage subscription and its hot-key change.
    /// </summary>
    void OnDestroy()
    {
        DataStorage.Instance.TargetData.OnUpdate -= UpdateUserTargets;
        HotKey.HotKeyReader.Instance.allowHotKey = true;
    }

}
