/*
 * Builds the time-trigger editor. SetUp prunes the shared time event list, then creates one
 * SpecifyTimeItem row for each distinct start/end pair in it. The add button appends a row for the
 * first pair that no row already uses, and CheckTimeRepeat lets rows test a pair against the other
 * rows' dropdowns. Each row is appended to hideWhenCollapse so that folding hides it. The remove
 * button clears all time events and destroys the editor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class SpecifyTime : CanFoldEditor
{
    public Action<GameObject> OnDelete;

    public InspectorWindow inspectorWindow;

    public Button addTimeItem = null;
    public Button removeTimeItem = null;

    public SpecifyTimeItem timeSample = null;

    public Transform specifyTimeRoot = null;

    public VerticalLayoutGroup verticalLayoutGroup = null;

    public List<SpecifyTimeItem> specifyTimeItems = null;

    public void SetUp(InspectorWindow _inspectorWindow)
    {
        inspectorWindow = _inspectorWindow;
        // Start is invoked directly so the base setup runs before rows are generated and listeners
        // are added.
        Start();
        specifyTimeItems = new List<SpecifyTimeItem>();
        GenereteItem();
        AddListeners();
    }

    void GenereteItem()
    {
        // Replaces the shared list with the events that are still usable: skybox events whose
        // skyboxID resolves to a ResourceData in the user resources, and other events that report
        // a target. The pruning persists in TriggerBroker, not only in this view.
        TriggerBroker.Instance.timeTrigger.timeEvents = TriggerBroker.Instance.timeTrigger.timeEvents.Where((item) =>
        {
            var r = item.ev is Behaviour.EventSkybox ? (DataStorage.Instance.UserResourceData.GetDataById((item.ev as Behaviour.EventSkybox).skyboxID) is Garmetor.Data.ResourceData) : item.ev.HasTarget();
            return r;
        }).ToList();

        if (TriggerBroker.Instance.timeTrigger.timeEvents.Count > 0)
        {
            // temp records the events already covered by a row, so several events sharing one pair
            // produce a single row; e.g. events at (8,10), (8,10) and (9,12) give two rows.
            List<Behaviour.TriggerTime.TimeEvent> temp = new List<Behaviour.TriggerTime.TimeEvent>();
            foreach (var it in TriggerBroker.Instance.timeTrigger.timeEvents)
            {
                int startTime = it.startTime;
                int endTime = it.endTime;
                if (!temp.Contains(it))
                {
                    temp.Add(it);
                    SpecifyTimeItem timeItem = Instantiate(timeSample, specifyTimeRoot);
                    timeItem.transform.localScale = Vector3.one;
                    timeItem.SetUp(this, startTime, endTime, false);
                    timeItem.gameObject.SetActive(true);
                    specifyTimeItems.Add(timeItem);
                    List<GameObject> list = new List<GameObject>();
                    // The array is rebuilt with the row appended so that collapsing the editor
                    // also hides the new row.
                    for (int j = 0; j < this.hideWhenCollapse.Length; j++)
                    {
                        list.Add(this.hideWhenCollapse[j]);
                    }
                    list.Add(timeItem.gameObject);
                    this.hideWhenCollapse = list.ToArray();
                    foreach (var iter in TriggerBroker.Instance.timeTrigger.timeEvents)
                    {
                        if (startTime == iter.startTime && endTime == iter.endTime && !temp.Contains(iter))
                        {
                            temp.Add(iter);
                        }
                    }
                }
            }
        }
    }

    void AddListeners()
    {
        addTimeItem.onClick.AddListener(() =>
        {
            List<int> times = GetUseStartEndTime();
            if (times.Count > 0)
            {
                SpecifyTimeItem timeItem = Instantiate(timeSample, specifyTimeRoot);
                timeItem.transform.localScale = Vector3.one;
                // Whenever times is non-empty it holds exactly two entries, start then end.
                timeItem.SetUp(this, times[0], times[1], true);
                timeItem.gameObject.SetActive(true);
                specifyTimeItems.Add(timeItem);
                List<GameObject> list = new List<GameObject>();
                for (int j = 0; j < this.hideWhenCollapse.Length; j++)
                {
                    list.Add(this.hideWhenCollapse[j]);
                }
                list.Add(timeItem.gameObject);
                this.hideWhenCollapse = list.ToArray();
            }
            else
            {
                PopupView.ShowSimpleAlarmPopup("Msg/NoUseTime");
            }
        });
        removeTimeItem.onClick.AddListener(() =>
        {
            // Clears every time event in the shared trigger, not only the ones shown by rows.
            TriggerBroker.Instance.timeTrigger.timeEvents.Clear();
            OnDelete?.Invoke(gameObject);
            Destroy(gameObject);
        });

        foldToggle.onValueChanged.AddListener((bool value) =>
        {
            // Bottom padding is 16 while the fold toggle is on and 0 when it is off; left 8 and
            // right 14 stay fixed.
            verticalLayoutGroup.padding = new RectOffset(8, 14, 0, value ? 16 : 0);
        });
    }

    public bool CheckTimeRepeat(int startTime, int endTime, SpecifyTimeItem _specifyTimeItem = null)
    {
        bool returnValue = false;
        for (var j = 0; j < specifyTimeItems.Count; j++)
        {
            // Destroyed rows fail Unity's implicit bool check and are skipped. The row passed in
            // is excluded, so a row never matches itself. The comparison uses the rows' current
            // dropdown values, not the stored events.
            if (specifyTimeItems[j] && _specifyTimeItem != specifyTimeItems[j])
            {
                if (startTime == specifyTimeItems[j].startTimeDropDown.value
                    && endTime == specifyTimeItems[j].endTimeDropDown.value)
                {
                    returnValue = true;
                    break;
                }
            }
        }
        return returnValue;
    }

    List<int> GetUseStartEndTime()
    {
        List<int> result = new List<int>();
        // Scans start values 0 to 23 and, within each, end values 0 to 23, returning the first
        // free pair; e.g. with rows at (0,0) and (0,1) it returns [0,2]. Pairs with end below
        // start are produced too. An empty list means all 576 pairs are taken.
        for (int i = 0; i < 24; i++)
        {
            for (int j = 0; j < 24; j++)
            {
                if (!CheckTimeRepeat(i, j))
                {
                    result.Add(i);
                    result.Add(j);
                    return result;
                }
            }
        }
        return result;
    }
}
