/*
 * Runs a quiz editing panel with two lists: one QuestionTemplate row per QuestionItem of the
 * target's Quiz under questionRoot, and one row per DisplayOrder entry of module.displayList under
 * orderRoot. Setup subscribes to the inspector's extent-change and tab events, then builds both
 * lists from the target object; the tab toggle decides which list's buttons are interactable and
 * sets previewMode. Moving between questions goes through SaveJSON, then optionally a cover
 * screenshot upload for the outgoing question, then quizItem.QuestionSwitch. OnQuestionChange is
 * the shared delegate that every row's ChangeColor joins, so invoking it updates highlighting
 * across both lists. Display entries refer to questions by position, so deleting a question
 * renumbers them.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using SFB;
using UnityEngine;
using UnityEngine.Events;
using System;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.EventSystems;
using Engine;

//遊戲編輯器> 測驗編輯器 操作
public class QuizOrderEditor : CanFoldEditor
{
    public InspectorWindow inspectorWindow;
    public GameObject target;
    public Quiz module;
    public QuizItem quizItem;
    public QuestionItem currentQuestionItem;
    public QuestionEditor editor;
    public Button AddQuestionBtn, AddOrderBtn;
    public Transform questionRoot;
    public Transform orderRoot;
    public QuestionTemplate template;
    /// <summary>
    /// Both colours are replaced in Setup from ColorMap, and normalColor is given zero alpha there.
    /// </summary>
    public Color normalColor = Color.white;
    public Color selectlColor = Color.white;
    public List<QuestionTemplate> templatesList = new List<QuestionTemplate>();
    public List<QuestionTemplate> templatesOrderList = new List<QuestionTemplate>();
    /// <summary>
    /// Each created row adds its ChangeColor here. Question mode invokes it with (current question,
    /// -1), and order mode with (null, display position). ExtentClose clears it to null.
    /// </summary>
    public Action<QuestionItem,int> OnQuestionChange;
    public Button leftPanelButton, rightPanelButton;
    public ValvovexTabsSelectbarAnimation valvovexTabs;
    /// <summary>
    /// Set to true only by switching to tab 1. While true, the QuestionEditor is hidden and the
    /// quiz's question and option objects get canSelect false after each switch.
    /// </summary>
    public bool previewMode = false;
    public QuestionTemplate QuestionItem;
    /// <summary>
    /// Last tab handled by TabsToggleChange. It starts at 0, so a toggle event for tab 0 before any
    /// switch to tab 1 is ignored.
    /// </summary>
    private int index;
    /// <summary>
    /// The first entry from SettingData, cast to SettingData. TakeSnapshot reads the screenshot
    /// size from it.
    /// </summary>
    Garmetor.Data.SettingData CurrentSettingData => DataStorage.Instance.SettingData.GetAllData()[0] as Garmetor.Data.SettingData;

    protected override void Start()
    {
        base.Start();
    }

    /// <summary>
    /// Event subscriptions are made here and removed in OnDestroy. GetTargetObj runs last because
    /// building the lists needs editor.target and the row colours.
    /// </summary>
    public void Setup(QuestionEditor _editor, InspectorWindow _inspectorWindow)
    {
        inspectorWindow = _inspectorWindow;
        currentQuestionItem = null;
        editor = _editor;
        inspectorWindow.editMediator.OnExtentChange += ExtentClose;
        ColorUtility.TryParseHtmlString(ColorMap.Grey1, out normalColor);
        normalColor.a = 0;
        ColorUtility.TryParseHtmlString(ColorMap.Blue3, out selectlColor);
        valvovexTabs.OnToggleChange += TabsToggleChange;
        GetTargetObj(editor.target);
        AssignAction();
    }

    /// <summary>
    /// Generation of the question list is awaited before the order list is built, and that includes
    /// switching to the first question. Order rows are therefore built while a question is already
    /// current.
    /// </summary>
    public async void GetTargetObj(GameObject obj)
    {
        target = obj;
        module = target.GetComponent<Quiz>();
        quizItem = target.GetComponent<QuizItem>();
        // Clears the engine selection so nothing selected before this panel opened stays selected.
        EngineSelection.Objects = new List<GameObject>();
        await GernerateQuestionItem();
        GernerateOrderItem();
        // Leaves the panel in the tab 0 state: question rows are clickable and order rows are not,
        // matching what TabsToggleChange sets for tab 0.
        questionRoot.GetComponentsInChildren<Button>().ToList().ForEach((item) => item.interactable = true);
        orderRoot.GetComponentsInChildren<Button>().ToList().ForEach((item) => item.interactable = false);
    }
    
    /// <summary>
    /// Appends an empty question and its row. The name is set before AddNewTemplateItem, so the row
    /// label picks it up.
    /// </summary>
    private void AddNewCell()
    {
        QuestionItem newQuestionItem = new QuestionItem();
        module.questionList.Add(newQuestionItem);
        // The count is read after the Add, so with two existing questions the new one is named
        // "Scene 3".
        newQuestionItem.name = "Scene " + editor.module.questionList.Count.ToString();
        AddNewTemplateItem();
        // When the new question is the only one, there is no outgoing question to save or
        // snapshot, so it becomes current directly. Otherwise SwitchQuestion with updateUI true
        // saves and snapshots the previous question first.
        if(module.questionList.Count == 1)
        {
            quizItem.currentQuestion = module.questionList[0];
            currentQuestionItem = quizItem.currentQuestion;
            editor.SetUIByValue();
            OnQuestionChange?.Invoke(currentQuestionItem, -1);
        }
        else
        {
            SwitchQuestion(module.questionList[module.questionList.Count - 1],true);
        }
        EventSystem.current.SetSelectedGameObject(null);
    }
    
    /// <summary>
    /// Makes a copy by baking the source to JSON and feeding the parsed object to a fresh
    /// QuestionItem's Setup. The copy then gets a unique name, is appended, and has its cover
    /// texture downloaded from the copied coverURL.
    /// </summary>
    public void CopyCell(QuestionItem item)
    {
        QuestionItem newQuestionItem = new QuestionItem();
        // When the current question is copied, it is first snapshotted and saved, so the bake
        // includes the latest editor values and cover URL. TakeSnapshot is given isBackground
        // false here, so its callback shows the loading view itself.
        if (currentQuestionItem == item)
        {
            TakeSnapshot(() =>
            {
                SaveJSON(() =>
                {
                    Loading.Instance.ShowSimple();
                    newQuestionItem.Setup(JObject.Parse(currentQuestionItem.Bake().ToString()));
                    // Naming example: copying "Scene 2" gives "Scene 2 (1)". Copying "Scene 2 (1)"
                    // strips back to "Scene 2" and, if "Scene 2 (1)" exists, gives "Scene 2 (2)".
                    newQuestionItem.name = FindUniqueName(currentQuestionItem.name);
                    module.questionList.Add(newQuestionItem);
                    // Both download callbacks add the row and switch to the new question, which is
                    // last in the list. Only the texture callback stores the downloaded texture as
                    // the copy's snapshot.
                    DownloadManager.Instance.Download(newQuestionItem.coverURL, DownloadHandler.DownloadType.Texture, (float progress) => { },
                        (string msg) =>
                        {
                            AddNewTemplateItem();
                            SwitchQuestion(module.questionList[module.questionList.Count - 1],true);
                            EventSystem.current.SetSelectedGameObject(null); // 把 Focus 從 UI 元件移至其他物件上(白底按鈕會停在原地)
                            Loading.Instance.Remove();
                        },
                        (object texObj, string catchFile) =>
                        {
                            Texture2D texture = texObj as Texture2D;
                            newQuestionItem.snapshot = texture;
                            AddNewTemplateItem();
                            SwitchQuestion(module.questionList[module.questionList.Count - 1],true);
                            EventSystem.current.SetSelectedGameObject(null); // 把 Focus 從 UI 元件移至其他物件上(白底按鈕會停在原地)
                            Loading.Instance.Remove();
                        }, true);
                });
            }, false);

        }
        else
        {
            Loading.Instance.ShowSimple();
            newQuestionItem.Setup(JObject.Parse(item.Bake().ToString()));
            newQuestionItem.name = FindUniqueName(item.name);
            module.questionList.Add(newQuestionItem);
            DownloadManager.Instance.Download(newQuestionItem.coverURL, DownloadHandler.DownloadType.Texture, (float progress) => { },
                (string msg) =>
                {
                    AddNewTemplateItem();
                    SwitchQuestion(module.questionList[module.questionList.Count - 1],true);
                    EventSystem.current.SetSelectedGameObject(null); // 把 Focus 從 UI 元件移至其他物件上(白底按鈕會停在原地)
                    OnQuestionChange?.Invoke(currentQuestionItem, -1);
                    Loading.Instance.Remove();
                },
                (object texObj, string catchFile) =>
                {
                    Texture2D texture = texObj as Texture2D;
                    newQuestionItem.snapshot = texture;
                    AddNewTemplateItem();
                    SwitchQuestion(module.questionList[module.questionList.Count - 1],true);
                    EventSystem.current.SetSelectedGameObject(null); // 把 Focus 從 UI 元件移至其他物件上(白底按鈕會停在原地)
                    Loading.Instance.Remove();
                },
                true);
        }
        
    }

    /// <summary>
    /// Binds the new row to the last question in the list, so it must run after that question has
    /// been appended.
    /// </summary>
    private void AddNewTemplateItem()
    {
        QuestionTemplate newTemplate = Instantiate(template, new Vector3(0, 0, 0), Quaternion.identity, questionRoot);
        templatesList.Add(newTemplate);
        // templatesList is kept in the same order as questionList. TakeSnapshot relies on this
        // when it indexes templatesList by question position.
        newTemplate.Setup(this, editor.module.questionList[editor.module.questionList.Count - 1]);
        OnQuestionChange += newTemplate.ChangeColor;
        
        newTemplate.questionName.text = editor.module.questionList[module.questionList.Count - 1].name;
        // Keeps the add button after every row in the layout.
        AddQuestionBtn.gameObject.transform.SetAsLastSibling();
    }
    
    /// <summary>
    /// Builds one row per stored question and fills in empty names by position, so an unnamed
    /// question at index 0 becomes "Scene 1". If any questions exist, the first one is made current
    /// and loaded.
    /// </summary>
    private async Task GernerateQuestionItem()
    {
        for ( int i = 0; i < module.questionList.Count; i++)
        {
            QuestionTemplate newTemplate = Instantiate(template, new Vector3(0, 0, 0), Quaternion.identity, questionRoot);
            templatesList.Add(newTemplate);
            if(string.IsNullOrEmpty(editor.module.questionList[i].name))
            {
                editor.module.questionList[i].name = "Scene " + (i + 1);
            }
            newTemplate.questionName.text = editor.module.questionList[i].name;
            newTemplate.Setup(this, editor.module.questionList[i]);
            OnQuestionChange += newTemplate.ChangeColor;
            AddQuestionBtn.gameObject.transform.SetAsLastSibling();
        }

        if (module.questionList.Count > 0)
        {
            quizItem.currentQuestion = module.questionList[0];
            currentQuestionItem = quizItem.currentQuestion;
            Loading.Instance.ShowSimple();
            // The completion callback sets canSelect on every loaded question and option object to
            // the opposite of previewMode. This makes scene objects unpickable while previewing.
            await quizItem.QuestionSwitch(currentQuestionItem, () => {
                quizItem.questions.ForEach(obj => obj.GetComponent<EngineTag>().canSelect = !previewMode);
                quizItem.options.ForEach(obj => obj.GetComponent<EngineTag>().canSelect = !previewMode);
                editor.SetUIByValue();
                OnQuestionChange?.Invoke(currentQuestionItem, -1);
                Loading.Instance.Remove();
            });
            
        }
    }
    
    /// <summary>
    /// There are three paths. For a different item with a current question, it saves, optionally
    /// snapshots, then switches. For a different item with no current question, it switches without
    /// saving. For the same item, it saves and reloads that item. A null item is passed through to
    /// QuestionSwitch; order mode uses this for Random or missing entries.
    /// </summary>
    public async void SwitchQuestion(QuestionItem item, bool updateUI)
    {
        editor.gameObject.SetActive(!previewMode);
        EngineSelection.Objects = new List<GameObject>();
        if (updateUI)
        {
            // Clears the inspector only when the caller wants the UI rebuilt. Order mode passes
            // false so it can open its own setting panel.
            inspectorWindow.CleanEditor();
        }
        
        if (item != currentQuestionItem)
        {
            if (currentQuestionItem != null)
            {
                SaveJSON(async () =>
                {
                    if (updateUI)
                    {
                        // currentQuestionItem still points at the outgoing question while the
                        // screenshot is taken. TakeSnapshot stores the upload on whatever is
                        // current, so the reassignment must stay inside this callback.
                        TakeSnapshot(async () =>
                        {
                            Loading.Instance.ShowSimple();
                            currentQuestionItem = item;
                            // Removes the outgoing question's objects from the engine selection
                            // before QuestionSwitch replaces them.
                            DeselectAll();
                            await quizItem.QuestionSwitch(item, () =>
                            {
                                quizItem.questions.ForEach(obj => obj.GetComponent<EngineTag>().canSelect = !previewMode);
                                quizItem.options.ForEach(obj => obj.GetComponent<EngineTag>().canSelect = !previewMode);
                                editor.UpdateUI();
                                OnQuestionChange?.Invoke(currentQuestionItem, -1);
                                Loading.Instance.Remove();
                            });
                        }, true);
                    }
                    else
                    {
                        Loading.Instance.ShowSimple();
                        currentQuestionItem = item;
                        DeselectAll();
                        await quizItem.QuestionSwitch(item, () =>
                        {
                            quizItem.questions.ForEach(obj => obj.GetComponent<EngineTag>().canSelect = !previewMode);
                            quizItem.options.ForEach(obj => obj.GetComponent<EngineTag>().canSelect = !previewMode);
                            editor.UpdateUI();
                            Loading.Instance.Remove();
                        });
                    }
                });
            }
            else
            {
                // No previous question exists here, so nothing is saved or snapshotted.
                // SetUIByValue is used instead of UpdateUI.
                Loading.Instance.ShowSimple();
                currentQuestionItem = item;
                await quizItem.QuestionSwitch(item, () =>
                {
                    quizItem.questions.ForEach(obj => obj.GetComponent<EngineTag>().canSelect = !previewMode);
                    quizItem.options.ForEach(obj => obj.GetComponent<EngineTag>().canSelect = !previewMode);
                    editor.SetUIByValue();
                    if (updateUI) OnQuestionChange?.Invoke(currentQuestionItem, -1);
                    Loading.Instance.Remove();
                });
            }
        }
        else
        {
            // Re-selecting the current question still saves the editor values and reloads the
            // question. The delete flow and tab 0 use this path to refresh.
            Loading.Instance.ShowSimple();
            SaveJSON(async () =>
            {
                await quizItem.QuestionSwitch(item, () =>
                {
                    quizItem.questions.ForEach(obj => obj.GetComponent<EngineTag>().canSelect = !previewMode);
                    quizItem.options.ForEach(obj => obj.GetComponent<EngineTag>().canSelect = !previewMode);
                    if (updateUI)
                    {
                        editor.UpdateUI();
                        OnQuestionChange?.Invoke(currentQuestionItem, -1);
                    }
                    Loading.Instance.Remove();
                });
            });
        }
    }
    
    /// <summary>
    /// The -2 branch handles rows bound to a question. The other branch treats template.index as
    /// the row's position in displayList.
    /// </summary>
    public void DelectQuestion(QuestionTemplate template)
    {
        inspectorWindow.CleanEditor();
        if (template.index == -2)
        {
            bool flag = false;
            int n = 0;
            // Fixed entries that point at this question block deletion. Fixed entries pointing
            // elsewhere are skipped. Every other entry counts as a Random slot in n. Example: 2
            // Random slots and allowRandom questions A and B; deleting A leaves n = 2 - 1 = 1 > 0,
            // so deletion is refused.
            foreach (var displayItem in module.displayList)
            {
                if (displayItem.sortType == SortType.Fixed)
                {
                    if (module.questionList[displayItem.index] != template.item)
                        continue;
                    PopupView.ShowSimpleAlarmPopup("EditPage/Module/Quiz/QuestionUsing");
                    return;
                }
                n++;
                flag = true;
            }

            if (flag)
            {
                foreach (var question in module.questionList)
                {
                    if (question.allowRandom && question != template.item)
                        n--;
                }
                // Deleting must leave at least as many allowRandom questions as Random slots. The
                // template being deleted is still in the list at this point, so it is not counted.
                if(n > 0)
                {
                    PopupView.ShowSimpleAlarmPopup("EditPage/Module/Quiz/RandomQuestionLimit");
                    return;
                }
            }
            
            PopupView.ShowAlarmPopup("Msg/DelectWarning", "Generic/TitleWarning", () => {
                // Finds the deleted question's position j. If it were absent, j would equal the
                // count and no entry would be shifted.
                int j = 0;
                for(j = 0; j < module.questionList.Count; j++)
                {
                    if (module.questionList[j] == template.item)
                    {
                        break;
                    }
                }
                // Shifts Fixed references above j down by one so they keep naming the same
                // questions. With [A,B,C] and B deleted, an entry pointing at 2 (C) becomes 1.
                // Random entries hold -1 and are untouched.
                foreach(var displayItem in module.displayList)
                {
                    if (displayItem.index > j)
                        displayItem.index -= 1;
                }
                templatesList.Remove(template);
                // Unsubscribes before Destroy so later OnQuestionChange calls do not reach the
                // destroyed row.
                OnQuestionChange -= template.ChangeColor;
                module.questionList.Remove(template.item);
                Destroy(template.gameObject);
                //更新Copy以後 question item UI的name不同步
                for (int idx = 0; idx < templatesList.Count; idx++)
                {
                    templatesList[idx].questionName.text = templatesList[idx].item.name;
                }

                if(module.questionList.Count > 0)
                {
                    // currentQuestionItem is set before the call, so SwitchQuestion takes its
                    // same-item branch. No snapshot is then taken for the deleted question.
                    currentQuestionItem = module.questionList[0];
                    SwitchQuestion(currentQuestionItem, true);
                }
                else
                {
                    currentQuestionItem = null;
                    editor.SetUIByValue();
                    // With the list empty, both values are null, so this also takes the same-item
                    // branch with a null question.
                    SwitchQuestion(null, true);
                }
                OnQuestionChange?.Invoke(currentQuestionItem, -1);
            }, "Generic/ButtonOk", "Generic/ButtonCancel");
        }
        else
        {
            PopupView.ShowAlarmPopup("Msg/DelectWarning", "Generic/TitleWarning", () => {
                // Keeps each order row's index equal to its displayList position. For rows 0, 1, 2
                // with row 1 deleted, row 2 becomes 1. The deleted row's own index is unchanged,
                // so RemoveAt below still hits its entry.
                foreach (var item in templatesOrderList)
                {
                    if (item.index > template.index)
                        item.index -= 1;
                }
                templatesOrderList.Remove(template);
                OnQuestionChange -= template.ChangeColor;
                module.displayList.RemoveAt(template.index);
                Destroy(template.gameObject);
                SwitchQuestion(null, true);
            }, "Generic/ButtonOk", "Generic/ButtonCancel");
        }



    }
    
    /// <summary>
    /// Runs synchronously: the editor's values are written back only while a question is current,
    /// and then the callback runs immediately. Async lambdas passed in therefore continue after
    /// this returns.
    /// </summary>
    public void SaveJSON(Action callback)
    {
        if (currentQuestionItem != null)
        {
            editor.SaveValue();
        }

        callback?.Invoke();
    }

    /// <summary>
    /// Captures a screenshot at the size from the settings using a temporary ScreenShot object. It
    /// uploads the image as the current question's cover and then runs callback. If the current
    /// question is not in the list, the helper is destroyed and callback is not run.
    /// </summary>
    private void TakeSnapshot(Action callback, bool isBackground = false)
    {
        int width = (int) CurrentSettingData.project_snapshot_size_value.x;
        int height = (int) CurrentSettingData.project_snapshot_size_value.y;
        
        GameObject ScreenShotObj = new GameObject();
        ScreenShot screenShot = ScreenShotObj.gameObject.AddComponent<ScreenShot>();
        Texture2D texture = null;

        float startPos = 0f;
        
        //截圖功能 圖片需會傳
        screenShot.TakeSnapShot(new Vector2(startPos, 0), width, height, (Texture2D tex) =>
        {
            // With isBackground the loading view appears only once the screenshot arrives. The
            // SwitchQuestion caller shows its own loading view after the callback.
            if (isBackground)
            {
                Loading.Instance.ShowSimple();
            }
            texture = tex;
            // Position of the current question; it also indexes templatesList. This local is
            // separate from the tab field of the same name.
            int index = 0;
            for (; index < module.questionList.Count; index++)
            {
                if (module.questionList[index] == currentQuestionItem)
                    break;
            }
            
            if (index == module.questionList.Count)
            {
                Destroy(ScreenShotObj);
                return;
            }
            QuestionImage image = new QuestionImage(User.Instance.userData.user_id);
            // On the first replacement, the existing cover URL is kept in preCoverURL. On later
            // replacements, the current cover is deleted from storage. In both cases the old
            // texture is destroyed before the upload.
            if (currentQuestionItem.snapshot != null)
            {
                if (!string.IsNullOrEmpty(currentQuestionItem.coverURL))
                {
                    if (string.IsNullOrEmpty(currentQuestionItem.preCoverURL))
                    {
                        currentQuestionItem.preCoverURL = currentQuestionItem.coverURL;
                    }
                    else
                    {
                        image.Delect(currentQuestionItem.coverURL, (success) => { }, (errorMsg) => {
                            Debug.LogError("刪除問題物件封面圖失敗 = " + currentQuestionItem.coverURL);
                        });
                    }
                }
                Destroy(currentQuestionItem.snapshot);
            }
            // On success, the new texture, preview and URL replace the old ones. On failure,
            // callback still runs, so a failed upload does not stop the question switch.
            image.Upload(tex, (url) =>
            {
                currentQuestionItem.snapshot = tex;
                templatesList[index].preViewImg.texture = currentQuestionItem.snapshot;
                templatesList[index].preViewImg.color = Color.white;
                currentQuestionItem.coverURL = url;
                callback?.Invoke();
            }, (errorMsg) => {
                callback?.Invoke();
                Debug.LogError("上傳問題物件封面圖失敗 = " + errorMsg);
            });
            // The helper object is destroyed as soon as the upload starts; the upload callbacks do
            // not use it.
            Destroy(ScreenShotObj);
        });
    }

    //放在這段EngineSelection CanvasSelectionDeselectAll 放在設置QuestionCanvasItem的component 之前 會把Selected部分遮冊掉
    //放在後面…GameObject的canvas已經設置好了 gameObject才有被選到部分：在InputManager的OnSelection設置component（gameObject.canvas有值） 否則gameObject.canvas == null
    private void DeselectAll()
    {
        // Each removal reads EngineSelection.Objects, removes the quiz object, and assigns the
        // list back. Objects not in the selection are left alone.
        for (int i = quizItem.questions.Count - 1; i >= 0; i--)
        {
            List<GameObject> objs = EngineSelection.Objects;
            if (objs.Contains(quizItem.questions[i]))
            {
                objs.Remove(quizItem.questions[i]);
                EngineSelection.Objects = objs;
            }
        }
        for (int i = quizItem.options.Count - 1; i >= 0; i--)
        {
            List<GameObject> objs = EngineSelection.Objects;
            if (objs.Contains(quizItem.options[i]))
            {
                objs.Remove(quizItem.options[i]);
                EngineSelection.Objects = objs;
            }
        }
    }

    // Order Control
    private void AddNewOrder()
    {
        // Limits display entries to the number of question rows.
        if(templatesOrderList.Count >= templatesList.Count)
        {
            PopupView.ShowSimpleAlarmPopup("EditPage/Module/Quiz/FixedQuestionLimit");
            return;
        }
        QuestionTemplate newTemplate = Instantiate(template, new Vector3(0, 0, 0), Quaternion.identity, orderRoot);
        templatesOrderList.Add(newTemplate);
        // Numbering follows the highest existing "NO." name, so with NO.1 and NO.3 the new entry
        // is NO.4. GetMaxNumofQuestionTemplate runs before this entry joins displayList, so the
        // new entry's name does not count.
        newTemplate.questionName.text = "NO." + (GetMaxNumofQuestionTemplate() + 1);
        OnQuestionChange += newTemplate.ChangeColor;
        AddOrderBtn.gameObject.transform.SetAsLastSibling();
        //選擇目前question list有， 目前order 尚未設置為fix的・
        DisplayOrder param = new DisplayOrder {name = newTemplate.questionName.text};
        List<int> fixIndexList = new List<int>();
        // A new entry defaults to Fixed on the first non-random question that no display entry
        // references yet. Example: questions 0 and 2 are non-random and an entry already uses 0,
        // so the new entry is Fixed on 2. If none are left, it becomes Random with index -1.
        for (int i = 0; i < module.questionList.Count; ++i)
        {
            if (!module.questionList[i].allowRandom)
            {
                fixIndexList.Add(i);
            }
        }
        for (int i = 0; i < module.displayList.Count; i++)
        {
            if (fixIndexList.Contains(module.displayList[i].index))
            {
                fixIndexList.Remove(module.displayList[i].index);
            }
        }
        if (fixIndexList.Count > 0)
        {
            param.sortType = SortType.Fixed;
            param.index = fixIndexList[0];
        }
        else
        {
            param.sortType = SortType.Random;
            param.index = -1;
        }
        module.displayList.Add(param);
        // The row index is its position, which equals the new entry's displayList position because
        // both lists grew together.
        newTemplate.Setup(this, param, templatesOrderList.Count - 1);
        OpenQuizOrderSetting(newTemplate);
        EventSystem.current.SetSelectedGameObject(null); // 把 Focus 從 UI 元件移至其他物件上(白底按鈕會停在原地)
    }

    private int GetMaxNumofQuestionTemplate()
    {
        int maxNum = 0;
        foreach (var template in module.displayList)
        {
            int num = -1;
            // Names that do not parse after removing "NO." leave num at 0 and never raise the
            // maximum. An empty list therefore yields 0, so the first entry is "NO.1".
            int.TryParse(template.name.Replace("NO.", ""), out num);
            if (num > maxNum)
            {
                maxNum = num;
            }
        }
        return maxNum;
    }

    private void GernerateOrderItem()
    {
        for (int i = 0; i < module.displayList.Count; i++)
        {
            QuestionTemplate newTemplate = Instantiate(template, new Vector3(0, 0, 0), Quaternion.identity, orderRoot);
            templatesOrderList.Add(newTemplate);
            // The stored name is shown through StringExtension.UnicodeToString when
            // ContainsUnicodeFormat reports that format, and as stored otherwise.
            newTemplate.questionName.text = StringExtension.ContainsUnicodeFormat(module.displayList[i].name) ?StringExtension.UnicodeToString(module.displayList[i].name):module.displayList[i].name;
            newTemplate.Setup(this, module.displayList[i], templatesOrderList.Count - 1);
            OnQuestionChange += newTemplate.ChangeColor;
            AddOrderBtn.gameObject.transform.SetAsLastSibling();
        }
        // Refreshes highlighting of all rows once the order rows exist.
        if(module.displayList.Count > 0)
            OnQuestionChange?.Invoke(currentQuestionItem, -1);
    }

    public void OpenQuizOrderSetting(QuestionTemplate item)
    {
        // Passing a null question with a display position lets each row's ChangeColor highlight
        // the order row rather than a question row.
        if (item != null)
            OnQuestionChange?.Invoke(null, item.index);
        else
            OnQuestionChange?.Invoke(null, -1);
        if(item != null)
        {
            // A Fixed entry loads its referenced question. A Random entry or no entry loads none.
            // updateUI is false so the inspector is not cleared before the order setting panel is
            // created.
            if (editor.module.displayList[item.index].sortType == SortType.Fixed)
                SwitchQuestion(editor.module.questionList[editor.module.displayList[item.index].index], false);
            else
                SwitchQuestion(null, false);
        }
        else
        {
            SwitchQuestion(null, false);
        }
        
        inspectorWindow.CreateQuizOrderSetting(module, item);
    }

    /// <summary>
    /// 編輯模式下拉工具 ValueChange方法
    /// </summary>
    private void TabsToggleChange(int _index)
    {
        // Tab 0 is question editing, and tab 1 is preview with the order list. The index check
        // makes repeated events for the active tab do nothing.
        if (_index == 0 && index != _index)
        {
            index = _index;
            previewMode = false;
            inspectorWindow.CleanEditor();
            leftPanelButton.gameObject.SetActive(false);
            rightPanelButton.gameObject.SetActive(true);
            inspectorWindow.ActiveExtInspectorWindowRight();
            questionRoot.GetComponentsInChildren<Button>().ToList().ForEach((item) => item.interactable = true);
            orderRoot.GetComponentsInChildren<Button>().ToList().ForEach((item) => item.interactable = false);
            if (templatesList.Count > 0)
            {
                // Reloads the first question so the editor and canSelect flags reflect previewMode
                // being false again.
                SwitchQuestion(templatesList[0].item, true);
            }
        }
        else if (_index == 1 && index != _index)
        {
            index = _index;
            previewMode = true;
            leftPanelButton.gameObject.SetActive(true);
            rightPanelButton.gameObject.SetActive(false);
            inspectorWindow.DeactiveExtInspectorWindowRight();
            questionRoot.GetComponentsInChildren<Button>().ToList().ForEach((item) => item.interactable = false);
            orderRoot.GetComponentsInChildren<Button>().ToList().ForEach((item) => item.interactable = true);
            if (templatesOrderList.Count > 0)
            {
                OpenQuizOrderSetting(templatesOrderList[0]);
            }
            else
            {
                OpenQuizOrderSetting(null);
            }
        }
    }

    
    private void AssignAction()
    {
        AddQuestionBtn.onClick.AddListener(AddNewCell);
        AddOrderBtn.onClick.AddListener(AddNewOrder);
        // The side buttons switch tabs through the toggles rather than calling TabsToggleChange
        // directly.
        leftPanelButton.onClick.AddListener(() => {
            valvovexTabs.toggles[0].isOn = true;
        });
        rightPanelButton.onClick.AddListener(() => {
            valvovexTabs.toggles[1].isOn = true;
        });
    }

    /// <summary>
    /// Runs when the inspector extent changes; only a false value does anything. It saves the
    /// current question and clears the quiz's loaded questions and options. It drops every
    /// OnQuestionChange subscriber and restores the target's active state from its ObjTag.
    /// </summary>
    public void ExtentClose(bool value)
    {
        if (!value)
        {
            if (currentQuestionItem != null)
            {
                editor.SaveValue();
            }
            quizItem.DelectPreviousOptions();
            quizItem.DelectPreviousQuestions();
            quizItem.currentQuestion = null;
            OnQuestionChange = null;
            if(target != null)
                target.SetActive(target.GetComponent<ObjTag>().active);
        }
    }
    
    // 補足同名scene的判斷
    private string FindUniqueName(string sceneName)
    {
        // isContentIndex guarantees a space just before the last "(", so cutting at that position
        // minus one drops " (n)". "Quiz (3)" becomes "Quiz", and the copy gets the next free "Quiz
        // (n)".
        if (isContentIndex(sceneName))
        {
            int lastBracketPos = sceneName.LastIndexOf('(');
            string originName = sceneName.Substring(0, lastBracketPos - 1);//這邊會有一個空格
            return ApplyUnusedName(originName);
        }
        else
        {
            string originName = sceneName;
            return ApplyUnusedName(originName);
        }
    }

    private bool isContentIndex(string sceneName)
    {
        // Returns true only when the character before the last "(" is a space and the text between
        // the last "(" and the last ")" parses as a non-negative integer. "A (2)" passes, while
        // "A(2)", "A (x)" and "(2)" do not.
        int lastLBracketPos = sceneName.LastIndexOf('(');
        int lastRBracketPos = sceneName.LastIndexOf(')');
        string FilterString = "not correct pattern";
        // A "(" at position 0 has nothing before it, so such names are rejected here.
        if (lastLBracketPos > 0)
        {
            FilterString = sceneName.Substring(lastLBracketPos - 1, 1);
        }
        else
        {
            return false;
        }
        if (sceneName.Contains("(") && sceneName.Contains(")") && sceneName.Contains(" "))
        {
            if (lastLBracketPos != -1 && lastRBracketPos != -1 && FilterString == " ")//排除像是XXXXXX(1)這類的情況
            {
                int num;
                if (int.TryParse(sceneName.Substring(lastLBracketPos + 1, lastRBracketPos - lastLBracketPos - 1), out num))
                {
                    if (num >= 0)
                        return true;
                    else
                        return false;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        else
        {
            return false;
        }

    }
    //給出相對應的名稱，若scene是 originName (1) 且資料夾內已經有scene名稱(1)了 就得到originName (2)以此類推
    private string ApplyUnusedName(string originName)
    {
        // Scans the names once in list order and bumps the number each time the current candidate
        // is found. For ["A", "A (1)", "A (2)"], the candidate goes 1, 2, 3 and "A (3)" is
        // returned.
        int protectVal = 1;
        List<string> AlreadyCopyList = module.questionList.Select(item => item.name).ToList();
        for (int i = 0; i < AlreadyCopyList.Count; i++)
        {
            if (originName + " (" + protectVal.ToString() + ")" == AlreadyCopyList[i])
            {
                protectVal += 1;
            }
        }
        return originName + " (" + protectVal.ToString() + ")";

    }

    private void OnDestroy()
    {
        base.OnDestroy();
        // Removes the two subscriptions made in Setup, so the inspector and tabs stop calling into
        // this destroyed component.
        inspectorWindow.editMediator.OnExtentChange -= ExtentClose;
        valvovexTabs.OnToggleChange -= TabsToggleChange;
    }
}
