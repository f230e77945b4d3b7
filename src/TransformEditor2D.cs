/*
 * Edits the 2D transform of every selected object from a panel of text inputs, drag fields, nudge
 * buttons, nine alignment buttons and a reset button. Each edit follows the same path: it
 * snapshots the object's ObjectData as JSON, changes the RectTransform, rebuilds transformAttr
 * from the live RectTransform through DataHelper, snapshots again, and passes the before/after
 * pairs to EngineUndoHelper.RecordModify as one undo step. Update sets isEditing from input focus,
 * and the value-changed handlers use it to tell user typing, which changes objects, from text
 * written by code, which is only reformatted. Drag edits are split across OnDragStart,
 * DragDragField and OnDragEnd, which share the modifyCatches field, so a whole drag becomes one
 * undo step.
 */
using System.Collections.Generic;
using static EngineUndoHelper;
using Engine;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Newtonsoft.Json.Linq;

/// <summary>
/// 2D版属性编辑器
/// </summary>
public class TransformEditor2D : CanFoldEditor
{
    public InspectorWindow inspectorWindow;

    /// <summary>
    /// Recomputed every frame in Update as true while any of the seven input fields has focus. The
    /// OnXxxChanged handlers read it to decide between applying a typed value to the selection and
    /// only reformatting text that code has just written.
    /// </summary>
    private bool isEditing = false;

    /// <summary>
    /// Bound to OnRestButtonClick in AssignAllDelegate.
    /// </summary>
    public Button restButton;
    public InputField postionInputX;
    public InputField postionInputY;
    public InputField sizeInputWidth;
    /// <summary>
    /// When on, typed and dragged width or height edits also change the other axis so the object's
    /// current height-to-width ratio is kept.
    /// </summary>
    public Toggle fixedSizeRatioToggle;
    public InputField sizeInputHeight;
    public InputField scaleInputX;
    /// <summary>
    /// When on, typed and dragged scale edits also change the other axis so the object's current
    /// y-to-x scale ratio is kept.
    /// </summary>
    public Toggle fixedScaleRatioToggle;
    public InputField scaleInputY;
    public InputField rotationInputZ;
    /// <summary>
    /// Each field's BeginDrag, Draging and EndDrag events go to OnDragStart, DragDragField and
    /// OnDragEnd. The index that Draging passes picks the property: 1 and 2 position, 3 and 4 size,
    /// 5 and 6 scale, 7 rotation.
    /// </summary>
    public DragField[] dragFields;
    /// <summary>
    /// Elements 0 to 3 get click handlers in InitAdjustBtn that move the selection one local unit
    /// left, right, down and up, so the array needs at least four entries.
    /// </summary>
    public Button[] adjustButton;
    /// <summary>
    /// Nine direction signs, indexed 0 to 8 from top-left to bottom-right in reading order. x is -1
    /// for left, 0 for center and 1 for right; y is 1 for top, 0 for middle and -1 for bottom.
    /// Start fills the array and overwrites any values assigned in the Inspector.
    /// </summary>
    public Vector2[] alignmentFactor = new Vector2[9];
    /// <summary>
    /// The nine alignment buttons. Each is bound to the OnAnchor…Click method that passes the
    /// matching alignmentFactor index.
    /// </summary>
    public Button LeftTopButton;
    public Button CenterTopButton;
    public Button RightTopButton;
    public Button LeftCenterButton;
    public Button CenterCenterButton;
    public Button RightCenterButton;
    public Button LeftBottomButton;
    public Button CenterBottomButton;
    public Button RightBottomButton;
    /// <summary>
    /// Set to true in OnDragStart and to false in OnDragEnd, so it is true for the span of a
    /// drag-field drag.
    /// </summary>
    public bool rotateLock;

    /// <summary>
    /// Read only in RemoveAllDelegate, which unsubscribes SetupInputFieldValue from its
    /// onTransforming event when the reference is non-null.
    /// </summary>
    private EngineUITransfrom engineUITransfrom;

    /// <summary>
    /// Holds the undo entries for a drag in progress. OnDragStart creates it with pre-drag JSON and
    /// a null aftJSON, and OnDragEnd fills in aftJSON. The click handlers declare local lists with
    /// the same name, and those shadow this field.
    /// </summary>
    private List<ModifyCatch> modifyCatches;

    // Start is called before the first frame update
    protected override void Start()
    {
        // The base class start-up runs before this editor's own initialisation.
        base.Start();

        // Must run before any alignment button is clicked, because AlignmentShift and SizeShift
        // index into alignmentFactor.
        InitAlignmentFactor();
        // InitDragField reads EngineSelection.Objects[0], so the selection must hold at least one
        // object when this editor starts.
        InitDragField();
        InitAdjustBtn();

        // Listeners are attached before the inputs are filled. Writing the text in
        // SetupInputFieldValue then reaches the value-changed handlers, but no field has focus
        // yet, so they only reformat and record no undo.
        AssignAllDelegate();
        SetupInputFieldValue();
    }

    /// <summary>
    /// 初始化对齐参照
    /// </summary>
    private void InitAlignmentFactor()
    {
        // Example: index 5 (RightCenter) is (1, 0), which moves an object to the right edge at mid
        // height.
        alignmentFactor[0] = new Vector2(-1, 1);
        alignmentFactor[1] = new Vector2(0, 1);
        alignmentFactor[2] = new Vector2(1, 1);
        alignmentFactor[3] = new Vector2(-1, 0);
        alignmentFactor[4] = new Vector2(0, 0);
        alignmentFactor[5] = new Vector2(1, 0);
        alignmentFactor[6] = new Vector2(-1, -1);
        alignmentFactor[7] = new Vector2(0, -1);
        alignmentFactor[8] = new Vector2(1, -1);
    }

    /// <summary>
    /// 初始化变化值带控件
    /// </summary>
    private void InitDragField()
    {
        // Every drag field gets the same three handlers. The handlers themselves act on the whole
        // current selection, not only on TargetObject.
        foreach (DragField field in dragFields)
        {
            // Every field targets the first object selected at start-up, and nothing in this class
            // updates that target later.
            field.TargetObject = EngineSelection.Objects[0];
            field.BeginDrag.AddListener(OnDragStart);
            field.EndDrag.AddListener(OnDragEnd);
            field.Draging.AddListener(DragDragField);
        }
    }

    /// <summary>
    /// 初始化调整按钮
    /// </summary>
    private void InitAdjustBtn()
    {
        // Each of the four nudge handlers follows one pattern: snapshot ObjectData, shift
        // localPosition by one unit, rebuild transformAttr, snapshot again, record one undo step
        // for the whole selection, then refresh the inputs.
        adjustButton[0].onClick.AddListener(() =>
        {
            // This local list is separate from the field of the same name, so a click never
            // touches the entries of a drag in progress.
            List<ModifyCatch> modifyCatches = new List<ModifyCatch>();
            foreach (GameObject sel in EngineSelection.Objects)
            {
                JObject preJson = sel.GetComponent<EngineTag>().ObjectData.ToJson();
                RectTransform rect = sel.GetComponent<RectTransform>();
                // Vector3.left is (-1, 0, 0), so every selected object moves one local unit to the
                // left.
                rect.localPosition += Vector3.left;
                EngineTag engineTag = sel.GetComponent<EngineTag>();
                // transformAttr is rebuilt after the move, so the following ToJson snapshot holds
                // the new position.
                sel.GetComponent<EngineTag>().ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr2D(
                    engineTag.ObjectData.transformAttr,
                    rect.anchoredPosition,
                    rect.localRotation,
                    rect.localScale,
                    rect.sizeDelta,
                    sel.GetComponent<TransformRecorder>().GetReplaceRotation()
                );
                JObject aftJson = sel.GetComponent<EngineTag>().ObjectData.ToJson();
                modifyCatches.Add(new ModifyCatch
                {
                    obj = sel,
                    preJSON = preJson,
                    aftJSON = aftJson
                });
            }
            // The whole selection's move is recorded as one undo step.
            EngineUndoHelper.RecordModify(modifyCatches);
            // Refreshes the inputs at once instead of waiting for Update.
            SetupInputFieldValue();
        });
        // Same pattern as the left nudge, with Vector3.right (+1 on x).
        adjustButton[1].onClick.AddListener(() =>
        {
            List<ModifyCatch> modifyCatches = new List<ModifyCatch>();
            foreach (GameObject sel in EngineSelection.Objects)
            {
                JObject preJson = sel.GetComponent<EngineTag>().ObjectData.ToJson();
                RectTransform rect = sel.GetComponent<RectTransform>();
                // Vector3.right is (1, 0, 0).
                rect.localPosition += Vector3.right;
                EngineTag engineTag = sel.GetComponent<EngineTag>();
                sel.GetComponent<EngineTag>().ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr2D(
                    engineTag.ObjectData.transformAttr,
                    rect.anchoredPosition3D,
                    rect.localRotation,
                    rect.localScale,
                    rect.sizeDelta,
                    sel.GetComponent<TransformRecorder>().GetReplaceRotation()
                );
                JObject aftJson = sel.GetComponent<EngineTag>().ObjectData.ToJson();
                modifyCatches.Add(new ModifyCatch
                {
                    obj = sel,
                    preJSON = preJson,
                    aftJSON = aftJson
                });
            }
            EngineUndoHelper.RecordModify(modifyCatches);
            SetupInputFieldValue();
        });
        // Same pattern, with Vector3.down (-1 on y).
        adjustButton[2].onClick.AddListener(() =>
        {
            List<ModifyCatch> modifyCatches = new List<ModifyCatch>();
            foreach (GameObject sel in EngineSelection.Objects)
            {
                JObject preJson = sel.GetComponent<EngineTag>().ObjectData.ToJson();
                RectTransform rect = sel.GetComponent<RectTransform>();
                rect.localPosition += Vector3.down;
                EngineTag engineTag = sel.GetComponent<EngineTag>();
                sel.GetComponent<EngineTag>().ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr2D(
                    engineTag.ObjectData.transformAttr,
                    rect.anchoredPosition3D,
                    rect.localRotation,
                    rect.localScale,
                    rect.sizeDelta,
                    sel.GetComponent<TransformRecorder>().GetReplaceRotation()
                );
                JObject aftJson = sel.GetComponent<EngineTag>().ObjectData.ToJson();
                modifyCatches.Add(new ModifyCatch
                {
                    obj = sel,
                    preJSON = preJson,
                    aftJSON = aftJson
                });
            }
            EngineUndoHelper.RecordModify(modifyCatches);
            SetupInputFieldValue();
        });
        // Same pattern, with Vector3.up (+1 on y).
        adjustButton[3].onClick.AddListener(() =>
        {
            List<ModifyCatch> modifyCatches = new List<ModifyCatch>();
            foreach (GameObject sel in EngineSelection.Objects)
            {
                JObject preJson = sel.GetComponent<EngineTag>().ObjectData.ToJson();
                RectTransform rect = sel.GetComponent<RectTransform>();
                rect.localPosition += Vector3.up;
                EngineTag engineTag = sel.GetComponent<EngineTag>();
                sel.GetComponent<EngineTag>().ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr2D(
                    engineTag.ObjectData.transformAttr,
                    rect.anchoredPosition3D,
                    rect.localRotation,
                    rect.localScale,
                    rect.sizeDelta,
                    sel.GetComponent<TransformRecorder>().GetReplaceRotation()
                );
                JObject aftJson = sel.GetComponent<EngineTag>().ObjectData.ToJson();
                modifyCatches.Add(new ModifyCatch
                {
                    obj = sel,
                    preJSON = preJson,
                    aftJSON = aftJson
                });
            }
            EngineUndoHelper.RecordModify(modifyCatches);
            SetupInputFieldValue();
        });
    }

