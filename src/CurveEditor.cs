/*
 * Editor panel for the EngineBezierCellGroup on the first selected object. Start binds that group,
 * builds one CurveFollowerItem row for each scene object whose BezierFollower uses the same curve,
 * and wires the toggles and buttons. The bezierFollowers list is the shared state here. The
 * progress drag handle, play, reset and Update all push a 0–1 progress value to every follower in
 * it through SetProgress. The group's OnCellUpdate event rebuilds the rows. OnDestroy
 * unsubscribes, restores Move mode and click selection, and returns the followers to progress 0.
 */
using UnityEngine.UI;
using UnityEngine;
using Engine;
using System.Collections.Generic;
using UnityEngine.Events;
using System.Threading.Tasks;
using Garmetor.Data;
using System.Linq;
using System;

// Implements functionality for bezier curves, including interactive point editing
// Handles path following, animation playback, and visual representation of curves
public class CurveEditor : CanFoldEditor
{
    /// <summary>
    /// Row widgets for the followers; UpdateUI destroys and recreates all of them on every rebuild.
    /// </summary>
    public List<CurveFollowerItem> curveFollowerItems;
    /// <summary>
    /// Shared with each CurveFollowerItem, whose delete button removes its follower from this list;
    /// only followers still in it are driven by playback.
    /// </summary>
    public List<BezierFollower> bezierFollowers;
    public Image progressImg;
    public ProgressDragItem progressDragItem;
    /// <summary>
    /// Set in GetTargetObj; stays null when Start returns early.
    /// </summary>
    EngineBezierCellGroup engineBezierCellGroup;

    public Toggle addToggle;
    public Toggle deleteToggle;
    public Toggle moveToggle;
    public Toggle cycleToggle;

    public InputField cellInputField;
    public Button addStartBtn;
    public Button addEndBtn;
    public Button resetBtn;
    public Button playBtn;
    public Sprite playImg;
    public Sprite pauseImg;

    public GameObject followerRoot;
    public CurveFollowerItem sample;
    public Button SelectBtn;
    int index;
    /// <summary>
    /// True while Update advances the timer; toggled by playBtn, cleared by resetBtn.
    /// </summary>
    bool isPlay;
    /// <summary>
    /// Playback progress, kept in the range 0 to below 1 by the wrap in Update.
    /// </summary>
    float timer;
    protected override void Start()
    {
        base.Start();

        // Returns before anything is bound or subscribed, so the panel has no target in that case.
        if (EngineSelection.Objects[0] == null)
        {
            return;
        }

        // GetTargetObj must run first, because UpdateUI reads engineBezierCellGroup and the lists
        // it creates.
        GetTargetObj();
        UpdateUI();
        AssignAction();
    }

    /// <summary>
    /// Fetches target object and subscribes to its cell updates
    /// </summary>
    void GetTargetObj()
    {
        engineBezierCellGroup = EngineSelection.Objects[0].GetComponent<EngineBezierCellGroup>();

        bezierFollowers = new List<BezierFollower>();
        curveFollowerItems = new List<CurveFollowerItem>();
        index = engineBezierCellGroup.cells.Count - 1;

        engineBezierCellGroup.isSelect = true;
        // Every later cell change rebuilds the rows; OnDestroy removes this handler.
        engineBezierCellGroup.OnCellUpdate += UpdateUI;
    }

    /// <summary>
    /// Updates all UI
    /// </summary>
    void UpdateUI()
    {
        // Rows are destroyed back to front before the list is replaced, so no stale row survives a
        // rebuild.
        for (int i = curveFollowerItems.Count - 1; i >= 0; i--)
        {
            Destroy(curveFollowerItems[i].gameObject);
        }
        curveFollowerItems = new List<CurveFollowerItem>();

        // On rebuilds after AssignAction, a changed value here also fires the cycleToggle
        // listener, which forwards it to CycleSwitch.
        cycleToggle.isOn = engineBezierCellGroup.bezierCurve.isCycle;
        cellInputField.text = engineBezierCellGroup.cells.Count.ToString();

        // bezierFollowers is not cleared first; a follower already in the list is not added again
        // while the UI items are rebuilt.
        foreach (EngineTag engineTag in EngineObject.objects)
        {
            // A follower is matched by reference to the same bezierCurve object, not by position
            // or name.
            if (engineTag.GetComponent<BezierFollower>() != null && engineTag.GetComponent<BezierFollower>().bezierCurve == engineBezierCellGroup.bezierCurve)
            {
                if (!bezierFollowers.Contains(engineTag.GetComponent<BezierFollower>()))
                {
                    bezierFollowers.Add(engineTag.GetComponent<BezierFollower>());
                }
                // A row is generated for each match, even when its follower was already in the
                // list.
                GenerateFollowerItem(engineTag.gameObject);
            }
        }
    }

