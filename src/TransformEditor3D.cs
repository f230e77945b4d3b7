/*
 * Inspector panel that shows and edits the local position, rotation and scale of the selected
 * scene objects. It keeps three things in step on every edit: each object's Transform, its
 * EngineTag ObjectData.transformAttr, and the Euler angles stored in a TransformRecorder. Edits
 * arrive from nine input fields, six nudge buttons, DragField sliders and the scene's position,
 * rotation and scale handles, and each change is applied to every selected object. Typed values,
 * nudges and resets record one EngineUndoHelper entry per change, built from before and after JSON
 * snapshots. Drags record a single entry between OnDragStart and OnDragEnd. SetupInputFieldValue
 * refreshes the fields from the first selected object and shows "-" where the selection disagrees,
 * and Start needs at least one object selected.
 */
using Engine;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

public class TransformEditor3D : CanFoldEditor
{
    /// <summary>
    /// True while any of the nine input fields has keyboard focus, recomputed every frame in
    /// Update. The value-changed handlers use it to tell typing from text written by code. Update
    /// uses it to avoid overwriting a field the user is typing in.
    /// </summary>
    private bool isEditing;

    #region 转换控件
    //按钮
    public Button restButton;

    //3D摆放位置
    public InputField postionInputX;
    public InputField postionInputY;
    public InputField postionInputZ;

    //3D旋转角度
    public InputField rotationInputX;
    public InputField rotationInputY;
    public InputField rotationInputZ;

    //3D缩放大小
    public InputField scaleInputX;
    public InputField scaleInputY;
    public InputField scaleInputZ;

    //小手柄输入框
    public DragField[] dragFields;

    //小手柄进阶按钮
    public Button[] adjustButton;
    #endregion

    /// <summary>
    /// Set by OnDragStart and cleared by OnDragEnd. While it is set, the rotation value-changed
    /// handlers only reformat their text. Text written during a handle or slider drag is therefore
    /// not applied back to the objects as a second rotation.
    /// </summary>
    private bool rotateLock;
    /// <summary>
    /// Whether the first selected object's ObjTag.mainType is "camera", fixed once in InitObj. It
    /// locks the scale inputs and nudge buttons and turns on the main-camera follow in
    /// UpdateMainCameraRotation.
    /// </summary>
    private bool isCamera;
    /// <summary>
    /// Transform of the first selected object, whose position and scale SetupInputFieldValue shows.
    /// RemoveAllDelegate also uses its GameObject to unhook FireUpdate.
    /// </summary>
    private Transform targetTransform;
    /// <summary>
    /// Undo entries for the drag in progress. OnDragStart fills the before snapshots, and OnDragEnd
    /// adds the after snapshots and records them. It stays null until the first OnDragStart, so
    /// OnDragEnd depends on a start having run.
    /// </summary>
    private List<EngineUndoHelper.ModifyCatch> modifyCatches;
    /// <summary>
    /// TransformRecorder of the first selected object. Its stored Euler angles, not the
    /// quaternion's eulerAngles, feed the three rotation fields.
    /// </summary>
    private TransformRecorder targetTransformRecorder;

    /// <summary>
    /// Stops before any setup when there is no 3D root, which leaves the panel unwired. The order
    /// matters: InitObj adds missing TransformRecorders and sets targetTransform and
    /// targetTransformRecorder, which SetupInputFieldValue reads. Listeners are attached before the
    /// first fill, so that fill already passes through the value-changed handlers. With no field
    /// focused yet, those handlers only reformat.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        if (Engine.EngineObject.root3D == null) return;
        InitDragField();
        InitAdjustBtn();

