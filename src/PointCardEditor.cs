/*
 * Edits a point card, meaning a list of stamp points plus an optional background image, on the
 * engine object selected first. On Start it reads that object's PointCard, builds one PointItem
 * row per point, fills the count, reward-count and password fields, and only then attaches
 * listeners, so values set during setup don't fire them. Adding a point or background opens a
 * select popup whose callback updates the PointCard data, the resource-use flags and the scene's
 * target_ids, then builds the scene object asynchronously. RemovePoint is public and undoes a
 * point's data, scene object and target binding, rebuilding the editing thumbnail when the first
 * target goes.
 */
using Engine;
using Garmetor.Data;
using Garmetor.Module;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 集章卡模组编辑器
/// </summary>
public class PointCardEditor : CanFoldEditor
{
    /// <summary>
    /// Passed to every PointItem row, and its editMediator refreshes the target resource box
    /// whenever a target's isUse flag changes.
    /// </summary>
    public InspectorWindow inspectorWindow;
    /// <summary>
    /// 集章卡数据实体
    /// </summary>
    public PointCard pointCard;
    /// <summary>
    /// 印章父节点
    /// </summary>
    public Transform pointsRoot;
    /// <summary>
    /// 单个印章实例模版
    /// </summary>
    public PointItem template;
    /// <summary>
    /// 添加印章按钮
    /// </summary>
    public Button addBtn;
    /// <summary>
    /// 背景类型选择下拉框
    /// </summary>
    public Dropdown backgroundTypeDropdown;
    /// <summary>
    /// 选择图片按钮（更换图片）
    /// </summary>
    public Button selectImageBtn;
    /// <summary>
    /// 选择背景图片按钮的父对象
    /// </summary>
    public GameObject selectBackgroundImgRoot;
    /// <summary>
    /// 选择背景颜色按钮的父对象
    /// </summary>
    public GameObject selectBackgroundColorRoot;
    /// <summary>
    /// 颜色选择器按钮
    /// </summary>
    public Button pickColorButton;
    /// <summary>
    /// Shown and hidden by pickColorButton; pickColor reports picked colors, and
    /// pickColorInputField holds the hex code without the leading '#'.
    /// </summary>
    public GameObject pickColorPanel;
    public GrepImageColor pickColor;
    public InputFieldPlus pickColorInputField;
    /// <summary>
    /// Shows the background's resource name, or the created background object's name, and is
    /// cleared when the background is removed.
    /// </summary>
    public Text BackgroundText;
    /// <summary>
    /// 印章数量
    /// </summary>
    public Text pointCountText;
    /// <summary>
    /// 达标印章数量
    /// </summary>
    public InputFieldPlus rewardCountInputField;
    /// <summary>
    /// 领取密码输入框
    /// </summary>
    public InputFieldPlus rewardPasswordInputField;
    /// <summary>
    /// 背景类型
    /// </summary>
    private enum BackgroundTpye
    {
        /// <summary>
        /// Cast to int and used as dropdown indices, so Image must stay 0 and None 1 to match the
        /// dropdown's option order.
        /// </summary>
        Image,
        None
    }

    // Start is called before the first frame update
    protected override void Start()
    {
        // The base Start runs first, then the target card is read and the UI built.
        base.Start();
        //获取传递过来的数据
        GetTargetObj();
    }

    /// <summary>
    /// 获取挂载此脚本的游戏对象
    /// </summary>
    private void GetTargetObj()
    {
        // Requires at least one selected engine object, and the first one must carry a PointCard
        // component.
        pointCard = EngineSelection.Objects[0].GetComponent<PointCard>();
        // InitUI runs before AddListener, so setting the dropdown value here doesn't trigger the
        // listener that would open the image popup or remove the background.
        InitUI();
        AddListener();
    }

