/*
 * One row in the curve editor's follower list, bound by SetUp to a CurveEditor and to the
 * BezierFollower on a target object. SetUp fills the widgets from the follower (name, period, type
 * icon, loop and trigger settings, trigger object) and only then adds listeners that write edits
 * straight back to the follower. Trigger dropdown index 0 shows the loop dropdown, and index 1
 * shows a resource button. That button opens a popup to pick or create the object whose obj_id
 * becomes triggerID. Deleting the row removes the follower from the editor's shared list and
 * destroys both.
 */
using UnityEngine;
using UnityEngine.UI;
using Engine;
using System.Collections.Generic;
using Garmetor.Data;
using UnityEngine.Events;
using System;
using System.Threading.Tasks;
using System.Collections;
using System.Linq;

// Allows users to configure bezier followers (objects moving along curves), including loop settings and triggers
public class CurveFollowerItem : MonoBehaviour
{
    /// <summary>
    /// Used to remove the follower from its shared list and to invoke its reset button.
    /// </summary>
    public CurveEditor editor;
    public BezierFollower bezierFollower;
    /// <summary>
    /// UpdateIcon reads indices 0 to 15, so the list needs at least 16 textures.
    /// </summary>
    public List<Texture> iconList;
    public RawImage typeIcon;
    public Button deleteBtn;
    public Button moreBtn;
    public Button pathResetBtn;
    public GameObject detailRoot;
    public Button closeDetailBtn;

    public InputField speedInputField;
    public Dropdown triggerTypeDropdown;
    public Dropdown loopTypeDropdown;
    public Button resBtn;
    public RawImage resTypeBtn;
    public Text resText;

    public Text resourceName;

    /// <summary>
    /// Initializes setup with values from target object
    /// </summary>
    public void SetUp(CurveEditor _editor, GameObject target)
    {
        // bezierFollower must be set before UpdateUI reads it. UpdateUI runs before AddListener so
        // that setting the dropdown values and the input text does not fire the handlers, one of
        // which would clear triggerID.
        editor = _editor;
        bezierFollower = target.GetComponent<BezierFollower>();

        UpdateUI(target);
        AddListener();
    }

    /// <summary>
    /// Updates UI based on target object
    /// </summary>
    void UpdateUI(GameObject target)
    {
        resourceName.text = target.name;

        speedInputField.text = bezierFollower.period.ToString();
        UpdateIcon(typeIcon, target.GetComponent<ObjTag>().objectData.resourceData);

        // loop true maps to index 0, and false to index 1.
        loopTypeDropdown.value = bezierFollower.loop ? 0 : 1;
        triggerTypeDropdown.value = bezierFollower.triggerType == BezierFollower.TriggerType.Direct ? 0 : 1;
        // The loop choice is visible only for index 0, and the resource button only for index 1.
        loopTypeDropdown.gameObject.SetActive(triggerTypeDropdown.value == 0);
        resBtn.gameObject.SetActive(triggerTypeDropdown.value == 1);

        // All scene objects are scanned for triggerID. With no match, resText and resTypeBtn keep
        // their current content.
        if (bezierFollower.triggerType == BezierFollower.TriggerType.Click)
        {
            foreach (var focusTarget in EngineObject.objects)
            {
                if (focusTarget.ObjectData.generalAttr.obj_id == bezierFollower.triggerID)
                {
                    resText.text = StringExtension.UnicodeToString(focusTarget.ObjectData.generalAttr.obj_name);
                    UpdateIcon(resTypeBtn, focusTarget.ObjectData.resourceData);
                }
            }
        }
        
    }

