/*
 * Builds the on-screen objects for one quiz question, question objects first and then answer
 * options, as children of this component's transform. QuestionSwitch stores a one-shot finish
 * callback through QuizExt, resets the state, awaits question generation, then clears the old
 * options and starts option generation without awaiting it. Each created object reports back
 * through QuizExt.OnCreateObj, and per-pass counters set a flag for questions and one for options.
 * Once both flags are set, the children are reordered to match questionObjDatas and the callback
 * fires once. Option clicks are turned into a value for Quiz.OptionClick by option type, and
 * multi-choice options get a toggle icon placed beside their visual.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.UI;
using Garmetor.Data;
using Engine;
using System.Linq;
using System.Threading.Tasks;

public class QuizItem : MonoBehaviour
{
    /// <summary>
    /// Live question objects. DelectPreviousQuestions swaps in a new list instead of clearing this
    /// one.
    /// </summary>
    public List<GameObject> questions = new List<GameObject>();
    /// <summary>
    /// Live option objects. The position in this list is the index used by ContentAction.
    /// </summary>
    public List<GameObject> options = new List<GameObject>();
    public Quiz module;
    public QuestionItem currentQuestion;
    /// <summary>
    /// Set when the question pass completes and reset by IsAllItemGenerate after it fires.
    /// </summary>
    private bool questionGenerated;
    private bool optionGenerated;
    /// <summary>
    /// Counts option objects whose creation callback has run. It is reset only by
    /// DelectPreviousOptions.
    /// </summary>
    private int optionItemCount = 0;
    /// <summary>
    /// Pairs each object's data with its instance. The order here becomes the sibling order in
    /// ReorderItem, questions before options.
    /// </summary>
    public List<QuestionObjData> questionObjDatas = new List<QuestionObjData>();
    public ButtonObj buttonObj;
    /// <summary>
    /// A one-shot finish callback: IsAllItemGenerate clears it before invoking it.
    /// </summary>
    public Action OnGenerateFinished;
    /// <summary>
    /// Created on the first Setup and reused by later calls.
    /// </summary>
    private QuizExt quizExt;



    [Serializable]
    public class QuestionObjData
    {
        /// <summary>
        /// 物件的設定
        /// </summary>
        public ObjectData objData;

        /// <summary>
        /// 實例化後的物件
        /// </summary>
        public GameObject qObj;
        /// <summary>
        /// qObj starts out null during generation and is filled in after the factory has built the
        /// object.
        /// </summary>
        public QuestionObjData(ObjectData _objData, GameObject _qObj)
        {
            objData = _objData;
            qObj = _qObj;
        }
    }

    /// <summary>
    /// QuizExt.Setup runs only once, when the helper is first created. When the quiz has no
    /// questions, currentQuestion keeps its earlier value.
    /// </summary>
    public void Setup(Quiz quiz)
    {
        module = quiz;
        if (quizExt == null)
        {
            quizExt = new QuizExt();
            quizExt.Setup(module);
        }

        if (quiz.questionList.Count > 0)
        {
            currentQuestion = quiz.questionList[0];
            quizExt.SetupTouch(options, ContentAction);
        }
    }

    public async Task QuestionSwitch(QuestionItem item, Action callback)
    {
        // Stored before generation starts, because creation callbacks can complete a pass during
        // the awaits below and would otherwise find no callback.
        quizExt.QuestionSwitch(ref OnGenerateFinished, callback);
        questionGenerated = false;
        optionGenerated = false;
        currentQuestion = item;
        // A new list rather than a cleared one, so references held elsewhere are unaffected.
        questionObjDatas = new List<QuestionObjData>();
        // 1.產生題目
        await GenerateQuestionObject();
        // Option generation is async void and not awaited. The returned Task can therefore
        // complete before the options exist and before the finish callback runs.
        DelectPreviousOptions();
        // OptionItemChange calls DelectPreviousOptions again. That second call finds an empty list
        // and only resets the option counter.
        OptionItemChange();
    }

    public async Task QuestionItemChange()
    {
        // Drops only the entries whose objects are current questions, so option entries keep their
        // place.
        questionObjDatas.RemoveAll(data => questions != null && questions.Contains(data.qObj));
        // The question flag becomes true when this pass ends, but nothing fires until the option
        // flag is also set. After an earlier completion reset both flags, an option pass is still
        // needed.
        await GenerateQuestionObject();


    }

    public void OptionItemChange()
    {
        questionObjDatas.RemoveAll(data => options != null && options.Contains(data.qObj));
        DelectPreviousOptions();
        GenerateOptionObject();
    }

    private async Task GenerateQuestionObject()
    {
        // 先產生題目在根據題目類型 產生對應數量的選項(2d || 3d）
        //1. 產生題目
        DelectPreviousQuestions();
        if (currentQuestion != null)
        {
            // A local counter, unlike optionItemCount, so every question pass starts again at
            // zero.
            int itemCount = 0;

            foreach (var questionData in currentQuestion.questionDatas)
            {
                //Bug? 不知道為什麼會去改變復製出來的objData 這邊再此修復
                List<ResourceData> resourceUnitDatas = new List<ResourceData>();
                // Rebuilds the full resource list for each question data. Below, the last resource
                // with a matching res_id wins.
                DataStorage.Instance.UserResourceData.GetAllData().ForEach( item => resourceUnitDatas.Add(item as ResourceData));

                foreach ( var resourceData in resourceUnitDatas)
                {
                    if(resourceData.res_id == questionData.res_id)
                    {
                        questionData.resourceData = resourceData;
                    }
                }

                // The entry is added before creation with a null object, so it keeps the order in
                // which the data is listed.
                questionObjDatas.Add(new QuestionObjData(questionData, null));

                GameObject obj = new GameObject();
                // Other code can run during this await, including another generation pass started
                // on the same component.
                await ObjFactory.Instance.Create(questionData, obj);

                // Matches by obj_id. SingleOrDefault throws if two entries share an id, for
                // example a question and an option with the same obj_id.
                var questionObjData = questionObjDatas.SingleOrDefault(item => item.objData.generalAttr.obj_id == questionData.generalAttr.obj_id);
                if(questionObjData != null)
                {
                    questionObjData.qObj = obj;
                }
                else
                {
                    Debug.Log(questionData.ToJson().ToString());
                }

                if (questions == null)
                    questions = new List<GameObject>();

                questions.Add(obj);

                // Example: with 3 question datas, the third callback makes itemCount 3, which
                // equals the count, so the pass completes.
                quizExt.OnCreateObj(questionData, obj, delegate
                {
                    itemCount++;
                    if (itemCount == currentQuestion.questionDatas.Count)
                    {
                        questionGenerated = true;
                        IsAllItemGenerate();
                    }
                });

                // worldPositionStays is false, so the local transform values set during creation
                // are kept relative to this object.
                obj.transform.SetParent(transform, false);
            }
            // With no question data no callback ever runs, so the pass is marked complete here.
            if (currentQuestion.questionDatas.Count == 0)
            {
                questionGenerated = true;
                IsAllItemGenerate();
            }
        }
        else
        {
            // With no current question there is nothing to build, and the pass counts as complete.
            questionGenerated = true;
            IsAllItemGenerate();
        }
    }

    /// <summary>
    /// Declared async void, so callers cannot await it and its exceptions are not returned through
    /// a Task.
    /// </summary>
    private async void GenerateOptionObject()
    {
        if (currentQuestion != null)
        {
            foreach (var optionData in currentQuestion.optionDatas)
            {
                //Bug? 不知道為什麼會去改變復製出來的objData 這邊再此修復
                List<ResourceData> resourceUnitDatas = new List<ResourceData>();
                DataStorage.Instance.UserResourceData.GetAllData().ForEach(item => resourceUnitDatas.Add(item as ResourceData));

                foreach (var resourceData in resourceUnitDatas)
                {
                    if (resourceData.res_id == optionData.res_id)
                    {
                        optionData.resourceData = resourceData;
                    }
                }

                questionObjDatas.Add(new QuestionObjData(optionData, null));

                GameObject obj = new GameObject();
                await ObjFactory.Instance.Create(optionData, obj);


                var questionObjData = questionObjDatas.SingleOrDefault(item => item.objData.generalAttr.obj_id == optionData.generalAttr.obj_id);
                // The matching entry receives the instance so that ReorderItem can position it
                // later.
                questionObjData.qObj = obj;

                if (options == null)
                    options = new List<GameObject>();
                options.Add(obj);

                // The value is expected to be "2d" or "3d", as checked below and in
                // GenerateMultiOptionToggle.
                var objectType = optionData.generalAttr.obj_type; // "2d", "3d"
                // A resource of sub type "button" is kept as the quiz's button for reading and
                // setting its label. Every other option gets a toggle icon.
                if (optionData.resourceData.sub_type != "button")
                {
                    // Casts by enum position (Up 0, Down 1, Right 2, Left 3). Text multi-choice
                    // options put the toggle on the Left, and all others put it Down.
                    OptionToggleAlignment alignment = (OptionToggleAlignment)(currentQuestion.optionType == OptionType.MutiOption_Text ? 3 : 1);
                    GenerateMultiOptionToggle(obj, objectType, alignment);
                }
                else
                {
                    buttonObj = obj.GetComponentInChildren<ButtonObj>();
                }

                // Only 2D options are wired to a UI Button click here.
                if (objectType == "2d")
                {
                    TriggerByButton(obj);
                }

                quizExt.OnCreateObj(optionData, obj, delegate
                {
                    // Example: with 4 option datas, the fourth callback brings the counter to 4
                    // and completes the option pass.
                    optionItemCount++;
                    if (optionItemCount == currentQuestion.optionDatas.Count)
                    {
                        optionGenerated = true;
                        IsAllItemGenerate();
                    }
                });

                obj.transform.SetParent(transform, false);
            }

            // An empty option list gets no callbacks, so the pass is completed directly.
            if (currentQuestion.optionDatas.Count == 0)
            {
                optionGenerated = true;
                IsAllItemGenerate();
            }
        }
        else
        {
            optionGenerated = true;
            IsAllItemGenerate();
        }
    }

    public void SetQuizNectBtnText(string value)
    {
        // Does nothing when no button option was created.
        if (buttonObj != null) buttonObj.content.text = value;
    }

    public string GetQuizNectBtnText()
    {
        // Returns an empty string when no button option exists.
        if (buttonObj != null) return buttonObj.content.text;
        return "";
    }

    public void ReplaceObj(GameObject obj)
    {
        quizExt.OnReplaceObj(obj);
    }

    public void ContentAction(GameObject obj)
    {
        // FindIndex gives -1 when the object is not in the current options list.
        var index = options.FindIndex(0, options.Count, items => items == obj);

        // None and Cloze always send -1. Multi-choice types send the zero-based index, and
        // single-choice types send index + 1. Example: the third option (index 2) sends 2 for
        // multi-choice and 3 for single-choice. Any other type sends nothing.
        if (currentQuestion.optionType == OptionType.None)
        {
            module.OptionClick(-1);
        }
        else if (currentQuestion.optionType == OptionType.Cloze)
        {
            module.OptionClick(-1);
        }
        else if (currentQuestion.optionType == OptionType.MutiOption_Image)
        {
            module.OptionClick(index);
        }
        else if (currentQuestion.optionType == OptionType.MutiOption_Text)
        {
            module.OptionClick(index);
        }
        else if (currentQuestion.optionType == OptionType.Option_Image)
        {
            module.OptionClick(index + 1);
        }
        else if (currentQuestion.optionType == OptionType.Option_Text)
        {
            module.OptionClick(index + 1);
        }


        // Runs for every option type, after the click has been reported.
        SwitchToggleStatus(obj);
    }
    /// <summary>
    /// 2D專用
    /// </summary>
    /// <param name="obj"></param>
    private void TriggerByButton(GameObject obj)
    {
        // Takes the first Button found among the children. With none, the object gets no click
        // hook, and each call adds one more listener.
        var button = obj.GetComponentInChildren<UnityEngine.UI.Button>();

        if (button != null)
            button.onClick.AddListener(delegate
            {
                ContentAction(obj);
            });
    }
    /// <summary>
    /// Runs after each pass completes, but acts only when both passes are done.
    /// </summary>
    private void IsAllItemGenerate()
    {
        if (optionGenerated && questionGenerated)
        {
            questionGenerated = false;
            optionGenerated = false;
            // The callback is copied and the field cleared before invoking it, so a callback that
            // sets a new OnGenerateFinished keeps it and a second completion cannot fire the old
            // callback again.
            var finished = OnGenerateFinished;
            OnGenerateFinished = null;
            // Reordering happens before the callback, so the callback sees the final sibling
            // order.
            ReorderItem();
            finished?.Invoke();
        }
    }

    private void ReorderItem()
    {
        for (int i = 0; i < questionObjDatas.Count; i++)
        {
            // Sibling index i follows the list order, so questions come before options, each in
            // the order it was added.
            questionObjDatas[i].qObj.transform.SetSiblingIndex(i);
        }
    }

    public void DelectPreviousQuestions()
    {
        // The field is swapped to a new list first, and only the old list's objects are cleaned
        // up.
        var previousQuestions = questions;
        questions = new List<GameObject>();

        if (previousQuestions != null && previousQuestions.Count > 0)
        {
            foreach (var question in previousQuestions)
            {
                // The engine tag is removed before the object is destroyed. Unity's Destroy takes
                // effect at the end of the frame.
                quizExt.OnDelectObj(question);
                Destroy(question);
            }
        }
    }

    public void DelectPreviousOptions()
    {
        var previousOptions = options;
        options = new List<GameObject>();

        if (previousOptions != null)
        {
            for (int i = 0; i < previousOptions.Count; i++)
            {
                quizExt.OnDelectObj(previousOptions[i]);
                Destroy(previousOptions[i]);
            }
        }
        // Reset here so the next option pass counts its callbacks from zero.
        optionItemCount = 0;
    }

    #region 頂部Toggle
    /// <summary>
    /// 選項Toggle提示組件. (取代上方圖示物件)
    /// </summary>
    public void GenerateMultiOptionToggle(GameObject obj, string objectType, OptionToggleAlignment alignment)
    {
        // Only the two multi-choice types get a toggle. For any other type the object is left
        // unchanged.
        GameObject targetToggle = null;
        switch (currentQuestion.optionType)
        {
            case OptionType.MutiOption_Text:
                // The same TextObj is passed to positioning and to the handler so that text-based
                // scaling uses its font size.
                var textObj = obj.GetComponentInChildren<TextObj>();
                if (objectType == "2d")
                {
                    // 2D text: the toggle is parented to the Text and placed relative to the
                    // Text's parent. A text change marks the handler for a later update.
                    var text = obj.GetComponentInChildren<Text>();
                    if (text == null) return;

                    targetToggle = CreateMultiOptionToggle();
                    targetToggle.transform.SetParent(text.transform, false);

                    // The option root's local scale is passed in so the toggle's size can cancel
                    // it out.
                    UpdateOptionToggleTransform(targetToggle, false, text.transform.parent, alignment, obj.transform.localScale, textObj);
                    var optionHandler = obj.AddComponent<QuizMultiOptionScaleChangeHandler>();
                    optionHandler.Setup(targetToggle, false, text.transform.parent, alignment, textObj);
                    quizExt.SetTextAction(ref textObj.OnTextChange,delegate ()
                    {
                        optionHandler.needUpdate = true;
                    });
                }
                else if (objectType == "3d")
                {
                    // 3D text: the toggle is parented to the Image, and a text change recomputes
                    // the toggle's transform immediately.
                    var image = obj.GetComponentInChildren<Image>();
                    if (image == null) return;

                    targetToggle = CreateMultiOptionToggle();
                    targetToggle.transform.SetParent(image.transform, false);

                    UpdateOptionToggleTransform(targetToggle, true, image.transform, alignment, obj.transform.localScale, textObj);
                    var optionHandler = obj.AddComponent<QuizMultiOptionScaleChangeHandler>();
                    optionHandler.Setup(targetToggle, true, image.transform, alignment, textObj);
                    quizExt.SetTextAction(ref textObj.OnTextChange,delegate ()
                    {
                        optionHandler.UpdateOptionToggleTransform();
                    });
                }


                break;
            case OptionType.MutiOption_Image:
                if (objectType == "2d")
                {
                    // Image options use QuizExt to add the scale handler with no TextObj, so text
                    // changes are not watched.
                    var rawImage = obj.GetComponentInChildren<RawImage>();
                    if (rawImage != null)
                    {
                        targetToggle = CreateMultiOptionToggle();
                        targetToggle.transform.SetParent(rawImage.transform, false);
                        UpdateOptionToggleTransform(targetToggle, false, rawImage.transform, alignment, obj.transform.localScale);
                        quizExt.SetMultiOptionToggle(obj, targetToggle, false, rawImage.transform, alignment);
                    }
                }
                else if (objectType == "3d")
                {
                    var spriteRenderer = obj.GetComponentInChildren<SpriteRenderer>();
                    if (spriteRenderer != null)
                    {
                        targetToggle = CreateMultiOptionToggle();
                        targetToggle.transform.SetParent(spriteRenderer.transform, false);
                        UpdateOptionToggleTransform(targetToggle, true, spriteRenderer.transform, alignment, obj.transform.localScale);
                        quizExt.SetMultiOptionToggle(obj, targetToggle, true, spriteRenderer.transform, alignment);
                    }
                }
                break;
        }
    }

    private GameObject CreateMultiOptionToggle()
    {
        // Loads the prefab from Resources on each call and instantiates it with no parent; the
        // caller parents it.
        return Instantiate(Resources.Load<GameObject>("Prefabs/Project/Module/Quiz/QuizMultiOptionToggle"));
    }

    /// <summary>
    /// Sizes the toggle to look constant regardless of parent and root scale, then offsets it
    /// outward by half the parent's extent. Example, 2D image: parent scale (2,1,1), size
    /// (400,300), root scale 1. offset is 2, rate is 400/200 = 2, defScaling is 4, and the scale
    /// becomes (2,4,4). For Down, offsetDistance is 28*4 = 112, so y = -150 - 112 = -262.
    /// </summary>
    private void UpdateOptionToggleTransform(GameObject target, bool is3D, Transform parentTransform, OptionToggleAlignment alignment, Vector3 rootScale, TextObj textObj = null)
    {
        Vector3 selfScaling = Vector3.zero;
        float defScaling = 0;
        float offsetDistance = 0;
        //修正比例，題目圖片比例會一起影響 MultiOptionToggle 的變大變小，需反變化數值
        //判斷是否維持長寬或不維持
        RectTransform rectTargetTransform = target.transform as RectTransform;
        // The icon starts at a fixed 40x40 with a centred pivot, before any scaling.
        rectTargetTransform.sizeDelta = new Vector2(40, 40);
        rectTargetTransform.pivot = new Vector2(0.5f, 0.5f);

        target.transform.localRotation = Quaternion.Euler(Vector3.zero);

        if (is3D)
        {
            // Uses the larger absolute x or y root scale. Text gets a factor of 0.0025 and images
            // 0.025, ten times larger. Example: root (2,3,1) with an image gives 0.075.
            var offset = Mathf.Abs(rootScale.x) > Mathf.Abs(rootScale.y) ? Mathf.Abs(rootScale.x) : Mathf.Abs(rootScale.y);
            if (textObj != null)
            {
                defScaling = 0.0025f * offset;
            }
            else
            {
                //3D材質
                defScaling = 0.025f * offset;
            }
            target.transform.localScale = new Vector3(defScaling, defScaling, defScaling);
        }
        else
        {
            //計算最大的scale來做調整
            var offset = Mathf.Abs(parentTransform.localScale.x) > Mathf.Abs(parentTransform.localScale.y) ? Mathf.Abs(parentTransform.localScale.x) : Mathf.Abs(parentTransform.localScale.y);
            if (textObj != null)
            {
                // Follows the font size actually used by best fit. Example: a size of 35 with
                // offset 1 gives 0.5.
                defScaling = textObj.textComponenet.cachedTextGenerator.fontSizeUsedForBestFit / 70f * offset;
            }
            else
            {
                //RawImage
                var height = (parentTransform as RectTransform).sizeDelta.x > (parentTransform as RectTransform).sizeDelta.y ? (parentTransform as RectTransform).sizeDelta.x : (parentTransform as RectTransform).sizeDelta.y;
                var rate = height / 200;
                defScaling = 1f * offset * rate;

            }

            Vector3 toShrink = Vector3.one;

            // Dividing by the parent's x and y scale cancels it out. A zero scale gives 0 instead
            // of dividing, and z is not divided.
            toShrink.x = parentTransform.localScale.x == 0 ? 0 : defScaling / parentTransform.localScale.x;
            toShrink.y = parentTransform.localScale.y == 0 ? 0 : defScaling / parentTransform.localScale.y;
            toShrink.z = defScaling;

            target.transform.localScale = toShrink;
        }

        selfScaling = target.transform.localScale;

        // Then cancels the option root's scale. Example, 3D image: root (2,2,2) gives 0.05, which
        // becomes 0.025 after division, independent of the root scale. This step is skipped if any
        // root component is zero.
        if (rootScale.x != 0 && rootScale.y != 0 && rootScale.z != 0) target.transform.localScale = new Vector3(selfScaling.x / rootScale.x, selfScaling.y / rootScale.y, selfScaling.z / rootScale.z);



        //判斷選項模型 vs ToggleIcon 位置，決定 ToggleIcon 偏移量
        if (alignment == OptionToggleAlignment.Up || alignment == OptionToggleAlignment.Down) offsetDistance = Mathf.Abs(28f * target.transform.localScale.y);  //決定上下X 軸不變  長方形會有點歪(根據MultiOptionToggle圖示本身比例為 24x28,wpm and hpm)
        else if (alignment == OptionToggleAlignment.Right || alignment == OptionToggleAlignment.Left) offsetDistance = Mathf.Abs(28f * target.transform.localScale.x);   //決定左右Y 軸不變  長方形會有點歪

        // In 3D, a BoxCollider's size takes priority over the rect size when the parent has one.
        RectTransform parentrectTransform = parentTransform.transform as RectTransform;
        Vector3 newOffset = Vector3.zero;
        // Each case places the toggle at half the parent's extent on one axis plus offsetDistance.
        // Up and Right are positive, and Down and Left negative.
        switch (alignment)
        {
            case OptionToggleAlignment.Up:
                if (is3D)
                {
                    if (parentTransform.GetComponent<BoxCollider>() != null)
                        newOffset = new Vector3(0, parentTransform.GetComponent<BoxCollider>().size.y / 2 + offsetDistance, 0);
                    else
                        newOffset = new Vector3(0, parentrectTransform.sizeDelta.y / 2 + offsetDistance, 0);
                }
                else
                {
                    newOffset = new Vector3(0, parentrectTransform.sizeDelta.y / 2 + offsetDistance, 0);
                }
                break;
            case OptionToggleAlignment.Down:
                if (is3D)
                {
                    if (parentTransform.GetComponent<BoxCollider>() != null)
                        newOffset = new Vector3(0, -1 * (parentTransform.GetComponent<BoxCollider>().size.y / 2) - offsetDistance, 0);
                    else
                        newOffset = new Vector3(0, -1 * (parentrectTransform.sizeDelta.y / 2) - offsetDistance, 0);
                }
                else
                {
                    newOffset = new Vector3(0, -1 * (parentrectTransform.sizeDelta.y / 2) - offsetDistance, 0);
                }
                break;
            case OptionToggleAlignment.Right:
                if (is3D)
                {
                    if (parentTransform.GetComponent<BoxCollider>() != null)
                        newOffset = new Vector3(parentTransform.GetComponent<BoxCollider>().size.x / 2 + offsetDistance, 0, 0);
                    else
                        newOffset = new Vector3(parentrectTransform.sizeDelta.x / 2 + offsetDistance, 0, 0);
                }
                else
                {
                    newOffset = new Vector3(parentrectTransform.sizeDelta.x / 2 + offsetDistance, 0, 0);
                }
                break;
            case OptionToggleAlignment.Left:
                if (is3D)
                {
                    if (parentTransform.GetComponent<BoxCollider>() != null)
                        newOffset = new Vector3(-1 * (parentTransform.GetComponent<BoxCollider>().size.x / 2) - offsetDistance, 0, 0);
                    else
                        newOffset = new Vector3(-1 * (parentrectTransform.sizeDelta.x / 2) - offsetDistance, 0, 0);
                }
                else
                {
                    newOffset = new Vector3(-1 * (parentrectTransform.sizeDelta.x / 2) - offsetDistance, 0, 0);
                }
                break;
        }
        // 3D sets the local position, while 2D sets the anchored position relative to the
        // RectTransform anchors.
        if (is3D)
        {
            target.transform.localPosition = newOffset;
        }
        else
        {
            rectTargetTransform.anchoredPosition = newOffset;
        }
    }
    #endregion

    #region 控制Toggle顯示

    private void SwitchToggleStatus(GameObject obj)
    {
    }
    #endregion

    /// <summary>
    /// Destroy is deferred, so the resource cleanup below still runs in this call, and OnDestroy
    /// releases the targets later.
    /// </summary>
    public void RemoveResource()
    {
        Destroy(gameObject);
        quizExt.RemoveResource(module.questionList);
    }

    public virtual void OnDestroy()
    {
        // Target release does nothing when there is no current scene.
        quizExt.DisposeTouch();
        quizExt.RemoveTargets(module);

    }

    /// <summary>
    /// The order is relied on by the numeric cast used when options are generated.
    /// </summary>
    public enum OptionToggleAlignment
    {
        Up,     //上放圖示
        Down,
        Right,
        Left
    }

    private enum ItemType
    {
        Question,
        Option
    }
}
