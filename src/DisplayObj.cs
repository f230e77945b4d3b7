/*
 * Builds and maintains an inspector panel for the trigger events (click, gyro or time) attached to
 * one target object, showing each event twice: as a compact shortcut row and as an entry in an
 * expandable detail list. SetUp receives the wrapped events and creates one shortcut item and one
 * detail item for each, both set up with the same wrapped event. Adding, removing or updating an
 * item keeps the two lists in step and registers or unregisters the event with the matching
 * TriggerBroker trigger. One frame later, the panel's minimum height is refit to the detail list,
 * capped at 70% of the screen height. Pressing delete, or removing the last shortcut item,
 * unregisters the events, notifies OnDelete and destroys the whole panel.
 */
using Behaviour;
using static Behaviour.TriggerClick;
using static Behaviour.TriggerGyro;
using static Behaviour.TriggerTime;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DisplayObj : CanFoldEditor
{
    /// <summary>
    /// Invoked with this panel's GameObject just before it is destroyed, either from the delete
    /// button or when the last shortcut item is removed.
    /// </summary>
    public Action<GameObject> OnDelete;
    /// <summary>
    /// Holds ClickEvent, GyroEvent or TimeEvent objects, and the type of the first entry decides
    /// which kind AddItem creates.
    /// </summary>
    public List<object> wrapEvents;
    public GameObject targetObj;
    public Button deleteButton;
    public Button detailBtn;
    public Button detailCloseButton;
    public GameObject detailRoot;
    public Button addBtn;
    public LayoutElement rootLayoutElement;
    public Transform displayObjShortCutRoot;
    /// <summary>
    /// Parallel to displayObjDetailItems, and RemoveDisplayItem pairs entries across the two lists
    /// by their shared eventDisplay.
    /// </summary>
    public List<DisplayObjItem> displayObjItems;
    public List<DisplayObjItem> displayObjDetailItems;
    public Transform displayObjShortCutDetailRoot;
    public DisplayObjItem displayObjShortCutSample;
    public DisplayObjItem displayObjShortCutDetailSample;
    /// <summary>
    /// The detail root's local position captured in SetUp, restored by DetailBtnClick whenever the
    /// panel does not need lifting.
    /// </summary>
    Vector2 initPos;
    /// <summary>
    /// Supplies and stores the openDisplay fold state and stays null until SetUp runs.
    /// </summary>
    InspectorWindow inspectorWindow;


    protected override void Start()
    {
        base.Start();
        // The fold state is only restored once SetUp has supplied a window.
        if (inspectorWindow != null)
        {
            foldToggle.isOn = inspectorWindow.openDisplay;
        }
    }

    public void SetUp(InspectorWindow _inspectorWindow, GameObject _targetObj, List<object> _wrapEvents)
    {
        inspectorWindow = _inspectorWindow;
        wrapEvents = _wrapEvents;
        targetObj = _targetObj;
        // When active, the position read waits one frame so the layout has settled; an inactive
        // object cannot run coroutines, so it is read at once.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(YieldForUIRefresh(() =>
            {
                initPos = detailRoot.GetComponent<RectTransform>().localPosition;
            }));
        }
        else
        {
            initPos = detailRoot.GetComponent<RectTransform>().localPosition;
        }
        AddListener();
        for (int i = 0; i < wrapEvents.Count; i++)
        {
            DisplayObjItem newDisplayObj = Instantiate(displayObjShortCutSample, displayObjShortCutRoot);
            displayObjItems.Add(newDisplayObj);
            newDisplayObj.gameObject.SetActive(true);
            newDisplayObj.SetUp(this, wrapEvents[i]);

            // A fresh EventDisplay for the target's obj_id is the fallback, replaced by the
            // wrapped event's ev when the event is one of the three known kinds.
            EventDisplay eventDisplay = new EventDisplay(targetObj.GetComponent<Engine.EngineTag>().ObjectData.generalAttr.obj_id);
            switch (wrapEvents[i])
            {
                case ClickEvent:
                    eventDisplay = (wrapEvents[i] as ClickEvent).ev as EventDisplay;
                    break;
                case GyroEvent:
                    eventDisplay = (wrapEvents[i] as GyroEvent).ev as EventDisplay;
                    break;
                case TimeEvent:
                    eventDisplay = (wrapEvents[i] as TimeEvent).ev as EventDisplay;
                    break;
            }
            // Items whose event has no object id open resource selection immediately.
            if (string.IsNullOrEmpty(eventDisplay.objID))
                newDisplayObj.SelectRes();
            DisplayObjItem detailDisplayObj = Instantiate(displayObjShortCutDetailSample, displayObjShortCutDetailRoot);
            displayObjDetailItems.Add(detailDisplayObj);
            detailDisplayObj.gameObject.SetActive(true);
            detailDisplayObj.SetUp(this, wrapEvents[i]);
        }
    }

    void AddListener()
    {
        detailBtn.onClick.AddListener(DetailBtnClick);
        detailCloseButton.onClick.AddListener(DetailBtnClick);
        deleteButton.onClick.AddListener(DeleteBtnClick);
        addBtn.onClick.AddListener(AddItem);
    }

    protected override void FoldToggle(bool b)
    {
        base.FoldToggle(b);
        // Stores the fold state on the window so Start can restore it for later panels.
        inspectorWindow.openDisplay = b;
    }

    void DetailBtnClick()
    {
        // Toggles the detail panel, then refreshes every detail item before sizes are measured.
        detailRoot.SetActive(!detailRoot.activeSelf);
        foreach (DisplayObjItem item in displayObjDetailItems)
        {
            item.UpdateUI();
        }
        // Caps the minimum height at 70% of the screen; for example, with Screen.height 1000, a
        // 900-tall detail list gives 700, while a 500-tall list gives 500.
        StartCoroutine(YieldForUIRefresh(() =>
        {
            if (displayObjShortCutDetailRoot.gameObject.GetComponent<RectTransform>().sizeDelta.y > Screen.height * 0.7f)
            {
                rootLayoutElement.minHeight = Screen.height * 0.7f;
            }
            else
                rootLayoutElement.minHeight = displayObjShortCutDetailRoot.gameObject.GetComponent<RectTransform>().sizeDelta.y;
        }));
        StartCoroutine(YieldForUIRefresh(() =>
        {
            RectTransform rect = detailRoot.GetComponent<RectTransform>();
            // If the panel's y position is below its own height, it is lifted so y equals its
            // height; otherwise it returns to initPos.
            if (rect.position.y < rect.sizeDelta.y)
            {
                rect.position = new Vector2(rect.position.x, rect.sizeDelta.y);
            }
            else
            {
                rect.localPosition = initPos;
            }
        }));
    }

    /// <summary>
    /// Skips one frame so Unity's layout rebuild finishes before the callback reads any sizes.
    /// </summary>
    IEnumerator YieldForUIRefresh(Action callback)
    {
        yield return null;
        callback();
    }

    void DeleteBtnClick()
    {
        // Unregisters each event's ev from the broker trigger matching its type, and events of any
        // other type are ignored.
        foreach (var item in wrapEvents)
        {
            switch (item)
            {
                case ClickEvent:
                    TriggerBroker.Instance.clickTrigger.RemoveEvent((item as ClickEvent).ev);
                    break;
                case GyroEvent:
                    TriggerBroker.Instance.gyroTrigger.RemoveEvent((item as GyroEvent).ev);
                    break;
                case TimeEvent:
                    TriggerBroker.Instance.timeTrigger.RemoveEvent((item as TimeEvent).ev);
                    break;
                default:
                    break;
            }
        }
        OnDelete?.Invoke(gameObject);
        Destroy(gameObject);
    }

    /// <summary>
    /// Accepts an item from either list, removes it and destroys its partner in the other list,
    /// found by matching eventDisplay.
    /// </summary>
    public void RemoveDisplayItem(DisplayObjItem displayObjItem)
    {
        if (displayObjItems.Contains(displayObjItem))
        {
            displayObjItems.Remove(displayObjItem);
            DisplayObjItem displayDetailRemoveItem =
                displayObjDetailItems.Find(item => item.eventDisplay == displayObjItem.eventDisplay);
            if (displayDetailRemoveItem != null)
            {
                displayObjDetailItems.Remove(displayDetailRemoveItem);
                Destroy(displayDetailRemoveItem.gameObject);
            }
        }
        else
        {
            // The item came from the detail list, so its shortcut partner is looked up instead.
            displayObjDetailItems.Remove(displayObjItem);
            DisplayObjItem displayRemoveItem =
                displayObjItems.Find(item => item.eventDisplay == displayObjItem.eventDisplay);
            if (displayRemoveItem != null)
            {
                displayObjItems.Remove(displayRemoveItem);
                Destroy(displayRemoveItem.gameObject);
            }
        }

        StartCoroutine(YieldForUIRefresh(() =>
        {
            if (displayObjShortCutDetailRoot.gameObject.GetComponent<RectTransform>().sizeDelta.y > Screen.height * 0.7f)
            {
                rootLayoutElement.minHeight = Screen.height * 0.7f;
            }
            else
                rootLayoutElement.minHeight = displayObjShortCutDetailRoot.gameObject.GetComponent<RectTransform>().sizeDelta.y;
        }));

        // Unregisters the event through the removed item's eventDisplay, using the trigger that
        // matches its wrapped event type.
        switch (displayObjItem.wrapEvent)
        {
            case ClickEvent:
                TriggerBroker.Instance.clickTrigger.RemoveEvent(displayObjItem.eventDisplay);
                break;
            case GyroEvent:
                TriggerBroker.Instance.gyroTrigger.RemoveEvent(displayObjItem.eventDisplay);
                break;
            case TimeEvent:
                TriggerBroker.Instance.timeTrigger.RemoveEvent(displayObjItem.eventDisplay);
                break;
            default:
                break;
        }

        // With no shortcut items left, the whole panel is removed, just as the delete button does.
        if (displayObjItems.Count == 0)
        {
            OnDelete?.Invoke(gameObject);
            Destroy(gameObject);
        }
        // The passed item itself is destroyed last, after its partner and the broker entry are
        // handled.
        if (displayObjItem != null)
            Destroy(displayObjItem.gameObject);
    }

    /// <summary>
    /// Pushes the changed EventDisplay to every shortcut and detail item, then refits the height
    /// one frame later.
    /// </summary>
    public void UpdateDisplay(EventDisplay eventDisplay)
    {
        foreach (DisplayObjItem item in displayObjItems)
        {
            item.UpdateUI(eventDisplay);
        }
        foreach (DisplayObjItem item in displayObjDetailItems)
        {
            item.UpdateUI(eventDisplay);
        }
        StartCoroutine(YieldForUIRefresh(() =>
        {
            if (displayObjShortCutDetailRoot.gameObject.GetComponent<RectTransform>().sizeDelta.y > Screen.height * 0.7f)
            {
                rootLayoutElement.minHeight = Screen.height * 0.7f;
            }
            else
                rootLayoutElement.minHeight = displayObjShortCutDetailRoot.gameObject.GetComponent<RectTransform>().sizeDelta.y;
        }));
    }

    void AddItem()
    {
        // Builds a fresh EventDisplay for the target and registers a new event that copies the
        // first wrapped event's conditions. A click event keeps its objID with false, a gyro event
        // keeps its start and end vectors, and a time event keeps its start and end times.
        // wrapEvents must therefore not be empty.
        EventDisplay eventDisplay = new EventDisplay(targetObj.GetComponent<Engine.EngineTag>().ObjectData.generalAttr.obj_id);
        object newWrapEvent = new object();
        switch (wrapEvents[0])
        {
            case ClickEvent:
                newWrapEvent = TriggerBroker.Instance.clickTrigger.AddEvent(
                    (wrapEvents[0] as ClickEvent).objID, false, eventDisplay);
                break;
            case GyroEvent:
                newWrapEvent = TriggerBroker.Instance.gyroTrigger.AddEvent(
                    (wrapEvents[0] as GyroEvent).startVec, (wrapEvents[0] as GyroEvent).endVec, eventDisplay);
                break;
            case TimeEvent:
                newWrapEvent = TriggerBroker.Instance.timeTrigger.AddEvent(
                    (wrapEvents[0] as TimeEvent).startTime, (wrapEvents[0] as TimeEvent).endTime, eventDisplay);
                break;
            default:
                break;
        }
        // The new event is appended so later deletion and removal also see it.
        wrapEvents.Add(newWrapEvent);
        DisplayObjItem newDisplayObj = Instantiate(displayObjShortCutSample, displayObjShortCutRoot);
        displayObjItems.Add(newDisplayObj);
        newDisplayObj.gameObject.SetActive(true);
        newDisplayObj.SetUp(this, newWrapEvent);
        // The new shortcut opens resource selection right away, as SetUp does for items that have
        // no object id.
        newDisplayObj.SelectRes();
        // The detail twin shares newWrapEvent, so RemoveDisplayItem can pair the two.
        DisplayObjItem detailObj = Instantiate(displayObjShortCutDetailSample, displayObjShortCutDetailRoot);
        displayObjDetailItems.Add(detailObj);
        detailObj.gameObject.SetActive(true);
        detailObj.SetUp(this, newWrapEvent);
        StartCoroutine(YieldForUIRefresh(() =>
        {
            if (displayObjShortCutDetailRoot.gameObject.GetComponent<RectTransform>().sizeDelta.y > Screen.height * 0.7f)
            {
                rootLayoutElement.minHeight = Screen.height * 0.7f;
            }
            else
                rootLayoutElement.minHeight = displayObjShortCutDetailRoot.gameObject.GetComponent<RectTransform>().sizeDelta.y;
        }));
    }
}
