/*
 * Shows the user's projects as two lists of cloned ProjectItem rows, one under publishRoot and one
 * under unpublishRoot, and keeps the three count labels in step with those lists. SetUp builds the
 * rows and wires the toggles, dropdown, scrollbars and batch buttons. Rows report checkbox changes
 * through SelectProject, which fills selectedProjects and refreshes the top button bar. The
 * delete, copy, publish and unpublish buttons act on selectedProjects: each calls the server,
 * patches local data and the row lists, then ends with CancelAllSelect. Rows move between the two
 * lists according to their project's isPublish flag, so that flag must be set before the status
 * update methods run.
 */
using System.Collections.Generic;
using System.Linq;
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class FileBrowserViewer : MonoBehaviour, IHomeSubView
{
  /// <summary>
  /// Shown instead of hasProject when DataStorage holds no projects at all; SetUp always sets these
  /// two to opposite states.
  /// </summary>
  public GameObject emptyProject;
  public GameObject hasProject;
  public ProjectItem projectItemSample;
  public GameObject publishArea;
  public Scrollbar publishBar;
  /// <summary>
  /// Rows parented to publishRoot. List order need not match on-screen order, because rows moved in
  /// from the other list are appended here but placed first under the root.
  /// </summary>
  public List<ProjectItem> publishItems;
  public Transform publishRoot;
  public GameObject unpublishArea;
  public Scrollbar unpublishBar;
  public List<ProjectItem> unpublishItems;
  public Transform unpublishRoot;
  public Dropdown projType;
  public Text totleProjs;
  public Text publishProjs;
  public Text unpublishProjs;
  public Toggle totletoggle;
  public Toggle publishtoggle;
  public Toggle unpublishtoggle;
  public GameObject topBtnGroup;
  public Button deleteBtn;
  public Button copyBtn;
  public Button publishBtn;
  public Button unPublishBtn;
  public Text title;
  /// <summary>
  /// Projects whose rows are checked. SelectProject keeps it free of duplicates, and
  /// CancelAllSelect empties it after every batch action.
  /// </summary>
  private List<ProjectData> selectedProjects = new List<ProjectData>();

  /// <summary>
  /// The dropdown index is cast straight to this enum, so member order must match the order of the
  /// dropdown's options.
  /// </summary>
  private enum ProjectType
  {
    All,
    AR,
    VR,
    MR,
    Hand,
    Mix,
  }

  /// <summary>
  /// Starts both row lists empty before creating rows. The empty/has-project panels use the total
  /// in DataStorage, while the three labels use the two lists passed in.
  /// </summary>
  public void SetUp(List<ProjectData> publishProjects, List<ProjectData> unpublishProjects)
  {
    publishItems = new List<ProjectItem>();
    unpublishItems = new List<ProjectItem>();
    emptyProject.SetActive(DataStorage.Instance.ProjectData.GetAllData().Count == 0);
    hasProject.SetActive(DataStorage.Instance.ProjectData.GetAllData().Count != 0);
    totleProjs.text = (publishProjects.Count + unpublishProjects.Count).ToString();
    publishProjs.text = publishProjects.Count.ToString();
    unpublishProjs.text = unpublishProjects.Count.ToString();
    AddListener();
    CreateProjects(publishProjects, unpublishProjects);
  }

  /// <summary>
  /// Hooks every control once per call. Scrolling either list collapses the open option detail on
  /// all rows in both lists.
  /// </summary>
  private void AddListener()
  {
    projType.onValueChanged.AddListener(TypeDropdown);
    // Each area toggle only reacts when switched on; switching one off leaves both areas as they
    // are.
    totletoggle.onValueChanged.AddListener((value) =>
    {
      if (value)
      {
        publishArea.SetActive(true);
        unpublishArea.SetActive(true);
      }
    });
    publishtoggle.onValueChanged.AddListener((value) =>
    {
      if (value)
      {
        publishArea.SetActive(true);
        unpublishArea.SetActive(false);
      }
    });
    unpublishtoggle.onValueChanged.AddListener((value) =>
    {
      if (value)
      {
        publishArea.SetActive(false);
        unpublishArea.SetActive(true);
      }
    });
    unpublishBar.onValueChanged.AddListener((value) =>
    {
      foreach (var i in publishItems)
        i.HideOptionDetail();
      foreach (var i in unpublishItems)
        i.HideOptionDetail();
    });
    publishBar.onValueChanged.AddListener((value) =>
    {
      foreach (var i in publishItems)
        i.HideOptionDetail();
      foreach (var i in unpublishItems)
        i.HideOptionDetail();
    });
    deleteBtn.onClick.AddListener(DeleteSelectProjects);
    copyBtn.onClick.AddListener(CopySelectProjects);
    publishBtn.onClick.AddListener(PublishSelectProjects);
    unPublishBtn.onClick.AddListener(UnPublishSelectProjects);
  }

  /// <summary>
  /// Project ids are gathered before the confirmation popup. Nothing is deleted unless the user
  /// presses OK, and the loading overlay covers the whole async sequence.
  /// </summary>
  private void DeleteSelectProjects()
  {
    List<string> projects_id = new List<string>();
    foreach (var i in selectedProjects)
      projects_id.Add(i.proj_id);
    PopupView.ShowAlarmPopup("Msg/DelectWarning", "Generic/TitleWarning", async () =>
    {
      Loading.Instance.ShowSimple();
      // Awaited before the scenes of the selected projects are read below, so their material_ids
      // can be gathered.
      await DataHelper.Instance.GetProjectsScene(User.Instance.ID, projects_id);
      var material_ids = new List<string>();
      foreach (var i in selectedProjects)
      {
        foreach (var j in i.scenes)
        {
          if (j.material_ids.Count > 0)
            material_ids.AddRange(j.material_ids);
        }
      }
      if (material_ids.Count > 0)
      {
        // When the material popup is open, it removes the materials itself. Otherwise, the texture
        // files of the projects' materials are deleted from cloud storage and the user material
        // data is dropped directly.
        if (MaterialPopup.popup != null)
        {
          MaterialPopup.popup.RemoveMaterial(material_ids);
        }
        else
        {
          // Only cached materials whose id belongs to a deleted project are visited, and only
          // Texture properties with a non-empty texture_url have a cloud file to remove.
          foreach (var i in MaterialManager.Instance.materialCatches.Where(item => material_ids.Contains(item.materialData.id)))
          {
            foreach (var j in i.materialData.properties)
            {
              if (j.type == "Texture" && !string.IsNullOrEmpty(j.texture_url))
              {
                CloudService.Instance.DeleteFile(j.texture_url, msg =>
                {
                });
              }
            }
          }
          MaterialManager.Instance.DeleteUserMaterialData(material_ids, true);
        }
      }
      // Materials are handled first; then the server deletes the projects, and only after that are
      // the local data, rows and selection removed.
      await APISender.Instance.DelProjects(User.Instance.ID, projects_id);
      // RemoveDatas takes UnitData, so the selection is copied into a list of that element type.
      var projectDatas = new List<UnitData>(selectedProjects);
      DataStorage.Instance.ProjectData.RemoveDatas(projectDatas, true);
      // Must run before CancelAllSelect, which clears the selectedProjects list this call reads.
      DeleteProjects(selectedProjects);
      CancelAllSelect();
      Loading.Instance.Remove();
    }, "Generic/ButtonOk", "Generic/ButtonCancel");
  }

  /// <summary>
  /// Copies selected projects one at a time. The names of all existing rows are passed to
  /// CopyProject for comparison. A server error shows the message and stops the loop, so copies
  /// already made stay in storage and on screen.
  /// </summary>
  private async void CopySelectProjects()
  {
    List<string> projectName = new List<string>();
    projectName.AddRange(publishItems.Select(item => item.projectName.text).ToList());
    projectName.AddRange(unpublishItems.Select(item => item.projectName.text).ToList());
    var projIds = new List<string>();
    foreach (var i in selectedProjects)
      projIds.Add(i.proj_id);
    Loading.Instance.ShowSimple();
    await DataHelper.Instance.GetProjectsScene(User.Instance.ID, projIds);
    foreach (var i in selectedProjects)
    {
      // A project with no scenes gets a new "ar_slam" scene before copying, so the copy always has
      // at least one scene.
      if (i.scenes.Count == 0)
        i.scenes.Add(DataHelper.Instance.GetNewSceneData("ar_slam"));
      var copyTool = new ProjectCopyPaste();
      var newProjData = await copyTool.CopyProject(i, projectName);
      // The copy carries the current user's license key and a fixed editor version string.
      newProjData.editor_license_key = User.Instance.GetLicenseKey();
      newProjData.editor_ver = "3.5.4.0";
      JObject result = await APISender.Instance.AddProjects(newProjData.ToJson());
      // Success means an empty "error" field. The server's proj_id is stored on the copy before it
      // is added to storage and shown as the first row.
      if (string.IsNullOrEmpty(result["error"].ToString()))
      {
        newProjData.proj_id = result["data"]["proj_id"].ToString();
        DataStorage.Instance.ProjectData.AddData(newProjData);
        AddProject(newProjData);
      }
      else
      {
        PopupView.ShowSimpleAlarmPopup(result["error"].ToString());
        break;
      }
    }
    CancelAllSelect();
    Loading.Instance.Remove();
  }

  /// <summary>
  /// Marks every selected project as published and sends them in one request. A project with no
  /// category stops the batch before the request is sent.
  /// </summary>
  private async void PublishSelectProjects()
  {
    Loading.Instance.ShowSimple();
    JArray results = new JArray();
    foreach (var i in selectedProjects)
    {
      if (i.category.Count < 1)
      {
        PopupView.ShowSimpleAlarmPopup("Msg/CategoryNotSetting");
        Loading.Instance.Remove();
        return;
      }
      i.isPublish = true;
      // Invariant culture keeps the UTC timestamp's digits and separators independent of the
      // machine locale, giving a fixed ISO 8601 form with milliseconds.
      i.last_update_date = System.DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", System.Globalization.CultureInfo.InvariantCulture);
      JObject jObject = i.ToJson();
      // Scenes are stripped from the payload, so only project-level fields are sent.
      jObject.Remove("scenes");
      results.Add(jObject);
    }
    JObject jsonResponse = await APISender.Instance.UpdateProjects(User.Instance.ID, results);
    // On success, rows move to the published list according to the new flags. On error, the flags
    // go back to false so the rows stay where they are.
    if (string.IsNullOrEmpty(jsonResponse["error"].ToString()))
    {
      UpdateProjectsStatus(selectedProjects);
    }
    else
    {
      foreach (var i in selectedProjects)
      {
        i.isPublish = false;
      }
    }
    CancelAllSelect();
    Loading.Instance.Remove();
  }
  /// <summary>
  /// Mirror of PublishSelectProjects without the category check. On error the flags are set back to
  /// true.
  /// </summary>
  private async void UnPublishSelectProjects()
  {
    Loading.Instance.ShowSimple();
    JArray results = new JArray();
    foreach (var i in selectedProjects)
    {
      i.isPublish = false;
      i.last_update_date = System.DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", System.Globalization.CultureInfo.InvariantCulture);
      JObject jObject = i.ToJson();
      jObject.Remove("scenes");
      results.Add(jObject);
    }
    JObject jsonResponse = await APISender.Instance.UpdateProjects(User.Instance.ID, results);
    if (string.IsNullOrEmpty(jsonResponse["error"].ToString()))
    {
      UpdateProjectsStatus(selectedProjects);
    }
    else
    {
      foreach (var i in selectedProjects)
      {
        i.isPublish = true;
      }
    }
    CancelAllSelect();
    Loading.Instance.Remove();
  }

  /// <summary>
  /// Unchecks every row, empties the selection and collapses the top bar back to the plain title.
  /// </summary>
  private void CancelAllSelect()
  {
    foreach (var i in publishItems)
      i.Reset();
    foreach (var i in unpublishItems)
      i.Reset();
    selectedProjects.Clear();
    UpdateTitleGroup();
  }

  /// <summary>
  /// Filters rows in both lists by hiding any whose proj_type differs from the chosen type. For
  /// example, index 3 casts to MR and leaves only "ar_slam" rows visible; index 0 shows every row.
  /// </summary>
  private void TypeDropdown(int value)
  {
    switch ((ProjectType)value)
    {
      case ProjectType.All:
        foreach (var i in publishItems)
          i.gameObject.SetActive(true);
        foreach (var i in unpublishItems)
          i.gameObject.SetActive(true);
        break;
      case ProjectType.AR:
        foreach (var i in publishItems)
          i.gameObject.SetActive(i.projectData.proj_type == "ar");
        foreach (var i in unpublishItems)
          i.gameObject.SetActive(i.projectData.proj_type == "ar");
        break;
      case ProjectType.VR:
        foreach (var i in publishItems)
          i.gameObject.SetActive(i.projectData.proj_type == "vr");
        foreach (var i in unpublishItems)
          i.gameObject.SetActive(i.projectData.proj_type == "vr");
        break;
      case ProjectType.MR:
        foreach (var i in publishItems)
          i.gameObject.SetActive(i.projectData.proj_type == "ar_slam");
        foreach (var i in unpublishItems)
          i.gameObject.SetActive(i.projectData.proj_type == "ar_slam");
        break;
      case ProjectType.Hand:
        foreach (var i in publishItems)
          i.gameObject.SetActive(i.projectData.proj_type == "hand");
        foreach (var i in unpublishItems)
          i.gameObject.SetActive(i.projectData.proj_type == "hand");
        break;
      case ProjectType.Mix:
        foreach (var i in publishItems)
          i.gameObject.SetActive(i.projectData.proj_type == "mix");
        foreach (var i in unpublishItems)
          i.gameObject.SetActive(i.projectData.proj_type == "mix");
        break;
    }
  }

  /// <summary>
  /// Rows are appended under each root in the order the lists are given.
  /// </summary>
  private void CreateProjects(List<ProjectData> publishProjects, List<ProjectData> unpublishProjects)
  {
    CreatePublichProject(publishProjects);
    CreateUnpublichProject(unpublishProjects);
  }

  private void CreatePublichProject(List<ProjectData> projectDatas)
  {
    foreach (var i in projectDatas)
    {
      CreatePublichProject(i);
    }
  }

  private void CreateUnpublichProject(List<ProjectData> projectDatas)
  {
    foreach (var i in projectDatas)
    {
      CreateUnpublichProject(i);
    }
  }

  private void CreatePublichProject(ProjectData data)
  {
    var project = Instantiate(projectItemSample, publishRoot);
    project.gameObject.SetActive(true);
    project.SetUp(data, this, true);
    publishItems.Add(project);
  }

  private void CreateUnpublichProject(ProjectData data)
  {
    var project = Instantiate(projectItemSample, unpublishRoot);
    project.gameObject.SetActive(true);
    project.SetUp(data, this, true);
    unpublishItems.Add(project);
  }

  /// <summary>
  /// Publish is enabled only when every selected project is unpublished, and unpublish only when
  /// every one is published. For example, selecting one published and one unpublished project
  /// disables both buttons. The title shows the selected count, or the plain "your projects" text
  /// when nothing is selected.
  /// </summary>
  private void UpdateTitleGroup()
  {
    if (selectedProjects.Count > 0)
    {
      topBtnGroup.SetActive(true);
      deleteBtn.interactable = true;
      copyBtn.interactable = true;
      bool isPublish = selectedProjects.All(p => p.isPublish);
      bool isUnPublish = selectedProjects.All(p => !p.isPublish);
      publishBtn.interactable = isUnPublish;
      unPublishBtn.interactable = isPublish;
      title.GetComponent<I2.Loc.Localize>().Term = "HomePage/ProjectsSelected";
      title.GetComponent<I2.Loc.LocalizationParamsManager>().SetParameterValue("value", selectedProjects.Count.ToString(), true);
    }
    else
    {
      topBtnGroup.SetActive(false);
      deleteBtn.interactable = false;
      copyBtn.interactable = false;
      publishBtn.interactable = false;
      unPublishBtn.interactable = false;
      title.GetComponent<I2.Loc.Localize>().Term = "HomePage/YourProject";
      title.text = I2.Loc.LocalizationManager.GetTranslation("HomePage/YourProject");
    }
  }

  /// <summary>
  /// Adding an already selected project and removing an unselected one both leave the list
  /// unchanged; the top bar is refreshed either way.
  /// </summary>
  public void SelectProject(ProjectData data, bool isSelect)
  {
    if (isSelect)
    {
      if (!selectedProjects.Contains(data))
        selectedProjects.Add(data);
    }
    else
    {
      selectedProjects.Remove(data);
    }
    UpdateTitleGroup();
  }

  /// <summary>
  /// Expects the caller to have changed isPublish already. It looks for the row in the list that no
  /// longer matches its flag, moves it to the other list, places it first, rebuilds its options and
  /// refreshes the counts. If the row already sits in the list matching its flag, nothing happens.
  /// </summary>
  public void UpdateProjectStatus(ProjectData projectData)
  {
    ProjectItem item = null;
    foreach (var i in publishItems)
    {
      if (i.projectData == projectData && !i.projectData.isPublish)
      {
        item = i;
        break;
      }
    }
    if (item != null)
    {
      item.UpdateTime();
      publishItems.Remove(item);
      unpublishItems.Add(item);
      item.transform.SetParent(unpublishRoot);
      item.transform.SetAsFirstSibling();
      item.SetupOptions();
      ResetProjects();
      totleProjs.text = (publishItems.Count + unpublishItems.Count).ToString();
      publishProjs.text = publishItems.Count.ToString();
      unpublishProjs.text = unpublishItems.Count.ToString();
      return;
    }
    foreach (var i in unpublishItems)
    {
      if (i.projectData == projectData && i.projectData.isPublish)
      {
        item = i;
        break;
      }
    }
    if (item != null)
    {
      item.UpdateTime();
      unpublishItems.Remove(item);
      publishItems.Add(item);
      item.transform.SetParent(publishRoot);
      item.transform.SetAsFirstSibling();
      item.SetupOptions();
      ResetProjects();
      totleProjs.text = (publishItems.Count + unpublishItems.Count).ToString();
      publishProjs.text = publishItems.Count.ToString();
      unpublishProjs.text = unpublishItems.Count.ToString();
      return;
    }
  }

  /// <summary>
  /// Batch form of UpdateProjectStatus. Matching rows are collected into separate lists first,
  /// because removing from publishItems or unpublishItems while looping over them would throw. Each
  /// project matches at most one row per list.
  /// </summary>
  public void UpdateProjectsStatus(List<ProjectData> projectDatas)
  {
    if (projectDatas == null || projectDatas.Count <= 0)
      return;
    List<ProjectItem> publishProject = new List<ProjectItem>();
    List<ProjectItem> unpublishProject = new List<ProjectItem>();
    foreach (var i in projectDatas)
    {
      foreach (var j in publishItems)
      {
        if (j.projectData == i)
        {
          publishProject.Add(j);
          break;
        }
      }
      foreach (var j in unpublishItems)
      {
        if (j.projectData == i)
        {
          unpublishProject.Add(j);
          break;
        }
      }
    }
    // Nothing to move when none of the given projects has a row.
    if (publishProject.Count <= 0 && unpublishProject.Count <= 0)
      return;
    foreach (var i in publishProject)
    {
      // Only rows whose flag no longer matches their list move. The rest keep their place but are
      // still reset by ResetProjects below.
      if (!i.projectData.isPublish)
      {
        i.UpdateTime();
        publishItems.Remove(i);
        unpublishItems.Add(i);
        i.transform.SetParent(unpublishRoot);
        i.transform.SetAsFirstSibling();
        i.SetupOptions();
      }
    }
    foreach (var i in unpublishProject)
    {
      if (i.projectData.isPublish)
      {
        i.UpdateTime();
        unpublishItems.Remove(i);
        publishItems.Add(i);
        i.transform.SetParent(publishRoot);
        i.transform.SetAsFirstSibling();
        i.SetupOptions();
      }
    }
    ResetProjects();
    totleProjs.text = (publishItems.Count + unpublishItems.Count).ToString();
    publishProjs.text = publishItems.Count.ToString();
    unpublishProjs.text = unpublishItems.Count.ToString();
  }

  /// <summary>
  /// Chooses the list by isPublish and puts the new row first, both in the list and on screen, then
  /// refreshes all three counts.
  /// </summary>
  public void AddProject(ProjectData projectData)
  {
    if (projectData.isPublish)
    {
      var project = Instantiate(projectItemSample, publishRoot);
      project.gameObject.SetActive(true);
      project.SetUp(projectData, this, true);
      project.transform.SetAsFirstSibling();
      publishItems.Insert(0, project);
    }
    else
    {
      var project = Instantiate(projectItemSample, unpublishRoot);
      project.gameObject.SetActive(true);
      project.SetUp(projectData, this, true);
      project.transform.SetAsFirstSibling();
      unpublishItems.Insert(0, project);
    }
    totleProjs.text = (publishItems.Count + unpublishItems.Count).ToString();
    publishProjs.text = publishItems.Count.ToString();
    unpublishProjs.text = unpublishItems.Count.ToString();
  }

  /// <summary>
  /// Removes the first row showing this project, checking published rows before unpublished ones.
  /// Each row is disposed before its GameObject is destroyed, and the counts are refreshed.
  /// </summary>
  public void DeleteProject(ProjectData projectData)
  {
    ProjectItem item = null;
    foreach (var i in publishItems)
    {
      if (i.projectData == projectData)
      {
        item = i;
        break;
      }
    }
    if (item != null)
    {
      item.Dispose();
      publishItems.Remove(item);
      Destroy(item.gameObject);
      ResetProjects();
      totleProjs.text = (publishItems.Count + unpublishItems.Count).ToString();
      publishProjs.text = publishItems.Count.ToString();
      unpublishProjs.text = unpublishItems.Count.ToString();
      return;
    }
    foreach (var i in unpublishItems)
    {
      if (i.projectData == projectData)
      {
        item = i;
        break;
      }
    }
    if (item != null)
    {
      item.Dispose();
      unpublishItems.Remove(item);
      Destroy(item.gameObject);
      ResetProjects();
      totleProjs.text = (publishItems.Count + unpublishItems.Count).ToString();
      publishProjs.text = publishItems.Count.ToString();
      unpublishProjs.text = unpublishItems.Count.ToString();
      return;
    }
  }

  /// <summary>
  /// Rows are collected before any removal for the same reason as in UpdateProjectsStatus. Each is
  /// disposed, taken out of its list and destroyed.
  /// </summary>
  public void DeleteProjects(List<ProjectData> projectDatas)
  {
    if (projectDatas == null || projectDatas.Count <= 0)
      return;
    var publishProject = new List<ProjectItem>();
    var unpublishProject = new List<ProjectItem>();
    foreach (var i in projectDatas)
    {
      foreach (var j in publishItems)
      {
        if (j.projectData == i)
        {
          publishProject.Add(j);
          break;
        }
      }
      foreach (var j in unpublishItems)
      {
        if (j.projectData == i)
        {
          unpublishProject.Add(j);
          break;
        }
      }
    }
    if (publishProject.Count <= 0 && unpublishProject.Count <= 0)
      return;
    foreach (var i in publishProject)
    {
      i.Dispose();
      publishItems.Remove(i);
      Destroy(i.gameObject);
    }
    foreach (var i in unpublishProject)
    {
      i.Dispose();
      unpublishItems.Remove(i);
      Destroy(i.gameObject);
    }
    ResetProjects();
    totleProjs.text = (publishItems.Count + unpublishItems.Count).ToString();
    publishProjs.text = publishItems.Count.ToString();
    unpublishProjs.text = unpublishItems.Count.ToString();
  }

  /// <summary>
  /// Calls Reset on every row in both lists. It does not touch selectedProjects, which is why
  /// CancelAllSelect clears that list separately.
  /// </summary>
  public void ResetProjects()
  {
    foreach (var i in publishItems)
      i.Reset();
    foreach (var i in unpublishItems)
      i.Reset();
  }

  /// <summary>
  /// Disposes every row but leaves the rows in their lists and their GameObjects alive.
  /// </summary>
  public void Dispose()
  {
    foreach (var i in publishItems)
      i.Dispose();
    foreach (var i in unpublishItems)
      i.Dispose();
  }

  /// <summary>
  /// Each time the view opens, any earlier selection is dropped and the top bar is reset.
  /// </summary>
  public void Open()
  {
    CancelAllSelect();
  }
}
