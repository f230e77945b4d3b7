/*
 * Edits the scratch card module on the first object in the engine selection, working only on its
 * first card, cards[0]. Start runs GetTargetObj, which builds the UI from the card and then
 * attaches listeners, so values set during InitUI reach none of them. The editor owns one
 * PrizeEditor row per award, each cloned from template under prizeRoot, and keeps
 * probabilityRemaining so the rows can cap their probabilities. Background, scratcher and prize
 * images are picked through SelectPopup; picked resources are matched by res_id in the user
 * resource store and turned into scene objects or textures.
 */
using System.Collections.Generic;
using Engine;
using UnityEngine;
using UnityEngine.UI;


public class ScratchCardEditor : CanFoldEditor
{
    /// <summary>
    /// Taken from EngineSelection.Objects[0] in GetTargetObj; every edit below writes into this
    /// component.
    /// </summary>
    public Garmetor.Module.ScratchCard scratchCard;
    public Transform prizeRoot;
    /// <summary>
    /// Prototype row; each award gets an activated clone of it.
    /// </summary>
    public PrizeEditor template;

    /// <summary>
    /// Checked by SwitchAward to decide whether the award is shown in the scratcher.
    /// </summary>
    public ToggleGroup toggleGroup;

    public Button addBtn;

    #region Background
    public Dropdown backgroundTypeDropdown;
    public Button selectImageBtn;
    public Button scratcherImageBtn;
    public GameObject selectBackgroundImgRoot;
    public Text backgroundText;
    public Text scratcherText;
    #endregion

    #region Password
    public InputFieldPlus rewardPasswordInputField;
    #endregion

    public Text prizeCountText;
    public Text remainProbabilityText;
    /// <summary>
    /// Percentage still unassigned: 100 minus every award's probability. InitUI, UpdateProbability
    /// and RemovePrize keep it current, and PrizeEditor caps its input against it.
    /// </summary>
    public float probabilityRemaining = 100;

    /// <summary>
    /// Values double as backgroundTypeDropdown indices, Image 0 and None 1, so the option order
    /// must match.
    /// </summary>
    enum BackgroundTpye
    {
        Image,
        None,
    }

    protected override void Start()
    {
        base.Start();
        GetTargetObj();
    }

    void GetTargetObj()
    {
        scratchCard = Engine.EngineSelection.Objects[0].GetComponent<Garmetor.Module.ScratchCard>();
        InitUI();
        AddListener();
    }

    void InitUI()
    {
        probabilityRemaining = 100;
        // Each award lowers the remaining share and gets its own row; rows receive this editor so
        // they can call back into it.
        foreach (var award in scratchCard.cards[0].awards)
        {
            probabilityRemaining -= award.probability;
            var obj = Instantiate(template, prizeRoot);
            obj.gameObject.SetActive(true);
            obj.Setup(this, award);
        }

        remainProbabilityText.text = probabilityRemaining.ToString();
        prizeCountText.text = scratchCard.cards[0].awards.Count.ToString();
        rewardPasswordInputField.text = scratchCard.rewardPassword.ToString();

        // A non-empty backgroundID means a background was chosen; its name label is filled and the
        // picker row shown.
        if(!string.IsNullOrEmpty(scratchCard.backgroundID))
        {
            SetupBackground();
            backgroundTypeDropdown.value = (int)BackgroundTpye.Image;
            selectBackgroundImgRoot.SetActive(true);
        }
        else
        {
            backgroundTypeDropdown.value = (int)BackgroundTpye.None;
            selectBackgroundImgRoot.SetActive(false);
        }

        SetupScratcher();
    }

    /// <summary>
    /// Finds the resource whose res_id equals backgroundID and shows its name; with no match the
    /// label is left as it was.
    /// </summary>
    void SetupBackground()
    {
        Garmetor.Data.ResourceData resource = null;
        foreach (var item in DataStorage.Instance.UserResourceData.GetAllData())
        {
            var rdata = item as Garmetor.Data.ResourceData;
            if(rdata.res_id == scratchCard.backgroundID)
            {
                resource = rdata;
                break;
            }
        }

        if(resource != null)
        {
            backgroundText.text = resource.res_name;
        }
    }

