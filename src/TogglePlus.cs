using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A Toggle that also reports presses, as SliderPlus does for the Slider: OnPointDown and
/// OnPointUp fire after the base toggle has handled the press.
/// </summary>
[AddComponentMenu("UI/Toggle", 31), RequireComponent(typeof(RectTransform))]
public class TogglePlus : Toggle
{
    public System.Action OnPointDown;
    public System.Action OnPointUp;

    public override void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
    {
        base.OnPointerDown(eventData);
        OnPointDown?.Invoke();
    }

    public override void OnPointerUp(UnityEngine.EventSystems.PointerEventData eventData)
    {
        base.OnPointerUp(eventData);
        OnPointUp?.Invoke();
    }
}
