/*
 * Handles dragging one resize handle of a 2D element managed by Controller2D. On pointer down it
 * stores the starting mouse position, size and aspect ratio, plus a JSON snapshot of the element's
 * data. Each drag moves the pivot to the fixed point (resizeVector, or the centre while Ctrl is
 * held) without moving the element, then sets sizeDelta from the mouse offset. Pointer up returns
 * the pivot to the centre, writes the new transform into the element's data and records an undo
 * step from the two snapshots. Controller2D.isUsing is shared with Rotate2D, so other handles
 * leave the cursor alone during a drag.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Amazon.S3.Model;
using UnityEngine.Networking;
using Engine;

public class Resizer2D : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
    private Controller2D  controller2D;

	private RectTransform root;
	/// <summary>
	/// Pivot that stays in place while this handle is dragged, in normalized rect coordinates.
	/// </summary>
	private Vector2       resizeVector;

	private Vector3 orgSize;
	private Vector3 orgMouse;
    private Vector3 orgPivot;
	private Vector3 temp;

    private bool isMouseIn         = false;
    private bool isPointDown       = false;
    private bool isCtrlKeyboardDown = false;
    private bool isShiftKeyboardDown = false;

    private bool controllHeight = true;
    private bool controllWidth = true;
    /// <summary>
    /// Height divided by width at the start of the drag or at the last modifier change; Shift uses
    /// it to keep the aspect ratio.
    /// </summary>
    private float ratio = 1.0f;
    
    public CursorHelper.CursorType typeOne;
    public CursorHelper.CursorType typeTwo;
    public CursorHelper.CursorType typeThree;
    public CursorHelper.CursorType typeFour;

    //for undo&redo
    public Newtonsoft.Json.Linq.JObject preJSON;
    public Newtonsoft.Json.Linq.JObject aftJSON;

    public void SetUp(Controller2D _controller2D, RectTransform _root, Vector2 _resizeVector, bool _controllHeight, bool _controllWidth, CursorHelper.CursorType TypeOne, CursorHelper.CursorType TypeTwo, CursorHelper.CursorType TypeThree, CursorHelper.CursorType TypeFour)
    {
        controller2D  = _controller2D;
		root          = _root;
		resizeVector  = _resizeVector;
        this.controllHeight = _controllHeight;
        this.controllWidth = _controllWidth;
        this.typeOne = TypeOne;
        this.typeTwo = TypeTwo;
        this.typeThree = TypeThree;
        this.typeFour = TypeFour;
}

    public virtual void OnPointerDown(PointerEventData eventData)
    {
        this.isPointDown = true;
        if (isMouseIn)
        {
            ChangeMouseCursorUI(true);
        }                    
        orgMouse = Input.mousePosition;
        orgSize = this.root.sizeDelta;
        ratio = this.orgSize.y / this.orgSize.x;
        this.controller2D.isUsing = true;
        this.preJSON = this.controller2D.gameObject.GetComponent<Engine.EngineTag>().ObjectData.ToJson();
    }

    public virtual void OnPointerUp(PointerEventData eventData)
    {
        isPointDown = false;
        if (!this.isMouseIn)
        {
            ChangeMouseCursorUI(false);
        }
		// Net effect of these steps: the pivot returns to the centre and localPosition is shifted
		// by the pivot offset times size, scale and rotation, so the element stays where it is on
		// screen.
		this.temp  = this.root.pivot - Vector2.one * 0.5f;
		this.temp.Scale(this.root.rect.size);
		this.temp.Scale(this.root.localScale);
		this.temp          = this.root.localRotation * this.temp;
		this.root.pivot    = this.resizeVector;
		this.root.localPosition -= this.temp;
		this.root.pivot    = Vector2.one * 0.5f;
        this.controller2D.isUsing = false;

        var recttransform = this.controller2D.gameObject.GetComponent<RectTransform>();
        // The final transform is written into the element's data before the second snapshot, so
        // aftJSON holds the resized state for redo.
        this.controller2D.gameObject.GetComponent<EngineTag>().ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr2D(this.controller2D.gameObject.GetComponent<EngineTag>().ObjectData.transformAttr, recttransform.anchoredPosition3D, recttransform.localRotation, recttransform.localScale, recttransform.sizeDelta, this.controller2D.gameObject.GetComponent<TransformRecorder>().GetReplaceRotation());
        this.aftJSON = this.controller2D.gameObject.GetComponent<EngineTag>().ObjectData.ToJson();
        List<EngineUndoHelper.ModifyCatch> modifyCatchList = new List<EngineUndoHelper.ModifyCatch>();
        modifyCatchList.Add(new EngineUndoHelper.ModifyCatch() { obj = this.controller2D.gameObject, preJSON = this.preJSON, aftJSON = this.aftJSON });
        EngineUndoHelper.RecordModify(modifyCatchList);
    }

	public virtual void OnPointerEnter(PointerEventData eventData)
    {
        isMouseIn = true;
        if (!this.controller2D.isUsing)
        {
            ChangeMouseCursorUI(true);
        }        
    }

    public virtual void OnPointerExit(PointerEventData eventData)
    {
        isMouseIn = false;
        if (!this.isPointDown && !this.controller2D.isUsing)
        {
            ChangeMouseCursorUI(false);
        }        
    }

	public virtual void OnDrag(PointerEventData eventData)
    {
        bool isCtrlDown = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
        bool isShiftDown = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        // When Ctrl or Shift changes mid-drag, the start point, size and ratio are taken again
        // from the current state, so the new mode continues from there instead of jumping.
        if (isCtrlKeyboardDown != isCtrlDown || isShiftKeyboardDown!=isShiftDown)
        {
            isCtrlKeyboardDown = isCtrlDown;
            isShiftKeyboardDown = isShiftDown;
            orgMouse = Input.mousePosition;
            orgSize = this.root.sizeDelta;
            ratio = this.orgSize.y / this.orgSize.x;
        }
        
        // Moving the pivot and subtracting the same offset, scaled and rotated, from localPosition
        // keeps the element visually still. Ctrl pivots on the centre so both sides grow;
        // otherwise the opposite edge stays put.
        if (isCtrlKeyboardDown)
        {
            temp = this.root.pivot - Vector2.one * 0.5f;
            temp.Scale(this.root.rect.size);
            temp.Scale(this.root.localScale);
            temp = this.root.localRotation * temp;
            this.root.pivot = Vector2.one * 0.5f;
            this.root.localPosition -= temp;
        }
        else
        {
            temp = this.root.pivot - resizeVector;
            temp.Scale(this.root.rect.size);
            temp.Scale(this.root.localScale);
            temp = this.root.localRotation * temp;
            this.root.pivot = resizeVector;
            this.root.localPosition -= temp;
        }

        this.temp = Input.mousePosition - orgMouse;

        // Rotates the mouse offset by minus the element's z angle into its local axes: at 90
        // degrees, a move of (0, 10) becomes (10, 0).
        float z = this.root.rotation.eulerAngles.z * Mathf.Deg2Rad;
        temp = new Vector2(temp.x * Mathf.Cos(z) + temp.y * Mathf.Sin(z), temp.y * Mathf.Cos(z) - temp.x * Mathf.Sin(z));
        // On an axis whose fixed point is at 1, the element grows when the mouse moves toward
        // negative, so that axis's sign is flipped. Dividing by lossyScale converts the offset
        // into the element's own size units.
        temp = new Vector2(temp.x * (resizeVector.x == 1f ? -1 : 1) / this.root.lossyScale.x, temp.y * (resizeVector.y == 1f ? -1 : 1) / this.root.lossyScale.y);

        if (isCtrlKeyboardDown)
        {            
            // With Ctrl both edges move, so the offset counts twice: a 20-unit drag widens a
            // 100-unit element to 140.
            temp = temp * 2.0f + orgSize;            
        }
        else
        {
            temp += orgSize;
        }
        
        // Neither side may go below 10 units.
        temp = new Vector2(temp.x < 10f ? 10f : temp.x, temp.y < 10f ? 10f : temp.y);
        
        // Shift derives the other axis from the stored ratio: start size 100x50 (ratio 0.5)
        // dragged to width 140 gives 140x70. A height-only handle derives the width instead.
        if (isShiftKeyboardDown)
        {
            if (controllWidth)
            {
                temp = new Vector2(temp.x , temp.x*ratio);                
            }
            else
            {
                temp = new Vector2(temp.y / ratio, temp.y);
            }
        }
        else
        {
            // Without Shift, an axis this handle does not control keeps its starting size.
            temp = new Vector2(controllWidth ? temp.x : orgSize.x, controllHeight ? temp.y : orgSize.y);
        }
        
        this.root.sizeDelta = temp;
        this.root.hasChanged = true;
    }

    private void ChangeMouseCursorUI(bool cursorBool)
    {
        if (cursorBool)
        {
            //設定不同的角度變化成相同的方向
            float tempFloat = transform.parent.transform.rotation.eulerAngles.z/90 ;
            // The whole part of tempFloat is the quarter turn (0 to 3), and tempAngleFloat is the
            // angle within it: 100 degrees gives quarter 1 and 10 degrees, which selects
            // typeThree. Odd quarters start from typeThree where even quarters start from typeOne.
            float tempAngleFloat = transform.parent.transform.rotation.eulerAngles.z %90;
            tempFloat = tempFloat % 4 ;
            if((int)tempFloat == 0 || (int)tempFloat == 2)
            {
                if(tempAngleFloat <= 22.5f)
                {
                    CursorHelper.SetCursorUI(typeOne);
                }
                else if(22.5f < tempAngleFloat && tempAngleFloat <= 45f)
                {
                    CursorHelper.SetCursorUI(typeTwo);
                }
                else if(45f < tempAngleFloat && tempAngleFloat <=67.5f)
                {
                    CursorHelper.SetCursorUI(typeTwo);
                }
                else if(tempAngleFloat > 67.5f)
                {
                    CursorHelper.SetCursorUI(typeThree);
                }
            }
            if( (int)tempFloat == 1 || (int)tempFloat == 3 )
            {
                if(tempAngleFloat <= 22.5f)
                {
                    CursorHelper.SetCursorUI(typeThree);
                }
                else if(22.5f < tempAngleFloat && tempAngleFloat <= 45f)
                {
                    CursorHelper.SetCursorUI(typeFour);
                }
                else if(45f < tempAngleFloat && tempAngleFloat <=67.5f)
                {
                    CursorHelper.SetCursorUI(typeFour);
                }
                else if(tempAngleFloat > 67.5f)
                {
                    CursorHelper.SetCursorUI(typeOne);
                }
            }
        }
        else
        {            
            // Leaving or releasing restores the default cursor.
            CursorHelper.SetCursorUI(CursorHelper.CursorType.cursor);
        }   
    }
}