    /// <summary>
    /// Adds onClick, drag, and select events
    /// </summary>
    void AddListener()
    {
        deleteBtn.onClick.AddListener(() =>
        {
            // Removing the follower from the list first stops the editor from driving it. Destroy
            // then removes only the component, not the target object, before the row itself goes.
            editor.bezierFollowers.Remove(bezierFollower);
            Destroy(bezierFollower);
            Destroy(gameObject);
        });
        closeDetailBtn.onClick.AddListener(() =>
        {
            detailRoot.SetActive(false);
        });
        moreBtn.onClick.AddListener(() =>
        {
            detailRoot.SetActive(true);
            // The callback runs one frame later, after detailRoot is active. It resets the local y
            // to -60 and then raises it by however far the world y falls below 176. Example: a
            // world y of 150 gives a local y of -60 + 26 = -34.
            StartCoroutine(WaitForUIUpdate(() =>
            {
                //Prevent UI display issues at boundaries
                detailRoot.transform.localPosition = new Vector3(detailRoot.transform.localPosition.x, -60, detailRoot.transform.localPosition.z);
                //Boundaries of Inspector
                detailRoot.transform.localPosition = new Vector3(detailRoot.transform.localPosition.x, -60 + (detailRoot.transform.position.y < 176 ? 176 - detailRoot.transform.position.y : 0), detailRoot.transform.localPosition.z);
            }));
        });
        // Text that parses is applied while typing, and anything else is ignored until editing
        // ends.
        speedInputField.onValueChanged.AddListener(value =>
        {
            var temp = bezierFollower.period;
            if (float.TryParse(value, out temp))
            {
                if (bezierFollower.period != temp)
                bezierFollower.period = temp;
            }
        });
        // At the end of editing, unparsable text is replaced by the current period. Example:
        // typing "abc" while period is 1 puts "1" back in the field.
        speedInputField.onEndEdit.AddListener(value =>
        {
            var temp = bezierFollower.period;
            if (float.TryParse(value, out temp))
            {
                if (bezierFollower.period != temp)
                {
                    bezierFollower.period = temp;
                    return;
                }
            }
            else
            {
                speedInputField.text = bezierFollower.period.ToString();
            }
        });
        // Any change of trigger type turns looping off, also through loopTypeDropdown index 1, and
        // clears triggerID. Choosing index 1 opens the picker at once.
        triggerTypeDropdown.onValueChanged.AddListener((value) =>
        {

            bezierFollower.loop = false;
            loopTypeDropdown.value = 1;
            bezierFollower.triggerType = (BezierFollower.TriggerType)value;
            loopTypeDropdown.gameObject.SetActive(value == 0);
            resBtn.gameObject.SetActive(value == 1);
            bezierFollower.triggerID = "";
            if (value == 1)
            {
                SelectResBtnClick();
            }
        });
        loopTypeDropdown.onValueChanged.AddListener((value) =>
        {
            bezierFollower.loop = value == 0;
        });
        // Resets every follower through the editor, then puts this follower at the curve start
        // with the inverse of the start rotation.
        pathResetBtn.onClick.AddListener(() =>
        {
            editor.resetBtn.onClick.Invoke();
            bezierFollower.gameObject.transform.SetPositionAndRotation(bezierFollower.bezierCurve.GetBezierCurvePoint(0), Quaternion.Inverse(bezierFollower.bezierCurve.GetBezierCurveRotation(0)));
        });
        resBtn.onClick.AddListener(SelectResBtnClick);
    }

