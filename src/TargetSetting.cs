/*
 * Lists the user's targets as toggle items and records which one the project uses. CreateItems
 * first puts the target matching the first id in target_ids at the top, switched on. It then adds
 * one item for each target whose id is not in target_ids. Toggling an item writes its id into slot
 * 0, and UpdateDate copies the show flag, plus the ids when setTarget is set, back to the caller.
 * The list is rebuilt whenever DataStorage's target data raises OnUpdate, until OnDestroy
 * unsubscribes.
 */
using Garmetor.Data;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static UserReosurce;

public class TargetSetting : MonoBehaviour
{
    public System.Action OnSelectedTarget;
    public ProjectData projectData;
    public Transform targetsRoot;
    public Toggle showTarget;
    public Button addTargetBtn;
    public ToggleGroup toggleGroup;

    public List<TargetData> datas;
    public List<ProjectTargetItem> items;
    public ProjectTargetItem sample;

    public bool setTarget;
    public void Setup(ProjectData _projectData,bool _setTarget = false)
    {
        // The working copy starts as a new project from DataHelper. setTarget must be assigned
        // before SyncData, which reads it to decide whether ids are copied.
        projectData = DataHelper.Instance.GetNewProjectData("ar");
        setTarget = _setTarget;
        datas = new List<TargetData>();
        SyncData(ref projectData, _projectData);
        UpdateUI();
        AddListener();
        DataStorage.Instance.TargetData.OnUpdate += UpdateUserTargets;
    }
    void UpdateUserTargets()
    {
        // Destroys every item and clears both lists before rebuilding, so a target does not appear
        // twice after an update.
        datas = new List<TargetData>();
        foreach(ProjectTargetItem item in items)
        {
            Destroy(item.gameObject);
        }
        items = new List<ProjectTargetItem>();
        this.UpdateUI();
    }
    void UpdateUI()
    {
        showTarget.isOn = this.projectData.show_target;
        CreateItems();
    }

    void CreateItems() 
    { 
        // Only the first stored id gets a selected item. Ids at index 1 and above are also
        // excluded by the second loop, so those targets get no item at all.
        if (this.projectData.target_ids.Count > 0)
        {
            foreach(UnitData item in DataStorage.Instance.TargetData.GetAllData())
            {
                TargetData target = item as TargetData;
                if(target.target_id == this.projectData.target_ids[0])
                {
                    datas.Add(target);
                    ProjectTargetItem projectTargetItem = Instantiate(sample);
                    items.Add(projectTargetItem);
                    projectTargetItem.transform.SetParent(targetsRoot);
                    projectTargetItem.transform.localScale = Vector3.one;
                    projectTargetItem.SetTargetData(target, this.toggleGroup, OnSelectedTargetChange);
                    projectTargetItem.selectToggle.isOn = true;
                    break;
                }
            }
        }

        foreach (UnitData item in DataStorage.Instance.TargetData.GetAllData())
        {
            TargetData target = item as TargetData;
            if (!this.projectData.target_ids.Contains(target.target_id))
            {
                datas.Add(target);
                ProjectTargetItem projectTargetItem = Instantiate(sample);
                items.Add(projectTargetItem);
                projectTargetItem.transform.SetParent(targetsRoot);
                projectTargetItem.transform.localScale = Vector3.one;
                projectTargetItem.SetTargetData(target, this.toggleGroup, OnSelectedTargetChange);
            }
        }
    }

    void AddListener()
    {
        this.showTarget.onValueChanged.AddListener(value =>
        {
            this.projectData.show_target = value;
        });

        this.addTargetBtn.onClick.AddListener(() => {
            new UserReosurce().Upload(MainType.target, "", async(errorMsg) =>
            {
                // A "cancel" result only clears the loading indicator. Any other non-empty text is
                // shown and logged, and an empty result reloads data through SetupPaymentData.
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
                }
            });
        });

    }

    void OnSelectedTargetChange(TargetData data)
    {
        // Only slot 0 is ever written: an empty list gains the id, otherwise the first id is
        // replaced and any later ids stay as they are.
        if(this.projectData.target_ids.Count == 0)
        {
            this.projectData.target_ids.Add(data.target_id);
            return;
        }
        this.projectData.target_ids[0] = data.target_id; 
    }

    void SyncData(ref Garmetor.Data.ProjectData newData, Garmetor.Data.ProjectData data)
    {
        if (setTarget)
        {
            // Scene 0 receives the source list itself, while the project gets a copy. In
            // UpdateDate, this leaves the caller's first scene sharing this component's live list.
            // scenes needs at least one entry when setTarget is true.
            newData.scenes[0].target_ids = data.target_ids;
            newData.target_ids = new List<string>(data.target_ids);
        }
        newData.show_target = data.show_target;
    }

    public void UpdateDate(ref Garmetor.Data.ProjectData data)
    {
        SyncData(ref data, this.projectData);
    }

    private void OnDestroy()
    {
        DataStorage.Instance.TargetData.OnUpdate -= UpdateUserTargets;
    }
}