    /// <summary>
    /// Runs every frame. It reads EngineSelection.Objects[0] unconditionally, so it needs a
    /// non-empty selection while this editor is active.
    /// </summary>
    private void Update()
    {
        // While the user types in any of the seven inputs, isEditing stays true. That lets the
        // value-changed handlers apply each keystroke to the selection.
        isEditing = postionInputX.isFocused || postionInputY.isFocused ||
                    sizeInputWidth.isFocused || sizeInputHeight.isFocused ||
                    scaleInputX.isFocused || scaleInputY.isFocused || rotationInputZ.isFocused;
        RectTransform rect = EngineSelection.Objects[0].GetComponent<RectTransform>();
        // Unity sets hasChanged when a transform changes and never clears it by itself. Nothing in
        // this class sets it back to false, so once set, the inputs are rewritten on every frame
        // in which none of them has focus.
        if (rect.hasChanged && !isEditing)
        {
            SetupInputFieldValue();
        }
    }

    /// <summary>
    /// 更新输入框的值
    /// </summary>
    private void SetupInputFieldValue()
    {
        // An empty selection leaves every input's text as it is.
        if (EngineSelection.Objects.Count == 0)
        {
            return;
        }
        // The first selected object supplies the values shown. The other objects are only compared
        // against it.
        RectTransform bg = EngineSelection.Objects[0].GetComponent<RectTransform>();
        // Each flag becomes true once some selected object differs from the first object's value
        // on that axis. A true flag makes the field show "-" when the selection holds more than
        // one object.
        bool isPosvaluesame1 = false;
        bool isPosvaluesame2 = false;
        bool isSizevaluesame3 = false;
        bool isSizevaluesame4 = false;
        bool isScalevaluesame5 = false;
        bool isScalevaluesame6 = false;
        bool isAnglevaluesame7 = false;
        // Position is shown from localPosition, while typed position edits write anchoredPosition.
        float posValue1 = bg.localPosition.x;
        float posValue2 = bg.localPosition.y;
        float sizeValue1 = bg.sizeDelta.x;
        float sizeValue2 = bg.sizeDelta.y;
        float scaleValue1 = bg.localScale.x;
        float scaleValue2 = bg.localScale.y;
        // eulerAngles.z lies in [0, 360), so a rotation set as -30 is shown as 330.
        float angleValue1 = bg.localRotation.eulerAngles.z;

        // A focused field is skipped so text the user is typing is not overwritten.
        if (!postionInputX.isFocused)
        {
            // The loop starts at index 0, which always matches itself, and stops at the first
            // object that differs.
            for (int i = 0; i < EngineSelection.Objects.Count; i++)
            {
                if (posValue1 != EngineSelection.Objects[i].transform.localPosition.x)
                {
                    isPosvaluesame1 = true;
                    break;
                }
            }
            // Example: two objects at x = 10 and x = 20 give "-". A single object always shows its
            // own value because of the Count > 1 test.
            if (isPosvaluesame1 && EngineSelection.Objects.Count > 1)
            {
                // Writing "-" reaches OnPositionXChanged, where TryParse fails, so nothing is
                // applied.
                postionInputX.text = "-";
            }
            else
            {
                // Both branches use the general "G" format, so 5 shows as "5" and 2.5 as "2.5".
                if (posValue1 % 1f == 0)
                {
                    postionInputX.text = posValue1.ToString("G");
                }
                else
                {
                    postionInputX.text = posValue1.ToString("G");
                }
            }
        }
        // Same as the X block, using localPosition.y.
        if (!postionInputY.isFocused)
        {
            for (int i = 0; i < EngineSelection.Objects.Count; i++)
            {
                if (posValue2 != EngineSelection.Objects[i].transform.localPosition.y)
                {
                    isPosvaluesame2 = true;
                    break;
                }
            }
            if (isPosvaluesame2 && EngineSelection.Objects.Count > 1)
            {
                postionInputY.text = "-";
            }
            else
            {
                if (posValue2 % 1f == 0)
                {
                    postionInputY.text = posValue2.ToString("G");
                }
                else
                {
                    postionInputY.text = posValue2.ToString("G");
                }
            }
        }
        // Width comes from the RectTransform's sizeDelta.x, so a stretched object shows its size
        // difference from its anchors, not its rendered width.
        if (!sizeInputWidth.isFocused)
        {
            for (int i = 0; i < EngineSelection.Objects.Count; i++)
            {
                if (sizeValue1 != EngineSelection.Objects[i].GetComponent<RectTransform>().sizeDelta.x)
                {
                    isSizevaluesame3 = true;
                    break;
                }
            }
            if (isSizevaluesame3 && EngineSelection.Objects.Count > 1)
            {
                sizeInputWidth.text = "-";
            }
            else
            {
                if (sizeValue1 % 1f == 0)
                {
                    sizeInputWidth.text = sizeValue1.ToString("G");
                }
                else
                {
                    sizeInputWidth.text = sizeValue1.ToString("G");
                }
            }
        }
        // Same as the width block, using sizeDelta.y.
        if (!sizeInputHeight.isFocused)
        {
            for (int i = 0; i < EngineSelection.Objects.Count; i++)
            {
                if (sizeValue2 != EngineSelection.Objects[i].GetComponent<RectTransform>().sizeDelta.y)
                {
                    isSizevaluesame4 = true;
                    break;
                }
            }
            if (isSizevaluesame4 && EngineSelection.Objects.Count > 1)
            {
                sizeInputHeight.text = "-";
            }
            else
            {
                if (sizeValue2 % 1f == 0)
                {
                    sizeInputHeight.text = sizeValue2.ToString("G");
                }
                else
                {
                    sizeInputHeight.text = sizeValue2.ToString("G");
                }
            }
        }
        // Scale is compared and shown from localScale.
        if (!scaleInputX.isFocused)
        {
            for (int i = 0; i < EngineSelection.Objects.Count; i++)
            {
                if (scaleValue1 != EngineSelection.Objects[i].transform.localScale.x)
                {
                    isScalevaluesame5 = true;
                    break;
                }
            }
            if (isScalevaluesame5 && EngineSelection.Objects.Count > 1)
            {
                scaleInputX.text = "-";
            }
            else
            {
                if (scaleValue1 % 1f == 0)
                {
                    scaleInputX.text = scaleValue1.ToString("G");
                }
                else
                {
                    scaleInputX.text = scaleValue1.ToString("G");
                }
            }
        }
        if (!scaleInputY.isFocused)
        {
            for (int i = 0; i < EngineSelection.Objects.Count; i++)
            {
                if (scaleValue2 != EngineSelection.Objects[i].transform.localScale.y)
                {
                    isScalevaluesame6 = true;
                    break;
                }
            }
            if (isScalevaluesame6 && EngineSelection.Objects.Count > 1)
            {
                scaleInputY.text = "-";
            }
            else
            {
                if (scaleValue2 % 1f == 0)
                {
                    scaleInputY.text = scaleValue2.ToString("G");
                }
                else
                {
                    scaleInputY.text = scaleValue2.ToString("G");
                }
            }
        }
        // Angles are compared with exact float equality, so two rotations that differ only by
        // rounding still make the field show "-".
        if (!rotationInputZ.isFocused)
        {
            for (int i = 0; i < EngineSelection.Objects.Count; i++)
            {
                if (angleValue1 != EngineSelection.Objects[i].transform.localRotation.eulerAngles.z)
                {
                    isAnglevaluesame7 = true;
                    break;
                }
            }
            if (isAnglevaluesame7 && EngineSelection.Objects.Count > 1)
            {
                rotationInputZ.text = "-";
            }
            else
            {
                if (angleValue1 % 1f == 0)
                {
                    rotationInputZ.text = angleValue1.ToString("G");
                }
                else
                {
                    rotationInputZ.text = angleValue1.ToString("G");
                }
            }
        }
    }

