/*
 * Lets the user pick the skybox for the first scene of a VR project. Setup builds fresh "vr"
 * project data and copies in the saved skybox id and snapshot urls. It then lists a camera entry
 * followed by each spherical image or video resource the user owns, all in one toggle group.
 * Choosing an entry stores its res_id and clears the three snapshot urls, and UpdateDate copies
 * these four fields into the caller's first scene.
 */
using System.Collections.Generic;
using Garmetor;
using Garmetor.Data;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class SkyboxSetting : MonoBehaviour
{
    public System.Action OnSelectedTarget;

    public ProjectData projectData;

    /// <summary>
    /// Listed resources, kept in the same order as items.
    /// </summary>
    List<UnitData> dataList = new List<UnitData>();
    public Transform targetsRoot;
    public ToggleGroup toggleGroup;
    public ProjectSkyboxItem sample;
    public List<ProjectSkyboxItem> items;

    public void Setup(ProjectData _projectData)
    {
        projectData = DataHelper.Instance.GetNewProjectData("vr");
        SyncData(ref projectData, _projectData);
        UpdateUI();
    }

    void UpdateUI()
    {
        // The camera item is created first, so it becomes items[0] and spherical resources start
        // at items[1].
        CamItem();
        CreateItems();
    }
    void CamItem()
    {
        ResourceData data = new ResourceData();
        data.res_id = "camera";
        dataList.Add(data);
        ProjectSkyboxItem item = Instantiate(sample);
        items.Add(item);
        item.transform.SetParent(targetsRoot);
        item.transform.localScale = Vector3.one;
        item.SetData(data, toggleGroup, OnSelectedTargetChange);
    }
    void CreateItems()
    {
        foreach (var item in DataStorage.Instance.UserResourceData.GetAllData())
        {
            ResourceData data = item as ResourceData;
            if (data.main_type == "spherical_image" || data.main_type == "spherical_video")
            {
                dataList.Add(data);
                ProjectSkyboxItem skyItem = Instantiate(sample);
                items.Add(skyItem);
                skyItem.transform.SetParent(targetsRoot);
                skyItem.transform.localScale = Vector3.one;
                skyItem.SetData(data, toggleGroup, OnSelectedTargetChange);

                // When no skybox is saved, the first spherical resource (items[1]) is selected.
                // A saved skybox choice is kept as it is.
                if (items.Count > 1 && string.IsNullOrEmpty(projectData.scenes[0].environment.scene_skybox_res_id))
                {
                    items[1].selectToggle.isOn = true;
                    projectData.scenes[0].environment.scene_skybox_res_id = items[1].resData.res_id;
                    projectData.scenes[0].environment.scene_skybox_snapshot_1024 = "";
                    projectData.scenes[0].environment.scene_skybox_snapshot_2048 = "";
                    projectData.scenes[0].environment.scene_skybox_snapshot_4096 = "";
                }
            }
        }

    }
    void OnSelectedTargetChange(ResourceData data)
    {
        // The three snapshot urls are cleared so that sizes from the previous skybox are not kept
        // with the new id.
        projectData.scenes[0].environment.scene_skybox_res_id = data.res_id;
        projectData.scenes[0].environment.scene_skybox_snapshot_1024 = "";
        projectData.scenes[0].environment.scene_skybox_snapshot_2048 = "";
        projectData.scenes[0].environment.scene_skybox_snapshot_4096 = "";
    }
    /// <summary>
    /// Reads and writes scenes[0] of both objects, so each needs at least one scene with an
    /// environment.
    /// </summary>
    void SyncData(ref ProjectData newData, ProjectData data)
    {
        newData.scenes[0].environment.scene_skybox_res_id = data.scenes[0].environment.scene_skybox_res_id;
        newData.scenes[0].environment.scene_skybox_snapshot_1024 = data.scenes[0].environment.scene_skybox_snapshot_1024;
        newData.scenes[0].environment.scene_skybox_snapshot_2048 = data.scenes[0].environment.scene_skybox_snapshot_2048;
        newData.scenes[0].environment.scene_skybox_snapshot_4096 = data.scenes[0].environment.scene_skybox_snapshot_4096;
    }

    public void UpdateDate(ref ProjectData data)
    {
        SyncData(ref data, projectData);
    }
}
