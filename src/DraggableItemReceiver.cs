/*
 * Drop target for DraggableItem. While a DraggableItem is dragged over it, pointer enter and exit
 * notify the item, tint target, and fire onDragOnEvent or onDragOffEvent. Pointer moves without a
 * drag, or dragging something else, are ignored. On a drop, DraggableItem calls Receive, which
 * resets the tint, raises OnReceivedUI with the item and fires onDragOffEvent.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class DraggableItemReceiver : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public delegate void ReceivedEvent(DraggableItem item);
    public delegate void DragEvent();

    public event ReceivedEvent OnReceivedUI;

    public Image target;

    /// <summary>
    /// Both colors default to white, so the zone shows no tint change unless they are set.
    /// </summary>
    public Color defaultZoneColor = Color.white;
    public Color showZoneColor = Color.white;

    /// <summary>
    /// Plain delegate fields, so listeners such as DraggableItemShowContent attach with +=.
    /// </summary>
    public DragEvent onDragOnEvent;
    public DragEvent onDragOffEvent;

    public void Receive(DraggableItem item, PointerEventData eventData)
    {
        // The drop ends the hover, so the zone goes back to its default color.
        ShowPreviewZone(false);
        if (OnReceivedUI != null)
            OnReceivedUI(item);

        if (onDragOffEvent != null)
            onDragOffEvent.Invoke();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // pointerDrag is null when no drag is in progress.
        if (eventData.pointerDrag == null || eventData.pointerDrag.GetComponent<DraggableItem>() == null)
            return;


        eventData.pointerDrag.GetComponent<DraggableItem>().OnEnterReceiver(this, eventData);

        ShowPreviewZone(true);

        if (onDragOnEvent != null)
            onDragOnEvent.Invoke();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (eventData.pointerDrag == null || eventData.pointerDrag.GetComponent<DraggableItem>() == null)
            return;
        eventData.pointerDrag.GetComponent<DraggableItem>().OnExitReceiver(this, eventData);



        ShowPreviewZone(false);

        if (onDragOffEvent != null)
            onDragOffEvent.Invoke();
    }

    private void ShowPreviewZone(bool isShow)
    {
        // target is optional; Unity's bool check fails for null or destroyed objects.
        if (target)
        {
            Color zoneShowColor = isShow ? showZoneColor : defaultZoneColor;
            target.color = zoneShowColor;
        }
    }
}
