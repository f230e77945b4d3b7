/*
 * Edits a skybox switch event held by a click, gyro or time trigger wrapper, letting the user
 * choose a spherical image or video resource. The chosen resource's id is written to the event's
 * skyboxID. SetUp unwraps the event, records the detail panel position, shows the stored choice
 * and wires the buttons. A missing or stale resource id opens the selection popup at once, and
 * closing it with no choice deletes the editor and its event. Deletion removes the event from the
 * trigger the wrapper came from, then reports to the owner through OnDelete before destroying the
 * object.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Garmetor.Data;

public class SwitchSkybox : CanFoldEditor
{
    /// <summary>
    /// Called with this editor's GameObject just before it is destroyed, so the owner can drop its
    /// reference and clear its type flag.
    /// </summary>
    public Action<GameObject> OnDelete;
    /// <summary>
    /// Set only for click wrappers; the delay toggles read and write it.
    /// </summary>
    public Behaviour.TriggerClick.ClickEvent clickEvent;
    public object wrapEvent;
    //---------------------------------------

    public Button deleteButton;
    public Button detailBtn;
    public Button deleteCloseButton;
    public GameObject detailRoot;
    public Button selectSkyboxShortCutButton;
    public Button selectSkyboxButton;
    public Text selectSkyboxShortCutText;
    public Text selectSkyboxText;
    public RawImage resShortCutThumbnail;
    public RawImage resThumbnail;

    /// <summary>
    /// Thumbnails: 0 for spherical image, 1 for spherical video, 2 for spherical video with sub
    /// type "youtube".
    /// </summary>
    public List<Texture> resTex;

    public GameObject delayRoot;
    public Toggle eventImmediately;
    public Toggle eventDelay;

    private Behaviour.EventSkybox eventSkybox;

    private Vector2 initPos;

    private InspectorWindow inspectorWindow; // 只需要储存这点状态信息

    protected override void Start()
    {
        base.Start();
        if (inspectorWindow != null)
        {
            foldToggle.isOn = inspectorWindow.openSkybox;
        }
    }

    public void SetUp(InspectorWindow _inspectorWindow, object _wrapEvent)
    {
        inspectorWindow = _inspectorWindow;
        wrapEvent = _wrapEvent;

        // Each wrapper type exposes the event as ev; any other wrapper leaves eventSkybox unset.
        if (wrapEvent is Behaviour.TriggerClick.ClickEvent)
        {
            clickEvent = wrapEvent as Behaviour.TriggerClick.ClickEvent;
            eventSkybox = (wrapEvent as Behaviour.TriggerClick.ClickEvent).ev as Behaviour.EventSkybox;
        }
        else if (wrapEvent is Behaviour.TriggerGyro.GyroEvent)
        {
            eventSkybox = (wrapEvent as Behaviour.TriggerGyro.GyroEvent).ev as Behaviour.EventSkybox;
        }
        else if (wrapEvent is Behaviour.TriggerTime.TimeEvent)
        {
            eventSkybox = (wrapEvent as Behaviour.TriggerTime.TimeEvent).ev as Behaviour.EventSkybox;
        }

        // Coroutines can't start on an inactive object, so in that case the position is read at
        // once instead of after one frame.
        if (this.gameObject.activeInHierarchy)
        {
            StartCoroutine(YieldForUIRefresh(() =>
            {
                initPos = detailRoot.GetComponent<RectTransform>().anchoredPosition;
            }));
        }
        else
        {
            initPos = detailRoot.GetComponent<RectTransform>().anchoredPosition;
        }

        UpdateUI();
        AssignAction();
    }

    override protected void FoldToggle(bool b)
    {
        base.FoldToggle(b);
        inspectorWindow.openSkybox = b;
    }

    void UpdateUI()
    {
        // Delay toggles appear only for click events, with immediate and delayed set as opposites.
        delayRoot.SetActive(clickEvent != null);
        if (clickEvent != null)
        {
            eventImmediately.isOn = !clickEvent.delay;
            eventDelay.isOn = clickEvent.delay;
        }

        if (string.IsNullOrEmpty(eventSkybox.skyboxID))
        {
            SelectResBtnClick();
        }
        else
        {
            // The id is looked up in the user's resources; a hit shows its thumbnail and name.
            var unitData = DataStorage.Instance.UserResourceData.GetDataById(eventSkybox.skyboxID);
            if (unitData == null)// 失效文件，不存在的数据
            {
                // The stale id is cleared first, so closing the popup without a choice counts as
                // empty and deletes the editor.
                eventSkybox.skyboxID = "";
                SelectResBtnClick();
            }
            else
            {
                ResourceData _data = unitData as ResourceData;
                SetupThumbnailAndName(_data.main_type, _data.sub_type, _data.res_name);
            }
        }
    }

    void AssignAction()
    {
        detailBtn.onClick.AddListener(DetailBtnClick);
        deleteCloseButton.onClick.AddListener(DetailBtnClick);
        deleteButton.onClick.AddListener(DeleteBtnClick);
        selectSkyboxShortCutButton.onClick.AddListener(SelectResBtnClick);
        selectSkyboxButton.onClick.AddListener(SelectResBtnClick);

        // The two toggles write opposite meanings into delay, so either one keeps it consistent.
        this.eventImmediately.onValueChanged.AddListener((bool isOn) =>
        {
            this.clickEvent.delay = !isOn;
        });
        this.eventDelay.onValueChanged.AddListener((bool isOn) =>
        {
            this.clickEvent.delay = isOn;
        });
    }

    void DetailBtnClick()
    {
        detailRoot.SetActive(!detailRoot.activeSelf);

        StartCoroutine(YieldForUIRefresh(() =>
        {
            var _rect = detailRoot.GetComponent<RectTransform>();
            // One frame after toggling, a panel whose y position is below its height is raised to
            // that height. For example, y 80 with height 250 becomes 250; otherwise the panel
            // returns to initPos.
            if (_rect.position.y < _rect.sizeDelta.y)
            {
                _rect.position = new Vector2(_rect.position.x, _rect.sizeDelta.y);
            }
            else
            {
                _rect.anchoredPosition = initPos;
            }
        }));
    }

    IEnumerator YieldForUIRefresh(Action callback)
    {
        yield return null;
        callback();
    }

    void DeleteBtnClick()
    {
        if (wrapEvent is Behaviour.TriggerClick.ClickEvent)
        {
            TriggerBroker.Instance.clickTrigger.RemoveEvent(eventSkybox);
        }
        else if (wrapEvent is Behaviour.TriggerGyro.GyroEvent)
        {
            TriggerBroker.Instance.gyroTrigger.RemoveEvent(eventSkybox);
        }
        else if (wrapEvent is Behaviour.TriggerTime.TimeEvent)
        {
            TriggerBroker.Instance.timeTrigger.RemoveEvent(eventSkybox);
        }
        OnDelete?.Invoke(gameObject); // 要立即反馈给上层，否则 context menu 获取类型时还是之前的
        Destroy(this.gameObject);
    }

    void SelectResBtnClick()
    {
        // Opens a popup limited to spherical images and videos; a non-null result becomes the
        // event's skyboxID and updates the thumbnail and name.
        var selectPopup = UICreator.Instance.CreateView("Popup/SelectPopup", ViewLayer.PopupLayer, true) as SelectPopup;
        var filterList = new List<string> { "spherical_image", "spherical_video" };
        selectPopup.SetUp(filterList, null, new List<GameObject>(), (unitData) =>
        {
            // A null result means nothing was chosen. The editor stays if it already has a skybox;
            // otherwise it deletes itself and its event.
            if (unitData == null)
            {
                if (string.IsNullOrEmpty(eventSkybox.skyboxID))
                {
                    // 设置界面，安全的项目不会也不应该有数据为空的状况
                    DeleteBtnClick();
                }
                return;
            }
            ResourceData _data = unitData as ResourceData;
            this.eventSkybox.skyboxID = _data.res_id;
            SetupThumbnailAndName(_data.main_type, _data.sub_type, _data.res_name);
        }, null);
    }

    public void SetupThumbnailAndName(string mainType, string subType, string resName)
    {
        // Any other main type leaves both thumbnails unchanged, but the names are still set.
        switch (mainType)
        {
            case "spherical_image":
                resThumbnail.texture = resTex[0];
                resShortCutThumbnail.texture = resTex[0];
                break;
            case "spherical_video":

                if (subType == "youtube")
                {
                    resThumbnail.texture = resTex[2];
                    resShortCutThumbnail.texture = resTex[2];
                }
                else
                {
                    resThumbnail.texture = resTex[1];
                    resShortCutThumbnail.texture = resTex[1];
                }
                break;
        }

        selectSkyboxShortCutText.text = resName;
        selectSkyboxText.text = resName;
    }
}