    #region 按下Rest按钮

    /// <summary>
    /// 按下Rest按钮
    /// </summary>
    private void OnRestButtonClick()
    {
        // Each selected object is put back to centered anchors and pivot, zero anchored position,
        // no rotation and unit scale. One undo step is recorded for the whole selection.
        List<ModifyCatch> modifyCatches = new List<ModifyCatch>();
        foreach (GameObject sel in EngineSelection.Objects)
        {
            JObject preJson = sel.GetComponent<EngineTag>().ObjectData.ToJson();
            RectTransform rect = sel.GetComponent<RectTransform>();
            // Anchors and pivot are set before anchoredPosition, so the zero position below places
            // the object's center on its parent's center.
            rect.anchorMin = new Vector2(0.5f, 0.5f);
            rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.anchoredPosition = Vector2.zero;
            rect.transform.localRotation = Quaternion.Euler(0, 0, 0);
            rect.transform.localScale = new Vector3(1, 1, 1);
            // Objects with a RawImage take the native size of their texture.
            rect.gameObject.GetComponent<RawImage>()?.SetNativeSize();
            // Marks the transform as changed so Update keeps the inputs in step.
            rect.hasChanged = true;
            // Webview objects are given a fixed size before transformAttr is rebuilt, so the
            // stored data and aftJSON hold it.
            if (sel.GetComponent<EngineTag>().ObjectData.resourceData.main_type == "webview")
            {
                sel.GetComponent<EngineTag>().GetComponent<RectTransform>().sizeDelta = new Vector2(720,405);
            }
            EngineTag engineTag = sel.GetComponent<EngineTag>();
            // Rebuilt only after all resets, including the webview size, so the stored data and
            // the after snapshot agree with the RectTransform.
            sel.GetComponent<EngineTag>().ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr2D(
                engineTag.ObjectData.transformAttr,
                rect.anchoredPosition3D,
                rect.localRotation,
                rect.localScale,
                rect.sizeDelta,
                sel.GetComponent<TransformRecorder>().GetReplaceRotation()
            );
            JObject aftJson = sel.GetComponent<EngineTag>().ObjectData.ToJson();
            modifyCatches.Add(new ModifyCatch
            {
                obj = sel,
                preJSON = preJson,
                aftJSON = aftJson
            });
        }
        EngineUndoHelper.RecordModify(modifyCatches);
        // Refreshes the inputs immediately to show the reset values.
        SetupInputFieldValue();
    }

    #endregion

    #region 点击位置输入框

    /// <summary>
    /// 在位置X值输入框中输入值
    /// </summary>
    /// <param name="value"></param>
    private void OnPositionXChanged(string value)
    {
        // Clearing the field writes "0". That text change calls this handler again with "0", and
        // if the field has focus, that call moves the selection to x = 0 and records an undo step.
        // The outer call then fails TryParse on the empty string.
        if (value == "")
        {
            postionInputX.text = "0";
        }
        // Text that is not a float, such as "-" or a partly typed "1e", changes nothing.
        if (float.TryParse(value, out float positionXValue))
        {
            // Without focus, the text was written by code such as SetupInputFieldValue, so it is
            // only reformatted and no object changes.
            if(!isEditing)
            {
                string displayStr = "";
                if (positionXValue % 1f == 0)
                {
                    displayStr = positionXValue.ToString("G");
                }
                else
                {
                    displayStr = positionXValue.ToString("G");
                }
                postionInputX.text = displayStr;
                return;
            }
            // Every parsable keystroke records its own undo step. Typing "12" records a move to x
            // = 1 and then one to x = 12.
            List<ModifyCatch> modifyCatches = new List<ModifyCatch>();
            foreach (GameObject bgObj in EngineSelection.Objects)
            {
                JObject preJson = bgObj.GetComponent<EngineTag>().ObjectData.ToJson();
                RectTransform bg = bgObj.GetComponent<RectTransform>();
                // Only x is replaced; y keeps its current anchored value.
                Vector2 pos = bg.anchoredPosition;
                pos.x = positionXValue;
                bg.anchoredPosition = new Vector2(pos.x, pos.y);
                // Marks the change so Update refreshes the other inputs once focus leaves.
                bg.hasChanged = true;
                EngineTag engineTag = bgObj.GetComponent<EngineTag>();
                // transformAttr is rebuilt from the updated RectTransform so that aftJson carries
                // the new position.
                bgObj.GetComponent<EngineTag>().ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr2D(
                    engineTag.ObjectData.transformAttr,
                    bg.anchoredPosition3D,
                    bg.localRotation,
                    bg.localScale,
                    bg.sizeDelta,
                    bgObj.GetComponent<TransformRecorder>().GetReplaceRotation()
                );
                JObject aftJson = bgObj.GetComponent<EngineTag>().ObjectData.ToJson();
                modifyCatches.Add(new ModifyCatch
                {
                    obj = bgObj,
                    preJSON = preJson,
                    aftJSON = aftJson
                });
            }
            EngineUndoHelper.RecordModify(modifyCatches);
        }
    }

    /// <summary>
    /// 在位置Y值输入框中输入值
    /// </summary>
    /// <param name="value"></param>
    private void OnPositionYChanged(string value)
    {
        // Mirrors OnPositionXChanged for the y axis. Clearing the field writes "0", which
        // re-enters this handler.
        if (value == "")
        {
            postionInputY.text = "0";
        }
        // Unparsable text leaves every object unchanged.
        if (float.TryParse(value, out float positionYValue))
        {
            if (!isEditing)
            {
                string displayStr = "";
                if (positionYValue % 1f == 0)
                {
                    displayStr = positionYValue.ToString("G");
                }
                else
                {
                    displayStr = positionYValue.ToString("G");
                }
                postionInputY.text = displayStr;
                return;
            }
            List<ModifyCatch> modifyCatches = new List<ModifyCatch>();
            foreach (GameObject bgObj in EngineSelection.Objects)
            {
                JObject preJson = bgObj.GetComponent<EngineTag>().ObjectData.ToJson();
                RectTransform bg = bgObj.GetComponent<RectTransform>();
                // Only y is replaced; x keeps its current anchored value.
                Vector2 pos = bg.anchoredPosition;
                pos.y = positionYValue;
                bg.anchoredPosition = new Vector2(pos.x, pos.y);
                bg.hasChanged = true;
                EngineTag engineTag = bgObj.GetComponent<EngineTag>();
                bgObj.GetComponent<EngineTag>().ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr2D(
                    engineTag.ObjectData.transformAttr,
                    bg.anchoredPosition3D,
                    bg.localRotation,
                    bg.localScale,
                    bg.sizeDelta,
                    bgObj.GetComponent<TransformRecorder>().GetReplaceRotation()
                );
                JObject aftJson = bgObj.GetComponent<EngineTag>().ObjectData.ToJson();
                modifyCatches.Add(new ModifyCatch
                {
                    obj = bgObj,
                    preJSON = preJson,
                    aftJSON = aftJson
                });
            }
            EngineUndoHelper.RecordModify(modifyCatches);
        }
    }

    #endregion

    #region 点击Position输入框后失焦

    /// <summary>
    /// 点击位置X输入框后失焦
    /// </summary>
    /// <param name="value"></param>
    private void OnEndEditPositionX(string value)
    {
        // Runs when editing of the field ends. It writes "0" for empty text and reformats a valid
        // number, and it neither moves objects nor records undo.
        if (value == "")
        {
            postionInputX.text = "0";
        }
        if (float.TryParse(value, out float positionXValue))
        {
            string displayStr = "";
            if (positionXValue % 1f == 0)
            {
                displayStr = positionXValue.ToString("G");
            }
            else
            {
                displayStr = positionXValue.ToString("G");
            }
            postionInputX.text = displayStr;
        }
    }