    /// <summary>
    /// 初始化UI
    /// </summary>
    private void InitUI()
    {
        //初始化印章列表
        foreach (var point in pointCard.points)
        {
            // The template is cloned under pointsRoot and then activated, and each row gets this
            // editor so it can call RemovePoint.
            PointItem item = Instantiate(template, pointsRoot);
            item.gameObject.SetActive(true);
            item.Setup(inspectorWindow, this,point);
        }
        //设置印章数量
        pointCountText.text = pointCard.points.Count.ToString();
        //设置达标印章数量
        rewardCountInputField.text = pointCard.canRewardPointCount.ToString();
        //设置领取密码
        rewardPasswordInputField.text = pointCard.rewardPassword;
        //设置背景
        if (!string.IsNullOrEmpty(pointCard.backgroundID))
        {
            // Only sets the name label; the background object itself is not created here.
            SetupBackground();
            backgroundTypeDropdown.value = (int)BackgroundTpye.Image;
            selectBackgroundImgRoot.SetActive(true);
            selectBackgroundColorRoot.SetActive(false);
        }
        else
        {
            // An empty backgroundID means no background, so both picker roots are hidden.
            backgroundTypeDropdown.value = (int)BackgroundTpye.None;
            selectBackgroundImgRoot.SetActive(false);
            selectBackgroundColorRoot.SetActive(false);
        }
    }

    /// <summary>
    /// 添加监听
    /// </summary>
    private void AddListener()
    {
        // 监听背景类型下拉框
        backgroundTypeDropdown.onValueChanged.AddListener(value =>
        {
            // Choosing Image opens the image popup through AddBackground, and cancelling that
            // popup sets the dropdown back to None.
            if (value ==  (int)BackgroundTpye.Image)// 图片类型
            {
                selectBackgroundImgRoot.SetActive(true);
                selectBackgroundColorRoot.SetActive(false);
                AddBackground();
            }
            else// 无背景
            {
                // Deletes the background object and clears backgroundID and the label before the
                // picker roots are hidden.
                RemoveBackground();
                selectBackgroundImgRoot.SetActive(false);
                selectBackgroundColorRoot.SetActive(false);
            }
        }
        );
        // 监听选择背景图片按钮
        selectImageBtn.onClick.AddListener(ChangeBackground);
        // 监听UI颜色选择器
        pickColor.onGrepColorHandler += (color) => 
        {
            // The button's graphic previews the color, and the field receives it as six hex digits
            // with no '#'.
            pickColorButton.targetGraphic.color = color;
            // 返回颜色十六进制编码
            pickColorInputField.text = ColorUtility.ToHtmlStringRGB(color);
        };
        // 监听输入框颜色码输入
        pickColorInputField.onEndEdit.AddListener(colorCode => 
        {
            // 匹配颜色码
            Color color = Color.white;
            // TryParseHtmlString needs the '#' prefix, so one is added to the typed code; if
            // parsing fails, the field is rewritten from the resulting color so invalid text does
            // not stay.
            if (!ColorUtility.TryParseHtmlString("#" + colorCode, out color))
            {
                pickColorInputField.text = ColorUtility.ToHtmlStringRGB(color);
            }
            // The preview color is applied whether or not parsing succeeded.
            pickColorButton.targetGraphic.color = color;
        }
        );
        // 监听取色按钮
        pickColorButton.onClick.AddListener(() => 
        {
            // Toggles the picker panel on each click.
            pickColorPanel.SetActive(!pickColorPanel.activeSelf);
        });
        // 监听添加印章按钮
        addBtn.onClick.AddListener(AddPoint);

        // 监听达标印章数量输入框
        rewardCountInputField.onEndEdit.AddListener((value) =>
        {
            // Clamps to the current point count; with 5 points, typing "8" stores 5 and rewrites
            // the field to "5" because "5" differs from "8". Only the upper bound is checked.
            int parseValue = pointCard.canRewardPointCount;
            //判断是否可转换成数字类型
            if (int.TryParse(value, out parseValue))
            {
                //不能大于印章总数量
                if (parseValue > pointCard.points.Count)
                {
                    parseValue = pointCard.points.Count;
                }
                // The field is rewritten only when the stored value changes; "07" with a different
                // stored value becomes 7 and is shown as "7".
                if (parseValue != pointCard.canRewardPointCount)
                {
                    //对印章集章卡数据实体赋值
                    pointCard.canRewardPointCount = parseValue;
                    //解决转换后为10时输入框内值为1的bug
                    if (parseValue.ToString() != value)
                    {
                        rewardCountInputField.text = parseValue.ToString();
                    }
                }

            }
            else//不能转换则不改变UI和数据实体数据
            {
                // Unparseable text, including an empty field, is replaced with the last stored
                // value.
                rewardCountInputField.text = pointCard.canRewardPointCount.ToString();
            }
        });
        //解决一秒输入部分值会覆盖的问题
        rewardCountInputField.onValueChanged.AddListener((value) =>
        {
            // Applies the same clamp on every keystroke but leaves unparseable text alone, so the
            // field may sit empty while typing until onEndEdit restores it.
            int parseValue = pointCard.canRewardPointCount;
            //判断是否可转换成数字类型
            if (int.TryParse(value, out parseValue))
            {
                //不能大于印章总数量
                if (parseValue > pointCard.points.Count)
                {
                    parseValue = pointCard.points.Count;
                }
                if (parseValue != pointCard.canRewardPointCount)
                {
                    //对印章集章卡数据实体赋值
                    pointCard.canRewardPointCount = parseValue;
                    //解决转换后为10时输入框内值为1的bug
                    if (parseValue.ToString() != value)
                    {
                        rewardCountInputField.text = parseValue.ToString();
                    }
                }

            }
        });
        // 监听领取印章密码输入框
        rewardPasswordInputField.onEndEdit.AddListener((value) =>
        {
            //对印章集章卡数据实体赋值
            pointCard.rewardPassword = value;

        });
        //解决一秒输入部分值会覆盖的问题
        rewardPasswordInputField.onValueChanged.AddListener((value) =>
        {
            //对印章集章卡数据实体赋值
            pointCard.rewardPassword = value;
        });
    }

