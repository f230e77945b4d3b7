/*
 * Horizontal drag handle whose anchored x is held between Limited.x and Limited.y and mapped to a
 * 0 to 1 progress value. Dragging moves it to the mouse x, clamps it, and reports the fraction
 * through OnDrag. SetProgress and GetProgress convert between fraction and position.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class ProgressDragItem : MonoBehaviour, IDragHandler, IBeginDragHandler
{
    public Vector2 Limited;

    Vector2 rectPos = Vector2.zero;
    float shift;
    public Action<float> OnDrag;

    void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
    {
        rectPos = GetComponent<RectTransform>().position;

        shift = Input.mousePosition.x;
    }

    void IDragHandler.OnDrag(PointerEventData eventData)
    {
        GetComponent<RectTransform>().position = new Vector2(Input.mousePosition.x, GetComponent<RectTransform>().position.y);

        if (GetComponent<RectTransform>().anchoredPosition.x < Limited.x)
        {
            GetComponent<RectTransform>().anchoredPosition = new Vector2(Limited.x, GetComponent<RectTransform>().anchoredPosition.y);
        }
        if (GetComponent<RectTransform>().anchoredPosition.x > Limited.y)
        {
            GetComponent<RectTransform>().anchoredPosition = new Vector2(Limited.y, GetComponent<RectTransform>().anchoredPosition.y);
        }

        // Progress is (x - min) / (max - min). With Limited (0, 200) and anchored x 50 this gives
        // 0.25, and SetProgress(0.25) puts the handle back at 50.
        OnDrag((GetComponent<RectTransform>().anchoredPosition.x - Limited.x) / (Limited.y - Limited.x));
    }
    public void SetProgress(float progress)
    {
        GetComponent<RectTransform>().anchoredPosition = new Vector2(progress * (Limited.y - Limited.x) + Limited.x, GetComponent<RectTransform>().anchoredPosition.y);
    }

    public float GetProgress()
    {
        return (GetComponent<RectTransform>().anchoredPosition.x - Limited.x) / (Limited.y - Limited.x);
    }

}