    /// <summary>
    /// 点击位置Y输入框后失焦
    /// </summary>
    /// <param name="value"></param>
    private void OnEndEditPositionY(string value)
    {
        // Same end-of-edit reformatting for the y field.
        if (value == "")
        {
            postionInputY.text = "0";
        }
        if (float.TryParse(value, out float positionYValue))
        {
            string displayStr = "";
            if (positionYValue % 1f == 0)
            {
                displayStr = positionYValue.ToString("G");
            }
            else
            {
                displayStr = positionYValue.ToString("G");
            }
            postionInputY.text = displayStr;
        }
    }

    #endregion

    #region 在Size输入框中输入值

    /// <summary>
    /// 在大小W值输入框中输入值
    /// </summary>
    /// <param name="value"></param>
    private void OnSizeWidthChanged(string value)
    {
        // Clearing the field writes "0", which re-enters this handler. If the field has focus,
        // that call sets the width to 0.001.
        if (value == "")
        {
            sizeInputWidth.text = "0";
        }
        if (float.TryParse(value, out float sizeWValue))
        {
            // Without focus, the text came from code and is only reformatted.
            if(!isEditing)
            {
                string displayStr = "";
                if (sizeWValue % 1f == 0)
                {
                    displayStr = sizeWValue.ToString("G");
                }
                else
                {
                    displayStr = sizeWValue.ToString("G");
                }
                sizeInputWidth.text = displayStr;
                return;
            }
            // A typed 0 becomes 0.001, so no object is given a zero width that the ratio on the
            // next edit would divide by.
            if (sizeWValue == 0)
            {
                sizeWValue = 0.001f;
            }
            List<ModifyCatch> modifyCatches = new List<ModifyCatch>();
            foreach (GameObject bgObj in EngineSelection.Objects)
            {
                RectTransform bg = bgObj.GetComponent<RectTransform>();
                JObject preJson = bgObj.GetComponent<EngineTag>().ObjectData.ToJson();
                Vector2 size = bg.sizeDelta;
                // The ratio is taken from each object's own size before the width is replaced.
                // Example: 200×100 gives 0.5, and typing 300 with the ratio toggle on gives
                // 300×150; with it off, 300×100.
                float ratio = size.y / size.x;
                size.x = sizeWValue;
                if (fixedSizeRatioToggle.isOn)
                {
                    bg.sizeDelta = new Vector2(size.x, size.x * ratio);
                }
                else
                {
                    bg.sizeDelta = new Vector2(size.x, size.y);
                }
                // Marks the change so Update refreshes the inputs once focus leaves.
                bg.hasChanged = true;
                EngineTag engineTag = bgObj.GetComponent<EngineTag>();
                bgObj.GetComponent<EngineTag>().ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr2D(
                    engineTag.ObjectData.transformAttr,
                    bg.anchoredPosition3D,
                    bg.localRotation,
                    bg.localScale,
                    bg.sizeDelta,
                    bgObj.GetComponent<TransformRecorder>().GetReplaceRotation()
                );
                JObject aftJson = bgObj.GetComponent<EngineTag>().ObjectData.ToJson();
                modifyCatches.Add(new ModifyCatch
                {
                    obj = bgObj,
                    preJSON = preJson,
                    aftJSON = aftJson
                });
            }
            EngineUndoHelper.RecordModify(modifyCatches);
        }
    }

    /// <summary>
    /// 在大小H值输入框中输入值
    /// </summary>
    /// <param name="value"></param>
    private void OnSizeHeightChanged(string value)
    {
        // Mirrors OnSizeWidthChanged for height. Clearing the field writes "0", which re-enters
        // this handler.
        if (value == "")
        {
            sizeInputHeight.text = "0";
        }
        if (float.TryParse(value, out float sizeHValue))
        {
            if(!isEditing)
            {
                string displayStr = "";
                if (sizeHValue % 1f == 0)
                {
                    displayStr = sizeHValue.ToString("G");
                }
                else
                {
                    displayStr = sizeHValue.ToString("G");
                }
                sizeInputHeight.text = displayStr;
                return;
            }
            // A typed 0 becomes 0.001, so no object is given a zero height.
            if (sizeHValue == 0)
            {
                sizeHValue = 0.001f;
            }
            List<ModifyCatch> modifyCatches = new List<ModifyCatch>();
            foreach (GameObject bgObj in EngineSelection.Objects)
            {
                RectTransform bg = bgObj.GetComponent<RectTransform>();
                JObject preJson = bgObj.GetComponent<EngineTag>().ObjectData.ToJson();
                Vector2 size = bg.sizeDelta;
                // The ratio is width over height, read before the height is replaced. Example:
                // 200×100 gives 2, and typing 50 with the ratio toggle on gives 100×50.
                float ratio = size.x / size.y;
                size.y = sizeHValue;
                if (fixedSizeRatioToggle.isOn)
                {
                    bg.sizeDelta = new Vector2(size.y * ratio, size.y);
                }
                else
                {
                    bg.sizeDelta = new Vector2(size.x, size.y);
                }
                bg.hasChanged = true;
                EngineTag engineTag = bgObj.GetComponent<EngineTag>();
                bgObj.GetComponent<EngineTag>().ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr2D(
                    engineTag.ObjectData.transformAttr,
                    bg.anchoredPosition3D,
                    bg.localRotation,
                    bg.localScale,
                    bg.sizeDelta,
                    bgObj.GetComponent<TransformRecorder>().GetReplaceRotation()
                );
                JObject aftJson = bgObj.GetComponent<EngineTag>().ObjectData.ToJson();
                modifyCatches.Add(new ModifyCatch
                {
                    obj = bgObj,
                    preJSON = preJson,
                    aftJSON = aftJson
                });
            }
            EngineUndoHelper.RecordModify(modifyCatches);
        }
    }

    #endregion

    #region 点击Size输入框后失焦

    /// <summary>
    /// 点击Size W输入框后失焦
    /// </summary>
    /// <param name="value"></param>
    private void OnEndEditSizeWidth(string value)
    {
        // Reformats the width text when editing ends; sizes and undo history are untouched.
        if (value == "")
        {
            sizeInputWidth.text = "0";
        }
        if (float.TryParse(value, out float sizeWValue))
        {
            string displayStr = "";
            if (sizeWValue % 1f == 0)
            {
                displayStr = sizeWValue.ToString("G");
            }
            else
            {
                displayStr = sizeWValue.ToString("G");
            }
            sizeInputWidth.text = displayStr;
        }
    }

    /// <summary>
    /// 点击Size H输入框后失焦
    /// </summary>
    /// <param name="value"></param>
    private void OnEndEditSizeHeight(string value)
    {
        // Reformats the height text when editing ends; sizes and undo history are untouched.
        if (value == "")
        {
            sizeInputHeight.text = "0";
        }
        if (float.TryParse(value, out float sizeHValue))
        {
            string displayStr = "";
            if (sizeHValue % 1f == 0)
            {
                displayStr = sizeHValue.ToString("G");
            }
            else
            {
                displayStr = sizeHValue.ToString("G");
            }
            sizeInputHeight.text = displayStr;
        }
    }

    #endregion

    #region 在Scale输入框中输入值

    /// <summary>
    /// 在缩放X值输入框中输入值
    /// </summary>
    /// <param name="value"></param>
    private void OnScaleXChanged(string value)
    {
        // Same flow as the size handlers, applied to localScale. Clearing the field writes "0",
        // which re-enters this handler.
        if (value == "")
        {
            scaleInputX.text = "0";
        }
        if (float.TryParse(value, out float scaleXValue))
        {
            if(!isEditing)
            {
                string displayStr = "";
                if (scaleXValue % 1f == 0)
                {
                    displayStr = scaleXValue.ToString("G");
                }
                else
                {
                    displayStr = scaleXValue.ToString("G");
                }
                scaleInputX.text = displayStr;
                return;
            }
            // A typed 0 becomes 0.001, so no object is scaled to zero on x.
            if (scaleXValue == 0)
            {
                scaleXValue = 0.001f;
            }
            List<ModifyCatch> modifyCatches = new List<ModifyCatch>();
            foreach (GameObject bgObj in EngineSelection.Objects)
            {
                JObject preJson = bgObj.GetComponent<EngineTag>().ObjectData.ToJson();
                RectTransform bg = bgObj.GetComponent<RectTransform>();
                Vector3 scale = bgObj.transform.localScale;
                // The ratio is y over x, read before x is replaced. Example: scale (2, 1) gives
                // 0.5, and typing 4 with the ratio toggle on gives (4, 2, 1).
                float ratio = scale.y / scale.x;
                scale.x = scaleXValue;
                if (fixedScaleRatioToggle.isOn)
                {
                    // The z scale is always written as 1, whatever it was before.
                    bgObj.transform.localScale = new Vector3(scale.x, scale.x * ratio, 1);
                }
                else
                {
                    bgObj.transform.localScale = new Vector3(scale.x, scale.y, 1);
                }
                bg.hasChanged = true;
                EngineTag engineTag = bgObj.GetComponent<EngineTag>();
                bgObj.GetComponent<EngineTag>().ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr2D(
                    engineTag.ObjectData.transformAttr,
                    bg.anchoredPosition3D,
                    bg.localRotation,
                    bg.localScale,
                    bg.sizeDelta,
                    bgObj.GetComponent<TransformRecorder>().GetReplaceRotation()
                );
                JObject aftJson = bgObj.GetComponent<EngineTag>().ObjectData.ToJson();
                modifyCatches.Add(new ModifyCatch
                {
                    obj = bgObj,
                    preJSON = preJson,
                    aftJSON = aftJson
                });
            }
            EngineUndoHelper.RecordModify(modifyCatches);
        }
    }