    /// <summary>
    /// 设置背景（根据数据来实例化背景）
    /// </summary>
    private void SetupBackground()
    {
        // 获取背景资源信息
        ResourceData resourceData = null;
        // Linear search of the user resources that stops at the first res_id equal to
        // backgroundID.
        foreach (var item in DataStorage.Instance.UserResourceData.GetAllData())
        {
            ResourceData current = (ResourceData)item;
            if (current.res_id == pointCard.backgroundID)
            {
                resourceData = current;
                break;
            }
        }

        // If no resource matches, the label keeps its previous text.
        if (resourceData != null)
        {
            // 设置名字
            BackgroundText.text = resourceData.res_name;
        }
    }

    /// <summary>
    /// 移除印章
    /// </summary>
    /// <param name="point">印章</param>
    public async Task<bool> RemovePoint(Point point)
    {
        //当印章小于2时，不允许删除
        if (pointCard.points.Count == 1)
        {
            // With a single point left, an alarm popup is shown and false is returned without
            // changing any data.
            PopupView.ShowSimpleAlarmPopup("EditPage/Module/ReachPointCardLimit");
            return false;
        }

        // Must be read before target_ids is filtered below, since afterwards index 0 refers to a
        // different target.
        bool isCuttentTargetAtStart = point.targetID == EngineStatus.currentSceneData.target_ids[0];
        pointCard.points.Remove(point);

        // 判段是否大于印章数量
        if (int.Parse(rewardCountInputField.text) > pointCard.points.Count)
        {
            rewardCountInputField.text = pointCard.points.Count.ToString();
        }

        //设置印章数量UI
        pointCountText.text = pointCard.points.Count.ToString();

        // 将被选定的识别图Id从目标物List中移除
        EngineStatus.currentSceneData.target_ids = EngineStatus.currentSceneData.target_ids.Where(item => item != point.targetID).ToList();
        
        //移除识别图上的印章物体以及EngineTag
        point.pointObj.GetComponent<EngineTag>().Dispose();
        // The tag is disposed and dropped from EngineObject.objects before the scene object is
        // destroyed, so the list holds no tag of a destroyed object.
        EngineObject.objects.Remove(point.pointObj.GetComponent<EngineTag>());
        Destroy(point.pointObj);

        //在资源数据的isUse中解除绑定
        TargetData targetData = DataStorage.Instance.TargetData.GetDataById(point.targetID) as TargetData;
        // Clears the use flag so the target shows as available again after the resource box
        // refresh.
        targetData.isUse = false;

        //刷新右侧资源显示框
        inspectorWindow.editMediator.RefreshResourceBox(ResourceBox.ResType.Target);

        //当第一个识别图被移除后，将新的第一个识别图的缩略图设置为目标物显示图（编辑用）
        if (isCuttentTargetAtStart)
        {
            //执行下载缩略图的操作
            TargetData targetDataTemp = DataStorage.Instance.TargetData.GetDataById(EngineStatus.currentSceneData.target_ids[0]) as TargetData;

            // The cache path is the cache folder plus a file name derived from the image URL; the
            // file is downloaded there and then read back.
            string totalPath = Downloader.GetCacheFilesLocation() + Downloader.UrlToCacheFileName(targetDataTemp.image_url);

            await Downloader.Instance.DownloadFileAsync(targetDataTemp.image_url, totalPath);

            byte[] data = await FileTools.ReadFile(totalPath);

            // The 2x2 size is a placeholder; LoadImage resizes the texture to the decoded image.
            Texture2D storageTexture = new Texture2D(2, 2);

            // If the data can't be decoded, the existing thumbnail object is kept unchanged.
            if (storageTexture.LoadImage(data))
            {
                //如果显示物体已经存在则先销毁老物体
                if (EngineObject.targetObj != null)
                {
                    // The sprite is destroyed before its object, because destroying the GameObject
                    // does not free the sprite asset.
                    Destroy(EngineObject.targetObj.GetComponent<SpriteRenderer>().sprite);
                    Destroy(EngineObject.targetObj);
                }

                //设置为显示物体（编辑用）
                GameObject thumbnailObj = new GameObject("Target");

                SpriteRenderer thumbnailSpriteRenderer = thumbnailObj.AddComponent<SpriteRenderer>();
                // Uses a gizmo shader looked up by name for the edit-only thumbnail.
                thumbnailSpriteRenderer.material = new Material(Shader.Find("Garmetor/EngineGizmo"));
                thumbnailObj.transform.SetParent(EngineMain.Instance.transform);

                // A 90° turn about X lays the sprite flat, and the -0.01 offset puts it just under
                // the engine root's origin.
                thumbnailObj.transform.localRotation = Quaternion.Euler(90, 0, 0);
                thumbnailObj.transform.localPosition = new Vector3(0f, -0.01f, 0f);

                //赋值给显示物体（编辑用）
                EngineObject.targetObj = thumbnailObj;

                //创建Sprite
                Sprite storageSprite = Sprite.Create(storageTexture, new Rect(0, 0, storageTexture.width, storageTexture.height), new Vector2(0.5f, 0.5f));

                // The sprite covers the whole texture with a centered pivot.
                thumbnailSpriteRenderer.sprite = storageSprite;
            }
        }

        // Reached after removal and any thumbnail rebuild, including when the image could not be
        // decoded.
        return true;
    }

