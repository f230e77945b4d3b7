/*
 * Edits the currently open project's details and shows a per-object memory chart. Setup copies
 * name and description into the inputs, fills the type title and orientation dropdown, and hands
 * the project to the category panel. It then opens the general or memory tab, and only after that
 * wires the listeners, so its own initial assignments fire no handlers. Name, description and
 * orientation edits go into EngineStatus.currentProjectData as they happen; categories are written
 * back only on OK. The memory tab is built once, on first show, from MemoryRecorder's
 * object-to-megabyte table, and its line is drawn one frame later.
 */
using System.Collections;
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Garmetor.Data;
using Engine;
using HotKey;
using I2.Loc;

public class ProjectInfoPopup : BasicUI
{
    /**
    * Ok Button
    **/
    public Button okBtn;

    /**
    * General Toggle
    **/
    public Toggle basicToggle;
    /// <summary>
    /// Shown on the general tab; OnGeneralToggle and OnUserToggle each set it to the opposite of
    /// memoryContentRoot.
    /// </summary>
    public GameObject basicContentRoot;

    /**
    * Input Field object
    **/
    public InputFieldPlus projectNameInputfieldPlus;
    public InputFieldPlus projectDescribeInputfieldPlus;

    // website tag setting start
    /**
    * Tag setting object
    **/
    public CategorySetting categorySetting;
    // website tag setting end

    /**
	* Reference to TargetImage Link
	*/
    public RawImage targetRawImg;

    /**
    * Target Star
    **/
    public List<GameObject> targetStars;

    /**
    * Target Switch Btn
    **/
    public Button targetSwitchBtn;

    public Text typeTitle;
    /// <summary>
    /// Option i is built from orientation[i], so the value-changed listener can map a selected
    /// index straight back into that list.
    /// </summary>
    public Dropdown orientationDropdown;

    // Memory 測試項目 start
    private bool isMemoryActive = false;
    public Toggle memoryToggle;
    public GameObject memoryContentRoot;
    public UILineRenderer uiLineRenderer;
    /// <summary>
    /// Column label rects in creation order; GenerateLine reads their widths to place each chart
    /// point over its column.
    /// </summary>
    public List<RectTransform> memoryItems;
    public Transform memoryColumnRoot;
    public GameObject memoryColumnItem;

    public Transform memoryRoot;
    public GameObject memoryItem; // Prefab
    // Memory 測試項目 end

    public void Setup(bool memoryPage = false)
    {
        // Hotkeys stay off while the popup exists and are switched back on in OnDestroy.
        HotKeyReader.Instance.allowHotKey = false;

        projectNameInputfieldPlus.text = EngineStatus.currentProjectData.proj_name.UnicodeToString();
        projectDescribeInputfieldPlus.text = EngineStatus.currentProjectData.proj_descr.UnicodeToString();

        UpdateProjTitle();
        GenerateOrientationOption();

        // website tag setting start
        categorySetting.Setup(EngineStatus.currentProjectData);

        // website tag setting end
        OnUserToggle(memoryPage);
        // Setting isOn here fires nothing because AssignAction has not added the listener yet,
        // which is why OnUserToggle is called directly just above.
        memoryToggle.isOn = memoryPage;

        AssignAction();
    }

    private void UpdateProjTitle()
    {
        string type = "";

        // Any other proj_type leaves type empty, so the title ends in " : "; "ar_slam" is shown
        // with the MR label.
        switch (EngineStatus.currentProjectData.proj_type)
        {
            case "ar":
                type = LocalizationManager.GetTranslation("Project/TypeAR");
                break;

            case "vr":
                type = LocalizationManager.GetTranslation("Project/TypeVR");
                break;

            case "ar_slam":
                type = LocalizationManager.GetTranslation("Project/TypeMR");
                break;

            case "hand":
                type = LocalizationManager.GetTranslation("Project/TypeHand");
                break;

            case "mix":
                type = LocalizationManager.GetTranslation("Project/TypeCustom");
                break;
        }

        typeTitle.text = LocalizationManager.GetTranslation("Project/Type") + " : " + type;
    }

    private void GenerateOrientationOption()
    {
        for (int i = 0; i < EngineStatus.currentProjectData.orientation.Count; i++)
        {
            Dropdown.OptionData option = new Dropdown.OptionData();
            option.text = EngineStatus.currentProjectData.orientation[i].width.ToString() +
                " : " +
                EngineStatus.currentProjectData.orientation[i].height.ToString();

            orientationDropdown.options.Add(option);
        }

        // Matching is by reference, so CurrentOrientation is found only if it is one of the list's
        // own objects, not merely one with equal width and height.
        orientationDropdown.value = EngineStatus.currentProjectData.orientation.FindIndex(item => (object)item == (object)EngineStatus.CurrentOrientation);
    }