    /// <summary>
    /// 在缩放Y值输入框中输入值
    /// </summary>
    /// <param name="value"></param>
    private void OnScaleYChanged(string value)
    {
        // Mirrors OnScaleXChanged for the y axis.
        if (value == "")
        {
            scaleInputY.text = "0";
        }
        if (float.TryParse(value, out float scaleYValue))
        {
            if(!isEditing)
            {
                string displayStr = "";
                if (scaleYValue % 1f == 0)
                {
                    displayStr = scaleYValue.ToString("G");
                }
                else
                {
                    displayStr = scaleYValue.ToString("G");
                }
                scaleInputY.text = displayStr;
                return;
            }
            // A typed 0 becomes 0.001, so no object is scaled to zero on y.
            if (scaleYValue == 0)
            {
                scaleYValue = 0.001f;
            }
            List<ModifyCatch> modifyCatches = new List<ModifyCatch>();
            foreach (GameObject bgObj in EngineSelection.Objects)
            {
                JObject preJson = bgObj.GetComponent<EngineTag>().ObjectData.ToJson();
                RectTransform bg = bgObj.GetComponent<RectTransform>();
                Vector3 scale = bgObj.transform.localScale;
                // The ratio is x over y, read before y is replaced. Example: scale (2, 1) gives 2,
                // and typing 3 with the ratio toggle on gives (6, 3, 1).
                float ratio = scale.x / scale.y;
                scale.y = scaleYValue;
                if (fixedScaleRatioToggle.isOn)
                {
                    bgObj.transform.localScale = new Vector3(scale.y * ratio, scale.y, 1);
                }
                else
                {
                    bgObj.transform.localScale = new Vector3(scale.x, scale.y, 1);
                }
                bg.hasChanged = true;
                EngineTag engineTag = bgObj.GetComponent<EngineTag>();
                bgObj.GetComponent<EngineTag>().ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr2D(
                    engineTag.ObjectData.transformAttr,
                    bg.anchoredPosition3D,
                    bg.localRotation,
                    bg.localScale,
                    bg.sizeDelta,
                    bgObj.GetComponent<TransformRecorder>().GetReplaceRotation()
                );
                JObject aftJson = bgObj.GetComponent<EngineTag>().ObjectData.ToJson();
                modifyCatches.Add(new ModifyCatch
                {
                    obj = bgObj,
                    preJSON = preJson,
                    aftJSON = aftJson
                });
            }
            EngineUndoHelper.RecordModify(modifyCatches);
        }
    }

    #endregion

    #region 点击Scale输入框后失焦

    /// <summary>
    /// 点击Scale X输入框后失焦
    /// </summary>
    /// <param name="value"></param>
    private void OnEndEditScaleX(string value)
    {
        // Reformats the scale x text when editing ends; the scale itself is untouched.
        if (value == "")
        {
            scaleInputX.text = "0";
        }
        if (float.TryParse(value, out float scaleXValue))
        {
            string displayStr = "";
            if (scaleXValue % 1f == 0)
            {
                displayStr = scaleXValue.ToString("G");
            }
            else
            {
                displayStr = scaleXValue.ToString("G");
            }
            scaleInputX.text = displayStr;
        }
    }

    /// <summary>
    /// 点击Scale Y输入框后失焦
    /// </summary>
    /// <param name="value"></param>
    private void OnEndEditScaleY(string value)
    {
        // Reformats the scale y text when editing ends; the scale itself is untouched.
        if (value == "")
        {
            scaleInputY.text = "0";
        }
        if (float.TryParse(value, out float scaleYValue))
        {
            string displayStr = "";
            if (scaleYValue % 1f == 0)
            {
                displayStr = scaleYValue.ToString("G");
            }
            else
            {
                displayStr = scaleYValue.ToString("G");
            }
            scaleInputY.text = displayStr;
        }
    }

    #endregion

    #region 在Rotation输入框中输入值

    /// <summary>
    /// 在Z值方向值输入框中输入值
    /// </summary>
    /// <param name="value"></param>
    private void OnRotationZChanged(string value)
    {
        // Unlike the other value handlers, this one returns before the empty-text check when the
        // field has no focus. Text written by code is therefore neither reformatted nor applied.
        if (!isEditing)
        {
            return;
        }
        // Clearing the focused field writes "0". That re-enters this handler and rotates the
        // selection to 0 on z.
        if (value == "")
        {
            rotationInputZ.text = "0";
        }
        if (float.TryParse(value, out float rotationZValue))
        {
            List<ModifyCatch> modifyCatches = new List<ModifyCatch>();
            foreach (GameObject bgObj in EngineSelection.Objects)
            {
                JObject preJson = bgObj.GetComponent<EngineTag>().ObjectData.ToJson();
                RectTransform bg = bgObj.GetComponent<RectTransform>();
                // The x and y Euler angles are kept and only z is replaced. Example: typing 450
                // gives the same rotation as 90, and the field shows 90 after Update refreshes it.
                Vector3 oldAngle = bgObj.transform.localRotation.eulerAngles;
                oldAngle.z = rotationZValue;
                bgObj.transform.localRotation = Quaternion.Euler(oldAngle.x, oldAngle.y, oldAngle.z);
                bg.hasChanged = true;
                EngineTag engineTag = bgObj.GetComponent<EngineTag>();
                bgObj.GetComponent<EngineTag>().ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr2D(
                    engineTag.ObjectData.transformAttr,
                    bg.anchoredPosition3D,
                    bg.localRotation,
                    bg.localScale,
                    bg.sizeDelta,
                    bgObj.GetComponent<TransformRecorder>().GetReplaceRotation()
                );
                JObject aftJson = bgObj.GetComponent<EngineTag>().ObjectData.ToJson();
                modifyCatches.Add(new ModifyCatch
                {
                    obj = bgObj,
                    preJSON = preJson,
                    aftJSON = aftJson
                });
            }
            EngineUndoHelper.RecordModify(modifyCatches);
        }
    }

    /// <summary>
    /// 点击Rotation Z输入框后失焦
    /// </summary>
    /// <param name="value"></param>
    private void OnEndEditRotationZ(string value)
    {
        // Reformats the rotation text when editing ends; the rotation is untouched.
        if (value == "")
        {
            rotationInputZ.text = "0";
        }
        if (float.TryParse(value, out float rotationZValue))
        {
            string displayStr = "";
            if (rotationZValue % 1f == 0)
            {
                displayStr = rotationZValue.ToString("G");
            }
            else
            {
                displayStr = rotationZValue.ToString("G");
            }
            rotationInputZ.text = displayStr;
        }
    }

    #endregion

    #region 调整锚点位置