    void SetupScratcher()
    {
        Garmetor.Data.ResourceData resource = null;
        foreach (var item in DataStorage.Instance.UserResourceData.GetAllData())
        {
            var rdata = item as Garmetor.Data.ResourceData;
            if(rdata.res_id == scratchCard.cards[0].scratchID)
            {
                resource = rdata;
                break;
            }
        }

        if(resource != null)
        {
            scratcherText.text = resource.res_name;
        }
    }

    void AddListener()
    {
        backgroundTypeDropdown.onValueChanged.AddListener(value =>
        {
            // Choosing Image opens the picker at once; choosing None deletes the current
            // background object.
            if(value == (int)BackgroundTpye.Image)
            {
                selectBackgroundImgRoot.SetActive(true);
                AddBackground();
            }
            else
            {
                RemoveBackground();
                selectBackgroundImgRoot.SetActive(false);
            }
        });
        
        selectImageBtn.onClick.AddListener(()=>
        {
            ChangeBackground();
        });

        scratcherImageBtn.onClick.AddListener(()=>
        {
            ChangeScratcher();
        });

        addBtn.onClick.AddListener(()=>
        {
            AddPrize();
        });

        // The password is stored on every keystroke and again when editing ends.
        rewardPasswordInputField.onEndEdit.AddListener(value =>
        {
            scratchCard.rewardPassword = value;
        });
        rewardPasswordInputField.onValueChanged.AddListener(value =>
        {
            scratchCard.rewardPassword = value;
        });
    }

    void AddBackground()
    {
        (UICreator.Instance.CreateView("Popup/SelectPopup", ViewLayer.PopupLayer, true) as SelectPopup).SetUp(
            new List<string> { "image" }, 
            null, 
            new List<GameObject>(), 
            data =>
            {
                // Cancelling resets the dropdown to None. Setting Dropdown.value raises
                // onValueChanged, so the listener above also runs RemoveBackground and hides the
                // picker row.
                if (data == null)
                {
                    backgroundTypeDropdown.value = (int)BackgroundTpye.None;
                    scratchCard.backgroundID = "";
                    backgroundText.text = "";
                    return;
                }
                var resource = data as Garmetor.Data.ResourceData;
                scratchCard.backgroundID = resource.res_id;

                // Placement is reset to a single default entry with origin position, identity
                // rotation quaternion and unit scale; CreateBgObj reads only this first entry.
                scratchCard.bRectTransform.Clear();
                var rectTransform = new Garmetor.Data.ObjectData.RectTransformAttr
                {
                    position = "0,0,0",
                    rotation = "0,0,0,1",
                    scale = "1,1,1",
                    size_delta = "-1,-1",
                    simulated_rotation = "0,0,0",
                };
                scratchCard.bRectTransform.Add(rectTransform);

                CreateBgObj(scratchCard.backgroundID, scratchCard.bRectTransform, obj =>
                {
                    scratchCard.cardObj = obj;
                    obj.transform.SetParent(scratchCard.gameObject.transform, false);
                    // As first sibling the background comes before the card's other children in UI
                    // draw order, so it is drawn behind them.
                    obj.transform.SetAsFirstSibling();
                    backgroundText.text = obj.name;
                });
            },
            obj =>
            {
                
            });
    }

