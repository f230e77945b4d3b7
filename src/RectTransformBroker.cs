using System;
using UnityEngine;

/// <summary>
/// Raises onRectChanged when the size of the object's RectTransform changes (checked once a frame,
/// after the frame's updates).
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class RectTransformBroker : MonoBehaviour
{
    public event Action onRectChanged;

    private Vector2 lastSize;

    private void Start()
    {
        lastSize = ((RectTransform)transform).sizeDelta;
    }

    private void LateUpdate()
    {
        Vector2 size = ((RectTransform)transform).sizeDelta;
        if (size != lastSize)
        {
            lastSize = size;
            onRectChanged?.Invoke();
        }
    }
}
