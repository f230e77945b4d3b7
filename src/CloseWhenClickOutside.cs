using System;
using UnityEngine;

/// <summary>
/// Closes the panel it sits on when the mouse is pressed outside the panel's rectangle: the panel
/// is hidden and OnClose raised. Turn the component off to keep the panel open meanwhile (e.g.
/// while a popup of the panel is up).
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class CloseWhenClickOutside : MonoBehaviour
{
    public event Action OnClose;

    /// <summary>
    /// The camera of the panel's canvas; none for an overlay canvas.
    /// </summary>
    public Camera eventCamera;

    private void Update()
    {
        if (!Input.GetMouseButtonDown(0))
        {
            return;
        }
        if (RectTransformUtility.RectangleContainsScreenPoint(transform as RectTransform, Input.mousePosition, eventCamera))
        {
            return;
        }
        gameObject.SetActive(false);
        OnClose?.Invoke();
    }
}
