/*
 * Places a drop indicator over a target RectTransform during a drag and records in dropAction
 * where a dropped item should go: before the target, after it, or as its last child. SetTraget
 * picks the target. SetPosition maps the pointer into the target's local space and chooses the
 * action by vertical band. SetPositionMouseScrollWheel repeats that choice from the live mouse
 * position, using the camera saved by the last SetPosition call. Sibling cases show a line graphic
 * at the top or bottom edge, and the child case shows ChildGraphics instead.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DropMarker : MonoBehaviour {

    /// <summary>
    /// The action a drop should perform; None means there is no valid target.
    /// </summary>
    public enum DropAction {
        None,
        SetLastChild,
        SetPrevSibling,
        SetNextSibling,
    }

    /// <summary>
    /// Line graphic for sibling drops; its anchors are moved to the marker's top or bottom edge.
    /// </summary>
    public RectTransform m_siblingGraphicsRectTransform;

    public GameObject ChildGraphics;
    public RectTransform Item;
    public PointerEventData pointerEventData;
    public DropAction dropAction;

    /// <summary>
    /// A null item only resets dropAction to None; Item keeps its previous target, so later
    /// SetPosition calls still run against it.
    /// </summary>
    public void SetTraget(RectTransform item) {
        if (item == null) {
            dropAction = DropAction.None;
            return;
        }
        Item = item;
    }

    public void SetPosition(PointerEventData eventData) {
        if (Item == null) {
            return;
        }
        // The event is kept so SetPositionMouseScrollWheel can reuse its enterEventCamera.
        pointerEventData = eventData;
        bool isFocusChild = false;
        RectTransform MarkerRect = this.GetComponent<RectTransform>();
        Vector2 localPos;
        // When the screen point cannot be mapped onto the target's plane the call returns false,
        // and the marker and dropAction stay as they were.
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
        Item, eventData.position, eventData.enterEventCamera, out localPos)) {
            // These bands treat the rect as running from 0 down to -height, as with a top pivot:
            // for height 40, y above -10 is the top quarter (before the item), y below -30 is the
            // bottom quarter (after it), and the middle half makes it a child.
            if (localPos.y > -Item.rect.height / 4f) {
                dropAction = DropAction.SetPrevSibling;

                // isFocusChild is set to false above, so this block runs whenever the branch is
                // taken.
                if (!isFocusChild) {
                    ChildGraphics.SetActive(false);
                    m_siblingGraphicsRectTransform.gameObject.SetActive(true);

                    // The position is set before the offsets so that zeroing the x offsets
                    // afterwards re-pins the left and right edges to the anchors, while the
                    // vertical shift from the move remains.
                    MarkerRect.position = Item.position;

                    MarkerRect.offsetMax = new Vector2(0, MarkerRect.offsetMax.y);
                    MarkerRect.offsetMin = new Vector2(0, MarkerRect.offsetMin.y);

                    // Anchoring across the top edge turns the graphic into a line above the item.
                    m_siblingGraphicsRectTransform.anchorMin = new Vector2(0, 1);
                    m_siblingGraphicsRectTransform.anchorMax = new Vector2(1, 1);
                }
            } else if (localPos.y < Item.rect.height / 4f - Item.rect.height) {
                dropAction = DropAction.SetNextSibling;
                if (!isFocusChild) {
                    ChildGraphics.SetActive(false);
                    m_siblingGraphicsRectTransform.gameObject.SetActive(true);

                    MarkerRect.position = Item.position;

                    MarkerRect.offsetMax = new Vector2(0, MarkerRect.offsetMax.y);
                    MarkerRect.offsetMin = new Vector2(0, MarkerRect.offsetMin.y);

                    // Bottom-edge anchors put the line under the item.
                    m_siblingGraphicsRectTransform.anchorMin = new Vector2(0, 0);
                    m_siblingGraphicsRectTransform.anchorMax = new Vector2(1, 0);
                }
            } else {
                dropAction = DropAction.SetLastChild;
                if (!isFocusChild) {
                    m_siblingGraphicsRectTransform.gameObject.SetActive(false);
                    ChildGraphics.SetActive(true);

                    MarkerRect.position = Item.position;

                    MarkerRect.offsetMax = new Vector2(0, MarkerRect.offsetMax.y);
                    MarkerRect.offsetMin = new Vector2(0, MarkerRect.offsetMin.y);
                }
            }
        }
    }

    /// <summary>
    /// Item and pointerEventData must already be set by SetTraget and SetPosition, since both are
    /// dereferenced directly here.
    /// </summary>
    public void SetPositionMouseScrollWheel() {
        bool isFocusChild = false;
        RectTransform MarkerRect = this.GetComponent<RectTransform>();

        // The marker is moved onto Item before the hit test, so it follows the target even when
        // the mouse cannot be mapped.
        MarkerRect.position = Item.position;
        Vector2 localPos;
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
        Item, Input.mousePosition, pointerEventData.enterEventCamera, out localPos)) {
            if (localPos.y > -Item.rect.height / 4f && !isFocusChild) {
                dropAction = DropAction.SetPrevSibling;
                if (!isFocusChild) {
                    ChildGraphics.SetActive(false);
                    m_siblingGraphicsRectTransform.gameObject.SetActive(true);

                    MarkerRect.position = Item.position;

                    MarkerRect.offsetMax = new Vector2(0, MarkerRect.offsetMax.y);
                    MarkerRect.offsetMin = new Vector2(0, MarkerRect.offsetMin.y);

                    m_siblingGraphicsRectTransform.anchorMin = new Vector2(0, 1);
                    m_siblingGraphicsRectTransform.anchorMax = new Vector2(1, 1);
                }
            } else if (localPos.y < Item.rect.height / 4f - Item.rect.height) {
                dropAction = DropAction.SetNextSibling;
                if (!isFocusChild) {
                    ChildGraphics.SetActive(false);
                    m_siblingGraphicsRectTransform.gameObject.SetActive(true);

                    MarkerRect.position = Item.position;

                    MarkerRect.offsetMax = new Vector2(0, MarkerRect.offsetMax.y);
                    MarkerRect.offsetMin = new Vector2(0, MarkerRect.offsetMin.y);

                    m_siblingGraphicsRectTransform.anchorMin = new Vector2(0, 0);
                    m_siblingGraphicsRectTransform.anchorMax = new Vector2(1, 0);
                }
            } else if (!isFocusChild) {
                dropAction = DropAction.SetLastChild;
                if (!isFocusChild) {
                    m_siblingGraphicsRectTransform.gameObject.SetActive(false);
                    ChildGraphics.SetActive(true);

                    MarkerRect.position = Item.position;

                    MarkerRect.offsetMax = new Vector2(0, MarkerRect.offsetMax.y);
                    MarkerRect.offsetMin = new Vector2(0, MarkerRect.offsetMin.y);
                }
            }
        }

    }
}
