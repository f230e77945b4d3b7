/*
 * A draggable progress marker that follows the pointer horizontally and reports where it is. The
 * owner receives the marker's anchored x through the OnDrag callback on every drag event.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;

/// <summary>
/// 动画进度指示进度条项
/// </summary>
public class AnimationProgressItem : MonoBehaviour,IDragHandler,IBeginDragHandler
{
    float shift;
    Vector2 rectPos = Vector2.zero;
    /// <summary>
    /// Called on every drag event with the marker's anchoredPosition.x; it must be assigned before
    /// the first drag.
    /// </summary>
    public Action<float> OnDrag;

    void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
    {
        rectPos = GetComponent<RectTransform>().position;
        shift = Input.mousePosition.x;
    }

    void IDragHandler.OnDrag(PointerEventData eventData)
    {
        // Only x follows the mouse; y is kept, so the marker slides along a horizontal track.
        GetComponent<RectTransform>().position = new Vector2(Input.mousePosition.x, GetComponent<RectTransform>().position.y);
        // The value reported is anchoredPosition.x, relative to the marker's anchors, not the
        // screen x just applied.
        OnDrag(GetComponent<RectTransform>().anchoredPosition.x);
    }
}