    private void GenerateMemoryObj()
    {
        int index = 1;

        // Without a MemoryRecorder nothing is built and no line is drawn.
        if (MemoryRecorder.Instance != null)
        {
            foreach (KeyValuePair<GameObject, float> item in MemoryRecorder.Instance.objMemoryDic)
            {
                var spawn = Instantiate(memoryItem); //創造一個 memory item
                spawn.SetActive(true);
                spawn.transform.SetParent(memoryRoot); //設為 root 的子物件

                ObjectMemoryItem objMemoryItem = spawn.GetComponent<ObjectMemoryItem>();
                objMemoryItem.sortText.text = index.ToString();
                objMemoryItem.objNameText.text = item.Key.GetComponent<EngineTag>().ObjectData.generalAttr.obj_name.UnicodeToString();
                objMemoryItem.memoryUsageText.text = item.Value.ToString() + " MB";
                // SetParent keeps world scale by default, so local scale is reset to one after
                // reparenting.
                spawn.transform.localScale = Vector3.one;

                //column spawning
                var columnSpawn = Instantiate(memoryColumnItem); //創造一個 Column item
                columnSpawn.SetActive(true);
                columnSpawn.transform.SetParent(memoryColumnRoot); //設為 root 的子物件
                columnSpawn.GetComponent<Text>().text = index.ToString();
                // Columns are collected in dictionary order, so GenerateLine can pair column i
                // with the i-th entry when it walks the same, unchanged dictionary.
                memoryItems.Add(columnSpawn.GetComponent<RectTransform>());

                index++;
            }

            // 等UI（尤其 ContentSizeFitter）更新後再生成line
            StartCoroutine(WaitForUIUpdate(() =>
            {
                GenerateLine();
            }));
        }
    }

    /// <summary>
    /// Builds an origin point plus one point per recorded object: x is the centre of that object's
    /// column and y is GetHeight of the running memory total. For columns 40 and 60 wide, x runs 0,
    /// 20, 70.
    /// </summary>
    private void GenerateLine()
    {
        int index = 0;
        float width = 0;
        float sum = 0;

        // The array is sized from memoryItems, so the column list needs one rect per dictionary
        // entry for the indices below to stay in range.
        uiLineRenderer.Points = new Vector2[memoryItems.Count + 1];
        uiLineRenderer.Points[0] = Vector2.zero;

        foreach (KeyValuePair<GameObject, float> item in MemoryRecorder.Instance.objMemoryDic)
        {
            if (index == 0)
            {
                uiLineRenderer.Points[index + 1] = new Vector2(memoryItems[index].sizeDelta.x / 2, GetHeight(20, item.Value));
            }
            else
            {
                uiLineRenderer.Points[index + 1] = new Vector2(width + (memoryItems[index - 1].sizeDelta.x + memoryItems[index].sizeDelta.x) / 2, GetHeight(20, sum + item.Value));
            }

            width = uiLineRenderer.Points[index + 1].x;
            sum += item.Value;
            
            index++;
        }
    }

    /// <summary>
    /// Values under 10 rise linearly from 0 to height, and each doubling band after that (10–20,
    /// 20–40, 40–80 and so on) adds one more height, interpolated linearly inside the band. With
    /// height 20 and value 50, the loop stops at 80 with unitCount 3, memorySize halves to 40, and
    /// the result is 3·20 + (10/40)·20 = 65.
    /// </summary>
    private float GetHeight(float height, float value)
    {
        int unitCount = 1;
        int memorySize = 20;

        while (memorySize < value)
        {
            memorySize = memorySize * 2;
            unitCount++;
        }
        memorySize = memorySize / 2;
        unitCount = unitCount / 1;

        if (value < 10)
        {
            return (value / memorySize) * height;
        }
        else
        {
            return (unitCount * height) + ((value - memorySize) / memorySize) * height;
        }
    }

    private void AssignAction()
    {
        okBtn.onClick.AddListener(OnOk);
        basicToggle.onValueChanged.AddListener(OnGeneralToggle);
        memoryToggle.onValueChanged.AddListener(OnUserToggle);
        targetSwitchBtn.onClick.AddListener(SwitchTarget);
        orientationDropdown.onValueChanged.AddListener((value) =>
        {
            EngineStatus.CurrentOrientation = EngineStatus.currentProjectData.orientation[value];
        });
        projectNameInputfieldPlus.onValueChanged.AddListener((value) =>
        {
            // website add project name & project describe start
            EngineStatus.currentProjectData.proj_name = value;

            // The name-change event is raised on every edit, but only when something subscribes to
            // it.
            if (EngineStatus.OnPtojectNameChange != null)
            {
                EngineStatus.OnPtojectNameChange();
            }
            // website add project name & project describe end
        });

        // website add project name & project describe start
        projectDescribeInputfieldPlus.onValueChanged.AddListener((value) =>
        {
            EngineStatus.currentProjectData.proj_descr = value;
        });
        // website add project name & project describe end
    }