    async void CreateBgObj(string id, List<Garmetor.Data.ObjectData.RectTransformAttr> rectTransforms, System.Action<GameObject> OnCompleted)
    {
        Garmetor.Data.ResourceData resourceData = null;
        // The loop has no break, so if several resources share the id the last one is used.
        foreach (var data in DataStorage.Instance.UserResourceData.GetAllData())
        {
            var resource = data as Garmetor.Data.ResourceData;
            if (resource.res_id == id)
            {
                resourceData = resource;
            }
        }
        // Object data is built from the first placement entry only.
        var objectData = DataHelper.Instance.GetEmptyObjectData2D(resourceData,
            rectTransforms[0].position.AsVec3(),
            rectTransforms[0].rotation.AsQuat(),
            rectTransforms[0].scale.AsVec3(),
            rectTransforms[0].size_delta.AsVec2(),
            rectTransforms[0].simulated_rotation.AsVec3());

        var obj = new GameObject();
        await ObjFactory.Instance.Create(objectData, obj);
        // SetNativeSize sizes the RawImage to its texture, if the created object has one.
        obj.GetComponent<RawImage>()?.SetNativeSize();
        if (obj != null)
        {
            Engine.EngineObject.AddEngineTag(obj, objectData, Engine.ObjectType.Type2D);
        }
        // The callback runs only after ObjFactory.Create has been awaited; the background callers
        // parent and label the object there.
        OnCompleted.Invoke(obj);
    }

    void RemoveBackground()
    {
        // The background object is cleaned through its EngineTag before the id and label are
        // cleared.
        if(scratchCard.cardObj != null)
        {
            Engine.EngineObject.CleanObject(scratchCard.cardObj.GetComponent<EngineTag>(), false);
        }
        scratchCard.backgroundID = "";
        backgroundText.text = "";
    }

    void ChangeBackground()
    {
        (UICreator.Instance.CreateView("Popup/SelectPopup", ViewLayer.PopupLayer, true) as SelectPopup).SetUp(
            new List<string> { "image" }, 
            null, 
            new List<GameObject>(), 
            data =>
            {
                if (data == null) return;
                // The old background is removed before the new one is built, so the replaced
                // object does not stay on the card.
                RemoveBackground();
                var resource = data as Garmetor.Data.ResourceData;
                scratchCard.backgroundID = resource.res_id;

                scratchCard.bRectTransform.Clear();
                var rectTransform = new Garmetor.Data.ObjectData.RectTransformAttr
                {
                    position = "0,0,0",
                    rotation = "0,0,0,1",
                    scale = "1,1,1",
                    size_delta = "-1,-1",
                    simulated_rotation = "0,0,0",
                };
                scratchCard.bRectTransform.Add(rectTransform);

                CreateBgObj(scratchCard.backgroundID, scratchCard.bRectTransform, obj =>
                {
                    scratchCard.cardObj = obj;
                    obj.transform.SetParent(scratchCard.gameObject.transform, false);
                    obj.transform.SetAsFirstSibling();
                    backgroundText.text = obj.name;
                });
            },
            obj =>
            {
                
            });
    }

    void RemoveScratcher()
    {
        Destroy(scratchCard.cards[0].scratchObj);
        scratchCard.cards[0].scratchID = "";
        scratcherText.text = "";
    }

    void ChangeScratcher()
    {
        (UICreator.Instance.CreateView("Popup/SelectPopup", ViewLayer.PopupLayer, true) as SelectPopup).SetUp(
            new List<string> { "image" }, 
            null, 
            new List<GameObject>(), 
            async data =>
            {
                if (data == null) return;
                var resource = data as Garmetor.Data.ResourceData;
                // The id is stored before the download, so it changes even if the image later
                // fails to decode.
                scratchCard.cards[0].scratchID = resource.res_id;

                var path = Downloader.GetCacheFilesLocation() + Downloader.UrlToCacheFileName(resource.res_url);
                await Downloader.Instance.DownloadFileAsync(resource.res_url, path, false);
                var imgBytes = await FileTools.ReadFile(path);

                var tex = new Texture2D(2, 2);
                // Only a decoded image replaces the scratch object's texture and is handed to the
                // scratcher.
                if(tex.LoadImage(imgBytes))
                {
                    scratchCard.cards[0].scratchObj.GetComponent<RawImage>().texture = tex;
                    scratchCard.scratcher.SwitchScratcherBg(scratchCard.cards[0].scratchObj);
                }
            },
            obj =>
            {

            });
    }