    /// <summary>
    /// 添加印章
    /// </summary>
    private  void AddPoint()
    {
        //选择资源
        var selectPanel = UICreator.Instance.CreateView("Popup/SelectPopup", ViewLayer.PopupLayer, true) as SelectPopup;

        //对资源根据特征值进行分类
        List<string> Type = new List<string>();
        // Restricts the popup to resources of the "target" type.
        Type.Add("target");

        // The third callback receives the chosen data; null means the popup was cancelled and
        // nothing changes.
        selectPanel.SetUp(Type,
            new List<string>(),
            new List<GameObject>(),
            (data) =>
            {
                //取消导入按钮
                if (data == null) { return; }

                TargetData resourceData = data as TargetData;

                Point newPoint = new Point
                {
                    targetID = resourceData.target_id
                };
                
                // Marks the target as bound to this card before refreshing the resource box.
                resourceData.isUse = true;
          
                inspectorWindow.editMediator.RefreshResourceBox(ResourceBox.ResType.Target);

                //设置随机位置
                float radius = UnityEngine.Random.Range(0.0f, 6.28f);
                // The value is an angle in radians from 0 to about 2π, placing the point on a
                // circle of radius 80; angle 0 gives (80, 0, 0).
                var randomPos = (new Vector3(Mathf.Cos(radius), Mathf.Sin(radius), 0.0f)) * 80.0f;

                // The rotation string is the identity quaternion, and this entry becomes index 0,
                // the only one CreatePointObj reads.
                var rectTransform = new ObjectData.RectTransformAttr
                {
                    position = randomPos.AsString(),
                    rotation = "0,0,0,1",
                    scale = "1,1,1",
                    size_delta = "-1,-1",
                    simulated_rotation = "0,0,0"
                };

                newPoint.rectTransform.Add(rectTransform);

                //印章的未选定图片和已选定图片
                newPoint.collectedPointID = "PointCard_Point_After";
                // These IDs are also the fallbacks CreatePointObj looks up when the given id
                // matches no resource.
                newPoint.uncollectedPointID = "PointCard_Point_Before";

                //添加到类型为印章的数据List中
                pointCard.points.Add(newPoint);

                //创建印章实例，添加点击监听
                PointItem item = Instantiate(template, pointsRoot);
                item.gameObject.SetActive(true);
                item.Setup(inspectorWindow, this, newPoint);

                //更改印章数量
                pointCountText.text = pointCard.points.Count.ToString();

                //创建印章
                CreatePointObj(newPoint.uncollectedPointID,  newPoint.rectTransform, newPoint.isCollected, (obj) =>
                {
                    // RemovePoint later reads this reference to dispose and destroy the stamp
                    // object.
                    newPoint.pointObj = obj;

                    //将该识别图设置为集章卡的子物体
                    obj.transform.SetParent(pointCard.gameObject.transform, false);

                    //将子对象设置在父物体最顶层，若不设置最顶层的话看不到子对象
                    obj.transform.SetAsLastSibling();

                    //将新添加的识别图Id添加到场景中的target_ids中（解除绑定已经移动到移除功能中）
                    EngineStatus.currentSceneData.target_ids.Add(newPoint.targetID);

                });
            },
            (obj) =>
            {

            }
        );
    }