    /// <summary>
    /// Adds onClick events
    /// </summary>
    void AssignAction()
    {
        // Keeps bezierFollowers in step with scene deletions; unsubscribed in OnDestroy.
        EngineObject.OnRemoveItem += RemoveList;
        cycleToggle.onValueChanged.AddListener((value) =>
        {
            engineBezierCellGroup.CycleSwitch(value);
        });

        // Adds a new control point before the start of the curve, modifying the curve's shape without changing its direction from start
        addStartBtn.onClick.AddListener(() =>
        {
            // The new cell goes one unit from the first cell toward its preVector, with a scale of
            // a quarter of the two handle magnitudes. Example: pos (0,0,0) and preVector (0,0,-3)
            // give tempDir (0,0,-1) and a new cell at (0,0,-1). A preVector magnitude of 3 and a
            // nextVector magnitude of 5 give a scale of Vector3.one * 2.
            var tempDir = (engineBezierCellGroup.cells[0].bezierCell.preVector - engineBezierCellGroup.cells[0].bezierCell.pos).normalized;
            engineBezierCellGroup.AddCell(engineBezierCellGroup.cells[0].bezierCell.pos + tempDir, engineBezierCellGroup.cells[0].transform.rotation, Vector3.one * (engineBezierCellGroup.cells[0].bezierCell.preVector.magnitude + engineBezierCellGroup.cells[0].bezierCell.nextVector.magnitude) / 4, engineBezierCellGroup.cells[0].transform.rotation.eulerAngles, 0);

            // The start of the curve has moved, so each follower is placed on the new start point,
            // keeping its own shiftPos and shiftRotate offsets.
            foreach (BezierFollower bezierFollower in bezierFollowers)
            {
                bezierFollower.gameObject.transform.SetPositionAndRotation(engineBezierCellGroup.bezierCurve.GetBezierCurvePoint(0) + bezierFollower.shiftPos, engineBezierCellGroup.bezierCurve.GetBezierCurveRotation(0) * bezierFollower.shiftRotate);
            }
        });

        // Similar to addStartBtn
        addEndBtn.onClick.AddListener(() =>
        {
            // The same placement, but toward the last cell's nextVector, with -1 as the final
            // argument. Followers are not repositioned here.
            var tempDir = (engineBezierCellGroup.cells[engineBezierCellGroup.cells.Count - 1].bezierCell.nextVector - engineBezierCellGroup.cells[engineBezierCellGroup.cells.Count - 1].bezierCell.pos).normalized;
            engineBezierCellGroup.AddCell(engineBezierCellGroup.cells[engineBezierCellGroup.cells.Count - 1].bezierCell.pos + tempDir, engineBezierCellGroup.cells[engineBezierCellGroup.cells.Count - 1].transform.rotation, Vector3.one * (engineBezierCellGroup.cells[engineBezierCellGroup.cells.Count - 1].bezierCell.preVector.magnitude + engineBezierCellGroup.cells[engineBezierCellGroup.cells.Count - 1].bezierCell.nextVector.magnitude) / 4, engineBezierCellGroup.cells[engineBezierCellGroup.cells.Count - 1].transform.rotation.eulerAngles, -1);
        });
        // The mode toggles act only when switched on. Move is the only mode that turns
        // ClickSelect.allowClick back on.
        addToggle.onValueChanged.AddListener((value) =>
        {
            if (value)
            {
                engineBezierCellGroup.modifyType = EngineBezierCellGroup.ModifyType.Add;
                ClickSelect.allowClick = false;
            }
        });
        deleteToggle.onValueChanged.AddListener((value) =>
        {
            if (value)
            {
                engineBezierCellGroup.modifyType = EngineBezierCellGroup.ModifyType.Delete;
                ClickSelect.allowClick = false;
            }
        });
        moveToggle.onValueChanged.AddListener((value) =>
        {
            if (value)
            {
                engineBezierCellGroup.modifyType = EngineBezierCellGroup.ModifyType.Move;
                ClickSelect.allowClick = true;
            }
        });

        SelectBtn.onClick.AddListener(SelectResBtnClick);

        // Dragging the handle sets every follower directly. While paused, Update also copies the
        // handle value into the timer.
        progressDragItem.OnDrag += (value) =>
        {
            foreach(var bezierFollower in bezierFollowers)
            {
                bezierFollower.SetProgress(value);
            }
        };
        // Starting play first pushes the current timer to the fill image, the handle and the
        // followers, so that all of them agree before Update advances it.
        playBtn.onClick.AddListener(() =>
        {
            if (!isPlay)
            {
                isPlay = true;
                playBtn.image.sprite = pauseImg;

                progressImg.fillAmount = timer;
                progressDragItem.SetProgress(timer);

                foreach (var bezierFollower in bezierFollowers)
                {
                    bezierFollower.SetProgress(timer);
                }
            }
            else
            {
                playBtn.image.sprite = playImg;
                isPlay = false;
            }
        });
        // Reset stops playback and returns the timer, fill, handle, followers and play icon to the
        // start.
        resetBtn.onClick.AddListener(() =>
        {
            isPlay = false;
            timer = 0;

            progressImg.fillAmount = timer;
            progressDragItem.SetProgress(timer);

            foreach (var bezierFollower in bezierFollowers)
            {
                bezierFollower.SetProgress(timer);
            }
            playBtn.image.sprite = playImg;
        });
    }