    private void OnGeneralToggle(bool value)
    {
        basicContentRoot.SetActive(value);
        memoryContentRoot.SetActive(!value);
    }

    private void OnUserToggle(bool value)
    {
        memoryContentRoot.SetActive(value);
        basicContentRoot.SetActive(!value);

        // The memory tab is built only the first time it becomes visible; later toggles only show
        // or hide it, so rows are not created again.
        if (!isMemoryActive && memoryContentRoot.activeInHierarchy)
        {
            isMemoryActive = true;

            GenerateMemoryObj(); // 創造 memory item, 位於 memory root 之下
        }
    }

    private void SwitchTarget()
    {
        SelectPopup selectPopup = UICreator.Instance.CreateView("Popup/SelectPopup", ViewLayer.TopLayer, true) as SelectPopup;

        List<string> filterList = new List<string> { "target" };

        selectPopup.SetUp(filterList, null, new List<GameObject>(), (unitData) =>
        {
            if (unitData != null)
            {
                TargetData targetData = unitData as TargetData;

                // scenes[0] is read unconditionally, so the project needs at least one scene. With
                // project [A, B] and scene [B], picking C gives [A, C] and [C]; with an empty
                // scene list the id is appended to both lists.
                if (EngineStatus.currentProjectData.scenes[0].target_ids.Count == 0)
                {
                    EngineStatus.currentProjectData.scenes[0].target_ids.Add(targetData.target_id);
                    EngineStatus.currentProjectData.target_ids.Add(targetData.target_id);
                }
                else
                {
                    int targetIndex = EngineStatus.currentProjectData.target_ids.FindIndex(s => s == EngineStatus.currentProjectData.scenes[0].target_ids[0]);
                    if (targetIndex != -1)
                    {
                        EngineStatus.currentProjectData.target_ids[targetIndex] = targetData.target_id;
                    }

                    EngineStatus.currentProjectData.scenes[0].target_ids[0] = targetData.target_id;
                }

                if (EngineObject.targetObj != null)
                {
                    // The sprite is destroyed separately because destroying the GameObject does
                    // not free a Sprite made with Sprite.Create.
                    UnityEngine.Object.Destroy(EngineObject.targetObj.GetComponent<SpriteRenderer>().sprite);
                    UnityEngine.Object.Destroy(EngineObject.targetObj);
                }

                GameObject targetObj = new GameObject("Target");
                SpriteRenderer sr = targetObj.AddComponent<SpriteRenderer>();
                sr.material = new Material(Shader.Find("Garmetor/EngineGizmo"));
                targetObj.transform.SetParent(EngineMain.Instance.transform);
                // A 90-degree turn about X lays the sprite flat instead of upright.
                targetObj.transform.localRotation = Quaternion.Euler(90, 0, 0);
                EngineObject.targetObj = targetObj;

                // With no image URL the new target object gets no sprite and the stars keep their
                // previous state.
                if (!string.IsNullOrEmpty(targetData.image_url))
                {
                    DownloadManager.Instance.Download(targetData.image_url,
                              DownloadHandler.DownloadType.Texture,
                              (progress) =>
                              {

                              },
                              (errorMsg) =>
                              {
                                  LogFile.Instance.WriteLog("Error(2) : " + errorMsg, true);

                              },
                              (tex, errorMsg) =>
                              {
                                  Texture2D texture = tex as Texture2D;
                                  targetRawImg.texture = texture;

                                  Sprite sprite;
                                  sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                                  sr.sprite = sprite;
                              });

                    // One star lit per point of the target's score, the others off.
                    for (int i = 0; i < targetStars.Count; i++)
                    {
                        targetStars[i].SetActive(i < targetData.reco_score);
                    }
                }
            }
        }, cropObj =>
        { });
    }

    /**
    * OnOk Button Callback
    **/
    private void OnOk()
    {
        // Only categories are copied back here; the other fields were already written by their
        // listeners.
        categorySetting.UpdateDate(ref EngineStatus.currentProjectData); // website tag setting

        ClosePopup();
    }

    /**
    * Close Popup
    **/
    private void ClosePopup()
    {
        Dispose();
    }

    private void OnDestroy()
    {
        HotKeyReader.Instance.allowHotKey = true;
        okBtn.onClick.RemoveListener(OnOk);
        basicToggle.onValueChanged.RemoveListener(OnGeneralToggle);
        memoryToggle.onValueChanged.RemoveListener(OnUserToggle);
    }

    /// <summary>
    /// GenerateMemoryObj runs GenerateLine through this, so column sizeDelta values are final
    /// before they are read.
    /// </summary>
    private IEnumerator WaitForUIUpdate(Action callback)
    {
        yield return null; // 等一幀，讓 Unity 有機會重建 Layout
        callback();
    }
}
