/*
 * Handles dragging the rotation handle of a 2D element managed by Controller2D. Pointer down
 * stores the handle's direction from the element centre and the starting rotation, and each drag
 * applies the signed angle between that direction and the current mouse direction on top of the
 * starting rotation. Pointer up writes the new transform into the element's data and records an
 * undo step from JSON snapshots taken before and after. The shared isUsing flag keeps other
 * handles from changing the cursor meanwhile.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Amazon.S3.Model;
using UnityEngine.Networking;
using Engine;

public class Rotate2D : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
    private Controller2D controller2D;
    private RectTransform     root;

    private Vector3    orgPos;
    private Vector3    centerPos;
    private Vector3    dirOrg;
    private Vector3    dirNew;
    private Quaternion orgRot;
    private bool isMouseIn = false;
    private bool isPointDown = false;
    public void SetUp(Controller2D _controller2D, RectTransform _root)
    {
        controller2D  = _controller2D;
        root          = _root;
    }
    
    //for undo&redo
    public Newtonsoft.Json.Linq.JObject preJSON;
    public Newtonsoft.Json.Linq.JObject aftJSON;
    public virtual void OnPointerDown(PointerEventData eventData)
    {
        isPointDown = true;
        if (isMouseIn)
        {
            ChangeMouseCursorUI(true);
        }        
        // The angle is always measured from this starting direction and applied to orgRot, so it
        // does not accumulate rounding from frame to frame.
        orgPos    = transform.position;
        centerPos = root.position;
        dirOrg    = orgPos - centerPos;
        orgRot    = root.rotation;
        
        // The rotation cursor is set here whether or not the pointer is over the handle.
        CursorHelper.SetCursorUI(CursorHelper.CursorType.rotation);
        this.controller2D.isUsing = true;
        this.preJSON = this.controller2D.gameObject.GetComponent<Engine.EngineTag>().ObjectData.ToJson();
    }

    public virtual void OnPointerUp(PointerEventData eventData)
    {
        isPointDown = false;
        if (!isMouseIn)
        {
            ChangeMouseCursorUI(false);
        }
        CursorHelper.SetCursorUI(CursorHelper.CursorType.cursor);
        this.controller2D.isUsing = false;
        var recttransform = this.controller2D.gameObject.GetComponent<RectTransform>();
        this.controller2D.gameObject.GetComponent<EngineTag>().ObjectData.transformAttr = DataHelper.Instance.GetCustomTransformAttr2D(this.controller2D.gameObject.GetComponent<EngineTag>().ObjectData.transformAttr, recttransform.anchoredPosition3D, recttransform.localRotation, recttransform.localScale, recttransform.sizeDelta, this.controller2D.gameObject.GetComponent<TransformRecorder>().GetReplaceRotation());
        this.aftJSON = this.controller2D.gameObject.GetComponent<EngineTag>().ObjectData.ToJson();
        List<EngineUndoHelper.ModifyCatch> modifyCatchList = new List<EngineUndoHelper.ModifyCatch>();
        modifyCatchList.Add(new EngineUndoHelper.ModifyCatch() { obj = this.controller2D.gameObject, preJSON = this.preJSON, aftJSON = this.aftJSON });
        EngineUndoHelper.RecordModify(modifyCatchList);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        isMouseIn = true;
        if (!this.controller2D.isUsing)
        {
            ChangeMouseCursorUI(true);
        }        
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isMouseIn = false;
        if (!isPointDown && !this.controller2D.isUsing)
        {            
            ChangeMouseCursorUI(false);
        }
    }

    public virtual void OnDrag(PointerEventData eventData)
    {
        dirNew = Input.mousePosition - centerPos;
        // Acos of the normalised dot product gives the unsigned angle; the ratio is clamped to
        // [-1, 1] because rounding can push it just outside acos's domain. The z of the cross
        // product sets the sign: dirOrg (1,0) and dirNew (0,1) give 90 degrees with z = -1, so the
        // rotation is +90 about the forward axis.
        root.rotation = orgRot * Quaternion.Euler(Vector3.forward * Mathf.Acos(Mathf.Clamp(Vector2.Dot(dirNew, dirOrg) / (dirNew.magnitude * dirOrg.magnitude), -1f, 1f)) * Mathf.Rad2Deg * (Vector3.Cross(dirNew, dirOrg).z > 0 ? -1 : 1));
    }

    private void ChangeMouseCursorUI(bool cursorBool)
    {
        if (cursorBool)
        {
            CursorHelper.SetCursorUI(CursorHelper.CursorType.rotation);
        }
        else
        {
            CursorHelper.SetCursorUI(CursorHelper.CursorType.cursor);
        }
    }
}
