/*
 * Inspector section that lists gyro trigger ranges, one GyroItem row per distinct start and end
 * vector pair, and lets rows be added or the whole section removed. SetUp must run first: it calls
 * the fold base's Start, creates rows from TriggerBroker's gyro events and then attaches the
 * button and fold listeners. Each new row is added to hideWhenCollapse so folding hides it.
 * CheckAngleRepeat is shared with the rows, so a range is never set to one that another row
 * already uses.
 */
using Behaviour;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class Gyro : CanFoldEditor
{
    /// <summary>
    /// Receives this section's GameObject just before it is destroyed by the remove button.
    /// </summary>
    public Action<GameObject> OnDelete;
    public InspectorWindow inspectorWindow;
    public Button addGyroItem;
    public Button removeGyroItem;
    public GyroItem gyroSample;  //预制体
    public Transform gyroRoot;  // 预制体容器
    public VerticalLayoutGroup verticalLayoutGroup;
    public List<GyroItem> gyroItems;

    public void SetUp(InspectorWindow _inspectorWindow)
    {
        inspectorWindow = _inspectorWindow;
        base.Start();
        gyroItems = new List<GyroItem>();
        GenereteItem();
        AddListeners();
    }

    private void GenereteItem()
    {
        // Time events are filtered first, keeping an event only if its target is present; skybox
        // events are kept only when their skybox id resolves to a ResourceData entry.
        TriggerBroker.Instance.timeTrigger.timeEvents = TriggerBroker.Instance.timeTrigger.timeEvents.Where(item =>
        (item.ev is EventSkybox ? DataStorage.Instance.UserResourceData.GetDataById((item.ev as EventSkybox).skyboxID) is Garmetor.Data.ResourceData : item.ev.HasTarget())).ToList();
        if (TriggerBroker.Instance.gyroTrigger.gyroEvents.Count > 0)
        {
            List<TriggerGyro.GyroEvent> handledEvents = new List<TriggerGyro.GyroEvent>();
            foreach (var gEvent in TriggerBroker.Instance.gyroTrigger.gyroEvents)
            {
                Vector3 startVec = gEvent.startVec;
                Vector3 endVec = gEvent.endVec;
                // Gyro events that share the exact same start and end vectors are grouped into one
                // row: the first event of a pair creates the row, and the inner loop marks every
                // other event with that pair as handled.
                if (!handledEvents.Contains(gEvent))
                {
                    handledEvents.Add(gEvent);
                    GyroItem item = Instantiate(gyroSample, gyroRoot);
                    item.transform.localScale = Vector3.one;
                    // Only the y components of the vectors are passed, as the row's start and end
                    // angles.
                    item.SetUp(this, startVec.y, endVec.y, false);
                    item.gameObject.SetActive(true);
                    gyroItems.Add(item);
                    // hideWhenCollapse is an array, so it is copied into a list, extended with the
                    // new row and stored back, so folding also hides that row.
                    List<GameObject> tempList = new List<GameObject>();
                    for (int i = 0; i < hideWhenCollapse.Length; i++)
                    {
                        tempList.Add(hideWhenCollapse[i]);
                    }
                    tempList.Add(item.gameObject);
                    hideWhenCollapse = tempList.ToArray();
                    foreach (var item2 in TriggerBroker.Instance.gyroTrigger.gyroEvents)
                    {
                        if (startVec == item2.startVec && endVec == item2.endVec && !handledEvents.Contains(item2))
                        {
                            handledEvents.Add(item2);
                        }
                    }
                }
            }
        }
    }

    private void AddListeners()
    {
        addGyroItem.onClick.AddListener(() =>
        {
            // Gets the first free start and end pair, returned as [start, end], or an empty list
            // when every pair is taken.
            List<int> avaliableAngle = GetUseStartEndAngle();
            if (avaliableAngle.Count > 0)
            {
                GyroItem item = Instantiate(gyroSample, gyroRoot);
                item.transform.localScale = Vector3.one;
                item.SetUp(this, avaliableAngle[0], avaliableAngle[1], isNew: true);
                item.gameObject.SetActive(true);
                gyroItems.Add(item);
                List<GameObject> tempList = new List<GameObject>();
                for (int i = 0; i < hideWhenCollapse.Length; i++)
                {
                    tempList.Add(hideWhenCollapse[i]);
                }
                tempList.Add(item.gameObject);
                hideWhenCollapse = tempList.ToArray();
            }
            else
            {
                PopupView.ShowSimpleAlarmPopup("Msg/NoUseAngle");
            }
        });
        removeGyroItem.onClick.AddListener(() =>
        {
            // Clearing the broker's list discards every gyro event, not only those shown here,
            // before the section removes itself.
            TriggerBroker.Instance.gyroTrigger.gyroEvents.Clear();
            OnDelete?.Invoke(this.gameObject);
            Destroy(this.gameObject);
        });
        foldToggle.onValueChanged.AddListener((bool value) =>
        {
            if (value)
            {
                // Bottom padding is 16 when the toggle is on and 0 otherwise, so the group's
                // spacing follows the fold state.
                verticalLayoutGroup.padding = new RectOffset(8, 14, 0, 16);
            }
            else
            {
                verticalLayoutGroup.padding = new RectOffset(8, 14, 0, 0);
            }
        });
    }

    /// <summary>
    /// Returns true when a live row other than _gyroItem already has exactly this start and end;
    /// the Unity null test skips rows that have been destroyed.
    /// </summary>
    public bool CheckAngleRepeat(float startR, float endR, GyroItem _gyroItem = null)
    {
        bool checkResult = false;
        for (int i = 0; i < gyroItems.Count; i++)
        {
            if (gyroItems[i] && _gyroItem != gyroItems[i] && startR == gyroItems[i].startR && endR == gyroItems[i].endR)
            {
                checkResult = true;
                break;
            }
        }
        return checkResult;
    }

    private List<int> GetUseStartEndAngle()
    {
        List<int> angles = new List<int>();
        // Searches pairs in row-major order over whole degrees 0 to 359, so with (0,0) and (0,1)
        // taken the result is (0,2); a full scan checks 129600 pairs.
        for (int i = 0; i < 360; i++)
        {
            for (int j = 0; j < 360; j++)
            {
                if (!CheckAngleRepeat(i, j))
                {
                    angles.Add(i);
                    angles.Add(j);
                    return angles;
                }
            }
        }
        return angles;
    }
}
