/*
 * Edits the answer options of the quiz question held by a QuizItem, keeping three collections in
 * step by position: the question's optionDatas, the quiz's options scene objects and the
 * optionItemList of editor rows. Setup and UpdateUI rebuild rows from existing data. AddOption and
 * AddDefaultOptionObject append data and create each scene object asynchronously through
 * GenerateOptionObject. Only after that do they add the row, in a callback that takes the last
 * entry of quizItem.options. SaveObjects copies live component state back into each object's data
 * and rebuilds optionDatas in scene-object order. Answers are stored as 0-based option indices for
 * the two multi-choice types and as 1-based indices for every other type.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Garmetor.Data;

/// <summary>
/// Setup must run before any other member, since every method reads quizItem and current, which
/// Setup assigns.
/// </summary>
public class QuestionOptionEditor : MonoBehaviour
{
    /// <summary>
    /// Quiz whose options list holds the scene object of each option; taken from the editor in
    /// Setup and never replaced afterwards.
    /// </summary>
    private QuizItem quizItem;
    /// <summary>
    /// Question being edited; UpdateUI swaps it, and its optionDatas and answerList are changed in
    /// place by this class.
    /// </summary>
    private QuestionItem current;
    private QuestionEditor editor;
    public Button addOptionButton;
    /// <summary>
    /// Row prefab instantiated once per option; it must carry a QuestionOptionItem component.
    /// </summary>
    public GameObject optionItem;
    public GameObject root;
    public GameObject optionAddBtnRoot;
    /// <summary>
    /// Shared group for the answer toggles of single-answer rows, so turning one row's toggle on
    /// turns the others off.
    /// </summary>
    public ToggleGroup answerGroup;
    /// <summary>
    /// Rows in the same order as quizItem.options; GenerateOptionItem and OptionDelect depend on
    /// row position matching option position.
    /// </summary>
    List<QuestionOptionItem> optionItemList = new List<QuestionOptionItem>();
    public void Setup(QuestionEditor _editor)
    {
        editor = _editor;
        quizItem = editor.quizItem;
        current = quizItem.currentQuestion;
        // Removing before adding leaves exactly one subscription, even when Setup is called again
        // for the same editor.
        editor.emptySelection -= EmptySelection;
        editor.emptySelection += EmptySelection;
        // Rows left from a previous question are cleared before rebuilding, otherwise rows would
        // be duplicated.
        RemoveAll();
        // Same remove-then-add pattern keeps a single click listener on the add button.
        addOptionButton.onClick.RemoveListener(AddOptionButtonAction);
        addOptionButton.onClick.AddListener(AddOptionButtonAction);

        // The add button is hidden for None and Cloze, whose options come only from
        // AddDefaultOptionObject, and shown for the choice types.
        if (current.optionType == OptionType.None)
        {
            optionAddBtnRoot.SetActive(false);
        }
        else if (current.optionType == OptionType.Cloze)
        {
            optionAddBtnRoot.SetActive(false);
        }
        else
        {
            optionAddBtnRoot.SetActive(true);
        }
        // Precondition: quizItem.options already holds one scene object per data entry, in the
        // same order, because GenerateOptionItem indexes it by the data position.
        GenerateOptionItem(current.optionDatas);
    }

    /// <summary>
    /// Adds one user option: AddOption creates the data and scene object, and this callback then
    /// builds its row and gives it focus.
    /// </summary>
    void AddOptionButtonAction()
    {
        AddOption((ObjectData objData, bool allowDelect) =>
        {
            var optionItem = this.optionItem;
            GameObject instance = Instantiate(optionItem, new Vector3(0, 0, 0), Quaternion.identity, this.root.transform);
            QuestionOptionItem optionItemComponent = instance.GetComponent<QuestionOptionItem>();
            // Only the two single-choice types join the radio group here; multi-choice rows stay
            // independent.
            if ((this.current.optionType == OptionType.Option_Image || this.current.optionType == OptionType.Option_Text))
            {
                optionItemComponent.markAsAnswerToggle_Radio.group = this.answerGroup;
            }
            // Focus is cleared on this editor's rows and on the editor itself, so the new row ends
            // up as the only focused one.
            EmptySelection();
            this.editor.EmptySelection();
            optionItemList.Add(optionItemComponent);

            // Worked case: for the first single-choice option, AddOption saw options.Count 0 and
            // stored answer 1. Once GenerateOptionObject has appended the object, Count is 1, so
            // the new row is shown marked as the answer.
            bool needCreateIndicator = false;
            if (this.quizItem.options.Count == 1)
            {
                if (this.current.optionType == OptionType.Option_Text || this.current.optionType == OptionType.Option_Image)
                {
                    needCreateIndicator = true;
                }
            }

            // The last element of quizItem.options is the object just created, because this
            // callback runs only after GenerateOptionObject has appended it.
            optionItemComponent.Setup(this, current, objData, quizItem.options[quizItem.options.Count - 1], objData.resourceData.res_name, needCreateIndicator, allowDelect);

            // 配置 Engine Selection Script 後，會自動選取物件
            optionItemComponent.focusToggle.isOn = true;
        });
    }

    /// <summary>
    /// Switches to another question and rebuilds all rows from its data; the same data-to-object
    /// alignment as in Setup is required.
    /// </summary>
    public void UpdateUI(QuestionItem _current)
    {
        current = _current;
        RemoveAll();
        GenerateOptionItem(current.optionDatas);
        if (current.optionType == OptionType.None)
        {
            optionAddBtnRoot.SetActive(false);
        }
        else if (current.optionType == OptionType.Cloze)
        {
            optionAddBtnRoot.SetActive(false);
        }
        else
        {
            optionAddBtnRoot.SetActive(true);
        }
    }
    public void SaveJSON()
    {
        SaveObjects();
    }
    /// <summary>
    /// Copies live state into each option object's data, then rebuilds optionDatas from those
    /// objects.
    /// </summary>
    void SaveObjects()
    {
        // Cleared first, so the list ends up in exactly the order of quizItem.options; with no
        // options it is left empty.
        current.optionDatas.Clear();

        if (quizItem.options.Count > 0)
        {
            foreach (GameObject option in quizItem.options)
            {
                var objectData = option.GetComponent<Engine.EngineTag>();
                // Only 3D objects with a TransformRecorder get their transform refreshed; others
                // keep the transform already stored in their data.
                if (objectData.ObjectData.generalAttr.obj_type == "3d" && option.GetComponent<TransformRecorder>() != null)
                {
                    objectData.ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr3D(option.transform.localPosition, option.transform.localRotation, option.transform.localScale, option.GetComponent<TransformRecorder>().GetReplaceRotation());
                }
                if (objectData.ObjectData.resourceData.main_type == "model")
                {
                    objectData.ObjectData.materialAttr.materials = MaterialManager.Instance.SerializeMaterial(option.gameObject);
                    // SaveJSON is called on the AnimationManager before materialsJSON is read, so
                    // the animation data taken is freshly serialized.
                    if (objectData.GetComponent<AnimationManager>() != null)
                    {
                        objectData.GetComponent<AnimationManager>().SaveJSON();
                        objectData.ObjectData.animationAttr = option.GetComponent<AnimationManager>().materialsJSON;
                    }
                }
                if (objectData.ObjectData.resourceData.main_type == "light" && option.GetComponent<LightObj>() != null)
                {
                    objectData.ObjectData.typeAttr = option.GetComponent<LightObj>().Back();
                }
                if (objectData.ObjectData.resourceData.main_type == "text")
                {
                    TextObj textObj = null;
                    if (objectData.ObjectData.generalAttr.obj_type == "3d")
                    {
                        // For 3D text, the TextObj is looked up from the first renderer upward,
                        // including inactive objects; this needs at least one renderer.
                        textObj = option.GetComponent<Engine.EngineTag>().renderers[0].GetComponentInParent<TextObj>(true);
                    }
                    else
                    {
                        textObj = option.GetComponent<TextObj>();
                    }
                    // When no TextObj is found, typeAttr keeps its previous value.
                    if (textObj != null)
                    {
                        objectData.ObjectData.typeAttr = textObj.ToJSON();
                    }
                }
                if (objectData.ObjectData.resourceData.main_type == "audio")
                {
                    // Audio data changes only when a MusicPlayer is present.
                    if (objectData.TryGetComponent<MusicPlayer>(out MusicPlayer musicPlayer)) objectData.ObjectData.typeAttr = musicPlayer.ToJSON();
                }
                if (objectData.ObjectData.resourceData.main_type == "webview")
                {
                    WebViewObj webViewObj = null;
                    if (objectData.ObjectData.generalAttr.obj_type == "3d")
                    {
                        webViewObj = option.GetComponent<Engine.EngineTag>().renderers[0].GetComponentInParent<WebViewObj>();
                    }
                    else
                    {
                        webViewObj = option.GetComponent<WebViewObj>();
                    }
                    // As with text, a missing WebViewObj leaves typeAttr unchanged.
                    if (webViewObj != null)
                    {
                        objectData.ObjectData.typeAttr = webViewObj.ToJSON();
                    }
                }
                if (option.GetComponent<Engine.EngineTag>().ObjectData.resourceData.main_type == "video")
                {
                    // YouTube videos store only whether the controller is shown; other videos take
                    // the whole attribute object from the player's Review result.
                    if (option.GetComponent<Engine.EngineTag>().ObjectData.resourceData.sub_type == "youtube")
                    {
                        WebViewObj webViewObj = option.GetComponentInChildren<WebViewObj>();
                        objectData.ObjectData.typeAttr = new JObject()
                        {
                            { "show_controller", webViewObj.GetControllerActive() }
                        };
                    }
                    else
                    {
                        var player = option.GetComponentInChildren<MoviePlayerItem>();
                        objectData.ObjectData.typeAttr = player.Review();
                    }
                }

                // Only 3D images other than gifs get the transparent flag, which is true when the
                // sprite material's _ZSwitch value is 0.
                if (option.GetComponent<Engine.EngineTag>().ObjectData.resourceData.main_type == "image" && option.GetComponent<Engine.EngineTag>().ObjectData.resourceData.sub_type != "gif" && option.GetComponent<Engine.EngineTag>().ObjectData.generalAttr.obj_type == "3d")
                {
                    option.GetComponent<Engine.EngineTag>().ObjectData.typeAttr["transparent"] = option.GetComponent<SpriteRenderer>().material.GetInt("_ZSwitch") == 0;
                }
                // The tag's ObjectData instance itself is added, so later edits to the tag's data
                // show in optionDatas.
                current.optionDatas.Add(option.GetComponent<Engine.EngineTag>().ObjectData);
            }
        }
    }

    /// <summary>
    /// Destroys every editor row. Scene objects, quizItem.options and optionDatas are left
    /// untouched.
    /// </summary>
    void RemoveAll()
    {
        // Iterating backward means RemoveAt never shifts an entry that has not been visited yet.
        for (int i = optionItemList.Count - 1; i >= 0; i--)
        {
            // 配置 Engine Selection Script 後，直接修改 Engine Selection.Objects 中的物件
            var selectedObjects = Engine.EngineSelection.Objects;
            // A target that is currently selected is removed from the selection, and the list is
            // assigned back to EngineSelection.Objects.
            if (selectedObjects.Contains(optionItemList[i].target))
            {
                selectedObjects.Remove(optionItemList[i].target);
                Engine.EngineSelection.Objects = selectedObjects;
            }

            GameObject gameObject = optionItemList[i].gameObject;
            // The toggle is taken out of the shared answer group before its row is destroyed.
            optionItemList[i].markAsAnswerToggle_Radio.group = null;
            optionItemList.RemoveAt(i);
            Destroy(gameObject);
        }
    }
    /// <summary>
    /// Deletes one option completely: its answer entry, its row from the list, the selection, the
    /// engine object, its scene object and its data.
    /// </summary>
    public void OptionDelect(QuestionOptionItem item)
    {
        // 配置 Engine Selection Script 後，直接操作 Engine Selection.Objects 中的物件
        var selectedObjects = Engine.EngineSelection.Objects;
        item.markAsAnswerToggle_Radio.group = null;
        // The row's position stands in for the option's position, which holds only while
        // optionItemList and quizItem.options stay in the same order.
        int index = optionItemList.FindIndex(0, optionItemList.Count, value => value == item);
        // Converts to the stored answer form: row 2 gives 2 for multi-choice and 3 for any other
        // type.
        int answerIndex = (current.optionType == OptionType.MutiOption_Image || current.optionType == OptionType.MutiOption_Text) ? index : index + 1;
        // Later answer indices are shifted down by one whether or not the deleted option was an answer.
        // For example, in a multi-choice question with answers {1, 3}, deleting index 1 leaves {2}.
        if (current.answerList.Contains(answerIndex))
        {
            current.answerList.Remove(answerIndex);
        }
        for (int i = 0; i < current.answerList.Count; i++)
        {
            if (current.answerList[i] > answerIndex)
            {
                current.answerList[i] -= 1;
            }
        }
        // The row is dropped from the list here, but the row's own GameObject is not destroyed by
        // this method.
        optionItemList.Remove(item);

        // 配置 Engine Selection Script 後，直接操作 Engine Selection.Objects 中的物件
        if (selectedObjects.Contains(item.target))
        {
            selectedObjects.Remove(item.target);
            Engine.EngineSelection.Objects = selectedObjects;
        }

        // The engine object is cleaned before it is removed from the quiz and destroyed.
        Engine.EngineObject.CleanObject(item.target.GetComponent<Engine.EngineTag>(), true);
        quizItem.options.Remove(item.target);
        // The data entry is removed by reference, so item.objectJSON must be the same instance
        // held in optionDatas.
        current.optionDatas.Remove(item.objectJSON);
        Destroy(item.target);
    }
    /// <summary>
    /// Marks or unmarks obj as an answer, using its position in quizItem.options and the 0-based or
    /// 1-based form for the question's type.
    /// </summary>
    public void SetOptionAnswer(GameObject obj, bool answer)
    {
        if (answer)
        {
            if (current.optionType == OptionType.MutiOption_Image || current.optionType == OptionType.MutiOption_Text)
            {
                // Guards against duplicate entries when the toggle reports the same state twice.
                if (!current.answerList.Contains(quizItem.options.IndexOf(obj)))
                {
                    current.answerList.Add(quizItem.options.IndexOf(obj));
                }
            }
            else
            {
                // Example: for a single-choice question, the third option is stored as 3. Other
                // entries are not removed here.
                if (!current.answerList.Contains(quizItem.options.IndexOf(obj) + 1))
                {
                    current.answerList.Add(quizItem.options.IndexOf(obj) + 1);//預設使用點擊方式做為回答
                }
            }

        }
        else
        {
            // Unmarking removes only a matching entry; an option that was not an answer leaves the
            // list unchanged.
            if (current.optionType == OptionType.MutiOption_Image || current.optionType == OptionType.MutiOption_Text)
            {
                if (current.answerList.Contains(quizItem.options.IndexOf(obj)))
                {
                    current.answerList.Remove(quizItem.options.IndexOf(obj));
                }
            }
            else
            {
                if (current.answerList.Contains(quizItem.options.IndexOf(obj) + 1))
                {
                    current.answerList.Remove(quizItem.options.IndexOf(obj) + 1);//預設使用點擊方式做為回答
                }
            }
        }
    }
    /// <summary>
    /// Builds one row per data entry, pairing entry i with quizItem.options[i] and reading its
    /// answer state from answerList.
    /// </summary>
    public void GenerateOptionItem(List<ObjectData> optionDatas)
    {
        for (int i = 0; i < optionDatas.Count; i++)
        {
            var optionItem = this.optionItem;
            GameObject instance = Instantiate(optionItem, new Vector3(0, 0, 0), Quaternion.identity, this.root.transform);
            QuestionOptionItem optionItemComponent = instance.GetComponent<QuestionOptionItem>();
            optionItemList.Add(optionItemComponent);
            string subType = optionDatas[i].resourceData.sub_type;
            // Button and input field entries get false as the delete-permission argument; these
            // are what AddDefaultOptionObject creates.
            bool needDelect = subType != "button" && subType != "inputfield";

            bool answer = false;

            // Example: with answerList {2}, a multi-choice question marks row 2, while any other
            // type marks row 1 (2 is i + 1).
            if (current.optionType == OptionType.MutiOption_Image || current.optionType == OptionType.MutiOption_Text)
            {
                answer = current.answerList.Contains(i);
            }
            else
            {
                // Every non-multi type joins the radio group here, None and Cloze included.
                optionItemComponent.markAsAnswerToggle_Radio.group = answerGroup;
                answer = current.answerList.Contains(i + 1);
            }

            // Rebuilt rows are labelled with the scene object's name, whereas newly added rows use
            // the resource's res_name.
            optionItemComponent.Setup(this, current, optionDatas[i], quizItem.options[i], quizItem.options[i].name, answer, needDelect);
        }
    }
    /// <summary>
    /// Creates the data for one user-added option according to the option type, then hands it to
    /// GenerateOptionObject with delete allowed.
    /// </summary>
    void AddOption(Action<ObjectData, bool> callback)
    {
        if (current.optionType == OptionType.Option_Image || current.optionType == OptionType.MutiOption_Image)
        {
            // Image options start with a resource picker; a null pick adds nothing.
            SelectResource(MainType.image, (unitData) =>
            {
                if (unitData != null)
                {
                    ObjectData emptyobjectData = null;
                    // The data shape follows the current view mode: 3D data, or 2D data with a
                    // size argument of (-1, -1).
                    if (Engine.EngineStatus.CurrentViewMode == Engine.Mode.Mode3D)
                    {
                        emptyobjectData = DataHelper.Instance.GetEmptyObjectData3D(unitData as ResourceData, Vector3.zero, Quaternion.Euler(Vector3.zero), Vector3.one, Vector3.zero);
                    }
                    else
                    {
                        emptyobjectData = DataHelper.Instance.GetEmptyObjectData2D(unitData as ResourceData, Vector2.zero, Quaternion.Euler(Vector3.zero), Vector3.one, Vector2.one * -1, Vector3.zero);
                    }
                    // Each option is parented to the quiz object through its obj_id.
                    emptyobjectData.generalAttr.obj_parent_id = quizItem.gameObject.GetComponent<ObjTag>().objectData.generalAttr.obj_id;
                    // main_type is rewritten to button through a JSON round trip that yields a new
                    // ResourceData; sub_type is kept, so GenerateOptionObject still gives the
                    // option an answer toggle.
                    JObject rd_json = emptyobjectData.resourceData.ToJson();
                    rd_json["main_type"] = "button";
                    emptyobjectData.resourceData = rd_json.ToObject<ResourceData>();
                    current.optionDatas.Add(emptyobjectData);
                    // Worked case: the first single-image option gets answer 1. options.Count is
                    // still 0 because the new object is appended later, in GenerateOptionObject.
                    if (current.optionType == OptionType.Option_Image && quizItem.options.Count == 0)
                    {
                        current.answerList.Add(1);
                    }
                    GenerateOptionObject(emptyobjectData, current.optionType == OptionType.MutiOption_Image, () => callback(emptyobjectData, true));
                }
            });
        }
        else if (current.optionType == OptionType.Option_Text || current.optionType == OptionType.MutiOption_Text)
        {
            // Text options are based on the user's resource with id Text, again rewritten to
            // main_type button.
            JObject rd_json = DataStorage.Instance.UserResourceData.GetDataById("Text").ToJson();
            rd_json["main_type"] = "button";
            JObject typeAttr = new JObject()
            {
                {"content", "option"}
            };
            ObjectData emptyobjectData = DataHelper.Instance.GetEmptyObjectData3D(rd_json.ToObject<ResourceData>(), Vector3.zero, Quaternion.Euler(Vector3.zero), Vector3.one, Vector3.zero);
            emptyobjectData.typeAttr = typeAttr;
            emptyobjectData.generalAttr.obj_parent_id = quizItem.gameObject.GetComponent<ObjTag>().objectData.generalAttr.obj_id;
            // The data passed on is built for the current view mode, then given the quiz parent id
            // and the option text attribute.
            if (Engine.EngineStatus.CurrentViewMode == Engine.Mode.Mode3D)
            {
                emptyobjectData = DataHelper.Instance.GetEmptyObjectData3D(rd_json.ToObject<ResourceData>(), Vector3.zero, Quaternion.Euler(Vector3.zero), Vector3.one, Vector3.zero);
            }
            else
            {
                emptyobjectData = DataHelper.Instance.GetEmptyObjectData2D(rd_json.ToObject<ResourceData>(), Vector2.zero, Quaternion.Euler(Vector3.zero), Vector3.one, Vector2.one * -1, Vector3.zero);
            }
            emptyobjectData.generalAttr.obj_parent_id = quizItem.gameObject.GetComponent<ObjTag>().objectData.generalAttr.obj_id;
            emptyobjectData.typeAttr = typeAttr;
            current.optionDatas.Add(emptyobjectData);
            // Same preset as for images: the first single-text option becomes answer 1.
            if (current.optionType == OptionType.Option_Text && quizItem.options.Count == 0)
            {
                current.answerList.Add(1);
            }
            GenerateOptionObject(emptyobjectData, current.optionType == OptionType.MutiOption_Text, () => callback(emptyobjectData, true));
        }
    }
    /// <summary>
    /// async void, so callers cannot await it; the callback is the only signal that the object
    /// exists and has been appended to quizItem.options.
    /// </summary>
    async void GenerateOptionObject(ObjectData optionData, bool isMutiOption, System.Action callback)
    {
        List<ResourceData> resourceUnitDatas = new List<ResourceData>();

        // Replaces the data's resourceData with the stored user resource that has the same res_id;
        // if several match, the last one wins, and if none match, the data is kept as built.
        DataStorage.Instance.UserResourceData.GetAllData().ForEach(item =>
        {
            resourceUnitDatas.Add(item as ResourceData);
        });

        foreach (ResourceData rd in resourceUnitDatas)
        {
            if (rd.res_id == optionData.resourceData.res_id)
            {
                optionData.resourceData = rd;
            }
        }

        GameObject obj = new GameObject();
        // The factory fills the empty GameObject from optionData before anything else touches it.
        await ObjFactory.Instance.Create(optionData, obj);
        if (quizItem.options == null)
        {
            quizItem.options = new List<GameObject>();
        }
        // Objects are appended when creation finishes, so options follow completion order; Cloze
        // keeps its order by starting the button only after the input field is done.
        quizItem.options.Add(obj);
        var type = optionData.generalAttr.obj_type;
        var subType = optionData.resourceData.sub_type;
        // 2D images other than gifs shown through a RawImage are resized to the texture's native
        // size.
        if (type == "2d" && obj.GetComponent<RawImage>() && optionData.resourceData.sub_type != "gif")
        {
            obj.GetComponent<RawImage>().SetNativeSize();
        }
        // Non-button objects get an answer toggle, placed left for MutiOption_Text and below for
        // other types. Button objects become the quiz's buttonObj, and the latest one replaces any
        // earlier one.
        if (subType != "button")
        {
            var alignment = current.optionType == OptionType.MutiOption_Text ? QuizItem.OptionToggleAlignment.Left : QuizItem.OptionToggleAlignment.Down;

            quizItem.GenerateMultiOptionToggle(obj, type, alignment);
        }
        else
        {

            quizItem.buttonObj = obj.GetComponentInChildren<ButtonObj>();
        }

        // The engine tag type follows obj_type: 3d gives Type3D, anything else Type2D.
        Engine.EngineObject.AddEngineTag(obj, optionData, optionData.generalAttr.obj_type == "3d" ? Engine.ObjectType.Type3D : Engine.ObjectType.Type2D);

        // Passing false keeps the local transform values set by the factory instead of preserving
        // the world position.
        obj.transform.SetParent(quizItem.transform, false);
        // Runs last, so the callback sees a fully set up object at the end of quizItem.options.
        callback();
    }
    /// <summary>
    /// Opens the selection popup limited to the given main type and passes the chosen item, or
    /// null, to callback.
    /// </summary>
    void SelectResource(MainType type, Action<UnitData> callback)
    {
        var selectPopup = UICreator.Instance.CreateView("Popup/SelectPopup", ViewLayer.PopupLayer, true) as SelectPopup;

        List<string> mainTypes = new List<string>();
        mainTypes.Add(type.ToString());
        // The second callback is empty, so only the first one reports the selection.
        selectPopup.SetUp(mainTypes, null, new List<GameObject>(), (unitData) =>
        {
            //選完物件，帶回相關物件與ui
            callback(unitData);
        }, (obj) =>
        {
        });
    }

    /// <summary>
    /// Replaces all current options with the defaults for the newly chosen option type.
    /// </summary>
    public void OnOptionTypeChange()
    {
        // Each row is detached from the answer group and then its delete button is clicked in
        // code; going backward keeps unvisited indices valid if the handler removes the row from
        // the list.
        for (int i = optionItemList.Count - 1; i >= 0; i--)
        {
            optionItemList[i].markAsAnswerToggle_Radio.group = null;
            optionItemList[i].delBtn.onClick.Invoke();
        }

        if (current.optionType == OptionType.None)
        {
            optionAddBtnRoot.SetActive(false);
        }
        else if (current.optionType == OptionType.Cloze)
        {
            optionAddBtnRoot.SetActive(false);
        }
        else
        {
            optionAddBtnRoot.SetActive(true);
        }
        // optionDatas is cleared after the deletions and before the defaults are added, so only
        // default data remains.
        current.optionDatas.Clear();

        AddDefaultOptionObject((objData, allowDelect) =>
        {
            GameObject optionItem = this.optionItem;
            var instance = Instantiate(optionItem, new Vector3(0, 0, 0), Quaternion.identity, this.root.transform);
            QuestionOptionItem optionItemComponent = instance.GetComponent<QuestionOptionItem>();
            optionItemList.Add(optionItemComponent);
            // New default rows start unmarked, and their delete permission comes from
            // AddDefaultOptionObject (always false).
            optionItemComponent.Setup(this, current, objData, quizItem.options[quizItem.options.Count - 1], objData.resourceData.res_name, false, allowDelect);
        });
    }
    /// <summary>
    /// Creates the fixed starting objects for each option type. Option_Image and Option_Text have
    /// no branch here, so they start with no options.
    /// </summary>
    void AddDefaultOptionObject(Action<ObjectData, bool> callback)
    {
        if (current.optionType == OptionType.None)
        {
            JObject option3DTypeAttr = new JObject()
            {
                {"content", "下一頁"}
            };
            JObject buttonJson = ButtonJSON();
            ObjectData emptyObjectData;
            // In 2D, default buttons get a size of 360 by 100.
            if (Engine.EngineStatus.CurrentViewMode == Engine.Mode.Mode3D)
            {
                emptyObjectData = DataHelper.Instance.GetEmptyObjectData3D(buttonJson.ToObject<ResourceData>(), Vector3.zero, Quaternion.Euler(Vector3.zero), Vector3.one, Vector3.zero);
            }
            else
            {
                emptyObjectData = DataHelper.Instance.GetEmptyObjectData2D(buttonJson.ToObject<ResourceData>(), Vector2.zero, Quaternion.Euler(Vector3.zero), Vector3.one, new Vector2(360, 100), Vector3.zero);
            }

            emptyObjectData.typeAttr = option3DTypeAttr;
            emptyObjectData.generalAttr.obj_parent_id = quizItem.gameObject.GetComponent<ObjTag>().objectData.generalAttr.obj_id;
            current.optionDatas.Add(emptyObjectData);
            GenerateOptionObject(emptyObjectData, false, () => callback(emptyObjectData, false));
        }
        else if (current.optionType == OptionType.Cloze)
        {
            // The input field descriptor serves both as the resource data and as the typeAttr. Its
            // data is built in 3D form whatever the view mode.
            JObject InputFieldTypeAttr = InputFieldJSON();
            InputFieldTypeAttr["res_name"] = "InputField Sample";
            ObjectData emptyObjectData;
            emptyObjectData = DataHelper.Instance.GetEmptyObjectData3D(InputFieldTypeAttr.ToObject<ResourceData>(), Vector3.zero, Quaternion.Euler(Vector3.zero), Vector3.one, Vector3.zero);

            emptyObjectData.typeAttr = InputFieldTypeAttr;
            emptyObjectData.generalAttr.obj_parent_id = quizItem.gameObject.GetComponent<ObjTag>().objectData.generalAttr.obj_id;
            current.optionDatas.Add(emptyObjectData);
            // The confirm button is created only inside the input field's callback. This keeps
            // options in the order input field, then button, and adds two rows one after the
            // other.
            GenerateOptionObject(emptyObjectData, false, () =>
            {
                callback(emptyObjectData, false);
                JObject buttonTypeAttr = new JObject()
                {
                    {"content", "確認"}
                };
                // The variable is reused for the button; the input field's callback has already
                // run, and the closure below reads the button data.
                emptyObjectData = null;
                JObject buttonJson = ButtonJSON();
                buttonJson["res_name"] = "Button Sample";
                if (Engine.EngineStatus.CurrentViewMode == Engine.Mode.Mode3D)
                {
                    emptyObjectData = DataHelper.Instance.GetEmptyObjectData3D(buttonJson.ToObject<ResourceData>(), Vector3.zero, Quaternion.Euler(Vector3.zero), Vector3.one, Vector3.zero);
                }
                else
                {
                    emptyObjectData = DataHelper.Instance.GetEmptyObjectData2D(buttonJson.ToObject<ResourceData>(), Vector2.zero, Quaternion.Euler(Vector3.zero), Vector3.one, new Vector2(360, 100), Vector3.zero);
                }

                emptyObjectData.typeAttr = buttonTypeAttr;
                emptyObjectData.generalAttr.obj_parent_id = quizItem.gameObject.GetComponent<ObjTag>().objectData.generalAttr.obj_id;
                current.optionDatas.Add(emptyObjectData);
                GenerateOptionObject(emptyObjectData, false, () => callback(emptyObjectData, false));
            });
        }
        else if (current.optionType == OptionType.MutiOption_Image)
        {
            // Multi-choice image questions get one confirm button whose label is the localized
            // Generic/ButtonOk text.
            JObject option3DTypeAttr = new JObject()
            {
                { "content", LocalizationManager.GetTranslation("Generic/ButtonOk")}
            };
            JObject buttonJson = ButtonJSON();
            ObjectData emptyObjectData;
            if (Engine.EngineStatus.CurrentViewMode == Engine.Mode.Mode3D)
            {
                emptyObjectData = DataHelper.Instance.GetEmptyObjectData3D(buttonJson.ToObject<ResourceData>(), Vector3.zero, Quaternion.Euler(Vector3.zero), Vector3.one, Vector3.zero);
            }
            else
            {
                emptyObjectData = DataHelper.Instance.GetEmptyObjectData2D(buttonJson.ToObject<ResourceData>(), Vector2.zero, Quaternion.Euler(Vector3.zero), Vector3.one, new Vector2(360, 100), Vector3.zero);
            }

            emptyObjectData.typeAttr = option3DTypeAttr;
            emptyObjectData.generalAttr.obj_parent_id = quizItem.gameObject.GetComponent<ObjTag>().objectData.generalAttr.obj_id;
            current.optionDatas.Add(emptyObjectData);
            GenerateOptionObject(emptyObjectData, false, () => callback(emptyObjectData, false));
        }
        else if (current.optionType == OptionType.MutiOption_Text)
        {
            // Same single confirm button as for multi-choice images.
            JObject option3DTypeAttr = new JObject()
            {
                { "content",LocalizationManager.GetTranslation("Generic/ButtonOk")}
            };
            JObject buttonJson = ButtonJSON();
            ObjectData emptyObjectData;
            if (Engine.EngineStatus.CurrentViewMode == Engine.Mode.Mode3D)
            {
                emptyObjectData = DataHelper.Instance.GetEmptyObjectData3D(buttonJson.ToObject<ResourceData>(), Vector3.zero, Quaternion.Euler(Vector3.zero), Vector3.one, Vector3.zero);
            }
            else
            {
                emptyObjectData = DataHelper.Instance.GetEmptyObjectData2D(buttonJson.ToObject<ResourceData>(), Vector2.zero, Quaternion.Euler(Vector3.zero), Vector3.one, new Vector2(360, 100), Vector3.zero);
            }

            emptyObjectData.typeAttr = option3DTypeAttr;
            emptyObjectData.generalAttr.obj_parent_id = quizItem.gameObject.GetComponent<ObjTag>().objectData.generalAttr.obj_id;
            current.optionDatas.Add(emptyObjectData);
            GenerateOptionObject(emptyObjectData, false, () => callback(emptyObjectData, false));
        }
    }
    /// <summary>
    /// A new JObject is built on every call, so callers can overwrite fields such as res_name
    /// without affecting later calls.
    /// </summary>
    JObject InputFieldJSON()
    {
        var obj = new JObject();
        obj.Add("res_name", "InputField");
        obj.Add("main_type", "inputfield");
        obj.Add("sub_type", "inputfield");
        obj.Add("res_id", "InputField");
        obj.Add("res_url", "https://assets.example/DefaultResource/2D/inputField/inputfield.png");
        obj.Add("default_shader_name", "");
        obj.Add("snapshot_url", "https://assets.example/DefaultResource/2D/inputField/inputfield.png");
        obj.Add("create_date", "");
        obj.Add("size", "0 bytes");

        return obj;
    }
    /// <summary>
    /// Fresh button descriptor per call; the Cloze branch changes its res_name to Button Sample.
    /// </summary>
    JObject ButtonJSON()
    {
        var obj = new JObject();
        obj.Add("res_name", "Button");
        obj.Add("main_type", "button");
        obj.Add("sub_type", "button");
        obj.Add("res_id", "Button");
        obj.Add("res_url", "https://assets.example/DefaultResource/2D/button/button.png");
        obj.Add("default_shader_name", "");
        obj.Add("snapshot_url", "https://assets.example/DefaultResource/2D/button/button.png");
        obj.Add("create_date", "");
        obj.Add("size", "0 bytes");

        return obj;
    }
    /// <summary>
    /// Turns off every row's focus toggle; it is subscribed to the editor's emptySelection event in
    /// Setup.
    /// </summary>
    void EmptySelection()
    {
        optionItemList.ForEach(item =>
        {
            item.focusToggle.isOn = false;
        });
    }
}
