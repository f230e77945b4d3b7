/*
 * Records where a dragged entry should land relative to a target item in a horizontal list.
 * SetPosition maps the pointer into the item's local space and picks before, after or inside by
 * horizontal band, moving the marker and showing a vertical line or the child graphic.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ListViewDropMarker : MonoBehaviour {

    public enum DropAction {
        None,
        SetLastChild,
        SetPrevSibling,
        SetNextSibling,
    }

    public RectTransform m_siblingGraphicsRectTransform;

    public GameObject ChildGraphics;
    public RectTransform Item;
    public PointerEventData pointerEventData;
    public DropAction dropAction;

    /// <summary>
    /// A null item clears both dropAction and Item, so SetPosition ignores events until a new
    /// target is set.
    /// </summary>
    public void SetTraget(RectTransform item) {
        if (item == null) {
            dropAction = DropAction.None;
            Item = null;
            return;
        }
        Item = item;
    }

    public void SetPosition(PointerEventData eventData) {
        if (Item == null) {
            return;
        }
        pointerEventData = eventData;
        RectTransform MarkerRect = this.GetComponent<RectTransform>();
        Vector2 localPos;
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
        Item, eventData.position, eventData.enterEventCamera, out localPos)) {
            // Bands assume x runs from 0 to width, as with a left pivot: for width 80, x below 20
            // goes before the item, 60 to 80 after it, and the rest, including points past 80,
            // makes it a child.
            if (localPos.x < Item.rect.width / 4f) {
                dropAction = DropAction.SetPrevSibling;

                ChildGraphics.SetActive(false);
                m_siblingGraphicsRectTransform.gameObject.SetActive(true);

                // The marker sits 4 units left of and 4 above the item's position in every case.
                MarkerRect.position = Item.position - new Vector3(4, -4, 0);

                // Anchors on the left edge make the sibling graphic a vertical line before the
                // item; the next-sibling case uses the right edge.
                m_siblingGraphicsRectTransform.anchorMin = new Vector2(0, 0);
                m_siblingGraphicsRectTransform.anchorMax = new Vector2(0, 1);
            } else if (localPos.x <= Item.rect.width) {
                if (localPos.x > Item.rect.width - Item.rect.width / 4f) {
                    dropAction = DropAction.SetNextSibling;
                    ChildGraphics.SetActive(false);
                    m_siblingGraphicsRectTransform.gameObject.SetActive(true);

                    MarkerRect.position = Item.position - new Vector3(4, -4, 0);

                    m_siblingGraphicsRectTransform.anchorMin = new Vector2(1, 0);
                    m_siblingGraphicsRectTransform.anchorMax = new Vector2(1, 1);
                } else {
                    dropAction = DropAction.SetLastChild;
                    m_siblingGraphicsRectTransform.gameObject.SetActive(false);
                    ChildGraphics.SetActive(true);

                    MarkerRect.position = Item.position - new Vector3(4, -4, 0);
                }
            } else {
                dropAction = DropAction.SetLastChild;
                m_siblingGraphicsRectTransform.gameObject.SetActive(false);
                ChildGraphics.SetActive(true);

                MarkerRect.position = Item.position - new Vector3(4, -4, 0);
            }
        }
    }
}
