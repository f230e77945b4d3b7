/*
 * Inspector panel for the single point currently selected in the engine. On Start it finds that
 * point's Point data among the PointCard components above the selection, wires the UI controls and
 * loads three preview images: the target, the collected icon and the uncollected icon. Every image
 * goes through the same pipeline: look up an ID stored on the Point in DataStorage, download the
 * file into the local cache, read the bytes and decode them into a new Texture2D. The picker
 * buttons write a chosen ID back to the Point and refresh the preview, and the two toggles set
 * point.isCollected through SwitchIcon, which repaints the point's own RawImage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garmetor.Data;
using Garmetor.Module;
using UnityEngine;
using Object = UnityEngine.Object;

public class PointEditor : CanFoldEditor
{
    /// <summary>
    /// Scene-assigned references: each Btn opens a SelectPopup, each Img previews the current
    /// image, and the two toggles choose which icon the point itself displays.
    /// </summary>
    public UnityEngine.UI.Button TargetBtn;
    public UnityEngine.UI.RawImage TargetImg;
    public UnityEngine.UI.Button CollectBtn;
    public UnityEngine.UI.Toggle CollectToggle;
    public UnityEngine.UI.RawImage CollectImg;
    public UnityEngine.UI.Button UncollectBtn;
    public UnityEngine.UI.Toggle UncollectToggle;
    public UnityEngine.UI.RawImage UncollectImg;

    /// <summary>
    /// Toggling this shows or hides pointRoot, which folds the point's controls away.
    /// </summary>
    public UnityEngine.UI.Toggle foldupToggle;
    public GameObject pointRoot;

    /// <summary>
    /// Set by GetTargetObj and read by every later step, so Start must run GetTargetObj before
    /// anything else.
    /// </summary>
    private Point point;

    /// <summary>
    /// Order matters: base setup first, then point lookup, then listeners and images that read
    /// point. The three Setup calls are async void, so each runs until its first await and Start
    /// does not wait for the downloads.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        GetTargetObj();
        AddListener();
        SetupTargetImg();
        SetupCollectImg();
        SetupUncollectImg();
    }

    /// <summary>
    /// Reads only the first selected object. It collects every PointCard on it or its parents and
    /// compares each card's points to it by pointObj reference; there is no break, so if several
    /// match, the last one found wins, and if none match, point keeps its previous value.
    /// </summary>
    private void GetTargetObj()
    {
        var cards = Engine.EngineSelection.Objects[0].GetComponentsInParent<PointCard>();
        foreach (var card in cards)
        {
            foreach (var pt in card.points)
            {
                if (pt.pointObj == Engine.EngineSelection.Objects[0])
                {
                    point = pt;
                }
            }
        }
    }

    private void AddListener()
    {
        // The listener receives the new toggle state, so the root is visible exactly while the
        // toggle is on.
        foldupToggle.onValueChanged.AddListener((bool value) =>
        {
            pointRoot.SetActive(value);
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
        // These listeners are added only after the saved state has been restored to the toggles,
        // so restoring it does not call SwitchIcon. A false value is ignored, so only the toggle
        // being switched on acts.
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
    /// Linear scan of all target data for the first entry whose target_id equals point.targetID;
    /// with no match the preview is left unchanged. The cache path is the cache folder plus a file
    /// name derived from the URL, so the same URL always maps to the same file.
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
            // The 2x2 size is a placeholder: LoadImage resizes the texture to the decoded image,
            // and returns false for bytes it cannot decode, in which case nothing is assigned.
            Texture2D texture2D = new Texture2D(2, 2);
            if (texture2D.LoadImage(bytes))
            {
                TargetImg.texture = texture2D;
            }
        }
    }

    /// <summary>
    /// Same lookup-download-decode pipeline, matching user resources by res_id against
    /// point.collectedPointID.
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
                CollectImg.texture = texture2D;
                CollectImg.SetNativeSize();                                                                 //恢复原大小
                // SetNativeSize makes sizeDelta the texture's pixel size; the width is then fixed
                // at 40 and the height scaled by the same ratio. Example: a 200x100 image gives 40
                // x (100/200)*40 = 40 x 20.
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
                UncollectImg.texture = texture2D;
                UncollectImg.SetNativeSize();                                                               //恢复原大小
                UncollectImg.GetComponent<RectTransform>().sizeDelta = new Vector2(40, (UncollectImg.GetComponent<RectTransform>().sizeDelta.y / UncollectImg.GetComponent<RectTransform>().sizeDelta.x) * 40);
            }
        }
    }

    /// <summary>
    /// Opens a target picker. The callback gets the chosen item or null on cancel, swaps the
    /// point's target in the scene data and the in-use flags, refreshes the edit mediator's target
    /// box, then reloads the preview.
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
            // Checked before any ID changes, because once the slot is rewritten, target_ids[0]
            // would already hold the new ID.
            if(Engine.EngineStatus.currentSceneData.target_ids[0] == point.targetID)    //如果点与该项目的第一个target需要绑定
                isFirst=true;

            var origintarget = DataStorage.Instance.TargetData.GetDataById(point.targetID) as TargetData;
            // The old target is marked unused and the new one used, so the resource box can show
            // which targets are taken.
            origintarget.isUse=false;
            string unuse = Engine.EngineStatus.currentSceneData.target_ids.Where(i => i == point.targetID).First();
            // Overwrites only the first slot equal to the old ID; any further duplicates keep the
            // old value.
            int index=Engine.EngineStatus.currentSceneData.target_ids.IndexOf(unuse);
            if(index!=-1)
                Engine.EngineStatus.currentSceneData.target_ids[index]=target.target_id; 
            point.targetID = target.target_id;
            target.isUse=true;
            (MainMono.Instance.currentState.basicMediator as EditMediator).RefreshResourceBox(ResourceBox.ResType.Target);
            //更新图片
            string fpath = Downloader.GetCacheFilesLocation() + Downloader.UrlToCacheFileName(target.image_url);
            await Downloader.Instance.DownloadFileAsync(target.image_url, fpath, false);
            byte[] bytes = await FileTools.ReadFile(fpath);
            Texture2D texture2D = new Texture2D(2, 2);
            if (texture2D.LoadImage(bytes))
            {
                // Each load creates a new Texture2D, so the previous one is destroyed before it is
                // replaced to avoid leaking it.
                Destroy(TargetImg.texture);
                TargetImg.texture = texture2D;
                // Only the point bound to the scene's first target rebuilds the engine's shared
                // target object from the new texture.
                if(isFirst)
                {
                    if(Engine.EngineObject.targetObj != null)
                    {
                        // Destroying the GameObject does not free a Sprite made by Sprite.Create,
                        // so the sprite is destroyed separately.
                        Destroy(Engine.EngineObject.targetObj.GetComponent<SpriteRenderer>().sprite);
                        Destroy(Engine.EngineObject.targetObj);
                    }
                    var gameObject = new GameObject("Target");
                    var spriteRenderer = gameObject.AddComponent<SpriteRenderer>();
                    spriteRenderer.material = new Material(Shader.Find("Garmetor/EngineGizmo"));
                    gameObject.transform.SetParent(Engine.EngineMain.Instance.transform);
                    // A 90-degree turn about X lays the sprite flat under the engine root; the
                    // -0.01 offset puts it just below local y = 0.
                    gameObject.transform.localRotation = Quaternion.Euler(90, 0, 0);
                    gameObject.transform.localPosition = new Vector3(0, -0.01f, 0);
                    Engine.EngineObject.targetObj = gameObject;
                    // The sprite covers the whole texture with its pivot at the centre.
                    Sprite sprite = Sprite.Create(texture2D, new Rect(0, 0, texture2D.width, texture2D.height), new Vector2(0.5f, 0.5f));
                    spriteRenderer.sprite = sprite;
                }
            }
        }, (GameObject obj) =>
        {

        });
    }

    /// <summary>
    /// Opens an image picker limited to the listed extensions. The chosen resource's ID becomes
    /// uncollectedPointID, its image is resized to width 40 as in SetupCollectImg, and the point
    /// itself is repainted only when it is currently in the uncollected state.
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
    /// Mirror of ChangeUncollectIcon for the collected icon: it writes collectedPointID and
    /// repaints the point only when point.isCollected is true.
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
    /// Writes isCollected first, so the ID chosen on the next line follows the new state. If no
    /// resource matches, the flag still changes but the point's image is left as it was. Callers do
    /// not wait for the download, so the texture appears later.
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
                // Paints the point's own RawImage in the scene, not a preview in this panel.
                point.pointObj.GetComponent<UnityEngine.UI.RawImage>().texture=texture2D;		//切换其中一个点的图片
            }
        }
    }
}
