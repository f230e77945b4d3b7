/*
 * Manages one facing behaviour block in the inspector. For every trigger event it keeps two
 * FacingItem rows, one in the compact list and one in the detail panel, both bound to the same
 * wrap event. Deleting a row also removes its partner and drops its event from the trigger broker.
 * Removing the last row, or pressing delete, tears the block down and reports it through OnDelete.
 * Layout fixes run one frame later through YieldForUIRefresh, once the UI has resized.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Behaviour;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class Facing : CanFoldEditor {

    public Action<GameObject> OnDelete;
    /// <summary>
    /// Trigger wrappers (click, gyro or time) that hold the EventFacing payloads. AddItem reads the
    /// first one to know which trigger new events join, so the list must not be empty.
    /// </summary>
    public List<object> wrapEvents;
    public GameObject targetObj;
    public Button deleteButton;
    public Button detailBtn;
    public Button detailCloseButton;
    public GameObject detailRoot;
    public Button addBtn;

    public Transform facingItemRoot;
    public List<FacingItem> facingItems;
    public FacingItem facingSample;
    public LayoutElement rootLayoutElement;

    public Transform facingDetailRoot;
    public List<FacingItem> facingDetailItems;
    public FacingItem facingDetailSample;

    /// <summary>
    /// Anchored position of the detail panel as laid out at setup; it is restored when the panel's
    /// y position is not below its height.
    /// </summary>
    Vector2 initPos;
    InspectorWindow inspectorWindow;
    /// <summary>
    /// The fold state is read from the inspector window so it carries over when this block is
    /// rebuilt; FoldToggle writes it back.
    /// </summary>
    protected override void Start() {
        base.Start();
        if(inspectorWindow != null) {
            foldToggle.isOn = inspectorWindow.openFacing;
        }
    }
    public void SetUp(InspectorWindow _inspectorWindow,GameObject _targetObj,List<object> _wrapEvents) {
        inspectorWindow = _inspectorWindow;
        wrapEvents = _wrapEvents;
        targetObj = _targetObj;
        // While the object is active, the panel position is read one frame later so the layout has
        // settled; an inactive object cannot run coroutines, so it is read at once.
        if(gameObject.activeInHierarchy) {
            StartCoroutine(YieldForUIRefresh(() =>{
                initPos = detailRoot.GetComponent<RectTransform>().anchoredPosition;
            }));
        }
        else {
            initPos = detailRoot.GetComponent<RectTransform>().anchoredPosition;
        }
        AddListener();
        for(int i = 0;i < wrapEvents.Count;i++) {
            FacingItem item = Instantiate(facingSample,facingItemRoot);
            facingItems.Add(item);
            item.gameObject.SetActive(true);
            item.SetUp(this,wrapEvents[i]);
            EventFacing ev = new EventFacing();
            if(wrapEvents[i] is TriggerClick.ClickEvent)
                ev = (wrapEvents[i] as TriggerClick.ClickEvent).ev as EventFacing;
            else if(wrapEvents[i] is TriggerGyro.GyroEvent)
                ev = (wrapEvents[i] as TriggerGyro.GyroEvent).ev as EventFacing;
            else if(wrapEvents[i] is TriggerTime.TimeEvent)
                ev = (wrapEvents[i] as TriggerTime.TimeEvent).ev as EventFacing;
            // Only the compact row selects a first choice for an event with no toward target; the
            // detail row is set up without any selection.
            if(String.IsNullOrEmpty(ev.towardID)) {
                item.SelectFirst();
            }

            FacingItem facingDetailItem = Instantiate(facingDetailSample,facingDetailRoot);
            facingDetailItems.Add(facingDetailItem);
            facingDetailItem.gameObject.SetActive(true);
            facingDetailItem.SetUp(this,wrapEvents[i]);
        }
    }

    protected override void FoldToggle(bool b) {
        base.FoldToggle(b);
        inspectorWindow.openFacing = b;
    }

    void AddListener() {
        detailBtn.onClick.AddListener(DetailBtnClick);
        detailCloseButton.onClick.AddListener(DetailBtnClick);
        deleteButton.onClick.AddListener(DeleteBtnClick);

        addBtn.onClick.AddListener(AddItem);
    }

    void DetailBtnClick() {
        detailRoot.SetActive(!detailRoot.activeSelf);
        //refresh layout
        StartCoroutine(YieldForUIRefresh(() =>{
            // Caps the minimum height at 70% of the screen height. On a 1000 pixel screen, a 900
            // pixel detail list gets 700, while a 500 pixel list keeps 500.
            if(facingDetailRoot.gameObject.GetComponent<RectTransform>().sizeDelta.y > Screen.height * 0.7f) {
                rootLayoutElement.minHeight = Screen.height * 0.7f;
            }
            else {
                rootLayoutElement.minHeight = facingDetailRoot.gameObject.GetComponent<RectTransform>().sizeDelta.y;
            }
        }));
        StartCoroutine(YieldForUIRefresh(() =>{
            RectTransform rectTransform = detailRoot.GetComponent<RectTransform>();
            // If the panel's y position is below its own height, it is pushed up to that height;
            // otherwise it goes back to the position taken at setup.
            if(rectTransform.position.y < rectTransform.sizeDelta.y) {
                rectTransform.position = new Vector2(rectTransform.position.x,rectTransform.sizeDelta.y);
            }
            else {
                rectTransform.anchoredPosition = initPos;
            }
        }));
    }

    /// <summary>
    /// Waits one frame so the layout changes made this frame are applied before the callback reads
    /// sizes.
    /// </summary>
    IEnumerator YieldForUIRefresh(Action callback) {
        yield return null;
        callback();
    }

    /// <summary>
    /// Removes every event of this block from its trigger, then reports the deletion and destroys
    /// the block.
    /// </summary>
    void DeleteBtnClick() {
        foreach(object item in wrapEvents) {
            if(item is TriggerClick.ClickEvent)
                TriggerBroker.Instance.clickTrigger.RemoveEvent((item as TriggerClick.ClickEvent).ev);
            else if(item is TriggerGyro.GyroEvent)
                TriggerBroker.Instance.gyroTrigger.RemoveEvent((item as TriggerGyro.GyroEvent).ev);
            else if(item is TriggerTime.TimeEvent)
                TriggerBroker.Instance.timeTrigger.RemoveEvent((item as TriggerTime.TimeEvent).ev);
        }
        OnDelete?.Invoke(gameObject);
        Destroy(gameObject);
    }

    /// <summary>
    /// The row may come from either list. Its partner is found through the shared eventFacing and
    /// destroyed too, and the event is then dropped from its trigger. The passed row is destroyed
    /// last, even when no rows remain and the whole block is already queued for destruction.
    /// </summary>
    public void RemoveItem(FacingItem facingItem) {
        if(facingItems.Contains(facingItem)) {
            facingItems.Remove(facingItem);
            var facingDetailItem = facingDetailItems.Find(item => item.eventFacing == facingItem.eventFacing);
            if(facingDetailItem != null) {
                facingDetailItems.Remove(facingDetailItem);
                Destroy(facingDetailItem.gameObject);
            }
        }
        else {
            facingDetailItems.Remove(facingItem);
            var mainItem = facingItems.Find(item => item.eventFacing == facingItem.eventFacing);
            if(mainItem != null) {
                facingItems.Remove(mainItem);
                Destroy(mainItem.gameObject);
            }
        }
        //refresh layout
        StartCoroutine(YieldForUIRefresh(() =>{
            if(facingDetailRoot.gameObject.GetComponent<RectTransform>().sizeDelta.y > Screen.height * 0.7f) {
                rootLayoutElement.minHeight = Screen.height * 0.7f;
            }
            else {
                rootLayoutElement.minHeight = facingDetailRoot.gameObject.GetComponent<RectTransform>().sizeDelta.y;
            }
        }));
        if(facingItem.wrapEvent is TriggerClick.ClickEvent)
            TriggerBroker.Instance.clickTrigger.RemoveEvent(facingItem.eventFacing);
        else if(facingItem.wrapEvent is TriggerGyro.GyroEvent)
            TriggerBroker.Instance.gyroTrigger.RemoveEvent(facingItem.eventFacing);
        else if(facingItem.wrapEvent is TriggerTime.TimeEvent)
            TriggerBroker.Instance.timeTrigger.RemoveEvent(facingItem.eventFacing);

        if(facingItems.Count == 0) {
            OnDelete?.Invoke(gameObject);
            Destroy(gameObject);
        }
        if(facingItem != null)
            Destroy(facingItem.gameObject);
    }

    //for invoke from other object
    public void UpdateUI(EventFacing eventFacing) {
        foreach(FacingItem item in facingItems) {
            item.UpdateUI(eventFacing);
        }
        foreach(FacingItem item in facingDetailItems) {
            item.UpdateUI(eventFacing);
        }
    }

    /// <summary>
    /// Adds a new facing event to the same trigger as the first existing event: the same clicked
    /// object, the same gyro vectors or the same time range. It then builds the compact and detail
    /// rows the same way SetUp does.
    /// </summary>
    void AddItem() {
        EventFacing ev = new EventFacing();
        object wrapEvent = new object();
        if(wrapEvents[0] is TriggerClick.ClickEvent) {
            wrapEvent = TriggerBroker.Instance.clickTrigger.AddEvent((wrapEvents[0] as TriggerClick.ClickEvent).objID,false,ev);
        }
        else if(wrapEvents[0] is TriggerGyro.GyroEvent) {
            wrapEvent = TriggerBroker.Instance.gyroTrigger.AddEvent((wrapEvents[0] as TriggerGyro.GyroEvent).startVec,(wrapEvents[0] as TriggerGyro.GyroEvent).endVec,ev);
        }
        else if(wrapEvents[0] is TriggerTime.TimeEvent) {
            wrapEvent = TriggerBroker.Instance.timeTrigger.AddEvent((wrapEvents[0] as TriggerTime.TimeEvent).startTime,(wrapEvents[0] as TriggerTime.TimeEvent).endTime,ev);
        }
        wrapEvents.Add(wrapEvent);
        FacingItem item = Instantiate(facingSample,facingItemRoot);
        facingItems.Add(item);
        item.gameObject.SetActive(true);

        item.SetUp(this,wrapEvent);

        item.SelectFirst();
        FacingItem facingDetailItem = Instantiate(facingDetailSample,facingDetailRoot);
        facingDetailItems.Add(facingDetailItem);
        facingDetailItem.gameObject.SetActive(true);
        facingDetailItem.SetUp(this,wrapEvent);
        // The detail list has grown by one row, so the minimum height is recalculated with the
        // same 70% cap.
        StartCoroutine(YieldForUIRefresh(() =>{
            if(facingDetailRoot.gameObject.GetComponent<RectTransform>().sizeDelta.y > Screen.height * 0.7f) {
                rootLayoutElement.minHeight = Screen.height * 0.7f;
            }
            else {
                rootLayoutElement.minHeight = facingDetailRoot.gameObject.GetComponent<RectTransform>().sizeDelta.y;
            }
        }));
    }
}
