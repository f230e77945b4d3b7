using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// here implements OnPointDown and OnPointUp event
/// just use those property functions
/// </summary>
[AddComponentMenu("UI/Slider", 33), ExecuteAlways, RequireComponent(typeof(RectTransform))]
public class SliderPlus : Slider
{
    /// <summary>
    /// Invoked after the base slider has handled the press, so listeners see the value already
    /// updated by the press position.
    /// </summary>
    public System.Action OnPointDown;
    public System.Action OnPointUp;


    public override void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
    {
        base.OnPointerDown(eventData);
        OnPointDown?.Invoke();
    }

    /// <summary>
    /// The base release handling runs before OnPointUp fires.
    /// </summary>
    public override void OnPointerUp(UnityEngine.EventSystems.PointerEventData eventData)
    {
        base.OnPointerUp(eventData);
        OnPointUp?.Invoke();
    }

}
