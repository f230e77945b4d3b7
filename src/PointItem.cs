/*
 * One row in a point card's list of points, bound by Setup to the inspector window, the owning
 * PointCardEditor and one Point. It loads the target, collected-icon and uncollected-icon images
 * through one pipeline: find the ID stored on the Point in DataStorage, download the file into the
 * local cache, read it and decode it into a new Texture2D. The delete button asks the editor to
 * remove the point and destroys the row only if that succeeds. Because each image step awaits
 * downloads, the code checks its UI references again after the await; Unity's == treats destroyed
 * objects as null, so results arriving for a deleted row are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garmetor.Data;
using Garmetor.Module;
using UnityEngine;
using Object = UnityEngine.Object;

public class PointItem : MonoBehaviour
{
    /// <summary>
    /// Scene-assigned references: each Btn opens a picker or deletes, each Img previews an image,
    /// and the toggles choose which icon the point shows.
    /// </summary>
    public InspectorWindow inspectorWindow;
    public UnityEngine.UI.Button deleteBtn;
    public UnityEngine.UI.Button TargetBtn;
    public UnityEngine.UI.RawImage TargetImg;
    public UnityEngine.UI.Button CollectBtn;
    public UnityEngine.UI.Toggle CollectToggle;
    public UnityEngine.UI.RawImage CollectImg;
    public UnityEngine.UI.Button UncollectBtn;
    public UnityEngine.UI.Toggle UncollectToggle;
    public UnityEngine.UI.RawImage UncollectImg;

    public UnityEngine.UI.Toggle foldupToggle;
    public GameObject pointRoot;

    /// <summary>
    /// Both private fields are set only by Setup; every listener and image loader reads them.
    /// </summary>
    private PointCardEditor editor;
    private Point point;

    /// <summary>
    /// Must be called once after the row is created. The fields are stored before AddListener,
    /// which reads point.isCollected. UnityEvent.AddListener appends, so a second call would
    /// register every handler twice.
    /// </summary>
    public void Setup(InspectorWindow _inspectorWindow, PointCardEditor _editor, Point _point)
    {
        inspectorWindow = _inspectorWindow;
        editor = _editor;
        point = _point;

        AddListener();
        SetupTargetImg();
        SetupCollectImg();
        SetupUncollectImg();
    }

    private void AddListener()
    {
        foldupToggle.onValueChanged.AddListener((bool value) =>
        {
            pointRoot.SetActive(value);
        });
        // The row is destroyed only when RemovePoint reports true; on false it stays, and the
        // point is unchanged as far as this row is concerned.
        deleteBtn.onClick.AddListener(async () =>
        {
            if (await editor.RemovePoint(point))
                Destroy(gameObject);
        });
        TargetBtn.onClick.AddListener(() =>
        {
            ChangeTarget();
        });
        CollectBtn.onClick.AddListener(() =>
        {
            ChangeCollectIcon();
        });
        UncollectBtn.onClick.AddListener(() =>
        {
            ChangeUncollectIcon();
        });
        //默认值的回显
        if (point.isCollected)
            CollectToggle.isOn = true;
        else
            UncollectToggle.isOn = true;
        // These listeners are added after the saved state has been restored to the toggles, so
        // restoring it fires nothing. A false value is ignored, so only a toggle turning on calls
        // SwitchIcon.
        CollectToggle.onValueChanged.AddListener((bool value) =>
        {
            if (value)
                SwitchIcon(true);
        });
        UncollectToggle.onValueChanged.AddListener((bool value) =>
        {
            if (value)
                SwitchIcon(false);
        });
    }

    /// <summary>
    /// Uses the first target whose target_id equals point.targetID; with no match the preview keeps
    /// its current texture.
    /// </summary>
    private async void SetupTargetImg()
    {
        TargetData tarData = null;
        var list = DataStorage.Instance.TargetData.GetAllData();
        foreach (var data in list)
        {
            TargetData target = data as TargetData;
            if (target.target_id == point.targetID)
            {
                tarData = target;
                break;
            }
        }
        if (tarData != null)
        {
            string fpath = Downloader.GetCacheFilesLocation() + Downloader.UrlToCacheFileName(tarData.image_url);
            await Downloader.Instance.DownloadFileAsync(tarData.image_url, fpath, false);
            byte[] bytes = await FileTools.ReadFile(fpath);
            // The 2x2 size is a placeholder that LoadImage replaces with the image's size. The
            // extra TargetImg check skips assignment if the row was destroyed during the awaits.
            Texture2D texture2D = new Texture2D(2, 2);
            if (texture2D.LoadImage(bytes) && TargetImg != null)
            {
                TargetImg.texture = texture2D;
            }
        }
    }

    /// <summary>
    /// Same pipeline for point.collectedPointID against the user's resources; it returns early if
    /// the row's image was destroyed while the file was loading.
    /// </summary>
    private async void SetupCollectImg()
    {
        ResourceData data = null;
        var list = DataStorage.Instance.UserResourceData.GetAllData();
        foreach (var tdata in list)
        {
            ResourceData target = tdata as ResourceData;
            if (target.res_id == point.collectedPointID)
            {
                data = target;
                break;
            }
        }
        if (data != null)
        {
            string fpath = Downloader.GetCacheFilesLocation() + Downloader.UrlToCacheFileName(data.res_url);
            await Downloader.Instance.DownloadFileAsync(data.res_url, fpath, false);
            byte[] bytes = await FileTools.ReadFile(fpath);
            Texture2D texture2D = new Texture2D(2, 2);
            if (texture2D.LoadImage(bytes))
            {
                if(CollectImg == null)
                    return;
                CollectImg.texture = texture2D;
                CollectImg.SetNativeSize();                                                                 //恢复原大小
                // Width is fixed at 40 and height scaled by the native aspect ratio: a 100x300
                // image becomes 40 x (300/100)*40 = 40 x 120.
                CollectImg.GetComponent<RectTransform>().sizeDelta = new Vector2(40, (CollectImg.GetComponent<RectTransform>().sizeDelta.y / CollectImg.GetComponent<RectTransform>().sizeDelta.x) * 40);
            }
        }
    }

    /// <summary>
    /// Same as SetupCollectImg, but for point.uncollectedPointID and the uncollected preview.
    /// </summary>
    private async void SetupUncollectImg()
    {
        ResourceData data = null;
        var list = DataStorage.Instance.UserResourceData.GetAllData();
        foreach (var tdata in list)
        {
            ResourceData target = tdata as ResourceData;
            if (target.res_id == point.uncollectedPointID)
            {
                data = target;
                break;
            }
        }
        if (data != null)
        {
            string fpath = Downloader.GetCacheFilesLocation() + Downloader.UrlToCacheFileName(data.res_url);
            await Downloader.Instance.DownloadFileAsync(data.res_url, fpath, false);
            byte[] bytes = await FileTools.ReadFile(fpath);
            Texture2D texture2D = new Texture2D(2, 2);
            if (texture2D.LoadImage(bytes))
            {
                if(UncollectImg == null)
                    return;
                UncollectImg.texture = texture2D;
                UncollectImg.SetNativeSize();                                                               //恢复原大小
                UncollectImg.GetComponent<RectTransform>().sizeDelta = new Vector2(40, (UncollectImg.GetComponent<RectTransform>().sizeDelta.y / UncollectImg.GetComponent<RectTransform>().sizeDelta.x) * 40);
            }
        }
    }

    /// <summary>
    /// Opens a target picker. The callback ignores a null choice. It rewrites the old ID in the
    /// project and scene lists and swaps the in-use flags, then stores the new ID, refreshes the
    /// target resource box and reloads the preview, possibly rebuilding the engine's target object.
    /// </summary>
    private void ChangeTarget()
    {
        SelectPopup popup = UICreator.Instance.CreateView("Popup/SelectPopup", ViewLayer.PopupLayer, true) as SelectPopup;
        List<string> nameList = new List<string>();
        nameList.Add("target");
        popup.SetUp(nameList, new List<string>(), new List<GameObject>(), async (UnitData data) =>
        {
            bool isFirst = false;
            if (data == null)
                return;
            TargetData target = data as TargetData;
            // With no current target there is nothing to replace or release, and isFirst stays
            // false, so the engine's target object is not rebuilt.
            if(!string.IsNullOrEmpty(point.targetID))       //被复制后会不可操作的bug
            {
                // Must be decided before the lists are rewritten, or target_ids[0] would already
                // equal the new ID.
                if(Engine.EngineStatus.currentSceneData.target_ids[0] == point.targetID)    //如果点与该项目的第一个target需要绑定
                    isFirst=true;
                // Only entries equal to the old ID are changed. Other IDs, including ones that
                // contain the old ID as part of them, are kept as they are.
                Engine.EngineStatus.currentProjectData.target_ids = Engine.EngineStatus.currentProjectData.target_ids
                    .Select(s => s == point.targetID ? target.target_id : s)		//更新项目列表中的所有target，在项目关闭前可能不会被刷新
                    .ToList();
                // ToList runs the Select now, while point.targetID still holds the old ID. Left
                // lazy, the comparison would run later against the new ID.
                Engine.EngineStatus.currentSceneData.target_ids = Engine.EngineStatus.currentSceneData.target_ids		//同上
                    .Select(s => s == point.targetID ? target.target_id : s)
                    .ToList();
                // Still looks up the old target, because point.targetID is reassigned only further
                // down.
                var origintarget = DataStorage.Instance.TargetData.GetDataById(point.targetID) as TargetData;
                origintarget.isUse=false;
            }
            target.isUse=true;
            // Assigned only after the lists and the old target have been handled, since those
            // steps all read the old value.
            point.targetID = target.target_id;
            inspectorWindow.editMediator.RefreshResourceBox(ResourceBox.ResType.Target);
            //更新图片
            string fpath = Downloader.GetCacheFilesLocation() + Downloader.UrlToCacheFileName(target.image_url);
            await Downloader.Instance.DownloadFileAsync(target.image_url, fpath, false);
            byte[] bytes = await FileTools.ReadFile(fpath);
            Texture2D texture2D = new Texture2D(2, 2);
            if (texture2D.LoadImage(bytes))
            {
                // The row may have been deleted during the awaits; if so, the new texture is not
                // applied.
                if(TargetImg == null)
                    return;
                    
                // Destroys the previous preview texture so each reload does not leave an unused
                // Texture2D behind.
                Destroy(TargetImg.texture);
                TargetImg.texture = texture2D;
                if(isFirst)
                {
                    // The old sprite is destroyed explicitly because destroying its GameObject
                    // does not free a sprite made by Sprite.Create.
                    if(Engine.EngineObject.targetObj != null)
                    {
                        Destroy(Engine.EngineObject.targetObj.GetComponent<SpriteRenderer>().sprite);
                        Destroy(Engine.EngineObject.targetObj);
                    }
                    var gameObject = new GameObject("Target");
                    var spriteRenderer = gameObject.AddComponent<SpriteRenderer>();
                    spriteRenderer.material = new Material(Shader.Find("Garmetor/EngineGizmo"));
                    gameObject.transform.SetParent(Engine.EngineMain.Instance.transform);
                    // The new object lies flat under the engine root (90 degrees about X), just
                    // below local y = 0.
                    gameObject.transform.localRotation = Quaternion.Euler(90, 0, 0);
                    gameObject.transform.localPosition = new Vector3(0, -0.01f, 0);
                    Engine.EngineObject.targetObj = gameObject;
                    // The sprite spans the whole texture with its pivot at the centre.
                    Sprite sprite = Sprite.Create(texture2D, new Rect(0, 0, texture2D.width, texture2D.height), new Vector2(0.5f, 0.5f));
                    spriteRenderer.sprite = sprite;
                }
            }
        }, (GameObject obj) =>
        {

        });
    }

    /// <summary>
    /// Image picker limited to the listed extensions. The chosen resource becomes the uncollected
    /// icon and is sized to width 40. The point itself is repainted only if it currently shows the
    /// uncollected state.
    /// </summary>
    private void ChangeUncollectIcon()
    {
        SelectPopup popup = UICreator.Instance.CreateView("Popup/SelectPopup", ViewLayer.PopupLayer, true) as SelectPopup;
        List<string> nameList = new List<string>();
        nameList.Add("image");
        List<string> strList = new List<string>();
        strList.Add("png")
        ;
        strList.Add("jpg")
        ;
        strList.Add("bmp")
        ;
        strList.Add("jiff")
        ;
        popup.SetUp(nameList, strList, new List<GameObject>(), async (UnitData data) =>
        {
            if (data == null)
                return;
            ResourceData resourceData = data as ResourceData;
            point.uncollectedPointID = resourceData.res_id;
            //更新图片
            string fpath = Downloader.GetCacheFilesLocation() + Downloader.UrlToCacheFileName(resourceData.res_url);
            await Downloader.Instance.DownloadFileAsync(resourceData.res_url, fpath, false);
            byte[] bytes = await FileTools.ReadFile(fpath);
            Texture2D texture2D = new Texture2D(2, 2);
            if (texture2D.LoadImage(bytes))
            {
                if(UncollectImg == null)
                    return;
                    
                Destroy(UncollectImg.texture);
                UncollectImg.texture = texture2D;
                UncollectImg.SetNativeSize();
                UncollectImg.GetComponent<RectTransform>().sizeDelta = new Vector2(40, (UncollectImg.GetComponent<RectTransform>().sizeDelta.y / UncollectImg.GetComponent<RectTransform>().sizeDelta.x) * 40);
                if (!point.isCollected)
                {
                    SwitchIcon(point.isCollected);
                }
            }
        }, (GameObject obj) =>
        {

        });
    }

    /// <summary>
    /// Mirror of ChangeUncollectIcon: it stores collectedPointID, and only repaints the point while
    /// point.isCollected is true.
    /// </summary>
    private void ChangeCollectIcon()
    {
        SelectPopup popup = UICreator.Instance.CreateView("Popup/SelectPopup", ViewLayer.PopupLayer, true) as SelectPopup;
        List<string> nameList = new List<string>();
        nameList.Add("image");
        List<string> strList = new List<string>();
        strList.Add("png")
        ;
        strList.Add("jpg")
        ;
        strList.Add("bmp")
        ;
        strList.Add("jiff")
        ;
        popup.SetUp(nameList, strList, new List<GameObject>(), async (UnitData data) =>
        {
            if (data == null)
                return;
            ResourceData resourceData = data as ResourceData;
            point.collectedPointID = resourceData.res_id;
            //更新图片
            string fpath = Downloader.GetCacheFilesLocation() + Downloader.UrlToCacheFileName(resourceData.res_url);
            await Downloader.Instance.DownloadFileAsync(resourceData.res_url, fpath, false);
            byte[] bytes = await FileTools.ReadFile(fpath);
            Texture2D texture2D = new Texture2D(2, 2);
            if (texture2D.LoadImage(bytes))
            {
                if(CollectImg == null)
                    return;
                Destroy(CollectImg.texture);
                CollectImg.texture = texture2D;
                CollectImg.SetNativeSize();                                                                                 //恢复原大小
                CollectImg.GetComponent<RectTransform>().sizeDelta = new Vector2(40, (CollectImg.GetComponent<RectTransform>().sizeDelta.y / CollectImg.GetComponent<RectTransform>().sizeDelta.x) * 40);
                if (point.isCollected)
                {
                    SwitchIcon(point.isCollected);
                }
            }
        }, (GameObject obj) =>
        {

        });
    }

    /// <summary>
    /// The flag is stored first so the resource ID picked next matches the new state. Without a
    /// matching resource only the flag changes. Callers do not await this, so the image updates
    /// after the download finishes.
    /// </summary>
    private async void SwitchIcon(bool value)
    {
        point.isCollected = value;
        string resid = point.isCollected ? point.collectedPointID : point.uncollectedPointID;
        ResourceData data = null;
        var list = DataStorage.Instance.UserResourceData.GetAllData();
        foreach (var tdata in list)
        {
            ResourceData target = tdata as ResourceData;
            if (target.res_id == resid)
            {
                data = target;
                break;
            }
        }
        if (data != null)
        {
            string fpath = Downloader.GetCacheFilesLocation() + Downloader.UrlToCacheFileName(data.res_url);
            await Downloader.Instance.DownloadFileAsync(data.res_url, fpath, false);
            byte[] bytes = await FileTools.ReadFile(fpath);
            Texture2D texture2D = new Texture2D(2, 2);
            if (texture2D.LoadImage(bytes))
            {
                // The point's scene object may have been destroyed while the file was loading; in
                // that case nothing is painted.
                if(point.pointObj == null)
                    return;
                point.pointObj.GetComponent<UnityEngine.UI.RawImage>().texture=texture2D;		//切换其中一个点的图片
            }
        }
    }
}
