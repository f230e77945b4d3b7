/*
 * Turns this object into a resize handle for Root, with type choosing the edge or corner it drags.
 * A press records the pointer, anchored position and size, and each drag event recomputes Root
 * from those snapshots, so movement never builds up across events. Corner types run one horizontal
 * and one vertical method together. The cursor shape follows the handle while it is hovered or
 * pressed.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ShrinkableScreen : MonoBehaviour, IDragHandler, IEndDragHandler, IPointerEnterHandler, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
    /// <summary>
    /// Chooses both the cursor shape and which Shrink methods a drag runs.
    /// </summary>
    public ShrinkType type;
    public bool ActiveFinction = true;
    public RectTransform Root;
    public bool draging = false;
    /// <summary>
    /// A component of -1 turns that limit off; by default there is no maximum and the minimum is
    /// 800 by 600.
    /// </summary>
    public Vector2 maxSize = new Vector2(-1, -1);
    public Vector2 minSize = new Vector2(800, 600);

    //變數
    private Vector3 imgPos = Vector3.zero;
    private Vector2 imgSize = Vector2.zero;
    private Vector3 mousePos = Vector3.zero;

    /// <summary>
    /// Must run before OnDrag, since the Shrink methods measure from these snapshots.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        mousePos = Input.mousePosition;
        imgPos = Root.anchoredPosition;
        imgSize = Root.sizeDelta;
        switch (type)
        {
            case ShrinkType.Upper:
                CursorHelper.SetCursorUI(CursorHelper.CursorType.resize);
                break;
            case ShrinkType.Lower:
                CursorHelper.SetCursorUI(CursorHelper.CursorType.resize);
                break;
            case ShrinkType.Left:
                CursorHelper.SetCursorUI(CursorHelper.CursorType.resizeHorizontal);
                break;
            case ShrinkType.Right:
                CursorHelper.SetCursorUI(CursorHelper.CursorType.resizeHorizontal);
                break;
            case ShrinkType.UpperLeft:
                CursorHelper.SetCursorUI(CursorHelper.CursorType.resizeBackDiagonal);
                break;
            case ShrinkType.UpperRight:
                CursorHelper.SetCursorUI(CursorHelper.CursorType.resizeDiagonal);
                break;
            case ShrinkType.LowerLeft:
                CursorHelper.SetCursorUI(CursorHelper.CursorType.resizeDiagonal);
                break;
            case ShrinkType.LowerRight:
                CursorHelper.SetCursorUI(CursorHelper.CursorType.resizeBackDiagonal);
                break;
        }
    }

    /// <summary>
    /// Release, end of drag and exit each restore the normal cursor.
    /// </summary>
    public void OnPointerUp(PointerEventData eventData)
    {
        CursorHelper.SetCursorUI(CursorHelper.CursorType.cursor);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        switch (type)
        {
            case ShrinkType.Upper:
                CursorHelper.SetCursorUI(CursorHelper.CursorType.resize);
                break;
            case ShrinkType.Lower:
                CursorHelper.SetCursorUI(CursorHelper.CursorType.resize);
                break;
            case ShrinkType.Left:
                CursorHelper.SetCursorUI(CursorHelper.CursorType.resizeHorizontal);
                break;
            case ShrinkType.Right:
                CursorHelper.SetCursorUI(CursorHelper.CursorType.resizeHorizontal);
                break;
            case ShrinkType.UpperLeft:
                CursorHelper.SetCursorUI(CursorHelper.CursorType.resizeBackDiagonal);
                break;
            case ShrinkType.UpperRight:
                CursorHelper.SetCursorUI(CursorHelper.CursorType.resizeDiagonal);
                break;
            case ShrinkType.LowerLeft:
                CursorHelper.SetCursorUI(CursorHelper.CursorType.resizeDiagonal);
                break;
            case ShrinkType.LowerRight:
                CursorHelper.SetCursorUI(CursorHelper.CursorType.resizeBackDiagonal);
                break;
        }
    }

    /// <summary>
    /// Each method touches only one axis, so the order of the two calls for a corner does not
    /// matter.
    /// </summary>
    public void OnDrag(PointerEventData eventData)
    {
        switch (type)
        {
            case ShrinkType.Upper:
                ShrinkUpper();
                break;
            case ShrinkType.Lower:
                ShrinkLower();
                break;
            case ShrinkType.Left:
                ShrinkLeft();
                break;
            case ShrinkType.Right:
                ShrinkRight();
                break;
            case ShrinkType.UpperLeft:
                ShrinkLeft();
                ShrinkUpper();
                break;
            case ShrinkType.UpperRight:
                ShrinkRight();
                ShrinkUpper();
                break;
            case ShrinkType.LowerLeft:
                ShrinkLeft();
                ShrinkLower();
                break;
            case ShrinkType.LowerRight:
                ShrinkRight();
                ShrinkLower();
                break;
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        CursorHelper.SetCursorUI(CursorHelper.CursorType.cursor);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        CursorHelper.SetCursorUI(CursorHelper.CursorType.cursor);
    }

    private void ShrinkUpper()
    {
        // Half the pointer's vertical travel since the press, divided by Root's world x scale,
        // which is also used for this axis. Size changes by twice this and position by once, so
        // with a centred pivot the opposite edge stays put while this edge follows the pointer.
        float offset = (mousePos.y - Input.mousePosition.y) * 0.5f / Root.lossyScale.x;
        // The clamped cases keep the same relation, moving the position by half the size change.
        // Example: at scale 1 with height 700, dragging up 100 gives an offset of -50, height 800,
        // and the position moves up 50.
        if (maxSize.y != -1 && imgSize.y - offset * 2 >= maxSize.y)
        {
            Root.anchoredPosition = new Vector2(Root.anchoredPosition.x, imgPos.y - (imgSize.y - maxSize.y) / 2);
            Root.sizeDelta = new Vector2(Root.sizeDelta.x, maxSize.y);
        }
        else if (minSize.y != -1 && imgSize.y - offset * 2 <= minSize.y)
        {
            Root.anchoredPosition = new Vector2(Root.anchoredPosition.x, imgPos.y - (imgSize.y - minSize.y) / 2);
            Root.sizeDelta = new Vector2(Root.sizeDelta.x, minSize.y);
        }
        else
        {
            Root.anchoredPosition = new Vector2(Root.anchoredPosition.x, imgPos.y - offset);
            Root.sizeDelta = new Vector2(Root.sizeDelta.x, imgSize.y - offset * 2);
        }
    }

    private void ShrinkLower()
    {
        float offset = (mousePos.y - Input.mousePosition.y) * 0.5f / Root.lossyScale.x;

        // Here the size grows as offset grows. Example: at scale 1 with height 700, dragging up
        // 300 gives an offset of -150 and a wanted 400, below the 600 minimum, so the height
        // becomes 600 and the position moves up 50.
        if (maxSize.y != -1 && imgSize.y + offset * 2 >= maxSize.y)
        {
            Root.anchoredPosition = new Vector2(Root.anchoredPosition.x, imgPos.y - (maxSize.y - imgSize.y) / 2);
            Root.sizeDelta = new Vector2(Root.sizeDelta.x, maxSize.y);
        }
        else if (minSize.y != -1 && imgSize.y + offset * 2 <= minSize.y)
        {
            Root.anchoredPosition = new Vector2(Root.anchoredPosition.x, imgPos.y - (minSize.y - imgSize.y) / 2);
            Root.sizeDelta = new Vector2(Root.sizeDelta.x, minSize.y);
        }
        else
        {
            Root.anchoredPosition = new Vector2(Root.anchoredPosition.x, imgPos.y - offset);
            Root.sizeDelta = new Vector2(Root.sizeDelta.x, imgSize.y + offset * 2);
        }
    }

    private void ShrinkLeft()
    {
        // Dragging left gives a positive offset, which widens Root and moves it left.
        float offset = (mousePos.x - Input.mousePosition.x) * 0.5f / Root.lossyScale.x;
        if (maxSize.x != -1 && imgSize.x + offset * 2 >= maxSize.x)
        {
            Root.anchoredPosition = new Vector2(imgPos.x - (maxSize.x - imgSize.x) / 2, Root.anchoredPosition.y);
            Root.sizeDelta = new Vector2(maxSize.x, Root.sizeDelta.y);
        }
        else if (minSize.x != -1 && imgSize.x + offset * 2 <= minSize.x)
        {
            Root.anchoredPosition = new Vector2(imgPos.x - (minSize.x - imgSize.x) / 2, Root.anchoredPosition.y);
            Root.sizeDelta = new Vector2(minSize.x, Root.sizeDelta.y);
        }
        else
        {
            Root.anchoredPosition = new Vector2(imgPos.x - offset, Root.anchoredPosition.y);
            Root.sizeDelta = new Vector2(imgSize.x + offset * 2, Root.sizeDelta.y);
        }
    }

    private void ShrinkRight()
    {
        float offset = (mousePos.x - Input.mousePosition.x) * 0.5f / Root.lossyScale.x;
        // Mirrors ShrinkLeft: dragging right gives a negative offset, which widens Root and moves
        // it right.
        if (maxSize.x != -1 && imgSize.x - offset * 2 >= maxSize.x)
        {
            Root.anchoredPosition = new Vector2(imgPos.x - (imgSize.x - maxSize.x) / 2, Root.anchoredPosition.y);
            Root.sizeDelta = new Vector2(maxSize.x, Root.sizeDelta.y);
        }
        else if (minSize.x != -1 && imgSize.x - offset * 2 <= minSize.x)
        {
            Root.anchoredPosition = new Vector2(imgPos.x - (imgSize.x - minSize.x) / 2, Root.anchoredPosition.y);
            Root.sizeDelta = new Vector2(minSize.x, Root.sizeDelta.y);
        }
        else
        {
            Root.anchoredPosition = new Vector2(imgPos.x - offset, Root.anchoredPosition.y);
            Root.sizeDelta = new Vector2(imgSize.x - offset * 2, Root.sizeDelta.y);
        }
    }
}