    /// <summary>
    /// 创建印章物体
    /// </summary>
    private async void CreatePointObj(string id, List<ObjectData.RectTransformAttr> rectTransforms, bool isCollected, Action<GameObject> OnCompleted)
    {
        //获取图片资源数据
        ResourceData imgDataTemp = null;
        // Scans every resource without breaking, so the last res_id match wins.
        foreach (var item in DataStorage.Instance.UserResourceData.GetAllData())
        {
            ResourceData resource = item as ResourceData;

            if (resource.res_id == id)
            {
                imgDataTemp = resource;
            }
        }
        if (imgDataTemp == null)
        {
            // With no match, the collected or uncollected default image is chosen by isCollected.
            imgDataTemp = isCollected ?
                DataStorage.Instance.UserResourceData.GetDataById("PointCard_Point_After") as ResourceData : DataStorage.Instance.UserResourceData.GetDataById("PointCard_Point_Before") as ResourceData;
        }
        // Only the first rect transform entry is used, so the list must hold at least one.
        var objdata = DataHelper.Instance.GetEmptyObjectData2D(imgDataTemp, rectTransforms[0].position.AsVec3(), rectTransforms[0].rotation.AsQuat(), rectTransforms[0].scale.AsVec3(), rectTransforms[0].size_delta.AsVec2(), rectTransforms[0].simulated_rotation.AsVec3());
        var obj = new GameObject();
        await ObjFactory.Instance.Create(objdata, obj);
        if (obj != null)
        {
            // The object is registered with an EngineTag as a 2D object so it can later be
            // disposed or cleaned.
            EngineObject.AddEngineTag(obj, objdata, ObjectType.Type2D);
        }
        // The callback runs after creation in every case, with the same object that was passed to
        // the factory.
        OnCompleted(obj);
    }

    /// <summary>
    /// 移除背景图片
    /// </summary>
    private void RemoveBackground()
    {
        // Cleans through the background object's EngineTag only when a background object exists.
        if(pointCard.cardObj != null)
            EngineObject.CleanObject(pointCard.cardObj.GetComponent<EngineTag>());

        //在集章卡数据实体中解除绑定
        pointCard.backgroundID = "";
        //设置背景名称
        BackgroundText.text = "";
    }

    /// <summary>
    /// 添加背景图片
    /// </summary>
    private void AddBackground()
    {
        //选择资源
        var selectPanel = UICreator.Instance.CreateView("Popup/SelectPopup", ViewLayer.PopupLayer, true) as SelectPopup;

        //对资源根据特征值进行分类
        List<string> Type = new List<string>();
        // Restricts the popup to image resources with these file extensions.
        Type.Add("image");

        //仅匹配图片格式
        var format = new List<string>();
        format.Add("png");
        format.Add("jpg");
        format.Add("bmp");
        format.Add("jiff");

        selectPanel.SetUp(Type,
            format,
            new List<GameObject>(),
            (data) =>
            {
                //取消导入按钮
                if (data == null) 
                {
                    // Setting the dropdown to None fires its listener, which already removes the
                    // background and hides the picker roots; the lines below repeat the clearing.
                    backgroundTypeDropdown.value = (int)BackgroundTpye.None;
                    pointCard.backgroundID = "";
                    BackgroundText.text = "";
                    RemoveBackground();
                    return; 
                }

                ResourceData resourceData = data as ResourceData;

                //添加到识别场景的集章卡数据实体中
                pointCard.backgroundID = resourceData.res_id;

                var rectTransform = new ObjectData.RectTransformAttr
                {
                    position = "0,0,0",
                    rotation = "0,0,0,1",
                    scale = "1,1,1",
                    //在创建图片类型的时候如果不写图片原大小将为0
                    size_delta = "-1,-1",
                    simulated_rotation = "0,0,0"
                };

                // Cleared first so the card keeps a single rect transform, the index 0 that
                // CreateBgObj reads.
                pointCard.rectTransform.Clear();
                pointCard.rectTransform.Add(rectTransform);

                // Creation is asynchronous, so cardObj and the label are set only when the
                // callback runs.
                CreateBgObj(pointCard.backgroundID, pointCard.rectTransform, (obj) =>
                {
                    pointCard.cardObj = obj;

                    //将该识别图设置为集章卡的子物体
                    obj.transform.SetParent(pointCard.gameObject.transform, false);

                    //将背景设置在父物体最底层
                    obj.transform.SetAsFirstSibling();

                    //将集章卡背景属性设置为更换的图片名
                    BackgroundText.text = obj.name;

                });
            },
            (obj) =>
            {

            }
        );
    }

