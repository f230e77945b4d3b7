using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Hands the drag events of a UI object to delegates, so a script can handle the drags of objects
/// it does not own: UIEventListener.Get(obj).onDrag = OnDrag.
/// </summary>
public class UIEventListener : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public Action<PointerEventData> onBeginDrag;
    public Action<PointerEventData> onDrag;
    public Action<PointerEventData> onEndDrag;

    /// <summary>
    /// The object's listener, added on first use.
    /// </summary>
    public static UIEventListener Get(GameObject obj)
    {
        UIEventListener listener = obj.GetComponent<UIEventListener>();
        if (listener == null)
        {
            listener = obj.AddComponent<UIEventListener>();
        }
        return listener;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        onBeginDrag?.Invoke(eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        onDrag?.Invoke(eventData);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        onEndDrag?.Invoke(eventData);
    }
}
