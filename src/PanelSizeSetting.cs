/*
 * Builds the screen-size dropdown from the project's orientation list and keeps the chosen size in
 * sync with the engine. Setup wires the buttons, creates one option per orientation under a phone,
 * pad, headset or custom group chosen by its platform number, picks the current option from the
 * stored default resolution or a fallback, and pushes it to EngineStatus.CurrentOrientation.
 * Selecting an option rewrites default_resolution as "w,h" and passes its list index to
 * ObjFactory.Instance.SetTransformAttribute. Deleting one removes it from the project list and
 * reports the old index through OnOrientationModify. The header label follows OnOrientationChange
 * until Dispose unsubscribes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ProjectData = Garmetor.Data.ProjectData;
using Engine;
using UnityEngine;
using UnityEngine.UI;

public class PanelSizeSetting : MonoBehaviour
{
    public Button showDetail;
    public Text showDetailText;
    public RectTransform detailRoot;
    public RectTransform contentRoot;
    /// <summary>
    /// Clicks inside this area or inside detailRoot do not close the open dropdown (see Update).
    /// </summary>
    public RectTransform blockZone;
    /// <summary>
    /// Template cloned once per orientation by AddSizeItem.
    /// </summary>
    public PanelSizeSettingItem panelSizeSettingItem;
    public ToggleGroup toggleGroup;
    /// <summary>
    /// Fallback option chosen in GenerateOptions when no option matches the stored default
    /// resolution.
    /// </summary>
    public PanelSizeSettingItem defaulItem;
    /// <summary>
    /// Selected option; Setup reads its orientation right after GenerateOptions, so GenerateOptions
    /// must leave it non-null.
    /// </summary>
    public PanelSizeSettingItem currentItem;
    public Button addPanelBtn;

    [System.Serializable]
    public class PanelItem
    {
        public RectTransform panelRoot;
        public RectTransform panelContentRoot;
    }
    /// <summary>
    /// Option groups selected by Orientation.platform in AddSizeItem: 0 phone, 1 pad, 2 headset, 3
    /// custom.
    /// </summary>
    public PanelItem phonePanel = new PanelItem();
    public PanelItem padPanel = new PanelItem();
    public PanelItem headsetPanel = new PanelItem();
    public PanelItem customPanel = new PanelItem();

    #region 生命周期方法
    /// <summary>
    /// Order matters: GenerateOptions sets currentItem before UpdateScreen reads it, and the label
    /// reads CurrentOrientation only after UpdateScreen has set it.
    /// </summary>
    public void Setup()
    {
        AssignAction();
        GenerateOptions();
        UpdateScreen(currentItem.orientation);
        showDetailText.text = EngineStatus.CurrentOrientation.width + " : " + EngineStatus.CurrentOrientation.height;
        EngineStatus.OnOrientationChange += UpdateUI;
    }

    /// <summary>
    /// Yields one frame so layout components have recalculated sizes before the callback reads
    /// them.
    /// </summary>
    IEnumerator WaitForUIUpdate(Action callback)
    {
        yield return null;
        callback();
    }
    /// <summary>
    /// Clamps the dropdown height to its content, capped at 378: content 500 high gives 378,
    /// content 200 high gives 200.
    /// </summary>
    private void InitUI()
    {
        if (contentRoot.sizeDelta.y > 378f)
        {
            detailRoot.sizeDelta = new Vector2(detailRoot.sizeDelta.x, 378f);
        }
        else
        {
            detailRoot.sizeDelta = new Vector2(detailRoot.sizeDelta.x, contentRoot.sizeDelta.y);
        }
    }
    private void AssignAction()
    {
        // Toggles the dropdown; when it opens, sizing waits a frame so contentRoot already has its
        // laid-out height.
        showDetail.onClick.AddListener(() =>
        {
            detailRoot.gameObject.SetActive(!detailRoot.gameObject.activeSelf);
            if (detailRoot.gameObject.activeSelf)
            {
                StartCoroutine(WaitForUIUpdate(() =>
                {
                    InitUI();
                }));
            }
        });
        addPanelBtn.onClick.AddListener(() =>
        {

            // Opens the add-size popup with a reference to this component, then toggles the
            // dropdown through ClosePanel.
            PanelSizeSettingPopup popup = (UICreator.Instance.CreateView("Popup/PanelSizeSettingPopup", ViewLayer.PopupLayer, true) as PanelSizeSettingPopup);
            popup.Setup(this);
            ClosePanel();
        });
    }

    private void GenerateOptions()
    {
        PanelSizeSettingItem phoneItem = null;
        PanelSizeSettingItem padItem = null;
        // An empty default resolution is replaced by "720,1280" and written back to the project
        // data, so AsVec2 always gets a value.
        if (string.IsNullOrEmpty(EngineStatus.currentProjectData.default_resolution))
        {


            EngineStatus.currentProjectData.default_resolution = "720,1280";
        }
        UnityEngine.Vector2 defaultSize = EngineStatus.currentProjectData.default_resolution.AsVec2();
        // The first Ratio16x9 option becomes phoneItem and the first Ratio9x16 becomes padItem; an
        // option whose size equals the default becomes current, so with "720,1280" the 720×1280
        // entry is picked and a later duplicate wins.
        foreach (var item in EngineStatus.currentProjectData.orientation)
        {
            PanelSizeSettingItem itemView = AddSizeItem(item);
            if (itemView.orientation.type == (int)ProjectData.Orientation.Type.Ratio16x9 && phoneItem == null)
            {
                phoneItem = itemView;
            }

            if (itemView.orientation.type == (int)ProjectData.Orientation.Type.Ratio9x16 && padItem == null)
            {
                padItem = itemView;
            }
            if (defaultSize.x == item.width && defaultSize.y == item.height)
            {
                currentItem = itemView;
                itemView.toggleBtn.isOn = true;
            }
        }
        // For "vr" projects with a 16x9 option the fallback is that option, otherwise the 9x16
        // one. Turning a toggle on runs the option's OnSelete handler, which also sets currentItem
        // and default_resolution.
        if (phoneItem != null && EngineStatus.currentProjectData.proj_type == "vr")
        {
            defaulItem = phoneItem;
            if (currentItem == null)
            {
                phoneItem.toggleBtn.isOn = true;
            }
        }
        else
        {
            defaulItem = padItem;
            if (currentItem == null)
            {
                padItem.toggleBtn.isOn = true;
            }
        }
        // Covers the case where no toggle callback assigned currentItem.
        if (currentItem == null)
        {
            currentItem = defaulItem;
        }

        // Finds the current orientation in the project list by reference and hands that index to
        // ObjFactory.
        ObjFactory.Instance.SetTransformAttribute(EngineStatus.currentProjectData.orientation.FindIndex((item) => item == currentItem.orientation));
    }

    /// <summary>
    /// Appends a new orientation and reports it as (new index, -1); deletion reports (-1, old
    /// index). No view is created here; AddSizeItem does that.
    /// </summary>
    public ProjectData.Orientation AddSizeData(ProjectData.Orientation.Type _type, ProjectData.Orientation.Platform _platform, int _width, int _height, string _title)
    {
        ProjectData.Orientation item = new ProjectData.Orientation { type = (int)_type, platform = (int)_platform, width = _width, height = _height, title = _title };
        EngineStatus.currentProjectData.orientation.Add(item);
        EngineStatus.OnOrientationModify?.Invoke(EngineStatus.currentProjectData.orientation.Count - 1, -1);
        return item;
    }



    private void UpdateScreen(ProjectData.Orientation orientation)
    {
        EngineStatus.CurrentOrientation = orientation;
    }


    /// <summary>
    /// Subscribed to OnOrientationChange in Setup; shows the size as "width : height".
    /// </summary>
    private void UpdateUI(ProjectData.Orientation orientation)
    {
        showDetailText.text = orientation.width + " : " + orientation.height;

    }


    public PanelSizeSettingItem AddSizeItem(ProjectData.Orientation orientation)
    {

        PanelItem currentRoot = null;
        // Any other platform value leaves currentRoot null.
        switch (orientation.platform)
        {
            case 0:
                currentRoot = phonePanel;
                break;
            case 1:
                currentRoot = padPanel;
                break;
            case 2:
                currentRoot = headsetPanel;
                break;
            case 3:
                currentRoot = customPanel;
                break;

            default:
                break;
        }
        PanelSizeSettingItem item = Instantiate(panelSizeSettingItem, currentRoot.panelContentRoot);
        item.toggleBtn.group = toggleGroup;
        item.Setup(orientation);
        item.OnDelete += (ProjectData.Orientation data) =>
        {
            // The index is read before Remove, since afterwards IndexOf would no longer find the
            // entry.
            EngineStatus.OnOrientationModify?.Invoke(-1, EngineStatus.currentProjectData.orientation.IndexOf(data));
            EngineStatus.currentProjectData.orientation.Remove(data);
            // Destroy is deferred to the end of the frame, so the deleted option still counts as a
            // child; more than one child means another option remains and the group stays visible.
            currentRoot.panelRoot.gameObject.SetActive(currentRoot.panelContentRoot.childCount > 1);
            // Disables the group's ContentSizeFitter for one frame and re-enables it the next, so
            // the group resizes without the removed option, then re-clamps the dropdown height.
            StartCoroutine(WaitForUIUpdate(() =>
                {
                    currentRoot.panelRoot.GetComponent<ContentSizeFitter>().enabled = false;
                    StartCoroutine(WaitForUIUpdate(() =>
                        {
                            currentRoot.panelRoot.GetComponent<ContentSizeFitter>().enabled = true;
                            InitUI();
                            UnityEngine.Debug.Log(EngineStatus.CurrentOrientation);
                        }));
                }));

        };
        item.OnSelete += (PanelSizeSettingItem i, int w, int h) =>
        {
            EngineStatus.currentProjectData.default_resolution = w + "," + h;
            currentItem = i;
            UpdateScreen(i.orientation);
            ObjFactory.Instance.SetTransformAttribute(EngineStatus.currentProjectData.orientation.FindIndex((item) => item == currentItem.orientation));
        };

        // A group is shown as soon as it holds an option.
        currentRoot.panelRoot.gameObject.SetActive(true);
        return item;
    }

    private void Update()
    {
        if (detailRoot.gameObject.activeSelf)
        {
            // While open, a left click outside both blockZone and detailRoot closes the dropdown.
            if (Input.GetMouseButtonDown(0) && !RectTransformUtility.RectangleContainsScreenPoint(blockZone, Input.mousePosition) && !RectTransformUtility.RectangleContainsScreenPoint(detailRoot, Input.mousePosition))
            {
                ClosePanel();
            }
        }
    }

    private void ClosePanel()
    {
        // Toggles rather than hides; Update calls it only while the dropdown is open.
        detailRoot.gameObject.SetActive(!detailRoot.gameObject.activeSelf);
    }

    public void Dispose()
    {
        EngineStatus.OnOrientationChange -= UpdateUI;
    }
    #endregion


}