    /// <summary>
    /// 创建背景物体
    /// </summary>
    private async void CreateBgObj(string id, List<ObjectData.RectTransformAttr> rectTransforms, Action<GameObject> OnCompleted)
    {
        //获取图片资源数据
        ResourceData imgDataTemp = null;
        // Same last-match scan as CreatePointObj, but with no fallback, so imgDataTemp stays null
        // when the id matches nothing.
        foreach (var item in DataStorage.Instance.UserResourceData.GetAllData())
        {
            ResourceData resource = item as ResourceData;

            if (resource.res_id == id)
            {
                imgDataTemp = resource;
            }
        }

        var objdata = DataHelper.Instance.GetEmptyObjectData2D(imgDataTemp, rectTransforms[0].position.AsVec3(), rectTransforms[0].rotation.AsQuat(), rectTransforms[0].scale.AsVec3(), rectTransforms[0].size_delta.AsVec2(), rectTransforms[0].simulated_rotation.AsVec3());
        var obj = new GameObject();
        await ObjFactory.Instance.Create(objdata, obj);

        //当图片时设置原生大小
        (obj.GetComponent<RawImage>())?.SetNativeSize();

        if (obj != null)
        {
            EngineObject.AddEngineTag(obj, objdata, ObjectType.Type2D);
        }
        // The callback receives the new object even when the lookup above found no resource.
        OnCompleted(obj);
    }

    /// <summary>
    /// 更换集章卡图片
    /// </summary>
    private void ChangeBackground()
    {
        //选择资源
        var selectPanel = UICreator.Instance.CreateView("Popup/SelectPopup", ViewLayer.PopupLayer, true) as SelectPopup;

        //对资源根据特征值进行分类
        List<string> Type = new List<string>();
        // Unlike AddBackground, no format list is given, only the image type.
        Type.Add("image");

        // Cancelling returns early, so the current background stays in place.
        selectPanel.SetUp(Type,
            null,
            new List<GameObject>(),
            (data) =>
            {
                //取消导入按钮
                if (data == null) { return; }

                //移除原来的背景物体及数据
                RemoveBackground();

                // RemoveBackground has already run, so the old object is cleaned before the new id
                // and rect transform are stored.
                ResourceData resourceData = data as ResourceData;

                //添加到识别场景的集章卡数据实体中
                pointCard.backgroundID = resourceData.res_id;

                var rectTransform = new ObjectData.RectTransformAttr
                {
                    position = "0,0,0",
                    rotation = "0,0,0,1",
                    scale = "1,1,1",
                    //在创建图片类型的时候如果不写图片原大小将为0
                    size_delta = "-1,-1",
                    simulated_rotation = "0,0,0"
                };

                pointCard.rectTransform.Clear();
                pointCard.rectTransform.Add(rectTransform);

                // Rebuilds the background with the same steps AddBackground uses, placed first
                // among the card's children.
                CreateBgObj(pointCard.backgroundID, pointCard.rectTransform, (obj) =>
                {
                    pointCard.cardObj = obj;

                    //将该识别图设置为集章卡的子物体
                    obj.transform.SetParent(pointCard.gameObject.transform, false);

                    //将背景设置在父物体最底层
                    obj.transform.SetAsFirstSibling();

                    //将集章卡背景属性设置为更换的图片名
                    BackgroundText.text = obj.name;

                });
            },
            (obj) =>
            {

            }
        );
    }
}
