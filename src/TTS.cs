/*
 * Shows an inspector panel for the TTS events attached to one target object. SetUp stores the
 * inspector window, the target and the wrapped trigger events. It then clones a shortcut item and
 * a detail item from the sample templates for each event. Wrappers are click, gyro or time events.
 * Their type picks which TriggerBroker trigger an event is removed from, whether the whole panel
 * is deleted or a single item. Fold state is mirrored into the inspector window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Behaviour;
using Engine;
using UnityEngine;
using UnityEngine.UI;

public class TTS : CanFoldEditor
{
    /// <summary>
    /// Raised with this panel's GameObject just before it is destroyed, either by the delete button
    /// or when the last item is removed.
    /// </summary>
    public Action<GameObject> OnDelete;

    public List<object> wrapEvents;
    public GameObject targetObj;
    public Button deleteButton;
    public Button detailBtn;
    public Button detailCloseButton;
    public GameObject detailRoot;
    public Transform ttsShortCutRoot;
    /// <summary>
    /// Filled in step with tTSDetailItems by SetUp, one item per wrapped event; both lists must
    /// already exist before SetUp runs.
    /// </summary>
    public List<TTSItem> tTSItems;
    public List<TTSItem> tTSDetailItems;
    public Transform ttsShortCutDetailRoot;
    public TTSItem ttsShortCutSample;
    public TTSItem ttsShortCutDetailSample;
    /// <summary>
    /// Anchored position of detailRoot captured during SetUp and restored by DetailBtnClick.
    /// </summary>
    Vector2 initPos;

    InspectorWindow inspectorWindow;

    protected override void Start()
    {
        base.Start();
        if (inspectorWindow != null)
        {
            foldToggle.isOn = inspectorWindow.openTTS;
        }
    }

    public void SetUp(InspectorWindow _inspectorWindow, GameObject _targetObj, List<object> _wrapEvents)
    {
        inspectorWindow = _inspectorWindow;
        wrapEvents = _wrapEvents;
        targetObj = _targetObj;
        // Coroutines can't start on an inactive object, so the position is read at once there;
        // when active it is read a frame later, after layout has run.
        if(gameObject.activeInHierarchy)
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

        AddListener();
        for (int i = 0; i < wrapEvents.Count; i++)
        {
            var item = Instantiate(ttsShortCutSample, ttsShortCutRoot);
            tTSItems.Add(item);
            item.gameObject.SetActive(true);
            item.SetUp(this, wrapEvents[i]);

            // A wrapper of any other type keeps this fresh instance.
            EventTTS eventTTS = new EventTTS();
            switch (wrapEvents[i])
            {
                case TriggerClick.ClickEvent clickEvent:
                    eventTTS = clickEvent.ev as EventTTS;
                    break;
                case TriggerGyro.GyroEvent clickEvent:
                    eventTTS = clickEvent.ev as EventTTS;
                    break;
                case TriggerTime.TimeEvent clickEvent:
                    eventTTS = clickEvent.ev as EventTTS;
                    break;
            }
            // An event not yet linked to an object puts its shortcut item into resource selection.
            if(string.IsNullOrEmpty(eventTTS.objID))
            {
                item.SelectRes();
            }

            var detailItem = Instantiate(ttsShortCutDetailSample, ttsShortCutDetailRoot);
            tTSDetailItems.Add(detailItem);
            detailItem.gameObject.SetActive(true);
            detailItem.SetUp(this, wrapEvents[i]);
        }
    }

    protected override void FoldToggle(bool b)
    {
        base.FoldToggle(b);
        // Stored so that Start restores the same fold state on panels built later for this
        // inspector.
        inspectorWindow.openTTS = b;
    }

    void AddListener()
    {
        detailBtn.onClick.AddListener(DetailBtnClick);
        detailCloseButton.onClick.AddListener(DetailBtnClick);
        deleteButton.onClick.AddListener(DeleteBtnClick);
    }

    /// <summary>
    /// Used by both the open and the close button, so each click toggles detailRoot.
    /// </summary>
    void DetailBtnClick()
    {
        detailRoot.SetActive(!detailRoot.activeSelf);
        StartCoroutine(YieldForUIRefresh(() =>
        {
            var rectTransform = detailRoot.GetComponent<RectTransform>();
            // After one frame, a panel whose world y is below its own height is lifted to that
            // height; otherwise it returns to initPos. With height 400 and y 250, y becomes 400.
            if (rectTransform.position.y<rectTransform.sizeDelta.y)
            {
                rectTransform.position = new Vector2(rectTransform.position.x, rectTransform.sizeDelta.y);
            }
            else
            {
                rectTransform.anchoredPosition = initPos;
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
        foreach (var wrapEvent in wrapEvents)
        {
            switch (wrapEvent)
            {
                case TriggerClick.ClickEvent clickEvent:
                    TriggerBroker.Instance.clickTrigger.RemoveEvent((wrapEvent as TriggerClick.ClickEvent).ev);
                    break;
                case TriggerGyro.GyroEvent gyroEvent:
                    TriggerBroker.Instance.gyroTrigger.RemoveEvent((wrapEvent as TriggerGyro.GyroEvent).ev);
                    break;
                case TriggerTime.TimeEvent timeEvent:
                    TriggerBroker.Instance.timeTrigger.RemoveEvent((wrapEvent as TriggerTime.TimeEvent).ev);
                    break;
            }
        }
        OnDelete?.Invoke(gameObject);
        Destroy(gameObject);
    }

    public void RemoveTtsItem(TTSItem tTSItem)
    {
        tTSItems.Remove(tTSItem);
        // The detail item is found through the shared EventTTS reference before anything is
        // destroyed.
        var detailItem = tTSDetailItems.Find(item => item.eventTTS == tTSItem.eventTTS);
        switch (tTSItem.wrapEvent)
        {
            case TriggerClick.ClickEvent clickEvent:
                TriggerBroker.Instance.clickTrigger.RemoveEvent(tTSItem.eventTTS);
                break;
            case TriggerGyro.GyroEvent gyroEvent:
                TriggerBroker.Instance.gyroTrigger.RemoveEvent(tTSItem.eventTTS);
                break;
            case TriggerTime.TimeEvent timeEvent:
                TriggerBroker.Instance.timeTrigger.RemoveEvent(tTSItem.eventTTS);
                break;
        }
        // Destroy is deferred to the end of the frame, so the item and detail objects below are
        // still cleaned up when the panel goes.
        if (tTSItems.Count == 0)
        {
            OnDelete?.Invoke(gameObject);
            Destroy(gameObject);
        }
        if (tTSItem != null)
        {
            Destroy(tTSItem.gameObject);
        }
        if (detailItem != null)
        {
            Destroy(detailItem.gameObject);
        }
    }

    public void UpdateTTS(EventTTS eventTTS)
    {
        foreach (var item in tTSItems)
        {
            item.UpdateUI(eventTTS);
        }

        foreach (var item in tTSDetailItems)
        {
            item.UpdateUI(eventTTS);
        }
    }
}
