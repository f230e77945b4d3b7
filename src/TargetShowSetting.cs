/*
 * Keeps a private copy of the project's show_target flag and shows it on a toggle. Changes to the
 * toggle update the copy, and GetData writes the copy back into the caller's project. The toggle's
 * listener is removed in OnDestroy.
 */
using Garmetor.Data;
using UnityEngine;
using UnityEngine.UI;

public class TargetShowSetting : MonoBehaviour
{
    ProjectData projectData;
    public Toggle usingToggle;
    public void Setup(ProjectData _projectData)
    {
        projectData = new ProjectData();
        SyncData(ref projectData, _projectData);
        InitUI();
    }

    void SyncData(ref ProjectData newData, ProjectData data)
    {
        newData.show_target = data.show_target;
    }

    void InitUI()
    {
        this.usingToggle.isOn = this.projectData.show_target;
        this.usingToggle.onValueChanged.AddListener(OnShowToggleChange);
    }

    void OnDestroy()
    {
        this.usingToggle.onValueChanged.RemoveListener(OnShowToggleChange);
    }

    void OnShowToggleChange(bool isOn)
    {
        this.projectData.show_target = isOn;
    }

    public void GetData(ref ProjectData data)
    {
        SyncData(ref data, projectData);
    }
}