    /// <summary>
    /// 点击设置LeftTop按钮
    /// </summary>
    public void OnAnchorLeftTopClick()
    {
        // Only a null list is guarded. An empty selection still reaches RecordModify with an empty
        // list, and it refreshes no inputs.
        if (EngineSelection.Objects == null)
        {
            return;
        }
        List<ModifyCatch> modifyCatches = new List<ModifyCatch>();
        foreach (GameObject sel in EngineSelection.Objects)
        {
            JObject preJson = sel.GetComponent<EngineTag>().ObjectData.ToJson();
            RectTransform rect = sel.GetComponent<RectTransform>();
            // New world position = root center + AlignmentShift(root) − SizeShift(object).
            // Example, all lossyScale 1: root 1920×1080 gives (−960, 540), and object 200×100
            // gives (−100, 50), so the object's center lands at root + (−860, 490) and its
            // top-left corner meets the root's. Because transform.position is the pivot's world
            // position, this lines up only when both pivots are centered and neither object is
            // rotated.
            sel.transform.position = EngineObject.root2D.GetComponent<RectTransform>().position + AlignmentShift(EngineObject.root2D.GetComponent<RectTransform>(), 0) - SizeShift(sel.GetComponent<RectTransform>(), 0);
            EngineTag engineTag = sel.GetComponent<EngineTag>();
            sel.GetComponent<EngineTag>().ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr2D(
                engineTag.ObjectData.transformAttr,
                rect.anchoredPosition3D,
                rect.localRotation,
                rect.localScale,
                rect.sizeDelta,
                sel.GetComponent<TransformRecorder>().GetReplaceRotation()
            );
            JObject aftJson = sel.GetComponent<EngineTag>().ObjectData.ToJson();
            modifyCatches.Add(new ModifyCatch
            {
                obj = sel,
                preJSON = preJson,
                aftJSON = aftJson
            });
        }
        // The whole selection's realignment is recorded as one undo step.
        EngineUndoHelper.RecordModify(modifyCatches);
        SetupInputFieldValue();
    }
    /// <summary>
    /// 点击设置CenterTop按钮
    /// </summary>
    public void OnAnchorCneterTopClick()
    {
        // Top-center alignment, index 1 = (0, 1). The object is horizontally centered and touches
        // the root's top edge.
        if (EngineSelection.Objects == null)
        {
            return;
        }
        List<ModifyCatch> modifyCatches = new List<ModifyCatch>();
        foreach (GameObject sel in EngineSelection.Objects)
        {
            JObject preJson = sel.GetComponent<EngineTag>().ObjectData.ToJson();
            RectTransform rect = sel.GetComponent<RectTransform>();
            sel.transform.position = EngineObject.root2D.GetComponent<RectTransform>().position + AlignmentShift(EngineObject.root2D.GetComponent<RectTransform>(), 1) - SizeShift(sel.GetComponent<RectTransform>(), 1);
            EngineTag engineTag = sel.GetComponent<EngineTag>();
            sel.GetComponent<EngineTag>().ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr2D(
                engineTag.ObjectData.transformAttr,
                rect.anchoredPosition3D,
                rect.localRotation,
                rect.localScale,
                rect.sizeDelta,
                sel.GetComponent<TransformRecorder>().GetReplaceRotation()
            );
            JObject aftJson = sel.GetComponent<EngineTag>().ObjectData.ToJson();
            modifyCatches.Add(new ModifyCatch
            {
                obj = sel,
                preJSON = preJson,
                aftJSON = aftJson
            });
        }
        EngineUndoHelper.RecordModify(modifyCatches);
        SetupInputFieldValue();
    }
    /// <summary>
    /// 点击设置RightTop按钮
    /// </summary>
    public void OnAnchorRightTopClick()
    {
        // Top-right alignment, index 2 = (1, 1).
        if (EngineSelection.Objects == null)
        {
            return;
        }
        List<ModifyCatch> modifyCatches = new List<ModifyCatch>();
        foreach (GameObject sel in EngineSelection.Objects)
        {
            JObject preJson = sel.GetComponent<EngineTag>().ObjectData.ToJson();
            RectTransform rect = sel.GetComponent<RectTransform>();
            sel.transform.position = EngineObject.root2D.GetComponent<RectTransform>().position + AlignmentShift(EngineObject.root2D.GetComponent<RectTransform>(), 2) - SizeShift(sel.GetComponent<RectTransform>(), 2);
            EngineTag engineTag = sel.GetComponent<EngineTag>();
            sel.GetComponent<EngineTag>().ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr2D(
                engineTag.ObjectData.transformAttr,
                rect.anchoredPosition3D,
                rect.localRotation,
                rect.localScale,
                rect.sizeDelta,
                sel.GetComponent<TransformRecorder>().GetReplaceRotation()
            );
            JObject aftJson = sel.GetComponent<EngineTag>().ObjectData.ToJson();
            modifyCatches.Add(new ModifyCatch
            {
                obj = sel,
                preJSON = preJson,
                aftJSON = aftJson
            });
        }
        EngineUndoHelper.RecordModify(modifyCatches);
        SetupInputFieldValue();
    }
    /// <summary>
    /// 点击设置LeftCenter按钮
    /// </summary>
    public void OnAnchorLeftCenterClick()
    {
        // Left-middle alignment, index 3 = (-1, 0). The object's left edge meets the root's left
        // edge at mid height.
        if (EngineSelection.Objects == null)
        {
            return;
        }
        List<ModifyCatch> modifyCatches = new List<ModifyCatch>();
        foreach (GameObject sel in EngineSelection.Objects)
        {
            JObject preJson = sel.GetComponent<EngineTag>().ObjectData.ToJson();
            RectTransform rect = sel.GetComponent<RectTransform>();
            sel.transform.position = EngineObject.root2D.GetComponent<RectTransform>().position + AlignmentShift(EngineObject.root2D.GetComponent<RectTransform>(), 3) - SizeShift(sel.GetComponent<RectTransform>(), 3);
            EngineTag engineTag = sel.GetComponent<EngineTag>();
            sel.GetComponent<EngineTag>().ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr2D(
                engineTag.ObjectData.transformAttr,
                rect.anchoredPosition3D,
                rect.localRotation,
                rect.localScale,
                rect.sizeDelta,
                sel.GetComponent<TransformRecorder>().GetReplaceRotation()
            );
            JObject aftJson = sel.GetComponent<EngineTag>().ObjectData.ToJson();
            modifyCatches.Add(new ModifyCatch
            {
                obj = sel,
                preJSON = preJson,
                aftJSON = aftJson
            });
        }
        EngineUndoHelper.RecordModify(modifyCatches);
        SetupInputFieldValue();
    }
    /// <summary>
    /// 点击设置CenterCenter按钮
    /// </summary>
    public void OnAnchorCenterCenterClick()
    {
        // Center alignment, index 4 = (0, 0). Both shifts are zero, so the object's position
        // becomes the root's position.
        if (EngineSelection.Objects == null)
        {
            return;
        }
        List<ModifyCatch> modifyCatches = new List<ModifyCatch>();
        foreach (GameObject sel in EngineSelection.Objects)
        {
            JObject preJson = sel.GetComponent<EngineTag>().ObjectData.ToJson();
            RectTransform rect = sel.GetComponent<RectTransform>();
            sel.transform.position = EngineObject.root2D.GetComponent<RectTransform>().position + AlignmentShift(EngineObject.root2D.GetComponent<RectTransform>(), 4) - SizeShift(sel.GetComponent<RectTransform>(), 4);
            EngineTag engineTag = sel.GetComponent<EngineTag>();
            sel.GetComponent<EngineTag>().ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr2D(
                engineTag.ObjectData.transformAttr,
                rect.anchoredPosition3D,
                rect.localRotation,
                rect.localScale,
                rect.sizeDelta,
                sel.GetComponent<TransformRecorder>().GetReplaceRotation()
            );
            JObject aftJson = sel.GetComponent<EngineTag>().ObjectData.ToJson();
            modifyCatches.Add(new ModifyCatch
            {
                obj = sel,
                preJSON = preJson,
                aftJSON = aftJson
            });
        }
        EngineUndoHelper.RecordModify(modifyCatches);
        SetupInputFieldValue();
    }
    /// <summary>
    /// 点击设置RightCenter按钮
    /// </summary>
    public void OnAnchorRightCenterClick()
    {
        // Right-middle alignment, index 5 = (1, 0).
        if (EngineSelection.Objects == null)
        {
            return;
        }
        List<ModifyCatch> modifyCatches = new List<ModifyCatch>();
        foreach (GameObject sel in EngineSelection.Objects)
        {
            JObject preJson = sel.GetComponent<EngineTag>().ObjectData.ToJson();
            RectTransform rect = sel.GetComponent<RectTransform>();
            sel.transform.position = EngineObject.root2D.GetComponent<RectTransform>().position + AlignmentShift(EngineObject.root2D.GetComponent<RectTransform>(), 5) - SizeShift(sel.GetComponent<RectTransform>(), 5);
            EngineTag engineTag = sel.GetComponent<EngineTag>();
            sel.GetComponent<EngineTag>().ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr2D(
                engineTag.ObjectData.transformAttr,
                rect.anchoredPosition3D,
                rect.localRotation,
                rect.localScale,
                rect.sizeDelta,
                sel.GetComponent<TransformRecorder>().GetReplaceRotation()
            );
            JObject aftJson = sel.GetComponent<EngineTag>().ObjectData.ToJson();
            modifyCatches.Add(new ModifyCatch
            {
                obj = sel,
                preJSON = preJson,
                aftJSON = aftJson
            });
        }
        EngineUndoHelper.RecordModify(modifyCatches);
        SetupInputFieldValue();
    }
    /// <summary>
    /// 点击设置LeftBottom按钮
    /// </summary>
    public void OnAnchorLeftBottomClick()
    {
        // Bottom-left alignment, index 6 = (-1, -1).
        if (EngineSelection.Objects == null)
        {
            return;
        }
        List<ModifyCatch> modifyCatches = new List<ModifyCatch>();
        foreach (GameObject sel in EngineSelection.Objects)
        {
            JObject preJson = sel.GetComponent<EngineTag>().ObjectData.ToJson();
            RectTransform rect = sel.GetComponent<RectTransform>();
            sel.transform.position = EngineObject.root2D.GetComponent<RectTransform>().position + AlignmentShift(EngineObject.root2D.GetComponent<RectTransform>(), 6) - SizeShift(sel.GetComponent<RectTransform>(), 6);
            EngineTag engineTag = sel.GetComponent<EngineTag>();
            sel.GetComponent<EngineTag>().ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr2D(
                engineTag.ObjectData.transformAttr,
                rect.anchoredPosition3D,
                rect.localRotation,
                rect.localScale,
                rect.sizeDelta,
                sel.GetComponent<TransformRecorder>().GetReplaceRotation()
            );
            JObject aftJson = sel.GetComponent<EngineTag>().ObjectData.ToJson();
            modifyCatches.Add(new ModifyCatch
            {
                obj = sel,
                preJSON = preJson,
                aftJSON = aftJson
            });
        }
        EngineUndoHelper.RecordModify(modifyCatches);
        SetupInputFieldValue();
    }
    /// <summary>
    /// 点击设置CenterBottom按钮
    /// </summary>
    public void OnAnchorCenterBottomClick()
    {
        // Bottom-center alignment, index 7 = (0, -1).
        if (EngineSelection.Objects == null)
        {
            return;
        }
        List<ModifyCatch> modifyCatches = new List<ModifyCatch>();
        foreach (GameObject sel in EngineSelection.Objects)
        {
            JObject preJson = sel.GetComponent<EngineTag>().ObjectData.ToJson();
            RectTransform rect = sel.GetComponent<RectTransform>();
            sel.transform.position = EngineObject.root2D.GetComponent<RectTransform>().position + AlignmentShift(EngineObject.root2D.GetComponent<RectTransform>(), 7) - SizeShift(sel.GetComponent<RectTransform>(), 7);
            EngineTag engineTag = sel.GetComponent<EngineTag>();
            sel.GetComponent<EngineTag>().ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr2D(
                engineTag.ObjectData.transformAttr,
                rect.anchoredPosition3D,
                rect.localRotation,
                rect.localScale,
                rect.sizeDelta,
                sel.GetComponent<TransformRecorder>().GetReplaceRotation()
            );
            JObject aftJson = sel.GetComponent<EngineTag>().ObjectData.ToJson();
            modifyCatches.Add(new ModifyCatch
            {
                obj = sel,
                preJSON = preJson,
                aftJSON = aftJson
            });
        }
        EngineUndoHelper.RecordModify(modifyCatches);
        SetupInputFieldValue();
    }
    /// <summary>
    /// 点击设置RightBottom按钮
    /// </summary>
    public void OnAnchorRightBottomClick()
    {
        // Bottom-right alignment, index 8 = (1, -1).
        if (EngineSelection.Objects == null)
        {
            return;
        }
        List<ModifyCatch> modifyCatches = new List<ModifyCatch>();
        foreach (GameObject sel in EngineSelection.Objects)
        {
            JObject preJson = sel.GetComponent<EngineTag>().ObjectData.ToJson();
            RectTransform rect = sel.GetComponent<RectTransform>();
            sel.transform.position = EngineObject.root2D.GetComponent<RectTransform>().position + AlignmentShift(EngineObject.root2D.GetComponent<RectTransform>(), 8) - SizeShift(sel.GetComponent<RectTransform>(), 8);
            EngineTag engineTag = sel.GetComponent<EngineTag>();
            sel.GetComponent<EngineTag>().ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr2D(
                engineTag.ObjectData.transformAttr,
                rect.anchoredPosition3D,
                rect.localRotation,
                rect.localScale,
                rect.sizeDelta,
                sel.GetComponent<TransformRecorder>().GetReplaceRotation()
            );
            JObject aftJson = sel.GetComponent<EngineTag>().ObjectData.ToJson();
            modifyCatches.Add(new ModifyCatch
            {
                obj = sel,
                preJSON = preJson,
                aftJSON = aftJson
            });
        }
        EngineUndoHelper.RecordModify(modifyCatches);
        SetupInputFieldValue();
    }