    /// <summary>
    /// Removes the transform from the path if the user deletes the object in scene
    /// </summary>
    void RemoveList (EngineTag tag, bool record = true)
    {
        // Only the follower list changes here; its row stays until the next UpdateUI rebuild.
        if (tag.gameObject.GetComponent<BezierFollower>() != null)
        {
            var bezierFollower = tag.gameObject.GetComponent<BezierFollower>();
            if (bezierFollowers.Contains(bezierFollower))
            {
                bezierFollowers.Remove(bezierFollower);
            }
        }
    }
    void Update()
    {
        // Pressing LeftCommand or LeftAlt saves the current mode in tempModifyType and switches to
        // Add. Releasing the key restores the saved mode below.
        if(Input.GetKeyDown(KeyCode.LeftCommand) || Input.GetKeyDown(KeyCode.LeftAlt))
        {
            engineBezierCellGroup.tempModifyType = engineBezierCellGroup.modifyType;
            addToggle.isOn = true;
            ClickSelect.allowClick = false;
        }

        if (Input.GetKeyUp(KeyCode.LeftCommand) || Input.GetKeyUp(KeyCode.LeftAlt))
        {
            // Each case turns the matching toggle back on and restores the click rule that goes
            // with that mode.
            switch(engineBezierCellGroup.tempModifyType)
            {
                case EngineBezierCellGroup.ModifyType.Add:
                    addToggle.isOn = true;
                    ClickSelect.allowClick = false;
                    break;
                case EngineBezierCellGroup.ModifyType.Delete:
                    deleteToggle.isOn = true;
                    ClickSelect.allowClick = false;
                    break;
                case EngineBezierCellGroup.ModifyType.Move:
                    moveToggle.isOn = true;
                    ClickSelect.allowClick = true;
                    break;
            }
        }

        if(isPlay)
        {
            // The progress step is deltaTime divided by curveLength, so one lap takes curveLength
            // seconds. Example: curveLength 4 and deltaTime 0.02 give 0.005 per frame. The loop
            // then wraps an overshoot, so 1.003 becomes 0.003.
            timer += Time.deltaTime / engineBezierCellGroup.bezierCurve.curveLength;
            while (timer >= 1)
            {
                timer -= 1;
            }
            progressImg.fillAmount = timer;
            progressDragItem.SetProgress(timer);

            foreach (var bezierFollower in bezierFollowers)
            {
                bezierFollower.SetProgress(timer);
            }
        }
        else
        {
            // While paused, the drag handle is the source, and the timer follows it so that play
            // resumes from the dragged point.
            progressImg.fillAmount = progressDragItem.GetProgress();
            timer = progressImg.fillAmount;
        }

        // This runs every frame in both states, so the followers always sit at the current timer.
        foreach (var bezierFollower in bezierFollowers)
        {
            bezierFollower.SetProgress(timer);
        }
    }

