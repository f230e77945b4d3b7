/*
 * Manages one panel of animation events that share a trigger. It shows a compact list (asItems
 * under asRoot) and a foldable detail popup (asDetailItems under asDetailRoot), each with one
 * AnimationSwitchItem per wrapped trigger event. SetUp must run first: it stores the inspector,
 * target and wrapped events, wires the buttons and builds both rows for each event. The two rows
 * are paired by their shared eventAnimation, so removing either copy through RemoveAnimationItem
 * destroys its twin and unregisters the event from TriggerBroker. Any row edit calls
 * UpdateAnimation to rebuild every row's options.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class AnimationSwitch : CanFoldEditor
{
    /// <summary>
    /// Raised with this panel's GameObject just before the panel destroys itself, either from the
    /// delete button or when its last compact row is removed.
    /// </summary>
    public Action<GameObject> OnDelete;

    /// <summary>
    /// Wrapped click, gyro or time events shown by this panel; AddItem copies the trigger key of
    /// element 0, so this list must not be empty when the add button is pressed.
    /// </summary>
    public List<object> wrapEvents;

    public GameObject targetObj;
    public Button deleteButton;
    public Button detailBtn;
    public Button detailCloseButton;
    public Button addBtn;

    public GameObject detailRoot;

    public Transform asRoot;
    public AnimationSwitchItem asSample;
    /// <summary>
    /// Compact rows; each normally has a twin in asDetailItems holding the same eventAnimation,
    /// which is how RemoveAnimationItem finds the partner.
    /// </summary>
    public List<AnimationSwitchItem> asItems;

    /// <summary>
    /// Its minHeight follows the detail list's sizeDelta height, capped at 70% of the screen height
    /// and recomputed one frame after the list changes.
    /// </summary>
    public LayoutElement rootLayoutElement;
    public Transform asDetailRoot;
    public AnimationSwitchItem asDetailSample;
    public List<AnimationSwitchItem> asDetailItems;

    private InspectorWindow inspectorWindow;

    /// <summary>
    /// anchoredPosition of detailRoot captured in SetUp; DetailBtnClick restores it when the popup
    /// is not pushed up.
    /// </summary>
    private Vector2 initPos;

    protected override void Start()
    {
        base.Start();

        // inspectorWindow is assigned only in SetUp, so the fold state is copied only if SetUp has
        // already run by the time Start executes.
        if (inspectorWindow != null)
        {
            foldToggle.isOn = inspectorWindow.openAnimation;
        }
    }

    /// <summary>
    /// 初始化
    /// </summary>
    /// <param name="_targetObj">目標生成的場景物體</param>
    /// <param name="_wrapEvents">目標觸發條件Handler</param>
    public void SetUp(InspectorWindow _inspectorWindow, GameObject _targetObj, List<object> _wrapEvents)
    {
        inspectorWindow = _inspectorWindow;
        wrapEvents = _wrapEvents;
        targetObj = _targetObj;

        // 紀錄 detailRoot 的初始位置來計算 Popup 位置
        if (gameObject.activeInHierarchy)
        {
            // A coroutine cannot be started on an inactive GameObject, hence the branch; when
            // active, the position is read one frame later so the layout has settled.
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
            // Each wrapped event gets a compact row; that row's SetUp may already remove it again
            // when no eligible model exists.
            AnimationSwitchItem asItem = Instantiate(asSample, asRoot);
            asItems.Add(asItem);
            asItem.gameObject.SetActive(true);
            asItem.SetUp(this, wrapEvents[i]);

            // Default kept only if the event matches none of the three wrapper types; otherwise it
            // is replaced by the wrapper's ev cast to EventAnimation.
            Behaviour.EventAnimation entryAnimation = new Behaviour.EventAnimation();

            if (wrapEvents[i] is Behaviour.TriggerClick.ClickEvent)
            {
                entryAnimation = (wrapEvents[i] as Behaviour.TriggerClick.ClickEvent).ev as Behaviour.EventAnimation;
            }

            if (wrapEvents[i] is Behaviour.TriggerGyro.GyroEvent)
            {
                entryAnimation = (wrapEvents[i] as Behaviour.TriggerGyro.GyroEvent).ev as Behaviour.EventAnimation;
            }

            if (wrapEvents[i] is Behaviour.TriggerTime.TimeEvent)
            {
                entryAnimation = (wrapEvents[i] as Behaviour.TriggerTime.TimeEvent).ev as Behaviour.EventAnimation;
            }

            // An event with no model yet gets the first eligible model and clip. SelectFirst
            // removes the row through RemoveAnimationItem when the model list is empty, so a row
            // missing from asItems afterwards gets no detail twin.
            if (string.IsNullOrEmpty(entryAnimation.objID))
            {
                asItem.SelectFirst();

                if (!asItems.Contains(asItem))
                {
                    continue;
                }
            }

            // Detail twin bound to the same wrapped event, so both rows edit one shared
            // eventAnimation.
            AnimationSwitchItem asDetailItem = Instantiate(asDetailSample, asDetailRoot);
            asDetailItems.Add(asDetailItem);
            asDetailItem.gameObject.SetActive(true);
            asDetailItem.SetUp(this, wrapEvents[i]);
        }
    }

    /// <summary>
    /// 加入監聽
    /// </summary>
    private void AddListener()
    {
        detailBtn.onClick.AddListener(DetailBtnClick);

        detailCloseButton.onClick.AddListener(DetailBtnClick);

        deleteButton.onClick.AddListener(DeleteBtnClick);

        addBtn.onClick.AddListener(AddItem);
    }

    /// <summary>
    /// 顯示詳情頁面
    /// </summary>
    private void DetailBtnClick()
    {
        // The open and close buttons share this handler, so each click flips visibility.
        detailRoot.SetActive(!detailRoot.activeSelf);

        // 依內容數決定高度
        StartCoroutine(YieldForUIRefresh(() =>
        {
            // Example: on a 1000 px high screen, a 900 px list gives minHeight 700 and a 400 px
            // list gives 400.
            if (asDetailRoot.gameObject.GetComponent<RectTransform>().sizeDelta.y > Screen.height * 0.7f)
            {
                rootLayoutElement.minHeight = Screen.height * 0.7f;
            }
            else
            {
                rootLayoutElement.minHeight = asDetailRoot.gameObject.GetComponent<RectTransform>().sizeDelta.y;
            }
        }));

        // 開啟後跑出螢幕先回到原位
        StartCoroutine(YieldForUIRefresh(() =>
        {
            RectTransform detailRootRectTrans = detailRoot.GetComponent<RectTransform>();
            // If the popup's world y is below its own sizeDelta height, it is moved up so y equals
            // that height; otherwise it returns to the position saved in SetUp.
            if ((detailRootRectTrans.position.y) < detailRootRectTrans.sizeDelta.y)
            {
                detailRootRectTrans.position = new Vector2(detailRootRectTrans.position.x, detailRootRectTrans.sizeDelta.y);
            }
            else
            {
                detailRootRectTrans.anchoredPosition = initPos;
            }
        }));
    }

    /// <summary>
    /// Waits one frame (yield return null) and then runs callback, so RectTransform sizes and
    /// positions reflect changes made in the current frame.
    /// </summary>
    private IEnumerator YieldForUIRefresh(Action callback)
    {
        yield return null;

        callback();
    }

    /// <summary>
    /// 刪除
    /// </summary>
    private void DeleteBtnClick()
    {
        // Unregisters each wrapped event's ev from the TriggerBroker trigger that matches its
        // wrapper type before the panel goes away.
        foreach (object obj in wrapEvents)
        {
            if (obj is Behaviour.TriggerClick.ClickEvent)
            {
                TriggerBroker.Instance.clickTrigger.RemoveEvent((obj as Behaviour.TriggerClick.ClickEvent).ev);
            }

            if (obj is Behaviour.TriggerGyro.GyroEvent)
            {
                TriggerBroker.Instance.gyroTrigger.RemoveEvent((obj as Behaviour.TriggerGyro.GyroEvent).ev);
            }

            if (obj is Behaviour.TriggerTime.TimeEvent)
            {
                TriggerBroker.Instance.timeTrigger.RemoveEvent((obj as Behaviour.TriggerTime.TimeEvent).ev);
            }
        }

        // Listeners are told before Destroy, which Unity carries out at the end of the frame.
        OnDelete?.Invoke(gameObject);

        Destroy(gameObject);
    }

    /// <summary>
    /// 移除動畫事件
    /// </summary>
    /// <param name="asItem"></param>
    public void RemoveAnimationItem(AnimationSwitchItem asItem)
    {
        // The passed row may come from either list. A compact row removes its detail twin, found
        // by equal eventAnimation, and a detail row removes its compact twin the same way.
        if (asItems.Contains(asItem))
        {
            asItems.Remove(asItem);

            AnimationSwitchItem asDetailItem = asDetailItems.Find(item => item.eventAnimation == asItem.eventAnimation);
            if (asDetailItem != null)
            {
                asDetailItems.Remove(asDetailItem);
                Destroy(asDetailItem.gameObject);
            }
        }
        else
        {
            asDetailItems.Remove(asItem);

            AnimationSwitchItem asItemTemp = asItems.Find(item => item.eventAnimation == asItem.eventAnimation);
            if (asItemTemp != null)
            {
                asItems.Remove(asItemTemp);
                Destroy(asItemTemp.gameObject);
            }
        }

        // Recomputes the popup height one frame later, after the removal has been laid out.
        StartCoroutine(YieldForUIRefresh(() =>
        {
            if (asDetailRoot.gameObject.GetComponent<RectTransform>().sizeDelta.y > Screen.height * 0.7f)
            {
                rootLayoutElement.minHeight = Screen.height * 0.7f;
            }
            else
            {
                rootLayoutElement.minHeight = asDetailRoot.gameObject.GetComponent<RectTransform>().sizeDelta.y;
            }
        }));

        // The event is unregistered from the trigger that matches the wrapper type of the passed
        // row.
        if (asItem.wrapEvent is Behaviour.TriggerClick.ClickEvent)
        {
            TriggerBroker.Instance.clickTrigger.RemoveEvent(asItem.eventAnimation);
        }

        if (asItem.wrapEvent is Behaviour.TriggerGyro.GyroEvent)
        {
            TriggerBroker.Instance.gyroTrigger.RemoveEvent(asItem.eventAnimation);
        }

        if (asItem.wrapEvent is Behaviour.TriggerTime.TimeEvent)
        {
            TriggerBroker.Instance.timeTrigger.RemoveEvent(asItem.eventAnimation);
        }

        // With no compact rows left, the whole panel is reported through OnDelete and destroyed.
        if (asItems.Count == 0)
        {
            OnDelete?.Invoke(gameObject);
            Destroy(gameObject);
        }

        // Finally destroys the passed row itself; its twin was destroyed above.
        if (asItem != null)
        {
            Destroy(asItem.gameObject);
        }
    }

    /// <summary>
    /// 更新UI
    /// </summary>
    public void UpdateAnimation(Behaviour.EventAnimation eventAnimation)
    {
        // Every compact and detail row rebuilds its options, so a model taken or freed by one row
        // is reflected in all the others.
        foreach (AnimationSwitchItem asItem in asItems)
        {
            asItem.UpdateUI(eventAnimation);
        }
        foreach (AnimationSwitchItem asItem in asDetailItems)
        {
            asItem.UpdateUI(eventAnimation);
        }
    }

    private void AddItem()
    {
        Behaviour.EventAnimation newEventAnimation = new Behaviour.EventAnimation();
        object newObj = new object();
        // The new event reuses the trigger key of the first wrapped event: the click objID, the
        // gyro start and end vectors, or the time start and end times. That key is the same one
        // GenerateAvaliableOption uses to find this group.
        if (wrapEvents[0] is Behaviour.TriggerClick.ClickEvent)
        {
            newObj = TriggerBroker.Instance.clickTrigger.AddEvent((wrapEvents[0] as Behaviour.TriggerClick.ClickEvent).objID, false, newEventAnimation);
        }
        if (wrapEvents[0] is Behaviour.TriggerGyro.GyroEvent)
        {
            newObj = TriggerBroker.Instance.gyroTrigger.AddEvent((wrapEvents[0] as Behaviour.TriggerGyro.GyroEvent).startVec,
                                                                 (wrapEvents[0] as Behaviour.TriggerGyro.GyroEvent).endVec, newEventAnimation);
        }
        if (wrapEvents[0] is Behaviour.TriggerTime.TimeEvent)
        {
            newObj = TriggerBroker.Instance.timeTrigger.AddEvent((wrapEvents[0] as Behaviour.TriggerTime.TimeEvent).startTime,
                                                                 (wrapEvents[0] as Behaviour.TriggerTime.TimeEvent).endTime, newEventAnimation);
        }
        // Recorded so that DeleteBtnClick also unregisters the new event.
        wrapEvents.Add(newObj);

        AnimationSwitchItem asItem = Instantiate(asSample, asRoot);
        asItems.Add(asItem);
        asItem.gameObject.SetActive(true);
        asItem.SetUp(this, newObj);
        // Gives the new event the first eligible model and clip; if none exists the row is
        // removed, and the early return then skips creating a detail twin.
        asItem.SelectFirst();

        if (!asItems.Contains(asItem))
        {
            return;
        }

        AnimationSwitchItem asDetailItem = Instantiate(asDetailSample, asDetailRoot);
        asDetailItems.Add(asDetailItem);
        asDetailItem.gameObject.SetActive(true);
        asDetailItem.SetUp(this, newObj);

        // Same 70% height cap as in DetailBtnClick, applied after the new detail row is laid out.
        StartCoroutine(YieldForUIRefresh(() =>
        {
            if (asDetailRoot.gameObject.GetComponent<RectTransform>().sizeDelta.y > Screen.height * 0.7f)
            {
                rootLayoutElement.minHeight = Screen.height * 0.7f;
            }
            else
            {
                rootLayoutElement.minHeight = asDetailRoot.gameObject.GetComponent<RectTransform>().sizeDelta.y;
            }
        }));
    }
}