    /// <summary>
    /// 获得对齐后中心点与画布中心点的差值
    /// </summary>
    /// <param name="rectTransform"></param>
    /// <param name="shiftType"></param>
    /// <returns></returns>
    private Vector3 AlignmentShift(RectTransform rectTransform, int shiftType)
    {
        // Half the root's world extents on each axis, signed by the alignment factor. Example:
        // sizeDelta 1920×1080, lossyScale 1, index 8 gives (960, -540, 0).
        return new Vector3(rectTransform.sizeDelta.x * alignmentFactor[shiftType].x * rectTransform.lossyScale.x / 2, rectTransform.sizeDelta.y * alignmentFactor[shiftType].y * rectTransform.lossyScale.y / 2, 0);
    }

    /// <summary>
    /// 获得对齐后中心与对齐前中心的差值
    /// </summary>
    /// <param name="rectTransform"></param>
    /// <param name="shiftType"></param>
    /// <returns></returns>
    private Vector3 SizeShift(RectTransform rectTransform, int shiftType)
    {
        // The same half-extent formula applied to the selected object. Subtracting it pulls the
        // object's center inward, so its edge, not its center, meets the root's edge.
        return new Vector3(rectTransform.sizeDelta.x * alignmentFactor[shiftType].x / 2 * rectTransform.lossyScale.x, rectTransform.sizeDelta.y * alignmentFactor[shiftType].y / 2 * rectTransform.lossyScale.y, 0);
    }

    #endregion

    #region 调整变换值带控件

    /// <summary>
    /// 开始拖动变换值带控件
    /// </summary>
    public void OnDragStart()
    {
        // Starting a drag replaces any earlier drag list, so entries from a drag that never ended
        // are dropped.
        modifyCatches = new List<ModifyCatch>();
        rotateLock = true;
        foreach (GameObject engineObject in EngineSelection.Objects)
        {
            RectTransform rect = engineObject.GetComponent<RectTransform>();
            var tag = engineObject.GetComponent<EngineTag>();
            // transformAttr is rebuilt before the snapshot, so preJSON matches the RectTransform
            // as it is when the drag starts.
            tag.ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr2D(
                tag.ObjectData.transformAttr,
                rect.anchoredPosition3D,
                rect.localRotation,
                rect.localScale,
                rect.sizeDelta,
                engineObject.GetComponent<TransformRecorder>().GetReplaceRotation()
            );
            // aftJSON stays null until OnDragEnd fills it in.
            modifyCatches.Add(new ModifyCatch
            {
                obj = engineObject,
                preJSON = engineObject.GetComponent<EngineTag>().ObjectData.ToJson(),
                aftJSON = null
            });
        }
    }

    /// <summary>
    /// 结束拖动变换值带控件
    /// </summary>
    public void OnDragEnd()
    {
        // Must follow OnDragStart: it iterates the modifyCatches list that OnDragStart created and
        // fills in its after snapshots.
        rotateLock = false;
        foreach (GameObject engineObject in EngineSelection.Objects)
        {
            RectTransform rect = engineObject.GetComponent<RectTransform>();
            var tag = engineObject.GetComponent<EngineTag>();
            // transformAttr is rebuilt once here because DragDragField changes only the
            // RectTransforms while dragging.
            tag.ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr2D(
                tag.ObjectData.transformAttr,
                rect.anchoredPosition3D,
                rect.localRotation,
                rect.localScale,
                rect.sizeDelta,
                engineObject.GetComponent<TransformRecorder>().GetReplaceRotation()
            );
            // Entries are matched by object. An object selected after the drag began has no entry,
            // and its change is left out of the undo step.
            foreach (ModifyCatch modifyCatch in modifyCatches)
            {
                if (modifyCatch.obj == engineObject)
                {
                    modifyCatch.aftJSON = engineObject.GetComponent<EngineTag>().ObjectData.ToJson();
                }
            }
        }
        // The whole drag, however many Draging events it had, becomes one undo step.
        EngineUndoHelper.RecordModify(modifyCatches);
    }

