/*
 * Drives the home screen. The constructor wires language-change listeners and enables
 * drag-and-drop. Setup must be awaited once: it loads adverts, tutorials, user resources, the user
 * cover, projects and templates in that order, then fills the file browser and the recent-project
 * cards. HomeModel fetches from APISender and reads the shared DataStorage and User singletons,
 * fetching projects and templates only when their stores are empty. It also marks projects as
 * expired when they exceed license counts. Publishing, unpublishing and page switching first pass
 * through a session check, and Dispose undoes the subscriptions made in the constructor and Setup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using UniversalDragDrop;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Mediator between HomeView, the three sub-viewers and HomeModel; it keeps no project data itself
/// beyond the card objects it instantiated.
/// </summary>
public class HomeMediator : BasicMediator
{
    public enum PageType{
        Recent,
        Tutorial,
        FileBrowser,
    }
    PageType pageType;
    /// <summary>
    /// Assigned only inside SwitchPage, so it stays null until the first page switch.
    /// </summary>
    IHomeSubView currentSubView;
    AdvertismentViewer advertismentViewer;
    TutorialViewer tutorialViewer;
    FileBrowserViewer fileBrowserViewer;
    HomeView view;
    HomeModel model;
    /// <summary>
    /// Cards created by CreateRecentProject; they are owned here, disposed and destroyed in
    /// RenewRecentProject, and disposed in Dispose.
    /// </summary>
    List<ProjectItem> recentProjectItems;

    public HomeMediator(
        HomeView _view,
        AdvertismentViewer _advertismentViewer,
        TutorialViewer _tutorialViewer,
        FileBrowserViewer _fileBrowserViewer)
    {
        view = _view;
        advertismentViewer = _advertismentViewer;
        tutorialViewer = _tutorialViewer;
        fileBrowserViewer = _fileBrowserViewer;
        recentProjectItems = new List<ProjectItem>();

        model = new HomeModel();

        // Both handlers refetch their lists so the content matches the new language; they must be
        // removed again in Dispose because the manager is static and would keep this mediator
        // alive.
        I2.Loc.LocalizationManager.OnLanguageChange += RenewTutorial;
        I2.Loc.LocalizationManager.OnLanguageChange += RenewAdvertise;
        DragDrop.enabledDragDrop();
    }

    public async Task Setup()
    {
        // The loading bar advances through 33, 66, 95 and 100 as each stage starts, and is removed
        // only at the end of Setup.
        Loading.Instance.Show(33, I2.Loc.LocalizationManager.GetTranslation("Msg/GetAdvertise"), 4);
        await SeuUpAdvertise();

        Loading.Instance.Modify(66, I2.Loc.LocalizationManager.GetTranslation("Msg/GetTutorial"), 4);
        await SeuUpTutorial();
        
        Loading.Instance.Modify(95, I2.Loc.LocalizationManager.GetTranslation("Msg/GetUserResources"), 4);
        await GetUserResources();
        // Runs after user resources are loaded; any failure is swallowed inside DownloadUserCover,
        // so Setup continues without a cover texture.
        await model.DownloadUserCover();
        Loading.Instance.Modify(100, I2.Loc.LocalizationManager.GetTranslation("Msg/AboutFinished"), 1);
        
        // Loading projects also builds the recent cards, so the store must be filled before the
        // file browser and the publish counter read it.
        await GetProjects();
        await GetTemplateProjects();
        fileBrowserViewer.SetUp(model.GetPublishProjects(), model.GetUnpublishProjects());
        // Shows published count against the license limit, e.g. 3 published with a limit of 5
        // gives "3/5".
        view.uploadVolum.text = model.GetPublishProjects().Count.ToString()+"/"+ User.Instance.GetMaxProjPublishCount().ToString();
        view.UpdateCover();
        if (!MaterialManager.Instance.isInit)
        {
            await MaterialManager.Instance.SetUp();
        }
        // Subscribed only after the first cards exist, so later store updates rebuild the recent
        // list instead of duplicating the initial build.
        DataStorage.Instance.ProjectData.OnUpdate += RenewRecentProject;
        Loading.Instance.Remove();
        MaterialManager.Instance.RestoreMaterials();
    }

    /// <summary>
    /// Guests (ID "guest" or session "ghost") skip the server check. Otherwise the session key of
    /// the first stored LoginData entry is validated; an invalid session offers a retry, which
    /// calls this method again, or an exit to the login page. Because it is async void, callers
    /// cannot await it and success runs later.
    /// </summary>
    async void CheckLogin(Action success)
    {
        if (User.Instance.ID != "guest" && User.Instance.SESSION != "ghost")
        {
            JObject info = await APISender.Instance.IsSessionValid(User.Instance.ID, (DataStorage.Instance.LoginData.GetAllData()[0] as LoginData).session_key);
            // Reads data.result from the response; if that field is missing, the cast throws
            // inside this async void method.
            bool validResult = (bool)info["data"]["result"];
            if (validResult)
            {
                success();
            }
            else
            {
                PopupView.ShowAlarmPopup("Msg/SessionFaild", 
                    "Generic/TitleWarning", 
                    delegate ()
                    {
                        CheckLogin(success);
                    }, 
                    "Generic/ButtonRetry",
                    delegate ()
                    {
                        MainMono.Instance.ChangeToLoginPage();
                    },
                    "Generic/ButtonExit"
                    );
            }

        }
        else
        {
            success();
        }
    }

    /// <summary>
    /// Language-change handler; unlike SeuUpAdvertise it clears the existing items first, because
    /// the viewer was already filled during Setup.
    /// </summary>
    async void RenewAdvertise()
    {
        var advertises = await model.GetAdvertise();
        advertismentViewer.RemoveAdvertismentItems();
        advertismentViewer.SetUp(advertises);
    }

    /// <summary>
    /// First-time fill during Setup; no removal is needed because the viewer starts empty.
    /// </summary>
    async Task SeuUpAdvertise()
    {
        var advertises = await model.GetAdvertise();
        advertismentViewer.SetUp(advertises);
    }

    /// <summary>
    /// Same pattern as RenewAdvertise: the old category items are removed before the refetched list
    /// is shown.
    /// </summary>
    async void RenewTutorial()
    {
        var tutorials = await model.GetAllLearningResource();
        tutorialViewer.RemoveTutorialCategoryItems();
        tutorialViewer.SetUp(tutorials);
    }

    async Task SeuUpTutorial()
    {
        var tutorials = await model.GetAllLearningResource();
        tutorialViewer.SetUp(tutorials);
    }

    async Task GetUserResources()
    {
        await model.GetUserResources();
    }

    async Task GetProjects()
    {
        await model.GetProjects();
        // Appends cards without clearing the list, so this path is meant for the initial build
        // only.
        CreateRecentProject();
    }

    async Task GetTemplateProjects()
    {
        await model.GetTemplateProjects();
    }

    void CreateRecentProject()
    {
        foreach (var item in model.GetRecentProjects())
        {
            CreateRecentProject(item);
        }
    }

    /// <summary>
    /// Disposes and destroys every existing card, then rebuilds from the current store, which
    /// yields at most 14 cards ordered by last update.
    /// </summary>
    public void RenewRecentProject()
    {
        foreach (var item in recentProjectItems)
        {
            item.Dispose();
            UnityEngine.Object.Destroy(item.gameObject);
        }
        recentProjectItems.Clear();
        foreach (var item in model.GetRecentProjects())
        {
            CreateRecentProject(item);
        }
    }

    /// <summary>
    /// For an unpublished card, publishing is refused when it has no category or when the publish
    /// limit is already reached. Otherwise it sets the flag and timestamp, sends the project
    /// without its scenes, and refreshes the browser and the counter. An already published card
    /// only hides the loading indicator.
    /// </summary>
    public void PublishProject(DraggableItem item)
    {
        CheckLogin(async delegate
        {
            Loading.Instance.ShowSimple();
            // The item must be a DraggableItemProjectCard; the as cast yields null for any other
            // type.
            DraggableItemProjectCard card = item as DraggableItemProjectCard;
            if (!card.projectData.isPublish)
            {
                if (card.projectData.category.Count < 1)
                {
                    PopupView.ShowSimpleAlarmPopup("Msg/CategoryNotSetting");
                    Loading.Instance.Remove();
                    return;
                }

                // Example: with a limit of 5 and 5 published projects, 5 >= 5, so the popup is
                // shown and nothing is sent.
                if (model.GetPublishProjects().Count >= User.Instance.GetMaxProjPublishCount() && !card.projectData.isPublish)
                {
                    PopupView.ShowSimpleAlarmPopup("License/OverMaxProjects");
                    Loading.Instance.Remove();
                    return;
                }
                // The local project object changes before the request is sent, and it is not
                // rolled back if the request fails.
                card.projectData.isPublish = true;
                // Timestamp in UTC with milliseconds and a trailing Z, formatted with the
                // invariant culture so device locale cannot change digits or separators.
                card.projectData.last_update_date = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", System.Globalization.CultureInfo.InvariantCulture);
                JObject obj = card.projectData.ToJson();
                // Scenes are stripped so only project metadata is uploaded; the API takes an
                // array, here holding a single project.
                obj.Remove("scenes");
                JArray array = new JArray();
                array.Add(obj);
                await APISender.Instance.UpdateProjects(User.Instance.ID, array);
                fileBrowserViewer.UpdateProjectStatus(card.projectData);
                view.uploadVolum.text = model.GetPublishProjects().Count.ToString()+"/"+ User.Instance.GetMaxProjPublishCount().ToString();
                Loading.Instance.Remove();
            }
            else
            {
                Loading.Instance.Remove();
            }
        });
    }

    /// <summary>
    /// Mirror of PublishProject without the category or limit checks; an already unpublished card
    /// only hides the loading indicator.
    /// </summary>
    public void UnpublishProject(DraggableItem item)
    {
        CheckLogin(async delegate
        {
            Loading.Instance.ShowSimple();
            DraggableItemProjectCard card = item as DraggableItemProjectCard;
            if (card.projectData.isPublish)
            {
                card.projectData.isPublish = false;
                card.projectData.last_update_date = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", System.Globalization.CultureInfo.InvariantCulture);
                JObject obj = card.projectData.ToJson();
                obj.Remove("scenes");
                JArray array = new JArray();
                array.Add(obj);
                await APISender.Instance.UpdateProjects(User.Instance.ID, array);
                fileBrowserViewer.UpdateProjectStatus(card.projectData);
                Loading.Instance.Remove();
            }
            else
            {
                Loading.Instance.Remove();
            }
        });
    }


    /// <summary>
    /// Clones view.projectItemSample under view.recentProjectRoot, activates the clone, binds it to
    /// the data and the file browser, and tracks it for later disposal.
    /// </summary>
    public void CreateRecentProject(ProjectData data)
    {
        ProjectItem itemCopy = UnityEngine.Object.Instantiate(view.projectItemSample, view.recentProjectRoot);
        itemCopy.gameObject.SetActive(true);
        itemCopy.SetUp(data, fileBrowserViewer, false);
        recentProjectItems.Add(itemCopy);
    }

    /// <summary>
    /// After the session check, resets every recent card, switches the view, opens the matching
    /// sub-viewer, and then resets the file browser's projects whichever page was chosen.
    /// </summary>
    public void SwitchPage(PageType _pageType)
    {
        CheckLogin(delegate
        {
            pageType = _pageType;
            foreach (var item in recentProjectItems)
            {
                item.Reset();
            }
            view.SwitchPage(pageType);
            // A value outside the three enum members leaves currentSubView as it was, or null on
            // the first call.
            switch (pageType)
            {
                case PageType.Recent:
                    currentSubView = advertismentViewer;
                    break;
                case PageType.Tutorial:
                    currentSubView = tutorialViewer;
                    break;
                case PageType.FileBrowser:
                    currentSubView = fileBrowserViewer;
                    break;
            }
            currentSubView.Open();
            fileBrowserViewer.ResetProjects();
        });
    }

    void AddDragDropListener()
    {
        // Only the first dropped path is uploaded; an empty path array would throw on paths[0].
        DragDrop.onDrop((string[] paths) =>
        {
            new UserReosurce().UploadDragDropFile(paths[0], null);
        });
    }

    /// <summary>
    /// Undoes the constructor and Setup subscriptions and disables drag-and-drop; the recent cards
    /// are disposed but not destroyed here.
    /// </summary>
    public override void Dispose()
    {
        fileBrowserViewer.Dispose();
        foreach (var item in recentProjectItems)
        {
            item.Dispose();
        }
        DataStorage.Instance.ProjectData.OnUpdate -= RenewRecentProject;
        I2.Loc.LocalizationManager.OnLanguageChange -= RenewTutorial;
        I2.Loc.LocalizationManager.OnLanguageChange -= RenewAdvertise;
        DragDrop.DisableDragDrop();
    }
}

/// <summary>
/// Holds no fields; every method reads or writes the DataStorage, User and APISender singletons.
/// </summary>
public class HomeModel
{
    /// <summary>
    /// Maps each entry's image_url and link into an AdvertiseData, keeping the server's order.
    /// </summary>
    public async Task<List<AdvertiseData>> GetAdvertise()
    {
        List<AdvertiseData> result = new List<AdvertiseData>();
        JToken advertiseArray = (await APISender.Instance.GetAdvertise(0, 4))["data"]["advertiseList"];
        foreach (var advertiseObj in (JArray)advertiseArray)
        {
            AdvertiseData adData = new AdvertiseData
            {
                img = advertiseObj["image_url"].ToString(),
                url = advertiseObj["link"].ToString()
            };
            result.Add(adData);
        }
        return result;
    }

    /// <summary>
    /// Builds one category per resource, each with its contents mapped to title, link and image; a
    /// missing field makes ToString on null throw.
    /// </summary>
    public async Task<List<TutorialCategoryData>> GetAllLearningResource()
    {
        List<TutorialCategoryData> result = new List<TutorialCategoryData>();
        JToken resourceArray = (await APISender.Instance.GetAllLearningResource())["data"]["resourceList"];
        foreach (var resource in (JArray)resourceArray)
        {
            List<TutorialData> datas = new List<TutorialData>();
            foreach (var item in resource["contents"])
            {
                datas.Add(new TutorialData
                {
                    title = item["title"].ToString(),
                    url = item["link"].ToString(),
                    img = item["image_url"].ToString()
                });
            }
            result.Add(new TutorialCategoryData
            {
                title = resource["category"].ToString(),
                more = resource["more"].ToString(),
                tutorialDatas = datas
            });
        }
        return result;
    }

    /// <summary>
    /// The cache file name is derived from the avatar URL. LoadImage replaces the 2x2 placeholder
    /// size with the image's real size, and any exception leaves coverTex unchanged.
    /// </summary>
    public async Task DownloadUserCover()
    {
        try{
            string locaPath = Downloader.GetCacheFilesLocation() + Downloader.UrlToCacheFileName(User.Instance.userData.head_pic);
            await Downloader.Instance.DownloadFileAsync(User.Instance.userData.head_pic, locaPath, false);
            byte[] fileData = await FileTools.ReadFile(locaPath);
            Texture2D tex = new Texture2D(2, 2);
            if (tex.LoadImage(fileData))
                User.Instance.userData.coverTex = tex;
        }
        catch{}
    }

    /// <summary>
    /// The server is queried only when the store is empty, so later calls reuse cached projects,
    /// but expiry is recomputed every time.
    /// </summary>
    public async Task GetProjects()
    {
        if (DataStorage.Instance.ProjectData.GetAllData().Count == 0)
        {
            JToken projectsArray = (await APISender.Instance.GetProjects(User.Instance.ID))["data"]["projects"];
            foreach (var project in (JArray)projectsArray)
            {
                DataStorage.Instance.ProjectData.AddData(DownCompat.ProjectJSON((JObject)project));
            }
        }
        CheckProjectExpired();
    }

    /// <summary>
    /// Clears every expired flag, then, if the total or published count is over its limit, sorts
    /// newest first by create_date and marks the oldest surplus as expired.
    /// </summary>
    public void CheckProjectExpired()
    {
        int projectMax = User.Instance.GetMaxProjSavedCount();
        int projectPublishMax = User.Instance.GetMaxProjPublishCount();
        List<UnitData> data = DataStorage.Instance.ProjectData.GetAllData();
        List<ProjectData> publishData = data.Select(item => (ProjectData)item).Where(item => item.isPublish).ToList();
        publishData.ForEach(item => item.isExpired = false);
        List<ProjectData> unpublishData = data.Select(item => (ProjectData)item).Where(item => !item.isPublish).ToList();
        unpublishData.ForEach(item => item.isExpired = false);
        int count1 = publishData.Count();
        int count2 = unpublishData.Count();
        // Example: total limit 10, publish limit 3, with 5 published and 4 unpublished. The first
        // branch expires the 2 oldest published, keeps min(7,4)=4 unpublished, and expires none of
        // them.
        if (count1 + count2 > projectMax || count1 > projectPublishMax)
        {
            if (count1 > projectPublishMax)
            {
                // Convert.ToDateTime parses with the current culture; an unparseable date throws
                // and stops the whole check.
                publishData.Sort((x, y) => (-1) * DateTime.Compare(Convert.ToDateTime(x.create_date), Convert.ToDateTime(y.create_date)));
                publishData.Skip(projectPublishMax).Take(count1 - projectPublishMax).ToList().ForEach(item => item.isExpired = true);

                // Number of unpublished projects kept: the slots left after the publish limit,
                // capped at how many unpublished exist.
                int nonPublishOver = (((projectMax - projectPublishMax) > count2) ? count2 : (projectMax - projectPublishMax));
                unpublishData.Sort((x, y) => (-1) * DateTime.Compare(Convert.ToDateTime(x.create_date), Convert.ToDateTime(y.create_date)));
                unpublishData.Skip(nonPublishOver).Take(count2 - nonPublishOver).ToList().ForEach(item => item.isExpired = true);
            }
            else if (count1 <= projectPublishMax)
            {
                // Example: total limit 10, 2 published and 10 unpublished. Keep 10-2=8 unpublished
                // and expire the 2 oldest.
                unpublishData.Sort((x, y) => (-1) * DateTime.Compare(Convert.ToDateTime(x.create_date), Convert.ToDateTime(y.create_date)));
                unpublishData.Skip(projectMax - count1).Take(count2 - (projectMax - count1)).ToList().ForEach(item => item.isExpired = true);
            }
        }
    }

    /// <summary>
    /// Fetched only when the template store is empty, using template_id from the first SettingData
    /// entry.
    /// </summary>
    public async Task GetTemplateProjects()
    {
        if (DataStorage.Instance.TemplateProjectData.GetAllData().Count == 0)
        {
            Garmetor.Data.SettingData settingData = (DataStorage.Instance.SettingData.GetAllData()[0] as Garmetor.Data.SettingData);
            JToken projectsArray = (await APISender.Instance.GetTemplateProjects(settingData.template_id))["data"]["projects"];
            foreach (var project in (JArray)projectsArray)
            {
                JObject pData = DownCompat.ProjectJSON((JObject)project);
                DataStorage.Instance.TemplateProjectData.AddData(pData);
            }
        }
    }

    /// <summary>
    /// The three DataHelper steps run one after another, each awaited before the next starts.
    /// </summary>
    public async Task GetUserResources()
    {
        await DataHelper.Instance.SetupAllUserResource(User.Instance.ID);
        await DataHelper.Instance.GetOnlineResource();
        await DataHelper.Instance.SetupSortData(User.Instance.ID);
    }

    /// <summary>
    /// All projects sorted by last_update_date, newest first, and cut to the first 14.
    /// </summary>
    public List<ProjectData> GetRecentProjects()
    {
        List<ProjectData> queue = DataStorage.Instance.ProjectData.GetAllData().Select(item => item as ProjectData).ToList();
        queue.Sort((x, y) => (-1) * DateTime.Compare(Convert.ToDateTime(x.last_update_date), Convert.ToDateTime(y.last_update_date)));
        if (queue.Count > 14)
        {
            queue = queue.GetRange(0, 14);
        }
        return queue;
    }

    /// <summary>
    /// Published projects newest first; the count feeds the publish counter and the limit check in
    /// PublishProject.
    /// </summary>
    public List<ProjectData> GetPublishProjects()
    {
        List<ProjectData> queue = DataStorage.Instance.ProjectData.GetAllData().Select(item => item as ProjectData).Where(item => item.isPublish).ToList();
        queue.Sort((x, y) => (-1) * DateTime.Compare(Convert.ToDateTime(x.last_update_date), Convert.ToDateTime(y.last_update_date)));
        return queue;
    }

    public List<ProjectData> GetUnpublishProjects()
    {
        List<ProjectData> queue = DataStorage.Instance.ProjectData.GetAllData().Select(item => item as ProjectData).Where(item => !item.isPublish).ToList();
        queue.Sort((x, y) => (-1) * DateTime.Compare(Convert.ToDateTime(x.last_update_date), Convert.ToDateTime(y.last_update_date)));
        return queue;
    }
}
