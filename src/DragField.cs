using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// A label of a number field that changes the number by dragging across it: each drag step sends
/// Draging(index, shift), shift being the horizontal mouse movement times sensitivity. index tells
/// the editor which value the field stands for (set on the field). Turned off, it ignores drags.
/// </summary>
public class DragField : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public class DragEvent
    {
        private Action<int, float> listeners;

        public void AddListener(Action<int, float> call)
        {
            listeners += call;
        }

        public void RemoveListener(Action<int, float> call)
        {
            listeners -= call;
        }

        public void Invoke(int index, float shift)
        {
            listeners?.Invoke(index, shift);
        }
    }

    public int index;
    public float sensitivity = 0.01f;

    /// <summary>
    /// The object whose value the field edits.
    /// </summary>
    public GameObject TargetObject { get; set; }

    public UnityEvent BeginDrag = new UnityEvent();
    public DragEvent Draging = new DragEvent();
    public UnityEvent EndDrag = new UnityEvent();

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (!enabled)
        {
            return;
        }
        BeginDrag.Invoke();
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!enabled)
        {
            return;
        }
        Draging.Invoke(index, eventData.delta.x * sensitivity);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!enabled)
        {
            return;
        }
        EndDrag.Invoke();
    }
}