        InitObj();
        AssignAllDelegate();
        SetupInputFieldValue();

    }

    /// <summary>
    /// Points every slider at the first selected object and routes its drag start, step and end
    /// events to handlers shared with the scene handles. Slider drags therefore use the same
    /// OnDragStart and OnDragEnd undo bracket. Needs at least one selected object.
    /// </summary>
    private void InitDragField()
    {
        foreach (var item in dragFields)
        {
            item.TargetObject = Engine.EngineSelection.Objects[0];
            item.BeginDrag.AddListener(this.OnDragStart);
            item.EndDrag.AddListener(this.OnDragEnd);
            item.Draging.AddListener(this.DragDragField);
        }
    }

    //进阶按钮
    private void InitAdjustBtn()
    {
        // Six nudge buttons move every selected object by 0.1 along one local axis: indices 0 and
        // 1 subtract and add on x, 2 and 3 on y, 4 and 5 on z. Each click snapshots the data
        // before and after the move for every object and records them all as one undo step. It
        // then refreshes the fields.
        adjustButton[0].onClick.AddListener(() =>
        {
            List<EngineUndoHelper.ModifyCatch> modifyCatches = new List<EngineUndoHelper.ModifyCatch>();
            foreach (GameObject obj in Engine.EngineSelection.Objects)
            {
                JObject preJSON = obj.GetComponent<EngineTag>().ObjectData.ToJson();
                // The coordinate is converted to decimal, shifted by exactly 0.1 and converted
                // back, so the step is added in base ten rather than in binary float. Example: 1.2
                // becomes 1.1 before the float conversion.
                decimal num = (decimal)obj.transform.localPosition.x + -0.1m;
                obj.transform.localPosition = new Vector3((float)num, obj.transform.localPosition.y, obj.transform.localPosition.z);
                // The data is rebuilt from the already moved Transform and the recorder's stored
                // angles. transformAttr and the scene object therefore agree before the after
                // snapshot is taken.
                obj.GetComponent<EngineTag>().ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr3D(
                    obj.transform.localPosition,
                    obj.transform.localRotation,
                    obj.transform.localScale,
                    obj.GetComponent<TransformRecorder>().GetReplaceRotation()
                    );
                JObject aftJSON = obj.GetComponent<EngineTag>().ObjectData.ToJson();
                // preJSON and aftJSON bracket this object's change. The whole list goes to
                // RecordModify in one call below, so one undo reverts the nudge on every selected
                // object.
                modifyCatches.Add(new EngineUndoHelper.ModifyCatch() { obj = obj, preJSON = preJSON, aftJSON = aftJSON });
            }
            EngineUndoHelper.RecordModify(modifyCatches);
            SetupInputFieldValue();
        });
        // Moves every selected object +0.1 on x, with the same snapshot and undo steps as button
        // 0. Example: 0 becomes 0.1.
        adjustButton[1].onClick.AddListener(() =>
        {
            List<EngineUndoHelper.ModifyCatch> modifyCatches = new List<EngineUndoHelper.ModifyCatch>();
            foreach (GameObject obj in Engine.EngineSelection.Objects)
            {
                JObject preJSON = obj.GetComponent<EngineTag>().ObjectData.ToJson();
                decimal num = (decimal)obj.transform.localPosition.x + 0.1m;
                obj.transform.localPosition = new Vector3((float)num, obj.transform.localPosition.y, obj.transform.localPosition.z);
                obj.GetComponent<EngineTag>().ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr3D(
                    obj.transform.localPosition,
                    obj.transform.localRotation,
                    obj.transform.localScale,
                    obj.GetComponent<TransformRecorder>().GetReplaceRotation()
                    );
                JObject aftJSON = obj.GetComponent<EngineTag>().ObjectData.ToJson();
                modifyCatches.Add(new EngineUndoHelper.ModifyCatch() { obj = obj, preJSON = preJSON, aftJSON = aftJSON });
            }
            EngineUndoHelper.RecordModify(modifyCatches);
            SetupInputFieldValue();
        });
        // Moves every selected object -0.1 on y, keeping x and z. The decimal step and single undo
        // entry work as for x.
        adjustButton[2].onClick.AddListener(() =>
        {
            List<EngineUndoHelper.ModifyCatch> modifyCatches = new List<EngineUndoHelper.ModifyCatch>();
            foreach (GameObject obj in Engine.EngineSelection.Objects)
            {
                JObject preJSON = obj.GetComponent<EngineTag>().ObjectData.ToJson();
                decimal num = (decimal)obj.transform.localPosition.y + -0.1m;
                obj.transform.localPosition = new Vector3(obj.transform.localPosition.x, (float)num, obj.transform.localPosition.z);
                obj.GetComponent<EngineTag>().ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr3D(
                    obj.transform.localPosition,
                    obj.transform.localRotation,
                    obj.transform.localScale,
                    obj.GetComponent<TransformRecorder>().GetReplaceRotation()
                    );
                JObject aftJSON = obj.GetComponent<EngineTag>().ObjectData.ToJson();
                modifyCatches.Add(new EngineUndoHelper.ModifyCatch() { obj = obj, preJSON = preJSON, aftJSON = aftJSON });
            }
            EngineUndoHelper.RecordModify(modifyCatches);
            SetupInputFieldValue();
        });
        // Moves every selected object +0.1 on y, with the same snapshot and undo steps.
        adjustButton[3].onClick.AddListener(() =>
        {
            List<EngineUndoHelper.ModifyCatch> modifyCatches = new List<EngineUndoHelper.ModifyCatch>();
            foreach (GameObject obj in Engine.EngineSelection.Objects)
            {
                JObject preJSON = obj.GetComponent<EngineTag>().ObjectData.ToJson();
                decimal num = (decimal)obj.transform.localPosition.y + 0.1m;
                obj.transform.localPosition = new Vector3(obj.transform.localPosition.x, (float)num, obj.transform.localPosition.z);
                obj.GetComponent<EngineTag>().ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr3D(
                    obj.transform.localPosition,
                    obj.transform.localRotation,
                    obj.transform.localScale,
                    obj.GetComponent<TransformRecorder>().GetReplaceRotation()
                    );
                JObject aftJSON = obj.GetComponent<EngineTag>().ObjectData.ToJson();
                modifyCatches.Add(new EngineUndoHelper.ModifyCatch() { obj = obj, preJSON = preJSON, aftJSON = aftJSON });
            }
            EngineUndoHelper.RecordModify(modifyCatches);
            SetupInputFieldValue();
        });
        // Moves every selected object -0.1 on z, keeping x and y.
        adjustButton[4].onClick.AddListener(() =>
        {
            List<EngineUndoHelper.ModifyCatch> modifyCatches = new List<EngineUndoHelper.ModifyCatch>();
            foreach (GameObject obj in Engine.EngineSelection.Objects)
            {
                JObject preJSON = obj.GetComponent<EngineTag>().ObjectData.ToJson();
                decimal num = (decimal)obj.transform.localPosition.z + -0.1m;
                obj.transform.localPosition = new Vector3(obj.transform.localPosition.x, obj.transform.localPosition.y, (float)num);
                obj.GetComponent<EngineTag>().ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr3D(
                    obj.transform.localPosition,
                    obj.transform.localRotation,
                    obj.transform.localScale,
                    obj.GetComponent<TransformRecorder>().GetReplaceRotation()
                    );
                JObject aftJSON = obj.GetComponent<EngineTag>().ObjectData.ToJson();
                modifyCatches.Add(new EngineUndoHelper.ModifyCatch() { obj = obj, preJSON = preJSON, aftJSON = aftJSON });
            }
            EngineUndoHelper.RecordModify(modifyCatches);
            SetupInputFieldValue();
        });
        // Moves every selected object +0.1 on z, with the same snapshot and undo steps.
        adjustButton[5].onClick.AddListener(() =>
        {
            List<EngineUndoHelper.ModifyCatch> modifyCatches = new List<EngineUndoHelper.ModifyCatch>();
            foreach (GameObject obj in Engine.EngineSelection.Objects)
            {
                JObject preJSON = obj.GetComponent<EngineTag>().ObjectData.ToJson();
                decimal num = (decimal)obj.transform.localPosition.z + 0.1m;
                obj.transform.localPosition = new Vector3(obj.transform.localPosition.x, obj.transform.localPosition.y, (float)num);
                obj.GetComponent<EngineTag>().ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr3D(
                    obj.transform.localPosition,
                    obj.transform.localRotation,
                    obj.transform.localScale,
                    obj.GetComponent<TransformRecorder>().GetReplaceRotation()
                    );
                JObject aftJSON = obj.GetComponent<EngineTag>().ObjectData.ToJson();
                modifyCatches.Add(new EngineUndoHelper.ModifyCatch() { obj = obj, preJSON = preJSON, aftJSON = aftJSON });
            }
            EngineUndoHelper.RecordModify(modifyCatches);
            SetupInputFieldValue();
        });
    }

    /// <summary>
    /// 初始化信息
    /// </summary>
    private void InitObj()
    {
        //保存3D位置角度
        foreach (var item in Engine.EngineSelection.Objects)
        {
            // Objects without a TransformRecorder get one, seeded from their current local
            // rotation's Euler angles. Objects that already have one keep their stored angles.
            // Every later handler calls GetComponent<TransformRecorder>() without a null check, so
            // this step must cover the whole selection first.
            if (item.GetComponent<TransformRecorder>() == null)
            {
                TransformRecorder recorder = item.AddComponent<TransformRecorder>();
                recorder.SetReplaceRotation(item.transform.localRotation.eulerAngles);
            }
        }
        targetTransformRecorder = Engine.EngineSelection.Objects[0].GetComponent<TransformRecorder>();
        // Only the first selected object decides isCamera and lightObj, so a mixed selection is
        // treated by that object's type. That object needs an ObjTag.
        isCamera = Engine.EngineSelection.Objects[0].GetComponent<ObjTag>().mainType == "camera";
        bool lightObj = Engine.EngineSelection.Objects[0].GetComponent<ObjTag>().mainType == "light";
        targetTransform = Engine.EngineSelection.Objects[0].transform;

        //缩放值不允许被改变
        if (isCamera)
        {
            // Camera scale is locked: the three scale inputs stop taking input and dragFields 6 to
            // 8 are disabled. The light branch below locks the same controls, but only the camera
            // case also turns off the nudge buttons.
            scaleInputX.interactable = !isCamera;
            scaleInputY.interactable = !isCamera;
            scaleInputZ.interactable = !isCamera;

            dragFields[6].enabled = !isCamera;
            dragFields[7].enabled = !isCamera;
            dragFields[8].enabled = !isCamera;
        }
        else if (lightObj)
        {
            scaleInputX.interactable = !lightObj;
            scaleInputY.interactable = !lightObj;
            scaleInputZ.interactable = !lightObj;

            dragFields[6].enabled = !lightObj;
            dragFields[7].enabled = !lightObj;
            dragFields[8].enabled = !lightObj;
        }

        // Nudge buttons are off for a camera selection and on for anything else, lights included.
        foreach (var i in adjustButton)
            i.interactable = !isCamera;
    }

    /// <summary>
    /// 重置按钮
    /// </summary>
    private void OnRestButtonClick()
    {
        // Reset returns every selected object to identity rotation and unit scale. Cameras go to
        // (0, 1.7, 0) and all other objects go to the origin. Data, recorder angles and Transform
        // are all set before the after snapshot, and the whole selection is one undo step.
        List<EngineUndoHelper.ModifyCatch> modifyCatches = new List<EngineUndoHelper.ModifyCatch>();
        foreach (var tempGameObject in Engine.EngineSelection.Objects)
        {
            EngineTag tag = tempGameObject.GetComponent<EngineTag>();
            JObject preJSON = tag.ObjectData.ToJson();
            // Camera type is tested per object here, unlike in InitObj, which looks only at the
            // first object. A mixed selection therefore resets each object by its own type.
            if (tempGameObject.GetComponent<ObjTag>().mainType == "camera")
            {
                tag.ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr3D(new Vector3(0, 1.7f, 0), Quaternion.identity, Vector3.one, Vector3.zero);
            }
            else
            {
                tag.ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr3D(
                   Vector3.zero,
                   Quaternion.Euler(Vector3.zero),
                   Vector3.one,
                   Vector3.zero);
            }
            // Zeroing the recorder makes the rotation fields read 0 after the reset, since they
            // show stored angles rather than the quaternion.
            tempGameObject.GetComponent<TransformRecorder>().SetReplaceRotation(Vector3.zero);
            if (tempGameObject.GetComponent<ObjTag>().mainType == "camera")
            {
                tempGameObject.transform.SetLocalPositionAndRotation(new Vector3(0, 1.7f, 0), Quaternion.Euler(Vector3.zero));
            }
            else
            {
                tempGameObject.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.Euler(Vector3.zero));
            }
            tempGameObject.transform.localScale = Vector3.one;
            JObject aftJSON = tag.ObjectData.ToJson();
            modifyCatches.Add(new EngineUndoHelper.ModifyCatch() { obj = tempGameObject, preJSON = preJSON, aftJSON = aftJSON });
        }
        EngineUndoHelper.RecordModify(modifyCatches);

        // Writes the reset values into the fields. With no field focused, the value-changed
        // handlers only reformat them.
        SetupInputFieldValue();
    }

    /// <summary>
    /// Fills the nine fields from the first selected object. Position and scale come from its
    /// Transform, and rotation comes from its recorder's stored angles, so a typed 370 or -90 stays
    /// as typed. Each text assignment also raises that field's value-changed handler, which only
    /// reformats while nothing has focus. Ends with the main-camera sync for a camera selection.
    /// </summary>
    private void SetupInputFieldValue()
    {
        Vector3 rotation = targetTransformRecorder.GetReplaceRotation();
        float x, y, z;
        x = targetTransform.localPosition.x;
        y = targetTransform.localPosition.y;
        z = targetTransform.localPosition.z;

        float scalex, scaley, scalez;
        scalex = 0; scaley = 0; scalez = 0;
        scalex = targetTransform.localScale.x;
        scaley = targetTransform.localScale.y;
        scalez = targetTransform.localScale.z;
        // Both branches format with "G", the general format. Example: 2 shows as "2" and 1.25 as
        // "1.25".
        if (x % 1 == 0)
        {
            postionInputX.text = x.ToString("G");
        }
        else
        {
            postionInputX.text = x.ToString("G");
        }

        if (y % 1 == 0)
        {
            postionInputY.text = y.ToString("G");
        }
        else
        {
            postionInputY.text = y.ToString("G");
        }

        if (z % 1 == 0)
        {
            postionInputZ.text = z.ToString("G");
        }
        else
        {
            postionInputZ.text = z.ToString("G");
        }

        if (rotation.x % 1 == 0)
        {
            rotationInputX.text = rotation.x.ToString("G");
        }
        else
        {
            rotationInputX.text = rotation.x.ToString("G");
        }

        if (rotation.y % 1 == 0)
        {
            rotationInputY.text = rotation.y.ToString("G");
        }
        else
        {
            rotationInputY.text = rotation.y.ToString("G");
        }

        if (rotation.z % 1 == 0)
        {
            rotationInputZ.text = rotation.z.ToString("G");
        }
        else
        {
            rotationInputZ.text = rotation.z.ToString("G");
        }

        if (scalex % 1 == 0)
        {
            scaleInputX.text = scalex.ToString("G");
        }
        else
        {
            scaleInputX.text = scalex.ToString("G");
        }

        if (scaley % 1 == 0)
        {
            scaleInputY.text = scaley.ToString("G");
        }
        else
        {
            scaleInputY.text = scaley.ToString("G");
        }

        if (scalez % 1 == 0)
        {
            scaleInputZ.text = scalez.ToString("G");
        }
        else
        {
            scaleInputZ.text = scalez.ToString("G");
        }

        //多个物体时，不同取值则不显示数值
        foreach (GameObject obj in Engine.EngineSelection.Objects)
        {
            // Every selected object, the first included, is compared with the first object's
            // values by exact float equality. Any mismatch replaces that field's text with "-".
            // Example: x of 1 and 2 on two objects shows "-" in the x position field, while a
            // matching y stays numeric. The "-" text fails float.TryParse in the value-changed
            // handlers, so nothing is applied from it.
            Vector3 tempRot = obj.GetComponent<TransformRecorder>().GetReplaceRotation();
            if (x != obj.transform.localPosition.x)
            {
                postionInputX.text = "-";
            }
            if (y != obj.transform.localPosition.y)
            {
                postionInputY.text = "-";
            }
            if (z != obj.transform.localPosition.z)
            {
                postionInputZ.text = "-";
            }
            if (rotation.x != tempRot.x)
            {
                rotationInputX.text = "-";
            }
            if (rotation.y != tempRot.y)
            {
                rotationInputY.text = "-";
            }
            if (rotation.z != tempRot.z)
            {
                rotationInputZ.text = "-";
            }
            if (scalex != obj.transform.localScale.x)
            {
                scaleInputX.text = "-";
            }
            if (scaley != obj.transform.localScale.y)
            {
                scaleInputY.text = "-";
            }
            if (scalez != obj.transform.localScale.z)
            {
                scaleInputZ.text = "-";
            }
        }
        // Runs after every refresh, so a camera selection keeps the main camera following moves as
        // well as rotations.
        UpdateMainCameraRotation();
    }

    /// <summary>
    /// Each frame recomputes isEditing from the focus of all nine fields. It then refreshes the
    /// fields when the 3D root's transform reports a change. The refresh is skipped while a field
    /// has focus, so text being typed is never overwritten.
    /// </summary>
    private void Update()
    {
        isEditing = postionInputX.isFocused || postionInputY.isFocused || postionInputZ.isFocused ||
            rotationInputX.isFocused || rotationInputY.isFocused || rotationInputZ.isFocused ||
            scaleInputX.isFocused || scaleInputY.isFocused || scaleInputZ.isFocused;

        if (EngineObject.root3D != null && EngineObject.root3D.transform.hasChanged && isEditing == false)
        {
            SetupInputFieldValue();
        }
    }

    #region 输入框赋值函数

    /// <summary>
    /// 3DX坐标赋值
    /// </summary>
    /// <param name="value"></param>
    private void SetPositionX(string value)
    {
        // Value-changed handler for the x position field. Text that does not parse, such as "",
        // "-" or ".", is ignored. With no field focused the change came from code, so the text is
        // only rewritten in "G" form and nothing moves. Otherwise every selected object gets the
        // typed x and keeps its own y and z, as one undo step. It runs on every keystroke, so
        // typing "12" applies 1 and then 12 as two undo entries.
        if (float.TryParse(value, out float num))
        {
            if (isEditing == false)
            {
                //未编辑状态就不响应改变
                string tempStr = "";
                if (num % 1 == 0)
                {
                    tempStr = num.ToString("G");
                }
                else
                {
                    tempStr = num.ToString("G");
                }
                postionInputX.text = tempStr;
                return;
            }
            List<EngineUndoHelper.ModifyCatch> modifyCatches = new List<EngineUndoHelper.ModifyCatch>();
            foreach (var obj in Engine.EngineSelection.Objects)
            {
                Vector3 pos = obj.transform.localPosition;
                EngineTag tag = obj.GetComponent<EngineTag>();
                JObject preJSON = tag.ObjectData.ToJson();
                // The data is written from the new position and the object's current rotation,
                // scale and stored angles. This happens before the Transform moves, and both hold
                // the same values when the after snapshot is taken.
                tag.ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr3D(
                    new Vector3(num, pos.y, pos.z),
                    obj.transform.localRotation,
                    obj.transform.localScale,
                    obj.GetComponent<TransformRecorder>().GetReplaceRotation()
                    );
                obj.transform.localPosition = new Vector3(num, pos.y, pos.z);
                JObject aftJSON = tag.ObjectData.ToJson();
                modifyCatches.Add(new EngineUndoHelper.ModifyCatch() { obj = obj, preJSON = preJSON, aftJSON = aftJSON });
            }
            EngineUndoHelper.RecordModify(modifyCatches);
        }
    }

    /// <summary>
    /// 3DY坐标赋值
    /// </summary>
    /// <param name="value"></param>
    private void SetPositionY(string value)
    {
        // Same as SetPositionX for y. It applies only while a field is focused, keeps each
        // object's x and z, and records one undo step for the selection.
        if (float.TryParse(value, out float num))
        {
            if (isEditing == false)
            {
                //未编辑状态就不响应改变
                string tempStr = "";
                if (num % 1 == 0)
                {
                    tempStr = num.ToString("G");
                }
                else
                {
                    tempStr = num.ToString("G");
                }
                postionInputY.text = tempStr;
                return;
            }
            List<EngineUndoHelper.ModifyCatch> modifyCatches = new List<EngineUndoHelper.ModifyCatch>();
            foreach (var obj in Engine.EngineSelection.Objects)
            {
                Vector3 pos = obj.transform.localPosition;
                EngineTag tag = obj.GetComponent<EngineTag>();
                JObject preJSON = tag.ObjectData.ToJson();
                tag.ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr3D(
                    new Vector3(pos.x, num, pos.z),
                    obj.transform.localRotation,
                    obj.transform.localScale,
                    obj.GetComponent<TransformRecorder>().GetReplaceRotation()
                    );
                obj.transform.localPosition = new Vector3(pos.x, num, pos.z);
                JObject aftJSON = tag.ObjectData.ToJson();
                modifyCatches.Add(new EngineUndoHelper.ModifyCatch() { obj = obj, preJSON = preJSON, aftJSON = aftJSON });
            }
            EngineUndoHelper.RecordModify(modifyCatches);
        }
    }

    /// <summary>
    /// 3DZ坐标赋值
    /// </summary>
    /// <param name="value"></param>
    private void SetPositionZ(string value)
    {
        // Same as SetPositionX for z. It applies only while a field is focused, keeps each
        // object's x and y, and records one undo step.
        if (float.TryParse(value, out float num))
        {
            if (isEditing == false)
            {
                //未编辑状态就不响应改变
                string tempStr = "";
                if (num % 1 == 0)
                {
                    tempStr = num.ToString("G");
                }
                else
                {
                    tempStr = num.ToString("G");
                }
                postionInputZ.text = tempStr;
                return;
            }
            List<EngineUndoHelper.ModifyCatch> modifyCatches = new List<EngineUndoHelper.ModifyCatch>();
            foreach (var obj in Engine.EngineSelection.Objects)
            {
                Vector3 pos = obj.transform.localPosition;
                EngineTag tag = obj.GetComponent<EngineTag>();
                JObject preJSON = tag.ObjectData.ToJson();
                tag.ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr3D(
                    new Vector3(pos.x, pos.y, num),
                    obj.transform.localRotation,
                    obj.transform.localScale,
                    obj.GetComponent<TransformRecorder>().GetReplaceRotation());
                obj.transform.localPosition = new Vector3(pos.x, pos.y, num);
                JObject aftJSON = tag.ObjectData.ToJson();
                modifyCatches.Add(new EngineUndoHelper.ModifyCatch() { obj = obj, preJSON = preJSON, aftJSON = aftJSON });
            }
            EngineUndoHelper.RecordModify(modifyCatches);
        }
    }

    /// <summary>
    /// 完成3DX坐标赋值后的格式处理
    /// </summary>
    /// <param name="value"></param>
    private void OnEndEditPositionX(string value)
    {
        // End-edit handler. An empty field or a lone "." is replaced with "0". That text then goes
        // through the x value-changed handler, whose effect depends on isEditing there. For "" and
        // "." the TryParse below fails on the original argument, so the "0" stays. A parsable
        // value is rewritten in "G" form.
        if (value == "" || value == ".")
        {
            postionInputX.text = "0";
        }
        if (float.TryParse(value, out float num))
        {
            string tempStr = "";
            if (num % 1 == 0)
            {
                tempStr = num.ToString("G");
            }
            else
            {
                tempStr = num.ToString("G");
            }
            postionInputX.text = tempStr;
        }
    }

    /// <summary>
    /// 完成3DY坐标赋值后的格式处理
    /// </summary>
    /// <param name="value"></param>
    private void OnEndEditPositionY(string value)
    {
        // Same end-edit rule for the y position field: "" or "." becomes "0", and parsable text is
        // reformatted.
        if (value == "" || value == ".")
        {
            postionInputY.text = "0";

        }
        if (float.TryParse(value, out float num))
        {
            string tempStr = "";
            if (num % 1 == 0)
            {
                tempStr = num.ToString("G");
            }
            else
            {
                tempStr = num.ToString("G");
            }
            postionInputY.text = tempStr;
        }
    }

    /// <summary>
    /// 完成3DZ坐标赋值后的格式处理
    /// </summary>
    /// <param name="value"></param>
    private void OnEndEditPositionZ(string value)
    {
        // Same end-edit rule for the z position field.
        if (value == "" || value == ".")
        {
            postionInputZ.text = "0";
        }
        if (float.TryParse(value, out float num))
        {
            string tempStr = "";
            if (num % 1 == 0)
            {
                tempStr = num.ToString("G");
            }
            else
            {
                tempStr = num.ToString("G");
            }
            postionInputZ.text = tempStr;
        }
    }

    /// <summary>
    /// 3DX轴旋转角度赋值
    /// </summary>
    /// <param name="value"></param>
    private void SetRotationX(string value)
    {
        // Value-changed handler for the x rotation field. Unlike position, it also only reformats
        // while rotateLock is set, because the rotation handle writes this text during a drag.
        // When it applies, each object takes its own recorder angles with x replaced, so differing
        // y and z across the selection survive. The angles go to the data, the recorder and the
        // Transform, as one undo step.
        if (float.TryParse(value, out float num))
        {
            if (isEditing == false || rotateLock == true)
            {
                //未编辑状态就不响应改变
                string tempStr = "";
                if (num % 1 == 0)
                {
                    tempStr = num.ToString("G");
                }
                else
                {
                    tempStr = num.ToString("G");
                }
                rotationInputX.text = tempStr;
                return;
            }
            List<EngineUndoHelper.ModifyCatch> modifyCatches = new List<EngineUndoHelper.ModifyCatch>();
            foreach (var obj in Engine.EngineSelection.Objects)
            {
                TransformRecorder rec = obj.GetComponent<TransformRecorder>();
                // The new x is read from the field's text, which holds the same string as value
                // here. The recorder angles, not the quaternion's eulerAngles, supply y and z, so
                // a stored 370 on y is kept rather than turned into 10.
                Vector3 newRot = new Vector3(float.Parse(rotationInputX.text), rec.GetReplaceRotation().y, rec.GetReplaceRotation().z);
                EngineTag tag = obj.GetComponent<EngineTag>();
                JObject preJSON = tag.ObjectData.ToJson();
                tag.ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr3D(
                    obj.transform.localPosition,
                    Quaternion.Euler(newRot),
                    obj.transform.localScale,
                    newRot
                    );
                // Storing newRot in the recorder keeps the field showing the typed angle, while
                // the Transform gets the equivalent quaternion.
                rec.SetReplaceRotation(newRot);
                obj.transform.localRotation = Quaternion.Euler(newRot);
                JObject aftJSON = tag.ObjectData.ToJson();
                modifyCatches.Add(new EngineUndoHelper.ModifyCatch() { obj = obj, preJSON = preJSON, aftJSON = aftJSON });
            }
            EngineUndoHelper.RecordModify(modifyCatches);
        }
        // Called on every path, including the reformat-only and unparsable ones, so a camera
        // selection keeps the main camera aligned.
        UpdateMainCameraRotation();
    }

    /// <summary>
    /// 3DY轴旋转角度赋值
    /// </summary>
    /// <param name="value"></param>
    private void SetRotationY(string value)
    {
        // Same as SetRotationX for y. Each object keeps its own stored x and z angles, and
        // rotateLock blocks changes during drags.
        if (float.TryParse(value, out float num))
        {
            if (isEditing == false || rotateLock == true)
            {
                //未编辑状态就不响应改变
                string tempStr = "";
                if (num % 1 == 0)
                {
                    tempStr = num.ToString("G");
                }
                else
                {
                    tempStr = num.ToString("G");
                }
                rotationInputY.text = tempStr;
                return;
            }
            List<EngineUndoHelper.ModifyCatch> modifyCatches = new List<EngineUndoHelper.ModifyCatch>();
            foreach (var obj in Engine.EngineSelection.Objects)
            {
                TransformRecorder rec = obj.GetComponent<TransformRecorder>();
                Vector3 newRot = new Vector3(rec.GetReplaceRotation().x, float.Parse(rotationInputY.text), rec.GetReplaceRotation().z);
                EngineTag tag = obj.GetComponent<EngineTag>();
                JObject preJSON = tag.ObjectData.ToJson();
                tag.ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr3D(
                   obj.transform.localPosition,
                   Quaternion.Euler(newRot),
                   obj.transform.localScale,
                   newRot
                   );
                rec.SetReplaceRotation(newRot);
                obj.transform.localRotation = Quaternion.Euler(newRot);
                JObject aftJSON = tag.ObjectData.ToJson();
                modifyCatches.Add(new EngineUndoHelper.ModifyCatch() { obj = obj, preJSON = preJSON, aftJSON = aftJSON });
            }
            EngineUndoHelper.RecordModify(modifyCatches);
        }
        UpdateMainCameraRotation();
    }

    /// <summary>
    /// 3DZ轴旋转角度赋值
    /// </summary>
    /// <param name="value"></param>
    private void SetRotationZ(string value)
    {
        // Same as SetRotationX for z. Each object keeps its own stored x and y angles.
        if (float.TryParse(value, out float num))
        {
            if (isEditing == false || rotateLock == true)
            {
                //未编辑状态就不响应改变
                string tempStr = "";
                if (num % 1 == 0)
                {
                    tempStr = num.ToString("G");
                }
                else
                {
                    tempStr = num.ToString("G");
                }
                rotationInputZ.text = tempStr;
                return;
            }
            List<EngineUndoHelper.ModifyCatch> modifyCatches = new List<EngineUndoHelper.ModifyCatch>();
            foreach (var obj in Engine.EngineSelection.Objects)
            {
                TransformRecorder rec = obj.GetComponent<TransformRecorder>();
                Vector3 newRot = new Vector3(rec.GetReplaceRotation().x, rec.GetReplaceRotation().y, float.Parse(rotationInputZ.text));
                EngineTag tag = obj.GetComponent<EngineTag>();
                JObject preJSON = tag.ObjectData.ToJson();
                tag.ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr3D(
                   obj.transform.localPosition,
                   Quaternion.Euler(newRot),
                   obj.transform.localScale,
                   newRot);
                rec.SetReplaceRotation(newRot);
                obj.transform.localRotation = Quaternion.Euler(newRot);
                JObject aftJSON = tag.ObjectData.ToJson();
                modifyCatches.Add(new EngineUndoHelper.ModifyCatch() { obj = obj, preJSON = preJSON, aftJSON = aftJSON });
            }
            EngineUndoHelper.RecordModify(modifyCatches);
        }
        UpdateMainCameraRotation();
    }

    /// <summary>
    /// 完成3DX轴旋转角度赋值后的格式处理
    /// </summary>
    /// <param name="value"></param>
    private void OnEndEditRotationX(string value)
    {
        // Same end-edit rule as the position fields, followed by a camera sync.
        if (value == "" || value == ".")
        {
            rotationInputX.text = "0";
        }
        if (float.TryParse(value, out float num))
        {
            string tempStr = "";
            if (num % 1 == 0)
            {
                tempStr = num.ToString("G");
            }
            else
            {
                tempStr = num.ToString("G");
            }
            rotationInputX.text = tempStr;
        }
        UpdateMainCameraRotation();
    }

    /// <summary>
    /// 完成3DY轴旋转角度赋值后的格式处理
    /// </summary>
    /// <param name="value"></param>
    private void OnEndEditRotationY(string value)
    {
        // End-edit rule for the y rotation field, with the camera sync.
        if (value == "" || value == ".")
        {
            rotationInputY.text = "0";
        }
        if (float.TryParse(value, out float num))
        {
            string tempStr = "";
            if (num % 1 == 0)
            {
                tempStr = num.ToString("G");
            }
            else
            {
                tempStr = num.ToString("G");
            }
            rotationInputY.text = tempStr;
        }
        UpdateMainCameraRotation();
    }

    /// <summary>
    /// 完成3DZ轴旋转角度赋值后的格式处理
    /// </summary>
    /// <param name="value"></param>
    private void OnEndEditRotationZ(string value)
    {
        // End-edit rule for the z rotation field, with the camera sync.
        if (value == "" || value == ".")
        {
            rotationInputZ.text = "0";
        }
        if (float.TryParse(value, out float num))
        {
            string tempStr = "";
            if (num % 1 == 0)
            {
                tempStr = num.ToString("G");
            }
            else
            {
                tempStr = num.ToString("G");
            }
            rotationInputZ.text = tempStr;
        }
        UpdateMainCameraRotation();
    }

    /// <summary>
    /// 3DX轴缩放大小赋值
    /// </summary>
    /// <param name="value"></param>
    private void SetScaleX(string value)
    {
        // Value-changed handler for the x scale field. It follows the same focus rule as position,
        // with no rotate lock. Each object keeps its own y and z scale, and the selection is one
        // undo step.
        if (float.TryParse(value, out float num))
        {
            if (isEditing == false)
            {
                //未编辑状态就不响应改变
                string tempStr = "";
                if (num % 1 == 0)
                {
                    tempStr = num.ToString("G");
                }
                else
                {
                    tempStr = num.ToString("G");
                }
                scaleInputX.text = tempStr;
                return;
            }
            // A typed zero is stored and applied as 0.001, so this handler never sets an exactly
            // zero scale on the axis. A negative value passes through unchanged.
            if (num == 0)
            {
                //避免后面的坐标赋值报错
                num = 0.001f;
            }
            List<EngineUndoHelper.ModifyCatch> modifyCatches = new List<EngineUndoHelper.ModifyCatch>();
            foreach (var obj in Engine.EngineSelection.Objects)
            {
                Vector3 scale = obj.transform.localScale;
                EngineTag tag = obj.GetComponent<EngineTag>();
                JObject preJSON = tag.ObjectData.ToJson();
                tag.ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr3D(
                    obj.transform.localPosition,
                    obj.transform.localRotation,
                    new Vector3(num, scale.y, scale.z),
                    obj.GetComponent<TransformRecorder>().GetReplaceRotation());
                obj.transform.localScale = new Vector3(num, scale.y, scale.z);
                JObject aftJSON = tag.ObjectData.ToJson();
                modifyCatches.Add(new EngineUndoHelper.ModifyCatch() { obj = obj, preJSON = preJSON, aftJSON = aftJSON });
            }
            EngineUndoHelper.RecordModify(modifyCatches);
        }
    }

    /// <summary>
    /// 3DY轴缩放大小赋值
    /// </summary>
    /// <param name="value"></param>
    private void SetScaleY(string value)
    {
        // Same as SetScaleX for y, including the 0 to 0.001 substitution.
        if (float.TryParse(value, out float num))
        {
            if (isEditing == false)
            {
                //未编辑状态就不响应改变
                string tempStr = "";
                if (num % 1 == 0)
                {
                    tempStr = num.ToString("G");
                }
                else
                {
                    tempStr = num.ToString("G");
                }
                scaleInputY.text = tempStr;
                return;
            }
            if (num == 0)
            {
                //避免后面的坐标赋值报错
                num = 0.001f;
            }
            List<EngineUndoHelper.ModifyCatch> modifyCatches = new List<EngineUndoHelper.ModifyCatch>();
            foreach (var obj in Engine.EngineSelection.Objects)
            {
                Vector3 scale = obj.transform.localScale;
                EngineTag tag = obj.GetComponent<EngineTag>();
                JObject preJSON = tag.ObjectData.ToJson();
                tag.ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr3D(
                    obj.transform.localPosition,
                    obj.transform.localRotation,
                    new Vector3(scale.x, num, scale.z),
                    obj.GetComponent<TransformRecorder>().GetReplaceRotation());
                obj.transform.localScale = new Vector3(scale.x, num, scale.z);
                JObject aftJSON = tag.ObjectData.ToJson();
                modifyCatches.Add(new EngineUndoHelper.ModifyCatch() { obj = obj, preJSON = preJSON, aftJSON = aftJSON });
            }
            EngineUndoHelper.RecordModify(modifyCatches);
        }
    }

    /// <summary>
    /// 3DZ轴缩放大小赋值
    /// </summary>
    /// <param name="value"></param>
    private void SetScaleZ(string value)
    {
        // Same as SetScaleX for z, including the 0 to 0.001 substitution.
        if (float.TryParse(value, out float num))
        {
            if (isEditing == false)
            {
                //未编辑状态就不响应改变
                string tempStr = "";
                if (num % 1 == 0)
                {
                    tempStr = num.ToString("G");
                }
                else
                {
                    tempStr = num.ToString("G");
                }
                scaleInputZ.text = tempStr;
                return;
            }
            if (num == 0)
            {
                //避免后面的坐标赋值报错
                num = 0.001f;
            }
            List<EngineUndoHelper.ModifyCatch> modifyCatches = new List<EngineUndoHelper.ModifyCatch>();
            foreach (var obj in Engine.EngineSelection.Objects)
            {
                Vector3 scale = obj.transform.localScale;
                EngineTag tag = obj.GetComponent<EngineTag>();
                JObject preJSON = tag.ObjectData.ToJson();
                tag.ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr3D(
                    obj.transform.localPosition,
                    obj.transform.localRotation,
                    new Vector3(scale.x, scale.y, num),
                    obj.GetComponent<TransformRecorder>().GetReplaceRotation());
                obj.transform.localScale = new Vector3(scale.x, scale.y, num);
                JObject aftJSON = tag.ObjectData.ToJson();
                modifyCatches.Add(new EngineUndoHelper.ModifyCatch() { obj = obj, preJSON = preJSON, aftJSON = aftJSON });
            }
            EngineUndoHelper.RecordModify(modifyCatches);
        }
    }

    /// <summary>
    /// 完成3DX轴缩放大小赋值后的格式处理
    /// </summary>
    /// <param name="value"></param>
    private void OnEndEditScaleX(string value)
    {
        // End-edit rule as for position: "" or "." becomes "0". If the value-changed handler
        // applies that text, it sets a 0.001 scale while the field still reads "0".
        if (value == "" || value == ".")
        {
            scaleInputX.text = "0";
        }
        if (float.TryParse(value, out float num))
        {
            string tempStr = "";
            if (num % 1 == 0)
            {
                tempStr = num.ToString("G");
            }
            else
            {
                tempStr = num.ToString("G");
            }
            scaleInputX.text = tempStr;
        }
    }

    /// <summary>
    /// 完成3DY轴缩放大小赋值后的格式处理
    /// </summary>
    /// <param name="value"></param>
    private void OnEndEditScaleY(string value)
    {
        // End-edit rule for the y scale field.
        if (value == "" || value == ".")
        {
            scaleInputY.text = "0";
        }
        if (float.TryParse(value, out float num))
        {
            string tempStr = "";
            if (num % 1 == 0)
            {
                tempStr = num.ToString("G");
            }
            else
            {
                tempStr = num.ToString("G");
            }
            scaleInputY.text = tempStr;
        }
    }

    /// <summary>
    /// 完成3DZ轴缩放大小赋值后的格式处理
    /// </summary>
    /// <param name="value"></param>
    private void OnEndEditScaleZ(string value)
    {
        // End-edit rule for the z scale field.
        if (value == "" || value == ".")
        {
            scaleInputZ.text = "0";
        }
        if (float.TryParse(value, out float num))
        {
            string tempStr = "";
            if (num % 1 == 0)
            {
                tempStr = num.ToString("G");
            }
            else
            {
                tempStr = num.ToString("G");
            }
            scaleInputZ.text = tempStr;
        }
    }

    #endregion

    #region 小手柄控制函数

    /// <summary>
    /// 开始拖拽
    /// </summary>
    public void OnDragStart()
    {
        // Opens the undo bracket for a handle or slider drag by setting rotateLock. For each
        // selected object that is not an EngineBezierCell, it rewrites transformAttr from the
        // current Transform and stored angles and keeps a before snapshot. Rewriting first makes
        // the snapshot match the scene even if data and Transform differed. Each call replaces the
        // list, so snapshots from an unfinished drag are dropped.
        modifyCatches = new List<EngineUndoHelper.ModifyCatch>();
        rotateLock = true;
        foreach (var obj in Engine.EngineSelection.Objects)
        {
            if (obj.GetComponent<EngineBezierCell>() != null)
            {
                // EngineBezierCell objects get no undo entry here. OnDragEnd still updates their
                // data but finds no matching entry for them.
                continue;
            }
            obj.GetComponent<EngineTag>().ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr3D(
                        obj.transform.localPosition,
                        obj.transform.localRotation,
                        obj.transform.localScale,
                        obj.GetComponent<TransformRecorder>().GetReplaceRotation()
                        );
            // preJSON is taken after the rewrite above. aftJSON stays null until OnDragEnd fills
            // it.
            modifyCatches.Add(new EngineUndoHelper.ModifyCatch() { obj = obj, preJSON = obj.GetComponent<EngineTag>().ObjectData.ToJson(), aftJSON = null });
        }
    }

    /// <summary>
    /// 拖拽结束
    /// </summary>
    public void OnDragEnd()
    {
        // Closes the bracket by clearing rotateLock. It rewrites every selected object's
        // transformAttr from the final Transform and fills the after snapshot of the matching
        // entry. One RecordModify call covers the whole drag, and nothing is recorded when no
        // entry was collected.
        rotateLock = false;
        foreach (var obj in Engine.EngineSelection.Objects)
        {
            obj.GetComponent<EngineTag>().ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr3D(
                        obj.transform.localPosition,
                        obj.transform.localRotation,
                        obj.transform.localScale,
                        obj.GetComponent<TransformRecorder>().GetReplaceRotation()
                        );
            foreach (EngineUndoHelper.ModifyCatch modifyCatch in modifyCatches)
            {
                if (modifyCatch.obj == obj)
                {
                    // Objects with a BezierCurve get typeAttr from its baked result before the
                    // after snapshot, so undo covers the curve data as well as the transform.
                    if (modifyCatch.obj.GetComponent<BezierCurve>() != null)
                    {
                        obj.GetComponent<EngineTag>().ObjectData.typeAttr = modifyCatch.obj.GetComponent<BezierCurve>().Bake();
                    }
                    modifyCatch.aftJSON = obj.GetComponent<EngineTag>().ObjectData.ToJson();
                }
            }
        }
        if (modifyCatches.Count > 0)
        {
            EngineUndoHelper.RecordModify(modifyCatches);
        }
    }
    
    /// <summary>
    /// Per-step handler for the sliders, applied to every selected object. Index 1 to 3 shifts
    /// local position x, y, z; 4 to 6 shifts the stored rotation angles; 7 to 9 shifts local scale.
    /// No undo is recorded here, because OnDragStart and OnDragEnd bracket the drag. Any other
    /// index changes nothing beyond the refresh.
    /// </summary>
    public void DragDragField(int index, float shift)
    {
        // The refresh runs before this step's shift, so the fields show the values from before it.
        // Because rotateLock is set during a drag, the rotation handlers only reformat the written
        // text.
        SetupInputFieldValue();
        if (index == 1)
        {
            //位置X
            foreach (var obj in Engine.EngineSelection.Objects)
            {
                // Position steps pass the stored angles both as the Euler rotation and as the
                // replacement angles. The data's rotation therefore comes from the recorder rather
                // than the Transform's quaternion.
                Vector3 rot = obj.GetComponent<TransformRecorder>().GetReplaceRotation();
                // Example: x at 2.0 with shift 0.25 gives 2.25, and y and z are unchanged.
                Vector3 newPos = new Vector3(obj.transform.localPosition.x + shift, obj.transform.localPosition.y, obj.transform.localPosition.z);
                obj.GetComponent<EngineTag>().ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr3D(
                    newPos,
                    Quaternion.Euler(rot),
                    obj.transform.localScale,
                    rot);
                obj.transform.localPosition = newPos;
            }
        }
        else if (index == 2)
        {
            //位置Y
            foreach (var obj in Engine.EngineSelection.Objects)
            {
                Vector3 rot = obj.GetComponent<TransformRecorder>().GetReplaceRotation();
                Vector3 newPos = new Vector3(obj.transform.localPosition.x, obj.transform.localPosition.y + shift, obj.transform.localPosition.z);
                obj.GetComponent<EngineTag>().ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr3D(
                    newPos,
                    Quaternion.Euler(rot),
                    obj.transform.localScale,
                    rot);
                obj.transform.localPosition = newPos;
            }
        }
        else if (index == 3)
        {
            //位置Z
            foreach (var obj in Engine.EngineSelection.Objects)
            {
                Vector3 rot = obj.GetComponent<TransformRecorder>().GetReplaceRotation();
                Vector3 newPos = new Vector3(obj.transform.localPosition.x, obj.transform.localPosition.y, obj.transform.localPosition.z + shift);
                obj.GetComponent<EngineTag>().ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr3D(
                    newPos,
                    Quaternion.Euler(rot),
                    obj.transform.localScale,
                    rot);
                obj.transform.localPosition = newPos;
            }
        }
        else if (index == 4)
        {
            //旋转X
            foreach (var obj in Engine.EngineSelection.Objects)
            {
                TransformRecorder rec = obj.GetComponent<TransformRecorder>();
                // The rotation step starts from the recorder's stored angles, so repeated drags
                // accumulate past 360.
                Vector3 newRot = new Vector3(rec.GetReplaceRotation().x + shift, rec.GetReplaceRotation().y, rec.GetReplaceRotation().z);
                obj.GetComponent<EngineTag>().ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr3D(
                    obj.transform.localPosition,
                    Quaternion.Euler(newRot),
                    obj.transform.localScale,
                    newRot);
                obj.transform.localRotation = Quaternion.Euler(newRot);
                // The recorder and the data both keep newRot as given. Example: 350 + 20 gives
                // 370 in both.
                rec.SetReplaceRotation(newRot);
            }
        }
        else if (index == 5)
        {
            //旋转Y
            foreach (var obj in Engine.EngineSelection.Objects)
            {
                TransformRecorder rec = obj.GetComponent<TransformRecorder>();
                // Y rotation step, as for x: the stored angle is shifted and then written to data,
                // Transform and recorder.
                Vector3 newRot = new Vector3(rec.GetReplaceRotation().x, rec.GetReplaceRotation().y + shift, rec.GetReplaceRotation().z);
                obj.GetComponent<EngineTag>().ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr3D(
                   obj.transform.localPosition,
                   Quaternion.Euler(newRot),
                   obj.transform.localScale,
                   newRot);
                obj.transform.localRotation = Quaternion.Euler(newRot);
                rec.SetReplaceRotation(newRot);
            }
        }
        else if (index == 6)
        {
            //旋转Z
            foreach (var obj in Engine.EngineSelection.Objects)
            {
                TransformRecorder rec = obj.GetComponent<TransformRecorder>();
                // Z rotation step, as for x and y.
                Vector3 newRot = new Vector3(rec.GetReplaceRotation().x, rec.GetReplaceRotation().y, rec.GetReplaceRotation().z + shift);
                obj.GetComponent<EngineTag>().ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr3D(
                  obj.transform.localPosition,
                  Quaternion.Euler(newRot),
                  obj.transform.localScale,
                  newRot);
                obj.transform.localRotation = Quaternion.Euler(newRot);
                rec.SetReplaceRotation(newRot);
            }
        }
        else if (index == 7)
        {
            //大小X
            foreach (var obj in Engine.EngineSelection.Objects)
            {
                Vector3 rot = obj.GetComponent<TransformRecorder>().GetReplaceRotation();
                // Scale is shifted as is, with no lower bound applied here. Example: 0.1 with
                // shift -0.3 gives -0.2.
                Vector3 newScale = new Vector3(obj.transform.localScale.x + shift, obj.transform.localScale.y, obj.transform.localScale.z);
                obj.GetComponent<EngineTag>().ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr3D(
                    obj.transform.localPosition,
                    Quaternion.Euler(rot),
                    newScale,
                    rot);
                obj.transform.localScale = newScale;
            }
        }
        else if (index == 8)
        {
            //大小Y
            foreach (var obj in Engine.EngineSelection.Objects)
            {
                Vector3 rot = obj.GetComponent<TransformRecorder>().GetReplaceRotation();
                // Y scale step; rotation is taken from the stored angles, as for x.
                Vector3 newScale = new Vector3(obj.transform.localScale.x, obj.transform.localScale.y + shift, obj.transform.localScale.z);
                obj.GetComponent<EngineTag>().ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr3D(
                    obj.transform.localPosition,
                    Quaternion.Euler(rot),
                    newScale,
                    rot);
                obj.transform.localScale = newScale;
            }
        }
        else if (index == 9)
        {
            //大小Z
            foreach (var obj in Engine.EngineSelection.Objects)
            {
                Vector3 rot = obj.GetComponent<TransformRecorder>().GetReplaceRotation();
                // Z scale step; rotation is taken from the stored angles, as for x.
                Vector3 newScale = new Vector3(obj.transform.localScale.x, obj.transform.localScale.y, obj.transform.localScale.z + shift);
                obj.GetComponent<EngineTag>().ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr3D(
                    obj.transform.localPosition,
                    Quaternion.Euler(rot),
                    newScale,
                    rot);
                obj.transform.localScale = newScale;
            }
        }

    }

    #endregion

    /// <summary>
    /// 旋转小手柄拖动刷新界面
    /// </summary>
    public void DragRotationHandle(int index, Vector3 Axis, float shift)
    {
        // Per-step handler for the rotation handle. Axis times shift gives a per-axis delta. For
        // each nonzero axis, the matching field text is advanced by that delta. Every selected
        // object's recorder is then reset from its Transform's eulerAngles and its data rebuilt
        // from them. Example: Axis (0,1,0) with shift 5 adds 5 to the y field text.
        Vector3 rotate = new Vector3(Axis.x * shift, Axis.y * shift, Axis.z * shift);
        if (rotate.x != 0)
        {
            //x不为0，移动了x轴的拖柄
            if (float.TryParse(rotationInputX.text, out float num))
            {
                num += rotate.x;
                // This text write raises SetRotationX, which only reformats while rotateLock is
                // set. The sum is later replaced when DragPositionHandle refreshes the fields from
                // the recorders.
                rotationInputX.text = num.ToString();
            }
            foreach (var obj in Engine.EngineSelection.Objects)
            {
                TransformRecorder rec = obj.GetComponent<TransformRecorder>();
                // Resetting from eulerAngles brings the stored angles into Unity's 0 to 360 form.
                // A stored 370 therefore reads 10 after a handle rotation.
                rec.SetReplaceRotation(obj.transform.localRotation.eulerAngles);
                obj.GetComponent<EngineTag>().ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr3D(
                    obj.transform.localPosition,
                    obj.transform.localRotation,
                    obj.transform.localScale,
                    rec.GetReplaceRotation());
            }
        }
        if (rotate.y != 0)
        {
            //y不为0，移动了y轴的拖柄
            if (float.TryParse(rotationInputY.text, out float num))
            {
                num += rotate.y;
                rotationInputY.text = num.ToString();
            }
            foreach (var obj in Engine.EngineSelection.Objects)
            {
                TransformRecorder rec = obj.GetComponent<TransformRecorder>();
                rec.SetReplaceRotation(obj.transform.localRotation.eulerAngles);
                obj.GetComponent<EngineTag>().ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr3D(
                    obj.transform.localPosition,
                    obj.transform.localRotation,
                    obj.transform.localScale,
                    rec.GetReplaceRotation());
            }
        }
        if (rotate.z != 0)
        {
            //z不为0，移动了z轴的拖柄
            if (float.TryParse(rotationInputZ.text, out float num))
            {
                num += rotate.z;
                rotationInputZ.text = num.ToString();
            }
            foreach (var obj in Engine.EngineSelection.Objects)
            {
                TransformRecorder rec = obj.GetComponent<TransformRecorder>();
                rec.SetReplaceRotation(obj.transform.localRotation.eulerAngles);
                obj.GetComponent<EngineTag>().ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr3D(
                    obj.transform.localPosition,
                    obj.transform.localRotation,
                    obj.transform.localScale,
                    rec.GetReplaceRotation());
            }
        }
        // The final field refresh and data rebuild are shared with the position handle.
        DragPositionHandle();
    }

    /// <summary>
    /// 大手柄拖动刷新界面
    /// </summary>
    public void DragPositionHandle()
    {
        // Per-step handler for the position handle, also run at the end of each rotation step. The
        // fields refresh first from the current transforms. Then each selected object's recorder
        // is reset to its Transform's eulerAngles and its data rebuilt from position, rotation and
        // scale. Undo is left to OnDragStart and OnDragEnd.
        SetupInputFieldValue();
        foreach (var obj in Engine.EngineSelection.Objects)
        {
            TransformRecorder rec = obj.GetComponent<TransformRecorder>();
            rec.SetReplaceRotation(obj.transform.localRotation.eulerAngles);
            obj.GetComponent<EngineTag>().ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr3D(
                    obj.transform.localPosition,
                    obj.transform.localRotation,
                    obj.transform.localScale,
                    rec.GetReplaceRotation());
        }
    }

    /// <summary>
    /// 缩放小手柄拖动刷新界面
    /// </summary>
    public void DragScaleHandle()
    {
        // Per-step handler for the scale handle. It takes the same steps as DragPositionHandle,
        // including resetting the stored angles to eulerAngles.
        SetupInputFieldValue();
        foreach (var obj in Engine.EngineSelection.Objects)
        {
            TransformRecorder rec = obj.GetComponent<TransformRecorder>();
            rec.SetReplaceRotation(obj.transform.localRotation.eulerAngles);
            obj.GetComponent<EngineTag>().ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr3D(
                    obj.transform.localPosition,
                    obj.transform.localRotation,
                    obj.transform.localScale,
                    rec.GetReplaceRotation());
        }
    }

    /// <summary>
    /// 修改完其他属性后更新摆放状态方法
    /// </summary>
    public void UpdateTransform()
    {
        // Hooked to FireUpdate on the selected object's ValvovexCodableGameObject components, so
        // changes made elsewhere show in the fields.
        SetupInputFieldValue();
    }

    /// <summary>
    /// Unhooks every listener this panel added, including those on EngineObjController's handles,
    /// so a destroyed panel is not called by later drags.
    /// </summary>
    private void OnDestroy()
    {
        base.OnDestroy();
        RemoveAllDelegate();
    }

    //如果被编辑的物体是场景相机并且当前视角模式为平面模式，同时更新主相机的旋转
    //在屏幕方框模式下主相机和场景相机不应该同时移动
    //平面模式下主相机应该以屏幕方框的中点为中心，场景相机旋转和移动时都要保持这个性质
    private void UpdateMainCameraRotation()
    {
        // Acts only for a camera selection in the First view aspect. The main camera takes the
        // first selected object's world rotation, and the main camera's parent takes its world
        // position. Camera.main must have a parent in that mode.
        if (isCamera && EngineStatus.currentViewAspect == ViewAspect.First)
        {
            Camera.main.transform.rotation = Engine.EngineSelection.Objects[0].transform.rotation;
            Camera.main.transform.parent.position = Engine.EngineSelection.Objects[0].transform.position;
        }
    }

    #region 代理方法

    /// <summary>
    /// Wires the value-changed and end-edit handlers, the reset button, and the begin, step and end
    /// events of the three scene handles. All three handles share OnDragStart and OnDragEnd, so any
    /// handle drag is one undo step.
    /// </summary>
    private void AssignAllDelegate()
    {
        postionInputX.onValueChanged.AddListener(this.SetPositionX);
        postionInputY.onValueChanged.AddListener(this.SetPositionY);
        postionInputZ.onValueChanged.AddListener(this.SetPositionZ);

        rotationInputX.onValueChanged.AddListener(this.SetRotationX);
        rotationInputY.onValueChanged.AddListener(this.SetRotationY);
        rotationInputZ.onValueChanged.AddListener(this.SetRotationZ);

        scaleInputX.onValueChanged.AddListener(this.SetScaleX);
        scaleInputY.onValueChanged.AddListener(this.SetScaleY);
        scaleInputZ.onValueChanged.AddListener(this.SetScaleZ);

        postionInputX.onEndEdit.AddListener(this.OnEndEditPositionX);
        postionInputY.onEndEdit.AddListener(this.OnEndEditPositionY);
        postionInputZ.onEndEdit.AddListener(this.OnEndEditPositionZ);

        rotationInputX.onEndEdit.AddListener(this.OnEndEditRotationX);
        rotationInputY.onEndEdit.AddListener(this.OnEndEditRotationY);
        rotationInputZ.onEndEdit.AddListener(this.OnEndEditRotationZ);

        scaleInputX.onEndEdit.AddListener(this.OnEndEditScaleX);
        scaleInputY.onEndEdit.AddListener(this.OnEndEditScaleY);
        scaleInputZ.onEndEdit.AddListener(this.OnEndEditScaleZ);

        restButton.onClick.AddListener(this.OnRestButtonClick);



        // Position handle steps go to DragPositionHandle, while rotation steps below go to
        // DragRotationHandle, which ends by calling DragPositionHandle.
        EngineObjController.Instance.positionHandle.BeginDrag.AddListener(this.OnDragStart);
        EngineObjController.Instance.positionHandle.Draging.AddListener(this.DragPositionHandle);
        EngineObjController.Instance.positionHandle.EndDrag.AddListener(this.OnDragEnd);

        EngineObjController.Instance.rotationHandle.BeginDrag.AddListener(this.OnDragStart);
        EngineObjController.Instance.rotationHandle.Draging.AddListener(this.DragRotationHandle);
        EngineObjController.Instance.rotationHandle.EndDrag.AddListener(this.OnDragEnd);

        EngineObjController.Instance.scaleHandle.BeginDrag.AddListener(this.OnDragStart);
        EngineObjController.Instance.scaleHandle.Draging.AddListener(this.DragScaleHandle);
        EngineObjController.Instance.scaleHandle.EndDrag.AddListener(this.OnDragEnd);

        // FireUpdate is hooked only for a single selection. With several objects selected, changes
        // from those components do not refresh the fields.
        if (Engine.EngineSelection.Objects.Count == 1)
        {
            foreach (var item in Engine.EngineSelection.Objects[0].GetComponents<ValvovexCodableGameObject>())
            { 
                item.FireUpdate += this.UpdateTransform;
            }
        }


    }

    /// <summary>
    /// Mirrors AssignAllDelegate and InitDragField. The input fields drop all their listeners, not
    /// only those added here. The handles, sliders and reset button lose only this panel's
    /// handlers, so listeners added by other code to them remain.
    /// </summary>
    private void RemoveAllDelegate()
    {
        //小手柄
        foreach (var item in dragFields)
        {
            item.BeginDrag.RemoveListener(this.OnDragStart);
            item.EndDrag.RemoveListener(this.OnDragEnd);
            item.Draging.RemoveListener(this.DragDragField);
        }

        //3D控件
        EngineObjController.Instance.rotationHandle.BeginDrag.RemoveListener(this.OnDragStart);
        EngineObjController.Instance.rotationHandle.EndDrag.RemoveListener(this.OnDragEnd);
        EngineObjController.Instance.rotationHandle.Draging.RemoveListener(this.DragRotationHandle);

        EngineObjController.Instance.positionHandle.BeginDrag.RemoveListener(this.OnDragStart);
        EngineObjController.Instance.positionHandle.EndDrag.RemoveListener(this.OnDragEnd);
        EngineObjController.Instance.positionHandle.Draging.RemoveListener(this.DragPositionHandle);

        EngineObjController.Instance.scaleHandle.BeginDrag.RemoveListener(this.OnDragStart);
        EngineObjController.Instance.scaleHandle.EndDrag.RemoveListener(this.OnDragEnd);
        EngineObjController.Instance.scaleHandle.Draging.RemoveListener(this.DragScaleHandle);

        //3D输入框
        postionInputX.onValueChanged.RemoveAllListeners();
        postionInputY.onValueChanged.RemoveAllListeners();
        postionInputZ.onValueChanged.RemoveAllListeners();
        rotationInputX.onValueChanged.RemoveAllListeners();
        rotationInputY.onValueChanged.RemoveAllListeners();
        rotationInputZ.onValueChanged.RemoveAllListeners();
        scaleInputX.onValueChanged.RemoveAllListeners();
        scaleInputY.onValueChanged.RemoveAllListeners();
        scaleInputZ.onValueChanged.RemoveAllListeners();
        postionInputX.onEndEdit.RemoveAllListeners();
        postionInputY.onEndEdit.RemoveAllListeners();
        postionInputZ.onEndEdit.RemoveAllListeners();
        rotationInputX.onEndEdit.RemoveAllListeners();
        rotationInputY.onEndEdit.RemoveAllListeners();
        rotationInputZ.onEndEdit.RemoveAllListeners();
        scaleInputX.onEndEdit.RemoveAllListeners();
        scaleInputY.onEndEdit.RemoveAllListeners();
        scaleInputZ.onEndEdit.RemoveAllListeners();

        restButton.onClick.RemoveListener(this.OnRestButtonClick);
        // targetTransform is null only if InitObj never ran, as when Start returned early.
        // Removing a handler that was never added leaves a C# event unchanged, so this also runs
        // after a multi-object selection.
        if (targetTransform != null)
        {
            foreach (var item in targetTransform.gameObject.GetComponents<ValvovexCodableGameObject>())
            {
                item.FireUpdate -= this.UpdateTransform;
            }
        }
    }

    #endregion
}
