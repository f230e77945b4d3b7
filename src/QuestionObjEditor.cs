/*
 * Keeps a list of UI rows, one for each object of the quiz's current question, in step with two
 * other collections: the scene objects in quizItem.questions and their ObjectData in
 * current.questionDatas. A new object comes either from a resource picked in a selection popup or
 * from the built-in text resource. The object factory builds it asynchronously, it is tagged and
 * parented under the quiz, and then it gets a row whose focus toggle is switched on to select it.
 * Deleting through a row takes the object out of the engine selection and out of both quiz lists
 * before destroying it. Setup must run first, because it captures the editor, quiz and question
 * that the other methods read.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Garmetor.Data;
using Engine;
using System.Linq;
using System;
using Newtonsoft.Json.Linq;

public class QuestionObjEditor : MonoBehaviour
{
    public Button addQuestionButton;
    public GameObject questionItem;
    public GameObject root;
    public GameObject addItemPanel;
    public ToggleGroup group;
    public Button addImageBtn;
    public Button addTextBtn;
    public Button addVideoBtn;
    public Button addModelBtn;
    public Button addAudioBtn;

    /// <summary>
    /// Set once in Setup from the owning editor. quizItem.questions holds the live scene objects
    /// that the rows point at.
    /// </summary>
    QuizItem quizItem;
    /// <summary>
    /// The question whose questionDatas are listed and edited. UpdateUI replaces it.
    /// </summary>
    QuestionItem current;
    QuestionEditor editor;

    public void Setup(QuestionEditor _editor)
    {
        editor = _editor;
        quizItem = editor.quizItem;
        current = quizItem.currentQuestion;

        // Removing the handler before adding it keeps it registered exactly once, even when Setup
        // runs again for the same editor.
        editor.emptySelection -= EmptySelection;
        editor.emptySelection += EmptySelection;

        RemoveAll();

        // Each button is unbound and then rebound for the same reason, so that repeated Setup
        // calls never make one click fire twice.
        addQuestionButton.onClick.RemoveListener(addQuestionButtonAction);
        addQuestionButton.onClick.AddListener(addQuestionButtonAction);

        addImageBtn.onClick.RemoveListener(addImageBtnAction);
        addImageBtn.onClick.AddListener(addImageBtnAction);

        addTextBtn.onClick.RemoveListener(addTextBtnAction);
        addTextBtn.onClick.AddListener(addTextBtnAction);

        addVideoBtn.onClick.RemoveListener(addVideoBtnAction);
        addVideoBtn.onClick.AddListener(addVideoBtnAction);

        addModelBtn.onClick.RemoveListener(addModelBtnAction);
        addModelBtn.onClick.AddListener(addModelBtnAction);

        addAudioBtn.onClick.RemoveListener(addAudioBtnAction);
        addAudioBtn.onClick.AddListener(addAudioBtnAction);

        // Rows are built only after RemoveAll, so rows left over from a previous question never
        // remain beside the new ones.
        GenerateQuestionItem(current.questionDatas);

        // Model, video and audio objects can only be added in 3D mode. In 2D mode only the image
        // and text buttons stay visible.
        addModelBtn.gameObject.SetActive(EngineStatus.CurrentViewMode == Mode.Mode3D);
        addVideoBtn.gameObject.SetActive(EngineStatus.CurrentViewMode == Mode.Mode3D);
        addAudioBtn.gameObject.SetActive(EngineStatus.CurrentViewMode == Mode.Mode3D);
    }

    void addQuestionButtonAction()
    {
        addItemPanel.SetActive(true);
    }

    /// <summary>
    /// The add handlers differ only in the MainType they pass. The callback runs after the object
    /// has been created and appended to quizItem.questions, so the last entry of that list is the
    /// new object.
    /// </summary>
    void addImageBtnAction()
    {
        addItemPanel.SetActive(false);
        AddQuestion(MainType.image, (ObjectData objData) =>
        {
            GameObject go = Instantiate(questionItem, new Vector3(0, 0, 0), Quaternion.identity, root.transform);
            QuestionObjItem item = go.GetComponent<QuestionObjItem>();
            // Clearing both selections first means that switching the new row's toggle on leaves
            // the new object as the only selected one.
            EmptySelection();
            editor.EmptySelection();
            questionList.Add(item);
            item.Setup(this, objData, group, quizItem.questions[quizItem.questions.Count - 1], quizItem.questions[quizItem.questions.Count - 1].name);
            // Turning the toggle on fires FocusStatusChange, which adds the new object to the
            // engine selection.
            item.focusToggle.isOn = true;
        });
    }

    void addTextBtnAction()
    {
        addItemPanel.SetActive(false);
        AddQuestion(MainType.text, (ObjectData objData) =>
        {
            GameObject go = Instantiate(questionItem, new Vector3(0, 0, 0), Quaternion.identity, root.transform);
            QuestionObjItem item = go.GetComponent<QuestionObjItem>();
            EmptySelection();
            editor.EmptySelection();
            questionList.Add(item);
            item.Setup(this, objData, group, quizItem.questions[quizItem.questions.Count - 1], quizItem.questions[quizItem.questions.Count - 1].name);
            item.focusToggle.isOn = true;
        });
    }

    void addVideoBtnAction()
    {
        addItemPanel.SetActive(false);
        AddQuestion(MainType.video, (ObjectData objData) =>
        {
            GameObject go = Instantiate(questionItem, new Vector3(0, 0, 0), Quaternion.identity, root.transform);
            QuestionObjItem item = go.GetComponent<QuestionObjItem>();
            EmptySelection();
            editor.EmptySelection();
            questionList.Add(item);
            item.Setup(this, objData, group, quizItem.questions[quizItem.questions.Count - 1], quizItem.questions[quizItem.questions.Count - 1].name);

            item.focusToggle.isOn = true;
        });
    }

    void addModelBtnAction()
    {
        addItemPanel.SetActive(false);
        AddQuestion(MainType.model, (ObjectData objData) =>
        {
            GameObject go = Instantiate(questionItem, new Vector3(0, 0, 0), Quaternion.identity, root.transform);
            QuestionObjItem item = go.GetComponent<QuestionObjItem>();
            EmptySelection();
            editor.EmptySelection();
            questionList.Add(item);
            item.Setup(this, objData, group, quizItem.questions[quizItem.questions.Count - 1], quizItem.questions[quizItem.questions.Count - 1].name);

            item.focusToggle.isOn = true;
        });
    }

    void addAudioBtnAction()
    {
        addItemPanel.SetActive(false);
        AddQuestion(MainType.audio, (ObjectData objData) =>
        {
            GameObject go = Instantiate(questionItem, new Vector3(0, 0, 0), Quaternion.identity, root.transform);
            QuestionObjItem item = go.GetComponent<QuestionObjItem>();
            EmptySelection();
            editor.EmptySelection();
            questionList.Add(item);
            item.Setup(this, objData, group, quizItem.questions[quizItem.questions.Count - 1], quizItem.questions[quizItem.questions.Count - 1].name);

            item.focusToggle.isOn = true;
        });
    }

    /// <summary>
    /// Rebuilds the rows for another question, using the same steps as the end of Setup.
    /// </summary>
    public void UpdateUI(QuestionItem _current)
    {
        current = _current;
        RemoveAll();
        GenerateQuestionItem(current.questionDatas);

        addModelBtn.gameObject.SetActive(EngineStatus.CurrentViewMode == Mode.Mode3D);
        addVideoBtn.gameObject.SetActive(EngineStatus.CurrentViewMode == Mode.Mode3D);
        addAudioBtn.gameObject.SetActive(EngineStatus.CurrentViewMode == Mode.Mode3D);
    }

    /// <summary>
    /// The rows currently shown, in creation order. Its indices match quizItem.questions only when
    /// the rows were generated from aligned lists.
    /// </summary>
    List<QuestionObjItem> questionList = new List<QuestionObjItem>();
    /// <summary>
    /// Destroys the rows only. The question objects and their data are left untouched. The loop
    /// runs backwards because each step removes the current index.
    /// </summary>
    void RemoveAll()
    {
        for (int i = questionList.Count - 1; i >= 0; i--)
        {
            List<GameObject> currentSelection = EngineSelection.Objects;
            // Selection is taken from EngineSelection.Objects and assigned back after the edit, so
            // the engine sees the shortened list.
            if (currentSelection.Contains(questionList[i].target))
            {
                currentSelection.Remove(questionList[i].target);
                EngineSelection.Objects = currentSelection;
            }

            GameObject go = questionList[i].gameObject;
            questionList[i].focusToggle.group = group;
            questionList.RemoveAt(i);
            Destroy(go);
        }
    }

    /// <summary>
    /// Deletes a question object completely. It leaves the selection first, then is cleaned by the
    /// engine, then leaves questionList, quizItem.questions and questionDatas, and is destroyed
    /// last. This way no list or selection keeps a destroyed object.
    /// </summary>
    public void QuestionDelect(QuestionObjItem item)
    {
        List<GameObject> currentSelection = EngineSelection.Objects;
        if (currentSelection.Contains(item.target))
        {
            currentSelection.Remove(item.target);
            EngineSelection.Objects = currentSelection;
        }

        EngineObject.CleanObject(item.target.GetComponent<EngineTag>(), true);
        questionList.Remove(item);
        // Detaching from the ToggleGroup before the row is destroyed keeps the group from tracking
        // a toggle that is about to disappear.
        item.focusToggle.group = null;
        quizItem.questions.Remove(item.target);
        current.questionDatas.Remove(item.objectData);
        Destroy(item.target);
    }


    public void SaveJSON()
    {
        SaveObjects();
    }

    /// <summary>
    /// Rebuilds questionDatas from scratch, in the order of quizItem.questions. Before each
    /// object's ObjectData is appended, its live component state is copied into it. If the quiz has
    /// no objects, questionDatas is left empty.
    /// </summary>
    void SaveObjects()
    {
        current.questionDatas.Clear();
        if (quizItem.questions.Count > 0)
        {
            foreach (var question in quizItem.questions)
            {
                var tag = question.GetComponent<EngineTag>();
                // For 3D objects, the transform is stored only when a TransformRecorder is
                // present, because it supplies the replacement rotation.
                if (tag.ObjectData.generalAttr.obj_type == "3d")
                {
                    if (question.GetComponent<TransformRecorder>() != null)
                    {
                        tag.ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr3D(question.transform.localPosition, question.transform.localRotation, question.transform.localScale, question.GetComponent<TransformRecorder>().GetReplaceRotation());
                    }
                }
                // For models, materials are serialized from the object. Animation data is stored
                // only when an AnimationManager exists; its SaveJSON is called first so that
                // materialsJSON is current.
                if (tag.ObjectData.resourceData.main_type == "model")
                {
                    tag.ObjectData.materialAttr.materials = MaterialManager.Instance.SerializeMaterial(question.gameObject);
                    if (tag.GetComponent<AnimationManager>() != null)
                    {
                        tag.GetComponent<AnimationManager>().SaveJSON();
                        tag.ObjectData.animationAttr = question.GetComponent<AnimationManager>().materialsJSON;
                    }
                }
                if (tag.ObjectData.resourceData.main_type == "light")
                {
                    if (question.GetComponent<LightObj>() != null)
                        tag.ObjectData.typeAttr = question.GetComponent<LightObj>().Back();
                }
                // A 3D text component is found as a parent of the first renderer, while a 2D text
                // component sits on the object itself. If neither is found, typeAttr keeps its old
                // value.
                if (tag.ObjectData.resourceData.main_type == "text")
                {
                    TextObj textObj = null;
                    if (tag.ObjectData.generalAttr.obj_type == "3d")
                    {
                        textObj = question.GetComponent<EngineTag>().renderers[0].GetComponentInParent<TextObj>(true);
                    }
                    else
                    {
                        textObj = question.GetComponent<TextObj>();
                    }
                    if (textObj != null)
                    {
                        tag.ObjectData.typeAttr = textObj.ToJSON();
                    }
                }
                if (tag.ObjectData.resourceData.main_type == "audio" && tag.TryGetComponent(out MusicPlayer music))
                {
                    tag.ObjectData.typeAttr = music.ToJSON();
                }
                if (tag.ObjectData.resourceData.main_type == "webview")
                {
                    WebViewObj webview = null;
                    if (tag.ObjectData.generalAttr.obj_type == "3d")
                    {
                        webview = question.GetComponent<EngineTag>().renderers[0].GetComponentInParent<WebViewObj>();
                    }
                    else
                    {
                        webview = question.GetComponent<WebViewObj>();
                    }
                    if (webview != null)
                    {
                        tag.ObjectData.typeAttr = webview.ToJSON();
                    }
                }
                // YouTube videos store only the controller visibility flag from their web view.
                // Other videos store whatever the movie player's Review returns.
                if (question.GetComponent<EngineTag>().ObjectData.resourceData.main_type == "video")
                {
                    if (question.GetComponent<EngineTag>().ObjectData.resourceData.sub_type == "youtube")
                    {
                        WebViewObj webview = question.GetComponentInChildren<WebViewObj>();
                        tag.ObjectData.typeAttr = new JObject { { "show_controller", webview.GetControllerActive() } };
                    }
                    else
                    {
                        MoviePlayerItem video = question.GetComponentInChildren<MoviePlayerItem>();
                        tag.ObjectData.typeAttr = video.Review();
                    }
                }
                // Only for non-gif images in 3D: transparent is true when the sprite material's
                // _ZSwitch is 0, so a _ZSwitch of 1 saves transparent as false.
                if (question.GetComponent<EngineTag>().ObjectData.resourceData.main_type == "image" && question.GetComponent<EngineTag>().ObjectData.resourceData.sub_type != "gif")
                {
                    if (question.GetComponent<EngineTag>().ObjectData.generalAttr.obj_type == "3d")
                    {
                        question.GetComponent<EngineTag>().ObjectData.typeAttr["transparent"] = (question.GetComponent<SpriteRenderer>().material.GetInt("_ZSwitch") == 0);
                    }
                }

                current.questionDatas.Add(question.GetComponent<EngineTag>().ObjectData);
            }
        }
    }

    /// <summary>
    /// Pairs entry i of questionDatas with entry i of quizItem.questions. This relies on the two
    /// lists being in the same order and on questions having at least as many entries as
    /// questionDatas.
    /// </summary>
    public void GenerateQuestionItem(List<ObjectData> questionDatas)
    {
        for (int i = 0; i < questionDatas.Count; i++)
        {
            GameObject go = Instantiate(questionItem, new Vector3(0, 0, 0), Quaternion.identity, root.transform);
            QuestionObjItem item = go.GetComponent<QuestionObjItem>();
            questionList.Add(item);
            item.Setup(this, questionDatas[i], group, quizItem.questions[i], quizItem.questions[i].name);
        }
    }

    /// <summary>
    /// Builds empty ObjectData at the origin for the current view mode and sets its parent id to
    /// the quiz's obj_id. It appends the data to questionDatas before the object exists, then
    /// creates the object and calls callback with the data.
    /// </summary>
    void AddQuestion(MainType type, Action<ObjectData> callback)
    {
        if (type != MainType.text)
        {
            // When the popup returns null, nothing is added and callback never runs.
            SelectResource(type, (UnitData unitData) =>
           {
               if (unitData != null)
               {
                   ObjectData objectData = null;
                   if (EngineStatus.CurrentViewMode == Mode.Mode3D)
                   {
                       objectData = DataHelper.Instance.GetEmptyObjectData3D(unitData as ResourceData, Vector3.zero, Quaternion.Euler(Vector3.zero), Vector3.one, Vector3.zero);
                   }
                   else
                   {
                       objectData = DataHelper.Instance.GetEmptyObjectData2D(unitData as ResourceData, Vector2.zero, Quaternion.Euler(Vector3.zero), Vector3.one, Vector3.one * -1, Vector3.zero);
                   }
                   objectData.generalAttr.obj_parent_id = quizItem.gameObject.GetComponent<ObjTag>().objectData.generalAttr.obj_id;
                   current.questionDatas.Add(objectData);

                   GenerateQuestionObject(objectData, () =>
                   {
                       callback.Invoke(objectData);
                   });
               }
           });
        }
        else
        {
            // Text needs no popup. It uses the user resource with id "Text", and if that lookup
            // fails the request is silently ignored.
            ResourceData textData = DataStorage.Instance.UserResourceData.GetDataById("Text") as ResourceData;
            if (textData != null)
            {
                ObjectData objectData = null;
                if (EngineStatus.CurrentViewMode == Mode.Mode3D)
                {
                    objectData = DataHelper.Instance.GetEmptyObjectData3D(textData, Vector3.zero, Quaternion.Euler(Vector3.zero), Vector3.one, Vector3.zero);
                }
                else
                {
                    objectData = DataHelper.Instance.GetEmptyObjectData2D(textData, Vector2.zero, Quaternion.Euler(Vector3.zero), Vector3.one, Vector3.one * -1, Vector3.zero);
                }
                objectData.generalAttr.obj_parent_id = quizItem.gameObject.GetComponent<ObjTag>().objectData.generalAttr.obj_id;
                // New text objects start with the content "Question".
                objectData.typeAttr = new JObject { { "content", "Question" } };
                current.questionDatas.Add(objectData);

                GenerateQuestionObject(objectData, () =>
                {
                    callback.Invoke(objectData);
                });
            }
        }
    }

    /// <summary>
    /// Shows a loading indicator while the factory builds the object asynchronously. On failure it
    /// removes the indicator, takes the data out of questionDatas again, destroys the empty object,
    /// logs the exception and returns without calling callback. On success it appends the object to
    /// quizItem.questions, adds an engine tag, parents it under the quiz and then calls callback.
    /// </summary>
    async void GenerateQuestionObject(ObjectData objectData, Action callback)
    {
        Loading.Instance.ShowSimple();
        GameObject obj = new GameObject();
        try
        {
            await ObjFactory.Instance.Create(objectData, obj);
        }
        catch (Exception e)
        {
            Loading.Instance.Remove();
            current.questionDatas.Remove(objectData);
            Destroy(obj);
            Debug.LogException(e);
            return;
        }

        Loading.Instance.Remove();
        if (quizItem.questions == null)
        {
            quizItem.questions = new List<GameObject>();
        }
        quizItem.questions.Add(obj);
        if (EngineStatus.CurrentViewMode == Mode.Mode2D)
        {
            // In 2D mode a RawImage is resized to its texture's native size, except for gifs.
            if (obj.GetComponent<RawImage>() && objectData.resourceData.sub_type != "gif")
            {
                obj.GetComponent<RawImage>().SetNativeSize();
            }
        }

        EngineObject.AddEngineTag(obj, objectData, EngineStatus.CurrentViewMode == Mode.Mode3D ? ObjectType.Type3D : ObjectType.Type2D);

        // Passing false keeps the object's local transform values instead of preserving its world
        // position under the new parent.
        obj.transform.SetParent(quizItem.transform, false);
        callback.Invoke();
    }

    /// <summary>
    /// Deletes through the row's own delete button, so the row also unsubscribes and destroys
    /// itself. The loop runs backwards because QuestionDelect removes the row from questionList
    /// while the loop is running.
    /// </summary>
    public void DelectQuestionObj(GameObject obj)
    {
        for (int i = questionList.Count - 1; i >= 0; i--)
        {
            if (questionList[i].target == obj)
            {
                questionList[i].focusToggle.group = null;
                questionList[i].delBtn.onClick.Invoke();
            }
        }
    }

    /// <summary>
    /// Adopts an object that has already been created: it is appended to both quiz lists,
    /// reparented under the quiz, and given a focused row just like a newly added object.
    /// </summary>
    public void InsertQuestionObj(GameObject obj, ObjectData objData)
    {
        current.questionDatas.Add(objData);
        quizItem.questions.Add(obj);
        obj.transform.SetParent(quizItem.transform, false);

        GameObject go = Instantiate(questionItem, new Vector3(0, 0, 0), Quaternion.identity, root.transform);
        QuestionObjItem item = go.GetComponent<QuestionObjItem>();
        this.EmptySelection();
        editor.EmptySelection();
        questionList.Add(item);
        item.Setup(this, objData, group, quizItem.questions[quizItem.questions.Count - 1], quizItem.questions[quizItem.questions.Count - 1].name);
        item.focusToggle.isOn = true;
    }


    /// <summary>
    /// Opens the selection popup with a cancel button and no close button, filtered to a single
    /// category named by the enum. For example, MainType.video passes "video". The picked UnitData,
    /// possibly null, goes straight to callback.
    /// </summary>
    void SelectResource(MainType type, Action<UnitData> callback)
    {
        SelectPopup selectPopup = UICreator.Instance.CreateView("Popup/SelectPopup", ViewLayer.PopupLayer, true) as SelectPopup;
        selectPopup.cancelBtn.gameObject.SetActive(true);
        selectPopup.CloseBtn.gameObject.SetActive(false);

        List<string> strs = new List<string>();
        strs.Add(type.ToString());
        selectPopup.SetUp(strs, null, new List<GameObject>(), (UnitData unitData) =>
        {
            callback.Invoke(unitData);
        }, (GameObject obj) =>
        {

        });
    }

    /// <summary>
    /// Switches every row's toggle off. Each toggle that changes calls FocusStatusChange, which
    /// removes its object from the engine selection.
    /// </summary>
    void EmptySelection()
    {
        questionList.ForEach((QuestionObjItem item) =>
        {
            item.focusToggle.isOn = false;
        });
    }

    void Update()
    {
        // Each frame, the panel's y is pinned above the add button at the button's y plus three
        // times its height, and x is left unchanged. For example, a button at y 100 with height 40
        // puts the panel at y 220.
        addItemPanel.GetComponent<RectTransform>().position = new Vector2(addItemPanel.GetComponent<RectTransform>().position.x, addQuestionButton.GetComponent<RectTransform>().position.y + addQuestionButton.GetComponent<RectTransform>().sizeDelta.y * 3f);

        // A left click anywhere outside the open panel closes it.
        if (Input.GetMouseButtonDown(0) && addItemPanel.activeSelf && !RectTransformUtility.RectangleContainsScreenPoint(addItemPanel.GetComponent<RectTransform>(), Input.mousePosition))
        {
            addItemPanel.SetActive(false);
        }
    }
}