    /// <summary>
    /// Picks a texture index from main_type and sub_type. Example: image with gif gives 1, video
    /// with youtube gives 3, and an unlisted main_type gives 15. A module or empty type whose
    /// sub_type is not listed leaves the texture unchanged.
    /// </summary>
    void UpdateIcon(RawImage target, ResourceData resourceData)
    {
        switch (resourceData.main_type)
        {
            case "image":
                if (resourceData.sub_type == "gif")
                {
                    target.texture = iconList[1];
                }
                else
                {
                    target.texture = iconList[0];
                }

                break;
            case "video":
                if (resourceData.sub_type == "youtube")
                {
                    target.texture = iconList[3];
                }
                else
                {
                    target.texture = iconList[2];
                }

                break;
            case "audio":
                target.texture = iconList[4];
                break;
            case "model":
                target.texture = iconList[5];
                break;
            case "text":
                target.texture = iconList[6];
                break;
            case "light":
                target.texture = iconList[7];
                break;
            case "camera":
                target.texture = iconList[8];
                break;
            case "module":
            case "empty":
                if (resourceData.sub_type == "point_card")
                {
                    target.texture = iconList[9];
                }
                else if (resourceData.sub_type == "scratch_card")
                {
                    target.texture = iconList[10];
                }

                if (resourceData.sub_type == "quiz")
                {
                    target.texture = iconList[11];
                }
                else if (resourceData.sub_type == "iot")
                {
                    target.texture = iconList[12];
                }
                else if (resourceData.sub_type == "information_displayer")
                {
                    target.texture = iconList[13];
                }
                else if (resourceData.sub_type == "bezier")
                {
                    target.texture = iconList[14];
                }
                break;
            default:
                target.texture = iconList[15];
                break;
        }
    }

    /// <summary>
    /// Presents the resources in scene to user and change icon accordingly
    /// </summary>
    void SelectResBtnClick()
    {
        // Unlike the editor's own picker, objects that already follow a curve are allowed here.
        List<GameObject> gameObjects = EngineObject.objects.Where(
        item => item.ObjectData.resourceData.main_type != "audio" &&
        item.ObjectData.resourceData.main_type != "module" &&
        item.ObjectData.resourceData.main_type != "curve" &&
        item.ObjectData.resourceData.main_type != "curve_cell" &&
        item.ObjectData.resourceData.main_type != "scene"
        ).Select(item => item.gameObject).ToList();

        SelectPopup popup = UICreator.Instance.CreateView("Popup/SelectPopup", ViewLayer.PopupLayer) as SelectPopup;
        List<string> m = new List<string>();
        m.Add("video");
        m.Add("image");
        m.Add("model");
        m.Add("text");
        // A cancel with no triggerID yet sets the dropdown back to 0, and its listener then
        // switches back to index 0 and clears the trigger. With an existing triggerID, the Click
        // setting stays.
        popup.SetUp(m, null, gameObjects, async (unitData) =>
        {
            if (unitData == null)
            {
                if (string.IsNullOrEmpty(bezierFollower.triggerID))
                {
                    triggerTypeDropdown.value = 0;
                }
                return;
            }
            // A newly created object becomes the trigger, and its name, id and icon are shown.
            var objData = (await CreatObj(unitData)).GetComponent<ObjTag>().objectData;
            resText.text = StringExtension.UnicodeToString(objData.generalAttr.obj_name);
            bezierFollower.triggerID = objData.generalAttr.obj_id;
            UpdateIcon(resTypeBtn, objData.resourceData);
        }, (obj) =>
        {
            var objData = obj.GetComponent<ObjTag>().objectData;
            resText.text = StringExtension.UnicodeToString(objData.generalAttr.obj_name);
            bezierFollower.triggerID = objData.generalAttr.obj_id;
            UpdateIcon(resTypeBtn, objData.resourceData);
        });
    }

    /// <summary>
    /// Spawns the selected resource as a new object in the scene
    /// </summary>
    async Task<GameObject> CreatObj(UnitData unitData)
    {
        Loading.Instance.ShowSimple();

        EditMediator editMediator = MainMono.Instance.currentState.basicMediator as EditMediator;

        // The object is built at the origin with unit scale and no parent id. It is not reparented
        // and gets no follower, unlike the editor's version.
        var objData = DataHelper.Instance.GetEmptyObjectData3D(unitData as ResourceData, Vector3.zero, Quaternion.Euler(Vector3.zero), Vector3.one, Vector3.zero);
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
        Loading.Instance.Remove();
        return obj;
    }

    /// <summary>
    /// Yields one frame before running the callback.
    /// </summary>
    IEnumerator WaitForUIUpdate(Action callback)
    {
        yield return null;
        callback();
    }
}