    /// <summary>
    /// Presents resources to user and spawn chosen object along the path
    /// </summary>
    void SelectResBtnClick()
    {
        // Candidates are scene objects that do not yet follow any curve, excluding the listed main
        // types.
        List<GameObject> gameObjects = EngineObject.objects.Where(
        item => item.gameObject.GetComponent<BezierFollower>() == null &&
        item.ObjectData.resourceData.main_type != "audio" &&
        item.ObjectData.resourceData.main_type != "module" &&
        item.ObjectData.resourceData.main_type != "curve" &&
        item.ObjectData.resourceData.main_type != "curve_cell" &&
        item.ObjectData.resourceData.main_type != "scene"
        ).Select(item => item.gameObject).ToList();

        SelectPopup popup = UICreator.Instance.CreateView("Popup/SelectPopup", ViewLayer.PopupLayer) as SelectPopup;
        List<string> m = new List<string>();
        m.Add ("video");
        m.Add ("image");
        m.Add ("model");
        m.Add ("text");
        m.Add ("light");
        // The first callback gets a resource to instantiate, and null means nothing was chosen.
        // The second callback gets an existing scene object.
        popup.SetUp(m, null, gameObjects, async (unitData) =>
        {
            if (unitData == null)
            {
                return;
            }
            GenerateFollowerItem(await CreatObj(unitData));
        }, (obj) => {
            // An existing object is moved to the first cell and given a follower with period 1. It
            // is not reparented, unlike objects made by CreatObj.
            obj.transform.position = engineBezierCellGroup.cells[0].transform.position;

            var bezierFollower = obj.AddComponent<BezierFollower>();
            bezierFollower.period = 1f;
            bezierFollower.SetUp(engineBezierCellGroup.bezierCurve);

            GenerateFollowerItem(obj);
            bezierFollowers.Add(bezierFollower);
        });
    }

    /// <summary>
    /// Shows the loading indicator while the resource is built at the first cell's pose. The object
    /// is registered in the hierarchy and the project, parented under the curve group, and given a
    /// follower with period 1. Each step runs only after the awaited ObjFactory.Create completes.
    /// </summary>
    async Task<GameObject> CreatObj(UnitData unitData)
    {
        Loading.Instance.ShowSimple();

        EditMediator editMediator = MainMono.Instance.currentState.basicMediator as EditMediator;

        var objData = DataHelper.Instance.GetEmptyObjectData3D(unitData as ResourceData, engineBezierCellGroup.cells[0].transform.position, engineBezierCellGroup.cells[0].transform.rotation, Vector3.one, engineBezierCellGroup.cells[0].transform.rotation.eulerAngles);
        // The parent id in the data matches the SetParent call further down.
        objData.generalAttr.obj_parent_id = engineBezierCellGroup.gameObject.GetComponent<ObjTag>().obj_id;
        editMediator.AddObjectToHierarchy(Mode.Mode3D, objData);

        GameObject obj = new GameObject();
        await ObjFactory.Instance.Create(objData, obj);

        if (obj == null)
        {
            LogFile.Instance.WriteLog("Object Create Failed", true);
        }
        else
        {
            EngineObject.AddEngineTag(obj, objData, ObjectType.Type3D);
        }

        editMediator.CombineHierarchyDataWithObject(Mode.Mode3D, objData, obj);
        editMediator.AddObjectToProject(objData);

        // The true argument keeps the world pose from the first cell while reparenting.
        obj.transform.SetParent(engineBezierCellGroup.gameObject.transform, true);

        var bezierFollower = obj.AddComponent<BezierFollower>();
        bezierFollower.period = 1f;
        bezierFollower.SetUp(engineBezierCellGroup.bezierCurve);

        Loading.Instance.Remove();
        // The follower joins the driven list here; the caller then adds its row.
        bezierFollowers.Add(bezierFollower);
        return obj;
    }

    /// <summary>
    /// Creates the item showing the resource attached to it
    /// </summary>
    void GenerateFollowerItem(GameObject gameObject)
    {
        followerRoot.SetActive(true);
        // SetActive(true) makes the clone visible whatever the template's own active state.
        var followerItem = Instantiate(sample, followerRoot.transform);
        followerItem.gameObject.SetActive(true);
        followerItem.SetUp(this, gameObject);
        curveFollowerItems.Add(followerItem);
    }

    void OnDestroy()
    {
        base.OnDestroy();
        if (engineBezierCellGroup != null)
        {
            // Leaves the group in Move mode with click selection on, so add or delete mode does
            // not outlive the panel.
            engineBezierCellGroup.modifyType = EngineBezierCellGroup.ModifyType.Move;
            ClickSelect.allowClick = true;
            engineBezierCellGroup.OnCellUpdate -= UpdateUI;
        }
        EngineObject.OnRemoveItem -= RemoveList;

        // The null check skips followers whose objects have been destroyed in the meantime.
        foreach(var bezierFollower in bezierFollowers)
        {
            if(bezierFollower != null)
            {
                bezierFollower.SetProgress(0);
            }
        }
    }
}