    /// <summary>
    /// 拖动变换值带控件
    /// </summary>
    /// <param name="index"></param>
    /// <param name="shift"></param>
    public void DragDragField(int index, float shift)
    {
        // Position and size deltas are tripled, and scale deltas are divided by 3. Rotation uses
        // the delta as degrees. Indices other than 1 to 7 do nothing. Example: a delta of 2 moves
        // 6 units, or changes scale by about 0.667.
        switch (index)
        {
            case 1:
                shift *= 3;
                foreach (GameObject engineObject in EngineSelection.Objects)
                {
                    RectTransform rectTransform = engineObject.GetComponent<RectTransform>();
                    // Assigning a Vector2 to localPosition sets z to 0 through Unity's implicit
                    // conversion.
                    rectTransform.localPosition = new Vector2(rectTransform.localPosition.x + shift, rectTransform.localPosition.y);
                    engineObject.transform.hasChanged = true;
                }
                break;
            case 2:
                shift *= 3;
                foreach (GameObject engineObject in EngineSelection.Objects)
                {
                    RectTransform rectTransform = engineObject.GetComponent<RectTransform>();
                    rectTransform.localPosition = new Vector2(rectTransform.localPosition.x, rectTransform.localPosition.y + shift);
                    engineObject.transform.hasChanged = true;
                }
                break;
            case 3:
                shift *= 3;
                foreach (GameObject engineObject in EngineSelection.Objects)
                {
                    RectTransform rectTransform = engineObject.GetComponent<RectTransform>();
                    if (fixedSizeRatioToggle.isOn)
                    {
                        // A width that would reach 0 or below is clamped to 0.01. With the ratio
                        // toggle on, height grows by height/width × delta. Example: 200×100 and
                        // raw delta 10 (30 after tripling) give 230×115, keeping the 2:1 shape.
                        rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x + shift > 0.0f ? rectTransform.sizeDelta.x + shift : 0.01f,
                            ((rectTransform.sizeDelta.y + rectTransform.sizeDelta.y / rectTransform.sizeDelta.x * shift) > 0.0f ?
                            (rectTransform.sizeDelta.y + rectTransform.sizeDelta.y / rectTransform.sizeDelta.x * shift) : 0.01f));
                    }
                    else
                    {
                        // Only the width changes; height is kept.
                        rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x + shift > 0.0f ? rectTransform.sizeDelta.x + shift : 0.01f, rectTransform.sizeDelta.y);
                    }
                    engineObject.transform.hasChanged = true;
                }
                break;
            case 4:
                shift *= 3;
                foreach (GameObject engineObject in EngineSelection.Objects)
                {
                    RectTransform rectTransform = engineObject.GetComponent<RectTransform>();
                    if (fixedSizeRatioToggle.isOn)
                    {
                        // Mirror of case 3 for height. Width changes by width/height × delta, and
                        // each axis is clamped to 0.01. Example: 200×100 and raw delta 10 give
                        // 260×130.
                        rectTransform.sizeDelta = new Vector2((rectTransform.sizeDelta.x + rectTransform.sizeDelta.x / rectTransform.sizeDelta.y * shift > 0.0f ?
                            (rectTransform.sizeDelta.x + rectTransform.sizeDelta.x / rectTransform.sizeDelta.y * shift) : 0.01f), rectTransform.sizeDelta.y + shift > 0.0f ? 
                            rectTransform.sizeDelta.y + shift : 0.01f);
                    }
                    else
                    {
                        rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, rectTransform.sizeDelta.y + shift > 0.0f ? rectTransform.sizeDelta.y + shift : 0.01f);
                    }
                    engineObject.transform.hasChanged = true;
                }
                break;
            case 5:
                shift /= 3f;
                foreach (GameObject engineObject in EngineSelection.Objects)
                {
                    RectTransform rectTransform = engineObject.GetComponent<RectTransform>();
                    if (fixedScaleRatioToggle.isOn)
                    {
                        // Scale x is clamped to 0.01 when it would reach 0 or below. With the
                        // ratio toggle on, y changes by y/x × delta. Example: scale (2, 1) and raw
                        // delta 3 (1 after dividing) give (3, 1.5, 1).
                        rectTransform.localScale = new Vector3((rectTransform.localScale.x + shift > 0.0f ? rectTransform.localScale.x + shift : 0.01f), ((rectTransform.localScale.y + rectTransform.localScale.y / rectTransform.localScale.x * shift) > 0.0f ? (rectTransform.localScale.y + rectTransform.localScale.y / rectTransform.localScale.x * shift) : 0.01f), 1);
                    }
                    else
                    {
                        rectTransform.localScale = new Vector3((rectTransform.localScale.x + shift > 0.0f ? rectTransform.localScale.x + shift : 0.01f), rectTransform.localScale.y, 1);
                    }
                    engineObject.transform.hasChanged = true;
                }
                break;
            case 6:
                shift /= 3f;
                foreach (GameObject engineObject in EngineSelection.Objects)
                {
                    RectTransform rectTransform = engineObject.GetComponent<RectTransform>();
                    if (fixedScaleRatioToggle.isOn)
                    {
                        // Mirror of case 5 for y. With the ratio toggle on, x changes by x/y ×
                        // delta, and each axis is clamped to 0.01.
                        rectTransform.localScale = new Vector3((rectTransform.localScale.x + rectTransform.localScale.x / rectTransform.localScale.y * shift) > 0.0f ? (rectTransform.localScale.x + rectTransform.localScale.x / rectTransform.localScale.y * shift) : 0.01f, rectTransform.localScale.y + shift > 0.0f ? rectTransform.localScale.y + shift : 0.01f, 1);
                    }
                    else
                    {
                        rectTransform.localScale = new Vector3(rectTransform.localScale.x, (rectTransform.localScale.y + shift > 0.0f ? rectTransform.localScale.y + shift : 0.01f), 1);
                    }
                    engineObject.transform.hasChanged = true;
                }
                break;
            case 7:
                foreach (GameObject engineObject in EngineSelection.Objects)
                {
                    RectTransform rectTransform = engineObject.GetComponent<RectTransform>();
                    // Multiplying on the right rotates about the object's own z axis by the delta
                    // in degrees, and the rotation builds up with each Draging event.
                    engineObject.transform.localRotation = engineObject.transform.localRotation * Quaternion.AngleAxis(shift, Vector3.forward);
                    engineObject.transform.hasChanged = true;
                }
                break;
        }
    }

    #endregion

    private void OnDestroy()
    {
        // Detaches this editor's listeners after the base class cleanup.
        base.OnDestroy();
        RemoveAllDelegate();
    }

    #region 添加/移除委托

    /// <summary>
    /// 添加委托
    /// </summary>
    private void AssignAllDelegate()
    {
        // onValueChanged fires on every text change, including text that code writes. That is why
        // each handler checks isEditing.
        postionInputX.onValueChanged.AddListener(OnPositionXChanged);
        postionInputY.onValueChanged.AddListener(OnPositionYChanged);
        sizeInputWidth.onValueChanged.AddListener(OnSizeWidthChanged);
        sizeInputHeight.onValueChanged.AddListener(OnSizeHeightChanged);
        scaleInputX.onValueChanged.AddListener(OnScaleXChanged);
        scaleInputY.onValueChanged.AddListener(OnScaleYChanged);
        rotationInputZ.onValueChanged.AddListener(OnRotationZChanged);

        // onEndEdit fires when editing of a field finishes; these handlers only reformat the text.
        postionInputX.onEndEdit.AddListener(OnEndEditPositionX);
        postionInputY.onEndEdit.AddListener(OnEndEditPositionY);
        scaleInputX.onEndEdit.AddListener(OnEndEditScaleX);
        scaleInputY.onEndEdit.AddListener(OnEndEditScaleY);
        sizeInputWidth.onEndEdit.AddListener(OnEndEditSizeWidth);
        sizeInputHeight.onEndEdit.AddListener(OnEndEditSizeHeight);
        rotationInputZ.onEndEdit.AddListener(OnEndEditRotationZ);

        // Each alignment button goes to the OnAnchor…Click method for its alignmentFactor index.
        LeftTopButton.onClick.AddListener(OnAnchorLeftTopClick);
        CenterTopButton.onClick.AddListener(OnAnchorCneterTopClick);
        RightTopButton.onClick.AddListener(OnAnchorRightTopClick);
        LeftCenterButton.onClick.AddListener(OnAnchorLeftCenterClick);
        CenterCenterButton.onClick.AddListener(OnAnchorCenterCenterClick);
        RightCenterButton.onClick.AddListener(OnAnchorRightCenterClick);
        LeftBottomButton.onClick.AddListener(OnAnchorLeftBottomClick);
        CenterBottomButton.onClick.AddListener(OnAnchorCenterBottomClick);
        RightBottomButton.onClick.AddListener(OnAnchorRightBottomClick);

        restButton.onClick.AddListener(OnRestButtonClick);
    }

    /// <summary>
    /// 移除委托
    /// </summary>
    private void RemoveAllDelegate()
    {
        // Drag-field handlers are removed one by one, so other listeners on those events stay
        // attached.
        foreach (DragField field in dragFields)
        {
            field.BeginDrag.RemoveListener(OnDragStart);
            field.EndDrag.RemoveListener(OnDragEnd);
            field.Draging.RemoveListener(DragDragField);
        }
        // RemoveAllListeners also drops any listeners that other components added to these input
        // events.
        postionInputX.onValueChanged.RemoveAllListeners();
        postionInputY.onValueChanged.RemoveAllListeners();
        sizeInputWidth.onValueChanged.RemoveAllListeners();
        sizeInputHeight.onValueChanged.RemoveAllListeners();
        scaleInputX.onValueChanged.RemoveAllListeners();
        scaleInputY.onValueChanged.RemoveAllListeners();
        rotationInputZ.onValueChanged.RemoveAllListeners();

        postionInputX.onEndEdit.RemoveAllListeners();
        postionInputY.onEndEdit.RemoveAllListeners();
        scaleInputX.onEndEdit.RemoveAllListeners();
        scaleInputY.onEndEdit.RemoveAllListeners();
        sizeInputWidth.onEndEdit.RemoveAllListeners();
        sizeInputHeight.onEndEdit.RemoveAllListeners();
        rotationInputZ.onEndEdit.RemoveAllListeners();

        // Every listener on the nine alignment buttons is removed, not only the ones this class
        // added.
        LeftTopButton.onClick.RemoveAllListeners();
        CenterTopButton.onClick.RemoveAllListeners();
        RightTopButton.onClick.RemoveAllListeners();
        LeftCenterButton.onClick.RemoveAllListeners();
        CenterCenterButton.onClick.RemoveAllListeners();
        RightCenterButton.onClick.RemoveAllListeners();
        LeftBottomButton.onClick.RemoveAllListeners();
        CenterBottomButton.onClick.RemoveAllListeners();
        RightBottomButton.onClick.RemoveAllListeners();

        // Unsubscribed only when a reference is present, so a null engineUITransfrom is skipped.
        if (engineUITransfrom != null)
        {
            engineUITransfrom.onTransforming -= SetupInputFieldValue;
        }
        restButton.onClick.RemoveAllListeners();
    }
    #endregion
}