    /// <summary>
    /// Same construction as CreateBgObj but without native sizing; the new object is parented under
    /// root before OnCompleted runs.
    /// </summary>
    public async void CreateScratcherObj(GameObject root, string id, List<Garmetor.Data.ObjectData.RectTransformAttr> rectTransforms, System.Action<GameObject> OnCompleted)
    {
        Garmetor.Data.ResourceData resourceData = null;
        foreach (var data in DataStorage.Instance.UserResourceData.GetAllData())
        {
            var resource = data as Garmetor.Data.ResourceData;
            if (resource.res_id == id)
            {
                resourceData = resource;
            }
        }
        var objectData = DataHelper.Instance.GetEmptyObjectData2D(resourceData,
            rectTransforms[0].position.AsVec3(),
            rectTransforms[0].rotation.AsQuat(),
            rectTransforms[0].scale.AsVec3(),
            rectTransforms[0].size_delta.AsVec2(),
            rectTransforms[0].simulated_rotation.AsVec3());

        var obj = new GameObject();
        await ObjFactory.Instance.Create(objectData, obj);
        if (obj != null)
        {
            Engine.EngineObject.AddEngineTag(obj, objectData, Engine.ObjectType.Type2D);
            obj.transform.SetParent(root.transform, false);
        }
        OnCompleted.Invoke(obj);
    }

    public void SwitchAward(Garmetor.Module.ScratchAward scratchAward)
    {
        if(scratchCard.scratcher != null)
        {
            // The award is shown only while some toggle in toggleGroup is on; then the scratcher
            // switches to scratchAward, passing the card's ext.
            scratchCard.scratcher.ShowAward(toggleGroup.AnyTogglesOn());
            scratchCard.scratcher.SwitchAward(scratchCard.ext, scratchAward);
        }
    }

    void AddPrize()
    {
        (UICreator.Instance.CreateView("Popup/SelectPopup", ViewLayer.PopupLayer, true) as SelectPopup).SetUp(
            new List<string> { "image" }, 
            new List<string>{"png", "jpg", "bmp", "jiff"}, 
            new List<GameObject>(),
            data =>
            {
                if (data == null) return;
                var resource = data as Garmetor.Data.ResourceData;
                // The new award carries only the picked resource id; its other fields keep their
                // defaults until its row edits them.
                var award = new Garmetor.Module.ScratchAward
                {
                    awardID = resource.res_id,
                };

                scratchCard.cards[0].awards.Add(award);
                var obj = Instantiate(template, prizeRoot);
                obj.gameObject.SetActive(true);
                obj.Setup(this, award);
                // probabilityRemaining is left unchanged here; later edits in the new row update
                // it through UpdateProbability.
                prizeCountText.text = scratchCard.cards[0].awards.Count.ToString();
            },
            obj =>
            {
                
            });
    }

    /// <summary>
    /// Recomputes the remainder over all awards of the first card; PrizeEditor calls this after
    /// changing a probability.
    /// </summary>
    public void UpdateProbability()
    {
        probabilityRemaining = 100;
        foreach (var award in scratchCard.cards[0].awards)
        {
            probabilityRemaining -= award.probability;
        }
        remainProbabilityText.text = probabilityRemaining.ToString();
    }

    public bool RemovePrize(Garmetor.Module.ScratchAward award)
    {
        // A card must keep at least one award: removing the last one is refused with an alert and
        // returns false so the row stays.
        if(scratchCard.cards[0].awards.Count == 1)
        {
            PopupView.ShowSimpleAlarmPopup("EditPage/Module/ReachPointCardLimit");
            return false;
        }
        scratchCard.cards[0].awards.Remove(award);
        prizeCountText.text = scratchCard.cards[0].awards.Count.ToString();
        // Hands the removed share back: 40 remaining plus a removed 25 gives 65.
        probabilityRemaining += award.probability;
        remainProbabilityText.text = probabilityRemaining.ToString();
        return true;
    }
}
